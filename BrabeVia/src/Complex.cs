using System;

namespace BrabeVia
{
    /// <summary>
    /// Single-precision complex number for spectra (FFT2048 output, noise spectra, IFFT input). Defaults to 0.
    /// </summary>
    public struct Complex
    {
        public float real;
        public float imag;

        public Complex(float real, float imag)
        {
            this.real = real;
            this.imag = imag;
        }

        /// <summary>
        /// Modulus (magnitude): sqrt(real² + imag²)
        /// </summary>
        public float Norm
        {
            get { return (float)Math.Sqrt(real * real + imag * imag); }
        }

        /// <summary>
        /// Complex times real: real and imaginary parts each times v
        /// </summary>
        public static Complex operator *(Complex c, float v)
        {
            return new Complex(c.real * v, c.imag * v);
        }
    }
}
