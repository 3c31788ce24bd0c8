/*
 * Checks the core data types with fixed inputs: unit conversions to Hz, range queries on a ten-bin
 * trace, window application, and how TimeScan turns I/Q bytes into samples and amplitudes. The
 * tone tests share Tone and PeakBin. A tone at bin 5 of 64 is expected at bin 37 because the
 * amplitudes put zero frequency at the middle index, 5 + 64 / 2.
 */
using System;
using System.Linq;
using System.Numerics;
using SpectrumAnalysis.Core.Data;
using SpectrumAnalysis.Core.Data.Scanning;
using Xunit;

namespace SpectrumAnalysis.Tests
{
    public class CoreDataTests
    {
        [Fact]
        public void ConversionsToHzTruncateTowardZero()
        {
            // 1.5555555 MHz is 1555555.5 Hz and gives 1555555, and the negative case gives
            // -1555555 rather than -1555556, so the fraction is cut toward zero, not floored or
            // rounded.
            Assert.Equal(1555555, Frequency.FromMhzToHz(1.5555555));
            Assert.Equal(-1555555, Frequency.FromMhzToHz(-1.5555555));
            Assert.Equal(1999, Frequency.FromKhzToHz(1.9999));
            Assert.Equal(2_400_000_000, Frequency.FromGhzToHz(2.4));
        }

        /// <summary>
        /// Ten bins at 0, 1000, ..., 9000 Hz with amplitudes -100, -99, ..., -91 dBm, so bin k
        /// holds k * 1000 Hz and -100 + k dBm.
        /// </summary>
        private static SpectrumTrace Trace()
        {
            var frequencies = Enumerable.Range(0, 10).Select(i => i * 1000L).ToArray();
            var amplitudes = Enumerable.Range(0, 10).Select(i => -100.0 + i).ToArray();
            return new SpectrumTrace(frequencies, amplitudes, 2, 5, true);
        }

        [Fact]
        public void RangeQueriesLeaveOutTheStopBinAndGiveEmptySpansForInvalidRanges()
        {
            var trace = Trace();

            Assert.Equal(new long[] { 2000, 3000, 4000 }, trace.FrequenciesHzFromRange(2000, 5000).ToArray());
            // A start of 2500 falls between bins and still yields bins 2 to 4 (-98 to -96), so a
            // start inside a bin takes that bin; the stop at 5000 is left out.
            Assert.Equal(new[] { -98.0, -97, -96 }, trace.AmplitudesDbmFromRange(2500, 5000).ToArray());
            // Reversed or zero-width ranges, a start below the first bin and a stop past the last
            // bin (9000) each give an empty span.
            Assert.True(trace.FrequenciesHzFromRange(5000, 2000).IsEmpty);
            Assert.True(trace.FrequenciesHzFromRange(3000, 3000).IsEmpty);
            Assert.True(trace.AmplitudesDbmFromRange(-1000, 5000).IsEmpty);
            Assert.True(trace.AmplitudesDbmFromRange(2000, 10000).IsEmpty);
        }

        [Fact]
        public void WindowNoneLeavesSamplesAndAMismatchIsSkipped()
        {
            var samples = new[] { 1.0, 2.0, 3.0, 4.0 };
            var other = new[] { 5.0, 6.0, 7.0, 8.0 };

            // With None the samples stay as they were, even though a second array is passed.
            Window.FromName(WindowName.None, 4).Apply(samples, other);
            Assert.Equal(new[] { 1.0, 2.0, 3.0, 4.0 }, samples);

            var hann = Window.FromName(WindowName.Hann, 4);
            // A second array of length 3, or a single-sample array against a four-point window,
            // changes nothing, so a length mismatch is skipped without an exception.
            hann.Apply(samples, new[] { 1.0, 2.0, 3.0 });
            hann.Apply(new[] { 1.0 });
            Assert.Equal(new[] { 1.0, 2.0, 3.0, 4.0 }, samples);

            hann.Apply(samples);
            // A Hann window is zero at its first point, so the first sample becomes 0 once the
            // lengths match.
            Assert.Equal(0.0, samples[0], 9);
        }

