/*
 * Feeds small literal arrays to the static helpers of WorkerThread and DeviceRTLSDR and asserts
 * the exact integers that come back, so rounding and truncation show in the expected values. The
 * helpers covered are the baseline filters, condensing, the median, gap fixing, notch finding and
 * smoothing, and the full-spectrum display results.
 */
using System.Linq;
using Bindings_NAN_RTLSDRLIB;
using Xunit;

namespace SpectrumAnalysis.Tests
{
    /// <summary>
    /// xUnit never runs tests in one collection in parallel with each other, and the last test
    /// writes static buffers of WorkerThread and DeviceRTLSDR.
    /// </summary>
    [Collection(SharedState.Name)]
    public class BindingsTests
    {
        [Fact]
        public void Filter1PullsNearAndLowSamplesToAQuarterOfTheirDistance()
        {
            // With baseline -90, the -98 lies 8 below it and is expected at -92, a quarter of that
            // distance. The -88 and -87 are expected on -90, and -80 stays.
            var amplitudes = new[] { -80, -88, -98, -90, -87 };

            WorkerThread.data_ApplyBaselineFilter_1(ref amplitudes, 5, -90);

            Assert.Equal(new[] { -80, -90, -92, -90, -90 }, amplitudes);
        }

        [Fact]
        public void Filter2RaisesSamplesBelowTheBaselineToIt()
        {
            var amplitudes = new[] { -80, -95, -90, -120 };

            // The count is 3, so the -120 at index 3 lies outside it and is expected untouched.
            WorkerThread.data_ApplyBaselineFilter_2(ref amplitudes, 3, -90);

            Assert.Equal(new[] { -80, -90, -90, -120 }, amplitudes);
        }

        [Fact]
        public void Filter3FillsAValleyWithTheAverageOfItsEdges()
        {
            var amplitudes = new[] { -80, -80, -86, -90, -95, -90, -87, -80, -80 };
            var shallow = new[] { -80, -80, -86, -90, -80, -80, -80 };

            WorkerThread.data_ApplyBaselineFilter_3(ref amplitudes, amplitudes.Length, -85);
            WorkerThread.data_ApplyBaselineFilter_3(ref shallow, shallow.Length, -85);

            // The run -90, -95, -90 below -85 is bounded by -86 and -87, whose average -86.5
            // appears as -86. The shallow array's lone dip is expected unchanged.
            Assert.Equal(new[] { -80, -80, -86, -86, -86, -86, -87, -80, -80 }, amplitudes);
            Assert.Equal(new[] { -80, -80, -86, -90, -80, -80, -80 }, shallow);
        }

        [Fact]
        public void CondenseKeepsTheMaximumOfEachWindow()
        {
            var input = new[] { -90, -70, -80, -60, -60, -60, -99 };
            var freqs = new long[] { 0, 1, 2, 3, 4, 5, 6 };
            var outputDbm = new int[7];
            var outputHz = new long[7];

            // The expected values match windows of two samples, {0,1}, {2,3} and {4,5}, with a tie
            // kept at its first sample, so the -99 at index 6 falls in no window.
            var size = WorkerThread.CondenseRawData(input, freqs, 7, ref outputDbm, ref outputHz, 3);

            Assert.Equal(3, size);
            Assert.Equal(new[] { -70, -60, -60 }, outputDbm.Take(3));
            Assert.Equal(new long[] { 1, 3, 4 }, outputHz.Take(3));
        }

        [Fact]
        public void CondenseCopiesWhatFitsAndDoublesOnRequest()
        {
            var input = new[] { -90, -70 };
            var freqs = new long[] { 10, 20 };
            var outputDbm = new int[4];
            var outputHz = new long[4];

            Assert.Equal(2, WorkerThread.CondenseRawData(input, freqs, 2, ref outputDbm, ref outputHz, 3));
            Assert.Equal(new[] { -90, -70, 0, 0 }, outputDbm);

            // Asking for 4 outputs from 2 inputs repeats each sample twice, in both amplitude and
            // frequency.
            Assert.Equal(4, WorkerThread.CondenseRawData(input, freqs, 2, ref outputDbm, ref outputHz, 4));
            Assert.Equal(new[] { -90, -90, -70, -70 }, outputDbm);
            Assert.Equal(new long[] { 10, 10, 20, 20 }, outputHz);
        }

