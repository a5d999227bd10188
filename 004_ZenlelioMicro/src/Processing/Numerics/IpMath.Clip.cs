namespace Zenlelio.Micro.Processing.Numerics
{
    public static partial class IpMath
    {
        /// <summary>
        /// Returns the value clipped to a maximum.
        /// </summary>
        public static double Clip(this double value, double max)
        {
            return value < max ? value : max;
        }
    }
}
