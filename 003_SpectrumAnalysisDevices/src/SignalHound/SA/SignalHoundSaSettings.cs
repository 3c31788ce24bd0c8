/*
 * Holds the SA reference level and the trace averaging count, raising a change notification on
 * each set so the device reapplies the level or uses the new averaging. The static bounds are
 * JsonIgnore, so only the two values are persisted.
 */
using System.Text.Json.Serialization;

namespace SpectrumAnalysis.Devices.SignalHound.SA;

public class SignalHoundSaSettings : SpectrumAnalyzerSettings
{
    /// <summary>
    /// Sent to the device in Tune and again on every change.
    /// </summary>
    private int _referenceLevelDbm = -40;
    private int _traceAverages = 2;

    public SignalHoundSaSettings()
    {
    }

    public SignalHoundSaSettings(long centerFreqHz, long spanHz, long rbwHz, bool autoRbw)
        : base(centerFreqHz, spanHz, rbwHz, autoRbw)
    {
    }

    public int ReferenceLevelDbm
    {
        get => _referenceLevelDbm;
        set
        {
            // No clamping to the static bounds, and the notification fires even when the value is
            // unchanged.
            _referenceLevelDbm = value;
            NotifyPropertyChanged(nameof(ReferenceLevelDbm));
        }
    }

    [JsonIgnore]
    public static int MinReferenceLevelDbm => -130;

    [JsonIgnore]
    public static int MaxReferenceLevelDbm => 20;

    /// <summary>
    /// The divisor of the device's running average. A value of 1 returns the latest sweep
    /// unsmoothed.
    /// </summary>
    public int TraceAverages
    {
        get => _traceAverages;
        set
        {
            _traceAverages = value;
            NotifyPropertyChanged(nameof(TraceAverages));
        }
    }
    
    [JsonIgnore]
    public static int MinTraceAverages => 1;
    
    [JsonIgnore]
    public static int MaxTraceAverages => 20;
}
