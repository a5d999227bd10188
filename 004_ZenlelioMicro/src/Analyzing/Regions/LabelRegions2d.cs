/*
 * Converts region sets into pixel writes on an Image2d. Batch methods bracket their work with
 * image.BeginAccess and image.EndAccess, choose an int or float label from the image's pixel type,
 * and call per-region dispatchers. Those dispatchers switch on PixelType and hand the value to
 * typed writers for the area, the inner contour or the outer contour. Gray pixel types receive
 * only the first or red value, while the three BGR types receive all three channels. Class and ID
 * modes write region attributes as labels, and GetUniqueColor maps a region ID into a fixed
 * 256-entry colour table. Parallel forms run the loop through PLINQ ForAll, which blocks until all
 * workers finish, so EndAccess always follows every write.
 */
using System; // datatypes
using System.Linq;

using System.Windows.Media;
using CyriTix;
using CyriTix.Primitives;


namespace Zenlelio.Micro.Analyzing.Regions
{
    public static partial class LabelRegions2d
    {       
        //##############################################################################################################
        #region The following methods label the images with intensity values (用强度值标记图像)

        public static void LabelRegionsRandom(Image2d image, Regions2d regions, double mean, double var)
        {
            // Access is opened once for the whole batch rather than per region, and only
            // LabelRegionRandom1 runs between the two calls. The mean and var arguments are passed
            // unchanged to every region.
            image.BeginAccess();
            // Regions are visited in list order. An empty list still opens and closes access
            // without writing anything.
            regions.Regions.ForEach(reg => { LabelRegionRandom1(image, reg, mean, var); });
            image.EndAccess();
        }

        /// <summary>
        /// Parallel form of LabelRegionsRandom. Unlike the fixed-label batch methods further down,
        /// it has no null guard before BeginAccess.
        /// </summary>
        public static void LabelRegionsRandomParallel(Image2d image, Regions2d regions, double mean, double var)
        {
            image.BeginAccess();
            // Select(x => x) is an identity projection. The parts come from SubDivide, and the
            // query is executed only when ForAll is called below.
            var regsParallel = regions.SubDivide().AsParallel().Select(x => x);
            // ForAll runs the lambda on thread-pool workers and returns only when all of them have
            // finished, so EndAccess below never overlaps a running writer.
            regsParallel.ForAll(regs =>
            {
                regs.Regions.ForEach(reg => { LabelRegionRandom1(image, reg, mean, var); });
            });
            image.EndAccess();
        }

        #endregion


        //#############################################################################################################
        #region The following methods label the image with intensity values (用强度值标记图像)


        public static void LabelRegionRandom(Image2d image, Region2d reg, double mean, double var)
        {
            // Opens no access itself. The batch method LabelRegionsRandom is the one that brackets
            // LabelRegionRandom1 with BeginAccess and EndAccess.
            LabelRegionRandom1(image, reg, mean, var);
        }


        /// <summary>
        /// Dispatches one int label by PixelType. Gray types get the value once, and BGR types get
        /// it in all three channels, which paints a gray pixel in a colour image. This and the
        /// other per-region dispatchers never call BeginAccess or EndAccess themselves.
        /// </summary>
        public static void LabelRegion(Image2d image, Region2d reg, int label)
        {
            switch (image.PixelType)
            {
                // Pixel types without a case return silently, so an unsupported image stays
                // unchanged instead of raising an error.
                default:
                    return;
                case PixelType.Gray8:
                    LabelRegionByte(image, reg, label);
                    return;
                case PixelType.Gray16:
                    LabelRegionWord(image, reg, label);
                    return;
                case PixelType.Gray32Float:
                    LabelRegionFloat(image, reg, label);
                    return;
                // The same label is copied to R, G and B, so label 7 yields (7, 7, 7).
                case PixelType.Bgr24:
                    LabelRegionByteBGR(image, reg, label, label, label);
                    return;
                case PixelType.Bgr48:
                    LabelRegionWordBGR(image, reg, label, label, label);
                    return;
                case PixelType.Bgr96Float:
                    LabelRegionFloatBGR(image, reg, label, label, label);
                    return;
            }
        }

        /// <summary>
        /// Same dispatch table as LabelRegion(int), but routed to the inner-contour writers. Which
        /// pixels form the contour is decided by those writers, not here.
        /// </summary>
        public static void LabelInnerContour(Image2d image, Region2d reg, int label)
        {
            switch (image.PixelType)
            {
                // Unsupported pixel types leave the contour unpainted without any signal to the
                // caller.
                default:
                    return;
                case PixelType.Gray8:
                    LabelInnerContourByte(image, reg, label);
                    return;
                case PixelType.Gray16:
                    LabelInnerContourWord(image, reg, label);
                    return;
                case PixelType.Gray32Float:
                    LabelInnerContourFloat(image, reg, label);
                    return;
                case PixelType.Bgr24:
                    LabelInnerContourByteBGR(image, reg, label, label, label);
                    return;
                case PixelType.Bgr48:
                    LabelInnerContourWordBGR(image, reg, label, label, label);
                    return;
                case PixelType.Bgr96Float:
                    LabelInnerContourFloatBGR(image, reg, label, label, label);
                    return;
            }
        }

        /// <summary>
        /// Outer-contour counterpart of the int dispatcher. Only the writer family differs, and the
        /// pixel-type routing and gray-from-one-value rule are identical.
        /// </summary>
        public static void LabelOuterContour(Image2d image, Region2d reg, int label)
        {
            switch (image.PixelType)
            {
                default:
                    return;
                case PixelType.Gray8:
                    LabelOuterContourByte(image, reg, label);
                    return;
                case PixelType.Gray16:
                    LabelOuterContourWord(image, reg, label);
                    return;
                case PixelType.Gray32Float:
                    LabelOuterContourFloat(image, reg, label);
                    return;
                case PixelType.Bgr24:
                    LabelOuterContourByteBGR(image, reg, label, label, label);
                    return;
                case PixelType.Bgr48:
                    LabelOuterContourWordBGR(image, reg, label, label, label);
                    return;
                case PixelType.Bgr96Float:
                    LabelOuterContourFloatBGR(image, reg, label, label, label);
                    return;
            }
        }

        /// <summary>
        /// RGB int overload. Gray pixel types keep only labelR and drop labelG and labelB, so (10,
        /// 20, 30) on a UInt16 image writes 10. BGR types get all three values in R, G, B order.
        /// </summary>
        public static void LabelRegion(Image2d image, Region2d reg, int labelR, int labelG, int labelB)
        {
            switch (image.PixelType)
            {
                default:
                    return;
                // For single-channel images the red value alone becomes the intensity.
                case PixelType.Gray8:
                    LabelRegionByte(image, reg, labelR);
                    return;
                case PixelType.Gray16:
                    LabelRegionWord(image, reg, labelR);
                    return;
                case PixelType.Gray32Float:
                    LabelRegionFloat(image, reg, labelR);
                    return;
                case PixelType.Bgr24:
                    LabelRegionByteBGR(image, reg, labelR, labelG, labelB);
                    return;
                case PixelType.Bgr48:
                    LabelRegionWordBGR(image, reg, labelR, labelG, labelB);
                    return;
                case PixelType.Bgr96Float:
                    LabelRegionFloatBGR(image, reg, labelR, labelG, labelB);
                    return;
            }
        }

        /// <summary>
        /// Inner-contour version of the RGB int dispatcher. The same labelR-only rule applies to
        /// the gray types.
        /// </summary>
        public static void LabelInnerContour(Image2d image, Region2d reg, int labelR, int labelG, int labelB)
        {
            switch (image.PixelType)
            {
                default:
                    return;
                case PixelType.Gray8:
                    LabelInnerContourByte(image, reg, labelR);
                    return;
                case PixelType.Gray16:
                    LabelInnerContourWord(image, reg, labelR);
                    return;
                case PixelType.Gray32Float:
                    LabelInnerContourFloat(image, reg, labelR);
                    return;
                case PixelType.Bgr24:
                    LabelInnerContourByteBGR(image, reg, labelR, labelG, labelB);
                    return;
                case PixelType.Bgr48:
                    LabelInnerContourWordBGR(image, reg, labelR, labelG, labelB);
                    return;
                case PixelType.Bgr96Float:
                    LabelInnerContourFloatBGR(image, reg, labelR, labelG, labelB);
                    return;
            }
        }

