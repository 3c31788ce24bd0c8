using System;
using SpectrumAnalysis.Core.Data;
using SpectrumAnalysis.Core.Data.Scanning;
using Bindings_NAN_RTLSDRLIB;
using System.Threading;

namespace SpectrumAnalysis.Devices.RtlSdr
{
    public class RtlSdrDevice : SpectrumAnalyzer
    {
        public const string Name = "RTLSDR";
        /// <summary>
        /// This step is also passed as tune_step_hz and used to build the frequency grid. All three
        /// must agree.
        /// </summary>
        private const long DefaultStepSizeHz = 25_000;
        private IntPtr _device = new IntPtr();
        private int _length;
        private SpectrumAnalyzerSettings _settings;
        private double _startFrequencyMhz;
        private int _startIndex;
        private double _stopFrequencyMhz;

        #region Fields

        private readonly UnManagedInterop _unmanagedInterop = new UnManagedInterop();
        private double[]         _amplitudesDbm    = Array.Empty<double>();
        private long[]           _frequenciesHz    = Array.Empty<long>();

        #endregion

        #region Overrides

        public override string GeneralName { get; } = Name;

        public RtlSdrDevice()
        {
            // software lock that doesnt match documentation
            MaximumBandwidthUsingSubscansHz = 300_000_000;
            ModelName = Name;
        }

        /// <summary>
        ///     Gets the minimum frequency that the receiver can be set to in Hz
        /// </summary>
        public override long MinimumFrequencyHz => 24_000_000;

        /// <summary>
        ///     Gets the maximum frequency that the receiver can be set to in Hz
        /// </summary>
        public override long MaximumFrequencyHz => 1_766_000_000;

        /// <summary>
        ///     Gets the minimum bandwidth that can be used when setting scan parameters.
        /// </summary>
        public override long MinimumBandwidthHz => 1_000_000;

        /// <summary>
        ///     Gets the maximum bandwidth that can be used when setting scan parameters.
        /// </summary>
        public override long MaximumBandwidthHz => 2_560_000;

        /// <summary>
        ///     Gets a value indiciating whether traces from <see cref="NextSpectrumTrace" /> might not contain the full scan range.
        /// </summary>
        public override bool ReturnsPartialTraces => true;

        /// <summary>
        ///     Gets the frequencies that are swept across while scanning.
        /// </summary>
        public override ReadOnlySpan<long> FrequenciesHz => _frequenciesHz.AsSpan(_startIndex, _length);

        /// <summary>
        ///     Gets the amplitudes last found while scanning.
        /// </summary>
        public override ReadOnlySpan<double> AmplitudesDbm => _amplitudesDbm.AsSpan(_startIndex, _length);

        public override SpectrumAnalyzerSettings Settings => _settings;

        public override int MaxVisibleWaterfallSweeps => 100;

        #endregion

        #region Methods

        public override bool TryConnect()
        {

            try
            {
                // The dongle at index 0 is opened and closed only to check that it responds. Any
                // negative result aborts the connect.
                if (NativeMethods.rtlsdr_open(out _device, (UInt32)0) < 0)
                {
                    return false;
                }
                if (NativeMethods.rtlsdr_close(_device) < 0)
                {
                    return false;
                }

                Bindings_NAN_RTLSDRLIB.DeviceRTLSDR.Open();

                // If neither saved nor default settings exist, the connect fails.
                _settings = LoadLastSettings<SpectrumAnalyzerSettings>(ModelName) ?? LoadDefaultSettings<SpectrumAnalyzerSettings>(ModelName);
                if (_settings == null)
                {
                    PInvoke_NanRtlLib.nanrtl_Close();
                    IsConnected = false;
                    return false;
                }

                _settings.PropertyChanged += Settings_PropertyChanged;
                if (Tune(_settings.CenterFreqHz, _settings.SpanHz,
                        _settings.AutoRbw
                            ? DefaultResolutionBandwidthHz(_settings.CenterFreqHz, _settings.SpanHz)
                            : _settings.RbwHz) != TuneResults.Success)
                {
                    PInvoke_NanRtlLib.nanrtl_Close();
                    IsConnected = false;
                    return false;
                }

                IsConnected = true;
                return true;

            }
            catch (Exception ex)
            {
                IsConnected = false;
                return false;
            }
        }

