/*
 * Runs a Signal Hound BB analyzer through bb_api as a SpectrumAnalyzer. TryConnect opens the
 * device, sets the detector, loads saved or default settings, subscribes to their changes and
 * tunes. Tune pushes centre, span, RBW, level and gain to the device, starts sweeping, then sizes
 * the frequency and amplitude arrays from the reported trace geometry. NextSpectrumTrace fetches a
 * sweep and folds its max trace into a running average. _deviceLock keeps a fetch from overlapping
 * the reference-level reconfiguration triggered by settings changes. Disconnect aborts, closes and
 * saves the settings.
 */
using System;
using System.ComponentModel;
using SpectrumAnalysis.Core.Data.Scanning;

namespace SpectrumAnalysis.Devices.SignalHound.BB;

public class SignalHoundBbDevice : SpectrumAnalyzer
{
    public const string Name = "Signal Hound BB";
    public override string GeneralName { get; } = Name;

    /// <summary>
    /// Taken by NextSpectrumTrace and by Settings_PropertyChanged, so a level change never runs in
    /// the middle of a trace fetch.
    /// </summary>
    private readonly object _deviceLock = new();
    /// <summary>
    /// -1 means no device is open. bbOpenDevice fills this in, and Disconnect resets it.
    /// </summary>
    private int _deviceId = -1;
    private long[] _frequenciesHz;
    private double[] _minAmplitudesDbm;
    private double[] _maxAmplitudesDbm;
    /// <summary>
    /// Holds the running average returned to callers. The first sweep after a tune replaces it
    /// outright.
    /// </summary>
    private double[] _averagedAmplitudesDbm;
    /// <summary>
    /// Cleared by every successful Tune, so the first new sweep seeds the average instead of
    /// blending with the -1000 fill values.
    /// </summary>
    private bool _receivedFirstSweep;
    private SignalHoundBbSettings _settings;

    public SignalHoundBbDevice()
    {
        ModelName = "SignalHound_BB60";
        MaximumBandwidthUsingSubscansHz = (long)bb_api.BB60_MAX_SPAN;
    }

    /// <summary>
    /// Returns an empty span until the first successful Tune allocates the arrays.
    /// </summary>
    public override ReadOnlySpan<long> FrequenciesHz => _frequenciesHz ?? [];
    public override ReadOnlySpan<double> AmplitudesDbm => _averagedAmplitudesDbm ?? [];
    public override SpectrumAnalyzerSettings Settings => _settings;

    public override long MinimumFrequencyHz => (long)bb_api.BB60_MIN_FREQ;
    public override long MaximumFrequencyHz => (long)bb_api.BB60_MAX_FREQ;
    public override long MinimumBandwidthHz => 20000;
    public override long MaximumBandwidthHz => (long)bb_api.BB60_MAX_SPAN;

    protected override void Settings_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        base.Settings_PropertyChanged(sender, e);

