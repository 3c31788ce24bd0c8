/*
 * Base class for modes that drive a shared SpectrumAnalyzer. The constructor subscribes to
 * property changes on the analyzer and on its settings, and forwards them to abstract hooks that
 * each subclass implements. ScanCommand creates a bounded channel of traces, starts a background
 * consumer that passes each trace to ProcessTrace, and then starts the analyzer writing into that
 * channel. StopCommand and consumer failures both ask the analyzer to stop. Frequency and scanning
 * changes reach the hooks only while the mode is selected, whereas offset changes reach them
 * whenever the analyzer is idle.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Channels;
using System.Threading.Tasks;
using System.Windows.Input;
using SpectrumAnalysis.Core.Data.Scanning;
using SpectrumAnalysis.Devices;
using SpectrumAnalysis.UI.Utils;

namespace SpectrumAnalysis.UI.Modes.ViewModels
{
    public abstract class ModeViewModel : INotifyPropertyChanged
    {
        private bool _isSelected;
        private ICommand _scanCommand;
        private ICommand _stopCommand;

        protected ModeViewModel(string name, SpectrumAnalyzer spectrumAnalyzer)
        {
            Name = name;
            // The null check throws before the handlers below are attached, so they always have an
            // analyzer to read.
            SpectrumAnalyzer = spectrumAnalyzer ?? throw new ArgumentNullException(nameof(spectrumAnalyzer));

            // The analyzer and its settings now hold references to this view model through these
            // handlers.
            SpectrumAnalyzer.PropertyChanged += SpectrumAnalyzer_PropertyChanged;
            SpectrumAnalyzer.Settings.PropertyChanged += SpectrumAnalyzerSettings_PropertyChanged;
        }

        public ObservableCollection<MenuCommand> FileCommands { get; } = new ObservableCollection<MenuCommand>();

        public ObservableCollection<MenuCommand> ViewCommands { get; } = new ObservableCollection<MenuCommand>();

        public string Name { get; }

        public SpectrumAnalyzer SpectrumAnalyzer { get; }

        /// <summary>
        /// Every assignment runs a hook, even when the value is unchanged. The setter raises no
        /// PropertyChanged.
        /// </summary>
        public virtual bool IsSelected
        {
            get => _isSelected;
            set
            {
                _isSelected = value;
                if (_isSelected)
                {
                    OnModeSelected();
                }
                else
                {
                    OnModeDeselected();
                }
            }
        }

        public ICommand ScanCommand
        {
            // The command is created on first access and then cached. Its parameter is ignored.
            get { return _scanCommand ?? (_scanCommand = new RelayCommand(param => { ScanAsync(); })); }
        }

        public ICommand StopCommand
        {
            get { return _stopCommand ?? (_stopCommand = new RelayCommand(param => { Stop(); })); }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected abstract void ProcessTrace(SpectrumTrace trace);

        protected abstract void OnSpectrumAnalyzerFrequenciesChanged(ReadOnlySpan<long> frequenciesHz,
            bool expectPartialTraces);

        protected abstract void OnSpectrumAnalyzerStartedScanning();

        protected abstract void OnSpectrumAnalyzerStoppedScanning();

        protected abstract void OnSpectrumAnalyzerOffsetChanged(ReadOnlySpan<double> amplitudesDbm, int offsetDb);

        protected abstract void OnModeSelected();

        protected abstract void OnModeDeselected();

        public abstract void SaveSettings();

        protected void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Both tasks are started and not awaited, so the command returns at once. A press while
        /// already scanning does nothing, which keeps a second scan from starting.
        /// </summary>
        private void ScanAsync()
        {
            if (SpectrumAnalyzer == null)
            {
                return;
            }

            if (SpectrumAnalyzer.IsScanning)
            {
                return;
            }

            // start scan with SpectrumAnalyzer
            var spectrumTraceChannel = Channel.CreateBounded<SpectrumTrace>(10);
            // The consumer is started before the producer, so the reader is already draining when
            // the first trace is written.
            _ = ProcessTracesAsync(spectrumTraceChannel.Reader);
            _ = SpectrumAnalyzer.ScanAsync(spectrumTraceChannel.Writer);
        }

        private Task ProcessTracesAsync(ChannelReader<SpectrumTrace> channelReader)
        {
            if (channelReader == null)
            {
                return Task.CompletedTask;
            }

            // ProcessTrace runs on a thread-pool thread, not the UI thread. The loop drains what
            // is buffered, then waits, and ends once the writer completes. Any other exception ends
            // it and stops the scan, so the writer is not left waiting on a full channel.
            return Task.Run(async () =>
            {
                try
                {
                    while (true)
                    {
                        while (channelReader.TryRead(out var trace))
                        {
                            ProcessTrace(trace);
                        }

                        // WaitToReadAsync returns false once the writer has completed and the
                        // buffer is empty. If the writer completed with an error, the call throws
                        // instead, and the general catch handles it.
                        if (!await channelReader.WaitToReadAsync().ConfigureAwait(false))
                        {
                            break;
                        }
                    }
                }
                catch (OperationCanceledException)
                {
                }
                catch
                {
                    Stop();
                }
            });
        }

        /// <summary>
        /// Runs on whichever thread raises the analyzer's event. While the mode is deselected,
        /// changes are dropped rather than queued, so a mode selected later gets no replay of them.
        /// </summary>
        private void SpectrumAnalyzer_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (!IsSelected)
            {
                return;
            }

            switch (e.PropertyName)
            {
                // The subclass receives the current frequency grid together with whether the
                // analyzer may return partial traces.
                case nameof(SpectrumAnalyzer.FrequenciesHz):
                    OnSpectrumAnalyzerFrequenciesChanged(SpectrumAnalyzer.FrequenciesHz,
                        SpectrumAnalyzer.ReturnsPartialTraces);
                    break;

                case nameof(SpectrumAnalyzer.IsScanning):
                    if (SpectrumAnalyzer.IsScanning)
                    {
                        OnSpectrumAnalyzerStartedScanning();
                    }
                    else
                    {
                        OnSpectrumAnalyzerStoppedScanning();
                    }

                    break;
            }
        }

        /// <summary>
        /// Unlike the analyzer handler, this one does not check IsSelected, so every mode hears
        /// offset changes.
        /// </summary>
        private void SpectrumAnalyzerSettings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(SpectrumAnalyzer.Settings.OffsetDb):
                    // While a scan is running, offset changes are ignored here. When idle, the
                    // current amplitudes and the new offset go to the subclass.
                    if (SpectrumAnalyzer.IsScanning)
                    {
                        break;
                    }

                    OnSpectrumAnalyzerOffsetChanged(SpectrumAnalyzer.AmplitudesDbm, SpectrumAnalyzer.Settings.OffsetDb);
                    break;
            }
        }

        /// <summary>
        /// The stop task is discarded. This may run on a thread-pool thread when reached from the
        /// consumer's error path.
        /// </summary>
        private void Stop()
        {
            _ = SpectrumAnalyzer.StopAsync();
        }
    }
}
