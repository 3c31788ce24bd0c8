/*
 * A frequency band to watch, defined by a center frequency and a bandwidth; the MHz and start/stop
 * views derive from these two values. The class also holds live values for display: the latest
 * amplitude, its peak and whether the band fits an analyzer. It owns chart data: a one-point
 * amplitude series, plus two 1x500 heatmaps that record the most recent threshold outcomes, newest
 * in column 0. Callers push amplitudes through AmplitudeDbm, push threshold results through
 * UpdateThresholdTimecourse and call Validate against an analyzer's limits. Properties marked
 * JsonIgnore are left out of serialization.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Text.Json.Serialization;
using SciChart.Charting.Model.DataSeries;
using SpectrumAnalysis.Core.Data;
using SpectrumAnalysis.Devices;
using Heatmap2DArrayDataSeries = SciChart.Charting.Model.DataSeries.Heatmap2DArrayDataSeries;

namespace SpectrumAnalysis.UI.MonitoredBands
{
    public class MonitoredBand : INotifyPropertyChanged
    {
        private const long DefaultBandwidthHz = 20000;
        protected const int DefaultAmplitudeDbm = -130;

        private readonly Heatmap2DArrayDataSeries.UniformHeatmapDataSeries<double, double, double>
            _aboveThresholdHeatmapDataSeries;

        /// <summary>
        /// One row of 500 cells. Each update shifts the row right by one, so 500 is the history
        /// length. The loops below also hardcode 499 and 500.
        /// </summary>
        private readonly double[,] _aboveThresholdHeatmapData = new double[1, 500];

        private int _amplitudeDbm;

        private long _bandwidthHz;

        /// <summary>
        /// Holds exactly one point at x = 0. The constructor appends it, and AmplitudeDbm updates
        /// it in place.
        /// </summary>
        private readonly XyDataSeries<int, double> _amplitudeDataSeries = new XyDataSeries<int, double>();

        private readonly Heatmap2DArrayDataSeries.UniformHeatmapDataSeries<double, double, double>
            _belowThresholdHeatmapDataSeries;

        private readonly double[,] _belowThresholdHeatmapData = new double[1, 500];

        private string _description;

        private long _frequencyHz;

        private bool _isEnabled;

        private bool _isValid;

        private int _maxAmplitudeDbm;

        /// <summary>
        /// Start and end indices of this band within a trace. Callers set them, they default to (0,
        /// 0) and they are not serialized.
        /// </summary>
        [JsonIgnore]
        public (int startIndex, int endIndex) IndicesInTrace { get; set; } = (0, 0);

        /// <summary>
        /// A plain new MonitoredBand() binds here rather than to the optional-argument overload. It
        /// yields a disabled band with zero bandwidth, whereas new MonitoredBand(f) yields an
        /// enabled band 20000 Hz wide.
        /// </summary>
        public MonitoredBand() : this(0, 0, false, "", DefaultAmplitudeDbm)
        {
        }

        public MonitoredBand(long frequencyHz = 0, long bandwidthHz = DefaultBandwidthHz, bool isEnabled = true,
            string description = "", int amplitudeDbm = DefaultAmplitudeDbm)
        {
            _frequencyHz = frequencyHz;
            _isEnabled = isEnabled;
            _description = description;
            _amplitudeDbm = amplitudeDbm;
            // The peak always starts at -130, whatever amplitudeDbm is passed. A higher initial
            // amplitude shows up in MaxAmplitudeDbm only when AmplitudeDbm is next set.
            _maxAmplitudeDbm = DefaultAmplitudeDbm;
            _isValid = false;
            _bandwidthHz = bandwidthHz;

            // UpdateThresholdTimecourse and ClearThresholdTimecourse write into the arrays wrapped
            // here, then only invalidate the surface.
            _belowThresholdHeatmapDataSeries =
                new Heatmap2DArrayDataSeries.UniformHeatmapDataSeries<double, double, double>(
                    zValues: _belowThresholdHeatmapData, // 2D array: [row, col]
                    xStart: 0, // logical X coordinate of the left edge
                    xStep: 1, // width of each cell in “X units”
                    yStart: 0, // logical Y coordinate of the top edge (row 0)
                    yStep: 1.0
                );
            _aboveThresholdHeatmapDataSeries =
                new Heatmap2DArrayDataSeries.UniformHeatmapDataSeries<double, double, double>(
                    zValues: _aboveThresholdHeatmapData, // 2D array: [row, col]
                    xStart: 0, // logical X coordinate of the left edge
                    xStep: 1, // width of each cell in “X units”
                    yStart: 0, // logical Y coordinate of the top edge (row 0)
                    yStep: 1.0
                );

            // AmplitudeDbm updates index 0, so this point must exist before that setter is ever
            // used.
            _amplitudeDataSeries.Append(0, DefaultAmplitudeDbm);
        }


        public long CenterFreqHz
        {
            get => _frequencyHz;
            set
            {
                _frequencyHz = value;
                NotifyPropertyChanged(nameof(CenterFreqHz));
            }
        }

        [JsonIgnore]
        public double FrequencyMhz
        {
            get => Frequency.FromHzToMhz(CenterFreqHz);
            set => CenterFreqHz = Frequency.FromMhzToHz(value);
        }

        public long BandwidthHz
        {
            get => _bandwidthHz;
            set
            {
                _bandwidthHz = value;
                NotifyPropertyChanged(nameof(BandwidthHz));
            }
        }

        [JsonIgnore]
        public double BandwidthMhz
        {
            get => Frequency.FromHzToMhz(BandwidthHz);
            set => BandwidthHz = Frequency.FromMhzToHz(value);
        }

        public bool IsEnabled
        {
            get => _isEnabled;
            set
            {
                // Unchanged values return early, so the history is cleared only on a real change
                // from enabled to disabled.
                if (_isEnabled == value)
                {
                    return;
                }

                _isEnabled = value;
                NotifyPropertyChanged(nameof(IsEnabled));
                if (!_isEnabled)
                {
                    // Disabling the band resets all 500 cells in both heatmaps to zero.
                    ClearThresholdTimecourse();
                }
            }
        }

        [JsonIgnore]
        public long StartFrequencyHz
        {
            // Integer division truncates odd bandwidths. For example, center 100 with bandwidth 21
            // gives start 90 and stop 110, a span of 20.
            get => CenterFreqHz - (BandwidthHz / 2);
        }

        [JsonIgnore]
        public long StopFrequencyHz
        {
            get => CenterFreqHz + (BandwidthHz / 2);
        }

        [JsonIgnore]
        public double StartFrequencyMhz
        {
            get => Frequency.FromHzToMhz(StartFrequencyHz);
            set
            {
                // Keeps the stop fixed and moves the start. Example: with stop at 30 MHz, setting
                // start to 12 MHz gives bandwidth 18 MHz and center 21 MHz. The stop is captured
                // before either setter runs, so the in-between state does not matter.
                var stop = StopFrequencyHz;
                BandwidthHz = stop - Frequency.FromMhzToHz(value);
                CenterFreqHz = (Frequency.FromMhzToHz(value) + stop) / 2;
                NotifyPropertyChanged(nameof(StartFrequencyMhz));
                NotifyPropertyChanged(nameof(StartFrequencyHz));
            }
        }

        [JsonIgnore]
        public double StopFrequencyMhz
        {
            get => Frequency.FromHzToMhz(StopFrequencyHz);
            set
            {
                // Mirrors the start setter: the start is captured and kept fixed, and bandwidth
                // and center are recomputed from it.
                var start = StartFrequencyHz;
                BandwidthHz = Frequency.FromMhzToHz(value) - start;
                CenterFreqHz = (start + Frequency.FromMhzToHz(value)) / 2;
                NotifyPropertyChanged(nameof(StopFrequencyMhz));
                NotifyPropertyChanged(nameof(StopFrequencyHz));
            }
        }

        public string Description
        {
            get => _description;
            set
            {
                if (_description == value)
                {
                    return;
                }

                _description = value;
                NotifyPropertyChanged(nameof(Description));
            }
        }

        [JsonIgnore]
        public int AmplitudeDbm
        {
            get => _amplitudeDbm;
            set
            {
                // Notification happens only on a real change, but the peak check and the series
                // update run on every set.
                if (_amplitudeDbm != value)
                {
                    _amplitudeDbm = value;
                    NotifyPropertyChanged(nameof(AmplitudeDbm));
                }

                // The peak only rises here. Lowering it is left to callers through the public
                // MaxAmplitudeDbm setter.
                if (_amplitudeDbm > _maxAmplitudeDbm)
                {
                    MaxAmplitudeDbm = _amplitudeDbm;
                }

                // Suspending updates batches the point change, so the chart redraws once when the
                // scope is disposed.
                using (_amplitudeDataSeries.SuspendUpdates())
                {
                    _amplitudeDataSeries.Update(0, _amplitudeDbm);
                }
            }
        }

        [JsonIgnore]
        public int MaxAmplitudeDbm
        {
            get => _maxAmplitudeDbm;
            set
            {
                if (_maxAmplitudeDbm == value)
                {
                    return;
                }

                _maxAmplitudeDbm = value;
                NotifyPropertyChanged(nameof(MaxAmplitudeDbm));
            }
        }

        [JsonIgnore]
        public bool IsValid
        {
            get => _isValid;
            set
            {
                if (value == _isValid)
                {
                    return;
                }

                _isValid = value;
                NotifyPropertyChanged(nameof(IsValid));
            }
        }

        [JsonIgnore]
        public XyDataSeries<int, double> AmplitudeDataSeries
        {
            get => _amplitudeDataSeries;
        }

        [JsonIgnore]
        public Heatmap2DArrayDataSeries.UniformHeatmapDataSeries<double, double, double> BelowThresholdDataSeries
        {
            get => _belowThresholdHeatmapDataSeries;
        }

        [JsonIgnore]
        public Heatmap2DArrayDataSeries.UniformHeatmapDataSeries<double, double, double> AboveThresholdDataSeries
        {
            get => _aboveThresholdHeatmapDataSeries;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Lets callers re-raise the AmplitudeDbm notification when the value has not changed,
        /// because the setter stays silent in that case.
        /// </summary>
        public void EmitAmplitudePropertyChanged()
        {
            NotifyPropertyChanged(nameof(AmplitudeDbm));
        }

        /// <summary>
        /// Matches on center and bandwidth only. A null argument makes the first comparison false,
        /// so the second operand never dereferences it.
        /// </summary>
        private bool Equals(MonitoredBand monitoredBand)
        {
            return CenterFreqHz == monitoredBand?.CenterFreqHz && BandwidthHz == monitoredBand.BandwidthHz;
        }

        private void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public void RefreshAmplitudeSeriesSurface()
        {
            _amplitudeDataSeries.InvalidateParentSurface();
        }

        /// <summary>
        /// Called once per sample. The two rows are complements: column 0 gets 1 in exactly one of
        /// them.
        /// </summary>
        public void UpdateThresholdTimecourse(bool isAboveThreshold)
        {
            using (_belowThresholdHeatmapDataSeries.SuspendUpdates())
            {
                using (_aboveThresholdHeatmapDataSeries.SuspendUpdates())
                {
                    // The loop counts down so each cell copies its left neighbour before that
                    // neighbour is overwritten. The oldest value, in column 499, is dropped.
                    for (var i = 499; i > 0; i--)
                    {
                        _belowThresholdHeatmapData[0, i] = _belowThresholdHeatmapData[0, i - 1];
                        _aboveThresholdHeatmapData[0, i] = _aboveThresholdHeatmapData[0, i - 1];
                    }

                    _belowThresholdHeatmapData[0, 0] = isAboveThreshold ? 0 : 1;
                    _aboveThresholdHeatmapData[0, 0] = isAboveThreshold ? 1 : 0;

                    _belowThresholdHeatmapDataSeries.InvalidateParentSurface();
                }
            }
        }

        public void ClearThresholdTimecourse()
        {
            using (_belowThresholdHeatmapDataSeries.SuspendUpdates())
            {
                using (_aboveThresholdHeatmapDataSeries.SuspendUpdates())
                {
                    for (var i = 0; i < 500; i++)
                    {
                        _belowThresholdHeatmapData[0, i] = 0;
                        _aboveThresholdHeatmapData[0, i] = 0;
                    }

                    _belowThresholdHeatmapDataSeries.InvalidateParentSurface();
                }
            }
        }

        /// <summary>
        /// With a null analyzer, IsValid keeps its previous value. The checks run in order: start
        /// in range, stop in range, then bandwidth at most MaximumBandwidthUsingSubscansHz. The
        /// first failure sets false, and all bounds are inclusive.
        /// </summary>
        public void Validate(SpectrumAnalyzer spectrumAnalyzer)
        {
            if (spectrumAnalyzer == null)
            {
                return;
            }

            // Example: center 5000 Hz with bandwidth 20000 Hz gives a start of -5000 Hz. That
            // fails against any minimum above -5000.
            if (StartFrequencyHz < spectrumAnalyzer.MinimumFrequencyHz ||
                StartFrequencyHz > spectrumAnalyzer.MaximumFrequencyHz)
            {
                IsValid = false;
                return;
            }

            if (StopFrequencyHz < spectrumAnalyzer.MinimumFrequencyHz ||
                StopFrequencyHz > spectrumAnalyzer.MaximumFrequencyHz)
            {
                IsValid = false;
                return;
            }

            if (BandwidthHz > spectrumAnalyzer.MaximumBandwidthUsingSubscansHz)
            {
                IsValid = false;
                return;
            }

            IsValid = true;
        }
    }
}
