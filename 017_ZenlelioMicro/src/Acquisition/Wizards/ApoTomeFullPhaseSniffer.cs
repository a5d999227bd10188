/*
 * Turns pairs of live camera frames taken at different phase positions into a difference image and
 * a brightness value. Each call to Start arms the live image's change handler for one capture. The
 * handler stores a copy of the second content update as the newest image and keeps the previous
 * capture as the older one. Once two captures exist, it subtracts them into
 * DifferenceImageDocument and measures brightness inside Roi. It then raises
 * BrightnessValueAvailable with the absolute distance between the two phase positions. Stop
 * discards both stored captures, so the next pair must be built from scratch.
 */
using Zenlelio.Micro.Application;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Document;
using CyriTix;
using CyriTix.Primitives;
using CyriTix.ViewModels;
using Zenlelio.Micro.Processing;
using Zenlelio.Micro.Processing.Primitives;
using System;
using System.Windows;

namespace Zenlelio.Micro.Acquisition.Wizards
{
    /// <summary>
    /// Class for successively acquiring live images while the apotome is
    /// moving through its full phase range.
    /// </summary>
    public class ApoTomeFullPhaseSniffer
    {
        #region Private Fields

        /// <summary>
        /// Content updates counted per Start: the first update after Start is skipped and the
        /// second one is captured.
        /// </summary>
        private const int _GRABCOUNT = 2;

        private Zenlelio.Micro.Application.DocumentContainer documentContainer;
        private Image2dViewModel image2dView;
        private LiveImageDocument liveImageDocument;
        private ApoTomeWizardDevices devices;
        private bool isRunning;
        /// <summary>
        /// Phase position passed to Start; it is attached to the image captured for that Start.
        /// </summary>
        private int phasePositionGrab;
        /// <summary>
        /// Counts down from _GRABCOUNT in the change handler; reaching zero triggers the capture.
        /// </summary>
        private int grabCounter;

        private ImageDocument differenceImageDocument;
        /// <summary>
        /// Sliding pair of captures: imageDocument2 is always the newest and imageDocument1 the one
        /// before it, each with its phase position below.
        /// </summary>
        private ImageDocument imageDocument1;
        private ImageDocument imageDocument2;
        private int imagePosition1;
        private int imagePosition2;

        /// <summary>
        /// Null means no brightness value is computed; the difference image is still produced.
        /// </summary>
        private System.Nullable<Int32Rect> imageRoi;
        private System.DateTime scannerSettledTime;

        #endregion Private Fields

        #region Constructors

        public ApoTomeFullPhaseSniffer(LiveImageDocument liveImageDocument, ApoTomeWizardDevices devices)
        {
            this.liveImageDocument = liveImageDocument;
            this.devices = devices;
            this.isRunning = false;
        }

        #endregion Constructors

        #region Events

        /// <summary>
        /// An event raised when the brightness value is available
        /// </summary>
        public event EventHandler<ApoTomeFullPhaseEventArgs> BrightnessValueAvailable;

        /// <summary>
        /// An event raised when a new live image is available
        /// </summary>
        public event EventHandler LiveImageAvailable;

        #endregion Events

        #region Public Properties

        public Image2dViewModel Image2dView
        {
            get { return this.image2dView; }
            set { this.image2dView = value; }
        }

        public Zenlelio.Micro.Application.DocumentContainer DocumentContainer
        {
            get { return this.documentContainer; }
            set { this.documentContainer = value; }
        }

        /// <summary>
        /// Must be set before captures start: while it is null, CalculateDifferenceImage returns
        /// false and no brightness value is reported.
        /// </summary>
        public ImageDocument DifferenceImageDocument
        {
            get { return this.differenceImageDocument; }
            set { this.differenceImageDocument = value; }
        }

        /// <summary>
        /// Gets or sets the ROI within the image to use for calculating
        /// the brightness.
        /// </summary>
        public System.Nullable<Int32Rect> Roi
        {
            get { return this.imageRoi; }
            set { this.imageRoi = value; }
        }