        private const int SampleCount = 64;
        private const int ToneBin = 5;

        private static (short i, short q)[] Tone(double amplitude)
        {
            return Enumerable.Range(0, SampleCount)
                .Select(n => ((short)Math.Round(amplitude * Math.Cos(2 * Math.PI * ToneBin * n / SampleCount)),
                    (short)Math.Round(amplitude * Math.Sin(2 * Math.PI * ToneBin * n / SampleCount))))
                .ToArray();
        }

        private static int PeakBin(double[] amplitudes)
        {
            // Array.IndexOf returns the first index holding the maximum, so ties go to the lowest
            // bin.
            return Array.IndexOf(amplitudes, amplitudes.Max());
        }

        [Fact]
        public void AToneLandsInItsShiftedBinThroughEachUpdate()
        {
            var tone = Tone(16000);
            var shiftedBin = ToneBin + SampleCount / 2;

            var separate = new TimeScan(SampleCount, 32768);
            separate.Update(tone.SelectMany(s => BitConverter.GetBytes(s.i)).ToArray(),
                tone.SelectMany(s => BitConverter.GetBytes(s.q)).ToArray());
            Assert.Equal(shiftedBin, PeakBin(separate.CalculateFrequencyDomainAmplitudes()));

            var interleaved = new TimeScan(SampleCount, 32768, WindowName.Hann);
            interleaved.Update(tone.SelectMany(s => BitConverter.GetBytes(s.i).Concat(BitConverter.GetBytes(s.q))).ToArray());
            Assert.Equal(shiftedBin, PeakBin(interleaved.CalculateFrequencyDomainAmplitudes()));

            var rtlSdr = new TimeScan(SampleCount, 128);
            // Unsigned 8-bit samples centred on 127, so a tone of amplitude 100 stays inside
            // 27..227.
            rtlSdr.UpdateRtlSdr(Tone(100).SelectMany(s => new[] { (byte)(s.i + 127), (byte)(s.q + 127) }).ToArray());
            Assert.Equal(shiftedBin, PeakBin(rtlSdr.CalculateFrequencyDomainAmplitudes()));

            // Every pair is 160, 100, a constant offset of 33 and -27 from 127; each returned
            // sample has zero magnitude, so the update takes the constant away.
            var offset = rtlSdr.UpdateRtlSdr(Enumerable.Repeat(new byte[] { 160, 100 }, SampleCount).SelectMany(pair => pair).ToArray());
            Assert.All(offset, sample => Assert.Equal(0, sample.Magnitude, 9));
        }

        [Fact]
        public void UpdatesOfTheWrongLengthKeepThePreviousSamples()
        {
            var scan = new TimeScan(2, 1);
            // Four 16-bit values make two interleaved pairs, (1, 2) and (3, 4).
            scan.Update(new short[] { 1, 2, 3, 4 }.SelectMany(sample => BitConverter.GetBytes(sample)).ToArray());

            // Three bytes cannot form the two samples, so the update returns the samples from the
            // previous call unchanged.
            var after = scan.Update(new byte[] { 1, 2, 3 });

            Assert.Equal(new[] { new Complex(1, 2), new Complex(3, 4) }, after);
        }

        [Fact]
        public void CalculateAmplitudesFindsTheToneAndLeavesItsInputUntouched()
        {
            var iq = Enumerable.Range(0, SampleCount)
                .Select(n => Complex.FromPolarCoordinates(1, 2 * Math.PI * ToneBin * n / SampleCount))
                .ToArray();
            var copy = (Complex[])iq.Clone();

            // CalculateAmplitudes is static and works on the given array; the comparison with the
            // clone shows it does not write back into iq.
            var amplitudes = TimeScan.CalculateAmplitudes(iq, SampleCount);

            Assert.Equal(ToneBin + SampleCount / 2, PeakBin(amplitudes));
            Assert.Equal(copy, iq);
        }
    }
}
