/*
 * Runs Signal Hound SA44 and SA124 analyzers through sa_api as a SpectrumAnalyzer. TryConnect
 * opens the device, reads its type to set frequency limits and the ModelName that keys saved
 * settings, then loads settings and tunes. Tune configures the device, starts sweeping and sizes
 * the arrays from the sweep info. NextSpectrumTrace fetches a sweep into a running average under
 * _deviceLock, the same lock that guards reference-level changes. The RBW limit methods read
 * _deviceType, so they reflect the attached model only after TryConnect.
 */
using System;
using System.ComponentModel;
using SpectrumAnalysis.Core.Data.Scanning;

namespace SpectrumAnalysis.Devices.SignalHound.SA;

public class SignalHoundSaDevice : SpectrumAnalyzer
{
    public const string Name = "Signal Hound SA";
    public override string GeneralName { get; } = Name;

    /// <summary>
    /// Frequency limits per model family, copied into the base limits once the device type is
    /// known.
    /// </summary>
    private const long MinFrequencyHzSa44 = 1;
    private const long MaxFrequencyHzSa44 = 4400000000;

    private const long MinFrequencyHzSa124 = 100000;
    private const long MaxFrequencyHzSa124 = 12400000000;

    /// <summary>
    /// Chooses which saved settings file is loaded and saved for the attached model.
    /// </summary>
    private const string ModelNameSa44 = "SignalHound_SA44";
    private const string ModelNameSa124 = "SignalHound_SA124";

    /// <summary>
    /// Serializes sweep fetches against the reference-level reconfiguration done in
    /// Settings_PropertyChanged.
    /// </summary>
    private readonly object _deviceLock = new();
    private int _deviceId = -1;

    private double[] _averagedAmplitudesDbm;
    /// <summary>
    /// Set by saGetDeviceType in TryConnect. Until then it holds the enum default.
    /// </summary>
    private saDeviceType _deviceType;
    private long[] _frequenciesHz;
    private double[] _maxAmplitudesDbm;
    private double[] _minAmplitudesDbm;
    private bool _receivedFirstSweep;
    private SignalHoundSaSettings _settings;

    public override ReadOnlySpan<long> FrequenciesHz => _frequenciesHz ?? [];
    public override ReadOnlySpan<double> AmplitudesDbm => _averagedAmplitudesDbm ?? [];
    public override SpectrumAnalyzerSettings Settings => _settings;
    /// <summary>
    /// Caps the waterfall history at 250 sweeps.
    /// </summary>
    public override int MaxVisibleWaterfallSweeps => 250;

    protected override void Settings_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        base.Settings_PropertyChanged(sender, e);

