/*
 * Helpers for the colocalization functions. They fetch the selected graphic elements through a
 * document container accessor, which is created once on demand. They also turn an image into a
 * masked copy in which pixels outside those selected regions are zero. The remaining helpers fill
 * the horizontal and vertical index choices from an image's third dimension and check chosen
 * indices against that dimension's range. Each masking variant follows the same sequence: set the
 * image size in an Analyzer2dData, add the source image, fill the target with zero, then copy the
 * region pixels from source to target.
 */
using System;
using System.Windows;
using Zenlelio.Micro.Analyzing.Apl;
using Zenlelio.Micro.Analyzing.Regions;
using Zenlelio.Micro.Graphics;
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Processing
{
    internal static class ColocHelper
    {
        /// <summary>
        /// Cached accessor, filled on first access to the property below; it stays null if the
        /// object cannot be created or does not implement the interface.
        /// </summary>
        private static IDocumentContainerAccessor documentContainerAccessor;
        /// <summary>
        /// Gets the DocumentContainerAccessor.
        /// </summary>
        /// <value>The DocumentContainerAccessor.</value>
        public static IDocumentContainerAccessor DocumentContainerAccessor
        {
            get
            {
                // Creation is tried again on every access while the cached value is still null.
                if (ColocHelper.documentContainerAccessor == null)
                {
                    ColocHelper.documentContainerAccessor = Helpers.ObjectFromSource("Zenlelio.Micro.Processing.GUI;Zenlelio.Micro.Processing.ViewModels.DocumentContainerAccessor") as IDocumentContainerAccessor;
                }
                return ColocHelper.documentContainerAccessor;
            }
        }

        public static GraphicElementCollection GetSelectionRegions(object overlay)
        {
            // Without an accessor, null is returned, which the masking methods treat as "no
            // selection".
            if (ColocHelper.DocumentContainerAccessor != null)
            {
                return ColocHelper.DocumentContainerAccessor.GetSelectedGraphicElementsFromOverlay(overlay);
            }
            return null;
        }

        public static GraphicElementCollection GetSelectionMask(ImageDocument referenceImage)
        {
            if (ColocHelper.DocumentContainerAccessor != null)
            {
                return ColocHelper.DocumentContainerAccessor.GetSelectedGraphicElementsInCurrentView(referenceImage);
            }
            return null;
        }

        public static ImageAccessor MaskRegions(ImageAccessor inputReferenceImageAccessor, GraphicElementCollection selectionMask)
        {
            // With no selection, the same accessor instance is returned unchanged rather than a
            // masked copy.
            if (selectionMask == null || selectionMask.Count == 0)
            {
                return inputReferenceImageAccessor;
            }

            using (Analyzer2dData data = new Analyzer2dData(inputReferenceImageAccessor))
            {
                Functions2dImageToImage iFunctions = new Functions2dImageToImage(data);
                Functions2dRegionsToImage rFunctions = new Functions2dRegionsToImage(data);
                // The image size is set from the accessor before any images are added to data.
                data.SetImageSize(inputReferenceImageAccessor);

                using (Image2d image = data.AddImage(inputReferenceImageAccessor, ImageComponent.I2))
                using (Image2d target = data.AddImage(image.PixelType))
                {
                    // The target starts as all zeros, so only the pixels inside the regions get
                    // values from the source. For example, in a 10x10 image with a single 2x2
                    // region, 96 pixels stay 0.
                    iFunctions.Fill(target, 0);
                    using (Regions2d regions = Regions2dOperations.CreateRegionsFromGraphics(selectionMask))
                    {
                        rFunctions.CopyRegions(regions, image, target);
                    }
                    
                    //convert target into imageAccessor and return
                    ImageDocument temp = new ImageDocument(inputReferenceImageAccessor.PixelType, inputReferenceImageAccessor.Bounds);
                    ImageAccessor resultAccessor = temp.CreateAccessor();
                    // The masked pixels are written into the accessor of a new document with the
                    // same pixel type and bounds as the input.
                    return Analyzer2dData.GetImageAccessor(target, resultAccessor);

                }
            }
        }


        public static Image2d MaskRegionsImage2d(ImageAccessor inputReferenceImageAccessor, GraphicElementCollection selectionMask)
        {
            // The target always matches the input's size and pixel type; with no selection, it
            // becomes a plain copy of the whole input.
            Image2d target = new Image2d(inputReferenceImageAccessor.Bounds.SizeX, inputReferenceImageAccessor.Bounds.SizeY, inputReferenceImageAccessor.PixelType);
            if (selectionMask == null || selectionMask.Count == 0)  
            {
                target.InitializeFrom(inputReferenceImageAccessor, Int32Rect.Empty,Image2dBorder.Empty, CyriTix.Primitives.Image2dInitializeModes.CopyContent, inputReferenceImageAccessor.PixelType);
                return target;
            }

            // Same masking as above, but the result is returned as an Image2d instead of an
            // accessor.
            using (Regions2d regions = Regions2dOperations.CreateRegionsFromGraphics(selectionMask))
            using (Analyzer2dData data = new Analyzer2dData(inputReferenceImageAccessor))
            {
                data.SetImageSize(inputReferenceImageAccessor);
                using (Image2d image = data.AddImage(inputReferenceImageAccessor, ImageComponent.I2))
                {
                    // The returned image is the one added to data from target, so the zero fill
                    // and the region copy land in it.
                    Image2d tempResult = data.AddImage(target);
                    using (Regions2d regions2d = data.AddRegions(regions))
                    {
                        Functions2dImageToImage iFunctions = new Functions2dImageToImage(data);
                        iFunctions.Fill(tempResult, 0);
                        Functions2dRegionsToImage regions2dFunc = new Functions2dRegionsToImage(data);
                        regions2dFunc.CopyRegions(regions2d, image, tempResult);
                    }
                    
                    return tempResult;
                }

            }

        }


        /// <summary>
        /// The caller supplies maskRegions, which must not be null. It is filled in place, either
        /// with a full copy or with the masked pixels.
        /// </summary>
        public static void MaskRegions(ref Image2d maskRegions, ImageAccessor inputReferenceImageAccessor, GraphicElementCollection selectionMask)
        {
            if (selectionMask == null || selectionMask.Count == 0)  
            {
                maskRegions.InitializeFrom(inputReferenceImageAccessor, Int32Rect.Empty,Image2dBorder.Empty, CyriTix.Primitives.Image2dInitializeModes.CopyContent, inputReferenceImageAccessor.PixelType);

                return;
            }

            // The image is re-initialized to the input's size and pixel type, so earlier contents
            // or dimensions do not carry over.
            maskRegions.Initialize(inputReferenceImageAccessor.Bounds.SizeX, inputReferenceImageAccessor.Bounds.SizeY, inputReferenceImageAccessor.PixelType);

            using (Regions2d regions = Regions2dOperations.CreateRegionsFromGraphics(selectionMask))
            using (Analyzer2dData data = new Analyzer2dData(inputReferenceImageAccessor))
            {
                data.SetImageSize(inputReferenceImageAccessor);
                using (Image2d image = data.AddImage(inputReferenceImageAccessor, ImageComponent.I2))
                using (Image2d tempResult = data.AddImage(maskRegions))
                using (Regions2d regions2d = data.AddRegions(regions))
                {
                    Functions2dImageToImage iFunctions = new Functions2dImageToImage(data);
                    iFunctions.Fill(tempResult, 0);
                    Functions2dRegionsToImage regions2dFunc = new Functions2dRegionsToImage(data);
                    regions2dFunc.CopyRegions(regions2d, image, tempResult);
                    
                }
            }
        }

        public static void SetDefaultIndexMetadata(IImage image, ThirdProcessingDimension dim3rd, ImageProcessingFunctionMetadataDictionary metadata, MetadataListItemCollection channelList)
        {
            // Only the first character of the enum value's name is passed to FromChar, so two
            // values whose names start with the same letter map to the same dimension.
            ImageDimension dim = ImageDimensionHelper.FromChar(dim3rd.ToString().ToCharArray()[0]);
            var range = image.Bounds.GetSize(dim);
            channelList.Clear();
            // For the channel dimension, the items come from the display settings' channel names,
            // and their count follows those settings rather than the bounds size.
            if (dim == ImageDimension.C)
            {
                var dsc = image.GetMetadata().DisplaySetting;
                for (int i = 0; i < dsc.Channels.Count; i++)
                {
                    channelList.Add(new MetadataListItem(i, dsc.Channels[i].Name));
                }
            }
            else
            {
                // For any other dimension, the items are named by dimension and index. A size of 3
                // gives the dimension name followed by 0, 1 and 2, with values 0 to 2.
                for (int i = 0; i < range; i++)
                {
                    channelList.Add(new MetadataListItem(i, dim.ToString() + i.ToString()));
                }
            }

            // Both index parameters get the same list instance, so they always offer identical
            // choices.
            metadata["IndexHorizontal"].ValueMetadata = channelList;
            metadata["IndexVertical"].ValueMetadata = channelList;
        }

        public static void CheckIndices(int indexHorizontal, int indexVertical, IImage image, ImageDimension dim3rd, FunctionBase functionBase)
        {
            // A null image and a colour image are both rejected; the type is reported as null when
            // there is no image.
            if (image == null || image.PixelType.GetIsColor())
            {
                throw ProcessingExceptionHelper.UnsupportedInputType(functionBase.Name, image != null ? image.GetType() : null);
            }

            if (dim3rd == ImageDimension.None)
            {
                throw ProcessingExceptionHelper.UnsupportedParameterValue(functionBase.Name, "Dimension3rd", dim3rd);
            }

            // Both indices are checked against the image's range along the chosen dimension. The
            // horizontal index is checked first, so if both are invalid only that one is reported.
            ImageDimensionRange check = image.Bounds.GetRange(dim3rd);

            CheckIndex("IndexHorizontal", check, indexHorizontal, functionBase);
            CheckIndex("IndexVertical", check, indexVertical, functionBase);
        }

        private static void CheckIndex(string parameterName, ImageDimensionRange input, int index, FunctionBase functionBase)
        {
            // The message is localized, with an English fallback that names the index and the
            // valid range.
            if (!input.Contains(index))
            {
                string message = Localizer.Instance.GetStringFormat("ScatterPlot_IndexOutOfRange", "The index {0} is not in the range of valid values {1}.", index, input);
                throw new ImageProcessingParameterException(parameterName, functionBase.Name, message);
            }

        }

    }
}
