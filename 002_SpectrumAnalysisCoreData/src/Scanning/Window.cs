/*
 * Names a set of window functions and wraps the coefficient array that MathNet produces for one of
 * them, so sample buffers can be multiplied by it element by element. FromName builds the
 * coefficients for a given size. Each Apply overload scales data in place only when the data
 * length matches that size.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Numerics;

namespace SpectrumAnalysis.Core.Data.Scanning
{
    public enum WindowName
    {
        /// <summary>
        /// The Description attributes carry display text for the names that contain underscores.
        /// </summary>
        Bartlett, [Description("Bartlett Hann")] Bartlett_Hann, Blackman, [Description("Blackman Harris")] Blackman_Harris,
        Cosine, [Description("Flat Top")] Flat_Top, Hamming, Hann, Lanczos, None, Nuttall
    }

    public class Window
    {
        private readonly double[] _values;

        private Window(double[] values, WindowName name)
        {
            _values = values;
            Name = name;
        }

        public WindowName Name { get; }

        public static Window FromName(WindowName name, int size)
        {
            switch (name)
            {
                case WindowName.Bartlett: return new Window(MathNet.Numerics.Window.Bartlett(size), name);
                case WindowName.Bartlett_Hann: return new Window(MathNet.Numerics.Window.BartlettHann(size), name);
                case WindowName.Blackman: return new Window(MathNet.Numerics.Window.Blackman(size), name);
                case WindowName.Blackman_Harris: return new Window(MathNet.Numerics.Window.BlackmanHarris(size), name);
                case WindowName.Cosine: return new Window(MathNet.Numerics.Window.Cosine(size), name);
                case WindowName.Flat_Top: return new Window(MathNet.Numerics.Window.FlatTop(size), name);
                case WindowName.Hamming: return new Window(MathNet.Numerics.Window.Hamming(size), name);
                case WindowName.Hann: return new Window(MathNet.Numerics.Window.Hann(size), name);
                case WindowName.Lanczos: return new Window(MathNet.Numerics.Window.Lanczos(size), name);
                // None and any value outside the enum both map to Dirichlet, the rectangular
                // window of all ones, so applying it leaves samples unchanged.
                case WindowName.None: return new Window(MathNet.Numerics.Window.Dirichlet(size), name);
                case WindowName.Nuttall: return new Window(MathNet.Numerics.Window.Nuttall(size), name);
                default: return new Window(MathNet.Numerics.Window.Dirichlet(size), name);
            }
        }

        /// <summary>
        /// Both lists are scaled by the same coefficients. If their lengths differ from each other
        /// or from the window, nothing is changed and no error is raised.
        /// </summary>
        public void Apply(IList<double> iSamples, IList<double> qSamples)
        {
            if (iSamples.Count != qSamples.Count || iSamples.Count != _values.Length)
            {
                return;
            }

            for (var i = 0; i < _values.Length; i++)
            {
                iSamples[i] *= _values[i];
                qSamples[i] *= _values[i];
            }
        }

        /// <summary>
        /// A null list fails the length check through the null-conditional operator and is left
        /// alone.
        /// </summary>
        public void Apply(IList<double> data)
        {
            if (data?.Count != _values.Length)
            {
                return;
            }

            for (var i = 0; i < _values.Length; i++)
            {
                data[i] *= _values[i];
            }
        }

        /// <summary>
        /// Each complex sample is multiplied by a real coefficient, which scales its real and
        /// imaginary parts alike.
        /// </summary>
        public void Apply(IList<Complex> data)
        {
            if (data?.Count != _values.Length)
            {
                return;
            }

            for (var i = 0; i < _values.Length; i++)
            {
                data[i] *= _values[i];
            }
        }
    }
}