        /// <summary>
        /// Outer-contour version of the RGB int dispatcher. Gray images again use only labelR.
        /// </summary>
        public static void LabelOuterContour(Image2d image, Region2d reg, int labelR, int labelG, int labelB)
        {
            switch (image.PixelType)
            {
                default:
                    return;
                case PixelType.Gray8:
                    LabelOuterContourByte(image, reg, labelR);
                    return;
                case PixelType.Gray16:
                    LabelOuterContourWord(image, reg, labelR);
                    return;
                case PixelType.Gray32Float:
                    LabelOuterContourFloat(image, reg, labelR);
                    return;
                case PixelType.Bgr24:
                    LabelOuterContourByteBGR(image, reg, labelR, labelG, labelB);
                    return;
                case PixelType.Bgr48:
                    LabelOuterContourWordBGR(image, reg, labelR, labelG, labelB);
                    return;
                case PixelType.Bgr96Float:
                    LabelOuterContourFloatBGR(image, reg, labelR, labelG, labelB);
                    return;
            }
        }

        /// <summary>
        /// Float label. Integer pixel types receive (int)label, which truncates toward zero, so 3.9
        /// becomes 3 and -1.5 becomes -1. Float and FloatBGR keep the exact value.
        /// </summary>
        public static void LabelRegion(Image2d image, Region2d reg, float label)
        {
            switch (image.PixelType)
            {
                default:
                    return;
                case PixelType.Gray8:
                    // The cast happens here, before the byte writer is called, so any fraction is
                    // already gone by the time the pixel is written.
                    LabelRegionByte(image, reg, (int)label);
                    return;
                case PixelType.Gray16:
                    LabelRegionWord(image, reg, (int)label);
                    return;
                case PixelType.Gray32Float:
                    LabelRegionFloat(image, reg, label);
                    return;
                case PixelType.Bgr24:
                    LabelRegionByteBGR(image, reg, (int)label, (int)label, (int)label);
                    return;
                case PixelType.Bgr48:
                    LabelRegionWordBGR(image, reg, (int)label, (int)label, (int)label);
                    return;
                case PixelType.Bgr96Float:
                    LabelRegionFloatBGR(image, reg, label, label, label);
                    return;
            }
        }

        /// <summary>
        /// Inner-contour version of the float dispatcher, with the same truncation for integer
        /// pixel types.
        /// </summary>
        public static void LabelInnerContour(Image2d image, Region2d reg, float label)
        {
            switch (image.PixelType)
            {
                default:
                    return;
                case PixelType.Gray8:
                    LabelInnerContourByte(image, reg, (int)label);
                    return;
                case PixelType.Gray16:
                    LabelInnerContourWord(image, reg, (int)label);
                    return;
                case PixelType.Gray32Float:
                    LabelInnerContourFloat(image, reg, label);
                    return;
                case PixelType.Bgr24:
                    LabelInnerContourByteBGR(image, reg, (int)label, (int)label, (int)label);
                    return;
                case PixelType.Bgr48:
                    LabelInnerContourWordBGR(image, reg, (int)label, (int)label, (int)label);
                    return;
                case PixelType.Bgr96Float:
                    LabelInnerContourFloatBGR(image, reg, label, label, label);
                    return;
            }
        }

        /// <summary>
        /// Outer-contour version of the float dispatcher. Integer types receive (int)label and
        /// float types the value itself.
        /// </summary>
        public static void LabelOuterContour(Image2d image, Region2d reg, float label)
        {
            switch (image.PixelType)
            {
                default:
                    return;
                case PixelType.Gray8:
                    LabelOuterContourByte(image, reg, (int)label);
                    return;
                case PixelType.Gray16:
                    LabelOuterContourWord(image, reg, (int)label);
                    return;
                case PixelType.Gray32Float:
                    LabelOuterContourFloat(image, reg, label);
                    return;
                case PixelType.Bgr24:
                    LabelOuterContourByteBGR(image, reg, (int)label, (int)label, (int)label);
                    return;
                case PixelType.Bgr48:
                    LabelOuterContourWordBGR(image, reg, (int)label, (int)label, (int)label);
                    return;
                case PixelType.Bgr96Float:
                    LabelOuterContourFloatBGR(image, reg, label, label, label);
                    return;
            }
        }

        /// <summary>
        /// Float RGB overload. The truncation of the single-float overload applies to each channel
        /// on integer types, and the gray types use only labelR.
        /// </summary>
        public static void LabelRegion(Image2d image, Region2d reg, float labelR, float labelG, float labelB)
        {
            switch (image.PixelType)
            {
                default:
                    return;
                case PixelType.Gray8:
                    LabelRegionByte(image, reg, (int)labelR);
                    return;
                case PixelType.Gray16:
                    LabelRegionWord(image, reg, (int)labelR);
                    return;
                case PixelType.Gray32Float:
                    LabelRegionFloat(image, reg, labelR);
                    return;
                case PixelType.Bgr24:
                    LabelRegionByteBGR(image, reg, (int)labelR, (int)labelG, (int)labelB);
                    return;
                case PixelType.Bgr48:
                    LabelRegionWordBGR(image, reg, (int)labelR, (int)labelG, (int)labelB);
                    return;
                case PixelType.Bgr96Float:
                    LabelRegionFloatBGR(image, reg, labelR, labelG, labelB);
                    return;
            }
        }

        /// <summary>
        /// Inner-contour float RGB dispatcher. It follows the same per-channel truncation and the
        /// same labelR-only rule for gray types.
        /// </summary>
        public static void LabelInnerContour(Image2d image, Region2d reg, float labelR, float labelG, float labelB)
        {
            switch (image.PixelType)
            {
                default:
                    return;
                case PixelType.Gray8:
                    LabelInnerContourByte(image, reg, (int)labelR);
                    return;
                case PixelType.Gray16:
                    LabelInnerContourWord(image, reg, (int)labelR);
                    return;
                case PixelType.Gray32Float:
                    LabelInnerContourFloat(image, reg, labelR);
                    return;
                case PixelType.Bgr24:
                    LabelInnerContourByteBGR(image, reg, (int)labelR, (int)labelG, (int)labelB);
                    return;
                case PixelType.Bgr48:
                    LabelInnerContourWordBGR(image, reg, (int)labelR, (int)labelG, (int)labelB);
                    return;
                case PixelType.Bgr96Float:
                    LabelInnerContourFloatBGR(image, reg, labelR, labelG, labelB);
                    return;
            }
        }

        /// <summary>
        /// Outer-contour float RGB dispatcher, matching the inner-contour one except for the writer
        /// family.
        /// </summary>
        public static void LabelOuterContour(Image2d image, Region2d reg, float labelR, float labelG, float labelB)
        {
            switch (image.PixelType)
            {
                default:
                    return;
                case PixelType.Gray8:
                    LabelOuterContourByte(image, reg, (int)labelR);
                    return;
                case PixelType.Gray16:
                    LabelOuterContourWord(image, reg, (int)labelR);
                    return;
                case PixelType.Gray32Float:
                    LabelOuterContourFloat(image, reg, labelR);
                    return;
                case PixelType.Bgr24:
                    LabelOuterContourByteBGR(image, reg, (int)labelR, (int)labelG, (int)labelB);
                    return;
                case PixelType.Bgr48:
                    LabelOuterContourWordBGR(image, reg, (int)labelR, (int)labelG, (int)labelB);
                    return;
                case PixelType.Bgr96Float:
                    LabelOuterContourFloatBGR(image, reg, labelR, labelG, labelB);
                    return;
            }
        }

        /// <summary>
        /// Colour overload. The 8-bit channels are written as they are on UInt8 and on both float
        /// types, but shifted left by 8 on the 16-bit types. For example, R=200 becomes 51200 and
        /// R=255 becomes 65280.
        /// </summary>
        public static void LabelRegion(Image2d image, Region2d reg, Color color)
        {
            switch (image.PixelType)
            {
                default:
                    return;
                case PixelType.Gray8:
                    // Gray images take the red channel only; green and blue are ignored.
                    LabelRegionByte(image, reg, color.R);
                    return;
                case PixelType.Gray16:
                    // The shift leaves the low byte zero, so the largest value this path writes is
                    // 65280, not 65535.
                    LabelRegionWord(image, reg, color.R << 8);
                    return;
                case PixelType.Gray32Float:
                    // Float images receive the raw 0-255 channel value, with no scaling into a 0-1
                    // range.
                    LabelRegionFloat(image, reg, color.R);
                    return;
                case PixelType.Bgr24:
                    LabelRegionByteBGR(image, reg, color.R, color.G, color.B);
                    return;
                case PixelType.Bgr48:
                    LabelRegionWordBGR(image, reg, color.R << 8, color.G << 8, color.B << 8);
                    return;
                case PixelType.Bgr96Float:
                    LabelRegionFloatBGR(image, reg, color.R, color.G, color.B);
                    return;
            }
        }

