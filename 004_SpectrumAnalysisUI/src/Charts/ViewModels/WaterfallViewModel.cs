/*
 * Keeps a scrolling waterfall of full scans in a two-dimensional buffer: rows are sweeps, with row
 * 0 the newest, and columns are frequency points, capped at 2048. RecreateChartData has to run
 * first because it allocates the buffer and wraps it in a uniform heatmap series with X in MHz and
 * one Y unit per sweep; ClearChartData and UpdateScanAmplitudes both use those fields. Each full
 * scan shifts every row down by one and writes the new spectrum into row 0, taking the maximum
 * over groups of inputs when there are more frequencies than columns. The colour properties each
 * replace the heatmap palette on the first renderable series, so the last one set decides the
 * colours.
 */
using System;
using SciChart.Charting.Model.ChartSeries;
using SciChart.Charting.Model.DataSeries.Heatmap2DArrayDataSeries;
using SciChart.Charting.Visuals.Axes;
using SciChart.Charting.Visuals.RenderableSeries;
using SciChart.Data.Model;
using SpectrumAnalysis.Core.Data;
using SpectrumAnalysis.UI.Utils;

namespace SpectrumAnalysis.UI.Charts.ViewModels
{
    public class WaterfallViewModel : FrequencyChartViewModel
    {
        /// <summary>
        /// Column limit for the buffer; longer frequency lists are grouped into this many columns.
        /// </summary>
        private const int MaxFrequenciesInWaterfall = 2048;
        private double[,] _waterfallHeatmapBuffer;

        private UniformHeatmapDataSeries<double, int, double> _waterfallHeatmapSeries;
        private double _colorIntensity = 50;
        private int _colorMapLowerBound = -135;
        private int _colorMapUpperBound = -60;
        /// <summary>
        /// Input frequencies per buffer column, e.g. 8192 frequencies give 4.0; set only when the
        /// list exceeds 2048 and otherwise keeps its previous value.
        /// </summary>
        private double _frequenciesPerPointInHeatmapBuffer = 1.0;
        /// <summary>
        /// Number of buffer rows allocated at the next RecreateChartData and the height of the Y
        /// axis range.
        /// </summary>
        private int _maxScansVisible = 500;

        public override string Name { get; } = "Waterfall";

        public WaterfallViewModel()
        {
            // The series must exist before the axes and colour setup, because the ColorIntensity
            // setter reads RenderableSeries[0].
            CreateChartSeries();
            CreateChartAxes();
        }

        public override bool IsVisible
        {
            get => base.IsVisible;
            set
            {
                base.IsVisible = value;

                if (IsVisible)
                {
                    // UpdateScanAmplitudes skips the redraw while hidden, so becoming visible
                    // redraws to show scans that arrived in the meantime.
                    _waterfallHeatmapSeries?.InvalidateParentSurface();
                }
            }
        }

        public int MaxScansVisible
        {
            get => _maxScansVisible;
            set
            {
                _maxScansVisible = value;
                if (YAxes.Count == 0)
                {
                    return;
                }
                // Only the axis changes here; the buffer keeps its row count until
                // RecreateChartData is called again.
                YAxes[0].VisibleRangeLimit = new DoubleRange(0, _maxScansVisible);
                YAxes[0].VisibleRange = new DoubleRange(0, _maxScansVisible);
            }
        }

        /// <summary>
        /// Lowest value a colour bound can take; also written into every empty buffer cell, so
        /// empty cells draw the palette's lowest colour.
        /// </summary>
        public static int ColorMapMinimum => -135;

        public static int ColorMapMaximum => 0;

        public double ColorIntensity
        {
            get => _colorIntensity;
            set
            {
                // Values outside 0 to 100 are ignored without any change.
                if (value < 0 || value > 100)
                {
                    return;
                }

                _colorIntensity = value;

                if (RenderableSeries[0] is UniformHeatmapRenderableSeriesViewModel waterfall)
                {
                    // Higher intensity lowers the palette top so weaker signals reach the hottest
                    // colour: 0 gives -25, 50 gives -60, 100 gives -95.
                    var upperBoundColor = (-25 - _colorIntensity / 100.0 * 70);
                    // The minimum is fixed at -130 here and does not use ColorMapLowerBound.
                    waterfall.ColorMap = new HeatmapColorPalette
                    {
                        Minimum = -130,
                        
                        Maximum = upperBoundColor,
                        GradientStops = ColorGradients.BlueToGreenToYellowToRed
                    };
                }
            }
        }

