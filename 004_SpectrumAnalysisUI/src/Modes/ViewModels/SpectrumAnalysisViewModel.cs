/*
 * Runs the spectrum-analysis mode. It owns one primary spectrum chart and four tabbed charts
 * (waterfall, density, threshold, delta), and passes each analyzer event on to them. Incoming
 * traces go to every chart in parallel, and frequency changes rebuild every chart's data. Scan
 * start clears the charts and locks editing of the analyzer's scan parameters; scan stop unlocks
 * it. File menu commands load a two-column CSV reference trace, which retunes the analyzer to that
 * trace's range, and export the primary chart's last or max trace in one of three CSV layouts. The
 * latest scan parameters are remembered so that selecting the mode again retunes the analyzer to
 * them.
 */
using Microsoft.Win32;
using SciChart.Core.Extensions;
using SpectrumAnalysis.Core.Data;
using SpectrumAnalysis.Core.Data.Scanning;
using SpectrumAnalysis.Devices;
using SpectrumAnalysis.UI.Charts.ViewModels;
using SpectrumAnalysis.UI.Utils;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace SpectrumAnalysis.UI.Modes.ViewModels
{
    /// <summary>
    /// Mode which provides the normal spectrum analysis plot and its related plots for a 
    /// connected device.
    /// </summary>
    public class SpectrumAnalysisViewModel : ModeViewModel
    {
        /// <summary>
        /// Every chart in the mode, with the primary chart at index 0; trace updates, data
        /// rebuilds, clears and control-visibility changes loop over this array.
        /// </summary>
        private readonly SpectrumAnalysis.UI.Charts.ViewModels.FrequencyChartViewModel[] _charts;
        /// <summary>
        /// Backing flag for AreChartControlsVisible, set to true at the end of construction.
        /// </summary>
        private bool _areChartControlsVisible;
        /// <summary>
        /// Holds the same instances as _charts minus the primary chart, in the same order; it feeds
        /// the tab control.
        /// </summary>
        private readonly List<SpectrumAnalysis.UI.Charts.ViewModels.FrequencyChartViewModel> _tabbedCharts = new List<FrequencyChartViewModel>();
        /// <summary>
        /// Set to true when a scan starts and reset to false on every frequency change; it enables
        /// the two export commands.
        /// </summary>
        private bool _receivedTrace;
        private FrequencyChartViewModel _selectedTabbedChart;
        /// <summary>
        /// Center, span and RBW recorded on each frequency change, so that OnModeSelected can
        /// retune the analyzer to them later.
        /// </summary>
        private readonly SpectrumAnalyzerSettings _modeSettings = new SpectrumAnalyzerSettings();

        /// <summary>
        /// Initializes a <see cref="SpectrumAnalysisViewModel"/>.
        /// </summary>
        /// <param name="spectrumAnalyzer">
        /// The optional <see cref="SpectrumAnalyzer"/> for the mode to use.
        /// </param>
        public SpectrumAnalysisViewModel(SpectrumAnalyzer spectrumAnalyzer)
            : base("Spectrum Analysis", spectrumAnalyzer)
        {
            // Created before the array because the array's first element refers to it.
            PrimaryChart = new SpectrumTraceViewModel(false, true);
            // The waterfall's MaxScansVisible falls back to 0 when no analyzer is given; every
            // non-primary chart starts hidden.
            _charts = new FrequencyChartViewModel[]
                {
                    PrimaryChart,
                    new WaterfallViewModel()
                    {
                        IsVisible = false,
                        MaxScansVisible = spectrumAnalyzer?.MaxVisibleWaterfallSweeps ?? 0
                    },
                    new DensityViewModel() { IsVisible = false },
                    new ThresholdViewModel() { IsVisible = false},
                    new DeltaViewModel() { IsVisible = false },
                };
            // Starting at 1 skips the primary chart, so the tabs are waterfall, density, threshold
            // and delta, in that order.
            for (int chartNum = 1; chartNum < _charts.Length; chartNum++)
            {
                _tabbedCharts.Add(_charts[chartNum]);
            }

            // The setter makes the waterfall visible, so exactly one tabbed chart is shown at
            // start.
            SelectedTabbedChart = TabbedCharts[0];
            // Export stays disabled until a scan has started since the last frequency change, and
            // every file command is disabled while scanning or without an analyzer.
            FileCommands.Add(new MenuCommand(new RelayCommand(param => AddReferenceTrace(), param => SpectrumAnalyzer?.IsScanning == false),
                "Add Reference Trace..."));
            FileCommands.Add(new MenuCommand(new RelayCommand(param => ExportLastTrace(), param => _receivedTrace && SpectrumAnalyzer?.IsScanning == false),
                "Export Last Trace..."));
            FileCommands.Add(new MenuCommand(new RelayCommand(param => ExportMaxTrace(), param => _receivedTrace && SpectrumAnalyzer?.IsScanning == false),
                "Export Max Trace..."));
            _areChartControlsVisible = true;
            // The command parameter is cast directly to bool, so the menu item must pass a bool;
            // any other value makes the cast throw.
            ViewCommands.Add(new MenuCommand(new RelayCommand(param => ToggleChartControlsVisibility((bool)param)), "Show chart controls"));
        }

        /// <summary>
        /// Gets whether Controls should be visible
        /// </summary>
        public bool AreChartControlsVisible
        {
            get => _areChartControlsVisible;
            set
            {
                _areChartControlsVisible = value;
                // Raised on every set, even when the value does not change.
                NotifyPropertyChanged(nameof(AreChartControlsVisible));
            }
        }

        /// <summary>
        /// Gets the data and settings for the primary spectrum plot.
        /// </summary>
        public SpectrumTraceViewModel PrimaryChart { get; }

        /// <summary>
        /// Gets an <see cref="IEnumerable{T}"/> of <see cref="FrequencyChartViewModel"/> which are displayed in
        /// the Tabbed Control.
        /// </summary>
        public IReadOnlyList<FrequencyChartViewModel> TabbedCharts => _tabbedCharts;

        /// <summary>
        /// Gets the selected <see cref="SpectrumAnalysis.UI.Charts.ViewModels.FrequencyChartViewModel"/> for 
        /// the <see cref="TabbedCharts"/> User control
        /// </summary>
        public FrequencyChartViewModel SelectedTabbedChart
        {
            get => _selectedTabbedChart;
            set
            {
                // The old chart is hidden before the null check, so assigning null hides the
                // current tab but keeps it as the selected value. Assigning the same chart hides
                // it and then shows it again.
                if (!(_selectedTabbedChart is null))
                {
                    _selectedTabbedChart.IsVisible = false;
                }

                if (value is null)
                {
                    return;
                }

                _selectedTabbedChart = value;
                _selectedTabbedChart.IsVisible = true;
            }
        }

        /// <summary>
        /// Gets whether the <see cref="PrimaryChart"/> has an associated reference trace.
        /// </summary>
        public bool? HasReferenceTrace => PrimaryChart?.HasReferenceTrace;

        /// <inheritdoc/>
        protected override void ProcessTrace(SpectrumTrace trace)
        {
            // Parallel.ForEach returns only after every chart has processed the trace, but the
            // charts update concurrently on different threads. Settings is read without a null
            // check, so traces must only arrive while an analyzer is attached.
            _ = Parallel.ForEach(_charts, chart => chart.UpdateScanAmplitudes(trace.AmplitudesDbm, SpectrumAnalyzer.Settings.OffsetDb, trace.IsPartialTrace));
        }

        #region File commands

        /// <summary>
        /// Attempts to open a reference file for display on the chart.
        /// </summary>
        public void AddReferenceTrace()
        {
            OpenFileDialog dialog = new OpenFileDialog()
            {
                DefaultExt = ".csv",
                Filter = "CSV (*.csv)|*.csv",
                Title = "Add Reference Trace"
            };

            // A cancelled dialog, or a file that no longer exists, ends the command with no
            // message.
            if (!(dialog.ShowDialog() == true && File.Exists(dialog.FileName)))
            {
                return;
            }

            try
            {
                string[] lines = File.ReadAllLines(dialog.FileName);
                // Each line must be "freqMHz,ampDbm" and is parsed with the invariant culture; for
                // example "100.5,-40.2" gives (100.5, -40.2). A blank line splits into one part
                // and is rejected, and a text header fails the number parse.
                List<(double FreqMhz, double AmpDbm)> referenceTrace = lines
                    .Select(line =>
                    {
                        string[] parts = line.Split(',');
                        if (parts.Length != 2)
                        {
                            throw new InvalidDataException("Each line of the csv must contain only two " +
                                "numbers");
                        }
                        return (FreqMhz: double.Parse(parts[0], CultureInfo.InvariantCulture),
                            AmpDbm: double.Parse(parts[1], CultureInfo.InvariantCulture));
                    }).ToList();
                (long startHz, long stopHz) = (Frequency.FromMhzToHz(referenceTrace.FirstOrDefault().FreqMhz),
                    Frequency.FromMhzToHz(referenceTrace.LastOrDefault().FreqMhz));
                // The start and stop come from the first and last entries; an empty file gives the
                // default pair, so both are 0 Hz. The tune reuses the analyzer's current RBW and
                // auto-RBW setting, and the trace is shown only if the tune succeeds.
                if (SpectrumAnalyzer.TryTune((startHz, stopHz), SpectrumAnalyzer.Settings.RbwHz, 
                    SpectrumAnalyzer.Settings.AutoRbw))
                {
                    PrimaryChart.AddReferenceTrace(referenceTrace, dialog.FileName);
                    // Slot 0 is the add/remove reference command; the remove version has no
                    // CanExecute, so it stays enabled while scanning.
                    if (!FileCommands.IsEmpty())
                    {
                        FileCommands[0] = new MenuCommand(new RelayCommand(param => RemoveReferenceTrace()), "Remove Reference Trace");
                    }
                }
                else
                {
                    // The message box result is not used; the chart and the commands are left
                    // unchanged.
                    MessageBox.Show("The attached spectrum analyzer does not support the start and stop frequencies from the reference trace",
                        Properties.SpectrumAnalysis.AddReferenceTraceErrorCaption, MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
            catch (InvalidDataException ex)
            {
                // Shows the column-count message thrown by the line parser above.
                _ = MessageBox.Show(ex.Message, Properties.SpectrumAnalysis.AddReferenceTraceErrorCaption, MessageBoxButton.OK, MessageBoxImage.Error);
            }
            catch (FormatException)
            {
                // Raised by double.Parse when a field is not a valid invariant-culture number.
                _ = MessageBox.Show("Unable to read numbers from reference trace",
                    Properties.SpectrumAnalysis.AddReferenceTraceErrorCaption, MessageBoxButton.OK, MessageBoxImage.Error);
            }
            catch (InvalidOperationException)
            {
                // Any InvalidOperationException raised by the steps above is reported as an
                // unsorted-frequency error.
                _ = MessageBox.Show("Data in the reference trace must be sorted from lowest to highest frequency",
                    Properties.SpectrumAnalysis.AddReferenceTraceErrorCaption, MessageBoxButton.OK, MessageBoxImage.Error);
            }
            catch (Exception ex)
            {
                // This catch-all must stay last, because C# requires the more specific catch
                // clauses to come first.
                _ = MessageBox.Show(ex.Message,
                    Properties.SpectrumAnalysis.AddReferenceTraceErrorCaption, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Attempts to export the last trace.
        /// </summary>
        public void ExportLastTrace()
        {
            // Takes whatever the primary chart returns for its last trace; an empty result exits
            // before the dialog opens.
            ExportTrace(PrimaryChart.LastTrace(), "Export Last Trace");
        }

        /// <summary>
        /// Attempts to export the max trace.
        /// </summary>
        public void ExportMaxTrace()
        {
            // Same flow as ExportLastTrace, using the primary chart's max trace.
            ExportTrace(PrimaryChart.MaxTrace(), "Export Max Trace");
        }

        private static void ExportTrace(IEnumerable<(double FreqMhz, double AmpDbm)> trace, string dialogTitle)
        {
            // A null or empty trace returns before any dialog is shown, so nothing is written.
            if (trace.IsNullOrEmpty())
            {
                return;
            }

            SaveFileDialog dialog = new SaveFileDialog()
            {
                DefaultExt = ".csv",
                Filter = "CSV (*.csv)|*.csv|Shure Wireless Workbench (WWB) (*.csv)|*.csv|Intermodulation Analysis System (IAS) (*.csv)|*.csv",
                Title = dialogTitle
            };

            if (!(dialog.ShowDialog() == true))
            {
                return;
            }

            try
            {
                // FilterIndex is 1-based and follows the order of the filter string: 1 plain CSV,
                // 2 WWB, 3 IAS.
                switch (dialog.FilterIndex)
                {
                    case 2:
                        // Frequency is written to 3 decimals and amplitude to 2; for example
                        // (470.1256, -85.678) becomes "470.126,-85.68".
                        File.WriteAllLines(dialog.FileName, trace.Select(freqAmpPair => FormattableString.Invariant($"{freqAmpPair.FreqMhz:F3},{freqAmpPair.AmpDbm:F2}")));
                        break;
                    case 3:
                        // "0.###" drops trailing zeros and the int cast truncates toward zero, so
                        // (470.1, -85.678) becomes "470.1,-85".
                        File.WriteAllLines(dialog.FileName, trace.Select(freqAmpPair => FormattableString.Invariant($"{freqAmpPair.FreqMhz:0.###},{(int)freqAmpPair.AmpDbm}")));
                        break;
                    default:
                        // Plain CSV uses the same layout as WWB. Invariant formatting writes a
                        // decimal point whatever the locale, which matches the invariant parse in
                        // AddReferenceTrace.
                        File.WriteAllLines(dialog.FileName, trace.Select(freqAmpPair => FormattableString.Invariant($"{freqAmpPair.FreqMhz:F3},{freqAmpPair.AmpDbm:F2}")));
                        break;
                }
            }
            catch (Exception ex)
            {
                // Write failures such as a locked file or a denied path are reported; the file may
                // not have been written.
                _ = MessageBox.Show(ex.Message, Properties.SpectrumAnalysis.ExportTraceErrorCaption, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Removes the last loaded reference.
        /// </summary>
        public void RemoveReferenceTrace()
        {
            // The reference is removed before slot 0 is switched back to the add command, which
            // again is disabled while scanning.
            PrimaryChart?.RemoveReferenceTrace();
            if (!FileCommands.IsEmpty())
            {
                FileCommands[0] = new MenuCommand(new RelayCommand(param => AddReferenceTrace(), param => SpectrumAnalyzer?.IsScanning == false), "Add Reference Trace");
            }
        }
        #endregion

        /// <summary>
        /// Toggles the visibility of the chart controls for charts like threshold, and Density charts.
        /// </summary>
        public void ToggleChartControlsVisibility(bool isVisible)
        {
            // Sets the flag on every chart, including the primary chart.
            foreach (FrequencyChartViewModel chart in _charts)
            {
                chart.AreChartControlsVisible = isVisible;
            }
        }

        #region ModeViewModel overrides
        /// <inheritdoc/>
        protected override void OnSpectrumAnalyzerFrequenciesChanged(ReadOnlySpan<long> frequenciesHz, bool expectPartialTraces)
        {
            foreach (FrequencyChartViewModel chart in _charts)
            {
                // Each chart rebuilds its data for the new frequency grid before any trace for
                // that grid arrives.
                chart.RecreateChartData(frequenciesHz, expectPartialTraces);
            }
            // Turns off the export commands until the next scan starts, since earlier traces no
            // longer match the grid.
            _receivedTrace = false;
            // Stores the current center, span and RBW for OnModeSelected to restore.
            _modeSettings.UpdateScanParameters(SpectrumAnalyzer.Settings.CenterFreqHz, SpectrumAnalyzer.Settings.SpanHz, SpectrumAnalyzer.Settings.RbwHz);
        }

        /// <inheritdoc/>
        protected override void OnSpectrumAnalyzerOffsetChanged(ReadOnlySpan<double> amplitudesDbm, int offsetDb)
        {
            foreach (FrequencyChartViewModel chart in _charts)
            {
                // Only the spectrum and threshold charts are re-offset; the waterfall, density and
                // delta charts keep their existing data.
                if (chart is not SpectrumTraceViewModel && chart is not ThresholdViewModel)
                {
                    continue;
                }

                chart.UpdateScanAmplitudes(amplitudesDbm, offsetDb, false);
            }
        }

        /// <inheritdoc/>
        protected override void OnModeSelected()
        {
            // With no analyzer there is nothing to unlock or retune.
            if (SpectrumAnalyzer is null)
            {
                return;
            }

            SpectrumAnalyzer.Settings.CanEditScanParameters = true;
            SpectrumAnalyzer.Settings.CanEditStepSize = true;
            // Retunes only when all three saved values are positive, and ignores the tune result.
            // Otherwise the charts are rebuilt from the analyzer's current frequencies.
            if (_modeSettings.CenterFreqHz > 0 && _modeSettings.SpanHz > 0 && _modeSettings.RbwHz > 0)
            {
                _ = SpectrumAnalyzer.TryTune(_modeSettings.CenterFreqHz, _modeSettings.SpanHz, _modeSettings.RbwHz, SpectrumAnalyzer.Settings.AutoRbw);
            }
            else
            {
                OnSpectrumAnalyzerFrequenciesChanged(SpectrumAnalyzer.FrequenciesHz, SpectrumAnalyzer.ReturnsPartialTraces);
            }
        }
        /// <inheritdoc/>
        protected override void OnModeDeselected() { }
        #endregion

        /// <inheritdoc/>
        protected override void OnSpectrumAnalyzerStartedScanning()
        {
            if (SpectrumAnalyzer?.Settings is null)
            {
                return;
            }

            // Scan parameters stay locked for the whole scan and are unlocked again in
            // OnSpectrumAnalyzerStoppedScanning.
            SpectrumAnalyzer.Settings.CanEditScanParameters = false;
            SpectrumAnalyzer.Settings.CanEditStepSize = false;
            foreach (FrequencyChartViewModel chart in _charts)
            {
                // Clears every chart so the new scan starts from empty data.
                chart.ClearChartData();
            }
            // Turns the export commands on for the rest of the session, until the next frequency
            // change.
            _receivedTrace = true;
        }

        /// <inheritdoc/>
        protected override void OnSpectrumAnalyzerStoppedScanning()
        {
            if (SpectrumAnalyzer?.Settings is null)
            {
                return;
            }

            // Only editing is unlocked here; chart data and _receivedTrace are left as they were,
            // so the final traces can still be exported.
            SpectrumAnalyzer.Settings.CanEditScanParameters = true;
            SpectrumAnalyzer.Settings.CanEditStepSize = true;
        }
        /// <summary>
        /// Doesn't save any values at the moment
        /// </summary>
        public override void SaveSettings() { return; }
    }
}