        /// <summary>
        /// Inner-contour colour dispatcher. It uses the same channel handling, including the 8-bit
        /// shift for UInt16 and UInt16BGR.
        /// </summary>
        public static void LabelInnerContour(Image2d image, Region2d reg, Color color)
        {
            switch (image.PixelType)
            {
                default:
                    return;
                case PixelType.Gray8:
                    LabelInnerContourByte(image, reg, color.R);
                    return;
                case PixelType.Gray16:
                    LabelInnerContourWord(image, reg, color.R << 8);
                    return;
                case PixelType.Gray32Float:
                    LabelInnerContourFloat(image, reg, color.R);
                    return;
                case PixelType.Bgr24:
                    LabelInnerContourByteBGR(image, reg, color.R, color.G, color.B);
                    return;
                case PixelType.Bgr48:
                    LabelInnerContourWordBGR(image, reg, color.R << 8, color.G << 8, color.B << 8);
                    return;
                case PixelType.Bgr96Float:
                    LabelInnerContourFloatBGR(image, reg, color.R, color.G, color.B);
                    return;
            }
        }
        /// <summary>
        /// Outer-contour colour dispatcher, with channel conversion identical to
        /// LabelRegion(Color).
        /// </summary>
        public static void LabelOuterContour(Image2d image, Region2d reg, Color color)
        {
            switch (image.PixelType)
            {
                default:
                    return;
                case PixelType.Gray8:
                    LabelOuterContourByte(image, reg, color.R);
                    return;
                case PixelType.Gray16:
                    LabelOuterContourWord(image, reg, color.R << 8);
                    return;
                case PixelType.Gray32Float:
                    LabelOuterContourFloat(image, reg, color.R);
                    return;
                case PixelType.Bgr24:
                    LabelOuterContourByteBGR(image, reg, color.R, color.G, color.B);
                    return;
                case PixelType.Bgr48:
                    LabelOuterContourWordBGR(image, reg, color.R << 8, color.G << 8, color.B << 8);
                    return;
                case PixelType.Bgr96Float:
                    LabelOuterContourFloatBGR(image, reg, color.R, color.G, color.B);
                    return;
            }
        }

        #endregion


        //##############################################################################################################
        #region The following methods label the image with intensity values and a space parameter (使用强度值和空格参数标记图像)

        internal static void LabelRegion(Image2d image, Region2d reg, int label, int space)
        {
            // The space overloads handle only UInt8, UInt16, Float and UInt8BGR. UInt16BGR and
            // FloatBGR images reach default and stay unchanged. How space is applied is decided by
            // the typed writers.
            switch (image.PixelType)
            {
                default:
                    return;
                case PixelType.Gray8:
                    // The (byte) and (ushort) casts keep only the low 8 or 16 bits in the default
                    // unchecked context. For example, label 300 becomes 44 and 70000 becomes 4464.
                    LabelRegionByte(image, reg, (byte)label, space);
                    return;
                case PixelType.Gray16:
                    LabelRegionWord(image, reg, (ushort)label, space);
                    return;
                case PixelType.Gray32Float:
                    // On Float images the int label is passed without narrowing, so the full int
                    // value reaches the writer.
                    LabelRegionFloat(image, reg, label, space);
                    return;
                case PixelType.Bgr24:
                    LabelRegionByteBGR(image, reg, (byte)label, (byte)label, (byte)label, space);
                    return;
            }
        }
        /// <summary>
        /// Float label with space. Integer types receive the value cast straight to byte or ushort,
        /// so fractions are dropped and 12.8 becomes 12. Only Float keeps the value as float.
        /// </summary>
        internal static void LabelRegion(Image2d image, Region2d reg, float label, int space)
        {
            switch (image.PixelType)
            {
                default:
                    return;
                case PixelType.Gray8:
                    LabelRegionByte(image, reg, (byte)label, space);
                    return;
                case PixelType.Gray16:
                    LabelRegionWord(image, reg, (ushort)label, space);
                    return;
                case PixelType.Gray32Float:
                    LabelRegionFloat(image, reg, label, space);
                    return;
                case PixelType.Bgr24:
                    LabelRegionByteBGR(image, reg, (byte)label, (byte)label, (byte)label, space);
                    return;
            }
        }
        /// <summary>
        /// Colour with space. Unlike LabelRegion(Color), the UInt16 case passes R without the 8-bit
        /// shift, so R=200 writes 200.
        /// </summary>
        internal static void LabelRegion(Image2d image, Region2d reg, Color color, int space)
        {
            switch (image.PixelType)
            {
                default:
                    return;
                case PixelType.Gray8:
                    LabelRegionByte(image, reg, color.R, space);
                    return;
                case PixelType.Gray16:
                    LabelRegionWord(image, reg, color.R, space);
                    return;
                case PixelType.Gray32Float:
                    LabelRegionFloat(image, reg, color.R, space);
                    return;
                case PixelType.Bgr24:
                    // Only the 8-bit BGR type uses all three channels here, because there is no
                    // case for the 16-bit or float BGR types.
                    LabelRegionByteBGR(image, reg, color.R, color.G, color.B, space);
                    return;
            }
        }
        /// <summary>
        /// Only UInt8BGR goes to a separate mix writer. Gray types fall back to the plain area
        /// writers with the red channel unshifted, and all other types write nothing.
        /// </summary>
        internal static void LabelRegionMix(Image2d image, Region2d reg, Color color)
        {
            switch (image.PixelType)
            {
                default:
                    return;
                case PixelType.Gray8:
                    LabelRegionByte(image, reg, color.R);
                    return;
                case PixelType.Gray16:
                    LabelRegionWord(image, reg, color.R);
                    return;
                case PixelType.Gray32Float:
                    LabelRegionFloat(image, reg, color.R);
                    return;
                case PixelType.Bgr24:
                    LabelRegionMixByteBGR(image, reg, color.R, color.G, color.B);
                    return;
            }
        }
        #endregion




        //##############################################################################################################
        #region The following methods label the images with intensity values (用强度值标记图像)

        public static void LabelRegions(Image2d image, Regions2d regions, double label)
        {
            // The guard comes before BeginAccess, so a null set returns without opening access and
            // needs no matching EndAccess.
            if (regions == null) { return; }

            image.BeginAccess();
           
            // The pixel type decides the overload once, before the loop. A label of 2.7 becomes 2
            // on UInt8 or UInt16 images and 2.7f on Float images; the per-region dispatcher then
            // routes by the exact type.
            if (PixelHelper.GetIsInteger(image.PixelType))
            {
                // Casting a double to int truncates toward zero, so 2.7 and -2.7 become 2 and -2.
                int labeli = (int)label;
                regions.Regions.ForEach(reg => { LabelRegion(image, reg, labeli); });
            }
            else
            {
                // Narrowing to float can round large or very precise doubles to the nearest float.
                float labelf = (float)label;
                regions.Regions.ForEach(reg => { LabelRegion(image, reg, labelf); });
            }
          
            image.EndAccess();
        }

        /// <summary>
        /// Parallel form of LabelRegions(double). Each worker receives one part produced by
        /// SubDivide and loops over the Regions of that part.
        /// </summary>
        public static void LabelRegionsParallel(Image2d image, Regions2d regions, double label)
        {
            if (regions == null) { return; }

            image.BeginAccess();

            // Identity projection. The parallelism comes from AsParallel, and nothing runs until
            // ForAll is called.
            var regsParallel = regions.SubDivide().AsParallel().Select(x => x);
            // ForAll blocks the caller until every part is done, so EndAccess cannot run while a
            // worker is still writing.
            regsParallel.ForAll(regs =>
                {
                    // The integer test is repeated inside each worker. It reads only PixelType,
                    // which nothing in this method changes, so every worker takes the same branch.
                    if (PixelHelper.GetIsInteger(image.PixelType))
                    {
                        int labeli = (int)label;
                        regs.Regions.ForEach(reg => { LabelRegion(image, reg, labeli); });
                    }
                    else
                    {
                        float labelf = (float)label;
                        regs.Regions.ForEach(reg => { LabelRegion(image, reg, labelf); });
                    }
                });


            image.EndAccess();

        }

