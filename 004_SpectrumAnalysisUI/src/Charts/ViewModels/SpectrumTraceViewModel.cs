/*
 * Shows a frequency‑versus‑amplitude spectrum on a SciChart chart: live, maximum‑hold,
 * minimum‑hold, reference and optional partial‑sweep traces, plus user markers. RecreateChartData
 * must run first: it fixes the frequency X values of every trace and fills them with placeholder
 * amplitudes. UpdateScanAmplitudes then changes only Y values by index, sending each scan to the
 * partial trace, the full trace or both, according to the mode chosen at recreation. Series are
 * found by data‑series reference or by series name, and renderable series order decides drawing
 * order. Markers exist as scatter points plus text annotations, and both are cleared together.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using SciChart.Charting;
using SciChart.Charting.ChartModifiers;
using SciChart.Charting.Model.ChartSeries;
using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.Visuals;
using SciChart.Charting.Visuals.Annotations;
using SciChart.Charting.Visuals.Axes;
using SciChart.Charting.Visuals.PointMarkers;
using SciChart.Core.Extensions;
using SciChart.Data.Model;
using SpectrumAnalysis.Core.Data;
using SpectrumAnalysis.UI.Utils;

namespace SpectrumAnalysis.UI.Charts.ViewModels
{
    /// <summary>
    /// View model for building charts displaying a frequency spectrum consisting of frequency vs. amplitude.
    /// </summary>
    public class SpectrumTraceViewModel : FrequencyChartViewModel
    {
        /// <summary>
        /// Starting amplitude window in dBm. The Y axis opens at -135 to -30 dBm.
        /// </summary>
        private readonly DoubleRange _defaultVisibleRange;
        /// <summary>
        /// Hard limit on the Y axis. Users cannot zoom or pan beyond -135 to 0 dBm.
        /// </summary>
        private readonly DoubleRange _maxVisibleRange;
        private ICommand? _addMarkerCommand;
        private bool _autoscale;
        private ICommand? _clearMarkersCommand;
        private ICommand? _disableAutoscalingCommand;
        /// <summary>
        /// Set by RecreateChartData and read by UpdateScanAmplitudes to choose which traces a scan
        /// updates.
        /// </summary>
        private bool _expectPartialTraces;
        private ICommand? _removeReferenceTraceCommand;


        public SpectrumTraceViewModel(bool showXAxisLabel = false, bool showChartControls = true)
        {
            _defaultVisibleRange = new DoubleRange(-135.0, -30.0);
            _maxVisibleRange = new DoubleRange(-135.0, 0.0);

            Name = "Spectrum Trace";
            PartialTraceLineSeries = new XyDataSeries<double, double> { SeriesName = "Active Trace" };
            PartialTraceIndicatorLineSeries = new XyDataSeries<double, double> { SeriesName = "Vertical Indicator" };
            FullTraceLineSeries = new XyDataSeries<double, double> { SeriesName = "Current Trace" };
            MaxTraceLineSeries = new XyDataSeries<double, double> { SeriesName = "Max Trace" };
            MinTraceLineSeries = new XyDataSeries<double, double> { SeriesName = "Min Trace" };
            ReferenceLineSeries = new XyDataSeries<double, double>();
            MarkerSeries = new XyDataSeries<double, double> { SeriesName = "Markers", AcceptsUnsortedData = true };

            CreateChartSeries();
            CreateChartAxes(showXAxisLabel);

            AreChartControlsVisible = showChartControls;
        }


        public override string Name { get; }

        /// <summary>
        /// Matches on the literal name "Reference Trace". AddReferenceTrace sets the series name to
        /// its traceName argument, so this is true only when that argument was exactly this string.
        /// </summary>
        public bool HasReferenceTrace => RenderableSeries.Any(renderableSeries => renderableSeries.DataSeries.SeriesName == "Reference Trace");

        /// <summary>
        /// Automatically adjust the Amplitude (Y axis) range to the active trace line.
        /// </summary>
        public bool Autoscale
        {
            get => _autoscale;
            set
            {
                // The field is set before the axis is touched. The property getter therefore
                // already reports the new state while the range changes.
                _autoscale = value;

                // Turning autoscale on fits the Y axis to the min/max‑hold data. Turning it off
                // sets the full -135..0 limit, not the initial -135..-30 window. With no Y axis
                // yet, only the flag changes.
                if (YAxes.Count > 0)
                    YAxes[0].VisibleRange = _autoscale ? SeriesValueRange() : new DoubleRange(-135.0, 0.0);

                OnPropertyChanged(nameof(Autoscale));
            }
        }

        /// <summary>
        /// Each command is created on first access with ??= and reused afterwards, so bindings
        /// always get the same instance.
        /// </summary>
        public ICommand DisableAutoscalingCommand => _disableAutoscalingCommand ??= new RelayCommand(param => { Autoscale = false; });

        public ICommand ClearMarkersCommand => _clearMarkersCommand ??= new RelayCommand(param => ClearMarkers());

        public ICommand AddMarkerCommand => _addMarkerCommand ??= new RelayCommand(AddMarker);

        public ICommand RemoveReferenceTraceCommand => _removeReferenceTraceCommand ??= new RelayCommand(param => RemoveReferenceTrace());


        /// <summary>
        /// Gets the line series which plots the current active trace.
        /// </summary>
        protected XyDataSeries<double, double> PartialTraceLineSeries { get; }

        /// <summary>
        /// Vertical line at the end of the partial trace line series.
        /// </summary>
        protected XyDataSeries<double, double> PartialTraceIndicatorLineSeries { get; }

        /// <summary>
        /// Gets the line series which plots the current complete trace.
        /// </summary>
        protected XyDataSeries<double, double> FullTraceLineSeries { get; }

        /// <summary>
        /// Gets the line series which plots the maximum trace on the chart.
        /// </summary>
        protected XyDataSeries<double, double> MaxTraceLineSeries { get; }

        /// <summary>
        /// Gets the line series which plots the minimum trace on the chart.
        /// </summary>
        protected XyDataSeries<double, double> MinTraceLineSeries { get; }

        protected XyDataSeries<double, double> ReferenceLineSeries { get; }

        protected XyDataSeries<double, double> MarkerSeries { get; }


        /// <summary>
        /// Replaces any previous reference trace. The single ReferenceLineSeries object is reused,
        /// so at most one reference trace is shown.
        /// </summary>
        public void AddReferenceTrace(IEnumerable<(double freqMhz, double amplitudedbm)> trace, string traceName)
        {
            if (trace == null)
                return;

            // The old renderable is removed before the data is cleared. The chart then never draws
            // the old line with new points.
            RemoveReferenceTrace();
            ReferenceLineSeries.Clear();

            // Suspending updates batches all appends into one redraw instead of one per point.
            using (ReferenceLineSeries.SuspendUpdates())
            {
                ReferenceLineSeries.SeriesName = traceName;
                foreach ((double f, double a) in trace)
                    ReferenceLineSeries.Append(f, a);
            }

            // Blue, drawn after every series added earlier, so it appears above them.
            RenderableSeries.Add(new LineRenderableSeriesViewModel
            {
                AntiAliasing = false,
                DataSeries = ReferenceLineSeries,
                Stroke = Colors.Blue,
                StrokeThickness = 1
            });
        }

        public void RemoveReferenceTrace()
        {
            // Matches by data‑series reference rather than by name, so any traceName works. Only
            // the first match is removed, and the call does nothing when no reference trace is
            // shown.
            IRenderableSeriesViewModel? refRenderableSeries = RenderableSeries
                .FirstOrDefault(renderableSeries => renderableSeries.DataSeries == ReferenceLineSeries);

            if (refRenderableSeries != null)
                RenderableSeries.Remove(refRenderableSeries);
        }

        /// <summary>
        /// Pairs X and Y values with Zip. The pairs are produced lazily when the result is
        /// enumerated, not when this method is called.
        /// </summary>
        public IEnumerable<(double freqMhz, double amplitudeDbm)> LastTrace() => FullTraceLineSeries.XValues.Zip(FullTraceLineSeries.YValues, (freqMhz, amplitudeDbm) => (freqMhz, amplitudeDbm));

        public IEnumerable<(double freqMhz, double amplitudeDbm)> MaxTrace() => MaxTraceLineSeries.XValues.Zip(MaxTraceLineSeries.YValues, (freqMhz, amplitudeDbm) => (freqMhz, amplitudeDbm));


        /// <summary>
        /// Ignores any parameter that is not a CursorModifier. The cursor's data values are unboxed
        /// as double, which assumes both axes are numeric double axes.
        /// </summary>
        private void AddMarker(object commandParameter)
        {
            if (commandParameter is not CursorModifier cursorModifier)
                return;

            var cursorX = (double)cursorModifier.XAxisInfo.DataValue;
            var cursorY = (double)cursorModifier.YAxisInfo.DataValue;

            using (MarkerSeries.SuspendUpdates())
            {
                // MarkerSeries accepts unsorted data, so markers can be appended in any X order.
                MarkerSeries.Append(cursorX, cursorY);

                // The label rounds half away from zero to two decimals, so a cursor at -45.678 dBm
                // reads -45.68 dBm.
                Annotations.Add(new TextAnnotationViewModel
                {
                    Text = $"({Math.Round(cursorX, 2, MidpointRounding.AwayFromZero)} MHz, {Math.Round(cursorY, 2, MidpointRounding.AwayFromZero)} dBm)",
                    FontSize = 14,
                    HorizontalAnchorPoint = HorizontalAnchorPoint.Center,
                    X1 = cursorX,
                    Y1 = cursorY
                });
            }
        }

        private void ClearMarkers()
        {
            MarkerSeries.Clear();

            // Matches are gathered first and removed afterwards, because removing items from
            // Annotations while enumerating it would break the enumeration.
            List<TextAnnotationViewModel> textAnnotationsToRemove = new();
            foreach (IAnnotationViewModel annotation in Annotations)
            {
                // Removes every text annotation, not just marker labels, so any other text
                // annotation on the chart also disappears.
                if (annotation is TextAnnotationViewModel textAnnotation)
                    textAnnotationsToRemove.Add(textAnnotation);
            }
            
            foreach (TextAnnotationViewModel textAnnotation in textAnnotationsToRemove)
                Annotations.Remove(textAnnotation);
        }


        /// <summary>
        /// Order matters: max‑hold, then live trace, then markers. Later series draw on top, so
        /// markers stay visible over both lines.
        /// </summary>
        private void CreateChartSeries()
        {
            RenderableSeries.Add(new LineRenderableSeriesViewModel
            {
                AntiAliasing = false,
                DataSeries = MaxTraceLineSeries,
                Stroke = Colors.DarkRed,
                StrokeThickness = 1
            });

            RenderableSeries.Add(new LineRenderableSeriesViewModel
            {
                AntiAliasing = false,
                DataSeries = FullTraceLineSeries,
                Stroke = Colors.Green,
                StrokeThickness = 1
            });

            RenderableSeries.Add(new XyScatterRenderableSeriesViewModel
            {
                AntiAliasing = false,
                DataSeries = MarkerSeries,
                Stroke = Colors.Orange,
                StrokeThickness = 1,
                PointMarker = new EllipsePointMarker
                {
                    Stroke = Colors.Orange,
                    Fill = Colors.Orange,
                    Width = 10,
                    Height = 10
                }
            });
            // The handler goes on the last added series, the marker scatter, so hiding markers can
            // also hide their labels.
            RenderableSeries[^1].PropertyChanged += MarkerRenderableSeries_PropertyChanged;
        }

        private void MarkerRenderableSeries_PropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            // Reacts only to visibility changes and compares the property name ordinally.
            if (!e.PropertyName.Equals(nameof(XyScatterRenderableSeriesViewModel.IsVisible), StringComparison.Ordinal))
                return;

            if (sender is not XyScatterRenderableSeriesViewModel renderableSeries)
                return;

            foreach (IAnnotationViewModel annotation in Annotations)
            {
                // Applies to every annotation on the chart, not only marker labels.
                annotation.IsHidden = !(renderableSeries.IsVisible);
            }
        }

        /// <summary>
        /// The X axis gets its range from RecreateChartData. The Y axis starts at the default
        /// window and is limited to the maximum range.
        /// </summary>
        private void CreateChartAxes(bool showXAxisTitle)
        {
            XAxes.Add(new NumericAxisViewModel
            {
                AxisAlignment = AxisAlignment.Bottom,
                AxisBandsFill = Colors.Transparent,
                AxisTitle = showXAxisTitle ? "Frequency (MHz)" : null,
                DrawMinorGridLines = false
            });

            YAxes.Add(new NumericAxisViewModel
            {
                AxisAlignment = AxisAlignment.Left,
                AxisTitle = "Amplitude (dBm)",
                DrawMajorBands = false,
                DrawMinorGridLines = false,
                VisibleRangeLimit = _maxVisibleRange,
                VisibleRange = _defaultVisibleRange
            });
        }

        public override void RecreateChartData(ReadOnlySpan<long> frequenciesHz, bool expectPartialTraces)
        {
            // At least two frequencies are required. With fewer, all series, markers and axes are
            // left unchanged.
            if (frequenciesHz == null || frequenciesHz.Length < 2)
                return;

            _expectPartialTraces = expectPartialTraces;
            // The partial trace series are added to or removed from the chart before their data is
            // rebuilt.
            if (_expectPartialTraces)
                ShowPartialTraceSeries();
            else
                HidePartialTraceSeries();

            // All six data series are suspended together, so the chart redraws once after the full
            // rebuild.
            using (PartialTraceLineSeries.SuspendUpdates())
            using (PartialTraceIndicatorLineSeries.SuspendUpdates())
            using (FullTraceLineSeries.SuspendUpdates())
            using (MaxTraceLineSeries.SuspendUpdates())
            using (MinTraceLineSeries.SuspendUpdates())
            using (MarkerSeries.SuspendUpdates())
            {
                PartialTraceLineSeries.Clear();
                PartialTraceIndicatorLineSeries.Clear();
                FullTraceLineSeries.Clear();
                MaxTraceLineSeries.Clear();
                MinTraceLineSeries.Clear();
                // Markers are dropped because their positions may not fit the new frequency grid.
                // This also removes all text annotations.
                ClearMarkers();

                foreach (long frequencyHz in frequenciesHz)
                {
                    var frequencyMhz = Frequency.FromHzToMhz(frequencyHz);
                    // Partial‑trace points are shifted right by the MHz value of 10 000 Hz
                    // relative to the full trace. All traces start at -140 dBm.
                    PartialTraceLineSeries.Append(frequencyMhz + Frequency.FromHzToMhz(10_000), -140);
                    FullTraceLineSeries.Append(frequencyMhz, -140);
                    MaxTraceLineSeries.Append(frequencyMhz, -140);
                    // Max‑hold starts at -140 and min‑hold at 5, so the first scan always replaces
                    // both. For example, a reading of -70 dBm is above -140 and below 5, so it
                    // becomes both the max and the min.
                    MinTraceLineSeries.Append(frequencyMhz, 5);
                }
            }

            if (XAxes.Count == 0)
                return;

            // The first and last frequencies set the X limit. A descending input would give a
            // reversed range.
            DoubleRange xRange = new(Frequency.FromHzToMhz(frequenciesHz[0]), Frequency.FromHzToMhz(frequenciesHz[^1]));
            XAxes[0].VisibleRangeLimit = xRange;
            XAxes[0].VisibleRange = xRange;
        }

        /// <summary>
        /// Keeps the frequency grid and markers and resets only amplitudes to the same placeholders
        /// RecreateChartData uses.
        /// </summary>
        public override void ClearChartData()
        {
            using (PartialTraceIndicatorLineSeries.SuspendUpdates())
            using (PartialTraceLineSeries.SuspendUpdates())
            using (FullTraceLineSeries.SuspendUpdates())
            using (MaxTraceLineSeries.SuspendUpdates())
            using (MinTraceLineSeries.SuspendUpdates())
            {
                PartialTraceIndicatorLineSeries.Clear();

                // Uses the full trace's count for all four series. This relies on
                // RecreateChartData having given them equal lengths.
                for (int i = 0; i < FullTraceLineSeries.Count; i++)
                {
                    PartialTraceLineSeries.Update(i, -140);
                    FullTraceLineSeries.Update(i, -140);
                    MaxTraceLineSeries.Update(i, -140);
                    MinTraceLineSeries.Update(i, 5);
                }
            }
        }

        public override void UpdateScanAmplitudes(ReadOnlySpan<double> amplitudesDbm, bool isPartialScan = false) => UpdateScanAmplitudes(amplitudesDbm, 0, isPartialScan);

        /// <summary>
        /// offsetDb is added to every amplitude. For example, -80 with an offset of 10 is stored as
        /// -70.
        /// </summary>
        public override void UpdateScanAmplitudes(ReadOnlySpan<double> amplitudesDbm, int offsetDb, bool isPartialScan = false)
        {
            if (amplitudesDbm == null)
                return;

            // In partial mode, a partial scan updates only the moving trace. A completed scan
            // updates it and also the full, max and min traces. Outside partial mode every scan
            // goes to the full trace, whatever isPartialScan says.
            if (_expectPartialTraces && isPartialScan)
            {
                UpdatePartialTrace(amplitudesDbm, offsetDb);
            }
            else if (_expectPartialTraces && !isPartialScan)
            {
                UpdatePartialTrace(amplitudesDbm, offsetDb);
                UpdateFullTrace(amplitudesDbm, offsetDb);
            }
            else if (!_expectPartialTraces)
            {
                UpdateFullTrace(amplitudesDbm, offsetDb);
            }
        }


        private void UpdatePartialTrace(ReadOnlySpan<double> amplitudesDbm, int offsetDb)
        {
            using (PartialTraceLineSeries.SuspendUpdates())
            using (PartialTraceIndicatorLineSeries.SuspendUpdates())
            {
                // Values fill the trace from index 0. Amplitudes beyond the trace length are
                // ignored.
                for (int i = 0; i < amplitudesDbm.Length && i < PartialTraceLineSeries.Count; i++)
                {
                    PartialTraceLineSeries.Update(i, amplitudesDbm[i] + offsetDb);
                }

                // Set any remaining points to the noise floor.
                for (int i = amplitudesDbm.Length; i < PartialTraceLineSeries.Count; i++)
                {
                    PartialTraceLineSeries.Update(i, -140);
                }

                // Update the indicator line
                PartialTraceIndicatorLineSeries.Clear();
                // With 3 amplitudes on a 5‑point trace, indices 0–2 get data, 3–4 are reset to
                // -140, and the indicator is drawn at the X of index 2.
                var lastIndex = Math.Min(amplitudesDbm.Length, PartialTraceLineSeries.Count) - 1;
                // An empty scan leaves no indicator. Returning inside the using blocks still
                // disposes them, so updates resume.
                if (lastIndex < 0)
                    return;

                var lastX = PartialTraceLineSeries.XValues[lastIndex];
                // Two points at the same X from -140 to 5 dBm form a vertical line marking how far
                // the sweep has reached.
                PartialTraceIndicatorLineSeries.Append(lastX, -140);
                PartialTraceIndicatorLineSeries.Append(lastX, 5);
            }
        }

        private void UpdateFullTrace(ReadOnlySpan<double> amplitudesDbm, int offsetDb)
        {
            using (FullTraceLineSeries.SuspendUpdates())
            using (MaxTraceLineSeries.SuspendUpdates())
            using (MinTraceLineSeries.SuspendUpdates())
            {
                // The hold traces are compared with the offset value, the same one written to the
                // live trace.
                for (int i = 0; i < amplitudesDbm.Length && i < FullTraceLineSeries.Count; i++)
                {
                    FullTraceLineSeries.Update(i, amplitudesDbm[i] + offsetDb);

                    // Max‑hold only rises and min‑hold only falls. For example, if the max holds
                    // -60 and a new reading is -80, -60 stays.
                    if (MaxTraceLineSeries.YValues[i] < amplitudesDbm[i] + offsetDb)
                        MaxTraceLineSeries.Update(i, amplitudesDbm[i] + offsetDb);

                    if (MinTraceLineSeries.YValues[i] > amplitudesDbm[i] + offsetDb)
                        MinTraceLineSeries.Update(i, amplitudesDbm[i] + offsetDb);
                }
            }
        }

        private void ShowPartialTraceSeries()
        {
            // Existing series are checked by name, so repeated calls do not add duplicate partial
            // lines.
            var hasPartialTraceLine = false;
            var hasPartialTraceIndicatorLine = false;
            foreach (var renderableSeries in RenderableSeries)
            {
                switch (renderableSeries.DataSeries.SeriesName)
                {
                    case "Active Trace":
                        hasPartialTraceLine = true; break;
                    case "Vertical Indicator":
                        hasPartialTraceIndicatorLine = true; break;
                }
            }

            if (!hasPartialTraceLine)
            {
                // The partial lines are translucent white: alpha 50 for the trace and 75 for the
                // indicator, out of 255.
                RenderableSeries.Add(new LineRenderableSeriesViewModel
                {
                    AntiAliasing = false,
                    DataSeries = PartialTraceLineSeries,
                    Stroke = Color.FromArgb(50, 255, 255, 255),
                    StrokeThickness = 1
                });
            }

            if (!hasPartialTraceIndicatorLine)
            {
                RenderableSeries.Add(new LineRenderableSeriesViewModel
                {
                    AntiAliasing = false,
                    DataSeries = PartialTraceIndicatorLineSeries,
                    Stroke = Color.FromArgb(75, 255, 255, 255),
                    StrokeThickness = 1
                });
            }

            // The marker scatter is removed and added again so it sits last and draws over the
            // newly added partial lines.
            var markerSeries = RenderableSeries.FirstOrDefault(renderableSeries =>
                renderableSeries.DataSeries.SeriesName == MarkerSeries.SeriesName);
            if (markerSeries == null)
                return;

            // The handler is detached from the old instance before the new one subscribes. The new
            // instance is built from scratch, so settings changed on the old one are not carried
            // over.
            markerSeries.PropertyChanged -= MarkerRenderableSeries_PropertyChanged;
            RenderableSeries.Remove(markerSeries);

            RenderableSeries.Add(new XyScatterRenderableSeriesViewModel
            {
                AntiAliasing = false,
                DataSeries = MarkerSeries,
                Stroke = Colors.Orange,
                StrokeThickness = 1,
                PointMarker = new EllipsePointMarker
                {
                    Stroke = Colors.Orange,
                    Fill = Colors.Orange,
                    Width = 10,
                    Height = 10
                }
            });
            RenderableSeries[^1].PropertyChanged += MarkerRenderableSeries_PropertyChanged;
        }

        /// <summary>
        /// Only the renderables are removed. Their data series stay in place, and
        /// UpdateScanAmplitudes no longer writes to them outside partial mode.
        /// </summary>
        private void HidePartialTraceSeries()
        {
            IRenderableSeriesViewModel? partialTraceRenderableSeries = null;
            IRenderableSeriesViewModel? partialTraceIndicatorSeries = null;

            foreach (var renderableSeries in RenderableSeries)
            {
                switch (renderableSeries.DataSeries.SeriesName)
                {
                    case "Active Trace":
                        partialTraceRenderableSeries = renderableSeries; break;
                    case "Vertical Indicator":
                        partialTraceIndicatorSeries = renderableSeries; break;
                }
            }

            if (partialTraceRenderableSeries != null)
                RenderableSeries.Remove(partialTraceRenderableSeries);

            if (partialTraceIndicatorSeries != null)
                RenderableSeries.Remove(partialTraceIndicatorSeries);
        }

        /// <summary>
        /// Adds a marker where the mouse button was released. It ignores events that are not mouse
        /// button events or that do not come from a SciChartSurface.
        /// </summary>
        public override void OnMouseUp(object? eventArgs)
        {
            if (eventArgs is not MouseButtonEventArgs arg)
                return;

            if (arg.Source is not SciChartSurface surface)
                return;

            // Only the first X and Y axes are used to convert pixels into data values.
            var xCoordCalc = surface.XAxes[0].GetCurrentCoordinateCalculator();
            var yCoordCalc = surface.YAxes[0].GetCurrentCoordinateCalculator();

            // The position is taken relative to the modifier surface, the coordinate space the
            // axis calculators map from.
            Point pos = arg.GetPosition(surface.ModifierSurface as UIElement);
            var cursorX = xCoordCalc.GetDataValue(pos.X);
            var cursorY = yCoordCalc.GetDataValue(pos.Y);

            using (MarkerSeries.SuspendUpdates())
            {
                MarkerSeries.Append(cursorX, cursorY);

                Annotations.Add(new TextAnnotationViewModel
                {
                    Text = $"({Math.Round(cursorX, 2, MidpointRounding.AwayFromZero)} MHz, {Math.Round(cursorY, 2, MidpointRounding.AwayFromZero)} dBm)",
                    FontSize = 14,
                    HorizontalAnchorPoint = HorizontalAnchorPoint.Center,
                    X1 = cursorX,
                    Y1 = cursorY
                });
            }
        }

        /// <summary>
        /// Autoscale is cleared first, which sets the Y range to -135..0, and then the base reset
        /// runs.
        /// </summary>
        protected override void ResetZoom()
        {
            // Turn off autoscale when resetting zoom.
            Autoscale = false;
            base.ResetZoom();
        }

        private DoubleRange SeriesValueRange()
        {
            // The range spans the lowest min-trace value to the highest max-trace value. Before
            // any sweep the traces hold 5 and -140, so the lower of the two comes first.
            var min = (double)MinTraceLineSeries.YMin;
            var max = (double)MaxTraceLineSeries.YMax;

            // Ordering the two values ensures the range's minimum is never above its maximum, even
            // before the first scan.
            return new DoubleRange(Math.Min(min, max), Math.Max(min, max));
        }
    }
}
