/*
 * Holds the BB reference level and the trace averaging count, raising a change notification on
 * each set so the device can react. The static bounds are JsonIgnore, so only the two values are
 * serialized.
 */
using System.Text.Json.Serialization;

namespace SpectrumAnalysis.Devices.SignalHound.BB;

public class SignalHoundBbSettings : SpectrumAnalyzerSettings
{
    /// <summary>
    /// The device applies this level in Tune and again whenever it changes.
    /// </summary>
    private int _referenceLevelDbm = -40;
    private int _traceAverages = 2;

    public SignalHoundBbSettings()
    {
    }

    public SignalHoundBbSettings(long centerFreqHz, long spanHz, long rbwHz, bool autoRbw) : base(centerFreqHz, spanHz, rbwHz, autoRbw)
    {
    }

    public int ReferenceLevelDbm
    {
        get => _referenceLevelDbm;
        set
        {
            // The setter neither clamps to the static bounds nor skips unchanged values.
            _referenceLevelDbm = value;
            NotifyPropertyChanged(nameof(ReferenceLevelDbm));
        }
    }

    [JsonIgnore]
    public static int MinReferenceLevelDbm => -130;

    [JsonIgnore]
    public static int MaxReferenceLevelDbm => 20;

    /// <summary>
    /// Used as the divisor of the device's running average, where 1 means no smoothing.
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
