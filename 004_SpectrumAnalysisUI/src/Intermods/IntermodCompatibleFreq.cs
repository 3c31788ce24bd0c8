using SpectrumAnalysis.Core.Data;

namespace SpectrumAnalysis.UI.Intermods
{
    /// <summary>
    /// A frequency that intermod analysis found compatible, listed in MHz.
    /// </summary>
    public class IntermodCompatibleFreq
    {
        private readonly long _frequencyHz;

        public IntermodCompatibleFreq(long frequencyHz)
        {
            _frequencyHz = frequencyHz;
        }

        public double FrequencyMhz => Frequency.FromHzToMhz(_frequencyHz);
    }
}