        /// <summary>
        /// Settings are saved after the native close. Any exception is swallowed, so Disconnect
        /// does not throw.
        /// </summary>
        public override void Disconnect()
        {
            if (!IsConnected)
                return;
            try
            {
                PInvoke_NanRtlLib.nanrtl_Close();

                IsConnected = false;

                SaveSettings(_settings, ModelName);
            }
            catch
            {
                // ignored
            }
        }

        protected override TuneResults Tune(long centerFrequencyHz, long bandwidthHz, long rbwHz)
        {
            // "polite" wait if busy
            if (PInvoke_NanRtlLib.nanrtl_IsScanning() != 0)
            {
                // poke it to stop it...
                PInvoke_NanRtlLib.nanrtl_StopDaqThread();
                // spindown wait....
                while (PInvoke_NanRtlLib.nanrtl_IsScanning() != 0)
                {
                }
            }


            // Cleared after the old scan thread has stopped and before the new one starts, so
            // results from the previous range are not handed to NextSpectrumTrace.
            _unmanagedInterop.ReceivedFullScan = false;
            _unmanagedInterop.ReceivedSubscan = false;


            // Internally operating in whole MHz, widened outward so the requested range is swept
            this._startFrequencyMhz = Math.Floor(Frequency.FromHzToMhz(centerFrequencyHz - (bandwidthHz / 2)));
            this._stopFrequencyMhz = Math.Ceiling(Frequency.FromHzToMhz(centerFrequencyHz + (bandwidthHz / 2)));


            PInvoke_NanRtlLib.nanrtl_StartDaqThread
                (gain_index: 0,
                    start_mhz: (Int32)_startFrequencyMhz,
                    stop_mhz: (Int32)_stopFrequencyMhz,
                    tune_step_hz: 25_000,
                    real_time_persistence_time_ms: 40,
                    real_time_persistence_alpha: 2,
                    dc_suppress: 0);


            // construct real-time frequency array
            int real_time_count = (int)(Frequency.FromMhzToHz((Int32)_stopFrequencyMhz - (Int32)_startFrequencyMhz) / (double)DefaultStepSizeHz);
            _frequenciesHz = new long[real_time_count];

            for (int i = 0; i < real_time_count; i++)
            {
                _frequenciesHz[i] = (Int32)_startFrequencyMhz * 1000000 + (25000 * i);
            }

            _amplitudesDbm = new double[_frequenciesHz.Length];



            // OK, need to set _startIndex and _length for the array so scanresults get plotted appropriately.
            // because the trace is sized to start_mhz .. stop_mhz but the user wants something smaller...

            int lowerIdx = Array.BinarySearch(this._frequenciesHz, centerFrequencyHz - (bandwidthHz / 2));
            lowerIdx = lowerIdx < 0 ? ~lowerIdx : lowerIdx;

            int upperIdx = Array.BinarySearch(this._frequenciesHz, centerFrequencyHz + (bandwidthHz / 2));
            upperIdx = upperIdx < 0 ? ~upperIdx - 1 : upperIdx;

            _startIndex = lowerIdx;
            _length = upperIdx - lowerIdx + 1;

            // The visible window needs at least two points to get the step size.
            _settings.UpdateScanParametersDisplay(centerFrequencyHz, bandwidthHz, FrequenciesHz[1] - FrequenciesHz[0]);

            // Both arrays were replaced, so listeners must re-read FrequenciesHz and
            // AmplitudesDbm.
            NotifyPropertyChanged("FrequenciesHz");

            return TuneResults.Success;
        }

