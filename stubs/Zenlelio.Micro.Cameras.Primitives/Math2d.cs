// Stand-in for Math2d of the native camera image primitives (absent assembly): accumulates camera frames (averaging, HDR) in a number buffer the size of the input frame, per Math2dOperation.
using System;
using CyriTix;
using CyriTix.Primitives;

namespace Zenlelio.Micro.Cameras.Primitives
{
    public class Math2d
    {
        private double[] accumulator;
        private double[] bias = new double[] { 0.0 };

        public Image2d Input { get; set; }

        public Math2dOperation Operation { get; set; }

        public uint OperandUnsigned32 { get; set; }

        public double OperandScale { get; set; }

        /// <summary>
        /// Pixel values from this on count as saturated and are taken as this value (0: no limit).
        /// </summary>
        public uint MaxPixelValue { get; set; }

        public void SetBias(uint gray)
        {
            this.bias = new double[] { gray };
        }

        public void SetBias(uint red, uint green, uint blue)
        {
            this.bias = new double[] { blue, green, red };
        }

        public void Execute()
        {
            double[] values = CameraPixels.Read(this.Input);
            int count = PixelHelper.GetComponentCount(this.Input.PixelType);
            switch (this.Operation)
            {
                case Math2dOperation.ReplaceBy:
                    this.accumulator = values;
                    break;
                case Math2dOperation.Add:
                    this.Accumulate(values, i => values[i]);
                    break;
                case Math2dOperation.ReplaceByScaled:
                    this.accumulator = new double[values.Length];
                    this.Accumulate(values, i => (this.Clip(values[i]) - this.Bias(i % count)) * this.OperandScale);
                    break;
                case Math2dOperation.AddScaled:
                    this.Accumulate(values, i => (this.Clip(values[i]) - this.Bias(i % count)) * this.OperandScale);
                    break;
                case Math2dOperation.Divide:
                case Math2dOperation.DivideWithBias:
                    if (this.accumulator == null || this.accumulator.Length != values.Length)
                    {
                        throw new InvalidOperationException("Math2d: the accumulator does not match the input.");
                    }

                    double divisor = Math.Max(1u, this.OperandUnsigned32);
                    bool withBias = this.Operation == Math2dOperation.DivideWithBias;
                    for (int i = 0; i < values.Length; i++)
                    {
                        values[i] = this.accumulator[i] / divisor + (withBias ? this.Bias(i % count) : 0.0);
                    }

                    CameraPixels.Write(this.Input, values);
                    break;
            }
        }

        private void Accumulate(double[] values, Func<int, double> contribution)
        {
            if (this.accumulator == null || this.accumulator.Length != values.Length)
            {
                this.accumulator = new double[values.Length];
            }

            for (int i = 0; i < values.Length; i++)
            {
                this.accumulator[i] += contribution(i);
            }
        }

        private double Clip(double value)
        {
            return this.MaxPixelValue > 0 ? Math.Min(value, this.MaxPixelValue) : value;
        }

        private double Bias(int channel)
        {
            return this.bias[Math.Min(channel, this.bias.Length - 1)];
        }
    }
}
