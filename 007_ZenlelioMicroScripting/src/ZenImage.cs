/*
 * Wraps an ImageDocument so scripts can create, load, save, clone and edit images. It keeps three
 * lazily built script-facing views of the document: metadata, display settings and graphics.
 * Nearly every public member first replaces a null core with an empty ImageDocument, so calls on
 * an unloaded wrapper act on a blank image instead of failing. Pixel copies, sub-images, and
 * channel or scene assembly build subsets or copy sub-blocks into the core, then recalculate its
 * bounds and mark it modified. Loading and burn-in start asynchronous work and block on the shared
 * finishedEvent while pumping the dispatcher, so only one such wait can run at a time. The
 * graphics collection and the document's graphic layers notify each other, and a flag stops each
 * side from reacting to its own echo.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security.Policy;
using System.Threading;
using System.Windows;
using System.Windows.Media;
using Zenlelio.Micro.Application;
using CyriTix;
using CyriTix.View;
using Zenlelio.Micro.Metadata;
using Zenlelio.Micro.Processing;
using Zenlelio.Micro.Scripting.Core;
using Zenlelio.Micro.Scripting.Enumerations;
using Zenlelio.Micro.Graphics;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Scripting
{
    /// <summary>
    /// Class <c>ZenImage</c> provides access to a image document core ZenDocument.
    /// </summary>
    public class ZenImage : ZenDocument
    {


        /// <summary>
        /// Built on first access of Metadata for the core present at that moment; ResetCore clears
        /// it so the next access wraps the current core.
        /// </summary>
        private ZenImageMetadata metadata;

        /// <summary>
        /// Script-side mirror of the document's layer elements plus ROI graphics. It is built on
        /// first access of Graphics and cleared by ResetCore.
        /// </summary>
        private ZenGraphics graphics;

        /// <summary>
        /// Created on first access of DisplaySetting; its PropertyChanged event marks the document
        /// modified.
        /// </summary>
        private ZenDisplaySetting displaySetting;

        /// <summary>
        /// Signalled by the pyramid and burn-in completion handlers. LoadCore and BurnInGraphics
        /// each create it, poll it and then set it back to null, so the two must not overlap.
        /// </summary>
        private ManualResetEvent finishedEvent;

        /// <summary>
        /// True while layer changes come from outside the scripting collection.
        /// OnScriptingGraphicsCollectionChanged sets it false while it writes into the layers, so
        /// OnGUIGraphicsCollectionChanged ignores those echoed events.
        /// </summary>
        bool isGUIGraphicsCollectionChanged = true;
        /// <summary>
        /// Default constructor.
        /// </summary>
        public ZenImage():
            base()
        {
            // Starts with an empty ImageDocument and leaves the file name unset.
            document = new ImageDocument();
        }

        /// <summary>
        /// Same as the default constructor, but gives the empty document a name.
        /// </summary>
        public ZenImage(string name) :
            base()
        {
            document = new ImageDocument();
            document.Name = name;
        }

        /// <summary>
        /// Creates a single-plane Gray8 image of width by height pixels, with no Z, T or C extent
        /// beyond one.
        /// </summary>
        public ZenImage(int width, int height) :
            base()
        {
            this.document = CreateImage(ZenPixelType.Gray8, width, height, 1, 1, 1);
            // Copies the new document's file name so the wrapper's fileName agrees with its core.
            this.fileName = document.FileName;
        }

        /// <summary>
        /// Single-plane image of the chosen pixel type. The ZenPixelType name must also exist in
        /// PixelType, or Enum.Parse in CreateImage throws.
        /// </summary>
        public ZenImage(int width, int height, ZenPixelType pixelType) :
            base()
        {
            this.document = CreateImage(pixelType, width, height, 1, 1, 1);
            this.fileName = document.FileName;
        }

        /// <summary>
        /// A Z, T or C size of 1 or less leaves that dimension unset in CreateImage. For example,
        /// (256, 256, type, 10, 1, 3) yields ten Z planes and three channels at a single time
        /// point.
        /// </summary>
        public ZenImage(int width, int height, ZenPixelType pixelType, int zSlices, int timeSlices, int channels) :
            base()
        {
            this.document = CreateImage(pixelType, width, height, zSlices, timeSlices, channels);
            this.fileName = document.FileName;
        }

        /// <summary>
        /// Wraps the given document itself, so edits made through this wrapper act on that same
        /// document.
        /// </summary>
        public ZenImage(CyriTix.ImageDocument imageDocument)
            : base()
        {
            document = imageDocument;
            this.fileName = base.document.FileName;
        }
        /// <summary>
        /// Provides access to the zen document core of type <c>ImageDocument</c>.
        /// </summary>
        [ComVisible(false), EditorBrowsable(EditorBrowsableState.Advanced)]
        public new ImageDocument Core
        {
            get
            {
                // The "as" cast yields null when the base core is not an ImageDocument; the null
                // checks throughout then treat the image as unloaded.
                return base.Core as ImageDocument;
            }
            set
            {
                base.Core = value;
            }
        }
        /// <summary>
        /// Provides access to the image bounds as <c>ZenBounds</c>.
        /// </summary>
        public ZenBounds Bounds
        {
            get
            {
                // Creates a fresh ZenBounds on every call, after making sure a core exists.
                if (this.Core == null)
                {
                    document = new ImageDocument(); 
                }
                return new ZenBounds(this);
            }
        }

        public bool HasPyramid
        {
            get
            {
                // A pyramid means sub-blocks at more than one scale level. A single-resolution
                // image or a null core reports false.
                if (this.Core != null && this.Core.SubBlocks.Scales.Length > 1)
                {
                    return true;
                }
                return false;
            }
        }
        /// <summary>
        /// Provides access to the image metadata container <c>ZenImageMetadata</c>.
        /// </summary>
        public ZenImageMetadata Metadata
        {
            get
            {
                if (this.Core == null)
                {
                    document = new ImageDocument(); ;
                }
                // The wrapper is created once and then reused until ResetCore clears the field.
                if (this.metadata == null)
                {
                    this.metadata = new ZenImageMetadata(Core);
                }
                return this.metadata;
            }
        }
       
        /// <summary>
        /// Save the current image document under the specified filename in CZI file format using lossless compression.
        /// </summary>
        /// <param name="fileName">The path to the newly created image document.</param>
        /// <param name="compressionQuality">The compression quality for a lossy compression.</param>
        /// <returns>True, if the image document was successfully saved</returns>
        public bool Save(string fileName, int compressionQuality)
        {
            // Delegates with Compressed mode. Quality is range-checked here but is applied only by
            // the lossy and reusable modes.
            return this.Save(fileName, compressionQuality, ZenSaveCompressionMode.Compressed);
        }
        /// <summary>
        /// Save the current image document under the specified filename in CZI file format using the specified compression method.
        /// </summary>
        /// <param name="fileName">The path to the newly created image document.</param>
        /// <param name="compressionQuality">The compression quality for a lossy compression.</param>
        /// <param name="compressionMode">The compression method.</param>
        /// <returns>True, if the image document was successfully saved</returns>
        public bool Save(string fileName, int compressionQuality, ZenSaveCompressionMode compressionMode)
        {
            // A missing or disposed document returns false instead of throwing, and nothing is
            // written.
            if (this.document == null ||
                this.document.IsDisposed)
            {
                return false;
            }
            // Quality outside 0 to 100 throws before anything is written, even for modes that
            // ignore quality.
            if (!double.IsNaN(compressionQuality))
            {
                if (compressionQuality < 0 || compressionQuality > 100)
                {
                    throw new ArgumentOutOfRangeException("compressionQuality", "Compression quality must be between 0 and 100.");
                }
            }

            ImageSavingOptions options = new ImageSavingOptions();
            // XML metadata is embedded. RememberFileName lets the document adopt the new path,
            // which is read back after SaveAs.
            options.AddXmlMetadata = true;
            options.RememberFileName = true;
            // Maps the mode by enum name, so every ZenSaveCompressionMode name must exist in
            // SaveCompressionMode; an unmatched name makes Enum.Parse throw ArgumentException.
            options.CompressionMode = (SaveCompressionMode)Enum.Parse(typeof(SaveCompressionMode), compressionMode.ToString()); ;
            // Only the lossy and reusable modes take the quality value, and both use the JpgXr
            // method; every other mode ignores compressionQuality.
            if ((options.CompressionMode == SaveCompressionMode.LossyCompressed) ||
                (options.CompressionMode == SaveCompressionMode.ReusableCompressed))
            {
                options.Quality = compressionQuality;
                options.CompressionMethod = "JpgXr";
            }

            // Save image document
            this.Core.Save(fileName, options);
            // Refreshes the cached file name so the wrapper reports the path it was just saved to.
            if (this.document != null)
            {
                this.fileName = this.document.FileName;
            }
            return true;
        }

        /// <summary>
        /// Lets a wrapper be passed wherever an ImageDocument is expected. A null wrapper throws
        /// NullReferenceException because Core is read on it.
        /// </summary>
        public static implicit operator CyriTix.ImageDocument(ZenImage image)
        {
            return image.Core;
        }

        ///<summary>
        ///Creates a sub-image of this image with the specified dimensions.
        ///</summary>
        ///<param name="subsetString">Such as "C(0)|Z(0-5)".</param>
        ///<returns>Returns the generated subimage.</returns>
        public ZenImage CreateSubImage(string subsetString)
        {
            return ZenWrapperCore.Instance.Processing.Utilities.CreateSubset(this, subsetString, false);
        }

        public ZenImage CreateScaledImage(double scale)
        {
            // Wraps the document that CreateReducedCZI builds from this core at the given scale as
            // a new image.
            return new ZenImage(DocumentContainerArea.CreateReducedCZI(Core, scale));
        }
        ///<summary>
        ///Copies the pixels of a image selection to a byte array.
        ///</summary>
        ///<param name="subsetString">Such as "C(0)|Z(0-5)".</param>
        ///<returns>Returns the byte array.</returns>
        public byte[] CopyPixelsToArray(string subsetString, ZenPixelType pixelType)
        {
            // Builds the subset image first, so the array covers only the selected planes and is
            // sized for the subset rather than the whole image.
            ZenImage image = CreateSubImage(subsetString);
            return image.CopyPixelsToArray(pixelType);
        }

        public byte[] CopyPixelsToArray(ZenPixelType pixelType)
        {
            if (this.Core == null)
            {
                document = new ImageDocument();
            }
            // Name-based enum mapping, as in Save; a ZenPixelType name missing from PixelType
            // throws.
            PixelType type = (PixelType)Enum.Parse(typeof(PixelType), pixelType.ToString());
            // Size is bytes per pixel times the pixel count over all dimensions. For example, 2
            // bytes per pixel with 512 x 512 x 3 channels gives 1572864 bytes.
            long allocationSize = PixelHelper.GetBytesPerPixel(type) * this.Core.Bounds.GetTotalSize();
            var pixelBytes = new byte[allocationSize];

            var imageAccessor = this.Core.CreateAccessor();
            // The accessor fills the whole array with the image's pixels in the requested pixel
            // type.
            imageAccessor.CopyPixelsToArray(pixelBytes, type);

            return pixelBytes;
        }

        ///<summary>
        ///Copies a byte array to a image selection.
        ///</summary>
        ///<param name="subsetString">Such as "C(0)|Z(0-5)".</param>
        public void CopyPixelsFromArray(ref byte[] pixels, string subsetString, ZenPixelType pixelType)
        {
            // The array is written into a subset image, and FuseSubset2In then merges that subset
            // back into this image. The array length must therefore match the subset's size, not
            // the whole image's size.
            ZenImage image = CreateSubImage(subsetString);
            image.CopyPixelsFromArray(ref pixels, pixelType);
            ZenProcessing.ProcessingCore.FuseSubset2In(this.Core, image.Core, subsetString, true);
        }

        public void CopyPixelsFromArray(ref byte[] pixels, ZenPixelType pixelType)
        {
            if (this.Core == null)
            {
                document = new ImageDocument();
            }
            PixelType type = (PixelType)Enum.Parse(typeof(PixelType), pixelType.ToString());
            long allocationSize = PixelHelper.GetBytesPerPixel(type) * this.Core.Bounds.GetTotalSize();
            // The length must equal bytes per pixel times the total pixel count exactly; otherwise
            // ApplicationException is thrown and no pixels change.
            if (allocationSize != pixels.Length)
            {
                throw new ApplicationException("CopyPixelsFromArray: Passed byte array has incorrect size");
            }

            var imageAccessor = this.Core.CreateAccessor();
            imageAccessor.CopyPixelsFromArray(pixels, type);
        }

        public bool SetChannelName(int channelIndex, string channelName)
        {
            if (this.Core == null)
            {
                document = new ImageDocument();
            }
            // Channel names are kept in the display setting's channel collection.
            CyriTix.View.ChannelSettingCollection channelSetting = this.Core.Metadata.DisplaySetting.Channels;
            // Only an index below the channel count is accepted; a larger index returns false and
            // changes nothing.
            if (channelSetting.Count > channelIndex)
            {
                channelSetting[channelIndex].Name = channelName;
                channelSetting[channelIndex].ShortName = null;
                // Marks the document modified so the rename counts as an unsaved change.
                this.Core.SetModified();
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Forces SingleColor mode before assigning the colour. An index at or beyond the channel
        /// count returns false and changes nothing.
        /// </summary>
        public bool SetChannelColor(int channelIndex, ZenColor color)
        {
            if (this.Core == null)
            {
                document = new ImageDocument();
            }
            // Takes the WPF colour held by the ZenColor wrapper.
            System.Windows.Media.Color micColor = color.Core;
            CyriTix.View.ChannelSettingCollection channelSetting = this.Core.Metadata.DisplaySetting.Channels;
            if (channelSetting.Count > channelIndex)
            {
                channelSetting[channelIndex].ColorMode = CyriTix.View.ChannelColorModes.SingleColor;
                channelSetting[channelIndex].Color = micColor;
                this.Core.SetModified();
                return true;
            }
            else
            {
                return false;
            }
        }

        public bool SetChannelColor(int channelIndex, byte r, byte g, byte b)
        {
            if (this.Core == null)
            {
                document = new ImageDocument();
            }
            CyriTix.View.ChannelSettingCollection channelSetting = this.Core.Metadata.DisplaySetting.Channels;
            if (channelSetting.Count > channelIndex)
            {
                channelSetting[channelIndex].ColorMode = CyriTix.View.ChannelColorModes.SingleColor;
                channelSetting[channelIndex].Color = System.Windows.Media.Color.FromRgb(r, g, b);
                this.Core.SetModified();
                return true;
            }
            else
            {
                return false;
            }
        }

        public bool SetChannelColor(int channelIndex, int r, int g, int b)
        {
            if (this.Core == null)
            {
                document = new ImageDocument();
            }
            CyriTix.View.ChannelSettingCollection channelSetting = this.Core.Metadata.DisplaySetting.Channels;
            if (channelSetting.Count > channelIndex)
            {
                channelSetting[channelIndex].ColorMode = CyriTix.View.ChannelColorModes.SingleColor;
                // Each int passes through byte.Parse of its decimal text. Values 0 to 255 map
                // directly; any other value throws instead of being clamped or wrapped.
                channelSetting[channelIndex].Color = System.Windows.Media.Color.FromRgb(byte.Parse(r.ToString()), byte.Parse(g.ToString()), byte.Parse(b.ToString()));
                this.Core.SetModified();
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Initializes a new document from this one with the recipe, metadata, attachments, texts
        /// and timestamps selected by the flags, then wraps it as a separate image.
        /// </summary>
        public ZenImage Clone()
        {
            if (this.Core == null)
            {
                document = new ImageDocument();
            }
            CyriTix.ImageDocument clonedImage = new CyriTix.ImageDocument();
            clonedImage.InitializeFrom(Core, ImageInitializeModes.Recipe | ImageInitializeModes.Metadata |
                ImageInitializeModes.Attachments | ImageInitializeModes.Texts | ImageInitializeModes.Timestamps);
            return new ZenImage(clonedImage);
        }

        public bool AddSubImage(ZenImage referenceImage, int timeIndex, int channelIndex, int zIndex)
        {
            if (this.Core == null)
            {
                document = new ImageDocument();
            }
            // A missing reference, or one without a core, throws before any sub-block is touched.
            if (referenceImage == null || referenceImage.Core == null)
            {
                throw new ApplicationException("No reference image loaded.");
            }
            ImageSubBlockCollection subBlocks = this.Core.SubBlocks;
            if (referenceImage.Core != null && referenceImage.Core.SubBlocks.Count > 0)
            {
                // Every sub-block of the reference is copied, and only its C, T and Z starts are
                // overwritten. For example, a reference of four tiles added at (2, 1, 5) gives
                // four new blocks, each with StartT 2, StartC 1 and StartZ 5.
                int subBlockCount = referenceImage.Core.SubBlocks.Count;
                for (int i = 0; i < subBlockCount; i++)
                {
                    var subBlock = new ImageSubBlock();
                    ImageSubBlock subBlockImage = referenceImage.Core.SubBlocks[i];
                    subBlock.InitializeFrom(subBlockImage, ImageSubBlockInitializeModes.DataPointingBitmap | ImageSubBlockInitializeModes.DisplaySetting | ImageSubBlockInitializeModes.Layers);
                    subBlock.Bounds.StartC = channelIndex;
                    subBlock.Bounds.StartT = timeIndex;
                    subBlock.Bounds.StartZ = zIndex;
                    subBlocks.Add(subBlock);
                }
                // Bounds are recalculated so the document's extent covers the added blocks before
                // channel settings are changed.
                this.Core.RecalculateBounds();

                // The name comes from the reference channel of its first sub-block. Display
                // settings are then merged by name, with colours included.
                int referenceImageChannelNumber = referenceImage.Core.SubBlocks[0].Bounds.StartC;
                SetChannelName(channelIndex, referenceImage.DisplaySetting.Core.Channels[referenceImageChannelNumber].Name);
                SetDisplaySetting(referenceImage.DisplaySetting, true);

                this.Core.SetModified();
                return true;
            }
            else
            {
                // A reference without sub-blocks returns false, and this image's sub-blocks stay
                // as they were.
                return false;
            }
        }

        /// <summary>
        /// Removes every sub-block, so all pixel planes go; metadata and display settings are not
        /// touched here.
        /// </summary>
        public void ClearChannels()
        {
            if (this.Core == null)
            {
                document = new ImageDocument();
            }
            ImageDocument imageDocument = this.Core;
            if (imageDocument != null)
            {
                imageDocument.SubBlocks.Clear();
            }
        }

        public void AddChannel(ZenImage referenceImage)
        {
            if (referenceImage == null || referenceImage.Core == null)
            {
                throw new ApplicationException("No reference image loaded.");
            }
            // Uses the name of the reference's first channel.
            this.AddChannel(referenceImage, referenceImage.Core.Metadata.DisplaySetting.Channels[0].Name);
        }

        public void AddChannel(ZenImage referenceImage, string channelName)
        {
            if (referenceImage == null || referenceImage.Core == null)
            {
                throw new ApplicationException("No reference image loaded.");
            }
            // Only single-channel references are accepted; a multichannel one throws before this
            // image is changed.
            if (referenceImage.Core.Bounds.IsMultiChannel)
            {
                throw new ApplicationException("No multichannel image can be processed");
            }
            if (this.Core == null)
            {
                document = new ImageDocument();
            }
            ImageDocument targetDocument = this.Core;
            // The reference is cloned and turned back into a document by the implicit operator.
            // The new name is therefore set on the clone's channel setting rather than on the
            // reference's own.
            ImageDocument referenceDocument = (ImageDocument)referenceImage.Clone();
            ChannelSetting channelSetting = referenceDocument.Metadata.DisplaySetting.Channels[0];
            channelSetting.Name = channelName;
            // The new channel goes after the existing ones: an empty target gets index 0,
            // otherwise the current SizeC. For example, a two-channel target places the new blocks
            // at StartC 2.
            int newChannelIndex = 0;
            ImageSubBlockCollection subBlocks = targetDocument.SubBlocks;

            if (referenceDocument.SubBlocks.Count > 0)
            {
                if (subBlocks.Count > 0)
                {
                    newChannelIndex = targetDocument.Bounds.SizeC;
                }
                // If the target has no valid C dimension yet, every existing block is marked as
                // having one. Its blocks then count as channel 0, and SizeC is meaningful for the
                // next step.
                if (!subBlocks.Bounds.ValidC)
                {
                    foreach (ImageSubBlock subBlock in subBlocks)
                    {
                        subBlock.Bounds.ValidC = true;
                    }
                    targetDocument.RecalculateBounds();
                }
                foreach (ImageSubBlock referenceSubBlock in referenceDocument.SubBlocks)
                {
                    ImageSubBlock newSubBlock = new ImageSubBlock();
                    newSubBlock.InitializeFrom(referenceSubBlock, ImageSubBlockInitializeModes.DataPointingBitmap | ImageSubBlockInitializeModes.DisplaySetting | ImageSubBlockInitializeModes.Layers);
                    newSubBlock.Bounds.StartC = newChannelIndex;
                    subBlocks.Add(newSubBlock);
                }
                // Recalculating bounds and validities grows SizeC to include the new channel
                // before the channel list is read at newChannelIndex.
                targetDocument.RecalculateBounds();
                targetDocument.Bounds.UpdateValidities();
                ImageAccessor imageAccessor = targetDocument.CreateAccessor();
                // Takes the channel Id from the dimension metadata so the display entry matches
                // the channel it describes.
                channelSetting.Id = imageAccessor.Metadata.Information.Image.Dimensions.Channels[newChannelIndex].Id;
                targetDocument.Metadata.DisplaySetting.Channels[newChannelIndex] = channelSetting;
                this.Core.SetModified();
            }
        }

        /// <summary>
        /// Places the reference's first sub-block as a tile in a grid of reference-sized cells. For
        /// example, a 512 x 512 reference at (2, 1) starts at X 1024, Y 512. Other sub-blocks of
        /// the reference are not used.
        /// </summary>
        public void AddScene(ZenImage referenceImage, int xIndex, int yIndex)
        {
            if (referenceImage == null || referenceImage.Core == null)
            {
                throw new ApplicationException("No reference image loaded.");
            }
            if (referenceImage.Core.SubBlocks.Count == 0)
            {
                throw new ApplicationException("No multichannel image loaded");
            }
            if (this.Core == null)
            {
                document = new ImageDocument();
            }
            ImageSubBlockCollection subBlocks = this.Core.SubBlocks;
            var subBlock = new ImageSubBlock();
            subBlock.InitializeFrom(referenceImage.Core.SubBlocks[0], ImageSubBlockInitializeModes.DataPointingBitmap | ImageSubBlockInitializeModes.DisplaySetting | ImageSubBlockInitializeModes.Layers);
            subBlock.Bounds.StartX = xIndex * referenceImage.Core.Bounds.SizeX;
            subBlock.Bounds.SizeX = referenceImage.Core.Bounds.SizeX;
            subBlock.Bounds.StartY = yIndex * referenceImage.Core.Bounds.SizeY;
            subBlock.Bounds.SizeY = referenceImage.Core.Bounds.SizeY;
            subBlocks.Add(subBlock);
            // Recalculating bounds and validities lets the document's extent grow to include the
            // new tile.
            this.Core.RecalculateBounds();
            this.Core.Bounds.UpdateValidities();
            this.Core.SetModified();
        }
        
        /// <summary>
        /// Load an image from file.
        /// </summary>
        /// <param name="fileName">The path to the source image.</param>
        protected override void LoadCore(string fileName)
        {
            // Opens into a fresh document, so this wrapper keeps its current document until
            // loading has finished. If CanOpen rejects the file, nothing changes.
            ImageDocument newImageDocument = new ImageDocument();
            if (newImageDocument.CanOpen(fileName))
            {
                // The pyramid handler reports completion through PyramidImageCompleted, whose
                // handler sets finishedEvent.
                ScriptingPyramidHandler pyramidHandler = new ScriptingPyramidHandler();
                pyramidHandler.PyramidImageCompleted += OnScriptingPyramidHandlerCompleted;
                ManualResetEvent loadFinishedEvent = null;
                try
                {
                    pyramidHandler.AttachTo(newImageDocument);

                    // The event is created before Open so the completion handler always has an event
                    // to set.
                    finishedEvent = new ManualResetEvent(false);
                    loadFinishedEvent = finishedEvent;
                    finishedEvent.Reset();
                    newImageDocument.Open(fileName);

                    // Polls every 10 ms and pumps the dispatcher so queued work on this thread,
                    // including the completion, can run. The loop ends only once the event is set.
                    while (finishedEvent.WaitOne(10) != true)
                    {
                        DispatcherHelper.DoEvents();
                    }

                    // The handler is unsubscribed before the pyramid handler is disposed, and the new
                    // document is adopted only after loading completes.
                    this.document = newImageDocument;
                }
                finally
                {
                    pyramidHandler.PyramidImageCompleted -= OnScriptingPyramidHandlerCompleted;
                    finishedEvent = null;
                    if (loadFinishedEvent != null)
                    {
                        loadFinishedEvent.Dispose();
                    }
                    pyramidHandler.Dispose();
                }
            }
        }
        /// <summary>
        /// Close the document.
        /// </summary>
        protected override void CloseCore()
        {
            // Removes this wrapper from the application's document list, closes the core, and then
            // installs an empty document so later calls see a non-null core.
            ZenWrapperCore.Instance.Application.Documents.Remove(this, false);
            //This will close the document and clears the bounds property and image data.
            this.document.Close();
            //No reopening can be implemented by creating a new image document.
            this.document = new ImageDocument();
        }
        /// <summary>
        /// Reset the imager document.
        /// </summary>
        protected override void ResetCore()
        {
            // Reset Core
            if(this.graphics != null)
            {
                // Unsubscribing stops the old collection from writing into the document. Graphics
                // and metadata are rebuilt on their next access.
                this.graphics.CollectionChanged -= OnScriptingGraphicsCollectionChanged;
            }
            this.graphics = null;
            if (this.displaySetting != null)
            {
                this.displaySetting.PropertyChanged -= OnDisplaySettingPropertyChanged;
            }
            this.displaySetting = null;
            this.metadata = null;            
        }

        private void OnScriptingPyramidHandlerCompleted(object sender, PyramidImageFinishedEventArgs e)
        {
            // Releases the wait loop in LoadCore.
            this.finishedEvent.Set();
        }

        private ImageDocument CreateImage(ZenPixelType pixelType, int sizeX, int sizeY, int sizeZ, int sizeT, int sizeC)
        {
            // Same name-based mapping from ZenPixelType to PixelType.
            PixelType pixType = (PixelType)Enum.Parse(typeof(PixelType), pixelType.ToString());
            SubsetBounds bounds = new SubsetBounds();
            bounds.SizeX = sizeX;
            bounds.SizeY = sizeY;
            // Z, T and C sizes are assigned only when above 1; otherwise that property keeps the
            // SubsetBounds default.
            if (sizeZ > 1)
            {
                bounds.SizeZ = sizeZ;
            }
            if (sizeT > 1)
            {
                bounds.SizeT = sizeT; ;
            }
            if (sizeC > 1)
            {
                bounds.SizeC = sizeC;
            }
            ImageDocument image = new ImageDocument(pixType, bounds);
            // Pixel type and component bit count are written to the image information and to every
            // channel so the metadata agrees with the pixel format.
            image.Metadata.Information.Image.PixelType = pixType;
            int componentBitCount = PixelHelper.GetComponentBitCount(pixType);
            image.Metadata.Information.Image.ComponentBitCount = componentBitCount;
            foreach (DimensionChannelMetadata channel in image.Metadata.Information.Image.Dimensions.Channels)
            {
                channel.PixelType = pixType;
                channel.ComponentBitCount = componentBitCount;
            }
            // Returns a wrapper, which the implicit operator converts back to its document, so the
            // caller receives the image built above.
            return new ZenImage(image);
        }

        public ZenGraphics Graphics
        {
            get
            {
                // Built once and cached. It holds the elements of every layer plus the ROI
                // graphics from the provider's ReadROIGraphics request; a null reply adds none.
                if (this.graphics == null)
                {
                    if (this.Core == null)
                    {
                        document = new ImageDocument();
                    }
                    ZenGraphics addedScriptingGraphics = new ZenGraphics();
                    foreach (GraphicElement addedMicGraphic in this.Core.Metadata.Layers.GetAllElements())
                    {
                        addedScriptingGraphics.Add(new ZenGraphic(addedMicGraphic));
                    }

                    InteractiveScriptingRequest request = new InteractiveScriptingRequest(string.Empty, "ReadROIGraphics", new object[] { this });
                    InteractiveScriptingProvider.Instance.ProcessRequest(request);
                    if (request.ReturnValue != null)
                    {
                        foreach (ZenGraphic zenRectangleGraphic in (ZenGraphics)request.ReturnValue)
                        {
                            addedScriptingGraphics.Add(zenRectangleGraphic);
                        }
                    }
                    this.graphics = addedScriptingGraphics;
                    // Two-way link: adds and removes in the scripting collection are pushed into
                    // the layers, and element changes in the layers present now trigger a rebuild.
                    this.graphics.CollectionChanged += OnScriptingGraphicsCollectionChanged;
                    foreach (GraphicLayer gLayer in this.Core.Metadata.Layers)
                    {
                        gLayer.Elements.CollectionChanged -= OnGUIGraphicsCollectionChanged;
                        gLayer.Elements.CollectionChanged += OnGUIGraphicsCollectionChanged;
                    }
                }
                return this.graphics;
            }
            set
            {
                if (this.graphics != null)
                {
                    this.graphics.CollectionChanged -= OnScriptingGraphicsCollectionChanged;
                }
                this.graphics = value;
                // A Reset clears every layer in the core and inserts the new collection's items.
                // The handler is attached afterwards so later adds and removes propagate.
                OnScriptingGraphicsCollectionChanged(value, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
                this.graphics.CollectionChanged += OnScriptingGraphicsCollectionChanged;
            }
        }
        /// <summary>
        /// Inserts a default scalebar into the image
        /// </summary>
        /// <returns>The inserted ZenScaleBarGraphic</returns>
        public ZenScaleBarGraphic InsertDefaultScaleBarGraphic()
        {
            if (this.Core == null)
            {
                document = new ImageDocument();
            }
            // Asks the interactive provider first. If it returns a scale bar, that graphic is
            // inserted and returned, and the fallback below is skipped.
            InteractiveScriptingRequest request = new InteractiveScriptingRequest(string.Empty, "InsertScaleBarGraphics", new object[] { this});
            InteractiveScriptingProvider.Instance.ProcessRequest(request);
            this.Core.SetModified();
            if (request.ReturnValue != null)
            {
                ZenScaleBarGraphic createdGraphic = request.ReturnValue as ZenScaleBarGraphic;
                this.InsertGraphic(createdGraphic);
                this.Core.SetModified();
                return createdGraphic;
            }
            
            // Fallback: the bar is sized and placed from the image ROI and scaling.
            ScaleBarGraphics scaleBarGraphic = new ScaleBarGraphics();

            CyriTix.SubsetBounds bounds = this.Core.Bounds;
            System.Windows.Int32Rect rect = bounds.GetRoi();
            double imageWidth = rect.Width;
            double imageHeight = rect.Height;
            double dimHandle = imageHeight;
            scaleBarGraphic.Scaling = this.Core.GetScaling();
            // Targets one tenth of the image width, turned into a bar length using the image
            // scaling.
            scaleBarGraphic.ComputeScaleBarLength(imageWidth / 10.0);
            // The right end sits at 97 % of the width and both ends at 97 % of the height. For a
            // 1000 x 800 ROI at the origin, X2 is 970, Y1 and Y2 are 776, and X1 is 970 minus the
            // length.
            scaleBarGraphic.X1 = rect.X + (imageWidth / 100.0) * 97 - scaleBarGraphic.Length;
            scaleBarGraphic.Y1 = rect.Y + (imageHeight / 100.0) * 97;
            scaleBarGraphic.X2 = rect.X + (imageWidth / 100.0) * 97;
            scaleBarGraphic.Y2 = rect.Y + (imageHeight / 100.0) * 97;
            // Font is 2 % of the height, rounded, and at least 4; the stroke is height / 300 and
            // at least 1. For a height of 800 this gives font 16 and stroke about 2.67.
            scaleBarGraphic.FontSize = Math.Round(dimHandle / 100.0 * 2) < 4 ? 4 : Math.Round(dimHandle / 100.0 * 2);
            scaleBarGraphic.StrokeThickness = dimHandle / 300.0 < 1 ? 1 : dimHandle / 300.0;
            var zenScaleBarGraphic = new ZenScaleBarGraphic(scaleBarGraphic);
            // InsertGraphic files the bar into the core according to its usage.
            this.InsertGraphic(zenScaleBarGraphic);
            this.Core.SetModified();

            return zenScaleBarGraphic;
        }

        public ZenImage BurnInGraphics()
        {
            if (this.Core == null)
            {
                document = new ImageDocument();
            }
            // Burn-in shares finishedEvent with LoadCore and waits on it the same way.
            finishedEvent = new ManualResetEvent(false);
            ManualResetEvent burnInFinishedEvent = finishedEvent;
            finishedEvent.Reset();
            ImageDocument burnedInOutputImageDocument = new ImageDocument();

            var burnInProcessing = new BurnInAnnotation();

            try
            {

                burnInProcessing.Input = Core;
                burnInProcessing.Output = burnedInOutputImageDocument;
                burnInProcessing.PixelType = Core.PixelType;
                // The display setting is passed so the output pixels follow the current channel
                // display.
                burnInProcessing.DisplaySetting = Core.Metadata.DisplaySetting;

                burnInProcessing.Completed += BurnInAnnotation_Completed;
                // ExecuteAsync returns at once; the loop below waits until
                // BurnInAnnotation_Completed sets the event.
                burnInProcessing.ExecuteAsync();

                while (finishedEvent.WaitOne(10) != true)
                {
                    DispatcherHelper.DoEvents();
                }

                // Cancellation is rethrown as OperationCanceledException and any other error as
                // Exception, both wrapping LastError.
                if (burnInProcessing.LastError != null)
                {
                    if (typeof(OperationCanceledException).IsInstanceOfType(burnInProcessing.LastError))
                    {
                        throw new OperationCanceledException(burnInProcessing.LastError.Message, burnInProcessing.LastError);
                    }
                    else
                    {
                        throw new Exception(burnInProcessing.LastError.Message, burnInProcessing.LastError);
                    }
                }
                if (burnedInOutputImageDocument != null)
                {
                    // The annotations are now part of the pixels, so their elements are cleared
                    // from the output's layers.
                    RemoveGraphicLayers(burnedInOutputImageDocument);
                    burnedInOutputImageDocument.SetModified();
                }
                return new ZenImage(burnedInOutputImageDocument);
            }
            finally
            {
                // Disposing in finally releases the processing even when an error is rethrown.
                burnInProcessing.Dispose();
                finishedEvent = null;
                burnInFinishedEvent.Dispose();
            }
        }
        public ZenImage[] CopyRois()
        {
            if (this.Core == null)
            {
                document = new ImageDocument();
            }
            ZenGraphics scrRois = new ZenGraphics();
            // Only rectangle graphics with the regions-of-interest usage are turned into crops.
            foreach (ZenGraphic graph in this.Graphics)
            {
                if (graph.Usage == GraphicLayerUsage.RegionsOfInterest && graph.Core is RectangleGraphics)
                {
                    scrRois.Add(graph);
                }
            }
            ZenImage[] roiImages = new ZenImage[scrRois.Count];
            int roiCount = 0;
            foreach (ZenGraphic roi in scrRois)
            {
                // Graphic bounds are truncated to integers. For example, Left 10.7 and Width 100.4
                // become X 10 and Width 100.
                System.Windows.Int32Rect rectCorrIntersected = new Int32Rect((int)roi.Bounds.Left, (int)roi.Bounds.Top, (int)roi.Bounds.Width, (int)roi.Bounds.Height);
                System.Windows.Int32Rect originalRect = new System.Windows.Int32Rect(Core.Bounds.StartX, Core.Bounds.StartY, Core.Bounds.SizeX, Core.Bounds.SizeY);
                rectCorrIntersected = Int32RectExtensions.Intersect(rectCorrIntersected, originalRect);

                // Subset ranges are inclusive, so X 10 with Width 100 becomes X(10-109). The
                // returned array follows the order of the ROIs in Graphics.
                var reductionString = $"X({rectCorrIntersected.X}-{(rectCorrIntersected.X + rectCorrIntersected.Width - 1)})|Y({rectCorrIntersected.Y}-{(rectCorrIntersected.Y + rectCorrIntersected.Height - 1)})";
                ZenImage newimg = ZenWrapperCore.Instance.Processing.Utilities.CreateSubset(this,reductionString);
                roiImages[roiCount] = newimg;
                roiCount++;
            }

            return roiImages;
        }

        /// <summary>
        /// Unsubscribes itself, then releases BurnInGraphics' wait if a wait is in progress.
        /// </summary>
        private void BurnInAnnotation_Completed(object sender, FunctionCompletedEventArgs e)
        {
            BurnInAnnotation ba = sender as BurnInAnnotation;
            if (ba != null)
            {
                ba.Completed -= this.BurnInAnnotation_Completed;
            }
            if (this.finishedEvent != null)
            {
                this.finishedEvent.Set();
            }
        }
        private void OnScriptingGraphicsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // The flag is lowered around each write into the layers so the layer events this
            // raises do not rebuild the scripting collection mid-update.
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    this.isGUIGraphicsCollectionChanged = false;
                    InsertGraphics(e.NewItems);
                    this.isGUIGraphicsCollectionChanged = true;
                    break;
                case NotifyCollectionChangedAction.Remove:
                    this.isGUIGraphicsCollectionChanged = false;
                    RemoveGraphics(e.OldItems);
                    this.isGUIGraphicsCollectionChanged = true;
                    break;
                // Reset clears all layers and then re-inserts every item of the sending
                // collection.
                case NotifyCollectionChangedAction.Reset:
                    this.Core.Metadata.Layers.Clear();
                    this.isGUIGraphicsCollectionChanged = false;
                    InsertGraphics(sender as System.Collections.IEnumerable);
                    this.isGUIGraphicsCollectionChanged = true;
                    break;
            }
            // Every action, including Replace and Move, which are not synced, marks the document
            // modified and raises DataChanged.
            this.Core.SetModified();
            this.Core.RaiseDataChanged();
        }

        private void OnGUIGraphicsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Reacts only to changes that did not come from the scripting collection.
            if (this.isGUIGraphicsCollectionChanged && this.graphics != null)
            {
                // Detaches from the current collection, lets the refresh replace it, then attaches
                // the handler to the new collection.
                this.graphics.CollectionChanged -= this.OnScriptingGraphicsCollectionChanged;
                RefreshScriptingGraphicsCollection();
                this.graphics.CollectionChanged += OnScriptingGraphicsCollectionChanged;
            }
        }
        private void RefreshScriptingGraphicsCollection()
        {
            if (this.Core == null)
            {
                document = new ImageDocument();
            }
            // Same content as the Graphics getter builds. Subscriptions are left to the caller.
            ZenGraphics newScriptingGraphicsCollection = new ZenGraphics();
            foreach (GraphicElement micGraphic in this.Core.Metadata.Layers.GetAllElements())
            {
                newScriptingGraphicsCollection.Add(new ZenGraphic(micGraphic));
            }

            InteractiveScriptingRequest request = new InteractiveScriptingRequest(string.Empty, "ReadROIGraphics", new object[] { this});
            InteractiveScriptingProvider.Instance.ProcessRequest(request);
            if (request.ReturnValue != null)
            {
                foreach (ZenGraphic zenRectangleGraphic in (ZenGraphics)request.ReturnValue)
                {
                    newScriptingGraphicsCollection.Add(zenRectangleGraphic);
                }
            }
            this.graphics = newScriptingGraphicsCollection;
            
        }

        /// <summary>
        /// Used for Reset, where the sender collection is enumerated.
        /// </summary>
        private void InsertGraphics(System.Collections.IEnumerable graphics)
        {
            foreach (object addedGraphic in graphics)
            {
                InsertGraphic(addedGraphic as ZenGraphic);
            }
        }
        /// <summary>
        /// Used for the NewItems list of an Add event.
        /// </summary>
        private void InsertGraphics(System.Collections.IList graphics)
        {
            foreach (object addedGraphic in graphics)
            {
                InsertGraphic(addedGraphic as ZenGraphic);
            }
        }

        /// <summary>
        /// Misc graphics go into the core's Misc layer and ROI graphics through the provider. Other
        /// usages and graphics without a core are ignored.
        /// </summary>
        private void InsertGraphic(ZenGraphic graphic)
        {
            if (graphic.Core != null)
            {
                if (graphic.Usage == GraphicLayerUsage.Misc)
                {
                    GraphicLayer graphicLayer = this.Core.Metadata.Layers.EnsureLayer(GraphicLayerUsage.Misc);
                    // The Contains check skips graphics already present, so echoes and repeated
                    // inserts do not duplicate elements.
                    if (!graphicLayer.Elements.Contains(graphic.Core))
                    {
                        graphicLayer.Elements.Add(graphic.Core);
                    }
                }
                else if (graphic.Usage == GraphicLayerUsage.RegionsOfInterest)
                {
                    InsertROIGraphic(graphic);
                }
            }
        }
        private void InsertROIGraphic(ZenGraphic graphic)
        {
            // ROIs are handed to the interactive provider rather than written into layers here.
            InteractiveScriptingRequest request = new InteractiveScriptingRequest(string.Empty, "InsertROIGraphics", new object[] { this, graphic });
            InteractiveScriptingProvider.Instance.ProcessRequest(request);
        }
        private void RemoveGraphics(System.Collections.IList graphics)
        {
            foreach (object removedGraphic in graphics)
            {
                RemoveGraphic(removedGraphic as ZenGraphic);
            }
        }

        private void RemoveGraphic(ZenGraphic graphic)
        {
            // Mirrors InsertGraphic: Misc elements are removed from the Misc layer only if
            // present, and ROIs go through the provider.
            if (graphic.Core != null)
            {
                if (graphic.Usage == GraphicLayerUsage.Misc)
                {
                    GraphicLayer graphicLayer = this.Core.Metadata.Layers.EnsureLayer(GraphicLayerUsage.Misc);
                    if (graphicLayer.Elements.Contains(graphic.Core))
                    {
                        graphicLayer.Elements.Remove(graphic.Core);
                    }
                }
                else if (graphic.Usage == GraphicLayerUsage.RegionsOfInterest)
                {
                    RemoveROIGraphic(graphic);
                }
            }
        }
        private void RemoveROIGraphic(ZenGraphic graphic)
        {
            InteractiveScriptingRequest request = new InteractiveScriptingRequest(string.Empty, "RemoveROIGraphics", new object[] { this, graphic });
            InteractiveScriptingProvider.Instance.ProcessRequest(request);
        }


        /// <summary>
        /// Clears the elements of every layer; the layers themselves remain.
        /// </summary>
        private void RemoveGraphicLayers(CyriTix.ImageDocument imageDocument)
        {
            foreach (GraphicLayer graphicLayer in imageDocument.Metadata.Layers)
            {
                graphicLayer.Elements.Clear();
            }
        }

        public ZenDisplaySetting DisplaySetting
        {
            get
            {
                // Created on first access and reused until ResetCore clears it.
                if (this.displaySetting == null)
                {
                    if (this.Core == null)
                    {
                        document = new ImageDocument();
                    }
                    this.displaySetting = new ZenDisplaySetting(this.Core.Metadata.DisplaySetting);
                    this.displaySetting.PropertyChanged += OnDisplaySettingPropertyChanged;
                }
                return this.displaySetting;
            }
        }




        private void OnDisplaySettingPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Any display-setting property change marks the document modified.
            this.Core.SetModified();
        }

        public void SetDisplaySetting(ZenDisplaySetting displaySetting, bool mergeColorSetting)
        {
            if (this.Core == null)
            {
                document = new ImageDocument();
            }
            // Merges the given settings into this image's settings by name, with mergeColorSetting
            // passed through for colours. The document is then marked modified.
            this.DisplaySetting.Core.MergeByName(displaySetting.Core, mergeColorSetting);
            this.Core.SetModified();
        }

        public void SetDisplaySetting(ZenDisplaySetting displaySetting)
        {
            // Merges without the colour setting.
            this.SetDisplaySetting(displaySetting, false);
        }
    }
}
