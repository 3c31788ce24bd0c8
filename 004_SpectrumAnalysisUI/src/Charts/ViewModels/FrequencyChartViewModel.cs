/*
 * Sets the contract that spectrum chart view models follow: rebuild from a frequency list, take
 * one amplitude array per scan with an optional dB offset, and clear accumulated data. The -135 to
 * 0 dBm constants give subclasses their amplitude range for sizing and indexing data.
 */
using System;
using SciChart.Charting.Model.ChartSeries;
using SciChart.Charting.Model.DataSeries;

namespace SpectrumAnalysis.UI.Charts.ViewModels
{
    // View model for displaying the activity on the RF spectrum visually
    public abstract class FrequencyChartViewModel : ChartViewModel
    {
        #region Fields

        // Flag to indicate if the chart controls should be visible
        private bool _areChartControlsVisible = true;

        #endregion

        /// <summary>
        /// Calls OnPropertyChanged on every assignment, including one that leaves the value
        /// unchanged.
        /// </summary>
        public bool AreChartControlsVisible
        {
            get => _areChartControlsVisible;
            set
            {
                _areChartControlsVisible = value;
                OnPropertyChanged(nameof(AreChartControlsVisible));
            }
        }

        #region Protected constructor

        protected FrequencyChartViewModel()
        {
        }

        #endregion

        #region Constants

        public const int MinimumAmplitudeDbm = -135;
        public const int MaximumAmplitudeDbm = 0;

        #endregion

        public abstract void RecreateChartData(ReadOnlySpan<long> frequenciesHz, bool expectPartialTraces);
        public abstract void ClearChartData();
        public abstract void UpdateScanAmplitudes(ReadOnlySpan<double> amplitudesDbm, bool isPartialScan = false);

        public abstract void UpdateScanAmplitudes(ReadOnlySpan<double> amplitudesDbm, int offsetDb,
            bool isPartialScan = false);
    }
}
