/*
 * Holds RF Explorer analyzer settings on top of the shared scan parameters, raises property change
 * notifications, and copies values from another instance through Update. Properties marked
 * JsonIgnore are left out of JSON serialization, so among the instance properties declared here
 * only TraceAverages is persisted.
 */
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace SpectrumAnalysis.Devices.RFExplorer
{
    public class RfExplorerSettings : SpectrumAnalyzerSettings
    {
        private string _activeBoard = "";
        private bool _isSubscanningEnabled = true;
        private int _traceAverages = 1;

        /// <summary>
        /// Parameterless constructor that System.Text.Json can use when deserializing. It starts
        /// with zero center, span and RBW, and with auto RBW on.
        /// </summary>
        public RfExplorerSettings()
            : this(0, 0, 0, true)
        {
        }

        /// <summary>
        /// Initializes a new <see cref="RfExplorerSettings"/> instance.
        /// </summary>
        public RfExplorerSettings(long centerFreqHz, long spanHz, long rbwHz, bool autoRbw)
            : base(centerFreqHz, spanHz, rbwHz, autoRbw)
        {
        }

        [JsonIgnore] public static int MinInterlacedScans => 2;

        [JsonIgnore] public static int MaxInterlacedScans => 20;

        public int TraceAverages
        {
            get => _traceAverages;
            // Raises a notification on every assignment, even when the value is unchanged.
            set
            {
                _traceAverages = value;
                NotifyPropertyChanged("TraceAverages");
            }
        }

        [JsonIgnore] public static int MinTraceAverages => 1;

        [JsonIgnore] public static int MaxTraceAverages => 20;

        [JsonIgnore] public bool CanSwitchActiveBoard { get; set; }

        [JsonIgnore] public string MainBoard { get; set; }

        [JsonIgnore] public string ExpansionBoard { get; set; }

        [JsonIgnore]
        public string ActiveBoard
        {
            get => _activeBoard;
            set
            {
                // Unlike the other setters here, this one notifies only when the value actually
                // changes.
                if (_activeBoard == value)
                    return;
                _activeBoard = value;
                NotifyPropertyChanged("ActiveBoard");
            }
        }

        [JsonIgnore]
        public IEnumerable<string> RadioModules
        {
            get
            {
                // Lists the main board first, then the expansion board. With no main board the
                // list is empty, even if an expansion board is set.
                if (MainBoard != null && ExpansionBoard != null)
                    return new[] { MainBoard, ExpansionBoard };
                if (MainBoard == null)
                {
                    return Array.Empty<string>();
                }

                return new[] { MainBoard };
            }
        }

        [JsonIgnore]
        public bool IsSubscanningEnabled
        {
            get => _isSubscanningEnabled;
            set
            {
                _isSubscanningEnabled = value;
                NotifyPropertyChanged("IsSubscanningEnabled");
            }
        }


        public void Update(RfExplorerSettings settings)
        {
            // A null source leaves every setting unchanged.
            if (settings == null)
                return;
            UpdateScanParametersDisplay(settings.CenterFreqHz, settings.SpanHz, settings.RbwHz);
            AutoRbw = settings.AutoRbw;
            IsSubscanningEnabled = settings.IsSubscanningEnabled;
            TraceAverages = settings.TraceAverages;
            CanSwitchActiveBoard = settings.CanSwitchActiveBoard;
            MainBoard = settings.MainBoard;
            ExpansionBoard = settings.ExpansionBoard;
            // Assigned after MainBoard and ExpansionBoard, so listeners reacting to the
            // ActiveBoard notification see the new board names. CanSwitchActiveBoard and the board
            // names themselves raise no notification.
            ActiveBoard = settings.ActiveBoard;
        }
    }
}