        public override SpectrumTrace NextSpectrumTrace()
        {
            // for now, looks like the most efficient way to do this is to create another layer of event handling for this callback (HANDLER routine)
            while (false == _unmanagedInterop.ReceivedSubscan && false == _unmanagedInterop.ReceivedFullScan)
            {
                Thread.Sleep(100);
            }

            // at this point, it means the DLL has stuffed the latest data into our array(s)...

            if (_unmanagedInterop.ReceivedFullScan)
            {
                // clear stateful flags ...
                _unmanagedInterop.ReceivedSubscan = false;
                _unmanagedInterop.ReceivedFullScan = false;

                // Copies at most arr.Length values and stops at the first 0. Remaining entries
                // stay 0.
                double[] arr = new double[_frequenciesHz.Length];
                int foo;
                for (foo = 0; foo < Bindings_NAN_RTLSDRLIB.DeviceRTLSDR.SimpleBucketResults_Current.SignalStrengths_dBm.Length; foo++)
                {
                    // first 0 i think represents end of valid entries bc of how it digests into a round array
                    if (Bindings_NAN_RTLSDRLIB.DeviceRTLSDR.SimpleBucketResults_Current.SignalStrengths_dBm[foo] == 0)
                    {
                        break;
                    }
                    if (foo > (arr.Length - 1))
                    {
                        break;
                    }

                    arr[foo] = Bindings_NAN_RTLSDRLIB.DeviceRTLSDR.SimpleBucketResults_Current.SignalStrengths_dBm[foo];
                }

                _amplitudesDbm = arr;
                var trace = new SpectrumTrace(_frequenciesHz, arr, _startIndex, _length);
                return trace;
            }
            else
            {
                _unmanagedInterop.ReceivedSubscan = false; // this should be data in gUIAccessBuffer

                int iCurTune = (int)PInvoke_NanRtlLib.nanrtl_GetCurrentTune();
                int iTunesInPlan = (int)PInvoke_NanRtlLib.nanrtl_GetTuneCount();

                // need to keep all sorted FFs to keep Mr Array happy!
                double [] ai_Chunk = new double[(int)(_frequenciesHz.Length * (((double)(iCurTune + 1)) / ((double)iTunesInPlan)))];

                for (int i = 0; i < ai_Chunk.Length; i++)
                {
                    // Entries the subscan did not fill stay at -200 dBm rather than 0.
                    ai_Chunk[i] = -200;
                }

                int foo;
                for (foo = 0; foo < UnManagedInterop.g_aiRealTimeSignalStrengthsDbm.Length; foo++)
                {
                    // first 0 i think represents end of valid entries bc of how it digests into a round array
                    if (UnManagedInterop.g_aiRealTimeSignalStrengthsDbm[foo] == 0)
                    {
                        break;
                    }
                    if (foo > (ai_Chunk.Length - 1))
                    {
                        break;
                    }

                    ai_Chunk[foo] = UnManagedInterop.g_aiRealTimeSignalStrengthsDbm[foo];
                }

                // Partial traces start at index 0 of the full grid, not at the visible window used
                // for full scans.
                var trace = new SpectrumTrace(_frequenciesHz, ai_Chunk, 0, ai_Chunk.Length, true);
                return trace;
            }

        }

        /// <summary>
        /// Default, minimum and maximum RBW are all the fixed step, so the RBW cannot change on
        /// this device.
        /// </summary>
        public override long DefaultResolutionBandwidthHz(long centerFrequencyHz, long spanHz) => DefaultStepSizeHz;

        public override long MinimumResolutionBandwidthHz(long centerFrequencyHz, long spanHz)
            => DefaultStepSizeHz;

        public override long MaximumResolutionBandwidthHz(long centerFrequencyHz, long spanHz)
            => DefaultStepSizeHz;

        protected override TuneResults Tune(long centerFrequencyHz, long bandwidthHz) => Tune(centerFrequencyHz, bandwidthHz,
            DefaultResolutionBandwidthHz(centerFrequencyHz, bandwidthHz));

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            PInvoke_NanRtlLib.nanrtl_StopDaqThread();
        }

        #endregion
    }
}