        /// <summary>
        /// Inner contours are drawn for every region and then for that region's InnerRegions, one
        /// level deep. Inner regions of inner regions are not visited.
        /// </summary>
        public static void LabelInnerContours(Image2d image, Regions2d regions, double label)
        {
            if (regions == null)
            {
                return;
            }

            image.BeginAccess();
           
            if (PixelHelper.GetIsInteger(image.PixelType))
            {
                int labeli = (int)label;
                foreach (Region2d reg in regions.Regions)
                {
                    LabelInnerContour(image, reg, labeli);
                    // InnerRegions can be null when a region has none, so it is checked before the
                    // nested loop.
                    if (reg.InnerRegions != null)
                    {
                        foreach (Region2d innerReg in reg.InnerRegions)
                        {
                            // Inner regions get the parent's label, so the contour of a hole
                            // matches its enclosing region.
                            LabelInnerContour(image, innerReg, labeli);
                        }
                    }
                }
            }
            else
            {
                // The float path mirrors the integer path. Only the label type changes, so Float
                // images keep fractional values on their contours.
                float labelf = (float)label;
                foreach (Region2d reg in regions.Regions)
                {
                    LabelInnerContour(image, reg, labelf);
                    if (reg.InnerRegions != null)
                    {
                        foreach (Region2d innerReg in reg.InnerRegions)
                        {
                            LabelInnerContour(image, innerReg, labelf);
                        }
                    }
                }
            }
            
            image.EndAccess();
        }

        /// <summary>
        /// Parallel form of LabelInnerContours. The loop body runs through PLINQ over SubDivide's
        /// result, and BeginAccess and EndAccess wrap the whole ForAll call.
        /// </summary>
        public static void LabelInnerContoursParallel(Image2d image, Regions2d regions, double label)
        {
            if (regions == null)
            {
                return;
            }

            image.BeginAccess();

            var regsParallel = regions.SubDivide().AsParallel().Select(x => x);
            // Execution starts here, and ForAll returns only after every worker has completed its
            // loop.
            regsParallel.ForAll(regs =>
            {
                // Each worker decides int or float on its own; the result is the same for all of
                // them because the pixel type is fixed.
                if (PixelHelper.GetIsInteger(image.PixelType))
                {
                    int labeli = (int)label;
                    foreach (Region2d reg in regs.Regions)
                    {
                        LabelInnerContour(image, reg, labeli);
                        if (reg.InnerRegions != null)
                        {
                            foreach (Region2d innerReg in reg.InnerRegions)
                            {
                                LabelInnerContour(image, innerReg, labeli);
                            }
                        }
                    }
                }
                else
                {
                    float labelf = (float)label;
                    foreach (Region2d reg in regs.Regions)
                    {
                        LabelInnerContour(image, reg, labelf);
                        if (reg.InnerRegions != null)
                        {
                            foreach (Region2d innerReg in reg.InnerRegions)
                            {
                                LabelInnerContour(image, innerReg, labelf);
                            }
                        }
                    }
                }
            });

            image.EndAccess();
        }

        /// <summary>
        /// Outer-contour twin of LabelInnerContours. Top-level regions are drawn first, then their
        /// InnerRegions one level deep, all with the same label.
        /// </summary>
        public static void LabelOuterContours(Image2d image, Regions2d regions, double label)
        {
            if (regions == null)
            {
                return;
            }

            image.BeginAccess();

            if (PixelHelper.GetIsInteger(image.PixelType))
            {
                int labeli = (int)label;
                foreach (Region2d reg in regions.Regions)
                {
                    LabelOuterContour(image, reg, labeli);
                    // Inner regions are skipped when the collection is null, so regions without
                    // holes cost only the one outer-contour call.
                    if (reg.InnerRegions != null)
                    {
                        foreach (Region2d innerReg in reg.InnerRegions)
                        {
                            LabelOuterContour(image, innerReg, labeli);
                        }
                    }
                }
            }
            else
            {
                // For Float images the contour value is the double converted to float, so a label
                // of 0.25 stays 0.25.
                float labelf = (float)label;
                foreach (Region2d reg in regions.Regions)
                {
                    LabelOuterContour(image, reg, labelf);
                    if (reg.InnerRegions != null)
                    {
                        foreach (Region2d innerReg in reg.InnerRegions)
                        {
                            LabelOuterContour(image, innerReg, labelf);
                        }
                    }
                }
            }
            
            image.EndAccess();
        }

        /// <summary>
        /// Parallel outer-contour form, using the same SubDivide, AsParallel and ForAll pattern as
        /// the other parallel methods.
        /// </summary>
        public static void LabelOuterContoursParallel(Image2d image, Regions2d regions, double label)
        {
            if (regions == null)
            {
                return;
            }

            image.BeginAccess();

            var regsParallel = regions.SubDivide().AsParallel().Select(x => x);
            // ForAll blocks until all workers return, which keeps EndAccess last.
            regsParallel.ForAll(regs =>
            {
                if (PixelHelper.GetIsInteger(image.PixelType))
                {
                    int labeli = (int)label;
                    foreach (Region2d reg in regs.Regions)
                    {
                        LabelOuterContour(image, reg, labeli);
                        if (reg.InnerRegions != null)
                        {
                            foreach (Region2d innerReg in reg.InnerRegions)
                            {
                                LabelOuterContour(image, innerReg, labeli);
                            }
                        }
                    }
                }
                else
                {
                    float labelf = (float)label;
                    foreach (Region2d reg in regs.Regions)
                    {
                        LabelOuterContour(image, reg, labelf);
                        if (reg.InnerRegions != null)
                        {
                            foreach (Region2d innerReg in reg.InnerRegions)
                            {
                                LabelOuterContour(image, innerReg, labelf);
                            }
                        }
                    }
                }
            });

            image.EndAccess();
        }

        /// <summary>
        /// The RGB doubles are converted once, before the loop: to int for integer pixel types and
        /// to float otherwise. For example, (12.9, 0.5, 255.0) on a UInt8BGR image becomes (12, 0,
        /// 255).
        /// </summary>
        public static void LabelRegions(Image2d image, Regions2d regions, double labelR, double labelG, double labelB)
        {
            if (regions == null)
            {
                return;
            }

            image.BeginAccess();
           
            if (PixelHelper.GetIsInteger(image.PixelType))
            {
                int labelRi = (int)labelR;
                int labelGi = (int)labelG;
                int labelBi = (int)labelB;
                foreach (Region2d reg in regions.Regions)
                {
                    // Gray images keep only the R value inside the dispatcher, so labelG and
                    // labelB matter only for BGR types.
                    LabelRegion(image, reg, labelRi, labelGi, labelBi);
                }
            }
            else
            {
                // On float images the three channels stay fractional, for example (0.5, 0.25,
                // 1.0).
                float labelRf = (float)labelR;
                float labelGf = (float)labelG;
                float labelBf = (float)labelB;
                foreach (Region2d reg in regions.Regions)
                {
                    LabelRegion(image, reg, labelRf, labelGf, labelBf);
                }
            }
            
            image.EndAccess();
        }

        /// <summary>
        /// Parallel RGB area fill. The channel conversion happens inside each worker, before its
        /// loop.
        /// </summary>
        public static void LabelRegionsParallel(Image2d image, Regions2d regions, double labelR, double labelG, double labelB)
        {
            if (regions == null)
            {
                return;
            }

            image.BeginAccess();

            var regsParallel = regions.SubDivide().AsParallel().Select(x => x);
            // ForAll returns only after every worker is done, so the access bracket encloses all
            // writes.
            regsParallel.ForAll(regs =>
            {
                if (PixelHelper.GetIsInteger(image.PixelType))
                {
                    int labelRi = (int)labelR;
                    int labelGi = (int)labelG;
                    int labelBi = (int)labelB;
                    foreach (Region2d reg in regs.Regions)
                    {
                        LabelRegion(image, reg, labelRi, labelGi, labelBi);
                    }
                }
                else
                {
                    float labelRf = (float)labelR;
                    float labelGf = (float)labelG;
                    float labelBf = (float)labelB;
                    foreach (Region2d reg in regs.Regions)
                    {
                        LabelRegion(image, reg, labelRf, labelGf, labelBf);
                    }
                }
            });

            image.EndAccess();
        }

