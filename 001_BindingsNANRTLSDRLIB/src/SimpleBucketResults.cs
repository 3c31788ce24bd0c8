namespace Bindings_NAN_RTLSDRLIB
{
    /// <summary>
    /// The frequencies and signal strengths of the last sweep, sized to NumberOfBuckets.
    /// </summary>
    public class SimpleBucketResults
    {
        public int NumberOfBuckets { get; set; }

        public double[] FreqsHz { get; private set; } = new double[0];

        public int[] SignalStrengths_dBm { get; private set; } = new int[0];

        public void Reset()
        {
            FreqsHz = new double[NumberOfBuckets];
            SignalStrengths_dBm = new int[NumberOfBuckets];
        }

        /// <summary>
        /// Copies the first NumberOfBuckets values. Returns false, copying nothing, when the input
        /// holds fewer or Reset has not sized the results to NumberOfBuckets.
        /// </summary>
        public bool Update(long[] ai64FreqsHz, int[] aiSignalStrengthsDbm, bool bPerformSingleScan)
        {
            if (ai64FreqsHz == null || aiSignalStrengthsDbm == null ||
                ai64FreqsHz.Length < NumberOfBuckets || aiSignalStrengthsDbm.Length < NumberOfBuckets ||
                FreqsHz.Length != NumberOfBuckets)
            {
                return false;
            }

            for (int ii = 0; ii < NumberOfBuckets; ii++)
            {
                FreqsHz[ii] = ai64FreqsHz[ii];
                SignalStrengths_dBm[ii] = aiSignalStrengthsDbm[ii];
            }

            return true;
        }
    }
}
