/*
 * Simulates an analyzer in software. The settings' selected pattern becomes a TraceInterpolator,
 * and tuning lays an evenly spaced frequency grid. Each NextSpectrumTrace call waits one sweep
 * time and returns that grid, with amplitudes taken from the pattern where the grid overlaps it
 * and from a fixed floor elsewhere. Tuning and pattern changes replace _frequenciesHz and
 * _traceInterpolator wholesale rather than editing them. TryConnect must run first, because it
 * creates _settings, which Tune and Settings_PropertyChanged both dereference.
 */
using System;
using System.ComponentModel;
using System.Threading;
using SpectrumAnalysis.Core.Data.Scanning;

namespace SpectrumAnalysis.Devices.Demo
{
    /// <summary>
    /// The analyzer a user has without hardware: it sweeps the selected pattern's stored readings
    /// over a noise floor.
    /// </summary>
    public class DemoSpectrumAnalyzer : SpectrumAnalyzer
    {
        public const string Name = "Demo";
        private const double NoiseFloorDbm = -100;
        private const double NoiseDb = 2;
        private const int SweepTimeMs = 50;

        private readonly Random _random = new Random();
        private double[] _amplitudesDbm = Array.Empty<double>();
        private long[] _frequenciesHz = Array.Empty<long>();
        private DemoSettings _settings;
        private TraceInterpolator _traceInterpolator;

        public DemoSpectrumAnalyzer()
        {
            ModelName = Name;
            MinimumFrequencyHz = 1_000_000;
            MaximumFrequencyHz = 6_000_000_000;
            MinimumBandwidthHz = 10_000;
            MaximumBandwidthHz = 1_000_000_000;
            MaximumBandwidthUsingSubscansHz = MaximumBandwidthHz;
        }

        public override string GeneralName { get; } = Name;
        public override SpectrumAnalyzerSettings Settings => _settings;
        public override ReadOnlySpan<long> FrequenciesHz => _frequenciesHz;
        public override ReadOnlySpan<double> AmplitudesDbm => _amplitudesDbm;

        /// <summary>
        /// Choosing a pattern loads its readings and tunes to their center and span; None has no
        /// readings and leaves the tune as it is.
        /// </summary>
        protected override void Settings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.Settings_PropertyChanged(sender, e);

            // Only a pattern change is handled here; every other property is left to the base
            // class.
            if (e.PropertyName == nameof(DemoSettings.SelectedPattern))
            {
                _traceInterpolator = TraceInterpolator.FromPattern(_settings.SelectedPattern);
                if (_traceInterpolator != null)
                {
                    // The result of TryTune is ignored, so a failed retune keeps the old grid
                    // while the new pattern is already in use.
                    TryTune(_traceInterpolator.OriginalTraceCenterHz, _traceInterpolator.OriginalTraceSpanHz, _settings.RbwHz, _settings.AutoRbw);
                }
            }
        }

        public override bool TryConnect()
        {
            // The last saved settings win, then the model's defaults, and only if both are missing
            // a fresh DemoSettings.
            var savedSettings = LoadLastSettings<DemoSettings>(ModelName) ?? LoadDefaultSettings<DemoSettings>(ModelName);
            _settings = savedSettings ?? new DemoSettings();
            _traceInterpolator = TraceInterpolator.FromPattern(_settings.SelectedPattern);
            if (savedSettings == null)
            {
                _settings.UpdateScanParametersDisplay(_traceInterpolator.OriginalTraceCenterHz, _traceInterpolator.OriginalTraceSpanHz, 0);
            }

            // Subscribing after _settings is assigned means later pattern choices retune through
            // Settings_PropertyChanged.
            _settings.PropertyChanged += Settings_PropertyChanged;
            IsConnected = TryTune(_settings.CenterFreqHz, _settings.SpanHz, _settings.RbwHz, _settings.AutoRbw);
            return IsConnected;
        }

        public override void Disconnect()
        {
            if (!IsConnected)
            {
                return;
            }

            IsConnected = false;
            // Saved under ModelName, the key that LoadLastSettings reads on the next TryConnect.
            SaveSettings(_settings, ModelName);
        }

        protected override TuneResults Tune(long centerFrequencyHz, long spanHz) =>
            Tune(centerFrequencyHz, spanHz, DefaultResolutionBandwidthHz(centerFrequencyHz, spanHz));

