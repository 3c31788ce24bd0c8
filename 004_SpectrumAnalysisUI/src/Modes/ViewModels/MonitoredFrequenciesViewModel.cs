using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Windows;
using System.Windows.Input;
using Microsoft.Win32;
using SpectrumAnalysis.Core.Data.Scanning;
using SpectrumAnalysis.Devices;
using SpectrumAnalysis.UI.MonitoredBands;
using SpectrumAnalysis.UI.Utils;

namespace SpectrumAnalysis.UI.Modes.ViewModels
{
    public abstract class MonitoredModeViewModelBase<T> : ModeViewModel where T : MonitoredBand, new()
    {
        private ICommand _addMonitoredBandCommand;

        public abstract string SingularName { get; }
        public abstract Visibility StartFreqVisibility { get; }
        public abstract Visibility StopFreqVisibility { get; }
        public abstract Visibility CenterFreqVisibility { get; }

        protected abstract IEnumerable<string> DefaultMonitoredBandsFilenames { get; }
        protected abstract string LastMonitoredBandsFilename { get; }
        protected abstract string FilenameExtension { get; }

        public ObservableCollection<T> MonitoredBands { get; } = new ObservableCollection<T>();

        private bool _canEditMonitoredBands = true;
        private bool _canTuneSpectrumAnalyzer = true;
        private double _thresholdDbm = -70;

        /// <summary>
        /// Band lists are loaded before the handlers are attached in OnModeSelected, so filling the
        /// list here never triggers a tune.
        /// </summary>
        protected MonitoredModeViewModelBase(string name, SpectrumAnalyzer spectrumAnalyzer) : base(name, spectrumAnalyzer)
        {
            // Add rows that were last used
            AddLastUsedMonitoredBands();

            // If there were none, add a few default rows for the user's edification
            if (MonitoredBands.Count == 0)
            {
                AddDefaultMonitoredBands();
            }

            // File Load/Save commands
            FileCommands.Add(new MenuCommand(new RelayCommand(param => LoadMonitoredBandsFromFile(), 
                param => !SpectrumAnalyzer.IsScanning), $"Load {Name}..."));
            // All three file commands are disabled while the analyzer is scanning.
            FileCommands.Add(new MenuCommand(new RelayCommand(param => SaveMonitoredBands(false), 
                param => !SpectrumAnalyzer.IsScanning), $"Save All {Name}..."));
            FileCommands.Add(new MenuCommand(new RelayCommand(param => SaveMonitoredBands(true), 
                param => !SpectrumAnalyzer.IsScanning), $"Save All Enabled {Name}..."));
        }

        public ICommand AddMonitoredBandCommand 
            => _addMonitoredBandCommand ?? (_addMonitoredBandCommand = new RelayCommand(
                param => AddMonitoredBand(), param => !SpectrumAnalyzer.IsScanning));

        public string AddMonitoredBandTitle => $"Add {SingularName}";

        public double ThresholdDbm
        { 
            get => _thresholdDbm;
            set
            {
                _thresholdDbm = value;
                NotifyPropertyChanged(nameof(ThresholdDbm));

                // Only bands that take part in monitoring are redrawn against the new threshold.
                foreach (var mb in MonitoredBands)
                {
                    if (mb.IsValid && mb.IsEnabled)
                    {
                        mb.RefreshAmplitudeSeriesSurface();
                    }
                }
            }
        }

        public bool CanEditMonitoredBands
        {
            get => _canEditMonitoredBands;
            set
            {
                // Notifies only on a real change, so repeated start and stop events do not raise
                // redundant bindings updates.
                if (value == _canEditMonitoredBands)
                {
                    return; // nothing to do
                }

                _canEditMonitoredBands = value;
                NotifyPropertyChanged(nameof(CanEditMonitoredBands));
            }
        }

        protected IEnumerable<MonitoredBand> ValidAndEnabledMonitoredBands => 
            MonitoredBands.Where(mb => mb.IsValid && mb.IsEnabled);

        private void AddMonitoredBand()
        {
            MonitoredBands.Add(new T());
        }