        /// <summary>
        /// Inner contours with an RGB triple, including one level of InnerRegions. It uses the same
        /// int-or-float split as LabelRegions with RGB values.
        /// </summary>
        public static void LabelInnerContours(Image2d image, Regions2d regions, double labelR, double labelG, double labelB)
        {
            if (regions == null)
            {
                return;
            }

            image.BeginAccess();
            
            if (PixelHelper.GetIsInteger(image.PixelType))
            {
                int labelRi = (int)labelR;
                int labelGi = (int)labelG;
                int labelBi = (int)labelB;
                foreach (Region2d reg in regions.Regions)
                {
                    LabelInnerContour(image, reg, labelRi, labelGi, labelBi);
                    // Inner regions receive the parent's triple, so a region and its holes share
                    // one colour.
                    if (reg.InnerRegions != null)
                    {
                        foreach (Region2d innerReg in reg.InnerRegions)
                        {
                            LabelInnerContour(image, innerReg, labelRi, labelGi, labelBi);
                        }
                    }
                }
            }
            else
            {
                float labelRf = (float)labelR;
                float labelGf = (float)labelG;
                float labelBf = (float)labelB;
                foreach (Region2d reg in regions.Regions)
                {
                    LabelInnerContour(image, reg, labelRf, labelGf, labelBf);
                    if (reg.InnerRegions != null)
                    {
                        foreach (Region2d innerReg in reg.InnerRegions)
                        {
                            LabelInnerContour(image, innerReg, labelRf, labelGf, labelBf);
                        }
                    }
                }
            }

            image.EndAccess();
        }

        /// <summary>
        /// Parallel version of the RGB inner-contour method, with BeginAccess and EndAccess outside
        /// the ForAll call.
        /// </summary>
        public static void LabelInnerContoursParallel(Image2d image, Regions2d regions, double labelR, double labelG, double labelB)
        {
            if (regions == null)
            {
                return;
            }

            image.BeginAccess();

            var regsParallel = regions.SubDivide().AsParallel().Select(x => x);
            regsParallel.ForAll(regs =>
            {
                // The integer check runs per worker but gives the same answer each time, since the
                // pixel type does not change.
                if (PixelHelper.GetIsInteger(image.PixelType))
                {
                    int labelRi = (int)labelR;
                    int labelGi = (int)labelG;
                    int labelBi = (int)labelB;
                    foreach (Region2d reg in regs.Regions)
                    {
                        LabelInnerContour(image, reg, labelRi, labelGi, labelBi);
                        if (reg.InnerRegions != null)
                        {
                            foreach (Region2d innerReg in reg.InnerRegions)
                            {
                                LabelInnerContour(image, innerReg, labelRi, labelGi, labelBi);
                            }
                        }
                    }
                }
                else
                {
                    float labelRf = (float)labelR;
                    float labelGf = (float)labelG;
                    float labelBf = (float)labelB;
                    foreach (Region2d reg in regs.Regions)
                    {
                        LabelInnerContour(image, reg, labelRf, labelGf, labelBf);
                        if (reg.InnerRegions != null)
                        {
                            foreach (Region2d innerReg in reg.InnerRegions)
                            {
                                LabelInnerContour(image, innerReg, labelRf, labelGf, labelBf);
                            }
                        }
                    }
                }
            });

            image.EndAccess();
        }

        /// <summary>
        /// Outer contours with an RGB triple, including one level of InnerRegions in the parent's
        /// colour.
        /// </summary>
        public static void LabelOuterContours(Image2d image, Regions2d regions, double labelR, double labelG, double labelB)
        {
            if (regions == null)
            {
                return;
            }

            image.BeginAccess();
           
            // Integer images get truncated channels, so labelR=99.9 writes 99.
            if (PixelHelper.GetIsInteger(image.PixelType))
            {
                int labelRi = (int)labelR;
                int labelGi = (int)labelG;
                int labelBi = (int)labelB;
                foreach (Region2d reg in regions.Regions)
                {
                    LabelOuterContour(image, reg, labelRi, labelGi, labelBi);
                    if (reg.InnerRegions != null)
                    {
                        foreach (Region2d innerReg in reg.InnerRegions)
                        {
                            LabelOuterContour(image, innerReg, labelRi, labelGi, labelBi);
                        }
                    }
                }
            }
            else
            {
                float labelRf = (float)labelR;
                float labelGf = (float)labelG;
                float labelBf = (float)labelB;
                foreach (Region2d reg in regions.Regions)
                {
                    LabelOuterContour(image, reg, labelRf, labelGf, labelBf);
                    if (reg.InnerRegions != null)
                    {
                        foreach (Region2d innerReg in reg.InnerRegions)
                        {
                            LabelOuterContour(image, innerReg, labelRf, labelGf, labelBf);
                        }
                    }
                }
            }
            
            image.EndAccess();
        }

        /// <summary>
        /// Parallel version of the RGB outer-contour method.
        /// </summary>
        public static void LabelOuterContoursParallel(Image2d image, Regions2d regions, double labelR, double labelG, double labelB)
        {
            if (regions == null)
            {
                return;
            }

            image.BeginAccess();

            var regsParallel = regions.SubDivide().AsParallel().Select(x => x);
            // All writes happen inside this ForAll, which has finished before EndAccess runs.
            regsParallel.ForAll(regs =>
            {
                if (PixelHelper.GetIsInteger(image.PixelType))
                {
                    int labelRi = (int)labelR;
                    int labelGi = (int)labelG;
                    int labelBi = (int)labelB;
                    foreach (Region2d reg in regs.Regions)
                    {
                        LabelOuterContour(image, reg, labelRi, labelGi, labelBi);
                        if (reg.InnerRegions != null)
                        {
                            foreach (Region2d innerReg in reg.InnerRegions)
                            {
                                LabelOuterContour(image, innerReg, labelRi, labelGi, labelBi);
                            }
                        }
                    }
                }
                else
                {
                    float labelRf = (float)labelR;
                    float labelGf = (float)labelG;
                    float labelBf = (float)labelB;
                    foreach (Region2d reg in regs.Regions)
                    {
                        LabelOuterContour(image, reg, labelRf, labelGf, labelBf);
                        if (reg.InnerRegions != null)
                        {
                            foreach (Region2d innerReg in reg.InnerRegions)
                            {
                                LabelOuterContour(image, innerReg, labelRf, labelGf, labelBf);
                            }
                        }
                    }
                }
            });

            image.EndAccess();
        }

        /// <summary>
        /// The colour overload needs no int-or-float split, because LabelRegion(Color) converts the
        /// channels per pixel type, including the 8-bit shift for 16-bit images.
        /// </summary>
        public static void LabelRegions(Image2d image, Regions2d regions, Color color)
        {
            if (regions == null)
            {
                return;
            }

            image.BeginAccess();

            // Each region gets the same colour; on gray images only color.R reaches the pixels.
            foreach (Region2d reg in regions.Regions)
            {
                LabelRegion(image, reg, color);
            }

            image.EndAccess();
        }

        /// <summary>
        /// Parallel colour fill. The Color is a value type captured by the lambda and only read by
        /// the workers.
        /// </summary>
        public static void LabelRegionsParallel(Image2d image, Regions2d regions, Color color)
        {
            if (regions == null)
            {
                return;
            }

            image.BeginAccess();

            var regsParallel = regions.SubDivide().AsParallel().Select(x => x);
            // ForAll blocks until every worker finishes, so EndAccess follows all writes.
            regsParallel.ForAll(regs =>
            {
                foreach (Region2d reg in regs.Regions)
                {
                    LabelRegion(image, reg, color);
                }
            });

            image.EndAccess();
        }

        /// <summary>
        /// Colour inner contours for every region and one level of InnerRegions, all in the same
        /// colour.
        /// </summary>
        public static void LabelInnerContours(Image2d image, Regions2d regions, Color color)
        {
            if (regions == null)
            {
                return;
            }

            image.BeginAccess();
          
            foreach (Region2d reg in regions.Regions)
            {
                LabelInnerContour(image, reg, color);
                // The null check on InnerRegions keeps regions without holes from throwing in the
                // nested foreach.
                if (reg.InnerRegions != null)
                {
                    foreach (Region2d innerReg in reg.InnerRegions)
                    {
                        LabelInnerContour(image, innerReg, color);
                    }
                }
            }
            
            image.EndAccess();
        }

        /// <summary>
        /// Parallel colour inner contours, bracketed by one BeginAccess and EndAccess pair.
        /// </summary>
        public static void LabelInnerContoursParallel(Image2d image, Regions2d regions, Color color)
        {
            if (regions == null)
            {
                return;
            }

            image.BeginAccess();

            var regsParallel = regions.SubDivide().AsParallel().Select(x => x);
            regsParallel.ForAll(regs =>
            {
                foreach (Region2d reg in regs.Regions)
                {
                    LabelInnerContour(image, reg, color);
                    if (reg.InnerRegions != null)
                    {
                        foreach (Region2d innerReg in reg.InnerRegions)
                        {
                            LabelInnerContour(image, innerReg, color);
                        }
                    }
                }
            });

            image.EndAccess();
        }