        /// <summary>
        /// Lays a grid of DataPoints frequencies, one RBW apart, from the start of the span.
        /// </summary>
        protected override TuneResults Tune(long centerFrequencyHz, long spanHz, long rbwHz)
        {
            // Integer division decides the point count: a 1,000,000 Hz span at 3,000 Hz RBW gives
            // 333 + 1 = 334 points, the last at start + 999,000 Hz, just short of the span's end.
            var frequenciesHz = new long[spanHz / rbwHz + 1];
            var amplitudesDbm = new double[frequenciesHz.Length];
            for (var i = 0; i < frequenciesHz.Length; i++)
            {
                frequenciesHz[i] = centerFrequencyHz - spanHz / 2 + i * rbwHz;
                amplitudesDbm[i] = NoiseFloorDbm;
            }

            (_frequenciesHz, _amplitudesDbm) = (frequenciesHz, amplitudesDbm);
            // The amplitudes are reset to the bare floor until the next trace fills them, and
            // listeners are told the grid itself changed.
            _settings.UpdateScanParametersDisplay(centerFrequencyHz, spanHz, rbwHz);
            NotifyPropertyChanged(nameof(FrequenciesHz));
            return TuneResults.Success;
        }

        /// <summary>
        /// The pattern's readings, interpolated over the grid points inside the pattern's span, and
        /// the noise floor elsewhere, each with a little noise; one trace a sweep time.
        /// </summary>
        public override SpectrumTrace NextSpectrumTrace()
        {
            // Blocks the calling thread for one sweep time, which paces the traces at about 20 a
            // second.
            Thread.Sleep(SweepTimeMs);

            // Local copies keep one grid and one pattern for the whole trace, so a Tune or pattern
            // change during the loops cannot mix arrays of different lengths.
            var frequenciesHz = _frequenciesHz;
            var pattern = _traceInterpolator;
            var firstInPattern = -1;
            var countInPattern = 0;
            if (pattern != null)
            {
                var patternStartHz = pattern.OriginalTraceCenterHz - pattern.OriginalTraceSpanHz / 2;
                var patternStopHz = pattern.OriginalTraceCenterHz + pattern.OriginalTraceSpanHz / 2;
                for (var i = 0; i < frequenciesHz.Length; i++)
                {
                    // Because the grid ascends, the matching points are contiguous. For example,
                    // with 10 kHz steps from 100 MHz and a pattern spanning 100.05 to 100.15 MHz,
                    // firstInPattern is 5 and countInPattern is 11.
                    if (frequenciesHz[i] >= patternStartHz && frequenciesHz[i] <= patternStopHz)
                    {
                        firstInPattern = firstInPattern < 0 ? i : firstInPattern;
                        countInPattern++;
                    }
                }
            }

            // The interpolation spreads the readings from the first to the last point, so it needs two.
            var patternDbm = countInPattern > 1 ? pattern.InterpolatedTrace(countInPattern) : Array.Empty<double>();
            var amplitudesDbm = new double[frequenciesHz.Length];
            for (var i = 0; i < amplitudesDbm.Length; i++)
            {
                // With no overlap, firstInPattern is -1 and patternDbm is empty, so every point
                // falls back to the floor. A single overlapping point also gets the floor.
                var inPattern = i - firstInPattern >= 0 && i - firstInPattern < patternDbm.Length;
                // NextDouble lies in [0, 1), so the added noise lies in [-1, +1) dB around the
                // chosen value.
                amplitudesDbm[i] = (inPattern ? patternDbm[i - firstInPattern] : NoiseFloorDbm) + (_random.NextDouble() - 0.5) * NoiseDb;
            }

            _amplitudesDbm = amplitudesDbm;
            return new SpectrumTrace(frequenciesHz, amplitudesDbm);
        }

        /// <summary>
        /// A thousand steps across the span.
        /// </summary>
        public override long DefaultResolutionBandwidthHz(long centerFrequencyHz, long spanHz) => Math.Max(1, spanHz / 1_000);

        /// <summary>
        /// These bounds give up to 10,001 points at the finest RBW and 11 at the coarsest. Math.Max
        /// keeps each bound at 1 Hz or more, so Tune never divides by zero through them.
        /// </summary>
        public override long MinimumResolutionBandwidthHz(long centerFrequencyHz, long spanHz) => Math.Max(1, spanHz / 10_000);

        public override long MaximumResolutionBandwidthHz(long centerFrequencyHz, long spanHz) => Math.Max(1, spanHz / 10);
    }
}