        #endregion Public Properties

        #region Public Methods

        /// <summary>
        /// Arms one capture at the given phase position. Stored images are kept, so consecutive
        /// Start calls form a pair across positions.
        /// </summary>
        public void Start(System.DateTime scannerSettledTime, int phasePosition)
        {
            // Removing before adding keeps at most one subscription, even if Start is called again
            // while a capture is still pending.
            this.liveImageDocument.DataChanged -= this.LiveImageDocument_DataChanged;

            this.isRunning = false;
            this.scannerSettledTime = scannerSettledTime;

            this.grabCounter = _GRABCOUNT;
            this.phasePositionGrab = phasePosition;

            this.isRunning = true;

            this.liveImageDocument.DataChanged += this.LiveImageDocument_DataChanged;
        }

        /// <summary>
        /// Disarms capturing and drops both stored images; the next capture after Stop only refills
        /// the pair and reports no brightness.
        /// </summary>
        public void Stop()
        {
            this.liveImageDocument.DataChanged -= this.LiveImageDocument_DataChanged;

            this.isRunning = false;

            this.imageDocument1 = null;
            this.imageDocument2 = null;
        }

        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// Runs for every change of the live image; only content changes while armed count toward
        /// the capture.
        /// </summary>
        private void LiveImageDocument_DataChanged(object sender, EventArgs args)
        {
            // Documents raise DataChanged with plain EventArgs; a change that names no hints counts as a change of all.
            DataChangedEventArgs e = args as DataChangedEventArgs ?? new DataChangedEventArgs(DataChangeHints.All);
            // ignore request if not running
            if (this.isRunning == false)
            {
                return;
            }

            // ignore request if not snapping
            if ((e.Hints & DataChangeHints.Pixels) != DataChangeHints.Pixels)
            {
                return;
            }

            // wait for grabs to execute
            this.grabCounter--;
            // With _GRABCOUNT 2, the first content update lowers the counter to 1 and returns; the
            // second lowers it to 0 and falls through.
            if (this.grabCounter > 0)
            {
                return;
            }

            // Disarm and detach before any processing so later frames cannot trigger a second
            // capture for the same Start.
            this.isRunning = false;
            this.liveImageDocument.DataChanged -= this.LiveImageDocument_DataChanged;

            // free memory of first live image
            this.imageDocument1 = this.imageDocument2;
            // Shift the previous newest capture into the older slot together with its position.
            this.imagePosition1 = this.imagePosition2;

            // remember last live image
            this.imageDocument2 = this.liveImageDocument.Clone();
            this.imagePosition2 = this.phasePositionGrab;

            // tell waiting applications
            if (this.LiveImageAvailable != null)
            {
                this.LiveImageAvailable(this, EventArgs.Empty);
            }

            // wait for two live images before proceeding
            if (null == this.imageDocument1)
            {
                return;
            }

            // calculate difference image of both live images
            System.Boolean success = this.CalculateDifferenceImage();
            if (false == success)
            {
                return;
            }

            // no roi -> no calculation possible
            if (this.imageRoi == null)
            {
                return;
            }

            // The cast is valid because the null case returned above; brightness is measured on
            // the difference image, not on the live frames.
            ApoTomeBrightnessCalculator brightnessCalculator = new ApoTomeBrightnessCalculator(this.differenceImageDocument, null, (Int32Rect)this.imageRoi);
            double value;
            brightnessCalculator.GetBrightnessValueDifference(out value);

            // tell client about difference value
            if (this.BrightnessValueAvailable != null)
            {
                // Reported distance is unsigned: positions 1 and 4 give 1 - 4 = -3, which becomes
                // 3; positions 4 and 1 give 3 directly.
                int distance = this.imagePosition1 - this.imagePosition2;
                if (distance < 0)
                {
                    distance = -distance;
                }

                this.BrightnessValueAvailable(this, new ApoTomeFullPhaseEventArgs(distance, value));
            }
        }