        /// <summary>
        /// Colour outer contours for every region and its direct InnerRegions.
        /// </summary>
        public static void LabelOuterContours(Image2d image, Regions2d regions, Color color)
        {
            if (regions == null)
            {
                return;
            }

            image.BeginAccess();
            
            foreach (Region2d reg in regions.Regions)
            {
                LabelOuterContour(image, reg, color);
                if (reg.InnerRegions != null)
                {
                    foreach (Region2d innerReg in reg.InnerRegions)
                    {
                        LabelOuterContour(image, innerReg, color);
                    }
                }
            }
            
            image.EndAccess();
        }

        /// <summary>
        /// Parallel colour outer contours. ForAll completes before access is closed.
        /// </summary>
        public static void LabelOuterContoursParallel(Image2d image, Regions2d regions, Color color)
        {
            if (regions == null)
            {
                return;
            }

            image.BeginAccess();

            var regsParallel = regions.SubDivide().AsParallel().Select(x => x);
            regsParallel.ForAll(regs =>
            {
                foreach (Region2d reg in regs.Regions)
                {
                    LabelOuterContour(image, reg, color);
                    if (reg.InnerRegions != null)
                    {
                        foreach (Region2d innerReg in reg.InnerRegions)
                        {
                            LabelOuterContour(image, innerReg, color);
                        }
                    }
                }
            });

            image.EndAccess();
        }

        /// <summary>
        /// Colour per class. classMap is indexed by reg.Class and must be non-null with at least
        /// 256 entries; a shorter map returns before BeginAccess and draws nothing.
        /// </summary>
        public static void LabelRegions(Image2d image, Regions2d regions, Color[] classMap)
        {
            if (regions == null)
            {
                return;
            }
            // A shorter map is rejected as a whole rather than drawing only the classes it covers.
            if (classMap.Length < 256)
            {
                return;
            }

            image.BeginAccess();
            
            // color0 is opaque black (A=255, R=G=B=0), the marker for classes that are not drawn.
            var color0 = new Color { A = 255 };
            Color color;
            foreach (Region2d reg in regions.Regions)
            {
                // Class 0 is skipped without reading the map, so classMap[0] is never used.
                if (reg.Class > 0)
                {
                    // A Class of at least classMap.Length throws IndexOutOfRangeException, for
                    // example 300 with a 256-entry map.
                    color = classMap[reg.Class];
                    // An entry equal to color0 leaves the region untouched, so setting classMap[3]
                    // to opaque black hides every region of class 3.
                    if (color != color0)
                    {
                        LabelRegion(image, reg, color);
                    }
                }
            }
            
            image.EndAccess();
        }

        /// <summary>
        /// Parallel colour-per-class fill, with the same null, 256-entry and opaque-black rules as
        /// the sequential form.
        /// </summary>
        public static void LabelRegionsParallel(Image2d image, Regions2d regions, Color[] classMap)
        {
            if (regions == null)
            {
                return;
            }
            if (classMap.Length < 256)
            {
                return;
            }

            image.BeginAccess();

            // color0 is created once outside ForAll and only read by the workers.
            var color0 = new Color { A = 255 };

            var regsParallel = regions.SubDivide().AsParallel().Select(x => x);
            regsParallel.ForAll(regs =>
            {
                // color is declared inside the lambda, so each worker has its own variable and
                // none shares a write.
                Color color;
                foreach (Region2d reg in regs.Regions)
                {
                    if (reg.Class > 0)
                    {
                        color = classMap[reg.Class];
                        if (color != color0)
                        {
                            LabelRegion(image, reg, color);
                        }
                    }
                }
            });

            image.EndAccess();
        }

        /// <summary>
        /// Class-map inner contours. InnerRegions are visited only for regions that pass the class
        /// and colour tests, and they use the parent's colour.
        /// </summary>
        public static void LabelInnerContours(Image2d image, Regions2d regions, Color[] classMap)
        {
            if (regions == null)
            {
                return;
            }
            if (classMap.Length < 256)
            {
                return;
            }

            image.BeginAccess();
            
            var color0 = new Color { A = 255 };
            Color color;
            foreach (Region2d reg in regions.Regions)
            {
                if (reg.Class > 0)
                {
                    color = classMap[reg.Class];
                    // Skipping opaque-black classes also skips their InnerRegions, since the
                    // nested loop sits inside this test.
                    if (color != color0)
                    {
                        LabelInnerContour(image, reg, color);
                        if (reg.InnerRegions != null)
                        {
                            foreach (Region2d innerReg in reg.InnerRegions)
                            {
                                LabelInnerContour(image, innerReg, color);
                            }
                        }
                    }
                }
            }
            
            image.EndAccess();
        }

        /// <summary>
        /// Parallel class-map inner contours, following the same skip rules for Class 0 and for
        /// opaque-black map entries.
        /// </summary>
        public static void LabelInnerContoursParallel(Image2d image, Regions2d regions, Color[] classMap)
        {
            if (regions == null)
            {
                return;
            }
            if (classMap.Length < 256)
            {
                return;
            }

            image.BeginAccess();

            var color0 = new Color { A = 255 };

            var regsParallel = regions.SubDivide().AsParallel().Select(x => x);
            regsParallel.ForAll(regs =>
            {
                Color color;
                foreach (Region2d reg in regs.Regions)
                {
                    if (reg.Class > 0)
                    {
                        // The map lookup happens per worker and per region; classMap is only read
                        // here.
                        color = classMap[reg.Class];
                        if (color != color0)
                        {
                            LabelInnerContour(image, reg, color);
                            if (reg.InnerRegions != null)
                            {
                                foreach (Region2d innerReg in reg.InnerRegions)
                                {
                                    LabelInnerContour(image, innerReg, color);
                                }
                            }
                        }
                    }
                }
            });

            image.EndAccess();
        }

        /// <summary>
        /// Class-map outer contours, with inner regions drawn in the parent's class colour.
        /// </summary>
        public static void LabelOuterContours(Image2d image, Regions2d regions, Color[] classMap)
        {
            if (regions == null)
            {
                return;
            }
            if (classMap.Length < 256)
            {
                return;
            }

            image.BeginAccess();
           
            var color0 = new Color { A = 255 };
            Color color;
            foreach (Region2d reg in regions.Regions)
            {
                if (reg.Class > 0)
                {
                    color = classMap[reg.Class];
                    // Only regions whose class maps to a colour other than opaque black reach the
                    // contour writer.
                    if (color != color0)
                    {
                        LabelOuterContour(image, reg, color);
                        if (reg.InnerRegions != null)
                        {
                            foreach (Region2d innerReg in reg.InnerRegions)
                            {
                                LabelOuterContour(image, innerReg, color);
                            }
                        }
                    }
                }
            }
           
            image.EndAccess();
        }

        /// <summary>
        /// Parallel class-map outer contours. The map must hold at least 256 entries, and classMap
        /// is never written.
        /// </summary>
        public static void LabelOuterContoursParallel(Image2d image, Regions2d regions, Color[] classMap)
        {
            if (regions == null)
            {
                return;
            }
            if (classMap.Length < 256)
            {
                return;
            }

            image.BeginAccess();

            var color0 = new Color { A = 255 };

            var regsParallel = regions.SubDivide().AsParallel().Select(x => x);
            // ForAll returns after all workers are done, and only then does EndAccess run.
            regsParallel.ForAll(regs =>
            {
                Color color;
                foreach (Region2d reg in regs.Regions)
                {
                    if (reg.Class > 0)
                    {
                        color = classMap[reg.Class];
                        if (color != color0)
                        {
                            LabelOuterContour(image, reg, color);
                            if (reg.InnerRegions != null)
                            {
                                foreach (Region2d innerReg in reg.InnerRegions)
                                {
                                    LabelOuterContour(image, innerReg, color);
                                }
                            }
                        }
                    }
                }
            });

            image.EndAccess();
        }

        /// <summary>
        /// The mode selects the label source: Class writes reg.Class, UniqueColor writes
        /// GetUniqueColor(reg.ID), and every other mode value writes reg.ID.
        /// </summary>
        public static void LabelRegions(Image2d image, Regions2d regions, LabelRegionsMode mode)
        {
            if (regions == null)
            {
                return;
            }

            image.BeginAccess();
            
            // The switch sits outside the loops, so the mode is tested once rather than per
            // region.
            switch (mode)
            {
                case LabelRegionsMode.Class:
                    foreach (Region2d reg in regions.Regions)
                    {
                        // The class number is written as an intensity, not looked up in a colour
                        // map.
                        LabelRegion(image, reg, reg.Class);
                    }
                    break;
                case LabelRegionsMode.UniqueColor:
                    foreach (Region2d reg in regions.Regions)
                    {
                        // UniqueColor gives consecutive IDs different table entries, but IDs 256
                        // apart share a colour because of the modulo in GetUniqueColor.
                        LabelRegion(image, reg, GetUniqueColor(reg.ID));
                    }
                    break;
                // Default covers the ID mode and any unlisted mode value.
                default:
                    foreach (Region2d reg in regions.Regions)
                    {
                        LabelRegion(image, reg, reg.ID);
                    }
                    break;
            }
            
            image.EndAccess();
        }

