/*
 * Drives an RF Explorer analyzer over a serial link through RFECommunicator and presents it as a
 * SpectrumAnalyzer. TryConnect opens a port, then reads the device's frequency and span limits,
 * picks a per-model settings key, loads settings and tunes; SwitchActiveBoard repeats that
 * sequence after changing board. Tune builds an RfExplorerScan, with or without subscans as
 * settings choose. Each NextSpectrumTrace call retunes the device to the scan's next range, waits
 * for a fresh sweep and merges it into the scan. The extension class below turns the
 * communicator's asynchronous replies into blocking calls by polling against the shared two-second
 * timeout.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Windows;
using RFExplorerCommunicator;
using SpectrumAnalysis.Core.Data;
using SpectrumAnalysis.Core.Data.Scanning;

namespace SpectrumAnalysis.Devices.RFExplorer
{
    public class RfExplorerDevice : SpectrumAnalyzer
    {
        #region Fields

        /// <summary>
        /// Also the fallback label DetailedNameFromModel returns for unrecognised models.
        /// </summary>
        public const string Name = "RF Explorer";
        /// <summary>
        /// Used for every candidate port TryConnect tries.
        /// </summary>
        private const int BaudRate = 500_000;
        /// <summary>
        /// Null until the first Tune; FrequenciesHz and AmplitudesDbm return empty arrays while it
        /// is null.
        /// </summary>
        private RfExplorerScan _rfeScan;
        /// <summary>
        /// Shared bound for every wait on the device: connecting, board switches, retuning and
        /// waiting for a sweep.
        /// </summary>
        private readonly TimeSpan _operationTimeoutLength = TimeSpan.FromSeconds(2);
        private readonly RFECommunicator _rfe = new RFECommunicator(true, false);
        private RfExplorerSettings _settings;
        public override string GeneralName { get; } = Name;

        #endregion

        #region Overrides

        public override int MaxVisibleWaterfallSweeps => 50;

        /// <summary>
        /// True because each NextSpectrumTrace call returns the trace for one subscan rather than
        /// the whole range.
        /// </summary>
        public override bool ReturnsPartialTraces => true;

        public override ReadOnlySpan<long> FrequenciesHz => _rfeScan == null ? Array.Empty<long>() : _rfeScan.FrequenciesHz;

        /// <summary>
        /// Reports the latest trace stored for the last subscan index, SubscanCount - 1.
        /// </summary>
        public override ReadOnlySpan<double> AmplitudesDbm =>
            _rfeScan == null
                ? Array.Empty<double>()
                : _rfeScan.LatestSpectrumTrace(_rfeScan.SubscanCount - 1).AmplitudesDbm;

        public override SpectrumAnalyzerSettings Settings => _settings;

        #endregion

        #region Methods

        /// <summary>
        /// Subscribed in TryConnect; resets the current scan object whenever IsScanning changes to
        /// false.
        /// </summary>
        private void RfExplorer_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(IsScanning) && !IsScanning)
                _rfeScan.Reset();
        }

        protected override void Settings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.Settings_PropertyChanged(sender, e);
            switch (e.PropertyName)
            {
                // A new averaging count goes straight to the live scan; if none exists yet, Tune
                // copies it from settings when it builds one.
                case nameof(_settings.TraceAverages):
                    if (_rfeScan != null)
                        _rfeScan.MovingAverage = _settings.TraceAverages;

                    break;

                case nameof(RfExplorerSettings.ActiveBoard):
                    // Board switching needs an expansion board and firmware 1.11 or newer, the
                    // same test LoadSettings uses for CanSwitchActiveBoard; otherwise the change
                    // is ignored.
                    if (!_rfe.HasExpansionBoard() || !_rfe.IsFirmwareSameOrNewer(1.11))
                        return;

                    try
                    {
                        // ActiveBoard holds a display name, so it is compared with the MainBoard
                        // and ExpansionBoard names. A command is sent only when the device's
                        // current board differs from the selection, so selecting the board that is
                        // already active does nothing. For the same reason, the revert in the
                        // catch block cannot start another switch.
                        if (_settings.ActiveBoard == _settings.MainBoard && _rfe.IsExpansionBoardActive())
                            SwitchActiveBoard(RfExplorerBoard.Main);
                        else if (_settings.ActiveBoard == _settings.ExpansionBoard && _rfe.IsMainBoardActive())
                            SwitchActiveBoard(RfExplorerBoard.Expansion);
                    }
                    catch (TimeoutException)
                    {
                        // The device kept its board, so the selection goes back to it.
                        _settings.ActiveBoard = _rfe.ExpansionBoardActive ? _settings.ExpansionBoard : _settings.MainBoard;
                    }

                    break;
            }
        }

        private enum RfExplorerBoard
        {
            Main,
            Expansion
        }

        /// <summary>
        /// Saves settings under the current model name before switching, because that name and
        /// those settings belong to the board being left. After the device confirms the new board,
        /// bounds and ModelName must be refreshed before LoadSettings, which looks settings up by
        /// ModelName, and tuning comes last with the loaded values. A TimeoutException from the
        /// wait skips all of this and reaches the caller.
        /// </summary>
        private void SwitchActiveBoard(RfExplorerBoard board)
        {
            SaveSettings(_settings, ModelName);

            switch (board)
            {
                case RfExplorerBoard.Main:
                    _rfe.SendCommand_EnableMainboard();
                    _rfe.WaitForCondition(rfe => rfe.IsMainBoardActive(), _operationTimeoutLength);
                    break;

                case RfExplorerBoard.Expansion:
                    _rfe.SendCommand_EnableExpansion();
                    _rfe.WaitForCondition(rfe => rfe.IsExpansionBoardActive(), _operationTimeoutLength);

                    break;

                default:
                    return;
            }

            SetScanBounds();
            ModelName = NameFromModel(_rfe.ActiveModel);
            LoadSettings();
            TryTune(_settings.CenterFreqHz, _settings.SpanHz, _settings.RbwHz, _settings.AutoRbw);
        }

        /// <summary>
        /// Returns false without change when already connected or when no port answers. The order
        /// matters: bounds and ModelName come from the device, LoadSettings needs ModelName, and
        /// TryTune needs the loaded settings. IsConnected ends up as the tune result.
        /// </summary>
        public override bool TryConnect()
        {
            if (IsConnected) return false;
            if (!_rfe.TryConnect(BaudRate, _operationTimeoutLength)) return false;


            SetScanBounds();
            ModelName = NameFromModel(_rfe.ActiveModel);
            LoadSettings();
            PropertyChanged += RfExplorer_PropertyChanged;
            IsConnected = TryTune(_settings.CenterFreqHz, _settings.SpanHz, _settings.RbwHz, _settings.AutoRbw);
            return IsConnected;
        }

        /// <summary>
        /// Copies the device-reported limits into the base class properties; bandwidth is capped at
        /// 300 MHz, and subscan scanning uses the same cap.
        /// </summary>
        private void SetScanBounds()
        {
            MinimumFrequencyHz = Frequency.FromMhzToHz(_rfe.MinFreqMHZ);
            MaximumFrequencyHz = Frequency.FromMhzToHz(_rfe.MaxFreqMHZ);
            MinimumBandwidthHz = Frequency.FromMhzToHz(_rfe.MinSpanMHZ);
            MaximumBandwidthHz =
                Frequency.FromMhzToHz(Math.Min(300, _rfe.MaxSpanMHZ)); // software lock that doesnt match documentation
            MaximumBandwidthUsingSubscansHz =
                MaximumBandwidthHz; //                                                   so we cands scan the full range without crashing
        }

        /// <summary>
        /// Detaches the handler from the old settings first, so neither the board fields set below
        /// nor the Update call trigger Settings_PropertyChanged and a board switch. Settings come
        /// from the last saved set for this model, else from that model's defaults, else they are
        /// built from the device's current center and span.
        /// </summary>
        private void LoadSettings()
        {
            if (_settings != null)
                _settings.PropertyChanged -= Settings_PropertyChanged;

            var newSettings = LoadLastSettings<RfExplorerSettings>(ModelName) ??
                              LoadDefaultSettings<RfExplorerSettings>(ModelName) ?? new RfExplorerSettings(
                                  _rfe.CenterFreqHz(),
                                  _rfe.SpanHz(),
                                  DefaultResolutionBandwidthHz(_rfe.CenterFreqHz(), _rfe.SpanHz()),
                                  true);

            // Board fields always come from the device and override whatever was stored;
            // ActiveBoard is set to the name of the board that is actually active.
            newSettings.CanSwitchActiveBoard = _rfe.HasExpansionBoard() && _rfe.IsFirmwareSameOrNewer(1.11);
            newSettings.MainBoard = DetailedNameFromModel(_rfe.MainBoardModel);
            newSettings.ExpansionBoard = DetailedNameFromModel(_rfe.ExpansionBoardModel);
            newSettings.ActiveBoard = _rfe.ExpansionBoardActive ? newSettings.ExpansionBoard : newSettings.MainBoard;

            // On reload the existing object is updated in place, so Settings keeps returning the
            // same instance.
            if (_settings != null) _settings.Update(newSettings);
            else _settings = newSettings;

            _settings.PropertyChanged += Settings_PropertyChanged;
            NotifyPropertyChanged(nameof(Settings));
        }

        public override void Disconnect()
        {
            if (IsConnected)
                SaveSettings(_settings, ModelName);

            _rfe.Dispose();
        }

        /// <summary>
        /// With subscans, the device's frequency bounds limit the scan. The step passed for display
        /// is the gap between the first two frequencies, so the scan must have at least two points.
        /// </summary>
        protected override TuneResults Tune(long centerFrequencyHz, long bandwidthHz, long rbwHz)
        {
            _rfeScan = _settings.IsSubscanningEnabled
                ? RfExplorerScan.WithSubscans(centerFrequencyHz, bandwidthHz, rbwHz, MinimumFrequencyHz,
                    MaximumFrequencyHz)
                : RfExplorerScan.WithoutSubscans(centerFrequencyHz, bandwidthHz);
            _rfeScan.MovingAverage = _settings.TraceAverages;
            _settings.UpdateScanParametersDisplay(centerFrequencyHz, bandwidthHz, FrequenciesHz[1] - FrequenciesHz[0]);

            NotifyPropertyChanged(nameof(FrequenciesHz));
            return TuneResults.Success;
        }

        /// <summary>
        /// Without an explicit RBW, the value from DefaultResolutionBandwidthHz is used.
        /// </summary>
        protected override TuneResults Tune(long centerFrequencyHz, long bandwidthHz) => Tune(centerFrequencyHz, bandwidthHz,
            DefaultResolutionBandwidthHz(centerFrequencyHz, bandwidthHz));

        /// <summary>
        /// Gives the key under which settings are saved and loaded, so each model keeps its own
        /// settings; unknown models share a generic key.
        /// </summary>
        private static string NameFromModel(RFECommunicator.eModel model)
        {
            switch (model)
            {
                case RFECommunicator.eModel.MODEL_433M: return "RF_Explorer_433";
                case RFECommunicator.eModel.MODEL_868M: return "RF_Explorer_868";
                case RFECommunicator.eModel.MODEL_915M: return "RF_Explorer_915";
                case RFECommunicator.eModel.MODEL_WSUB1G: return "RF_Explorer_WSUB1G";
                case RFECommunicator.eModel.MODEL_2400: return "RF_Explorer_2400";
                case RFECommunicator.eModel.MODEL_WSUB3G: return "RF_Explorer_WSUB3G";
                case RFECommunicator.eModel.MODEL_6G: return "RF_Explorer_6G";
                case RFECommunicator.eModel.MODEL_WSUB1G_PLUS: return "RF_Explorer_WSUB1G_PLUS";
                case RFECommunicator.eModel.MODEL_PROAUDIO: return "RF_Explorer_AUDIOPRO";
                case RFECommunicator.eModel.MODEL_2400_PLUS: return "RF_Explorer_2400_PLUS";
                case RFECommunicator.eModel.MODEL_4G_PLUS: return "RF_Explorer_4G_PLUS";
                case RFECommunicator.eModel.MODEL_6G_PLUS: return "RF_Explorer_6G_PLUS";
                default: return "RF_Explorer";
            }
        }

        /// <summary>
        /// Gives the board label shown in settings; ActiveBoard is compared against these labels.
        /// </summary>
        private static string DetailedNameFromModel(RFECommunicator.eModel model)
        {
            switch (model)
            {
                case RFECommunicator.eModel.MODEL_433M: return "433M (430 - 440 MHz)";
                case RFECommunicator.eModel.MODEL_868M: return "868M (860 - 870 MHz)";
                case RFECommunicator.eModel.MODEL_915M: return "915M (910 - 920 MHz)";
                case RFECommunicator.eModel.MODEL_WSUB1G: return "WSUB1G (240 - 960 MHz)";
                case RFECommunicator.eModel.MODEL_2400: return "2.4G";
                case RFECommunicator.eModel.MODEL_WSUB3G: return "WSUB3G (15 - 2700 MHz)";
                case RFECommunicator.eModel.MODEL_6G: return "6G (4.85 - 6.1 GHz)";
                case RFECommunicator.eModel.MODEL_WSUB1G_PLUS: return "WSUB1G+ (50 kHz - 960 MHz)";
                case RFECommunicator.eModel.MODEL_PROAUDIO: return "PRO AUDIO (15 - 2700 MHz)";
                case RFECommunicator.eModel.MODEL_2400_PLUS: return "2.4G+ (2.35 - 2.55 GHz)";
                case RFECommunicator.eModel.MODEL_4G_PLUS: return "4G+ (240 - 4000 MHz)";
                case RFECommunicator.eModel.MODEL_6G_PLUS: return "6G+ (240 - 6100 MHz)";
                default: return Name;
            }
        }

        public override SpectrumTrace NextSpectrumTrace()
        {
            (long startHz, long stopHz, int subscanNumber) = _rfeScan.NextStartStopMhz();

            // Retunes only when the device's reported range falls outside the tolerance
            // HasFrequencyRange allows, so repeated sweeps of one range skip the round trip.
            if (!_rfe.HasFrequencyRange(startHz, stopHz))
                _rfe.UpdateStartStopHz(startHz, stopHz, _operationTimeoutLength);

            // Clearing stored sweeps first means the wait below can only finish on a sweep taken
            // after this point; the wait throws TimeoutException if none arrives in time.
            _rfe.SweepData.CleanAll();
            _rfe.WaitForCondition(rfe => rfe.SweepData.Count != 0, _operationTimeoutLength);

            // Only the first stored sweep is used, merged into the scan at this subscan's index.
            _rfeScan.UpdateAmplitudes(_rfe.SweepData.GetData(0), subscanNumber);
            return _rfeScan.LatestSpectrumTrace(subscanNumber);
        }

        public override long DefaultResolutionBandwidthHz(long centerFrequencyHz, long spanHz)
        {
            // Aims for span / 749 and clamps the result into the allowed range. For a 10 MHz span:
            // 10_000_000 / 749 = 13_351 Hz, which is above the minimum of 1_000 Hz. If
            // MaximumBandwidthHz is 300 MHz, the maximum is 300_000_000 / 112 = 2_678_571 Hz, so
            // 13_351 is returned.
            long value = spanHz / 749;
            long minRbwHz = MinimumResolutionBandwidthHz(centerFrequencyHz, spanHz);
            long maxRbwHz = MaximumResolutionBandwidthHz(centerFrequencyHz, spanHz);

            if (value < minRbwHz)
                return minRbwHz;

            if (value > maxRbwHz)
                return maxRbwHz;

            return value;
        }
        

        /// <summary>
        /// One ten-thousandth of the span by integer division, so spans under 10_000 Hz give 0.
        /// </summary>
        public override long MinimumResolutionBandwidthHz(long centerFrequencyHz, long spanHz) => spanHz / 10_000;

        public override long MaximumResolutionBandwidthHz(long centerFrequencyHz, long spanHz)
            => MaximumBandwidthHz / 112; //112 is the amount of points being recieved from the Rf Explorer

        #endregion
    }

    /// <summary>
    /// Blocking helpers over RFECommunicator, whose state changes only when ProcessReceivedString
    /// is called; every wait here calls it.
    /// </summary>
    internal static class RfeCommunicatorExtensions
    {
        /// <summary>
        /// Checks the condition before each poll, so it returns at once if the condition already
        /// holds. Otherwise it processes incoming data in a loop without sleeping and throws
        /// TimeoutException once the elapsed time exceeds the timeout.
        /// </summary>
        internal static void WaitForCondition(this RFECommunicator rfe, Func<RFECommunicator, bool> condition,
            TimeSpan timeout)
        {
            var stopwatch = Stopwatch.StartNew();
            while (!condition(rfe))
            {
                if (stopwatch.Elapsed > timeout) throw new TimeoutException("Timed out waiting for RF Explorer");

                rfe.ProcessReceivedString(true, out string _);
            }
        }

        /// <summary>
        /// Fails when a port is already open or no ports are found. Each valid port is tried in
        /// turn until one connects. Then the screen is turned off, sweep storing is disabled, and
        /// the call waits for the device to report an active board model, closing the port if it
        /// never does.
        /// </summary>
        internal static bool TryConnect(this RFECommunicator rfe, int baudRate, TimeSpan timeout)
        {
            if (rfe.PortConnected || !rfe.GetConnectedPorts()) return false;

            rfe.AutoConfigure = true;
            foreach (string port in rfe.ValidCP2101Ports)
            {
                rfe.ConnectPort(port, baudRate);
                if (rfe.PortConnected)
                    break;
            }

            if (!rfe.PortConnected) return false;

            rfe.SendCommand_ScreenOFF();
            rfe.StoreSweep = false;

            try
            {
                rfe.WaitForCondition(rfExplorer => rfExplorer.HasActiveBoard(), timeout);
            }
            catch (TimeoutException)
            {
                rfe.ClosePort();
                return false;
            }

            return true;
        }

        /// <summary>
        /// Sends the new range in MHz and waits until the device reports a range within
        /// HasFrequencyRange's tolerance; a TimeoutException propagates to NextSpectrumTrace.
        /// </summary>
        internal static void UpdateStartStopHz(this RFECommunicator rfe, long startFreqHz, long stopFreqHz,
            TimeSpan timeout)
        {
            double startFreqMhz = Frequency.FromHzToMhz(startFreqHz);
            double stopFreqMhz = Frequency.FromHzToMhz(stopFreqHz);
            rfe.UpdateDeviceConfig(startFreqMhz, stopFreqMhz, 0, -120, 0);

            rfe.WaitForCondition(rfExplorer =>
                rfExplorer.HasFrequencyRange(startFreqHz, stopFreqHz), timeout);
        }

        /// <summary>
        /// Allows 1 MHz of difference on the start and 2 MHz on the stop. For a requested 100 to
        /// 200 MHz, a reported 100.5 to 201.5 MHz matches, but a start of 98.9 MHz does not.
        /// </summary>
        internal static bool HasFrequencyRange(this RFECommunicator rfe, long startFreqHz, long stopFreqHz)
        {
            double startFreqMhz = Frequency.FromHzToMhz(startFreqHz);
            double stopFreqMhz = Frequency.FromHzToMhz(stopFreqHz);
            if (Math.Abs(startFreqMhz - rfe.StartFrequencyMHZ) > 1) // not sure if these are necessary but whatever
                return false;

            if (Math.Abs(stopFreqMhz - rfe.StopFrequencyMHZ) > 2)
                return false;

            return true;
        }

        /// <summary>
        /// MODEL_INVALID marks a board that is absent or not yet reported.
        /// </summary>
        internal static bool HasActiveBoard(this RFECommunicator rfe) => rfe.ActiveModel != RFECommunicator.eModel.MODEL_INVALID;
        internal static bool HasExpansionBoard(this RFECommunicator rfe) => rfe.ExpansionBoardModel != RFECommunicator.eModel.MODEL_INVALID;
        internal static bool IsMainBoardActive(this RFECommunicator rfe) => !rfe.ExpansionBoardActive;
        internal static bool IsExpansionBoardActive(this RFECommunicator rfe) => rfe.ExpansionBoardActive;
        /// <summary>
        /// The two MHz values are summed and converted first, then halved in Hz.
        /// </summary>
        internal static long CenterFreqHz(this RFECommunicator rfe) => Frequency.FromMhzToHz(rfe.StartFrequencyMHZ + rfe.StopFrequencyMHZ) / 2;
        internal static long SpanHz(this RFECommunicator rfe) => Frequency.FromMhzToHz(rfe.StopFrequencyMHZ - rfe.StartFrequencyMHZ);
        internal static long StartFreqHz(this RFECommunicator rfe) => Frequency.FromMhzToHz(rfe.StartFrequencyMHZ);
        internal static long StopFreqHz(this RFECommunicator rfe) => Frequency.FromMhzToHz(rfe.StopFrequencyMHZ);
    }
}