        // A level change is reapplied, and sweeping is re-initiated under the lock.
        if (e.PropertyName == nameof(SignalHoundSaSettings.ReferenceLevelDbm))
        {
            lock (_deviceLock)
            {
                if (_settings is not null)
                {
                    sa_api.saConfigLevel(_deviceId, _settings.ReferenceLevelDbm);
                    sa_api.saInitiate(_deviceId, sa_api.SA_SWEEPING, 0);
                }
            }
        }
    }

    public override bool TryConnect()
    {
        var status = sa_api.saOpenDevice(ref _deviceId);
        
        if (status != saStatus.saNoError)
        {
            return false;
        }

        // Unrecognized types close the device and fail the connection.
        sa_api.saGetDeviceType(_deviceId, ref _deviceType);
        
        switch (_deviceType)
        {
            case saDeviceType.saDeviceTypeSA44:
            case saDeviceType.saDeviceTypeSA44B:
                MinimumFrequencyHz = MinFrequencyHzSa44;
                MaximumFrequencyHz = MaxFrequencyHzSa44;
                ModelName = ModelNameSa44;
                break;
            case saDeviceType.saDeviceTypeSA124A:
            case saDeviceType.saDeviceTypeSA124B:
                MinimumFrequencyHz = MinFrequencyHzSa124;
                MaximumFrequencyHz = MaxFrequencyHzSa124;
                ModelName = ModelNameSa124;
                break;
            default:
                sa_api.saCloseDevice(_deviceId);
                return false;
        }

        // The bandwidth limit is the full frequency range. For an SA44 that is 4,400,000,000 - 1 =
        // 4,399,999,999 Hz.
        MinimumBandwidthHz = 1;
        MaximumBandwidthHz = MaximumFrequencyHz - MinimumFrequencyHz;
        MaximumBandwidthUsingSubscansHz = MaximumBandwidthHz;

        // Selects the average detector with log-scale output.
        status = sa_api.saConfigAcquisition(_deviceId, sa_api.SA_AVERAGE, sa_api.SA_LOG_SCALE);

        if (status != saStatus.saNoError)
        {
            sa_api.saCloseDevice(_deviceId);
            return false;
        }

        // Load settings.
        _settings = LoadLastSettings<SignalHoundSaSettings>(ModelName) 
                    ?? LoadDefaultSettings<SignalHoundSaSettings>(ModelName);

        if (_settings is null)
        {
            sa_api.saCloseDevice(_deviceId);
            return false;
        }

        // From here on, reference-level edits are forwarded to the device.
        _settings.PropertyChanged += Settings_PropertyChanged;

        // With AutoRbw on, the RBW comes from the model-specific DefaultResolutionBandwidthHz.
        var tuneResult = Tune(_settings.CenterFreqHz, _settings.SpanHz,
            _settings.AutoRbw ? DefaultResolutionBandwidthHz(_settings.CenterFreqHz, _settings.SpanHz) : _settings.RbwHz);

        if (tuneResult != TuneResults.Success)
        {
            sa_api.saCloseDevice(_deviceId);
            return false;
        }

        _settings.IsCenterFreqValid = true;
        _settings.IsSpanValid = true;
        _settings.IsStartFreqValid = true;
        _settings.IsStopFreqValid = true;
        _settings.IsRbwValid = true;

        IsConnected = true;
        return true;
    }

    public override void Disconnect()
    {
        if (!IsConnected)
        {
            return;
        }

        sa_api.saAbort(_deviceId);
        sa_api.saCloseDevice(_deviceId);

        IsConnected = false;
        _deviceId = -1;

        // Saved under the detected ModelName, so each model keeps its own settings.
        SaveSettings(_settings, ModelName);
    }

    protected override TuneResults Tune(long centerFrequencyHz, long bandwidthHz)
    {
        return Tune(centerFrequencyHz, bandwidthHz, DefaultResolutionBandwidthHz(centerFrequencyHz, bandwidthHz));
    }

    protected override TuneResults Tune(long centerFrequencyHz, long bandwidthHz, long rbwHz)
    {
        // Each step returns Unknown on its first failure, skipping the rest. _settings must
        // already be loaded.
        var configStatus = sa_api.saConfigCenterSpan(_deviceId, centerFrequencyHz, bandwidthHz);
        
        if (configStatus != saStatus.saNoError)
        {
            return TuneResults.Unknown;
        }

        // RBW and VBW are set to the same value, with rejection enabled.
        configStatus = sa_api.saConfigSweepCoupling(_deviceId, rbwHz, rbwHz, true);
        
        if (configStatus != saStatus.saNoError)
        {
            return TuneResults.Unknown;
        }

        configStatus = sa_api.saConfigRBWShape(_deviceId, sa_api.SA_RBW_SHAPE_FLATTOP);
        
        if (configStatus != saStatus.saNoError)
        {
            return TuneResults.Unknown;
        }

        configStatus = sa_api.saConfigLevel(_deviceId, _settings.ReferenceLevelDbm);
        
        if (configStatus != saStatus.saNoError)
        {
            return TuneResults.Unknown;
        }

        // Attenuation and gain are both left to the device.
        configStatus = sa_api.saConfigGainAtten(_deviceId, sa_api.SA_AUTO_ATTEN, sa_api.SA_AUTO_GAIN, true);
        
        if (configStatus != saStatus.saNoError)
        {
            return TuneResults.Unknown;
        }

        var initiateStatus = sa_api.saInitiate(_deviceId, sa_api.SA_SWEEPING, 0);
        
        // Only not-open and invalid-parameter statuses fail the tune. Any other status goes on to
        // the sweep query.
        if (initiateStatus == saStatus.saDeviceNotOpenErr || initiateStatus == saStatus.saInvalidParameterErr)
        {
            return TuneResults.Unknown;
        }

        var sweepPoints = 0;
        double sweepStartFrequency = 0;
        double sweepStepWidth = 0;

        var queryStatus = sa_api.saQuerySweepInfo(_deviceId, ref sweepPoints, ref sweepStartFrequency, ref sweepStepWidth);

        if (queryStatus != saStatus.saNoError)
        {
            return TuneResults.Unknown;
        }

        _frequenciesHz = new long[sweepPoints];
        _minAmplitudesDbm = new double[sweepPoints];
        _maxAmplitudesDbm = new double[sweepPoints];
        _averagedAmplitudesDbm = new double[sweepPoints];

        for (var i = 0; i < _frequenciesHz.Length; i++)
        {
            // For example, start 9.5e6, step 500 and i = 4 give 9,502,000 Hz, with any fraction
            // truncated.
            _frequenciesHz[i] = (long)(sweepStartFrequency + sweepStepWidth * i);
            _minAmplitudesDbm[i] = -1000;
            _maxAmplitudesDbm[i] = -1000;
            _averagedAmplitudesDbm[i] = -1000;
        }

        _settings.UpdateScanParametersDisplay(centerFrequencyHz, bandwidthHz, rbwHz);
        NotifyPropertyChanged(nameof(FrequenciesHz));

        _receivedFirstSweep = false;

        return TuneResults.Success;
    }

    public override SpectrumTrace NextSpectrumTrace()
    {
        saStatus fetchStatus;

        lock (_deviceLock)
        {
            // Fills the min and max arrays sized by the last Tune. Only max feeds the average.
            fetchStatus = sa_api.saGetSweep_64f(_deviceId, _minAmplitudesDbm, _maxAmplitudesDbm);
        }

        if (fetchStatus != saStatus.saNoError)
        {
            // Any non-success status throws rather than returning a stale trace.
            throw new Exception();
        }

        if (_receivedFirstSweep)
        {
            for (var i = 0; i < _averagedAmplitudesDbm.Length; i++)
            {
                // Exponential average with weight 1/TraceAverages. For example, average -90, new
                // -60 and TraceAverages 3 give -80.
                _averagedAmplitudesDbm[i] += (_maxAmplitudesDbm[i] - _averagedAmplitudesDbm[i]) / _settings.TraceAverages;
            }
        }
        else
        {
            _averagedAmplitudesDbm = (double[])_maxAmplitudesDbm.Clone();
            _receivedFirstSweep = true;
        }

        // The amplitudes are cloned so later averaging cannot alter a trace already returned.
        return new SpectrumTrace(_frequenciesHz, (double[])_averagedAmplitudesDbm.Clone());
    }

    public override long DefaultResolutionBandwidthHz(long centerFrequencyHz, long spanHz)
    {
        // Starts at one RBW per 1999 Hz of span. For example, a 1 MHz span gives 500 Hz.
        var defaultRbw = spanHz / 1999;

        switch (_deviceType)
        {
            // Only the plain SA44 takes this branch. The SA44B and the SA124 models use the
            // default branch.
            case saDeviceType.saDeviceTypeSA44:
                
                // A 1 MHz span gives 500, which is below 6,500 with a span over 200 kHz, so 6,500
                // is returned.
                if (defaultRbw < 6500 && spanHz > 200000)
                {
                    return 6500;
                }

                break;
            
            default:
                
                if (defaultRbw < 6500 && spanHz >= 100000000)
                {
                    return 6500;
                }
                
                // For example, centre 10 MHz and span 1 MHz give a start of 9.5 MHz, below 16 MHz,
                // so a default of 500 is raised to 6,500.
                if (defaultRbw < 6500 && spanHz > 200000 && (centerFrequencyHz - (spanHz / 2)) < 16000000)
                {
                    return 6500;
                }

                break;
        }

        // The result is capped at 100 kHz. For example, a 400 MHz span gives 200,100, so 100,000
        // is returned.
        if (defaultRbw <= 100000)
        {
            return defaultRbw;
        }

        return 100000;
    }

    /// <summary>
    /// Gives the same 6,500 Hz floor conditions that DefaultResolutionBandwidthHz applies, and 1 Hz
    /// otherwise.
    /// </summary>
    public override long MinimumResolutionBandwidthHz(long centerFrequencyHz, long spanHz)
    {
        switch (_deviceType)
        {
            case saDeviceType.saDeviceTypeSA44:
                
                if (spanHz > 200000)
                {
                    return 6500;
                }

                return 1;
            
            case saDeviceType.saDeviceTypeSA44B:
            case saDeviceType.saDeviceTypeSA124A:
            case saDeviceType.saDeviceTypeSA124B:
                
                // The start frequency is the centre minus half the span, using integer division.
                var startFreq = centerFrequencyHz - (spanHz / 2);
                
                if (spanHz >= 100000000 || (spanHz > 200000 && startFreq < 16000000))
                {
                    return 6500;
                }

                return 1;

            default:

                return 1;
        }
    }

    /// <summary>
    /// A fixed 100 kHz, matching the cap in DefaultResolutionBandwidthHz.
    /// </summary>
    public override long MaximumResolutionBandwidthHz(long centerFrequencyHz, long spanHz)
    {
        return 100000;
    }
}
