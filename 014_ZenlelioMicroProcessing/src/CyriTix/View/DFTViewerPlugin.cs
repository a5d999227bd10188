/*
 * Shows the discrete Fourier transform of the current image document as magnitude, phase or
 * inverse. A render request reads the DFT parameters from the document metadata, fills the info
 * list and subscribes to the document. It then runs the nested DFTDisplay function, which hands
 * the work to a Spectrum or FFTInverse sub-function. The completion handler keeps the output as
 * viewImage, marks the view valid and asks for a new bitmap. A change to the document's data, view
 * mode or normalization clears the valid flag, so the next render computes the view again.
 * ReadPixel reads complex values either from the view itself or, for derived views, from the
 * remapped position in the stored spectrum.
 */
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Document;
using CyriTix.Primitives;
using Zenlelio.Micro.Metadata;
using Zenlelio.Micro.Processing;
using Zenlelio.Micro.Processing.Primitives;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro;

namespace CyriTix.View
{
    internal class DFTViewerPlugin : ViewerPlugin
    {
        #region public properties
        /// <summary>
        /// One DFTDisplay instance is created here and reused by every render of this plugin.
        /// </summary>
        public DFTViewerPlugin()
            : base()
        {
            viewModeListItems = MetadataListItemCollection.ForEnum(typeof(DFTViewModes));

            infoItems = new MetadataListItemCollection();

            dftDisplayFunction = new DFTDisplay();

        }

        /// <summary>
        /// The finalizer detaches the three handlers from whichever document is still set as the
        /// display function's input.
        /// </summary>
        ~DFTViewerPlugin()
        {
            DocumentBase doc = dftDisplayFunction.Input as DocumentBase;
            if (doc != null)
            {
                doc.DataChanged -= DocumentDataChanged;
                doc.PropertyChanged -= DocumentPropertyChanged;
                doc.Closed -= DocumentClosed;
            }

        }
        #region ViewerPlugin
        /// <summary>
        /// One list item per value of DFTViewModes, offered for choosing the view mode.
        /// </summary>
        public virtual MetadataListItemCollection ViewModeListItems
        {
            get
            {
                return viewModeListItems;
            }
        }

        public virtual object InfoItems
        {
            get
            {
                return infoItems;
            }
        }


        /// <summary>
        /// A real change first clears the valid flag and then raises the new-bitmap event. The next
        /// GetRenderImageAccessor call therefore recomputes the view with the new mode. Setting the
        /// current mode again does nothing.
        /// </summary>
        public virtual object ViewMode
        {
            get { return dftDisplayFunction.ViewMode; }
            set
            {
                DFTViewModes dftMode = dftDisplayFunction.ViewMode;

                if (dftMode != (DFTViewModes)value)
                {
                    SetValid(false);
                    dftDisplayFunction.ViewMode = (DFTViewModes)value;
                    OnPropertyChanged("ViewMode");
                    RaiseNewBitmapAvailable();
                }
            }
        }

        /// <summary>
        /// Follows the same invalidate-then-notify order as ViewMode. The value is stored on the
        /// display function.
        /// </summary>
        public bool Normalization
        {
            get { return dftDisplayFunction.Normalization; }
            set
            {
                if (dftDisplayFunction.Normalization != value)
                {
                    SetValid(false);
                    dftDisplayFunction.Normalization = value;
                    OnPropertyChanged("Normalization");
                    RaiseNewBitmapAvailable();
                }
            }
        }


        /// <summary>
        /// Returns true if the rendered view is valid and no new rendering is needed.
        /// </summary>
        public override bool IsRenderedViewValid
        {
            get { return isViewValid; }
        }

        /// <summary>
        /// Raises IsViewValid only when the value actually changes, the same as SetValid.
        /// </summary>
        public virtual bool IsViewValid
        {
            get { return isViewValid; }
            set { SetValid(value); }
        }

        protected bool IsRunning
        {
            get { return isRunning; }
        }

        protected ImageDocument ViewImage
        {
            get { return viewImage; }
            set { viewImage = value; }
        }
        #endregion
        #endregion

