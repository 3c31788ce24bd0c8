/*
 * Shows the latest full scan as a dark green mountain series over frequency in MHz, with a
 * draggable horizontal line that sets an amplitude threshold; points above it are filled dark red
 * by the palette provider. RecreateChartData rebuilds the points from the frequency list at a -145
 * baseline. UpdateScanAmplitudes then overwrites Y values in place by index, so it only has an
 * effect after frequencies have been set. Dragging the line raises PropertyChanged, and the
 * handler copies Y1 into the palette provider, whose setter asks the surface to redraw.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using SciChart.Charting.Model.ChartSeries;
using SciChart.Charting.Model.DataSeries;
using SciChart.Data.Model;
using SciChart.Charting.Visuals.PaletteProviders;
using SpectrumAnalysis.Core.Data;
using SciChart.Charting.Visuals.RenderableSeries;
using SciChart.Drawing.Common;

namespace SpectrumAnalysis.UI.Charts.ViewModels
{
    public class ThresholdViewModel : FrequencyChartViewModel
    {
        /// <summary>
        /// The Y axis opens on -135 to -30 dBm and cannot be zoomed or panned beyond -135 to 0 dBm.
        /// </summary>
        private readonly DoubleRange _defaultVisibleRange = new DoubleRange(-135, -30);
        private readonly DoubleRange _maxVisibleRange = new DoubleRange(-135, 0);
        /// <summary>
        /// The same instance is the mountain series' palette provider and the target of the
        /// annotation handler, which ties the line position to the fill colour.
        /// </summary>
        private readonly ThresholdPaletteProvider _paletteProvider;
        private readonly XyDataSeries<double, double> _thresholdSeries;

        public ThresholdViewModel()
        {
            _thresholdSeries = new XyDataSeries<double, double>
            {
                SeriesName = "Threshold"
            };
            this.Name = "Threshold";
            _paletteProvider = new ThresholdPaletteProvider();
            
            CreateChartSeries();
            CreateChartAxes();

            // Y1 starts at the provider's default threshold of -70, so the line and the colouring
            // agree before any drag; dragging moves only vertically, in steps of 1 axis unit.
            var thresholdAnnotation = new HorizontalLineAnnotationViewModel
            {
                DragDirections = SciChart.Charting.XyDirection.YDirection,
                HorizontalAlignment = HorizontalAlignment.Stretch,
                IsEditable = true,
                LabelPlacement = SciChart.Charting.Visuals.Annotations.LabelPlacement.BottomRight,
                LabelTextFormatting = "0",
                ShowLabel = true,
                Stroke = Colors.Blue,
                Y1 = _paletteProvider.Threshold,
                YDragStep = 1
            };
            thresholdAnnotation.PropertyChanged += HorizontalLineAnnotation_PropertyChanged;
            Annotations.Add(thresholdAnnotation);
        }

        public override string Name { get; }

        private void HorizontalLineAnnotation_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Y1 is read from the first annotation rather than from sender, so the threshold line
            // has to stay at index 0.
            if (e.PropertyName.Equals("Y1", StringComparison.Ordinal) && Annotations.Count > 0)
            {
                _paletteProvider.Threshold = (double)Annotations[0].Y1;
            }
        }

        private void CreateChartSeries()
        {
            // ZeroLineY of -145 lies below the -135 axis floor, so the fill reaches the bottom
            // edge; -145 is also the placeholder amplitude, so points without data sit on that
            // baseline.
            RenderableSeries.Add(new MountainRenderableSeriesViewModel
            {
                AntiAliasing = false,
                DataSeries = _thresholdSeries,
                Fill = new SolidColorBrush(Colors.DarkGreen),
                PaletteProvider = _paletteProvider,
                StrokeThickness = 1,
                ZeroLineY = -145
            });
        }

        private void CreateChartAxes()
        {
            XAxes.Add(new NumericAxisViewModel
            {
                AxisAlignment = SciChart.Charting.Visuals.Axes.AxisAlignment.Bottom,
                DrawMajorBands = false,
                DrawMinorGridLines = false,
            });
            YAxes.Add(new NumericAxisViewModel
            {
                AxisAlignment = SciChart.Charting.Visuals.Axes.AxisAlignment.Left,
                AxisTitle = "Amplitude (dBm)",
                DrawMajorBands = false,
                DrawMinorGridLines = false,
                VisibleRange = _defaultVisibleRange,
                VisibleRangeLimit = _maxVisibleRange
            });
        }

        public override void RecreateChartData(ReadOnlySpan<long> frequenciesHz, bool expectPartialTraces)
        {
            if (frequenciesHz == null || frequenciesHz.Length == 0)
            {
                return;
            }

            // Suspending updates makes the clear and all appends show as one change instead of one
            // redraw per point.
            using (_thresholdSeries.SuspendUpdates())
            {
                _thresholdSeries.Clear();
                foreach (var frequencyHz in frequenciesHz)
                {
                    _thresholdSeries.Append(Frequency.FromHzToMhz(frequencyHz), -145);
                }
            }

            // Update the axes to match the frequencies range
            if (XAxes.Count <= 0)
            {
                return;
            }

            // The X range runs from the first to the last entry, e.g. 88 000 000 Hz to 108 000 000
            // Hz gives 88 to 108 MHz, so the frequencies are expected in ascending order.
            var frequencies = new DoubleRange(Frequency.FromHzToMhz(frequenciesHz[0]), Frequency.FromHzToMhz(frequenciesHz[frequenciesHz.Length - 1]));
            XAxes[0].VisibleRangeLimit = frequencies;
            XAxes[0].VisibleRange = frequencies;
        }

        public override void ClearChartData()
        {
            using (_thresholdSeries.SuspendUpdates())
            {
                // note: Using the .Clear() method causes scichart to throw exceptions, so just update the values instead.
                // when new data is provided, the new data is filled in
                for (int i = 0; i < _thresholdSeries.Count; i++)
                {
                    // X values stay as they are and only Y drops back to the -145 baseline, so the
                    // next scan can update points by index.
                    _thresholdSeries.Update(i, -145);
                }
            }
        }

        public override void UpdateScanAmplitudes(ReadOnlySpan<double> amplitudesDbm, bool isPartialScan = false)
        {
            UpdateScanAmplitudes(amplitudesDbm, 0, isPartialScan);
        }
        public override void UpdateScanAmplitudes(ReadOnlySpan<double> amplitudesDbm, int offsetDb, bool isPartialScan = false)
        {
            // Partial scans are ignored, so the chart only ever shows complete sweeps.
            if (amplitudesDbm == null || isPartialScan)
            {
                return;
            }

            using (_thresholdSeries.SuspendUpdates())
            {
                // Only indexes both sides have are written: 1000 amplitudes against 800 points
                // update 800, while 600 amplitudes leave points 600 to 799 at their old values.
                var numberOfPointsToUpdate = Math.Min(amplitudesDbm.Length, _thresholdSeries.Count);
                for (var i = 0; i < numberOfPointsToUpdate; ++i)
                {
                    // The offset is added to every amplitude, e.g. -80 dBm with offsetDb 3 is
                    // stored as -77.
                    _thresholdSeries.Update(i, amplitudesDbm[i] + offsetDb);
                }
            }
        }
    }

    // Custom palette provider that sets a threshold value
    internal class ThresholdPaletteProvider : IFillPaletteProvider
    {
        private readonly SolidColorBrush _aboveThresholdBrush = new SolidColorBrush(Colors.DarkRed);
        /// <summary>
        /// Starting threshold in axis units (dBm on this chart), matched by the annotation's
        /// initial Y1.
        /// </summary>
        private double _threshold = -70;
        /// <summary>
        /// Set only in OnBeginSeriesDraw, so it stays null until the first draw; the
        /// null-conditional checks in the Threshold setter cover that case.
        /// </summary>
        private XyDataSeries<double, double> _thresholdSeries;

        public double Threshold
        {
            get => _threshold;
            set
            {
                _threshold = value;
                // Invalidate the parent surface when the threshold is changed
                if (_thresholdSeries?.IsSuspended == false)
                {
                    _thresholdSeries?.InvalidateParentSurface();
                }
            }
        }

        public void OnBeginSeriesDraw(IRenderableSeries rSeries)
        {
            // The cast throws if the series is not an XyDataSeries of double X and Y; the cached
            // series is then read by index in OverrideFillBrush.
            _thresholdSeries = (XyDataSeries<double, double>)rSeries.DataSeries;
        }

        // method for drawing points
        public Brush OverrideFillBrush(IRenderableSeries rSeries, int index, IPointMetadata metadata)
        {
            // if the value is above a certain value, return a different brush
            if (_thresholdSeries.YValues[index] > Threshold)
            {
                // Only values strictly above the threshold are red, so a point exactly at -70
                // keeps the series fill.
                return _aboveThresholdBrush;
            }
            else
            {
                // returning null here uses the fill of the series
                return null;
            }
        }
    }
}