        /// <summary>
        /// Parallel mode-driven fill. The mode switch runs inside each worker.
        /// </summary>
        public static void LabelRegionsParallel(Image2d image, Regions2d regions, LabelRegionsMode mode)
        {
            if (regions == null)
            {
                return;
            }

            image.BeginAccess();

            var regsParallel = regions.SubDivide().AsParallel().Select(x => x);
            // ForAll blocks until all workers have finished, so EndAccess comes last.
            regsParallel.ForAll(regs =>
            {
                switch (mode)
                {
                    case LabelRegionsMode.Class:
                        foreach (Region2d reg in regs.Regions)
                        {
                            LabelRegion(image, reg, reg.Class);
                        }
                        break;
                    case LabelRegionsMode.UniqueColor:
                        foreach (Region2d reg in regs.Regions)
                        {
                            LabelRegion(image, reg, GetUniqueColor(reg.ID));
                        }
                        break;
                    default:
                        foreach (Region2d reg in regs.Regions)
                        {
                            LabelRegion(image, reg, reg.ID);
                        }
                        break;
                }
            });

            image.EndAccess();
        }

        /// <summary>
        /// Mode-driven inner contours label top-level regions only. InnerRegions are not visited
        /// here, unlike in the value, RGB and colour overloads.
        /// </summary>
        public static void LabelInnerContours(Image2d image, Regions2d regions, LabelContoursMode mode)
        {
            if (regions == null)
            {
                return;
            }

            image.BeginAccess();
          
            switch (mode)
            {
                case LabelContoursMode.Class:
                    foreach (Region2d reg in regions.Regions)
                    {
                        LabelInnerContour(image, reg, reg.Class);
                    }
                    break;
                case LabelContoursMode.UniqueColor:
                    foreach (Region2d reg in regions.Regions)
                    {
                        // Contours get the same table colour as LabelRegions in UniqueColor mode,
                        // so an area fill and its contour use matching colours for the same ID.
                        LabelInnerContour(image, reg, GetUniqueColor(reg.ID));
                    }
                    break;
                default:
                    foreach (Region2d reg in regions.Regions)
                    {
                        LabelInnerContour(image, reg, reg.ID);
                    }
                    break;
            }
          
            image.EndAccess();
        }

        /// <summary>
        /// Parallel mode-driven inner contours, also limited to top-level regions.
        /// </summary>
        public static void LabelInnerContoursParallel(Image2d image, Regions2d regions, LabelContoursMode mode)
        {
            if (regions == null)
            {
                return;
            }

            image.BeginAccess();

            var regsParallel = regions.SubDivide().AsParallel().Select(x => x);
            // ForAll completes before EndAccess, keeping the access bracket around every write.
            regsParallel.ForAll(regs =>
            {
                switch (mode)
                {
                    case LabelContoursMode.Class:
                        foreach (Region2d reg in regs.Regions)
                        {
                            LabelInnerContour(image, reg, reg.Class);
                        }
                        break;
                    case LabelContoursMode.UniqueColor:
                        foreach (Region2d reg in regs.Regions)
                        {
                            LabelInnerContour(image, reg, GetUniqueColor(reg.ID));
                        }
                        break;
                    default:
                        foreach (Region2d reg in regs.Regions)
                        {
                            LabelInnerContour(image, reg, reg.ID);
                        }
                        break;
                }
            });

            image.EndAccess();
        }

        /// <summary>
        /// Mode-driven outer contours for top-level regions only; every unlisted mode value writes
        /// reg.ID.
        /// </summary>
        public static void LabelOuterContours(Image2d image, Regions2d regions, LabelContoursMode mode)
        {
            if (regions == null)
            {
                return;
            }

            image.BeginAccess();
           
            switch (mode)
            {
                case LabelContoursMode.Class:
                    foreach (Region2d reg in regions.Regions)
                    {
                        LabelOuterContour(image, reg, reg.Class);
                    }
                    break;
                case LabelContoursMode.UniqueColor:
                    foreach (Region2d reg in regions.Regions)
                    {
                        LabelOuterContour(image, reg, GetUniqueColor(reg.ID));
                    }
                    break;
                default:
                    foreach (Region2d reg in regions.Regions)
                    {
                        LabelOuterContour(image, reg, reg.ID);
                    }
                    break;
            }
           
            image.EndAccess();
        }

        /// <summary>
        /// Parallel mode-driven outer contours, with the mode switch evaluated in each worker.
        /// </summary>
        public static void LabelOuterContoursParallel(Image2d image, Regions2d regions, LabelContoursMode mode)
        {
            if (regions == null)
            {
                return;
            }

            image.BeginAccess();

            var regsParallel = regions.SubDivide().AsParallel().Select(x => x);
            // ForAll blocks the calling thread until all outer contours are written.
            regsParallel.ForAll(regs =>
            {
                switch (mode)
                {
                    case LabelContoursMode.Class:
                        foreach (Region2d reg in regs.Regions)
                        {
                            LabelOuterContour(image, reg, reg.Class);
                        }
                        break;
                    case LabelContoursMode.UniqueColor:
                        foreach (Region2d reg in regs.Regions)
                        {
                            LabelOuterContour(image, reg, GetUniqueColor(reg.ID));
                        }
                        break;
                    default:
                        foreach (Region2d reg in regs.Regions)
                        {
                            LabelOuterContour(image, reg, reg.ID);
                        }
                        break;
                }
            });

            image.EndAccess();
        }

        #endregion


        //##############################################################################################################
        #region The following methods label the image with intensity values and a spaceparamenter (使用强度值和空格参数标记图像)

        internal static void LabelRegions(Image2d image, Regions2d regions, DisplayRegionsModes mode)
        {
            // DisplayRegionsModes version for use inside the assembly. It has the same label
            // sources as the LabelRegionsMode version, and unlisted modes fall through to the ID.
            if (regions == null)
            {
                return;
            }

            image.BeginAccess();
            
            switch (mode)
            {
                case DisplayRegionsModes.Class:
                    foreach (Region2d reg in regions.Regions)
                    {
                        LabelRegion(image, reg, reg.Class);
                    }
                    break;
                case DisplayRegionsModes.UniqueColor:
                    foreach (Region2d reg in regions.Regions)
                    {
                        LabelRegion(image, reg, GetUniqueColor(reg.ID));
                    }
                    break;
                default:
                    foreach (Region2d reg in regions.Regions)
                    {
                        LabelRegion(image, reg, reg.ID);
                    }
                    break;
            }
            
            image.EndAccess();
        }

        /// <summary>
        /// Contour display. The Unique modes write reg.ID and the UniqueColor modes write a table
        /// colour, to the outer or the inner contour, and each region's InnerRegions are drawn with
        /// the parent's ID or colour. Any other mode value writes nothing, though access is still
        /// opened and closed.
        /// </summary>
        internal static void LabelContours(Image2d image, Regions2d regions, DisplayContoursMode mode)
        {
            if (regions == null)
            {
                return;
            }

            image.BeginAccess();
           
            // uColor is computed once per region and reused for its inner regions, so a parent and
            // its holes match.
            Color uColor;
            switch (mode)
            {
                case DisplayContoursMode.OuterUnique:
                    foreach (Region2d reg in regions.Regions)
                    {
                        LabelOuterContour(image, reg, reg.ID);
                        if (reg.InnerRegions != null)
                        {
                            foreach (Region2d innerReg in reg.InnerRegions)
                            {
                                // reg.ID, not innerReg.ID, ties the inner contour to the number of
                                // the enclosing region.
                                LabelOuterContour(image, innerReg, reg.ID);
                            }
                        }
                    }
                    break;
                case DisplayContoursMode.OuterUniqueColor:
                    foreach (Region2d reg in regions.Regions)
                    {
                        uColor = GetUniqueColor(reg.ID);
                        LabelOuterContour(image, reg, uColor);
                        if (reg.InnerRegions != null)
                        {
                            foreach (Region2d innerReg in reg.InnerRegions)
                            {
                                LabelOuterContour(image, innerReg, uColor);
                            }
                        }
                    }
                    break;
                case DisplayContoursMode.InnerUnique:
                    foreach (Region2d reg in regions.Regions)
                    {
                        // Inner-contour display uses the same one-level InnerRegions walk as the
                        // outer-contour cases above.
                        LabelInnerContour(image, reg, reg.ID);
                        if (reg.InnerRegions != null)
                        {
                            foreach (Region2d innerReg in reg.InnerRegions)
                            {
                                LabelInnerContour(image, innerReg, reg.ID);
                            }
                        }
                    }
                    break;
                case DisplayContoursMode.InnerUniqueColor:
                    foreach (Region2d reg in regions.Regions)
                    {
                        uColor = GetUniqueColor(reg.ID);
                        LabelInnerContour(image, reg, uColor);
                        if (reg.InnerRegions != null)
                        {
                            foreach (Region2d innerReg in reg.InnerRegions)
                            {
                                LabelInnerContour(image, innerReg, uColor);
                            }
                        }
                    }
                    break;
            }
            
            image.EndAccess();
        }

