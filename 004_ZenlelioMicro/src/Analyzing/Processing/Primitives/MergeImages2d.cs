/*
 * Draws regions over an image (MergeImages): the input is copied into the output when they are
 * distinct planes of one size and type, then the regions are labelled as DisplayRegionsMode says
 * and their contours as DisplayContoursMode says. Constant values are ValueR/G/B on colour
 * outputs and ValueB on gray ones; class modes use ClassMap when given, else the class number;
 * feature modes label by the value of Expression measured with Measure. Dens shows the image as
 * it is; modes that mix image and labels act as the image alone.
 */
using System;
using System.Windows.Media;
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Analyzing.Measurement;
using Zenlelio.Micro.Analyzing.Regions;

namespace Zenlelio.Micro.Analyzing.Processing.Primitives
{
    /// <summary>
    /// Draws regions and their contours onto the output image, after copying the input into it when
    /// the two match. Execute runs CopyInput, then at most one region labelling chosen by
    /// DisplayRegionsMode, then at most one contour labelling chosen by DisplayContoursMode.
    /// Contours are therefore written after, and on top of, the region labels. Set the properties
    /// before calling Execute.
    /// </summary>
    public class MergeImages2d
    {
        /// <summary>
        /// May be null or the very same object as output; CopyInput then leaves output untouched.
        /// </summary>
        readonly Image2d input;
        readonly Image2d output;

        public MergeImages2d(Image2d input, Image2d output)
        {
            this.input = input;
            this.output = output;
        }

        public Regions2d Regions { get; set; }
        public DisplayRegionsModes DisplayRegionsMode { get; set; }
        public DisplayContoursMode DisplayContoursMode { get; set; }
        public int ValueR { get; set; }
        public int ValueG { get; set; }
        public int ValueB { get; set; }
        public Color[] ClassMap { get; set; }
        public string Expression { get; set; }
        public Measure2d Measure { get; set; }

        public void Execute()
        {
            // The copy runs before the null check on Regions, so with no regions Execute still
            // leaves output holding the input pixels.
            CopyInput();
            if (Regions == null)
            {
                return;
            }

            // Taken from the output's pixel type, not the input's, because every labelling call
            // writes into output.
            bool color = PixelHelper.GetIsColor(output.PixelType);
            // Modes not listed here fall through with no region labelling, leaving only the copied
            // image.
            switch (DisplayRegionsMode)
            {
                case DisplayRegionsModes.Constant:
                    if (color)
                        LabelRegions2d.LabelRegions(output, Regions, ValueR, ValueG, ValueB);
                    else
                        LabelRegions2d.LabelRegions(output, Regions, ValueB);
                    break;
                // ID and Unique take the same path and give the same labels.
                case DisplayRegionsModes.ID:
                case DisplayRegionsModes.Unique:
                    LabelRegions2d.LabelRegions(output, Regions, LabelRegionsMode.Unique);
                    break;
                case DisplayRegionsModes.UniqueColor:
                    LabelRegions2d.LabelRegions(output, Regions, LabelRegionsMode.UniqueColor);
                    break;
                case DisplayRegionsModes.Class:
                // For both Class and AddClass, a non-null ClassMap takes precedence over the
                // built-in class labelling.
                case DisplayRegionsModes.AddClass:
                    if (ClassMap != null)
                        LabelRegions2d.LabelRegions(output, Regions, ClassMap);
                    else
                        LabelRegions2d.LabelRegions(output, Regions, LabelRegionsMode.Class);
                    break;
                case DisplayRegionsModes.Feature:
                case DisplayRegionsModes.FeatureNorm:
                case DisplayRegionsModes.FeatureUnique:
                    // With no Measure or an empty Expression the feature modes draw nothing. Only
                    // FeatureNorm passes true as the last argument, so Feature and FeatureUnique
                    // label alike here.
                    if (Measure != null && !string.IsNullOrEmpty(Expression))
                        Measure2dOperations.LabelRegionsFeature(Measure, output, Regions, Expression,
                            DisplayRegionsMode == DisplayRegionsModes.FeatureNorm);
                    break;
            }

            // Contour modes not listed here draw no contours.
            switch (DisplayContoursMode)
            {
                case DisplayContoursMode.Inner:
                    if (color)
                        LabelRegions2d.LabelInnerContours(output, Regions, ValueR, ValueG, ValueB);
                    else
                        LabelRegions2d.LabelInnerContours(output, Regions, ValueB);
                    break;
                case DisplayContoursMode.Outer:
                    if (color)
                        LabelRegions2d.LabelOuterContours(output, Regions, ValueR, ValueG, ValueB);
                    else
                        LabelRegions2d.LabelOuterContours(output, Regions, ValueB);
                    break;
                case DisplayContoursMode.InnerClass:
                    if (ClassMap != null)
                        LabelRegions2d.LabelInnerContours(output, Regions, ClassMap);
                    else
                        LabelRegions2d.LabelInnerContours(output, Regions, LabelContoursMode.Class);
                    break;
                case DisplayContoursMode.OuterClass:
                    if (ClassMap != null)
                        LabelRegions2d.LabelOuterContours(output, Regions, ClassMap);
                    else
                        LabelRegions2d.LabelOuterContours(output, Regions, LabelContoursMode.Class);
                    break;
                case DisplayContoursMode.InnerUnique:
                    LabelRegions2d.LabelInnerContours(output, Regions, LabelContoursMode.Unique);
                    break;
                case DisplayContoursMode.OuterUnique:
                    LabelRegions2d.LabelOuterContours(output, Regions, LabelContoursMode.Unique);
                    break;
                case DisplayContoursMode.InnerUniqueColor:
                    LabelRegions2d.LabelInnerContours(output, Regions, LabelContoursMode.UniqueColor);
                    break;
                case DisplayContoursMode.OuterUniqueColor:
                    LabelRegions2d.LabelOuterContours(output, Regions, LabelContoursMode.UniqueColor);
                    break;
            }
        }

        unsafe void CopyInput()
        {
            // ReferenceEquals tests identity, so an input that is the output is never copied onto
            // itself. The type and size checks keep the per-row copy within both images' rows;
            // otherwise output keeps its own pixels.
            if (ReferenceEquals(input, null) || ReferenceEquals(input, output) || input.PixelType != output.PixelType
                || input.Width != output.Width || input.Height != output.Height)
            {
                return;
            }

            // Counts only the pixel bytes of one row, not any padding. For example, if
            // GetBytesPerPixel gives 3 and the width is 100, each row copy moves 300 bytes.
            int bytes = PixelHelper.GetBytesPerPixel(input.PixelType) * input.Width;
            input.BeginAccess();
            output.BeginAccess();
            try
            {
                // The copy goes through each image's own row pointers, so differing row padding
                // between the two images does not matter.
                byte** src = (byte**)input.Data.dataLines;
                byte** dst = (byte**)output.Data.dataLines;
                for (int y = 0; y < input.Height; y++)
                {
                    Buffer.MemoryCopy(src[y], dst[y], bytes, bytes);
                }
            }
            finally
            {
                // Released in the reverse order of BeginAccess, inside finally, so both images are
                // released even if the copy throws.
                output.EndAccess();
                input.EndAccess();
            }
        }
    }
}