        // Only reference-level changes are forwarded here. The level is reapplied with auto
        // attenuation, and sweeping is re-initiated with it.
        if (e.PropertyName == nameof(SignalHoundBbSettings.ReferenceLevelDbm))
        {
            lock (_deviceLock)
            {
                if (_settings is not null)
                {
                    bb_api.bbConfigureLevel(_deviceId, _settings.ReferenceLevelDbm, bb_api.BB_AUTO_ATTEN);
                    bb_api.bbInitiate(_deviceId, bb_api.BB_SWEEPING, 0);
                }
            }
        }
    }

    public override bool TryConnect()
    {
        // _deviceId is passed by ref and holds the opened device's id on success.
        var openDevResult = bb_api.bbOpenDevice(ref _deviceId);
        
        if (openDevResult != bbStatus.bbNoError)
        {
            IsConnected = false;
            return false;
        }
        
        // Selects the average detector with log-scale output.
        var proc = bb_api.bbConfigureAcquisition(_deviceId, bb_api.BB_AVERAGE, bb_api.BB_LOG_SCALE);
        
        if (proc != bbStatus.bbNoError)
        {
            bb_api.bbCloseDevice(_deviceId);
            IsConnected = false;
            return false;
        }

        // Load settings.
        _settings = LoadLastSettings<SignalHoundBbSettings>(ModelName) 
                    ?? LoadDefaultSettings<SignalHoundBbSettings>(ModelName);

        // Reached only when both the last saved settings and the defaults for this model failed to
        // load.
        if (_settings is null)
        {
            bb_api.bbCloseDevice(_deviceId);
            IsConnected = false;
            return false;
        }

        _settings.PropertyChanged += Settings_PropertyChanged;

        // With AutoRbw on, the RBW is derived from the span. For example, a 20 MHz span gives
        // 20,000,000 / 1999 = 10,005 Hz.
        var tuneResult = Tune(_settings.CenterFreqHz, _settings.SpanHz,
            _settings.AutoRbw ? DefaultResolutionBandwidthHz(_settings.CenterFreqHz, _settings.SpanHz) : _settings.RbwHz);

        if (tuneResult != TuneResults.Success)
        {
            bb_api.bbCloseDevice(_deviceId);
            IsConnected = false;
            return false;
        }

        // The device accepted the stored values, so every scan field is marked valid.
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

        // Sweeping is aborted before the device is closed.
        bb_api.bbAbort(_deviceId);
        bb_api.bbCloseDevice(_deviceId);

        IsConnected = false;
        _deviceId = -1;

        // Saved under ModelName, so the next TryConnect's LoadLastSettings restores these values.
        SaveSettings(_settings, ModelName);
    }

    protected override TuneResults Tune(long centerFrequencyHz, long bandwidthHz)
    {
        return Tune(centerFrequencyHz, bandwidthHz, DefaultResolutionBandwidthHz(centerFrequencyHz, bandwidthHz));
    }

    protected override TuneResults Tune(long centerFrequencyHz, long bandwidthHz, long rbwHz)
    {
        // Each step returns Unknown on its first failure, leaving the later steps unrun and the
        // device partly configured. This method reads _settings, so it needs settings to be loaded
        // first, as TryConnect ensures.
        var configureCenterSpanResult = bb_api.bbConfigureCenterSpan(_deviceId, centerFrequencyHz, bandwidthHz);
        if (configureCenterSpanResult != bbStatus.bbNoError)
        {
            return TuneResults.Unknown;
        }

        // The same value is used for RBW and VBW, with a flat-top filter, the minimum sweep time
        // and spur rejection.
        var configureSweepCouplingResult = bb_api.bbConfigureSweepCoupling(_deviceId,
            rbwHz, rbwHz, bb_api.BB_MIN_SWEEP_TIME,
            bb_api.BB_RBW_SHAPE_FLATTOP, bb_api.BB_SPUR_REJECT);
        
        if (configureSweepCouplingResult != bbStatus.bbNoError)
        {
            return TuneResults.Unknown;
        }

        var configureLevelResult = bb_api.bbConfigureLevel(_deviceId, _settings.ReferenceLevelDbm, bb_api.BB_AUTO_ATTEN);
        
        if (configureLevelResult != bbStatus.bbNoError)
        {
            return TuneResults.Unknown;
        }
        
        var configureGainResult = bb_api.bbConfigureGain(_deviceId, bb_api.BB_AUTO_GAIN);
        
        if (configureGainResult != bbStatus.bbNoError)
        {
            return TuneResults.Unknown;
        }

        var configureProcResult = bb_api.bbConfigureProcUnits(_deviceId, bb_api.BB_LOG);
        
        if (configureProcResult != bbStatus.bbNoError)
        {
            return TuneResults.Unknown;
        }

        var initiateResult = bb_api.bbInitiate(_deviceId, bb_api.BB_SWEEPING, 0);

        // An allocation-limit error is reported as RbwTooSmall, so callers can tell it apart from
        // other failures.
        if (initiateResult == bbStatus.bbAllocationLimitErr)
        {
            return TuneResults.RbwTooSmall;
        }

        if (initiateResult != bbStatus.bbNoError)
        {
            return TuneResults.Unknown;
        }

        uint trace_length = 0;
        double binSize = 0;
        double start = 0;

        // After initiation the device reports the trace length, the bin spacing and the first
        // bin's frequency.
        var queryResult = bb_api.bbQueryTraceInfo(_deviceId, ref trace_length, ref binSize, ref start);

        if (queryResult != bbStatus.bbNoError)
        {
            return TuneResults.Unknown;
        }

        // All four arrays are reallocated on every successful tune to match the new trace length.
        _frequenciesHz = new long[trace_length];
        _minAmplitudesDbm = new double[trace_length];
        _maxAmplitudesDbm = new double[trace_length];
        _averagedAmplitudesDbm = new double[trace_length];

        for (var i = 0; i < _frequenciesHz.Length; i++)
        {
            // For example, start 1e9, bin 10,000 and i = 3 give 1,000,030,000 Hz. Any fractional
            // part is truncated by the cast.
            _frequenciesHz[i] = (long)(start + (binSize * i));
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
        bbStatus fetchResult;

        lock (_deviceLock)
        {
            // The fetch writes into arrays sized by the last Tune. Only the max array feeds the
            // average.
            fetchResult = bb_api.bbFetchTrace(_deviceId, _frequenciesHz.Length, _minAmplitudesDbm, _maxAmplitudesDbm);
        }
        switch (fetchResult)
        {
            case bbStatus.bbNoError:
            // An ADC overflow or an uncalibrated sweep still counts as usable data.
            case bbStatus.bbADCOverflow:
            case bbStatus.bbUncalSweep:
                if (_receivedFirstSweep)
                {
                    for (var i = 0; i < _averagedAmplitudesDbm.Length; i++)
                    {
                        // Exponential average with weight 1/TraceAverages. For example, average
                        // -80, new -70 and TraceAverages 2 give -75. TraceAverages 1 just follows
                        // the latest sweep.
                        _averagedAmplitudesDbm[i] += (_maxAmplitudesDbm[i] - _averagedAmplitudesDbm[i]) / _settings.TraceAverages;
                    }
                }
                else
                {
                    _averagedAmplitudesDbm = (double[])_maxAmplitudesDbm.Clone();
                    _receivedFirstSweep = true;
                }

                // The amplitudes are cloned so later averaging does not change a trace already
                // handed out. The frequency array is shared.
                return new SpectrumTrace(_frequenciesHz, (double[])_averagedAmplitudesDbm.Clone());
        }
        // Any other fetch status throws an Exception with an empty message.
        throw new Exception("");
    }

    public override long DefaultResolutionBandwidthHz(long centerFrequencyHz, long spanHz)
    {
        // One RBW per 1999 Hz of span, floored by the minimum. For example, a 40 MHz span gives
        // 20,010 Hz, while a 1,000 Hz span gives 0, which is raised to 1.
        return Math.Max(spanHz / 1999, MinimumResolutionBandwidthHz(centerFrequencyHz, spanHz));
    }

    public override long MinimumResolutionBandwidthHz(long centerFrequencyHz, long spanHz)
    {
        // A 1 Hz floor is returned for every centre and span.
        return 1;
    }

    public override long MaximumResolutionBandwidthHz(long centerFrequencyHz, long spanHz)
    {
        return (long)bb_api.BB_MAX_BW;
    }
}
