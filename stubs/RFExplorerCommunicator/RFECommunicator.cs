// Stand-in for the RF Explorer library and an RF Explorer on a serial port, which can't be had
// here. It holds only the members that SpectrumAnalysis.Devices calls. The simulated device lists
// one port and has a WSUB1G+ main board and a 2.4G+ expansion board; each processed call while
// connected yields one sweep of 112 points over the configured start..stop, a noise floor with
// a carrier, computed from frequency.
using System;
using System.Collections.Generic;

namespace RFExplorerCommunicator
{
    public class RFECommunicator : IDisposable
    {
        public enum eModel
        {
            MODEL_433M, MODEL_868M, MODEL_915M, MODEL_WSUB1G, MODEL_2400, MODEL_WSUB3G, MODEL_6G,
            MODEL_WSUB1G_PLUS, MODEL_PROAUDIO, MODEL_2400_PLUS, MODEL_4G_PLUS, MODEL_6G_PLUS,
            MODEL_INVALID
        }

        private const ushort PointsPerSweep = 112;
        private const double FirmwareVersion = 1.26;

        /// <summary>
        /// Each board's range in MHz and the carrier it sees, within that range.
        /// </summary>
        private static readonly Dictionary<eModel, (double minMhz, double maxMhz, double carrierMhz)> Boards = new()
        {
            [eModel.MODEL_WSUB1G_PLUS] = (0.05, 960, 433.92),
            [eModel.MODEL_2400_PLUS] = (2350, 2550, 2437),
        };

        private bool _expansionBoardRequested;
        private (double startMhz, double stopMhz)? _requestedRange;

        public RFECommunicator(bool mainThread, bool iniSettings)
        {
        }

        public bool PortConnected { get; private set; }
        public bool AutoConfigure { get; set; }
        public bool StoreSweep { get; set; }
        public IEnumerable<string> ValidCP2101Ports { get; private set; } = Array.Empty<string>();

        public eModel MainBoardModel { get; private set; } = eModel.MODEL_INVALID;
        public eModel ExpansionBoardModel { get; private set; } = eModel.MODEL_INVALID;
        public bool ExpansionBoardActive { get; private set; }
        public eModel ActiveModel { get; private set; } = eModel.MODEL_INVALID;

        public double MinFreqMHZ { get; private set; }
        public double MaxFreqMHZ { get; private set; }
        public double MinSpanMHZ { get; private set; }
        public double MaxSpanMHZ { get; private set; }
        public double StartFrequencyMHZ { get; private set; }
        public double StopFrequencyMHZ { get; private set; }

        public RFESweepDataCollection SweepData { get; } = new RFESweepDataCollection();

        public bool GetConnectedPorts()
        {
            ValidCP2101Ports = new[] { "COM3" };
            return true;
        }

        public void ConnectPort(string port, int baudRate)
        {
            PortConnected = port == "COM3";
        }

        public void ClosePort() => PortConnected = false;

        public bool IsFirmwareSameOrNewer(double version) => FirmwareVersion >= version;

        public void SendCommand_ScreenOFF()
        {
        }

        public void SendCommand_EnableMainboard() => _expansionBoardRequested = false;

        public void SendCommand_EnableExpansion() => _expansionBoardRequested = true;

        /// <summary>
        /// Asks for a new range; the device reports it from the next processed data on.
        /// </summary>
        public void UpdateDeviceConfig(double startMHZ, double stopMHZ, double topDBM, double bottomDBM, double rbwKHZ)
        {
            _requestedRange = (startMHZ, stopMHZ);
        }

        /// <summary>
        /// Handles what the device sent: its configuration (the active board, its limits and
        /// range) and one sweep.
        /// </summary>
        public bool ProcessReceivedString(bool processAllStrings, out string receivedString)
        {
            receivedString = "";
            if (!PortConnected)
            {
                return false;
            }

            MainBoardModel = eModel.MODEL_WSUB1G_PLUS;
            ExpansionBoardModel = eModel.MODEL_2400_PLUS;
            if (ActiveModel == eModel.MODEL_INVALID || ExpansionBoardActive != _expansionBoardRequested)
            {
                ExpansionBoardActive = _expansionBoardRequested;
                ActiveModel = ExpansionBoardActive ? ExpansionBoardModel : MainBoardModel;
                (MinFreqMHZ, MaxFreqMHZ, _) = Boards[ActiveModel];
                MinSpanMHZ = 0.112;
                MaxSpanMHZ = MaxFreqMHZ - MinFreqMHZ;
                StartFrequencyMHZ = MinFreqMHZ;
                StopFrequencyMHZ = Math.Min(MaxFreqMHZ, MinFreqMHZ + 100);
            }

            if (_requestedRange is { } range)
            {
                StartFrequencyMHZ = Math.Max(MinFreqMHZ, range.startMhz);
                StopFrequencyMHZ = Math.Min(MaxFreqMHZ, range.stopMhz);
                _requestedRange = null;
            }

            var carrierMhz = Boards[ActiveModel].carrierMhz;
            var stepMhz = (StopFrequencyMHZ - StartFrequencyMHZ) / (PointsPerSweep - 1);
            var amplitudesDbm = new double[PointsPerSweep];
            for (var i = 0; i < PointsPerSweep; i++)
            {
                var frequencyMhz = StartFrequencyMHZ + i * stepMhz;
                var offsetMhz = (frequencyMhz - carrierMhz) / Math.Max(stepMhz, 0.05);
                amplitudesDbm[i] = -105 + 2 * Math.Sin(frequencyMhz * 7) + 70 * Math.Exp(-offsetMhz * offsetMhz);
            }

            SweepData.Add(new RFESweepData(amplitudesDbm));
            return true;
        }

        public void Dispose()
        {
            PortConnected = false;
            ActiveModel = eModel.MODEL_INVALID;
        }
    }

    public class RFESweepData
    {
        private readonly double[] _amplitudesDbm;

        public RFESweepData(double[] amplitudesDbm)
        {
            _amplitudesDbm = amplitudesDbm;
        }

        public ushort TotalDataPoints => (ushort)_amplitudesDbm.Length;

        public double GetAmplitudeDBM(ushort dataPoint) => _amplitudesDbm[dataPoint];
    }

    public class RFESweepDataCollection
    {
        private readonly List<RFESweepData> _sweeps = new();

        public int Count => _sweeps.Count;

        internal void Add(RFESweepData sweep) => _sweeps.Add(sweep);

        public RFESweepData GetData(uint index) => _sweeps[(int)index];

        public void CleanAll() => _sweeps.Clear();
    }
}
