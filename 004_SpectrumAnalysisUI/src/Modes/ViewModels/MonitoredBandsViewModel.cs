/*
 * Supplies the band-specific settings for the shared monitored-item mode: its display name, the
 * band files offered by default, the file for the last-used bands and the file extension, and it
 * shows start and stop frequencies while hiding the center frequency.
 */
using System.Collections.Generic;
using System.Windows;
using SpectrumAnalysis.Devices;
using SpectrumAnalysis.UI.MonitoredBands;

namespace SpectrumAnalysis.UI.Modes.ViewModels
{
	/// <summary>
	/// Allows the user to view one or more frequency bands.
	/// </summary>
	public class MonitoredBandsViewModel : MonitoredModeViewModelBase<MonitoredBand>
	{
		public override string SingularName { get; } = "Monitored Band";

		protected override IEnumerable<string> DefaultMonitoredBandsFilenames { get; } = new[] { "DTV_VHF.bands", "WiFi_Two_Four.bands", "WiFi_Five.bands" };

		protected override string LastMonitoredBandsFilename { get; } = "Last.bands";

		/// <summary>
		/// Matches the suffix of every filename listed above, so the default and last-used files
		/// share this extension.
		/// </summary>
		protected override string FilenameExtension { get; } = ".bands";

		public MonitoredBandsViewModel(SpectrumAnalyzer spectrumAnalyzer) : base("Monitored Bands", spectrumAnalyzer)
		{
		}

		public override Visibility StartFreqVisibility => Visibility.Visible;

		public override Visibility StopFreqVisibility => Visibility.Visible;

		public override Visibility CenterFreqVisibility => Visibility.Collapsed;
	}
}
