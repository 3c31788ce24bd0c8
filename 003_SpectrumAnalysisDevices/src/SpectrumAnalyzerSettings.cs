/*
 * Holds one scan configuration, shared as observable properties between a device driver and the
 * code that controls it. Center and span are the stored pair. Start and stop are derived from
 * them, and setting start or stop recomputes center and span, so the four values stay consistent.
 * Each Hz value has a paired display value in a selectable unit, converted on every read and write
 * and gated by the edit flags. The validity flags are written by SpectrumAnalyzer.TryTune and
 * combine into AreScanParametersValid, and only center, span, RBW, auto RBW and the display units
 * are written to JSON.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Text.Json.Serialization;

using SpectrumAnalysis.Core.Data;

namespace SpectrumAnalysis.Devices
{
    // serializable to simplify saving and restoring all settings after a restart
    // used by desktop app to share state between the spectrum analyzer and the logic controlling it
    public class SpectrumAnalyzerSettings : INotifyPropertyChanged
    {
        // define frequency units
        public enum FrequencyUnit
        {
            /// <summary>
            /// Each member carries its unit label in a Description attribute.
            /// </summary>
            [Description("Hz")] Hz,
            [Description("kHz")] Khz,
            [Description("MHz")] Mhz,
            [Description("GHz")] Ghz
        }

        /// <summary>
        /// A fixed list of all four units, not serialized.
        /// </summary>
        [JsonIgnore] public IEnumerable<FrequencyUnit> AvailableUnits { get; } = new[]
            { FrequencyUnit.Hz, FrequencyUnit.Khz, FrequencyUnit.Mhz, FrequencyUnit.Ghz };

        // parameterless constructor for JsonSerializer requires public setters on properties
        public SpectrumAnalyzerSettings() : this(0, 0, 0, true)
        {
        }

        /// <summary>
        /// Center is set before span, and each setter recomputes start and stop from both fields,
        /// so they match once both calls have run. JSON loading through the parameterless
        /// constructor works in any property order for the same reason.
        /// </summary>
        public SpectrumAnalyzerSettings(long centerFreqHz, long spanHz, long rbwHz, bool autoRbw)
        {
            CenterFreqHz = centerFreqHz;
            SpanHz = spanHz;
            RbwHz = rbwHz;
            AutoRbw = autoRbw;
        }

        // backing fields
        private bool _autoRbw;
        private long _centerFreqHz;
        private int _offsetDb;
        private long _rbwHz;
        private long _spanHz;
        private long _startFreqHz;
        private long _stopFreqHz;
        /// <summary>
        /// Volatile because the display setters read it while CanEditScanParameters writes it,
        /// possibly on different threads.
        /// </summary>
        private volatile bool _canEditScanParameters = true;
        private FrequencyUnit _centerFreqDisplayUnit = FrequencyUnit.Mhz;
        /// <summary>
        /// All validity flags start true, so a new or loaded instance counts as valid until TryTune
        /// checks it again.
        /// </summary>
        private bool _isCenterFreqValid = true;

        private bool _isRbwValid = true;
        private bool _isSpanValid = true;
        private bool _isStartFreqValid = true;
        private bool _isStopFreqValid = true;
        /// <summary>
        /// RBW is shown in kHz by default, and the frequency values in MHz.
        /// </summary>
        private FrequencyUnit _rbwDisplayUnit = FrequencyUnit.Khz;
        private FrequencyUnit _spanDisplayUnit = FrequencyUnit.Mhz;
        private FrequencyUnit _startFreqDisplayUnit = FrequencyUnit.Mhz;
        private FrequencyUnit _stopFreqDisplayUnit = FrequencyUnit.Mhz;
        private volatile bool _canEditStepSize = true;

        public long CenterFreqHz
        {
            get => _centerFreqHz;
            set
            {
                _centerFreqHz = value;
                // Start and stop follow the center while the span stays fixed. Example: span 20
                // MHz and center 100 MHz give 90 MHz and 110 MHz.
                _startFreqHz = _centerFreqHz - _spanHz / 2;
                _stopFreqHz = _centerFreqHz + _spanHz / 2;
                NotifyPropertyChanged();
                NotifyPropertyChanged(nameof(CenterFreqDisplay));
                NotifyPropertyChanged(nameof(StartFreqDisplay));
                NotifyPropertyChanged(nameof(StopFreqDisplay));
            }
        }

        public long SpanHz
        {
            get => _spanHz;
            set
            {
                _spanHz = value;
                // The span widens or narrows around the fixed center. The raw start and stop names
                // are not raised, only their display forms.
                _startFreqHz = _centerFreqHz - _spanHz / 2;
                _stopFreqHz = _centerFreqHz + _spanHz / 2;
                NotifyPropertyChanged();
                NotifyPropertyChanged(nameof(SpanDisplay));
                NotifyPropertyChanged(nameof(StartFreqDisplay));
                NotifyPropertyChanged(nameof(StopFreqDisplay));
                NotifyPropertyChanged(nameof(DataPoints));
            }
        }

        /// <summary>
        /// Setting start keeps stop and recomputes center and span. If start is above stop, the
        /// span becomes negative. Example: start 90 MHz, stop 110 MHz gives center 100 MHz and span
        /// 20 MHz. Start and stop are not saved: center and span restore them, odd span included.
        /// </summary>
        [JsonIgnore]
        public long StartFreqHz
        {
            get => _startFreqHz;
            set
            {
                _startFreqHz = value;
                _centerFreqHz = (_startFreqHz + _stopFreqHz) / 2;
                _spanHz = _stopFreqHz - _startFreqHz;
                NotifyPropertyChanged();
                NotifyPropertyChanged(nameof(StartFreqDisplay));
                NotifyPropertyChanged(nameof(CenterFreqDisplay));
                NotifyPropertyChanged(nameof(SpanDisplay));
                NotifyPropertyChanged(nameof(DataPoints));
            }
        }

        [JsonIgnore]
        public long StopFreqHz
        {
            get => _stopFreqHz;
            set
            {
                _stopFreqHz = value;
                // Mirrors StartFreqHz: start stays fixed, and center and span follow the new stop.
                _centerFreqHz = (_startFreqHz + _stopFreqHz) / 2;
                _spanHz = _stopFreqHz - _startFreqHz;
                NotifyPropertyChanged();
                NotifyPropertyChanged(nameof(StopFreqDisplay));
                NotifyPropertyChanged(nameof(CenterFreqDisplay));
                NotifyPropertyChanged(nameof(SpanDisplay));
                NotifyPropertyChanged(nameof(DataPoints));
            }
        }

        public long RbwHz
        {
            get => _rbwHz;
            set
            {
                // Only the RBW changes and center and span keep their values, but DataPoints
                // depends on it, so its name is raised too.
                _rbwHz = value;
                NotifyPropertyChanged();
                NotifyPropertyChanged(nameof(RbwDisplay));
                NotifyPropertyChanged(nameof(DataPoints));
            }
        }

        public bool AutoRbw
        {
            get => _autoRbw;
            set
            {
                // No other property depends on this flag, so only its own name is raised.
                _autoRbw = value;
                NotifyPropertyChanged();
            }
        }

        // best practice is to write derived properties e.g. DataPoints in getters to maintain an identical copy without set logic
        // Example: span 1 MHz with RBW 10 kHz gives 101 points. RBW 0 gives 0 points.
        [JsonIgnore] public long DataPoints => _rbwHz > 0 ? _spanHz / _rbwHz + 1 : 0;

        public FrequencyUnit CenterFreqDisplayUnit
        {
            get => _centerFreqDisplayUnit;
            set
            {
                // Changing a unit only re-reads the stored Hz value in the new unit, and the
                // frequency itself stays the same.
                _centerFreqDisplayUnit = value;
                NotifyPropertyChanged();
                NotifyPropertyChanged(nameof(CenterFreqDisplay));
            }
        }

        public FrequencyUnit SpanDisplayUnit
        {
            get => _spanDisplayUnit;
            set
            {
                _spanDisplayUnit = value;
                NotifyPropertyChanged();
                NotifyPropertyChanged(nameof(SpanDisplay));
            }
        }

        public FrequencyUnit StartFreqDisplayUnit
        {
            get => _startFreqDisplayUnit;
            set
            {
                _startFreqDisplayUnit = value;
                NotifyPropertyChanged();
                NotifyPropertyChanged(nameof(StartFreqDisplay));
            }
        }

        public FrequencyUnit StopFreqDisplayUnit
        {
            get => _stopFreqDisplayUnit;
            set
            {
                _stopFreqDisplayUnit = value;
                NotifyPropertyChanged();
                NotifyPropertyChanged(nameof(StopFreqDisplay));
            }
        }

        public FrequencyUnit RbwDisplayUnit
        {
            get => _rbwDisplayUnit;
            set
            {
                _rbwDisplayUnit = value;
                NotifyPropertyChanged();
                NotifyPropertyChanged(nameof(RbwDisplay));
            }
        }

        [JsonIgnore]
        public double CenterFreqDisplay
        {
            get => ConvertToDisplayUnitFromHz(_centerFreqHz, _centerFreqDisplayUnit);
            set
            {
                // While editing is locked the write is dropped and no notification is raised.
                if (_canEditScanParameters)
                {
                    // Goes through the Hz setter so that start, stop and their display values
                    // update as well.
                    CenterFreqHz = ConvertToHzFromDisplayUnit(value, _centerFreqDisplayUnit);
                }
            }
        }

        [JsonIgnore]
        public double SpanDisplay
        {
            get => ConvertToDisplayUnitFromHz(_spanHz, _spanDisplayUnit);
            set
            {
                if (_canEditScanParameters)
                {
                    SpanHz = ConvertToHzFromDisplayUnit(value, _spanDisplayUnit);
                }
            }
        }

        [JsonIgnore]
        public double StartFreqDisplay
        {
            get => ConvertToDisplayUnitFromHz(_startFreqHz, _startFreqDisplayUnit);
            set
            {
                if (_canEditScanParameters)
                {
                    StartFreqHz = ConvertToHzFromDisplayUnit(value, _startFreqDisplayUnit);
                }
            }
        }

        [JsonIgnore]
        public double StopFreqDisplay
        {
            get => ConvertToDisplayUnitFromHz(_stopFreqHz, _stopFreqDisplayUnit);
            set
            {
                if (_canEditScanParameters)
                {
                    StopFreqHz = ConvertToHzFromDisplayUnit(value, _stopFreqDisplayUnit);
                }
            }
        }

        [JsonIgnore]
        public double RbwDisplay
        {
            get => ConvertToDisplayUnitFromHz(_rbwHz, _rbwDisplayUnit);
            set
            {
                // RBW has its own lock, so the step size can stay editable while the frequency
                // range is locked, or the other way round.
                if (_canEditStepSize)
                {
                    RbwHz = ConvertToHzFromDisplayUnit(value, _rbwDisplayUnit);
                }
            }
        }

        /// <summary>
        /// The offset is not saved, so it starts at zero after every load.
        /// </summary>
        [JsonIgnore]
        public int OffsetDb
        {
            get => _offsetDb;
            set
            {
                _offsetDb = value;
                NotifyPropertyChanged();
            }
        }

        [JsonIgnore]
        public bool IsCenterFreqValid
        {
            get => _isCenterFreqValid;
            // Internal, so only code in this assembly, such as TryTune, sets validity. It notifies
            // only on a change and then also raises AreScanParametersValid.
            internal set
            {
                if (_isCenterFreqValid == value)
                {
                    return;
                }

                _isCenterFreqValid = value;
                NotifyPropertyChanged();
                NotifyPropertyChanged(nameof(AreScanParametersValid));
            }
        }

        [JsonIgnore]
        public bool IsSpanValid
        {
            get => _isSpanValid;
            internal set
            {
                if (_isSpanValid == value)
                {
                    return;
                }

                _isSpanValid = value;
                NotifyPropertyChanged();
                NotifyPropertyChanged(nameof(AreScanParametersValid));
            }
        }

        [JsonIgnore]
        public bool IsStartFreqValid
        {
            get => _isStartFreqValid;
            internal set
            {
                if (_isStartFreqValid == value)
                {
                    return;
                }

                _isStartFreqValid = value;
                NotifyPropertyChanged();
                NotifyPropertyChanged(nameof(AreScanParametersValid));
            }
        }

        [JsonIgnore]
        public bool IsStopFreqValid
        {
            get => _isStopFreqValid;
            internal set
            {
                if (_isStopFreqValid == value)
                {
                    return;
                }

                _isStopFreqValid = value;
                NotifyPropertyChanged();
                NotifyPropertyChanged(nameof(AreScanParametersValid));
            }
        }

        [JsonIgnore]
        public bool IsRbwValid
        {
            get => _isRbwValid;
            internal set
            {
                if (_isRbwValid == value)
                {
                    return;
                }

                _isRbwValid = value;
                NotifyPropertyChanged();
                NotifyPropertyChanged(nameof(AreScanParametersValid));
            }
        }

        [JsonIgnore]
        public bool AreScanParametersValid => _isCenterFreqValid && _isSpanValid && _isStartFreqValid && _isStopFreqValid && _isRbwValid;

        [JsonIgnore]
        public bool CanEditScanParameters
        {
            get => _canEditScanParameters;
            set
            {
                // Gates the center, span, start and stop display setters, but the Hz setters
                // ignore it.
                _canEditScanParameters = value;
                NotifyPropertyChanged();
            }
        }

        [JsonIgnore]
        public bool CanEditStepSize
        {
            get => _canEditStepSize;
            set
            {
                _canEditStepSize = value;
                NotifyPropertyChanged();
            }
        }

        [JsonIgnore]
        public static int UpdateDelay => 800;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Goes through the public setters, so CenterFreqHz, SpanHz and RbwHz are each raised by
        /// name, and a listener such as SpectrumAnalyzer.Settings_PropertyChanged may retune after
        /// each one.
        /// </summary>
        public void UpdateScanParameters(long centerFreqHz, long spanHz, long rbwHz)
        {
            CenterFreqHz = centerFreqHz;
            SpanHz = spanHz;
            RbwHz = rbwHz;
        }

        public void UpdateScanParametersDisplay(long centerFreqHz, long spanHz, long rbwHz)
        {
            // Writes the fields directly and raises only the display names and DataPoints, none of
            // the raw names that Settings_PropertyChanged reacts to, so reporting values here
            // starts no retune.
            _centerFreqHz = centerFreqHz;
            _spanHz = spanHz;
            _startFreqHz = _centerFreqHz - _spanHz / 2;
            _stopFreqHz = _centerFreqHz + _spanHz / 2;
            _rbwHz = rbwHz;

            NotifyPropertyChanged(nameof(CenterFreqDisplay));
            NotifyPropertyChanged(nameof(SpanDisplay));
            NotifyPropertyChanged(nameof(StartFreqDisplay));
            NotifyPropertyChanged(nameof(StopFreqDisplay));
            NotifyPropertyChanged(nameof(RbwDisplay));
            NotifyPropertyChanged(nameof(DataPoints));
        }

        public void UpdateRbwDisplay(long rbwHz)
        {
            // Works like UpdateScanParametersDisplay for RBW alone, and RbwHz itself is not
            // raised.
            _rbwHz = rbwHz;

            NotifyPropertyChanged(nameof(RbwDisplay));
            NotifyPropertyChanged(nameof(DataPoints));
        }

        protected void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private static double ConvertToDisplayUnitFromHz(long freqHz, FrequencyUnit displayUnit)
        {
            // An undefined enum value converts to 0.
            switch (displayUnit)
            {
                case FrequencyUnit.Hz:
                    return freqHz;
                case FrequencyUnit.Khz:
                    return Frequency.FromHzToKhz(freqHz);
                case FrequencyUnit.Mhz:
                    return Frequency.FromHzToMhz(freqHz);
                case FrequencyUnit.Ghz:
                    return Frequency.FromHzToGhz(freqHz);
                default:
                    return 0;
            }
        }

        private static long ConvertToHzFromDisplayUnit(double displayFreq, FrequencyUnit displayUnit)
        {
            switch (displayUnit)
            {
                case FrequencyUnit.Hz:
                    // A direct cast truncates toward zero, so 12.9 Hz becomes 12 Hz.
                    return (long)displayFreq;
                case FrequencyUnit.Khz:
                    return Frequency.FromKhzToHz(displayFreq);
                case FrequencyUnit.Mhz:
                    return Frequency.FromMhzToHz(displayFreq);
                case FrequencyUnit.Ghz:
                    return Frequency.FromGhzToHz(displayFreq);
                default:
                    return 0;
            }
        }
    }
}
