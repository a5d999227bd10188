// Added (absent from the first commit): converts between image pixels and distances in the specimen plane: one pixel covers the camera pixel distance divided by the total magnification.
namespace Zenlelio.Micro
{
    public static class ScalingCalculator
    {
        /// <summary>
        /// The distance in the specimen plane that <paramref name="pixels"/> pixels cover, in the unit of
        /// <paramref name="pixelDistance"/> (the distance of two camera pixels).
        /// </summary>
        public static double ConvertPixelsToDistance(double pixels, double totalMagnification, double pixelDistance)
        {
            return pixels * pixelDistance / totalMagnification;
        }

        /// <summary>
        /// The number of pixels that cover <paramref name="distance"/> in the specimen plane (the inverse of
        /// <see cref="ConvertPixelsToDistance"/>).
        /// </summary>
        public static double ConvertDistanceToPixels(double distance, double totalMagnification, double pixelDistance)
        {
            return distance * totalMagnification / pixelDistance;
        }

        /// <summary>
        /// <see cref="ConvertPixelsToDistance"/> with the pixel distance and the result as distance items.
        /// </summary>
        public static DistanceUnitItem ConvertPixelsToDistanceUnitItem(double pixels, double totalMagnification, DistanceUnitItem pixelDistance)
        {
            return new DistanceUnitItem(ConvertPixelsToDistance(pixels, totalMagnification, pixelDistance.TotalMeters));
        }
    }
}
