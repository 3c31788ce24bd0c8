/*
 * Accumulates full spectrum scans into a density heatmap whose cells count how often the trace
 * passes a given frequency and whole-dBm amplitude, losing a little on every scan.
 * RecreateChartData sizes an int buffer of 136 amplitude rows by at most 2048 frequency columns
 * and wraps it in a uniform heatmap series. Each scan given to UpdateScanAmplitudes stamps a 3x3
 * block around each column's sample and then fades that column, merging neighbouring samples by
 * their maximum when the scan is longer than the buffer is wide. ColorIntensity rescales the
 * palette, and redraws from updates wait while the chart is hidden until the IsVisible setter
 * shows it again.
 */
using System;
using SciChart.Charting.Model.ChartSeries;
using SciChart.Charting.Model.DataSeries.Heatmap2DArrayDataSeries;
using SciChart.Charting.Visuals.Axes;
using SciChart.Charting.Visuals.RenderableSeries;
using SciChart.Data.Model;
using SpectrumAnalysis.Core.Data;
using SciChart.Charting.Model.DataSeries;
using SpectrumAnalysis.UI.Utils;


namespace SpectrumAnalysis.UI.Charts.ViewModels
{
    public class DensityViewModel : FrequencyChartViewModel
    {
        // The style of drawing for the Density
        private enum DensityStyle
        {
            CircularPoint,
            VerticalPoint,
            Line
        }

        public override string Name { get; } = "Density";

        #region Fields

        // The amount densities are incremented if they are hit again
        protected const int DensityIncrement = 20;

        // The amount that the density of each point is decreased on each scan
        protected const int DensityDecrement = 5;

        /// <summary>
        /// Upper bound for cell counts and the palette maximum when ColorIntensity is 0;
        /// IncrementPointInHeatmapBuffer and UpdateUsingLines add nothing to a cell that has
        /// reached it.
        /// </summary>
        protected const int MaximumColormapValue = 600;

        // The largest number of frequency columns held in the density heatmap
        private const int MaxFrequenciesInDensity = 2048;

        // The style currently in use
        private const DensityStyle Style = DensityStyle.CircularPoint;

        // A buffer to store the data corresponding to the density heatmap
        private int[,] _densityHeatmapBuffer;

        // The heatmap series containing the density of points for the graph
        private UniformHeatmapDataSeries<double, int, int> _densityHeatmapSeries;

        /// <summary>
        /// Initial y view in dBm; the limit below spans the same -135 to 0 dBm as the buffer's 136
        /// rows.
        /// </summary>
        private readonly DoubleRange _defaultVisibleRange = new DoubleRange(-135, -30);
        private readonly DoubleRange _maxVisibleRange = new DoubleRange(-135, 0);

        private double _colorIntensity = 50;

        // The number of scanned frequencies merged into each column of the heatmap buffer
        private double _frequenciesPerPointInHeatmapBuffer = 1;

        #endregion

        #region Constructor

        /// <summary>
        /// The buffer and data series stay null until RecreateChartData gets at least two
        /// frequencies, so ClearChartData and scan updates need that call first.
        /// </summary>
        public DensityViewModel()
        {
            CreateChartSeries();
            CreateChartAxes();
        }

        #endregion

        #region Properties

        /// <summary>
        /// The update methods skip their redraw while IsVisible is false, so this is the one redraw
        /// for those scans; the series is null until RecreateChartData runs, hence the
        /// null-conditional call.
        /// </summary>
        public override bool IsVisible
        {
            get => base.IsVisible;
            set
            {
                base.IsVisible = value;

                // Invalidate the heatmap upon becoming visible again since scans could have been done while invisible
                if (IsVisible)
                    _densityHeatmapSeries?.InvalidateParentSurface();
            }
            
        }

