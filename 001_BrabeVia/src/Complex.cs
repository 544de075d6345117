using System;

namespace BrabeVia
{
    /// <summary>
    /// 单精度复数，用于频谱（FFT2048 的结果、噪声谱、IFFT 的输入）。默认值为 0。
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
        /// 模（幅度）：sqrt(real² + imag²)
        /// </summary>
        public float Norm
        {
            get { return (float)Math.Sqrt(real * real + imag * imag); }
        }

        /// <summary>
        /// 复数乘实数：实部与虚部各乘以 v
        /// </summary>
        public static Complex operator *(Complex c, float v)
        {
            return new Complex(c.real * v, c.imag * v);
        }
    }
}
