/*
 * Converts working Image2d objects back into ImageDocument form. A single image becomes the first
 * 2D plane of a document, a list becomes one subblock per image with one display channel each, and
 * GetImageAccessor copies into an accessor that the caller supplies. A passed-in document is
 * reused and reinitialized only when its pixel type or size differs. GetSubblockString lists a
 * document's tiles grouped by pyramid scale and puts the text on the clipboard.
 */
namespace Zenlelio.Micro.Analyzing.Apl
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using System.Windows;
    using System.Windows.Media;
    using Zenlelio.Micro.Analyzing.Regions;
    using CyriTix;
    using CyriTix.Primitives;
    using CyriTix.View;

    public static class Image2dCollectionHelper
    {
        public static ImageDocument GetImageDocument(Image2d image)
        {
            return GetImageDocument(image, null);
        }

        /// <summary>
        /// Groups subblock indexes by the integer reciprocal of their scale and writes one line per
        /// tile with its start and size. It then appends fixed text and copies the result to the
        /// clipboard instead of returning it.
        /// </summary>
        public static void GetSubblockString(ImageDocument image)
        {
            StringBuilder strBuild = new StringBuilder();

            Dictionary<int,List<int>> scaleSubblocks = new Dictionary<int, List<int>>();

            ImageSubBlockCollection subblocks = image.GetSubblockCollection();
            for (int i = 0; i < subblocks.Count; ++i)
            {
                ImageSubBlock subblock = subblocks[i];
                // The added 0.01 absorbs floating error before truncation. Scale 0.125 gives 8.01,
                // so 8; Scale 0.3333334 gives 2.9999994 plus 0.01, so 3 rather than 2.
                int scale = (int)((1.0 / subblock.Scale) + 0.01);
                
                if (!scaleSubblocks.ContainsKey(scale))
                    scaleSubblocks[scale] = new List<int>();

                scaleSubblocks[scale].Add(i);
            }

            strBuild.AppendLine();
            strBuild.AppendFormat("Subblocks of Image {0}:", "2212013-Barcode-1_2.czi");
            strBuild.AppendLine();
            
            // Groups appear in dictionary enumeration order, which is not guaranteed to be sorted
            // by scale.
            foreach (int scale in scaleSubblocks.Keys)
            {
                strBuild.AppendFormat("Scale {0}:", scale);
                strBuild.AppendLine();
                strBuild.AppendLine();

                List<int> subIndexes = scaleSubblocks[scale];
                for (int i = 0; i < subIndexes.Count; ++i)
                {
                    int subblockIndex = subIndexes[i];
                    ImageSubBlock subblock = subblocks[subblockIndex];
                    strBuild.AppendFormat("Tile {0,2}: Start({1,4}, {2,4}) Size({3,4}, {4,4})", subblockIndex, subblock.Bounds.StartX, subblock.Bounds.StartY, subblock.Bounds.SizeX, subblock.Bounds.SizeY);
                    strBuild.AppendLine();
                }

                strBuild.AppendLine();
            }
            
            strBuild.AppendFormat(
@"
Fazit: 

Mindestens die Pyramidenstufe Scale 8, bestehend aus Tile 0 vergroessert (und versaut damit) 
die Bounds der Primaertiles (Scale 1). Die Primaertiles bekommen bei der Darstellung und bei anderen 
Zugriffen einen Rand, der zwar nachvollziehbar, jedoch mit zweifelhaftem Inhalt befuellt wird. 

Hier: Tile 14 sollte eigentlich anstatt Start(5,3) Start(0,0) besitzen, wie sicherlich vor der Pyramidenberechnung.  

Diskussion: 

- Die Primaertiles sollten die Bounds definieren. Die (kuenstliche) Pyramide darf sie nicht beeinflussen.
- Wo befindet sich der Koordinatenurspung des Pixels: Beim Messen wird das Pixel als Flaeche angenommen und links oben ist z.B. (0,0) und rechts
  unten ist (1,1). Scheint mir die bessere Konvention als Pixel == Punkt => (0,0) in der Mitte.
- Technisches Detail: Jedem Scale seine eigene Subblockliste, mindestens nach aussen (siehe Program) 

");

            string obB = strBuild.ToString();
            // The WPF Clipboard.SetText has to run on an STA thread.
            Clipboard.SetText(obB);
        }

        /// <summary>
        /// Returns null for a null image, or when the document yields no 2D accessor; in that
        /// second case a document created here is discarded.
        /// </summary>
        public static ImageDocument GetImageDocument(Image2d image, ImageDocument imageDoc)
        {
            if (image == null)
                return null;

            if (imageDoc == null)
            {
                imageDoc = new ImageDocument();
                imageDoc.Name = image.Name;
            }

            // Existing buffers are kept when type and size already match, e.g. a 512 by 512
            // document reused for another 512 by 512 image of the same pixel type. The name is set
            // only on newly created documents.
            if ((imageDoc.PixelType != image.PixelType) ||
                (imageDoc.Bounds.SizeX != image.Width)  ||
                (imageDoc.Bounds.SizeY != image.Height))
                imageDoc.Initialize(image.PixelType, new SubsetBounds(image.Width, image.Height));

            ImageAccessorCollection accessors = imageDoc.CreateAccessor().Split2d();

            if (accessors.Count < 1)
                return null;

            ImageAccessor imageAccessor = accessors[0];
            // Only the first 2D plane receives pixels, so any further planes of a reused document
            // keep their content.
            image.CopyPixelsTo(imageAccessor);

            return imageDoc;
        }
        
        /// <summary>
        /// The images that are given (up to three channels; null ones are skipped) as one document.
        /// </summary>
        public static ImageDocument GetImageDocument(Image2d image0, Image2d image1, Image2d image2, ImageDocument imageDoc)
        {
            var images = new List<Image2d>();
            foreach (Image2d image in new[] { image0, image1, image2 })
                if (image != null)
                    images.Add(image);
            return GetImageDocument(images, imageDoc);
        }

        /// <summary>
        /// Every subblock takes the first image's width, height and pixel type, so all images are
        /// expected to share them. The document's existing subblocks and channels are discarded
        /// first.
        /// </summary>
        public static ImageDocument GetImageDocument(List<Image2d> images, ImageDocument imageDoc)
        {
            if (images == null || images.Count <= 0)
                return null;

            if (imageDoc == null)
            {
                imageDoc = new ImageDocument();
                imageDoc.Name = images [0].Name;
            }

            int imagesCount = images.Count;

            Image2d image = images[0];
            int width   = image.Width;
            int height  = image.Height;
            PixelType pixelType = image.PixelType;

            // Make sure, there is a subblock for every Image2d
            ImageSubBlockCollection subblocks = imageDoc.SubBlocks;
            subblocks.Clear();
            
            // Make sure, there is a Channel for each subblock (Image2d)
            DisplaySetting displaySetting = imageDoc.Metadata.DisplaySetting;
            displaySetting.Channels.Clear();
            
            for (int i = 0; i < imagesCount; ++i)
            {
                ImageSubBlock subblock = new ImageSubBlock();
                subblocks.Add(subblock);
                
                SubsetBounds bounds = new SubsetBounds(0, 0, width, height);
                subblock.Initialize(pixelType, bounds);

                images[i].CopyPixelsToSubBlock(subblock, Int32Rect.Empty);

                // The channel index puts image i in its own channel; for example, the third image
                // gets StartC 2 with SizeC 1.
                subblock.Bounds.StartC = i;
                subblock.Bounds.SizeC = 1;
            }

            // Bounds are recomputed from the new subblocks before any channel is addressed by
            // index.
            imageDoc.RecalculateBounds();

            // Meddle with the color and the channels of ImageDocument, i.e. displaySetting
            // The Channel collection is in sync with the blocks collection
            displaySetting.MergeChannels = false;
            for (int i = 0; i < imagesCount; ++i)
            {
                displaySetting.Channels[i].Name = i.ToString();
                displaySetting.Channels[i].ColorMode = ChannelColorModes.Tints;

                // A single image is shown in white. Several images get distinct colors from
                // LabelRegions2d.GetUniqueColor offset by 33, e.g. images 0 and 1 use colors 33
                // and 34.
                if (imagesCount == 1)
                {
                    displaySetting.Channels[i].Color = Color.FromRgb(255, 255, 255);
                }
                else
                {
                    displaySetting.Channels[i].Color = LabelRegions2d.GetUniqueColor(i + 33);
                }

                if (i == 0)
                    displaySetting.SelectedChannel = displaySetting.Channels[0];
            }

            return imageDoc;
        }

        /// <summary>
        /// Copies into the caller's accessor and returns it. A null image returns null, and a size
        /// mismatch throws before any pixel is copied.
        /// </summary>
        internal static ImageAccessor GetImageAccessor(Image2d image, ImageAccessor imageAccessor)
        {
            if (image == null)
                return null;

            if (imageAccessor.Bounds.SizeX != image.Width || imageAccessor.Bounds.SizeY != image.Height)
                throw new InvalidOperationException("ImageAccessor and Image2d should be of same size !");

            image.CopyPixelsTo(imageAccessor);
            return imageAccessor;
        }
    }
}