        #region public methods
        #region ViewerPlugin
        /// <summary>
        /// Reports the size of the computed view instead of the source image's size. The original
        /// size is used until a view exists.
        /// </summary>
        public override System.Windows.Size ChangeExtent(System.Windows.Size originalSize)
        {
            if (viewImage != null)
            {
                return new System.Windows.Size(viewImage.Bounds.SizeX, viewImage.Bounds.SizeY);
            }
            return originalSize;
        }

        /// <summary>
        /// Returns the composed image for rendering using the mode of this plugin.
        /// </summary>
        public override CyriTix.ImageAccessor GetRenderImageAccessor(SubsetBounds bounds)
        {
            // Works on a clone, so the caller's bounds stay unchanged. X and Y sizes come from the
            // view, and the start positions in the other dimensions are kept.
            if (viewImage != null)
            {
                SubsetBounds viewBounds = bounds.Clone();
                viewBounds.SizeX = viewImage.Bounds.SizeX;
                viewBounds.SizeY = viewImage.Bounds.SizeY;
                return viewImage.CreateAccessor(viewBounds);
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Each side is capped at 10000 pixels, and the scale is size divided by the longer side.
        /// Example: a 512x256 view with size 128 gives a scale of 0.25. After use, the view is
        /// dropped and marked invalid, so the next render computes it again.
        /// </summary>
        public override System.Windows.Media.Imaging.BitmapSource GetThumbnail(Imaging.ImageAccessor imageAccessor, int size, DisplaySetting displaySetting)
        {
            GetBitmapSource(imageAccessor, imageAccessor.Bounds, displaySetting, 1.0, false);

            if (viewImage != null && isViewValid)
            {
                SubsetBounds thmViewBounds = viewImage.Bounds.Clone();
                thmViewBounds.SizeX = System.Math.Min(10000, thmViewBounds.SizeX);
                thmViewBounds.SizeY = System.Math.Min(10000, thmViewBounds.SizeY);
                System.Windows.Media.Imaging.BitmapSource res = viewImage.CreateAccessor().GetBitmapSource(thmViewBounds, viewImage.Metadata.DisplaySetting, (double)size / System.Math.Max(thmViewBounds.SizeX, thmViewBounds.SizeY));
                isViewValid = false;
                viewImage = null;
                return res;
            }
            return null;
        }

        /// <summary>
        /// Returns the composed image rendered using the mode of this plugin and the DisplaySetting of the imageAccessor including Alpha-Display-Setting
        /// </summary>
        public override CyriTix.ImageAccessor GetRenderImageAccessor(CyriTix.ImageAccessor imageAccessor, SubsetBounds bounds, bool asynchronous)
        {
            // The DFT is recomputed only when the view is invalid. Null is returned when the
            // metadata lacks either the third dimension or the processing dimension.
            if (!isViewValid)
            {
                #region calculate dft
                ProcessingDFTMetadata dftParameter = FFTHelpers.GetDFTParameter(imageAccessor.Container);

                if (dftParameter.HasThirdDimension)
                {
                    switch ((ThirdProcessingDimension)dftParameter.ThirdDimension)
                    {
                        case ThirdProcessingDimension.Z:
                            dim3rd = Imaging.ImageDimension.Z;
                            break;
                        case ThirdProcessingDimension.T:
                            dim3rd = Imaging.ImageDimension.T;
                            break;
                        case ThirdProcessingDimension.C:
                            dim3rd = Imaging.ImageDimension.C;
                            break;
                        default:
                            // A third-dimension value that is not recognised leaves dim3rd at -1,
                            // which matches no named image dimension.
                            dim3rd = (Imaging.ImageDimension)(-1);
                            break;
                    }
                }
                else
                {
                    return null; // no DFT
                }
                if (dftParameter.HasProcessingDimension)
                {
                    dftDim = (ProcessingDimensions)dftParameter.ProcessingDimension;
                }
                else
                {
                    return null; // no DFT
                }

                // Runs after dftDim and dim3rd are set, because the dimension label depends on
                // both.
                GatherInfoItemValues(imageAccessor.Container as CyriTix.ImageDocument);

                // Detaching from the previous input before switching keeps handlers from piling up
                // on one document or staying on an old one.
                if (dftDisplayFunction.Input != null)
                {
                    DocumentBase docBase = dftDisplayFunction.Input as DocumentBase;
                    docBase.DataChanged -= DocumentDataChanged;
                    docBase.PropertyChanged -= DocumentPropertyChanged;
                    docBase.Closed -= DocumentClosed;
                }

                dftDisplayFunction.Input = imageAccessor.Container;
                // The previous view document is reused as the output target. Without one,
                // PreExecuteOverride creates a new ImageDocument.
                if (viewImage != null)
                {
                    dftDisplayFunction.Output = viewImage;
                }

                // Removing before adding leaves exactly one subscription. The handler also removes
                // itself when it runs.
                dftDisplayFunction.Completed -= OnDFTDisplayCompleted;
                dftDisplayFunction.Completed += OnDFTDisplayCompleted;

                // The same document may be detached above and attached again here, which still
                // leaves a single subscription of each handler.
                if (dftDisplayFunction.Input != null)
                {
                    DocumentBase docBase = dftDisplayFunction.Input as DocumentBase;
                    docBase.DataChanged += DocumentDataChanged;
                    docBase.PropertyChanged += DocumentPropertyChanged;
                    docBase.Closed += DocumentClosed;
                }

                // Only one computation runs at a time. While one is running, further calls start
                // nothing and return null because the view is still invalid.
                if (!isRunning)
                {
                    isRunning = true;
                    if (asynchronous)
                    {
                        dftDisplayFunction.ExecuteAsync(true);
                    }
                    else
                    {
                        dftDisplayFunction.Execute();
                    }
                }
                #endregion calculate dft
            }

            // After an asynchronous start this usually returns null. The finished view then
            // arrives through the new-bitmap event that the completion handler raises. On the
            // synchronous path the view is returned only if the handler has already marked it
            // valid.
            if (viewImage != null && isViewValid)
            {
                return viewImage.CreateAccessor().CreateAccessor(bounds);
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Reads a pixel value from the accessors's source data representation.
        /// </summary>
        /// <param name="imageAccessor">
        /// The accessor to read the pixel from.
        /// </param>
        /// <param name="positionX">
        /// The X-Position of the read pixel in image coordinate of the container of <paramref name="imageAccessor"/>.
        /// </param>
        /// <param name="positionY">
        /// The Y-Position of the read pixel in image coordinate of the container of <paramref name="imageAccessor"/>.
        /// </param>
        /// <returns>A pixel of the appropriate type. <see cref="CyriTix.PixelHelper.GetPixelTypeForPixelFormat"/> can be used to determine the type.</returns>
        public override object ReadPixel(Imaging.ImageAccessor imageAccessor, int positionX, int positionY)
        {
            // Positions are checked against the view's size. A position outside it, or a missing
            // view, returns the string "-" instead of a pixel.
            if (viewImage == null || positionX >= viewImage.Bounds.SizeX || positionY >= viewImage.Bounds.SizeY || positionX < 0 || positionY < 0)
            {
                return "-";
            }

            // The 1x1 bounds keep the accessor's start positions in the other dimensions, such as
            // the current plane.
            SubsetBounds posBounds = imageAccessor.Bounds.Clone();
            posBounds.StartX = positionX;
            posBounds.SizeX = 1;
            posBounds.StartY = positionY;
            posBounds.SizeY = 1;

            if (dftDisplayFunction.ViewMode == DFTViewModes.Inverse || PixelHelper.IsComplex(viewImage.PixelType))
            {
                // inverse, Real und Imaginary sind im Bild
                return viewImage.CreateAccessor(posBounds).ReadPixel(posBounds);
            }
            else
            {
                // abgeleitete Werte, die angezeigten Werte des Bildes mit verschobenen Positionen berechnen
                return GetComplexPixel(imageAccessor, posBounds);
            }
        }

        #endregion


        #endregion public methods

        #region private methods
        /// <summary>
        /// Runs once per computation. The error dialog is shown, but the steps below still run.
        /// </summary>
        protected virtual void OnDFTDisplayCompleted(object sender, FunctionCompletedEventArgs e)
        {
            dftDisplayFunction.Completed -= OnDFTDisplayCompleted;

            if (e.Error != null)
            {
                ErrorMessageBox.ShowDialog(sender.ToString() + "\n" + e.Error.Message, e.Error.StackTrace);
            }
            if (dftDisplayFunction.Output != null)
            {
                viewImage = dftDisplayFunction.Output as ImageDocument;
            }
            // Unless it was invalidated during the run, the view is marked valid before the event
            // is raised, so consumers that call GetRenderImageAccessor during the event receive
            // the new view. Clearing Output and isRunning lets the next invalidation start a new run.
            SetValid(!invalidatedWhileRunning);
            invalidatedWhileRunning = false;
            dftDisplayFunction.Output = null;
            isRunning = false;
            lockDocumentChanged = true;   // WORKAROUND. Otherwise ImageDocument Data will be Changed 'Validated'

            // Neues Bild anzeigen
            RaiseNewBitmapAvailable();
            lockDocumentChanged = false;
        }
        #endregion method

        #region delegates
        /// <summary>
        /// Clears the field directly without raising IsViewValid, so the next render recomputes.
        /// Changes are ignored while the completion handler raises its event.
        /// </summary>
        private void DocumentDataChanged(object sender, System.EventArgs e)
        {
            if (!lockDocumentChanged)
            {
                if (isRunning)
                {
                    invalidatedWhileRunning = true;
                }
                isViewValid = false;
            }
        }


        /// <summary>
        /// Subscribed and detached together with the other two handlers. Property changes on the
        /// document never invalidate the view.
        /// </summary>
        private void DocumentPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
        }


        /// <summary>
        /// Only the event subscriptions are removed. viewImage and the display function's input
        /// stay as they are.
        /// </summary>
        private void DocumentClosed(object sender, DocumentCloseEventArgs e)
        {
            DocumentBase documentBase = sender as DocumentBase;
            if (documentBase != null)
            {
                documentBase.DataChanged -= DocumentDataChanged;
                documentBase.PropertyChanged -= DocumentPropertyChanged;
                documentBase.Closed -= DocumentClosed;

            }
        }
        #endregion

        /// <summary>
        /// The list is cleared on every call, and items are added only for DFT metadata entries
        /// that are present. The InfoItems notification is raised only when DFT metadata exists.
        /// </summary>
        protected void GatherInfoItemValues(Imaging.ImageDocument document)
        {
            infoItems.Clear();
            if (document != null)
            {
                if (document.Metadata.Information.Processing.HasDFT)
                {
                    ProcessingDFTMetadata dftInformation = document.Metadata.Information.Processing.DFT;
                    if (dftInformation.HasProcessingDimension)
                    {
                        string dimString = dftInformation.ProcessingDimension.Value.ToString();
                        // For a transform along a third dimension other than Z, the last character
                        // of the dimension name is replaced by the actual dimension's name, such
                        // as T or Channel. An unrecognised dim3rd of -1 appends "-1".
                        if ((dftDim & ProcessingDimensions.Z) != 0 && dim3rd != Imaging.ImageDimension.Z)
                        {
                            string s = dimString.Remove(dimString.Length - 1);
                            dimString = s + dim3rd.ToString();
                        }
                        infoItems.Add(new MetadataListItem(dimString, Localizer.Instance.GetString("DFTViewerPlugin_Dimension", "Dimension")));
                    }

                    if (dftInformation.HasWindowMode)
                    {
                        string windowString = dftInformation.WindowMode.Value.ToString();
                        // Each label is looked up with a key built from the enum value's name.
                        // When no localized text exists, the raw name is shown.
                        infoItems.Add(new MetadataListItem(Localizer.Instance.GetString("DftWindowMode_" + windowString, windowString), Localizer.Instance.GetString("DFTViewerPlugin_Window", "Window")));
                    }

                    if (dftInformation.HasBlockShift)
                    {
                        string blockString = dftInformation.BlockShift.Value.ToString();
                        infoItems.Add(new MetadataListItem(Localizer.Instance.GetString("Boolean_" + blockString, blockString), Localizer.Instance.GetString("DFTViewerPlugin_BlockShift", "BlockShift")));
                    }


                    if (dftInformation.HasRefPixelType)
                    {
                        string refPixelString = dftInformation.RefPixelType.Value.ToString();
                        infoItems.Add(new MetadataListItem(Localizer.Instance.GetString("PixelTypes_" + refPixelString, refPixelString), Localizer.Instance.GetString("DFTViewerPlugin_RefPixelType", "RefPixelType")));
                    }

                    OnPropertyChanged("InfoItems");
                }
            }
        }

        /// <summary>
        /// Maps a position in the displayed magnitude or phase view to the stored spectrum of the
        /// source container, using dftDim and dim3rd from the last render. The string "-c-" is
        /// returned when the accessor has no container. xSize starts as the last column of the
        /// container.
        /// </summary>
        private object GetComplexPixel(CyriTix.ImageAccessor imageAccessor, SubsetBounds posBounds)
        {
            if (imageAccessor.Container == null)
            {
                return "-c-";
            }
            int x = posBounds.StartX;
            int y = posBounds.StartY;
            int thirdDim = imageAccessor.Bounds.GetStart(dim3rd);
            int xSize = imageAccessor.Container.Bounds.SizeX - 1; // rechte Spalte hinzu
            int ySize = imageAccessor.Container.Bounds.SizeY;
            int thirdDimSize = imageAccessor.Container.Bounds.GetSize(dim3rd);
            ProcessingDFTMetadata dftInformation = imageAccessor.Metadata.Information.Processing.DFT;
            // A complex reference pixel type means the whole spectrum is stored. Otherwise only
            // half is stored, and the mirrored half is rebuilt by using the conjugate-symmetry
            // property of the DFT of real input.
            bool is64bit = dftInformation.HasRefPixelType && Imaging.PixelHelper.IsComplex(dftInformation.RefPixelType.Value);

            // Bild entfaltet
            if (is64bit)
            {
                // The displayed view is the stored spectrum shifted by half along each transformed
                // dimension, so each coordinate moves by half its size. Example: width 8 gives
                // halfX 4, displayed x=1 reads column 5, and x=6 reads column 2.
                xSize++; // 64bit, mit read/write
                int halfX = xSize / 2;
                if ((dftDim & ProcessingDimensions.X) != 0 && x < halfX)
                {
                    posBounds.StartX = halfX + x;
                }
                else if ((dftDim & ProcessingDimensions.X) != 0 && x >= halfX)
                {
                    posBounds.StartX = x - halfX;
                }
                int halfY = ySize / 2;
                if ((dftDim & ProcessingDimensions.Y) != 0 && y < halfY)
                {
                    posBounds.StartY = halfY + y;
                }
                else if ((dftDim & ProcessingDimensions.Y) != 0 && y >= halfY)
                {
                    posBounds.StartY = y - halfY;
                }

                // The third dimension is shifted the same way, using the accessor's current plane.
                int halfT = thirdDimSize / 2;
                if ((dftDim & ProcessingDimensions.Z) != 0 && thirdDim < halfT)
                {
                    posBounds.SetStart(dim3rd, halfT + thirdDim);
                }
                else if ((dftDim & ProcessingDimensions.Z) != 0 && thirdDim >= halfT)
                {
                    posBounds.SetStart(dim3rd, thirdDim - halfT);
                }
                return imageAccessor.Container.CreateAccessor(posBounds).ReadPixel(posBounds);
            }
            else
            {
                // B1 0   SS 0
                // 0  B2  0  SS
                bool invertableSign = false;

                // Mirrors X around column xSize, which is the centre of the view. Example:
                // container width 5 gives xSize 4. Displayed x=1 reads column 3 conjugated, x=4
                // reads column 0 unchanged, and x=6 reads column 2.
                if (dftDim == ProcessingDimensions.X || dftDim == ProcessingDimensions.Triple)
                {
                    if (x <= xSize)
                    {
                        posBounds.StartX = xSize - x;
                        if (x < xSize)
                        {
                            invertableSign = true;
                        }
                    }
                    else if (x > xSize)
                    {
                        posBounds.StartX = x - xSize;
                    }
                    if ((dftDim & ProcessingDimensions.Z) != 0)
                    {
                        int pos;
                        // Example with 8 planes: plane 1 becomes 3, then 5; plane 4 becomes 0;
                        // plane 6 becomes 2. The result is clamped to the last plane.
                        if (thirdDim <= thirdDimSize / 2)
                        {
                            pos = thirdDimSize / 2 - thirdDim;
                            if (thirdDim != thirdDimSize / 2)
                            {
                                pos = thirdDimSize - pos;
                            }
                        }
                        else
                        {
                            pos = thirdDim - thirdDimSize / 2;
                        }
                        posBounds.SetStart(dim3rd, System.Math.Min(thirdDimSize - 1, pos));
                    }
                }
                else if (dftDim == ProcessingDimensions.Y || dftDim == ProcessingDimensions.Triple2)
                {
                    // Mirrors Y around the middle row ySize/2. Example: height 8 gives displayed
                    // y=1 reading row 3 conjugated, y=4 reading row 0, and y=6 reading row 2.
                    if (y <= ySize / 2)
                    {
                        posBounds.StartY = ySize / 2 - y;
                        if (y < ySize / 2)
                        {
                            invertableSign = true;
                        }
                    }
                    else if (y > ySize / 2)
                    {
                        posBounds.StartY = y - ySize / 2;
                    }
                    if ((dftDim & ProcessingDimensions.Z) != 0)
                    {
                        int pos;
                        if (thirdDim <= thirdDimSize / 2)
                        {
                            pos = thirdDimSize / 2 - thirdDim;
                            // Mirroring here depends on whether the Y position was conjugated.
                            // Example with 8 planes: plane 1 reads plane 5 when not conjugated and
                            // plane 3 when conjugated, and plane 6 reads plane 2 or plane 6
                            // respectively.
                            if (thirdDim != thirdDimSize / 2 && !invertableSign)
                            {
                                pos = thirdDimSize - pos;
                            }
                        }
                        else
                        {
                            pos = thirdDim - thirdDimSize / 2;
                            if (invertableSign)
                            {
                                pos = thirdDimSize - pos;
                            }
                        }
                        posBounds.SetStart(dim3rd, System.Math.Min(thirdDimSize - 1, pos));
                    }
                }
                else if (dftDim == ProcessingDimensions.SecondDimension2 || dftDim == ProcessingDimensions.Triple3)
                {
                    // Both axes are mirrored, one quadrant at a time. Example: width 5 (xSize 4)
                    // and height 8. (1,1) reads (3,3) conjugated, (6,1) reads (2,5), (6,6) reads
                    // (2,2), and (1,6) reads (3,6) conjugated. Column xSize with y at or above the
                    // middle row falls into the first branch.
                    if (x <= xSize && y <= ySize / 2)
                    {
                        posBounds.StartX = xSize - x;
                        posBounds.StartY = ySize / 2 - y;
                        invertableSign = true;
                    }
                    else if (x > xSize && y <= ySize / 2)
                    {
                        posBounds.StartX = x - xSize;
                        posBounds.StartY = y == ySize / 2 ? ySize / 2 - y : y - ySize / 2 + ySize;
                        invertableSign = false;
                    }
                    else if (x >= xSize && y > ySize / 2)
                    {
                        posBounds.StartX = x - xSize;
                        posBounds.StartY = y - ySize / 2;
                        invertableSign = false;
                    }
                    else if (x < xSize && y > ySize / 2)
                    {
                        posBounds.StartX = xSize - x;
                        posBounds.StartY = ySize / 2 + ySize - y;
                        invertableSign = true;
                    }
                    if ((dftDim & ProcessingDimensions.Z) != 0)
                    {
                        int pos;
                        if (thirdDim <= thirdDimSize / 2)
                        {
                            pos = thirdDimSize / 2 - thirdDim;
                            if (thirdDim != thirdDimSize / 2 && !invertableSign)
                            {
                                pos = thirdDimSize - pos;
                            }
                        }
                        else
                        {
                            pos = thirdDim - thirdDimSize / 2;
                            if (invertableSign)
                            {
                                pos = thirdDimSize - pos;
                            }
                        }
                        posBounds.SetStart(dim3rd, System.Math.Min(thirdDimSize - 1, pos));
                    }
                }

                // Reads from the remapped position. For positions taken from the mirrored half,
                // the imaginary parts are negated by the switch below.
                object res = imageAccessor.Container.CreateAccessor(posBounds).ReadPixel(posBounds);
                if (invertableSign)
                {
                    // Dispatch is by the runtime type name. Pixel types other than the two listed
                    // are returned without a sign change.
                    switch (res.GetType().Name)
                    {
                        case "Gray64ComplexFloatPixel":
                            Gray64ComplexFloatPixel pixel = (Gray64ComplexFloatPixel)res;
                            pixel.Imaginary = -pixel.Imaginary;
                            return pixel;
                        case "Bgr192ComplexFloatPixel":
                            Bgr192ComplexFloatPixel bgrpixel = (Bgr192ComplexFloatPixel)res;
                            bgrpixel.ImaginaryBlue = -bgrpixel.ImaginaryBlue;
                            bgrpixel.ImaginaryGreen = -bgrpixel.ImaginaryGreen;
                            bgrpixel.ImaginaryRed = -bgrpixel.ImaginaryRed;
                            return bgrpixel;
                    }
                }
                return res;
            }
        }

        /// <summary>
        /// The only setter here that raises IsViewValid. DocumentDataChanged and GetThumbnail write
        /// the field directly.
        /// </summary>
        private void SetValid(bool isValid)
        {
            if (!isValid && isRunning)
            {
                invalidatedWhileRunning = true;
            }
            if (isViewValid != isValid)
            {
                isViewValid = isValid;
                OnPropertyChanged("IsViewValid");
            }
        }

        #region private types
        /// <summary>
        /// Internal Function to calculate DFT
        /// </summary>
        internal class DFTDisplay : ImageProcessingFunction1In1Out
        {
            /// <summary>
            /// Both sub-functions are created once, hidden from the job manager, and reused for
            /// every run. The view mode starts at Magnitude.
            /// </summary>
            public DFTDisplay()
                : base()
            {
                dftSpectrum = new Spectrum
                {
                    IsJobmanagerVisible = false
                };
                fftInverse = new FFTInverse
                {
                    IsJobmanagerVisible = false
                };

                // Initialize metadata
                Metadata.Add(new FunctionPropertyMetadata("Normalization"));
                Metadata.Add(new FunctionPropertyMetadata("ViewMode"));
                viewMode = DFTViewModes.Magnitude;
            }

            #region public properties
            /// <summary>
            /// Normalization OFF/ON.
            /// Y(k) = fft(x); Y(k) = Y(k) / numel(x)
            /// -> For more information look the doc-folder of the Function
            /// </summary>
            [FunctionProperty]
            public bool Normalization
            {
                // Stored only on the inverse sub-function. The spectrum sub-function is not given
                // this setting here.
                get { return fftInverse.Normalization == FTNormalization.On; }
                set { fftInverse.Normalization = value ? FTNormalization.On : FTNormalization.None; }
            }

            /// <summary>
            /// For the three different kinds of viewing. DFT, Phase, Inverse
            /// </summary>
            [FunctionProperty]
            public DFTViewModes ViewMode
            {
                get { return viewMode; }
                set { viewMode = value; }
            }

            #endregion

            /// <summary>
            /// Returns the status object for jobmanager clients.
            /// </summary>
            /// <returns>
            /// Current progress of the function.
            /// </returns>
            public override ProgressInfo GetProgressInfo()
            {
                // The local copy guards against ExecuteCore clearing the field on another thread
                // between the null check and its use.
                var comp = composer;
                var progress = base.GetProgressInfo();
                if (comp != null)
                    return comp.GetProgressInfo(progress);
                return progress;
            }

            #region ImageProcessingFunction
            /// <summary>
            /// This method is called before Execute() starts.
            /// </summary>
            protected override void PreExecuteOverride()
            {
                // An output document is created when none was assigned. Only the sub-function
                // chosen by ViewMode is wired up. The inverse also takes the window mode from the
                // input's DFT metadata when one is set.
                if (Output == null)
                {
                    Output = new ImageDocument();
                }

                if (ViewMode == DFTViewModes.Inverse)
                {
                    fftInverse.Input = Input;
                    fftInverse.Output = Output;
                    ProcessingDFTMetadata dftParameter = FFTHelpers.GetDFTParameter(Input);
                    if (dftParameter.HasWindowMode)
                    {
                        fftInverse.Window = dftParameter.WindowMode.Value;
                    }
                    return;
                }
                else
                {
                    dftSpectrum.SpectrumMode = ViewMode == DFTViewModes.Magnitude ? SpectrumKind.LogMagnitude : SpectrumKind.LogPower;
                    dftSpectrum.Input = Input;
                    dftSpectrum.Output = Output;
                }
            }

            /// <summary>
            /// This method should contain the actual implementation of this function
            /// </summary>
            protected override void ExecuteCore()
            {
                // The composer exists only while a run is in progress, which is when
                // GetProgressInfo forwards progress through it.
                composer = new FunctionComposer(this);
                try
                {
                    if (ViewMode == DFTViewModes.Inverse)
                        composer.ExecuteSubFunction(fftInverse, 1.0);
                    else
                        composer.ExecuteSubFunction(dftSpectrum, 1.0);
                }
                finally
                {
                    composer = null;
                }
            }

            /// <summary>
            /// This method is called after Execute() finished.
            /// </summary>
            protected override void PostExecuteOverride()
            {
                // The output is taken from the sub-function before its references are cleared
                // below. The plugin's completion handler reads it from here.
                if (ViewMode == DFTViewModes.Inverse)
                    Output = fftInverse.Output;
                else
                    Output = dftSpectrum.Output;

                // set references to null in order to get garbage collected
                fftInverse.Input = null;
                dftSpectrum.Input = null;
                fftInverse.Output = null;
                dftSpectrum.Output = null;
            }
            #endregion
            #region private data

            private Zenlelio.Micro.Processing.ImageProcessingFunction.FunctionComposer composer;

            private Zenlelio.Micro.Processing.Spectrum dftSpectrum;
            private Zenlelio.Micro.Processing.FFTInverse fftInverse;
            private DFTViewModes viewMode;

            #endregion
        }
        #endregion

        #region private data

        /// <summary>
        /// Built once in the constructor from the DFTViewModes values.
        /// </summary>
        private MetadataListItemCollection viewModeListItems;
        private MetadataListItemCollection infoItems;

        /// <summary>
        /// DFT display function
        /// </summary>
        private readonly DFTDisplay dftDisplayFunction;

        /// <summary>
        /// View of the selected block
        /// </summary>
        private ImageDocument viewImage;

        /// <summary>
        /// False until a computation completes. Whenever it is false, the next render starts a new
        /// DFT run.
        /// </summary>
        private bool isViewValid;

        /// <summary>
        /// Locks the DocumentChanged Eventhandler
        /// </summary>
        private bool lockDocumentChanged;

        /// <summary>
        /// Set when a run starts and cleared only by the completion handler.
        /// </summary>
        private bool isRunning;

        /// <summary>
        /// Set when the view is invalidated while a run is in progress, so its result is not marked valid.
        /// </summary>
        private bool invalidatedWhileRunning;

        /// <summary>
        /// Written by GetRenderImageAccessor and read by GatherInfoItemValues and GetComplexPixel.
        /// ReadPixel is accurate only after a render has set it.
        /// </summary>
        private ProcessingDimensions dftDim;
        /// <summary>
        /// The image dimension used as the third DFT axis, or -1 when the metadata value is not
        /// recognised.
        /// </summary>
        private Imaging.ImageDimension dim3rd;
        #endregion
    }
}
