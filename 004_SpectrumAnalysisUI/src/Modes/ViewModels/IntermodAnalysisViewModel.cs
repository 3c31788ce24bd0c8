using System;
using System.Collections.ObjectModel;
using SpectrumAnalysis.UI.Charts.ViewModels;
using SpectrumAnalysis.UI.Intermods;
using SpectrumAnalysis.Devices;
using SpectrumAnalysis.Core.Data.Scanning;
using SciChart.Charting.Model.DataSeries;

namespace SpectrumAnalysis.UI.Modes.ViewModels
{
    /// <summary>
    /// Shows intermodulation analysis of the selected frequencies.
    /// </summary>
    public class IntermodAnalysisViewModel : ModeViewModel
    {
        /// <summary>
        /// Contains the intermod-compatible frequencies.
        /// </summary>
        public ObservableCollection<IntermodCompatibleFreq> IntermodCompatibleFreqsMhz { get; } = new ObservableCollection<IntermodCompatibleFreq>();

        public ThresholdViewModel SpectrumTraceIntermodChart { get; } = new ThresholdViewModel();

        public IntermodAnalysisViewModel(SpectrumAnalyzer spectrumAnalyzer) : base("Intermod Analysis", spectrumAnalyzer)
        {
        }

        /// <summary>
        /// The compatible list is rebuilt from scratch on every trace, so entries never pile up
        /// across traces.
        /// </summary>
        protected override void ProcessTrace(SpectrumTrace trace)
        {
            // Runs on a worker thread: the list's changes are made under the lock that the window
            // synchronizes the list's view with.
            lock (IntermodCompatibleFreqsMhz)
            {
                IntermodCompatibleFreqsMhz.Clear();
                IntermodCompatibleFreqsMhz.Add(new IntermodCompatibleFreq(100000000));
            }

            SpectrumTraceIntermodChart.UpdateScanAmplitudes(trace.AmplitudesDbm, SpectrumAnalyzer.Settings.OffsetDb, trace.IsPartialTrace);
        }

        /// <summary>
        /// The old list is cleared before the chart is rebuilt for the new frequency set, so no
        /// entry from the old set stays visible.
        /// </summary>
        protected override void OnSpectrumAnalyzerFrequenciesChanged(ReadOnlySpan<long> frequenciesHz, bool expectPartialTraces)
        {
            IntermodCompatibleFreqsMhz.Clear();

            SpectrumTraceIntermodChart.RecreateChartData(frequenciesHz, expectPartialTraces);
        }

        protected override void OnSpectrumAnalyzerStartedScanning()
        {
            // Settings may not exist yet when a scan starts, and then the edit locks and chart
            // clearing are skipped.
            if (SpectrumAnalyzer?.Settings == null)
                return;

            // Scan parameters and step size stay locked until the stopped-scanning callback or
            // mode selection sets them back to true.
            SpectrumAnalyzer.Settings.CanEditScanParameters = false;
            SpectrumAnalyzer.Settings.CanEditStepSize = false;
            SpectrumTraceIntermodChart.ClearChartData();
        }

        protected override void OnSpectrumAnalyzerStoppedScanning()
        {
            SpectrumAnalyzer.Settings.CanEditScanParameters = true;
            SpectrumAnalyzer.Settings.CanEditStepSize = true;
        }

        /// <summary>
        /// Amplitudes are redrawn with the new offset and always treated as a full trace.
        /// </summary>
        protected override void OnSpectrumAnalyzerOffsetChanged(ReadOnlySpan<double> amplitudesDbm, int offsetDb)
        {
            SpectrumTraceIntermodChart.UpdateScanAmplitudes(amplitudesDbm, offsetDb, false);
        }

        /// <summary>
        /// Selecting this mode unlocks scan editing, so it is editable even if another mode left it
        /// locked, and builds the chart for the analyzer's current frequencies.
        /// </summary>
        protected override void OnModeSelected()
        {
            if (SpectrumAnalyzer == null)
                return;

            SpectrumAnalyzer.Settings.CanEditScanParameters = true;
            SpectrumAnalyzer.Settings.CanEditStepSize = true;
            OnSpectrumAnalyzerFrequenciesChanged(SpectrumAnalyzer.FrequenciesHz, SpectrumAnalyzer.ReturnsPartialTraces);
        }

        protected override void OnModeDeselected()
        {
        }

        public override void SaveSettings()
        {
        }       

    }
}