        public double ColorIntensity
        {
            get => _colorIntensity;
            set
            {
                // Values outside 0 to 100 are ignored and keep the current palette.
                if (value < 0 || value > 100)
                    return;
                
                _colorIntensity = value;
                // Needs at least one renderable series, and changes nothing unless the first one
                // is a uniform heatmap.
                if (RenderableSeries[0] is UniformHeatmapRenderableSeriesViewModel renderable)
                {
                    // Higher intensity lowers the palette maximum so fewer hits reach the top
                    // colour: 50 gives 600 - 0.5 × 600 = 300, 80 gives 120, and 100 gives 0.
                    var colormapMaxValue = MaximumColormapValue - ((_colorIntensity / 100) * MaximumColormapValue);
                    renderable.ColorMap =
                        new HeatmapColorPalette
                        {
                            Minimum = 0,
                            Maximum = colormapMaxValue,
                            GradientStops = ColorGradients.BlueToGreenToYellowToRed
                        };
                }
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Adds the one heatmap renderable that ColorIntensity and RecreateChartData address as
        /// RenderableSeries[0], and only then sets the default intensity of 50 through the
        /// property, which builds its palette with a maximum of 300.
        /// </summary>
        private void CreateChartSeries()
        {
            RenderableSeries.Add(new UniformHeatmapRenderableSeriesViewModel 
            { 
                AntiAliasing = true,
            });            

            // Set the density of the graph
            ColorIntensity = 50;
        }

        private void CreateChartAxes()
        {
            // The x axis gets no range here; RecreateChartData sets both its limit and visible
            // range, in MHz, from each new frequency list.
            XAxes.Add(new NumericAxisViewModel
            {
                AxisAlignment = AxisAlignment.Bottom,
                DrawMajorBands = false,
                DrawMinorGridLines = false,
            });
            YAxes.Add(new NumericAxisViewModel
            {
                AxisAlignment = AxisAlignment.Left,
                AxisTitle = "Amplitude (dBm)",
                DrawMajorBands = false,
                DrawMinorGridLines = false,
                VisibleRangeLimit = _maxVisibleRange,
                VisibleRange = _defaultVisibleRange,
            });
        }

        #endregion

        #region Method Implementations

        /// <summary>
        /// Rebuilds the buffer for a new frequency list and throws away all density history. A list
        /// of fewer than two frequencies has no step, so it returns early and keeps the previous
        /// series.
        /// </summary>
        public override void RecreateChartData(ReadOnlySpan<long> frequenciesHz, bool expectPartialTraces)
        {
            if (frequenciesHz == null || frequenciesHz.Length < 2)
                return;

            // Recreate the data series
            if (frequenciesHz.Length <= MaxFrequenciesInDensity)
            {
                // One row per whole dBm, with row r standing for r - 135 dBm to match the series'
                // y start of MinimumAmplitudeDbm and step 1, and one column per frequency.
                _densityHeatmapBuffer = new int[1 + (MaximumAmplitudeDbm - MinimumAmplitudeDbm), frequenciesHz.Length];
                var frequencyStartMhz = Frequency.FromHzToMhz(frequenciesHz[0]);
                // The step comes from the first two frequencies alone, so the columns sit on the
                // listed frequencies when the list is evenly spaced.
                var frequencyStepMhz = Frequency.FromHzToMhz(frequenciesHz[1] - frequenciesHz[0]);
                _densityHeatmapSeries =
                    new UniformHeatmapDataSeries<double, int, int>(_densityHeatmapBuffer, frequencyStartMhz, frequencyStepMhz, MinimumAmplitudeDbm, 1)
                        { SeriesName = "Density" };
            }
            else
            {
                _densityHeatmapBuffer = new int[1 + (MaximumAmplitudeDbm - MinimumAmplitudeDbm), MaxFrequenciesInDensity];
                // Scan points per column as a fraction, which the update methods use to pick each
                // column's window: 3000 frequencies give 3000 / 2048 ≈ 1.465.
                _frequenciesPerPointInHeatmapBuffer = ((double)frequenciesHz.Length) / MaxFrequenciesInDensity;

                var frequencyStartMhz = Frequency.FromHzToMhz(frequenciesHz[0]);
                // Spreads the whole span over 2047 gaps so column 0 sits at the first frequency
                // and column 2047 at the last; a 100 MHz span gives steps of 100 / 2047 MHz.
                var steps = (Frequency.FromHzToMhz(frequenciesHz[frequenciesHz.Length - 1] - frequenciesHz[0])) / (MaxFrequenciesInDensity - 1);

                _densityHeatmapSeries =
                    new UniformHeatmapDataSeries<double, int, int>(_densityHeatmapBuffer, frequencyStartMhz, steps,
                        MinimumAmplitudeDbm, 1)
                        { SeriesName = "Density" };
            }

            // Set the data series on the viewmodel
            if (RenderableSeries.Count > 0)
                RenderableSeries[0].DataSeries = _densityHeatmapSeries;

            // Set the visible ranges on the x-axis
            if (XAxes.Count == 0)
                return;

            // The axis is bounded to the first and last frequency in MHz, also when columns are
            // merged; with no x axis the method stops before this, after the new series is already
            // attached.
            var xRange = new DoubleRange(Frequency.FromHzToMhz(frequenciesHz[0]),
                Frequency.FromHzToMhz(frequenciesHz[frequenciesHz.Length - 1]));

            XAxes[0].VisibleRangeLimit = xRange;
            XAxes[0].VisibleRange = xRange;
        }

        /// <summary>
        /// Zeroes every cell in place, keeping the buffer size and series from RecreateChartData,
        /// so density builds again from nothing; unlike the update methods it redraws even while
        /// hidden.
        /// </summary>
        public override void ClearChartData()
        {
            using (_densityHeatmapSeries.SuspendUpdates())
            {
                for (int i = 0; i < _densityHeatmapBuffer.GetLength(0); i++)
                {
                    for (int j = 0; j < _densityHeatmapBuffer.GetLength(1); j++)
                    {
                        _densityHeatmapBuffer[i, j] = 0;
                    }
                }
            }

            _densityHeatmapSeries.InvalidateParentSurface();
        }

        #region Data Update Methods
        public override void UpdateScanAmplitudes(ReadOnlySpan<double> amplitudesDbm, bool isPartialScan = false)
        {
            UpdateScanAmplitudes(amplitudesDbm, 0, isPartialScan);
        }

        public override void UpdateScanAmplitudes(ReadOnlySpan<double> amplitudesDbm, int offsetDb, bool isPartialScan = false)
        {
            // Do nothing for partial scans
            if (isPartialScan)
                return;

            // offsetDb is added to each sample before it maps to a row, so an offset of 5 moves a
            // -80 dBm sample from row 55 to row 60.
            UpdateUsingCircularPoints(amplitudesDbm, offsetDb);
        }

        #endregion

        #region Private Helper Methods to update DensityViewModel

        // This implementation uses points rather than vertical lines for the density graph
        private void UpdateUsingCircularPoints(ReadOnlySpan<double> amplitudesDbm, int offsetDb)
        {
            using (_densityHeatmapSeries.SuspendUpdates())
            {
                // A scan that fits maps sample i to column i; a shorter scan leaves the columns
                // past its end neither stamped nor faded.
                if (amplitudesDbm.Length <= _densityHeatmapBuffer.GetLength(1))
                {
                    for (var frequencyIndex = 0; frequencyIndex < amplitudesDbm.Length; frequencyIndex++)
                    {
                        // The cast truncates toward zero before the offset is added, so -80.7 dBm
                        // with no offset becomes -80, row 55.
                        var amplitude = (int)amplitudesDbm[frequencyIndex] + offsetDb;

                        // With MaximumAmplitudeDbm at 0 this equals the amplitude minus
                        // MinimumAmplitudeDbm, so -135 dBm is row 0 and 0 dBm is row 135.
                        var heatmapValueStart = (MaximumAmplitudeDbm - MinimumAmplitudeDbm) + amplitude;
                        // The sample's cell gets 20 and the eight cells around it 10 each; cells
                        // outside the buffer are skipped, so a +1 dBm sample, row 136, still adds
                        // 10 along row 135.
                        IncrementPointInHeatmapBuffer(heatmapValueStart, frequencyIndex, DensityIncrement);
                        // Stamps put into column i + 1 are faded when that column's turn comes,
                        // but those put into column i - 1 land after its fade and keep their full
                        // 10 until the next scan.
                        IncrementPointInHeatmapBuffer(heatmapValueStart + 1, frequencyIndex - 1, 10);
                        IncrementPointInHeatmapBuffer(heatmapValueStart + 1, frequencyIndex, 10);
                        IncrementPointInHeatmapBuffer(heatmapValueStart + 1, frequencyIndex + 1, 10);
                        IncrementPointInHeatmapBuffer(heatmapValueStart, frequencyIndex - 1, 10);
                        IncrementPointInHeatmapBuffer(heatmapValueStart, frequencyIndex + 1, 10);
                        IncrementPointInHeatmapBuffer(heatmapValueStart - 1, frequencyIndex - 1, 10);
                        IncrementPointInHeatmapBuffer(heatmapValueStart - 1, frequencyIndex, 10);
                        IncrementPointInHeatmapBuffer(heatmapValueStart - 1, frequencyIndex + 1, 10);

                        // The fade runs after this column's increments, so a repeated hit at the
                        // centre nets +15 per scan. Every increment is a multiple of 5, which
                        // keeps cells from dropping below zero. This loop covers rows 0 to 135.
                        for (var row = 0; row <= MaximumAmplitudeDbm - MinimumAmplitudeDbm; row++)
                        {
                            if (_densityHeatmapBuffer[row, frequencyIndex] > 0)
                                _densityHeatmapBuffer[row, frequencyIndex] -= DensityDecrement;
                        }
                    }
                }
                else
                {
                    // More samples than columns: each column takes the strongest sample of its
                    // window, so a narrow peak still shows after merging.
                    for (var frequencyIndex = 0; frequencyIndex < _densityHeatmapBuffer.GetLength(1); frequencyIndex++)
                    {
                        // Both bounds are inclusive and rounded outward, so neighbouring windows
                        // overlap: with a ratio of 1.465, column 0 reads samples 0 to 2 and column
                        // 1 reads 1 to 3.
                        var frequencyStartIndex = (int)Math.Floor(frequencyIndex * _frequenciesPerPointInHeatmapBuffer);
                        var frequencyEndIndex = (int)Math.Ceiling(frequencyIndex * _frequenciesPerPointInHeatmapBuffer + _frequenciesPerPointInHeatmapBuffer);
                        frequencyEndIndex = frequencyEndIndex > amplitudesDbm.Length - 1 ? amplitudesDbm.Length - 1 : frequencyEndIndex;

                        // Starting at -135 dBm lifts weaker samples to row 0, so a window holding
                        // only such samples still stamps the bottom row instead of falling outside
                        // the buffer.
                        var largestAmplitude = (double)MinimumAmplitudeDbm;
                        for (var index = frequencyStartIndex; index <= frequencyEndIndex; index++)
                        {
                            if (amplitudesDbm[index] + offsetDb > largestAmplitude)
                                largestAmplitude = amplitudesDbm[index] + offsetDb;
                        }

                        var amplitude = (int) largestAmplitude;
                        var heatmapValueStart = (MaximumAmplitudeDbm - MinimumAmplitudeDbm) + amplitude;
                        IncrementPointInHeatmapBuffer(heatmapValueStart, frequencyIndex, DensityIncrement);
                        IncrementPointInHeatmapBuffer(heatmapValueStart + 1, frequencyIndex - 1, 10);
                        IncrementPointInHeatmapBuffer(heatmapValueStart + 1, frequencyIndex, 10);
                        IncrementPointInHeatmapBuffer(heatmapValueStart + 1, frequencyIndex + 1, 10);
                        IncrementPointInHeatmapBuffer(heatmapValueStart, frequencyIndex - 1, 10);
                        IncrementPointInHeatmapBuffer(heatmapValueStart, frequencyIndex + 1, 10);
                        IncrementPointInHeatmapBuffer(heatmapValueStart - 1, frequencyIndex - 1, 10);
                        IncrementPointInHeatmapBuffer(heatmapValueStart - 1, frequencyIndex, 10);
                        IncrementPointInHeatmapBuffer(heatmapValueStart - 1, frequencyIndex + 1, 10);

                        for (var row = 0; row <= MaximumAmplitudeDbm - MinimumAmplitudeDbm; row++)
                        {
                            if (_densityHeatmapBuffer[row, frequencyIndex] > 0)
                                _densityHeatmapBuffer[row, frequencyIndex] -= DensityDecrement;
                        }
                    }
                }
            }

            if(IsVisible)
                _densityHeatmapSeries.InvalidateParentSurface();
        }

        /// <summary>
        /// Out-of-range rows or columns are ignored, which lets callers stamp neighbours at the
        /// edges without checks. The cap is tested before adding, so a cell at 595 takes a full 20
        /// and ends at 615, after which it can only fade.
        /// </summary>
        protected void IncrementPointInHeatmapBuffer(int row, int column, int increment)
        {
            if (row >= 0 && row < _densityHeatmapBuffer.GetLength(0) && column >= 0 &&
                column < _densityHeatmapBuffer.GetLength(1))
            {
                if (_densityHeatmapBuffer[row, column] < MaximumColormapValue)
                    _densityHeatmapBuffer[row, column] += increment;
            }
        }

        /// <summary>
        /// Like the circular-point update but stamps only the sample's own column: 20 on its row
        /// and 10 on the rows just above and below, then the same fade of 5; long scans are merged
        /// by window maximum in the same way.
        /// </summary>
        private void UpdateUsingVerticalPoints(ReadOnlySpan<double> amplitudesDbm, int offsetDb)
        {
            using (_densityHeatmapSeries.SuspendUpdates())
            {
                if (amplitudesDbm.Length <= _densityHeatmapBuffer.GetLength(1))
                {
                    for (var frequencyIndex = 0; frequencyIndex < amplitudesDbm.Length; frequencyIndex++)
                    {
                        var amplitude = (int)amplitudesDbm[frequencyIndex] + offsetDb;

                        var heatmapValueStart = (MaximumAmplitudeDbm - MinimumAmplitudeDbm) + amplitude;
                        IncrementPointInHeatmapBuffer(heatmapValueStart, frequencyIndex, DensityIncrement);
                        IncrementPointInHeatmapBuffer(heatmapValueStart + 1, frequencyIndex, 10);
                        IncrementPointInHeatmapBuffer(heatmapValueStart - 1, frequencyIndex, 10);

                        for (var row = 0; row <= MaximumAmplitudeDbm - MinimumAmplitudeDbm; row++)
                        {
                            if (_densityHeatmapBuffer[row, frequencyIndex] > 0)
                                _densityHeatmapBuffer[row, frequencyIndex] -= DensityDecrement;
                        }
                    }
                }
                else
                {
                    for (var frequencyIndex = 0; frequencyIndex < _densityHeatmapBuffer.GetLength(1); frequencyIndex++)
                    {
                        var frequencyStartIndex = (int)Math.Floor(frequencyIndex * _frequenciesPerPointInHeatmapBuffer);
                        var frequencyEndIndex = (int)Math.Ceiling(frequencyIndex * _frequenciesPerPointInHeatmapBuffer + _frequenciesPerPointInHeatmapBuffer);
                        frequencyEndIndex = frequencyEndIndex > amplitudesDbm.Length - 1 ? amplitudesDbm.Length - 1 : frequencyEndIndex;

                        var largestAmplitude = (double)MinimumAmplitudeDbm;
                        for (var index = frequencyStartIndex; index <= frequencyEndIndex; index++)
                        {
                            if (amplitudesDbm[index] + offsetDb > largestAmplitude)
                                largestAmplitude = amplitudesDbm[index] + offsetDb;
                        }

                        var amplitude = (int)largestAmplitude;

                        var heatmapValueStart = (MaximumAmplitudeDbm - MinimumAmplitudeDbm) + amplitude;
                        IncrementPointInHeatmapBuffer(heatmapValueStart, frequencyIndex, DensityIncrement);
                        IncrementPointInHeatmapBuffer(heatmapValueStart + 1, frequencyIndex, 10);
                        IncrementPointInHeatmapBuffer(heatmapValueStart - 1, frequencyIndex, 10);

                        for (var row = 0; row <= MaximumAmplitudeDbm - MinimumAmplitudeDbm; row++)
                        {
                            if (_densityHeatmapBuffer[row, frequencyIndex] > 0)
                                _densityHeatmapBuffer[row, frequencyIndex] -= DensityDecrement;
                        }
                    }
                }
            }

            if (IsVisible)
                _densityHeatmapSeries.InvalidateParentSurface();
        }


        /// <summary>
        /// Fills each column up to just below the trace level, with no separate fade: rows under
        /// the level gain 10 and rows from the level up lose 10, so a -100 dBm sample adds to rows
        /// 0 to 34 and fades rows 35 to 134.
        /// </summary>
        private void UpdateUsingLines(ReadOnlySpan<double> amplitudesDbm, int offsetDb)
        {
            using (_densityHeatmapSeries.SuspendUpdates())
            {
                if (amplitudesDbm.Length <= _densityHeatmapBuffer.GetLength(1))
                {
                    for (var i = 0; i < amplitudesDbm.Length; i++)
                    {
                        var amplitude = (int)amplitudesDbm[i] + offsetDb;

                        // A sample outside -135 to 0 dBm leaves its column untouched, with no fade
                        // either.
                        if (amplitude >= MinimumAmplitudeDbm && amplitude <= MaximumAmplitudeDbm)
                        {
                            // The loop ends at row 134, so the top row, 0 dBm, is never changed by
                            // this method.
                            for (var j = 0; j < MaximumAmplitudeDbm - MinimumAmplitudeDbm; j++)
                            {
                                // A cell under the level that has reached 600 takes the else
                                // branch, dropping to 590 for that scan and climbing back on the
                                // next.
                                if (j < (MaximumAmplitudeDbm - MinimumAmplitudeDbm) + amplitude &&
                                    _densityHeatmapBuffer[j, i] < MaximumColormapValue)
                                    _densityHeatmapBuffer[j, i] += 10;
                                else if (_densityHeatmapBuffer[j, i] > 0)
                                    _densityHeatmapBuffer[j, i] -= 10;
                            }
                        }
                    }
                }
                else
                {
                    for (var frequencyIndex = 0; frequencyIndex < _densityHeatmapBuffer.GetLength(1); frequencyIndex++)
                    {
                        var frequencyStartIndex = (int)Math.Floor(frequencyIndex * _frequenciesPerPointInHeatmapBuffer);
                        var frequencyEndIndex = (int)Math.Ceiling(frequencyIndex * _frequenciesPerPointInHeatmapBuffer + _frequenciesPerPointInHeatmapBuffer);
                        frequencyEndIndex = frequencyEndIndex > amplitudesDbm.Length - 1 ? amplitudesDbm.Length - 1 : frequencyEndIndex;

                        var largestAmplitude = (double)MinimumAmplitudeDbm;
                        for (var index = frequencyStartIndex; index <= frequencyEndIndex; index++)
                        {
                            if (amplitudesDbm[index] + offsetDb > largestAmplitude)
                                largestAmplitude = amplitudesDbm[index] + offsetDb;
                        }

                        var amplitude = (int)largestAmplitude;

                        // Since the window maximum starts at -135 dBm, only a merged level above 0
                        // dBm skips the column here.
                        if (amplitude >= MinimumAmplitudeDbm && amplitude <= MaximumAmplitudeDbm)
                        {
                            for (var j = 0; j < MaximumAmplitudeDbm - MinimumAmplitudeDbm; j++)
                            {
                                if (j < (MaximumAmplitudeDbm - MinimumAmplitudeDbm) + amplitude &&
                                    _densityHeatmapBuffer[j, frequencyIndex] < MaximumColormapValue)
                                    _densityHeatmapBuffer[j, frequencyIndex] += 10;
                                else if (_densityHeatmapBuffer[j, frequencyIndex] > 0)
                                    _densityHeatmapBuffer[j, frequencyIndex] -= 10;
                            }
                        }
                    }
                }
            }

            if (IsVisible)
                _densityHeatmapSeries.InvalidateParentSurface();
        }

        #endregion

        #endregion
    }
}
