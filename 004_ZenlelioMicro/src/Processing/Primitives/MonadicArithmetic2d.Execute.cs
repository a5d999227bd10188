/*
 * The kernel of MonadicArithmetic2d, per value v with the constant c = Operand: Addition v + c,
 * Multiplication v * c, Negation c - v (c the saturation value), Inversion c / v (0 where v is 0),
 * AbsoluteValue |v|, Square v^2, SquareRoot sqrt(v), Logarithm ln(v) (0 where v <= 0), Exponential
 * e^v, ArcTangent atan(v); And, Or, Xor bitwise with c. Results are clipped to the output type.
 */
using System;
using CyriTix;
using CyriTix.Primitives;

namespace Zenlelio.Micro.Processing.Primitives
{
    public partial class MonadicArithmetic2d
    {
        /// <summary>
        /// Applies <see cref="Operation"/> with <see cref="Operand"/> to every value of the input data.
        /// </summary>
        public void ExecuteOnData(Image2dData input, Image2dData output)
        {
            if (!SupportsInputPixelType(input.PixelType))
            {
                throw ProcessingExceptionHelper.UnsupportedInputPixelType(GetType().Name, input.PixelType);
            }

            int channels = Image2dDataPixels.GetChannels(input.PixelType);
            double c = Operand;
            for (int y = 0; y < input.Height; y++)
            {
                for (int x = 0; x < input.Width; x++)
                {
                    for (int ch = 0; ch < channels; ch++)
                    {
                        double v = Image2dDataPixels.Get(input, x, y, ch);
                        Image2dDataPixels.Set(output, x, y, ch, Apply(v, c));
                    }
                }
            }
        }

        private double Apply(double v, double c)
        {
            switch (Operation)
            {
                case MonadicArithmeticMode.Addition:
                    return v + c;
                case MonadicArithmeticMode.Multiplication:
                    return v * c;
                case MonadicArithmeticMode.Negation:
                    return c - v;
                case MonadicArithmeticMode.Inversion:
                    return v == 0 ? 0 : c / v;
                case MonadicArithmeticMode.AbsoluteValue:
                    return Math.Abs(v);
                case MonadicArithmeticMode.Square:
                    return v * v;
                case MonadicArithmeticMode.SquareRoot:
                    return v < 0 ? 0 : Math.Sqrt(v);
                case MonadicArithmeticMode.Logarithm:
                    return v <= 0 ? 0 : Math.Log(v);
                case MonadicArithmeticMode.Exponential:
                    return Math.Exp(v);
                case MonadicArithmeticMode.ArcTangent:
                    return Math.Atan(v);
                case MonadicArithmeticMode.And:
                    return (ulong)v & (ulong)c;
                case MonadicArithmeticMode.Or:
                    return (ulong)v | (ulong)c;
                case MonadicArithmeticMode.Xor:
                    return (ulong)v ^ (ulong)c;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
    }
}