        private void AddLastUsedMonitoredBands()
        {
            foreach (var monitoredBand in LoadLastMonitoredBands())
            {
                // We cannot predict the frequency range of the attached spectrum analyzer. Therefore, disable any bands
                // that fall outside the frequency range of the attached device
                monitoredBand.Validate(SpectrumAnalyzer);

                // Bands from the last session stay enabled only if the attached analyzer can reach
                // them. Validate runs first so IsValid reflects this device.
                if (monitoredBand.IsEnabled && !monitoredBand.IsValid)
                {
                    monitoredBand.IsEnabled = false;
                }

                // Add the band so that it's shown by default
                MonitoredBands.Add(monitoredBand);
            }
        }

        private void AddDefaultMonitoredBands()
        {
            // Automatically enable all valid monitored bands (with a max of 5)
            int validAndEnabledCount = 0;

            foreach (var monitoredBand in LoadDefaultMonitoredBands())
            {
                // We cannot predict the frequency range of the attached spectrum analyzer. Therefore, disable any bands
                // that fall outside the frequency range of the attached device
                monitoredBand.Validate(SpectrumAnalyzer);

                // At most five valid default bands are enabled. Invalid bands are still listed,
                // but left as the file gave them.
                if (monitoredBand.IsValid && validAndEnabledCount < 5)
                {
                    monitoredBand.IsEnabled = true;
                    validAndEnabledCount++;
                }

                // Add the band so that it's shown by default
                MonitoredBands.Add(monitoredBand);
            }
        }

        private void LoadMonitoredBandsFromFile()
        {
            var fileDialog = new OpenFileDialog
            {
                DefaultExt = FilenameExtension, 
                Filter = $"{Name} ({FilenameExtension})|*{FilenameExtension}",
                Title = $"Load {Name}"
            };
            var logFileOpened = fileDialog.ShowDialog();

            if (!(logFileOpened ?? false))
            {
                return;
            }

            // Clearing and refilling raises a CollectionChanged event per row, and each one can
            // ask for a re-tune. Suppressing tuning here means the analyzer is tuned once, after
            // all rows are loaded. It is only reset if the loop finishes, so an exception inside
            // the loop leaves tuning off.
            _canTuneSpectrumAnalyzer = false;

            // Remove all the current rows
            MonitoredBands.Clear();

            // Populate from the file
            var fileInfo = new FileInfo(fileDialog.FileName);

            // Unlike the last-used list, a band from a user-chosen file keeps its enabled flag
            // even when Validate marks it invalid. Invalid bands are then skipped when tuning.
            foreach (var monitoredBand in LoadMonitoredBandsFromFile(fileInfo))
            {
                // We cannot predict the frequency range of the attached spectrum analyzer. Therefore, disable any bands
                // that fall outside the frequency range of the attached device
                monitoredBand.Validate(SpectrumAnalyzer);

                // Add the band so that it's shown by default
                MonitoredBands.Add(monitoredBand);
            }

            _canTuneSpectrumAnalyzer = true;

            // Tunes once for the complete loaded list, since the per-row re-tunes were suppressed
            // above.
            TuneToMonitoredBandsFrequencyRange();
        }

        private void SaveMonitoredBands(bool onlySaveEnabledBands)
        {
            var fileDialog = new SaveFileDialog
            {
                DefaultExt = FilenameExtension, 
                Filter = $"{Name} ({FilenameExtension})|*{FilenameExtension}",
                Title = $"Save {Name}"
            };
            var result = fileDialog.ShowDialog();

            if (!(result ?? false))
            {
                return;
            }

            // Filters on IsEnabled alone, so enabled bands that are invalid on this device are
            // still saved.
            var monitoredBandsToSave = onlySaveEnabledBands
                ? MonitoredBands.Where(band => band.IsEnabled)
                : MonitoredBands;
            var fileInfo = new FileInfo(fileDialog.FileName);

            SaveMonitoredBandsToFile(monitoredBandsToSave, fileInfo);
        }

        private IEnumerable<T> LoadLastMonitoredBands()
        {
            // The folder is named after the process, so running the same executable under a
            // different file name reads and writes a separate last-used list.
            var localAppDataDirectoryPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData);
            var processName = Process.GetCurrentProcess().ProcessName;

            var filePath = Path.Combine(localAppDataDirectoryPath, processName, LastMonitoredBandsFilename);
            var fileInfo = new FileInfo(filePath);

            return LoadMonitoredBandsFromFile(fileInfo);
        }