        public int ColorMapLowerBound
        {
            get => _colorMapLowerBound;
            set
            {
                // Clamps to -135 through 0, e.g. -150 becomes -135 and 10 becomes 0.
                if (value < ColorMapMinimum)
                {
                    _colorMapLowerBound = ColorMapMinimum;
                }
                else if (value > ColorMapMaximum)
                {
                    _colorMapLowerBound = ColorMapMaximum;
                }
                else
                {
                    _colorMapLowerBound = value;
                }

                OnPropertyChanged(nameof(ColorMapLowerBound));

                // Keeps lower no greater than upper by pushing upper up, e.g. upper -60 with lower
                // set to -40 makes both -40.
                if (_colorMapLowerBound > _colorMapUpperBound)
                {
                    _colorMapUpperBound = _colorMapLowerBound;
                    OnPropertyChanged(nameof(ColorMapUpperBound));
                }

                // Apply the color map change to the renderer.
                if (RenderableSeries[0] is UniformHeatmapRenderableSeriesViewModel waterfall)
                {
                    waterfall.ColorMap = new HeatmapColorPalette
                    {
                        Minimum = ColorMapLowerBound,
                        Maximum = ColorMapUpperBound,
                        GradientStops = ColorGradients.BlueToGreenToYellowToRed
                    };
                }
            }
        }

        public int ColorMapUpperBound
        {
            get => _colorMapUpperBound;
            set
            {
                if (value < ColorMapMinimum)
                {
                    _colorMapUpperBound = ColorMapMinimum;
                }
                else if (value > ColorMapMaximum)
                {
                    _colorMapUpperBound = ColorMapMaximum;
                }
                else
                {
                    _colorMapUpperBound = value;
                }

                OnPropertyChanged(nameof(ColorMapUpperBound));

                // Mirrors the lower-bound setter: lowering upper below lower drags lower down with
                // it.
                if (_colorMapUpperBound < _colorMapLowerBound)
                {
                    _colorMapLowerBound = _colorMapUpperBound;
                    OnPropertyChanged(nameof(ColorMapLowerBound));
                }

                // Apply the color map change to the renderer.
                if (RenderableSeries[0] is UniformHeatmapRenderableSeriesViewModel waterfall)
                {
                    waterfall.ColorMap = new HeatmapColorPalette
                    {
                        Minimum = ColorMapLowerBound,
                        Maximum = ColorMapUpperBound,
                        GradientStops = ColorGradients.BlueToGreenToYellowToRed
                    };
                }
            }
        }

        private void CreateChartSeries()
        {
            RenderableSeries.Add(new UniformHeatmapRenderableSeriesViewModel
            {
                AntiAliasing = false,
            });
            
            // Initialize the default color intensity for entire waterfall
            ColorIntensity = 50;
        }

        private void CreateChartAxes()
        {
            XAxes.Add(new NumericAxisViewModel
            {
                AxisAlignment = AxisAlignment.Bottom,
                DrawMajorBands = false,
                DrawMinorGridLines = false,
            });

            // The Y axis counts sweeps from 0 to MaxScansVisible and is flipped.
            YAxes.Add(new NumericAxisViewModel
            {
                AxisAlignment = AxisAlignment.Left,
                AxisTitle = "Sweep",
                DrawMajorBands = false,
                DrawMinorGridLines = false,
                FlipCoordinates = true,
                VisibleRangeLimit = new DoubleRange(0, MaxScansVisible),
                VisibleRange = new DoubleRange(0, MaxScansVisible)
            });
        }

        public override void RecreateChartData(ReadOnlySpan<long> frequenciesHz, bool expectPartialTraces)
        {
            // Fewer than two frequencies give no step, so the previous series is kept.
            if (frequenciesHz == null || frequenciesHz.Length < 2)
            {
                return;
            }
            
            // There are constraints on the number of frequencies we can display on the waterfall chart
            // so we need to determine how to manage the frequencies we have. The HeatMap we're using for the waterfall
            // is capped at 2048 frequency data points.
            if (frequenciesHz.Length <= MaxFrequenciesInWaterfall)
            {
                // E.g. 1000 frequencies with 500 scans allocate 500 rows by 1000 columns, one
                // column per frequency.
                _waterfallHeatmapBuffer = new double[MaxScansVisible, frequenciesHz.Length];

                for (var sweep = 0; sweep < MaxScansVisible; sweep++)
                {
                    for (var freq = 0; freq < frequenciesHz.Length; freq++)
                    {
                        _waterfallHeatmapBuffer[sweep, freq] = ColorMapMinimum; // "empty" frequency bin.
                    }
                }

                var xStart = Frequency.FromHzToMhz(frequenciesHz[0]); // in MHz
                // The step is taken from the first two frequencies, so the spacing has to be
                // uniform.
                var xStep = Frequency.FromHzToMhz(frequenciesHz[1] - frequenciesHz[0]);
                // Y starts at 0 with step 1, so row index and sweep number match on the axis.
                _waterfallHeatmapSeries = new UniformHeatmapDataSeries<double, int, double>(_waterfallHeatmapBuffer, xStart, xStep, 0, 1)
                {
                    SeriesName = "Waterfall"
                };
            }
            else
            {
                _waterfallHeatmapBuffer = new double[MaxScansVisible, MaxFrequenciesInWaterfall];
                // The ratio is kept for UpdateScanAmplitudes, which uses it to map input samples
                // onto columns.
                _frequenciesPerPointInHeatmapBuffer = (double)frequenciesHz.Length / MaxFrequenciesInWaterfall;

                for (var sweep = 0; sweep < MaxScansVisible; sweep++)
                {
                    for (var freq = 0; freq < MaxFrequenciesInWaterfall; freq++)
                    {
                        _waterfallHeatmapBuffer[sweep, freq] = ColorMapMinimum; // "empty" frequency bin.
                    }
                }

                var xStart = Frequency.FromHzToMhz(frequenciesHz[0]); // in MHz
                // The span is spread over 2048 columns so the first and last land on the end
                // frequencies, e.g. 100 to 300 MHz gives 200 / 2047, about 0.0977 MHz per column.
                var xStep = Frequency.FromHzToMhz(frequenciesHz[frequenciesHz.Length - 1] - frequenciesHz[0]) / (MaxFrequenciesInWaterfall - 1);
                _waterfallHeatmapSeries = new UniformHeatmapDataSeries<double, int, double>(_waterfallHeatmapBuffer, xStart, xStep, 0, 1)
                {
                    SeriesName = "Waterfall"
                };
            }

            // With no renderable series the new data series is built but not attached.
            if (RenderableSeries.Count == 0)
            {
                return;
            }

            RenderableSeries[0].DataSeries = _waterfallHeatmapSeries;

            // Update the axes to match the frequencies range
            XAxes[0].AutoRange = AutoRange.Always;
        }

