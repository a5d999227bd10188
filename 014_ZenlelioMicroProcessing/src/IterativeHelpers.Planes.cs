/*
 * Plane-by-plane float access to an image, for the per-pixel steps of the iterative
 * deconvolutions that no primitive computes (first estimates, the written result).
 */
namespace Zenlelio.Micro.Processing
{
    using System;
    using CyriTix;

    public static partial class IterativeHelpers
    {
        /// <summary>
        /// Hands the float values of every plane of the image to the action, plane by plane.
        /// </summary>
        public static void ForEachPlane(ImageAccessor image, Action<float[]> action)
        {
            PixelType floatType = GetFloatType(image);
            using (ImageAccessorCollection planes = image.Split2d())
            {
                foreach (ImageAccessor plane in planes)
                {
                    float[] values = new float[plane.Bounds.SizeX * plane.Bounds.SizeY * floatType.GetComponentCount()];
                    plane.CopyPixelsToArray(values, floatType);
                    action(values);
                }
            }
        }

        /// <summary>
        /// Writes map(value) of every source value into the destination, plane by plane (both images
        /// of one layout).
        /// </summary>
        public static void Map(ImageAccessor source, ImageAccessor destination, Func<float, float> map)
        {
            PixelType floatType = GetFloatType(source);
            using (ImageAccessorCollection sourcePlanes = source.Split2d())
            using (ImageAccessorCollection destinationPlanes = destination.Split2d())
            {
                for (int p = 0; p < sourcePlanes.Count && p < destinationPlanes.Count; p++)
                {
                    ImageAccessor plane = sourcePlanes[p];
                    float[] values = new float[plane.Bounds.SizeX * plane.Bounds.SizeY * floatType.GetComponentCount()];
                    plane.CopyPixelsToArray(values, floatType);
                    for (int i = 0; i < values.Length; i++)
                    {
                        values[i] = map(values[i]);
                    }

                    destinationPlanes[p].CopyPixelsFromArray(values, floatType);
                }
            }
        }

        /// <summary>
        /// The mean of all pixel values (all components).
        /// </summary>
        public static double GetMean(ImageAccessor image)
        {
            double sum = 0;
            long count = 0;
            ForEachPlane(image, values =>
            {
                foreach (float v in values)
                {
                    sum += v;
                }

                count += values.Length;
            });
            return count > 0 ? sum / count : 0d;
        }

        private static PixelType GetFloatType(ImageAccessor image)
        {
            return image.PixelType.GetIsColor() ? PixelType.Bgr96Float : PixelType.Gray32Float;
        }
    }
}
