/*
 * Static helpers convert frequencies between Hz, kHz, MHz and GHz by multiplying or dividing by
 * powers of 1000. Conversions into Hz return a long, and all others return a double.
 */
namespace SpectrumAnalysis.Core.Data
{
    public static class Frequency
    {
        public enum Units { Hz, kHz, MHz }
        public static double FromHzToKhz(long frequencyHz)
        {
            return frequencyHz / 1000.0;
        }

        public static double FromHzToMhz(long frequencyHz)
        {
            return frequencyHz / 1000000.0;
        }

        public static double FromHzToGhz(long frequencyHz)
        {
            return frequencyHz / 1000000000.0;
        }

        /// <summary>
        /// The cast to long truncates toward zero, so fractions of a hertz are dropped. For
        /// example, 2.5005 kHz gives 2500.5 and then 2500 Hz.
        /// </summary>
        public static long FromKhzToHz(double frequencyKhz)
        {
            return (long)(frequencyKhz * 1000);
        }

        public static double FromKhzToMhz(double frequencyKhz)
        {
            return frequencyKhz / 1000.0;
        }

        public static double FromKhzToGhz(double frequencyKhz)
        {
            return frequencyKhz / 1000000.0;
        }

        public static long FromMhzToHz(double frequencyMhz)
        {
            return (long)(frequencyMhz * 1000000);
        }

        public static double FromMhzToKhz(double frequencyMhz)
        {
            return frequencyMhz * 1000;
        }

        public static double FromMhzToGhz(double frequencyMhz)
        {
            return frequencyMhz / 1000.0;
        }

        /// <summary>
        /// The product is formed as a double before the cast, so sub-hertz parts are dropped here
        /// as in the other conversions to Hz.
        /// </summary>
        public static long FromGhzToHz(double frequencyGhz)
        {
            return (long)(frequencyGhz * 1000000000);
        }

        public static double FromGhzToKhz(double frequencyGhz)
        {
            return frequencyGhz * 1000000.0;
        }

        public static double FromGhzToMhz(double frequencyGhz)
        {
            return frequencyGhz * 1000;
        }
    }
}