        private IEnumerable<T> LoadDefaultMonitoredBands()
        {
            var monitoredBandsDefaults = new List<T>();

            foreach (var filename in DefaultMonitoredBandsFilenames)
            {
                // This path is relative, so it resolves against the current working directory
                // rather than the executable's folder.
                var filePath = Path.Combine("MonitoredBands", filename);
                var fileInfo = new FileInfo(filePath);

                var defaults = LoadMonitoredBandsFromFile(fileInfo);

                if (defaults != null)
                {
                    monitoredBandsDefaults.AddRange(defaults);
                }
            }

            return monitoredBandsDefaults;
        }

        private void SaveMonitoredBandsToLocalAppData()
        {
            var localAppDataDirectoryPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData);
            var processName = Process.GetCurrentProcess().ProcessName;

            var filePath = Path.Combine(localAppDataDirectoryPath, processName, LastMonitoredBandsFilename);
            var fileInfo = new FileInfo(filePath);

            // Creates the per-process folder on first save. It does nothing if the folder already
            // exists.
            fileInfo.Directory?.Create();

            SaveMonitoredBandsToFile(MonitoredBands, fileInfo);
        }

        private static void SaveMonitoredBandsToFile(IEnumerable<T> monitoredBands, FileInfo fileInfo)
        {
            var serializeOptions = new JsonSerializerOptions { WriteIndented = true };
            var jsonString = JsonSerializer.Serialize(monitoredBands, serializeOptions);

            // Overwrites any existing file. The destination directory must already exist; the
            // local app data path creates it before calling.
            File.WriteAllText(fileInfo.FullName, jsonString);
        }

        /// <summary>
        /// Never returns null in the shown paths. A missing file, unreadable text or malformed JSON
        /// all yield an empty sequence, so callers can always enumerate the result.
        /// </summary>
        protected static IEnumerable<T> LoadMonitoredBandsFromFile(FileInfo fileInfo)
        {
            if (fileInfo == null || !fileInfo.Exists)
            {
                return Enumerable.Empty<T>();
            }

            try
            {
                var filename = fileInfo.FullName;
                var jsonString = File.ReadAllText(filename);
                // A file holding the JSON literal null deserializes to null, read as no bands.
                return JsonSerializer.Deserialize<List<T>>(jsonString) ?? Enumerable.Empty<T>();
            }
            catch
            {
                // ignored
            }

            return Enumerable.Empty<T>();
        }

        private void MonitoredBands_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // A re-tune is needed only when an added or removed row was both valid and enabled.
            bool tune = false;

            if (e.NewItems != null)
            {
                var newItems = e.NewItems.Cast<MonitoredBand>();

                ListenForChangesToMonitoredBandProperties(newItems);

                foreach (MonitoredBand mb in newItems)
                {
                    // Don't know whether the attached device can tune within the range of the new MB, so validate now
                    mb.Validate(SpectrumAnalyzer);
                    
                    if (mb.IsValid && mb.IsEnabled) tune = true;
                }
            }

            if (e.OldItems != null)
            {
                // On Reset, as raised by Clear, OldItems is null, so removed rows keep their
                // PropertyChanged subscription and no re-tune is requested from here.
                var oldItems = e.OldItems.Cast<MonitoredBand>();

                IgnoreChangesToMonitoredBandProperties(oldItems);

                foreach (MonitoredBand mb in oldItems)
                {
                    // The old MB was valid, so if it was enabled then we'll need to re-tune
                    if (mb.IsValid && mb.IsEnabled) tune = true;
                }
            }
            
            // Only need to re-tune if a change occurred
            if (tune) TuneToMonitoredBandsFrequencyRange();
        }

        private void MonitoredBand_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Called when the user changes a MonitoredBand's IsEnabled or CenterFreqHz

            switch (e.PropertyName)
            {
                case nameof(MonitoredBand.IsEnabled):
                case nameof(MonitoredFrequency.CenterFreqHz):
                case nameof(MonitoredBand.StartFrequencyHz):
                case nameof(MonitoredBand.StopFrequencyHz):

                    // Uses a pattern match, so a sender that is not T is ignored.
                    if (!(sender is T monitoredBand))
                    {
                        return; // not a MonitoredBand instance
                    }

                    // Validates again before re-tuning, because an edited frequency may now be
                    // outside the device range.
                    monitoredBand.Validate(SpectrumAnalyzer);
                    TuneToMonitoredBandsFrequencyRange();

                    break;
            }
        }

        protected override void ProcessTrace(SpectrumTrace trace)
        {
            // A partial trace can lack the bins of some bands, and treating them as a level change
            // would be wrong.
            if (trace.IsPartialTrace)
            {
                return; // don't process partial traces since we could incorrectly detect signal amplitude change
            }

            // Search for maximum value within the monitored band on each trace received. This is especially important
            // when the scan step size is > anything, since not all traces will contain data from the monitored bands

            foreach (MonitoredBand monitoredBand in ValidAndEnabledMonitoredBands)
            {
                // Skips a band whose stored end index lies beyond this trace. This guards against
                // stale indices, because IndicesInTrace is only recomputed when the frequencies
                // change.
                if (trace.FrequenciesHz.Length - 1 >= monitoredBand.IndicesInTrace.endIndex)
                {
                    double maxAmplitudeDbm = double.MinValue;

                    for (int j = monitoredBand.IndicesInTrace.startIndex;
                        j <= monitoredBand.IndicesInTrace.endIndex;
                        j++)
                    {
                        if (trace.AmplitudesDbm[j] > maxAmplitudeDbm)
                        {
                            maxAmplitudeDbm = trace.AmplitudesDbm[j];
                        }
                    }
                    // The cast truncates toward zero before the device offset is added. Example: a
                    // peak of -71.8 dBm with a 2 dB offset gives -71 + 2 = -69.
                    monitoredBand.AmplitudeDbm = (int)maxAmplitudeDbm + SpectrumAnalyzer.Settings.OffsetDb;
                    // The comparison is strictly greater than, so a level exactly equal to the
                    // threshold does not count as above it.
                    monitoredBand.UpdateThresholdTimecourse(monitoredBand.AmplitudeDbm > _thresholdDbm);
                }
            }
        }

        protected override void OnSpectrumAnalyzerOffsetChanged(ReadOnlySpan<double> amplitudesDbm, int offsetDb)
        {
            foreach (MonitoredBand monitoredBand in ValidAndEnabledMonitoredBands)
            {
                if (amplitudesDbm.Length - 1 >= monitoredBand.IndicesInTrace.endIndex)
                {
                    double maxAmplitudeDbm = double.MinValue;

                    for (int j = monitoredBand.IndicesInTrace.startIndex;
                        j <= monitoredBand.IndicesInTrace.endIndex;
                        j++)
                    {
                        if (amplitudesDbm[j] > maxAmplitudeDbm)
                        {
                            maxAmplitudeDbm = amplitudesDbm[j];
                        }
                    }
                    // Mirrors ProcessTrace with the new offset, but leaves the threshold
                    // timecourse unchanged.
                    monitoredBand.AmplitudeDbm = (int)maxAmplitudeDbm + offsetDb;
                }
            }
        }

        protected override void OnSpectrumAnalyzerFrequenciesChanged(ReadOnlySpan<long> frequenciesHz, bool expectPartialTraces)
        {
            foreach (var monitoredBand in MonitoredBands)
            {
                if (monitoredBand.IsEnabled && monitoredBand.IsValid)
                {
                    // BinarySearch assumes frequenciesHz is sorted ascending. When there is no
                    // exact hit it returns the bitwise complement of the insertion point, so a
                    // negative result is turned into the first bin at or above the frequency.
                    int startIndex = frequenciesHz.BinarySearch(monitoredBand.StartFrequencyHz);
                    if (startIndex < 0)
                    {
                        startIndex = ~startIndex; // take binary complement to get actual index
                    }

                    int endIndex = frequenciesHz.BinarySearch(monitoredBand.StopFrequencyHz);
                    if (endIndex < 0)
                    {
                        endIndex = ~endIndex; // take binary complement to get actual index
                    }
                    // These indices have only been updated^^^ and are different from ^^^^the indices currently stored
                    // with the MB

                    if (startIndex >= frequenciesHz.Length)
                    {
                        // A band frequency above the last bin gives an insertion point equal to
                        // Length, so both indices are clamped to the final bin.
                        startIndex = frequenciesHz.Length - 1;
                    }

                    if (endIndex >= frequenciesHz.Length)
                    {
                        endIndex = frequenciesHz.Length - 1;
                    }

                    // These are new data points, so reset the amplitude DBm value to waterfall color
                    monitoredBand.IndicesInTrace = (startIndex, endIndex);
                }

                // Reset for every band, including disabled and invalid ones, so no band keeps a
                // reading taken against the previous frequency grid.
                monitoredBand.AmplitudeDbm = -130;
                monitoredBand.MaxAmplitudeDbm = -130;
            }
        }

        protected override void OnModeSelected()
        {
            // No need to validate if spectrum analyzer settings are missing
            if (SpectrumAnalyzer?.Settings == null)
            {
                return;
            }

            // It means nothing that the scan parameters are editable in this mode, as tuning will be automatic
            SpectrumAnalyzer.Settings.CanEditScanParameters = false;
            SpectrumAnalyzer.Settings.CanEditStepSize = true;

            // Subscriptions are made when the mode is selected and removed when it is deselected,
            // so hidden modes do not re-tune the analyzer. These calls are paired with
            // OnModeDeselected; a second selection without a deselect would subscribe each handler
            // twice.
            ListenForChangesToMonitoredBandsCollection();
            ListenForChangesToMonitoredBandProperties(MonitoredBands);

            TuneToMonitoredBandsFrequencyRange();
        }

        protected override void OnModeDeselected()
        {
            IgnoreChangesToMonitoredBandsCollection();
            IgnoreChangesToMonitoredBandProperties(MonitoredBands);
        }

        private void TuneToMonitoredBandsFrequencyRange()
        {
            // Tuning is skipped while the mode is not selected or while a file load is
            // repopulating the list.
            if (!IsSelected || !_canTuneSpectrumAnalyzer)
            {
                return; // nothing to do
            }

            // Our frequency range is the minimum frequency of the first band onward to the maximum frequency of the last band
            var minFrequencyHz = long.MaxValue;
            // Seeded with the extremes so the first enabled, valid band always replaces both. They
            // are only read when atLeastOneBandSelected is true, so the sentinels never reach the
            // analyzer.
            var maxFrequencyHz = long.MinValue;
            var atLeastOneBandSelected = false;

            foreach (MonitoredBand monitoredBand in MonitoredBands)
            {
                if (monitoredBand.IsEnabled && monitoredBand.IsValid)
                {
                    atLeastOneBandSelected = true;

                    if (monitoredBand.StartFrequencyHz < minFrequencyHz)
                        minFrequencyHz = monitoredBand.StartFrequencyHz;
                    if (monitoredBand.StopFrequencyHz > maxFrequencyHz)
                        maxFrequencyHz = monitoredBand.StopFrequencyHz;
                }
            }

            // No bands are enabled / valid... that's okay, we won't tune anywhere
            if (!atLeastOneBandSelected)
            {
                // turn off reference level
                SpectrumAnalyzer.Settings.UpdateScanParametersDisplay(0, 0, 0);
                // Tuning to zero centre, span and RBW is how this mode says "nothing to scan" when
                // no band is both enabled and valid.
                SpectrumAnalyzer.TryTune(0, 0, 0, SpectrumAnalyzer.Settings.AutoRbw);
                return;
            }

            // The total range might end up being outside what is tunable by the spectrum analyzer... if so we'll expand
            // the span later in this method
            long centerFrequencyHz = (minFrequencyHz + maxFrequencyHz) / 2;
            long spanHz = maxFrequencyHz - minFrequencyHz;

            // Spans less than the minimum bandwidth are not allowed, so ensure we to expand the region if necessary
            if (spanHz < SpectrumAnalyzer.MinimumBandwidthHz)
            {
                // Widens the tuned range downward from the highest stop frequency to at least the
                // minimum bandwidth plus 1 MHz. Example: with a 10 MHz minimum bandwidth, a single
                // band ending at 600 MHz is tuned from 589 MHz to 600 MHz, a 11 MHz span centred
                // at 594.5 MHz.
                long proposedMinFreq = maxFrequencyHz - SpectrumAnalyzer.MinimumBandwidthHz - 1000000;
                long proposedMaxFreq = maxFrequencyHz;
                SpectrumAnalyzer.Settings.UpdateScanParametersDisplay((proposedMinFreq + proposedMaxFreq) / 2,
                    proposedMaxFreq - proposedMinFreq, SpectrumAnalyzer.Settings.RbwHz);

                SpectrumAnalyzer.TryTune((proposedMinFreq + proposedMaxFreq) / 2, proposedMaxFreq - proposedMinFreq, SpectrumAnalyzer.Settings.RbwHz, SpectrumAnalyzer.Settings.AutoRbw);

                // Firmware workaround: when walking the range from high to low, tuning to
                // hi - MinimumBandwidthHz - 1000000 to hi can fall below the device's minimum frequency.
                // If the first attempt left the scan parameters invalid, try
                // tuning from low to low + MinimumBandwidthHz + 1000000 instead
                if (SpectrumAnalyzer.Settings.AreScanParametersValid) return;

                // The hack...
                proposedMinFreq = minFrequencyHz;
                // Mirror of the first attempt, anchored at the lowest start frequency and widened
                // upward by the minimum bandwidth plus 1 MHz.
                proposedMaxFreq = minFrequencyHz + SpectrumAnalyzer.MinimumBandwidthHz + 1000000;
                SpectrumAnalyzer.Settings.UpdateScanParametersDisplay((proposedMinFreq + proposedMaxFreq) / 2,
                    proposedMaxFreq - proposedMinFreq, SpectrumAnalyzer.Settings.RbwHz);
                SpectrumAnalyzer.TryTune((proposedMinFreq + proposedMaxFreq) / 2, proposedMaxFreq - proposedMinFreq, SpectrumAnalyzer.Settings.RbwHz, SpectrumAnalyzer.Settings.AutoRbw);
            }
            else
            {
                SpectrumAnalyzer.Settings.UpdateScanParametersDisplay(centerFrequencyHz, spanHz,
                    SpectrumAnalyzer.Settings.RbwHz);
                SpectrumAnalyzer.TryTune((minFrequencyHz + maxFrequencyHz) / 2, maxFrequencyHz - minFrequencyHz, SpectrumAnalyzer.Settings.RbwHz, SpectrumAnalyzer.Settings.AutoRbw);
            }
        }

        private void ListenForChangesToMonitoredBandsCollection()
        {
            MonitoredBands.CollectionChanged += MonitoredBands_CollectionChanged;
        }

        private void IgnoreChangesToMonitoredBandsCollection()
        {
            MonitoredBands.CollectionChanged -= MonitoredBands_CollectionChanged;
        }

        private void ListenForChangesToMonitoredBandProperties(IEnumerable<MonitoredBand> monitoredBands)
        {
            foreach (MonitoredBand monitoredBand in monitoredBands)
            {
                monitoredBand.PropertyChanged += MonitoredBand_PropertyChanged;
            }
        }

        private void IgnoreChangesToMonitoredBandProperties(IEnumerable<MonitoredBand> monitoredBands)
        {
            foreach (MonitoredBand monitoredBand in monitoredBands)
            {
                monitoredBand.PropertyChanged -= MonitoredBand_PropertyChanged;
            }
        }

        protected override void OnSpectrumAnalyzerStartedScanning()
        {
            // User cannot change step size during sweep scanning, and user cannot edit the monitored frequencies during any scan
            SpectrumAnalyzer.Settings.CanEditStepSize = false;
            CanEditMonitoredBands = false;

            foreach (var monitoredBand in MonitoredBands)
            {
                // Each scan starts with an empty timecourse and the floor level of -130 dBm, so
                // nothing from the previous scan carries over.
                monitoredBand.ClearThresholdTimecourse();
                monitoredBand.AmplitudeDbm = -130;
            }
        }

        protected override void OnSpectrumAnalyzerStoppedScanning()
        {
            SpectrumAnalyzer.Settings.CanEditStepSize = true;
            CanEditMonitoredBands = true;
        }

        public override void SaveSettings()
        {
            // Always writes every band, enabled or not, to the per-process last-used file.
            SaveMonitoredBandsToLocalAppData();
        }
    }

    public class MonitoredFrequenciesViewModel : MonitoredModeViewModelBase<MonitoredFrequency>
    {
        public override string SingularName { get; } = "Monitored Frequency";

        protected override IEnumerable<string> DefaultMonitoredBandsFilenames { get; } = new List<string>
        {
            "Pro_Audio_Example.freqs"
        };

        protected override string LastMonitoredBandsFilename { get; } = "Last.freqs";
        protected override string FilenameExtension { get; } = ".freqs";

        public MonitoredFrequenciesViewModel(SpectrumAnalyzer spectrumAnalyzer) : base("Monitored Frequencies", spectrumAnalyzer)
        {
            
        }

        public override Visibility StartFreqVisibility => Visibility.Collapsed;
        public override Visibility StopFreqVisibility => Visibility.Collapsed;
        public override Visibility CenterFreqVisibility => Visibility.Visible;
    }
}
