/*
 * Plots how much each frequency bin's amplitude has changed since a baseline scan.
 * RecreateChartData builds one point per frequency and resets the baseline. The first full scan
 * after that is stored as the baseline and leaves the delta at zero. Each later full scan draws
 * its amplitude minus the baseline, on a Y axis fixed to ±80 dB. ClearChartData keeps the
 * frequencies but restarts this baseline cycle.
 */
using System;
using System.Windows.Media;
using SciChart.Charting;
using SciChart.Charting.Model.ChartSeries;
using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.Visuals.Axes;
using SciChart.Data.Model;
using SpectrumAnalysis.Core.Data;

namespace SpectrumAnalysis.UI.Charts.ViewModels
{
    public class DeltaViewModel : FrequencyChartViewModel
    {
        /// <summary>
        /// Bounds of both the Y axis's visible range and its limit, so a reset zoom always returns
        /// to -80…80 dB.
        /// </summary>
        private const double MinDeltaDb = -80.0;
        private const double MaxDeltaDb = 80.0;

        private readonly XyDataSeries<double, double> _deltaLineSeries;
        /// <summary>
        /// Baseline amplitudes per bin; it is never added to RenderableSeries, so it is not drawn
        /// and only feeds the delta arithmetic.
        /// </summary>
        private readonly XyDataSeries<double> _firstScanLineSeries;
        /// <summary>
        /// False until a full scan has been stored as the baseline; RecreateChartData and
        /// ClearChartData set it back to false.
        /// </summary>
        private bool _receivedFirstScan;

        public DeltaViewModel()
        {
            _deltaLineSeries = new XyDataSeries<double>
            {
                SeriesName = "Delta"
            };
            _firstScanLineSeries = new XyDataSeries<double>();

            Name = "Delta";
            CreateChartSeries();
            CreateChartAxes();
        }

        public override string Name { get; }

        private void CreateChartSeries()
        {
            RenderableSeries.Add(new LineRenderableSeriesViewModel
            {
                AntiAliasing = true,
                DataSeries = _deltaLineSeries,
                Stroke = Colors.LightGray,
                StrokeThickness = 1
            });
        }

        private void CreateChartAxes()
        {
            XAxes.Add(new NumericAxisViewModel
            {
                AxisAlignment = AxisAlignment.Bottom,
                DrawMajorBands = false,
                DrawMinorGridLines = false
            });

            YAxes.Add(new NumericAxisViewModel
            {
                AxisAlignment = AxisAlignment.Left,
                AxisTitle = "Amplitude Delta (dB)",
                DrawMajorBands = false,
                DrawMinorGridLines = false,
                VisibleRange = new DoubleRange(MinDeltaDb, MaxDeltaDb),
                VisibleRangeLimit = new DoubleRange(MinDeltaDb, MaxDeltaDb)
            });
        }

        /// <summary>
        /// Rebuilds both series with one X value per frequency, converted from Hz to MHz, then fits
        /// the X axis to the first and last frequencies.
        /// </summary>
        public override void RecreateChartData(ReadOnlySpan<long> frequenciesHz, bool expectPartialTraces)
        {
            if (frequenciesHz == null)
            {
                return;
            }

            // Both series are suspended so the clear-and-append loop redraws once, when the using
            // blocks dispose.
            using (_firstScanLineSeries.SuspendUpdates())
            using (_deltaLineSeries.SuspendUpdates())
            {
                _firstScanLineSeries.Clear();
                _deltaLineSeries.Clear();
                foreach (var freq in frequenciesHz)
                {
                    var freqMHz = Frequency.FromHzToMhz(freq);
                    _firstScanLineSeries.Append(freqMHz, -135);
                    _deltaLineSeries.Append(freqMHz, 0);
                }
            }
            // Any later full scan becomes the new baseline, because the bins may no longer match
            // the old one.
            _receivedFirstScan = false;

            if (XAxes.Count == 0)
            {
                return;
            }

            // For example, frequencies from 100 000 000 Hz to 200 000 000 Hz give an X range and
            // limit of 100 to 200 MHz.
            var freqRange = new DoubleRange(Frequency.FromHzToMhz(frequenciesHz[0]), Frequency.FromHzToMhz(frequenciesHz[frequenciesHz.Length - 1]));
            XAxes[0].VisibleRangeLimit = freqRange;
            XAxes[0].VisibleRange = freqRange;
        }

        /// <summary>
        /// Keeps the point count and X values and only resets Y: the baseline to -135 and the delta
        /// to 0, then waits for a new baseline scan.
        /// </summary>
        public override void ClearChartData()
        {
            using (_firstScanLineSeries.SuspendUpdates())
            using (_deltaLineSeries.SuspendUpdates())
            {
                for (var i = 0; i < _firstScanLineSeries.Count; i++)
                {
                    _firstScanLineSeries.Update(i, -135);
                    _deltaLineSeries.Update(i, 0);
                }
            }
            _receivedFirstScan = false;
        }

        /// <summary>
        /// Partial scans are ignored, so both the baseline and the delta come only from full scans.
        /// </summary>
        public override void UpdateScanAmplitudes(ReadOnlySpan<double> amplitudesDbm, bool isPartialScan = false)
        {
            if (amplitudesDbm == null || isPartialScan)
            {
                return;
            }

            using (_firstScanLineSeries.SuspendUpdates())
            using (_deltaLineSeries.SuspendUpdates())
            {
                if (_receivedFirstScan)
                {
                    for (var i = 0; i < amplitudesDbm.Length && i < _deltaLineSeries.Count; i++)
                    {
                        if (i >= _firstScanLineSeries.Count)
                        {
                            break;
                        }
                        // For example, a baseline of -60 dBm and a new reading of -50 dBm in the
                        // same bin plot a delta of +10 dB.
                        _deltaLineSeries.Update(i, amplitudesDbm[i] - _firstScanLineSeries.YValues[i]);
                    }
                }
                else
                {
                    // The first full scan only fills the baseline; the delta line stays at 0 until
                    // the next full scan.
                    for (var i = 0; i < amplitudesDbm.Length && i < _firstScanLineSeries.Count; i++)
                    {
                        _firstScanLineSeries.Update(i, amplitudesDbm[i]);
                    }
                    _receivedFirstScan = true;
                }
            }
        }

        /// <summary>
        /// The offsetDb argument is not used; the call behaves exactly like the overload without
        /// it.
        /// </summary>
        public override void UpdateScanAmplitudes(ReadOnlySpan<double> amplitudesDbm, int offsetDb, bool isPartialScan = false)
        {
            UpdateScanAmplitudes(amplitudesDbm, isPartialScan);
        }
    }
}
