namespace SpectrumAnalysis.UI.MonitoredBands
{
	/// <summary>
	/// Represents a band to monitor in <see cref="SpectrumAnalysis.UI.Modes.ViewModels.MonitoredBandsViewModel"/>.
	/// </summary>
	public class MonitoredFrequency : MonitoredBand
	{
		/// <summary>
		/// Every instance gets this bandwidth, whatever constructor is used, so changing it changes
		/// the width of every single-frequency band built afterwards; 37500 Hz spans 18750 Hz
		/// either side of the frequency.
		/// </summary>
		const long DefaultBandwidthHz = 37500;

		/// <summary>
		///	Initializes a new instance of the <see cref="MonitoredFrequency"/> class with default values.
		/// </summary>
		public MonitoredFrequency() : this(0, false, "") { }

		/// <summary>
		///	Initializes a new instance of the <see cref="MonitoredFrequency"/> class with the specified values.
		/// </summary>
		/// <param name="frequencyHz">The frequency in hertz to monitor.</param>
		/// <param name="isEnabled">true to monitor this band's frequency, false to monitor from start to stop frequency.</param>
		/// <param name="description">The user-defined text description of this band.</param>
		public MonitoredFrequency(long frequencyHz = 0, bool isEnabled = false, string description = "", int amplitudeDbm = -130) :
			base(frequencyHz, DefaultBandwidthHz, isEnabled, description, amplitudeDbm)
		{ }
	}
}