        [Fact]
        public void MedianPicksTheMiddleOrAveragesTheTwoMiddlesAndLeavesTheInput()
        {
            var values = new[] { -80, -91, -90, -70, -99 };

            Assert.Equal(-90, WorkerThread.ComputeMedian(values, 5));
            // The first four values sort to -91, -90, -80, -70, and their two middles average to
            // -85. The pair -91 and -90 gives -90.5, which is expected as -90.
            Assert.Equal(-85, WorkerThread.ComputeMedian(values, 4));
            Assert.Equal(-90, WorkerThread.ComputeMedian(new[] { -91, -90 }, 2));
            Assert.Equal(2.5, WorkerThread.ComputeMedian(new[] { 4.0, 1, 3, 2 }, 4));
            // The input keeps its order, so the median must not sort it in place.
            Assert.Equal(new[] { -80, -91, -90, -70, -99 }, values);
        }

        [Fact]
        public void FixGapsShiftsEveryLaterFrequencyDownByTheGap()
        {
            var freqs = new long[] { 0, 1, 2, 10, 11, 12 };
            var amplitudes = new int[6];
            var count = 6;

            WorkerThread.data_rtlsdr_FixGaps(ref freqs, ref amplitudes, ref count);

            // The jump from 2 to 10 collapses: 10 lands on 2, the same as its predecessor, and 11
            // and 12 follow at 3 and 4.
            Assert.Equal(new long[] { 0, 1, 2, 2, 3, 4 }, freqs);
            Assert.Equal(6, count);
        }

        private static (long[] freqs, int[] amplitudes) SweepWithNotchAt40()
        {
            var freqs = Enumerable.Range(0, 100).Select(i => i * 100_000L).ToArray();
            var amplitudes = Enumerable.Repeat(-60, 100).ToArray();
            amplitudes[37] = -75;
            amplitudes[38] = -78;
            amplitudes[39] = -79;
            amplitudes[40] = -80;
            amplitudes[41] = -79;
            return (freqs, amplitudes);
        }

        [Fact]
        public void FindInvertedPeaksFindsANotchInTheMiddleOfAWindow()
        {
            var (freqs, amplitudes) = SweepWithNotchAt40();
            var indices = new int[4];

            Assert.Equal(1, WorkerThread.data_FindInvertedPeaks(freqs, amplitudes, 100, ref indices, 4));
            Assert.Equal(40, indices[0]);
            // With only 49 points, index 40 lies near the end of the range, and the notch is
            // expected not to be found.
            Assert.Equal(0, WorkerThread.data_FindInvertedPeaks(freqs, amplitudes, 49, ref indices, 4));
        }

        [Fact]
        public void SmoothInvertedPeaksRaisesTheLeftSideToTheLowerMedian()
        {
            var (freqs, amplitudes) = SweepWithNotchAt40();

            WorkerThread.data_SmoothInvertedPeaks(freqs, amplitudes, 100, new[] { 40 }, 1);

            Assert.Equal(new[] { -61, -59, -61, -80, -79 }, amplitudes.Skip(37).Take(5));
            Assert.All(amplitudes.Take(37), a => Assert.Equal(-60, a));
        }

        [Fact]
        public void DoFullSpectrumFillsTheBucketResultsFromTheDisplayBuffers()
        {
            WorkerThread.ResetSpectrumAmplitudes(DeviceRTLSDR.NUM_SWEEP_BUCKETS_Display);
            for (int ii = 0; ii < 5; ii++)
            {
                WorkerThread.s_ai64FrequencyValuesHZ[ii] = 100_000_000 + ii * 25_000;
                WorkerThread.s_aiAmplitudeValues_dBm[ii] = -90 + ii;
            }
            DeviceRTLSDR.NBucketsThisTrace = 5;

            Assert.True(WorkerThread.DoFullSpectrum(5, false));

            var results = DeviceRTLSDR.SimpleBucketResults_Current;
            Assert.Equal(5, results.NumberOfBuckets);
            Assert.Equal(new[] { 100_000_000.0, 100_025_000, 100_050_000, 100_075_000, 100_100_000 }, results.FreqsHz);
            Assert.Equal(new[] { -90, -89, -88, -87, -86 }, results.SignalStrengths_dBm);
            // -88 is the median of the five amplitudes -90 to -86.
            Assert.Equal(-88, DeviceRTLSDR.ScanBaselineValue_dBm);
            // The raw strengths are expected to be the same array as the display buffer, not a
            // copy.
            Assert.Same(WorkerThread.s_aiAmplitudeValues_dBm, DeviceRTLSDR.RawSignalStrengths);

            // Three buckets give only the first three strengths, and zero buckets makes the call
            // return false.
            Assert.True(WorkerThread.DoFullSpectrum(3, false));
            Assert.Equal(new[] { -90, -89, -88 }, DeviceRTLSDR.SimpleBucketResults_Current.SignalStrengths_dBm);
            Assert.False(WorkerThread.DoFullSpectrum(0, false));
        }
    }
}