        /// <summary>
        /// Area fill with a space argument. It uses the same int-or-float choice as
        /// LabelRegions(double), then the internal space dispatchers, which cast to byte or ushort
        /// for integer types.
        /// </summary>
        internal static void LabelImage(Image2d image, Regions2d regions, double label, int space)
        {
            if (regions == null)
            {
                return;
            }

            image.BeginAccess();
           
            if (PixelHelper.GetIsInteger(image.PixelType))
            {
                // For example, label 300.5 becomes 300 here and then 44 after the byte cast on a
                // UInt8 image.
                int labeli = (int)label;
                foreach (Region2d reg in regions.Regions)
                {
                    LabelRegion(image, reg, labeli, space);
                }
            }
            else
            {
                float labelf = (float)label;
                foreach (Region2d reg in regions.Regions)
                {
                    LabelRegion(image, reg, labelf, space);
                }
            }
            
            image.EndAccess();
        }

        /// <summary>
        /// Colour fill with space. On UInt16 images that dispatcher writes the red channel without
        /// the 8-bit shift.
        /// </summary>
        internal static void LabelImage(Image2d image, Regions2d regions, Color color, int space)
        {
            if (regions == null)
            {
                return;
            }

            image.BeginAccess();

            foreach (Region2d reg in regions.Regions)
            {
                LabelRegion(image, reg, color, space);
            }

            image.EndAccess();
        }

        /// <summary>
        /// Class-map fill through LabelRegionMix. It applies the same Class &gt; 0 and opaque-black
        /// skip rules as LabelRegions(Color[]), but has no 256-length check, so classMap only needs
        /// entries up to the largest Class present.
        /// </summary>
        internal static void LabelRegionsMix(Image2d image, Regions2d regions, Color[] classMap)
        {
            if (regions == null)
            {
                return;
            }

            image.BeginAccess();
           
            var color0 = new Color {A = 255};
            Color color;
            foreach (Region2d reg in regions.Regions)
            {
                if (reg.Class > 0)
                {
                    color = classMap[reg.Class];
                    if (color != color0)
                    {
                        // UInt8BGR images go to the mix writer; gray types get a plain area fill
                        // with the red channel.
                        LabelRegionMix(image, reg, color);
                    }
                }
            }
          
            image.EndAccess();
        }

        /// <summary>
        /// Only the Class, UniqueColor and Unique modes write anything. With no default branch, any
        /// other mode leaves the image unchanged.
        /// </summary>
        internal static void LabelImage(Image2d image, Regions2d regions, DisplayRegionsModes mode, int space)
        {
            if (regions == null)
            {
                return;
            }

            image.BeginAccess();
           
            switch (mode)
            {
                case DisplayRegionsModes.Class:
                    foreach (Region2d reg in regions.Regions)
                    {
                        LabelRegion(image, reg, reg.Class, space);
                    }
                    break;
                case DisplayRegionsModes.UniqueColor:
                    foreach (Region2d reg in regions.Regions)
                    {
                        LabelRegion(image, reg, GetUniqueColor(reg.ID), space);
                    }
                    break;
                case DisplayRegionsModes.Unique:
                    foreach (Region2d reg in regions.Regions)
                    {
                        // Unique mode writes the region ID together with space, so on UInt8 images
                        // an ID of 300 ends up as 44 after the byte cast.
                        LabelRegion(image, reg, reg.ID, space);
                    }
                    break;
            }
            
            image.EndAccess();
        }
        #endregion


        //##############################################################################################################
        #region Unique color functions

        static Random random = new Random();

        /// <summary>
        /// Table of 256 packed RGB values read by GetUniqueColor. Each entry keeps red in bits 0-7,
        /// green in bits 8-15 and blue in bits 16-23.
        /// </summary>
        static int[] uniqueColors = new[]
            {
                16458308, 13369595, 3355593, 13395301, 3381043, 13408251, 3393993, 13433701, 33792, 16750592,
                10027159, 13157, 10052864, 26107, 10037143, 51557, 10091264, 64507, 7807488, 6684723,
                16711931, 6697929, 16737637, 6723379, 16750587, 6736329, 16776037, 44288, 16763648, 13369495,
                3355493, 13395200, 3368443, 13408151, 3393893, 13433600, 3406843, 65330, 10027059, 13056,
                10040265, 26007, 10065715, 51456, 10078665, 64407, 54784, 16776704, 16711831, 6697829,
                16737536, 6710779, 16750487, 6736229, 16775936, 6749179, 52325, 13369395, 3355392, 13382601,
                3368343, 13408051, 3393792, 13421001, 3406743, 3277000, 16711730, 201, 10040165, 25907,
                10053115, 38857, 10078565, 64307, 10091515, 39320, 16711731, 6697728, 16724937, 6710679,
                3342387, 16750387, 6736128, 16763337, 6749079, 5963976, 16711781, 3342537, 13382501, 3368243,
                13395451, 3381193, 13420901, 3406643, 13433851, 26315, 101, 10040064, 13307, 10053015,
                38757, 10078464, 51707, 10091415, 8650952, 16711832, 6684873, 16724837, 6710579, 16737787,
                6723529, 16763237, 6748979, 16776187, 13310, 3342437, 13382400, 3355643, 13395351, 3381093,
                13420800, 3394043, 13433751, 11337928, 25600, 10027209, 13207, 10052915, 38656, 10065865,
                51607, 10091315, 187, 25600, 6684773, 16724736, 6697979, 16737687, 6723429, 16763136,
                6736379, 16776087, 14024904, 3342336, 13369545, 3355543, 13395251, 3380992, 13408201, 3393943,
                13433651, 91, 3367936, 10027109, 13107, 10040315, 26057, 10065765, 51507, 10078715,
                64457, 65280, 6684672, 16711881, 6697879, 16737587, 6723328, 16750537, 6736279, 16775987,
                132, 6710272, 13369445, 3355443, 13382651, 3368393, 13408101, 3393843, 13421051, 3406793,
                3394560, 10027008, 251, 10040215, 25957, 10065664, 38907, 10078615, 64357, 173,
                10052608, 16711781, 6697779, 16724987, 6710729, 16750437, 6736179, 16763387, 6749129, 6723840,
                13369344, 3342587, 13382551, 3368293, 13408000, 3381243, 13420951, 3406693, 214, 13394944,
                151, 10040115, 25856, 10053065, 38807, 10078515, 64256, 10091465, 10053120, 16711680,
                6684923, 16724887, 6710629, 16750336, 6723579, 16763287, 6749029, 12800, 16724480, 3342487,
                13382451, 3368192, 13395401, 3381143, 13420851, 3406592, 13433801, 16711680, 51, 10027259,
                13257, 10052965, 38707, 10065915, 51657, 10091365, 23296, 16737536, 6684823, 16724787,
                6710528, 16737737, 6723479, 16763187, 6748928, 16776137
            };

        /// <summary>
        /// Returns an opaque colour for an index by wrapping the index into the table and unpacking
        /// three bytes.
        /// </summary>
        public static Color GetUniqueColor(int index)
        {
            // index % Length wraps large IDs, so 300 % 256 gives 44. A negative index yields a
            // negative remainder and throws IndexOutOfRangeException.
            var color = uniqueColors[index % uniqueColors.Length];
            // The low byte becomes R, the next byte G and the third byte B. For example, a packed
            // 0x123456 yields R=0x56, G=0x34, B=0x12, and FromRgb sets alpha to 255.
            return Color.FromRgb((byte)(color & 0x000000FF), (byte)((color& 0x0000FF00)>>8), (byte)((color & 0x00FF0000)>>16));
        }        

        #endregion
    }
}
