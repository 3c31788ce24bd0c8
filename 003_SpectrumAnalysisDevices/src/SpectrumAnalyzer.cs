/*
 * Base class for a device driver that streams spectrum traces into a channel and keeps a shared
 * SpectrumAnalyzerSettings object in step with the hardware. A caller connects with TryConnect and
 * then runs ScanAsync, which calls NextSpectrumTrace in a loop on a worker thread until the
 * channel stops accepting writes or StopAsync cancels the shared token source. TryTune stops any
 * running scan first. It then checks the requested center, span, start, stop and RBW against the
 * device limits, records each result in the Settings validity flags, and only after that calls the
 * derived Tune overload. Settings are saved as indented JSON in a per-process folder under local
 * application data and can be read back as last or default settings.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;

using SpectrumAnalysis.Core.Data;
using SpectrumAnalysis.Core.Data.Scanning;

namespace SpectrumAnalysis.Devices
{
    /// <summary>
    /// Derived classes supply the device limits, the Settings instance, tuning and trace
    /// acquisition, while this class keeps the scan lifecycle and the validation shared by all
    /// devices.
    /// </summary>
    public abstract class SpectrumAnalyzer : IDisposable, INotifyPropertyChanged
    {
        // public class members with backing fields
        private bool _isConnected;
        public bool IsConnected
        {
            get => _isConnected;
            set
            {
                // PropertyChanged is raised only on a real change, so setting the same value twice
                // notifies no binding.
                if (value == _isConnected)
                {
                    return;
                }

                _isConnected = value;
                NotifyPropertyChanged();
            }
        }
        
        /// <summary>
        /// Volatile because StopAsync polls it on one thread while ScanAsync clears it after the
        /// worker task ends.
        /// </summary>
        private volatile bool _isScanning;
        public bool IsScanning
        {
            get => _isScanning;
            private set
            {
                if (value == _isScanning)
                {
                    return;
                }

                _isScanning = value;
                NotifyPropertyChanged();
            }
        }

        // public class members
        public string FriendlyModelName => ModelName.Replace("_", " ");
        public virtual long MinimumFrequencyHz { get; protected set; }
        public virtual long MaximumFrequencyHz { get; protected set; }
        public virtual long MinimumBandwidthHz { get; protected set; }
        public virtual long MaximumBandwidthHz { get; protected set; }
        /// <summary>
        /// TryTune validates the span against this limit, not against MaximumBandwidthHz, and
        /// derived classes set it.
        /// </summary>
        public long MaximumBandwidthUsingSubscansHz { get; protected set; }
        public virtual bool ReturnsPartialTraces => false;

        // public abstract and overridable class members
        public abstract SpectrumAnalyzerSettings Settings { get; }
        public virtual string GeneralName { get; } = "";
        public string ModelName { get; protected set; } = "";
        public virtual int MaxVisibleWaterfallSweeps => 500;
        public abstract ReadOnlySpan<long> FrequenciesHz { get; }
        public abstract ReadOnlySpan<double> AmplitudesDbm { get; }

        // public events
        public event PropertyChangedEventHandler PropertyChanged;

        // private members
        private CancellationTokenSource _scanCancellationTokenSource;
        /// <summary>
        /// Guards Dispose so that the stop and disconnect sequence runs only once.
        /// </summary>
        private bool _disposedValue;
        
        // constructor
        protected SpectrumAnalyzer()
        {
        }

        // IDisposable Support
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposedValue)
            {
                if (disposing)
                {
                    // Waits up to 2 seconds for the scan loop to end, then disconnects whether or
                    // not it did.
                    StopAsync().Wait(2000);
                    Disconnect();
                }

                _disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }

        // abstract methods
        public abstract SpectrumTrace NextSpectrumTrace();
        public abstract long DefaultResolutionBandwidthHz(long centerFrequencyHz, long spanHz);
        public abstract long MinimumResolutionBandwidthHz(long centerFrequencyHz, long spanHz);
        public abstract long MaximumResolutionBandwidthHz(long centerFrequencyHz, long spanHz);
        public abstract bool TryConnect();
        public abstract void Disconnect();

        /// <summary>
        /// Precondition: connected, not already scanning, a non-null writer and non-null Settings.
        /// If any of these fails, a given writer is completed at once, so a reader awaiting the
        /// channel does not hang.
        /// </summary>
        public async Task ScanAsync(ChannelWriter<SpectrumTrace> channelWriter)
        {
            if (!IsConnected || IsScanning || channelWriter == null || Settings == null)
            {
                channelWriter?.Complete();
                return;
            }

            // Set before the worker starts, so a second ScanAsync call or StopAsync sees the
            // running scan at once.
            IsScanning = true;

            await Task.Run(async () =>
            {
                // The token source is kept in a field so StopAsync can cancel it, and it is
                // disposed when the loop ends.
                using (_scanCancellationTokenSource = new CancellationTokenSource())
                {
                    try
                    {
                        // WaitToWriteAsync returns false once the channel is completed for
                        // writing, which ends the loop normally, while cancellation throws
                        // instead. Each pass blocks the worker inside NextSpectrumTrace until the
                        // device returns a trace.
                        while (await channelWriter.WaitToWriteAsync(_scanCancellationTokenSource.Token).ConfigureAwait(false))
                        {
                            channelWriter.TryWrite(NextSpectrumTrace());
                        }

                        channelWriter.TryComplete();
                    }
                    catch (OperationCanceledException ex)
                    {
                        // Completing with the exception hands cancellation or a device error to
                        // the reader, which sees it when it reads from the channel.
                        channelWriter.TryComplete(ex);
                    }
                    catch (Exception ex)
                    {
                        channelWriter.TryComplete(ex);
                    }
                }

                // Cleared so that the null-conditional calls in StopAsync do nothing once the scan
                // has ended.
                _scanCancellationTokenSource = null;
            }).ConfigureAwait(false);

            // Reset only after the worker finishes, which is what ends the polling loop in
            // StopAsync.
            IsScanning = false;
        }

        public async Task StopAsync()
        {
            // Polls every 100 ms until ScanAsync clears IsScanning, and cancels the token only if
            // cancellation was not already requested. Returns at once if no scan is running.
            while (IsScanning)
            {
                if (!(_scanCancellationTokenSource?.IsCancellationRequested == true) == true)
                {
                    _scanCancellationTokenSource?.Cancel();
                }

                await Task.Delay(100).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Values are powers of two so results can be combined, and Success is zero.
        /// </summary>
        [Flags]
        public enum TuneResults
        {
            Success = 0,
            CenterTooSmall = 1, CenterTooLarge = 2,
            SpanTooSmall = 4, SpanTooLarge = 8,
            StartTooSmall = 16, StartTooLarge = 32,
            StopTooSmall = 64, StopTooLarge = 128,
            RbwTooSmall = 256, RbwTooLarge = 512,
            NotConnected = 1024, Unknown = 2048
        }

        public bool TryTune((long minFreq, long maxFreq) tuneRange, long rbwHz, bool autoRbw)
        {
            // Example: range 88,000,000 to 108,000,000 Hz gives center 98,000,000 Hz and span
            // 20,000,000 Hz. Integer division drops half a hertz when the sum is odd.
            var centerFreqHz = (tuneRange.minFreq + tuneRange.maxFreq) / 2;
            var spanHz = tuneRange.maxFreq - tuneRange.minFreq;
            return TryTune(centerFreqHz, spanHz, rbwHz, autoRbw);
        }

        public bool TryTune(long centerFreqHz, long spanHz, long rbwHz, bool autoRbw)
        {
            if (Settings == null)
            {
                return false;
            }

            try
            {
                // A scan must not run while tuning. If it does not stop within 2 seconds, or
                // waiting throws, nothing is changed and false is returned.
                if (!StopAsync().Wait(TimeSpan.FromSeconds(2)))
                {
                    return false;
                }
            }
            catch
            {
                return false;
            }

            // Example: center 100 Hz and span 3 Hz give start 99 Hz and stop 101 Hz, because span
            // / 2 truncates to 1.
            var startFreqHz = centerFreqHz - spanHz / 2;
            var stopFreqHz = centerFreqHz + spanHz / 2;

            Settings.IsCenterFreqValid = centerFreqHz >= MinimumFrequencyHz && centerFreqHz <= MaximumFrequencyHz;
            // The span is checked against the subscan limit, so a span wider than one device
            // bandwidth can still pass.
            Settings.IsSpanValid = spanHz >= MinimumBandwidthHz && spanHz <= MaximumBandwidthUsingSubscansHz;
            Settings.IsStartFreqValid = startFreqHz >= MinimumFrequencyHz && startFreqHz <= MaximumFrequencyHz;
            Settings.IsStopFreqValid = stopFreqHz >= MinimumFrequencyHz && stopFreqHz <= MaximumFrequencyHz;
            // With auto RBW the derived Tune chooses the RBW itself, so no manual value is
            // checked.
            if (!autoRbw)
            {
                Settings.IsRbwValid = rbwHz >= MinimumResolutionBandwidthHz(centerFreqHz, spanHz) && rbwHz <= MaximumResolutionBandwidthHz(centerFreqHz, spanHz);
            }
            else
            {
                Settings.IsRbwValid = true;
            }

            // Each flag set above feeds AreScanParametersValid, so any out-of-range value stops
            // here before the device is touched.
            if (!Settings.AreScanParametersValid)
            {
                return false;
            }

            var tuneResult = autoRbw ? Tune(centerFreqHz, spanHz) : Tune(centerFreqHz, spanHz, rbwHz);

            // Only a single-flag result clears its matching validity flag. Success, NotConnected,
            // Unknown and any combined value leave all flags as they are.
            switch (tuneResult)
            {
                case TuneResults.CenterTooSmall: case TuneResults.CenterTooLarge:
                    Settings.IsCenterFreqValid = false;
                    break;
                case TuneResults.SpanTooSmall: case TuneResults.SpanTooLarge:
                    Settings.IsSpanValid = false;
                    break;
                case TuneResults.StartTooSmall: case TuneResults.StartTooLarge:
                    Settings.IsStartFreqValid = false;
                    break;
                case TuneResults.StopTooSmall: case TuneResults.StopTooLarge:
                    Settings.IsStopFreqValid = false;
                    break;
                case TuneResults.RbwTooSmall: case TuneResults.RbwTooLarge:
                    Settings.IsRbwValid = false;
                    break;
            }

            return tuneResult == TuneResults.Success;
        }

        /// <summary>
        /// Null or invalid settings are not written, so the file keeps the last valid state. The
        /// path is LocalApplicationData, then the process name, then name.settings, and each save
        /// overwrites it.
        /// </summary>
        protected static void SaveSettings<T>(T spectrumAnalyzerSettings, string name) where T : SpectrumAnalyzerSettings
        {
            if (spectrumAnalyzerSettings == null || !spectrumAnalyzerSettings.AreScanParametersValid)
            {
                return;
            }

            var settingsJsonSerializerOptions = new JsonSerializerOptions { WriteIndented = true };
            var jsonString = JsonSerializer.Serialize(spectrumAnalyzerSettings, settingsJsonSerializerOptions);
            var exeDir = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            var exeName = Process.GetCurrentProcess().ProcessName;
            var fileName = $"{name}.settings";
            var fi = new FileInfo(Path.Combine(exeDir, exeName, fileName));
            // Creates the per-process folder on the first save and has no effect if the folder
            // already exists.
            fi.Directory?.Create();
            File.WriteAllText(fi.FullName, jsonString);
        }

        /// <summary>
        /// Retunes when a raw scan parameter changes. The validity flags that TryTune writes raise
        /// other names, so this handler does not trigger itself again through them.
        /// </summary>
        protected virtual void Settings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "CenterFreqHz" ||
                e.PropertyName == "SpanHz" ||
                e.PropertyName == "StartFreqHz" ||
                e.PropertyName == "StopFreqHz" ||
                e.PropertyName == "RbwHz" ||
                e.PropertyName == "AutoRbw")
            {
                if (Settings != null)
                    TryTune(Settings.CenterFreqHz, Settings.SpanHz, Settings.RbwHz, Settings.AutoRbw);
            }
        }

        /// <summary>
        /// Reads the file that SaveSettings writes and returns null when that file is missing or
        /// cannot be deserialized.
        /// </summary>
        protected static T LoadLastSettings<T>(string name) where T : SpectrumAnalyzerSettings
        {
            var exeDir = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            var exeName = Process.GetCurrentProcess().ProcessName;
            var fileName = $"{name}.settings";

            var fi = new FileInfo(Path.Combine(exeDir, exeName, fileName));

            if (!fi.Exists)
            {
                return default;
            }

            try
            {
                return JsonSerializer.Deserialize<T>(File.ReadAllText(fi.FullName));
            }
            catch
            {
                return default;
            }
        }

        protected static T LoadDefaultSettings<T>(string name) where T : SpectrumAnalyzerSettings
        {
            // A relative path, resolved against the current working directory, not against the
            // folder used for saving.
            var fi = new FileInfo($"Default_{name}.settings");

            if (!fi.Exists)
            {
                return default;
            }

            try
            {
                return JsonSerializer.Deserialize<T>(File.ReadAllText(fi.FullName));
            }
            catch
            {
                return default;
            }
        }

        /// <summary>
        /// The derived implementation picks its own RBW here, and TryTune interprets the returned
        /// flags.
        /// </summary>
        protected abstract TuneResults Tune(long centerFrequencyHz, long spanHz);

        protected abstract TuneResults Tune(long centerFrequencyHz, long spanHz, long rbwHz);

        /// <summary>
        /// CallerMemberName fills in the name of the calling property.
        /// </summary>
        protected void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