        /// <summary>
        /// Subtracts the two stored captures, copies the result into a new sub-block and makes that
        /// block the only content of DifferenceImageDocument. Returns false, leaving the document
        /// unchanged, when a document is missing or the pixel copy fails. The capture at the
        /// smaller phase position is always Input and the other one Input2. For example, positions
        /// 2 and 5 put imageDocument1 first; when the positions are equal, imageDocument2 goes
        /// first.
        /// </summary>
        private System.Boolean CalculateDifferenceImage()
        {
            if (null == this.DifferenceImageDocument
                || null == this.imageDocument1
                || null == this.imageDocument2)
            {
                return false;
            }

            // extract images
            Image2d img2d1 = this.GetImage2d(this.imageDocument1);
            Image2d img2d2 = this.GetImage2d(this.imageDocument2);
            if (null == img2d1
                || null == img2d2)
            {
                return false;
            }

            // result image
            Image2d outputImage = new Image2d();
            // The output takes its geometry and pixel type from the first image, with no pixel
            // data.
            outputImage.InitializeFrom(img2d1, Image2dInitializeModes.Extent);

            DyadicArithmetic2d subtraction = new DyadicArithmetic2d();
            subtraction.Operation = DyadicArithmeticMode.Subtraction;
            if (this.imagePosition1 < this.imagePosition2)
            {
                subtraction.Input = img2d1;
                subtraction.Input2 = img2d2;
            }
            else
            {
                subtraction.Input = img2d2;
                subtraction.Input2 = img2d1;
            }
            subtraction.Output = outputImage;
            // No scaling is applied: the difference keeps the pixel type of the output image, clipped to its range
            // (NormalizeMode.None, another version's name, writes no pixel in DyadicArithmetic2d).
            subtraction.Normalization = NormalizeMode.Clip;
            subtraction.Execute();

            // check some pixels
            if (outputImage.SourceRect.Width > 200 && outputImage.SourceRect.Height > 200)
            {
                int cp1 = outputImage.GetPixel(10, 10);
                int cp2 = outputImage.GetPixel(100, 100);
                int cp3 = outputImage.GetPixel(200, 200);
            }

            // convert image2d to subblock
            ImageSubBlock resultSubBlock = new ImageSubBlock(outputImage.PixelType, outputImage.GetBounds());
            System.Boolean success = false;
            // Buffer access is bracketed; the finally block releases it even if the copy throws.
            outputImage.BeginAccess();
            try
            {
                success = resultSubBlock.CopyPixelsFromBuffer(
                    resultSubBlock.Bounds,
                    System.Windows.Int32Rect.Empty,
                    outputImage.GetDataBuffer(),
                    outputImage.BufferSize,
                    outputImage.Stride,
                    outputImage.PixelType,
                    outputImage.SourceRect,
                    System.Windows.Int32Rect.Empty,
                    BoundsOrigin.Absolute);
            }
            finally
            {
                outputImage.EndAccess();
            }

            if (false == success)
            {
                return false;
            }

            // replace output document content
            this.DifferenceImageDocument.SubBlocks.Clear();
            this.DifferenceImageDocument.SubBlocks.Add(resultSubBlock);
            // Notifies views bound to the difference document that its content was replaced.
            this.DifferenceImageDocument.RaiseDataChanged(new DataChangedEventArgs(DataChangeHints.Pixels));

            return true;
        }

        /// <summary>
        /// Builds an Image2d over the document's full bounds with a zero border, initialized with
        /// the document's pixel data and pixel type.
        /// </summary>
        private Image2d GetImage2d(ImageDocument imgageDocument)
        {
            if (null == this.imageDocument1)
            {
                return null;
            }

            ImageAccessor acc = imgageDocument.CreateAccessor();
            Image2d img2d = new Image2d();
            img2d.InitializeFrom(acc, new System.Windows.Int32Rect(0, 0, acc.Bounds.SizeX, acc.Bounds.SizeY), new Image2dBorder(0), Image2dInitializeModes.CopyContent, acc.PixelType);
            return img2d;
        }

        #endregion Private Methods
    }
}