        /// <summary>
        ///	The heatmap takes up way to much memory so the best we can do is null out the values in it.
        /// </summary>
        public override void ClearChartData()
        {
            // The buffer keeps its size and every cell is reset to ColorMapMinimum; calling this
            // before RecreateChartData dereferences a null series.
            using (_waterfallHeatmapSeries.SuspendUpdates())
            {
                for (var sweep = 0; sweep < _waterfallHeatmapBuffer.GetLength(0); sweep++)
                {
                    for (var freq = 0; freq < _waterfallHeatmapBuffer.GetLength(1); freq++)
                    {
                        _waterfallHeatmapBuffer[sweep, freq] = ColorMapMinimum; // "empty" frequency bin.
                    }
                }
            }
            
            _waterfallHeatmapSeries.InvalidateParentSurface();
        }

        public override void UpdateScanAmplitudes(ReadOnlySpan<double> amplitudesDbm, bool isPartialScan = false)
        {
            UpdateScanAmplitudes(amplitudesDbm, 0, isPartialScan);
        }
        public override void UpdateScanAmplitudes(ReadOnlySpan<double> amplitudesDbm, int offsetDb, bool isPartialScan = false)
        {
            if (isPartialScan)
            {
                return;
            }

            // Array.Copy treats the two-dimensional array in row-major order, so copying all but
            // the last row forward by one row width moves row r to r + 1 and drops the oldest row;
            // overlapping source and destination are handled by Array.Copy.
            using (_waterfallHeatmapSeries.SuspendUpdates())
            {
                // Move back every frequency band by 1 on the Y axis, overriding the oldest scan with the spectrum we're currently storing.
                Array.Copy(_waterfallHeatmapBuffer, 0, _waterfallHeatmapBuffer, _waterfallHeatmapBuffer.GetLength(1), _waterfallHeatmapBuffer.Length - _waterfallHeatmapBuffer.GetLength(1));

                // Row 0 still holds the previous scan after the shift, so with fewer amplitudes
                // than columns the columns past the new data keep the old values.
                if (amplitudesDbm.Length <= _waterfallHeatmapBuffer.GetLength(1))
                {
                    // N samples is less than or equal to max frequencies we can show, so fill them all in.
                    for (var i = 0; i < amplitudesDbm.Length; i++)
                    {
                        _waterfallHeatmapBuffer[0, i] = amplitudesDbm[i] + offsetDb;
                    }
                }
                else
                {
                    // There are more frequencies present than were can be displayed. For each frequency we can display, grab the max of the frequency
                    // samples that were cut off.
                    for (var i = 0; i < _waterfallHeatmapBuffer.GetLength(1); i++)
                    {
                        // With a ratio of 4.0, column 0 reads samples 0 to 4 inclusive and column
                        // 1 reads 4 to 8; with 2.5, column 1 reads 2 to 5.
                        var startIndex = (int)Math.Floor(i * _frequenciesPerPointInHeatmapBuffer);
                        var endIndex = (int)Math.Ceiling(i * _frequenciesPerPointInHeatmapBuffer + _frequenciesPerPointInHeatmapBuffer);
                        // The end index is clamped to the last sample, e.g. column 2047 at ratio
                        // 4.0 asks for 8192 and reads up to 8191.
                        endIndex = endIndex > (amplitudesDbm.Length - 1) ? amplitudesDbm.Length - 1 : endIndex;

                        // Starting at ColorMapMinimum keeps any group whose peak is below -135 at
                        // -135.
                        double utilized = ColorMapMinimum;
                        for (var j = startIndex; j <= endIndex; j++)
                        {
                            if (amplitudesDbm[j] + offsetDb > utilized)
                            {
                                utilized = amplitudesDbm[j] + offsetDb;
                            }
                        }

                        _waterfallHeatmapBuffer[0, i] = utilized;
                    }
                }
            }

            // Hidden charts skip the redraw; the IsVisible setter redraws when the chart is shown
            // again.
            if (IsVisible)
            {
                _waterfallHeatmapSeries.InvalidateParentSurface();
            }
        }
    }
}
