/*
 * Holds the demo device's settings: a fixed list of selectable signal patterns and the selected
 * one, which starts as SinglePeak.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace SpectrumAnalysis.Devices.Demo
{
    public class DemoSettings : SpectrumAnalyzerSettings
    {
        public DemoSettings() : base(0L, 0L, 0L, true) { }

        /// <summary>
        /// Kept out of JSON serialization because it is a fixed list of choices, not a setting.
        /// </summary>
        [JsonIgnore]
        public IEnumerable<Pattern> AvailablePatterns { get; } = new[]
        {
            Pattern.None,
            Pattern.SinglePeak,
            Pattern.WiFi,
            Pattern.FM,
            Pattern.DTV
        };

        private Pattern _selectedPattern = Pattern.SinglePeak;

        public Pattern SelectedPattern
        {
            get => _selectedPattern;
            set
            {
                // Returning early means listeners are notified only when the selection actually
                // changes.
                if (_selectedPattern == value)
                {
                    return;
                }
                _selectedPattern = value;
                NotifyPropertyChanged();
            }
        }
    }
}
