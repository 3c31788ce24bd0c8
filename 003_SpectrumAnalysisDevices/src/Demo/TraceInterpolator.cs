/*
 * Builds demo traces by loading an embedded comma-separated table of frequency and amplitude rows
 * for a Pattern and fitting an Akima spline to the amplitudes. FromPattern is the only way to
 * create an instance. It also derives the table's center and span in Hz from its first and last
 * frequencies. InterpolatedTrace then resamples the spline to any requested number of points.
 */
using MathNet.Numerics.Interpolation;
using SpectrumAnalysis.Core.Data;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;

namespace SpectrumAnalysis.Devices.Demo
{
    internal class TraceInterpolator
    {
        private readonly int _amplitudesInPattern;
        private readonly CubicSpline _cubicSpline;

        private TraceInterpolator(
            CubicSpline cubicSpline,
            int amplitudesInPattern,
            long originalTraceCenterHz,
            long originalTraceSpanHz)
        {
            _cubicSpline = cubicSpline;
            _amplitudesInPattern = amplitudesInPattern;
            OriginalTraceCenterHz = originalTraceCenterHz;
            OriginalTraceSpanHz = originalTraceSpanHz;
        }

        public long OriginalTraceCenterHz { get; }
        public long OriginalTraceSpanHz { get; }

        public double[] InterpolatedTrace(int traceLength)
            => Enumerable.Range(0, traceLength)
                .Select(traceIndex =>
                {
                    // Maps the output position evenly onto the pattern's sample indices. With
                    // traceLength 5 and 11 samples, index 2 gives 2 / 4 * 10 = 5.
                    var originalTraceIndex = (double)traceIndex / (traceLength - 1) * (_amplitudesInPattern - 1);
                    // Keeps the position from going past the last sample index if floating-point
                    // rounding overshoots it.
                    var originalTraceIndexCapped = Math.Min(originalTraceIndex, _amplitudesInPattern - 1);
                    return _cubicSpline.Interpolate(originalTraceIndexCapped);
                })
                .ToArray();

        public static TraceInterpolator FromPattern(Pattern pattern)
        {
            var assembly = Assembly.GetExecutingAssembly();

            // The resource name comes from the enum member's name, so Pattern.WiFi reads
            // "SpectrumAnalysis.Devices.Demo.WiFi.csv".
            var resourceName = $"SpectrumAnalysis.Devices.Demo.{pattern}.csv";

            var frequencyAmplitudePairs = new List<(double, double)>();

            using (var stream = assembly.GetManifestResourceStream(resourceName))
            using (var reader = new StreamReader(stream ?? Stream.Null))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    var entry = line.Split(',');

                    // Reading stops at the first line without exactly two fields, such as a blank
                    // line, and ignores every row after it.
                    if (entry.Length != 2)
                    {
                        break;
                    }

                    // Invariant culture makes '.' the decimal separator whatever the machine's
                    // locale is.
                    var freqMhz = double.Parse(entry[0], CultureInfo.InvariantCulture);
                    var amplitude = double.Parse(entry[1], CultureInfo.InvariantCulture);

                    frequencyAmplitudePairs.Add((freqMhz, amplitude));
                }
            }

            if (frequencyAmplitudePairs.Count == 0)
            {
                return null;
            }

            // The midpoint of the first and last rows assumes they are the lowest and highest
            // frequencies. For example, 2400 and 2480 MHz give 2440 MHz.
            var centerFrequency = Frequency.FromMhzToHz(frequencyAmplitudePairs[0].Item1 + frequencyAmplitudePairs[frequencyAmplitudePairs.Count - 1].Item1) / 2;
            var spanFrequency = Frequency.FromMhzToHz(frequencyAmplitudePairs[frequencyAmplitudePairs.Count - 1].Item1 - frequencyAmplitudePairs[0].Item1);
            // The spline's x-values are row indices, not frequencies, so the rows are treated as
            // evenly spaced.
            var cubicSpline = CubicSpline.InterpolateAkimaSorted(
                Enumerable.Range(0, frequencyAmplitudePairs.Count).Select(x => (double)x).ToArray(),
                frequencyAmplitudePairs.Select(freqAmpPair => freqAmpPair.Item2).ToArray());
            return new TraceInterpolator(cubicSpline, frequencyAmplitudePairs.Count, centerFrequency, spanFrequency);
        }
    }
}
