using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using SpectrumAnalysis.Devices;
using SpectrumAnalysis.Devices.Demo;
using SpectrumAnalysis.Devices.RFExplorer;
using SpectrumAnalysis.Devices.RtlSdr;
using SpectrumAnalysis.Devices.SignalHound.BB;
using SpectrumAnalysis.Devices.SignalHound.SA;
using SpectrumAnalysis.UI.Modes.ViewModels;

namespace SpectrumAnalysis.UI
{
    /// <summary>
    /// Connects the chosen analyzer and shows its modes as tabs; the selected tab's mode is the
    /// selected one.
    /// </summary>
    public partial class MainWindow : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Each analyzer is created only when chosen: RtlSdrDevice loads the vendor library as it
        /// is constructed.
        /// </summary>
        private static readonly Dictionary<string, Func<SpectrumAnalyzer>> AnalyzersByName = new Dictionary<string, Func<SpectrumAnalyzer>>
        {
            [DemoSpectrumAnalyzer.Name] = () => new DemoSpectrumAnalyzer(),
            [RfExplorerDevice.Name] = () => new RfExplorerDevice(),
            [RtlSdrDevice.Name] = () => new RtlSdrDevice(),
            [SignalHoundBbDevice.Name] = () => new SignalHoundBbDevice(),
            [SignalHoundSaDevice.Name] = () => new SignalHoundSaDevice(),
        };

        private SpectrumAnalyzer _analyzer;
        private ModeViewModel _selectedMode;

        public MainWindow()
        {
            InitializeComponent();
            DataContext = this;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public IEnumerable<string> AnalyzerNames => AnalyzersByName.Keys;

        public SpectrumAnalyzer Analyzer
        {
            get => _analyzer;
            private set
            {
                _analyzer = value;
                NotifyPropertyChanged();
            }
        }

        public ObservableCollection<ModeViewModel> Modes { get; } = new ObservableCollection<ModeViewModel>();

        private void AnalyzerChoice_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (AnalyzerChoice.SelectedItem is not string name)
            {
                return;
            }

            CloseAnalyzer();
            SpectrumAnalyzer analyzer = null;
            try
            {
                analyzer = AnalyzersByName[name]();
            }
            catch (Exception)
            {
                // A device whose vendor library is missing fails as it is created.
            }

            if (analyzer == null || !analyzer.TryConnect())
            {
                analyzer?.Dispose();
                MessageBox.Show($"Could not connect to {name}.", "Connect", MessageBoxButton.OK, MessageBoxImage.Error);
                AnalyzerChoice.SelectedItem = null;
                return;
            }

            Analyzer = analyzer;
            var intermodAnalysis = new IntermodAnalysisViewModel(analyzer);
            // ProcessTrace changes this list on a worker thread.
            BindingOperations.EnableCollectionSynchronization(intermodAnalysis.IntermodCompatibleFreqsMhz, intermodAnalysis.IntermodCompatibleFreqsMhz);
            Modes.Add(new SpectrumAnalysisViewModel(analyzer));
            Modes.Add(new MonitoredBandsViewModel(analyzer));
            Modes.Add(new MonitoredFrequenciesViewModel(analyzer));
            Modes.Add(intermodAnalysis);
            ModeTabs.SelectedIndex = 0;
        }

        /// <summary>
        /// Nothing else selects or deselects a mode. Selection changes of the views inside the
        /// tabs bubble up here too and leave the selected tab as it was.
        /// </summary>
        private void ModeTabs_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var mode = ModeTabs.SelectedItem as ModeViewModel;
            if (mode == _selectedMode)
            {
                return;
            }

            if (_selectedMode != null)
            {
                // The scan's traces and events go to the mode that started it: it hears the scan
                // stop while it is still selected.
                _ = _selectedMode.SpectrumAnalyzer.StopAsync().Wait(TimeSpan.FromSeconds(2));
                _selectedMode.IsSelected = false;
            }

            _selectedMode = mode;
            if (mode != null)
            {
                mode.IsSelected = true;
            }
        }

        /// <summary>
        /// Saves every mode's settings; disposing the analyzer stops its scan, disconnects it and
        /// saves its settings.
        /// </summary>
        private void CloseAnalyzer()
        {
            foreach (var mode in Modes)
            {
                mode.SaveSettings();
            }

            Modes.Clear();
            Analyzer?.Dispose();
            Analyzer = null;
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            CloseAnalyzer();
            base.OnClosing(e);
        }

        private void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
