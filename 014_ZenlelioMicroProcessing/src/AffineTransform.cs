/*
 * Applies stored affine registration matrices to an image, one view per slice or block, building a
 * fresh 2D or 3D affine primitive each time one is needed. PreExecuteOverride makes sure a
 * TransformableItemsCollection exists, asking for files if none was supplied, and clears the
 * shared bounds. GetOutputBounds can grow the output to the union of every view's transformed
 * bounds. ExecuteImageAccessorArray finds the view for the current subset by key and
 * register-dimension offset, and stores it with the subset bounds in CurrentView, InputBounds and
 * OutputBounds. Every primitive reads its matrix from GetOriginTransform using those three
 * members, so they must be set before a primitive is built and are cleared afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Zenlelio.Micro.Reflection;
using CyriTix.Primitives;
using Zenlelio.Micro.Processing.Primitives;
using CyriTix;
using Zenlelio.Micro.Processing.Numerics;
using Zenlelio.Micro.Document;
using Zenlelio.Micro.Metadata;
using Zenlelio.Micro.Processing;
using Zenlelio.Micro.Utilities;
using Microsoft.Win32;
using Zenlelio.Micro.Diagnostics;

namespace Zenlelio.Micro.Processing
{
    /// <summary>
    /// Provides the "AffineTransform" <see cref="IImageFunction"/> which processes an image.
    /// </summary>
    [FunctionAttribute("AffineTransform")]
    public class AffineTransform : DimensionSplitter
    {
        #region MemberVariables

        /// <summary>
        /// Set to true only after PreExecuteOverride has loaded the collection through the file
        /// dialog.
        /// </summary>
        bool transformationInfoEntered;

        #endregion
        #region ConstructionDestruction

        /// <summary>
        /// The constructor
        /// </summary>
        public AffineTransform()
        {
            // The third dimension is split one plane at a time, so each plane can be matched to
            // its own view by its start offset along the register dimension.
            Dimension3rd = ThirdProcessingDimension.SplitByOne;
    
            TileMode = Image2dTileMode.UsePreferredTileSize;
            BlockMode = Image3dTileMode.BlockUseProcessingDepth;
            UseTiling = true;

            // The metadata entries must be added before the property defaults are read back from
            // them further down in the constructor.
            Metadata.Add(new FunctionPropertyMetadata("ForceSizes", true));
            Metadata.Add(new FunctionPropertyMetadata("Interpolation", MetadataListItemCollection.ForEnum(typeof(Interpolation)), Interpolation.NearestNeighbour));
            Metadata["ForceSizes"].Text = Localizer.Instance.GetString("Registration_ForceSizes", "ForceSizes");
            // This assumes the base class has already registered a "Dimension3rd" metadata entry,
            // because the indexer is used here without adding one.
            Metadata["Dimension3rd"].ShowAll = ShowAllMode.ShowNever;

            // Every Affine2d and Affine3d primitive is constructed with this flag.
            this.UseCPP = false;
            this.Interpolation = this.Metadata["Interpolation"].GetDefaultValue<Interpolation>();
            this.ForceSizes = this.Metadata["ForceSizes"].GetDefaultValue<bool>();
            // A null collection makes PreExecuteOverride ask the user for transform files.
            this.TransformableItemsCollection = null;
        }

        #endregion
        #region Public

        /// <summary>
        /// The Input property
        /// </summary>
        [FunctionPropertyAttribute(FunctionPropertyCategories.PrimaryInputImage)]
        public IImage Input
        {
            // Input and Output are simply slot 0 of the base InputImages and OutputImages lists.
            get { return this.InputImages.GetItemSafe(0); }
            set { this.InputImages.SetItemSafe(0, value); }
        }

        /// <summary>
        /// The Output property
        /// </summary>
        [FunctionPropertyAttribute(FunctionPropertyCategories.PrimaryOutputImage)]
        public IImage Output
        {
            get { return this.OutputImages.GetItemSafe(0); }
            set { this.OutputImages.SetItemSafe(0, value); }
        }

        /// <summary>
        /// If IsMultiDimensional, the image dimension lengths are not changed
        /// </summary>
        [FunctionPropertyAttribute()]
        public bool ForceSizes {get; set;}

        /// <summary>
        /// Determines how the newly calculated image is created. Default is <see cref="Interpolation.NearestNeighbour"/>
        /// </summary>
        [FunctionPropertyAttribute()]
        public Interpolation Interpolation {get; set;}

        /// <summary>
        /// A collection of Registration2d or Points2d or Landmark2d objects speryated by a string key
        /// </summary>
        public TransformableItemsCollection TransformableItemsCollection { get; set; }

        /// <summary>
        /// The dimensions which will be referenced at each TransformableItems assembling
        /// </summary>
        public List<ImageDimension> ReferencedDimensions { get { return referencedDimensions; } set { this.referencedDimensions = value; } }
        /// <summary>
        /// When this is null, keys come from GetTransformableItemKey(InputBounds); otherwise the
        /// collection's overload that takes these dimensions is used.
        /// </summary>
        private List<ImageDimension> referencedDimensions;

        /// <summary>
        /// Determines if diagnostic info will be written
        /// </summary>
        public bool DiagnosticInfo { get; set; }

        /// <summary>
        /// The method that will be called if an abnormality occured
        /// </summary>
        /// <remarks>
        /// If registered, this method will allways be called. 
        /// The sole caller must determine if there is an abnormality during transformation or not.
        ///</remarks>
        public AbnormalityDelegate Abnormality { get; set; }

        /// <summary>
        /// Determines if the first offset of a ranged tile will be zero.
        /// </summary>
        public bool ZeroOffsetTiles { get; set; }

        /// <summary>
        /// Determines if the calcualtion may take place within the CPP module.
        /// </summary>
        public bool UseCPP { get; set; }

        #endregion
        #region Protected and Private

        /// <summary>
        /// Specifies the bounds of the output images
        /// </summary>
        protected SubsetBounds OutputBounds { get; set; }

        /// <summary>
        /// Specifies the bounds of the input images
        /// </summary>
        protected SubsetBounds InputBounds { get; set; }

        /// <summary>
        /// Specifies the current processed view
        /// </summary>
        protected View CurrentView { get; set; }

        /// <summary>
        /// Prepare parameters for execution.
        /// </summary>
        protected override void PreExecuteOverride()
        {
            // Runs only when no collection was assigned; a collection supplied by the caller is
            // used as is.
            if (this.TransformableItemsCollection == null)
            {
                OpenFileDialog dialog = new OpenFileDialog();

                dialog.InitialDirectory = ApplicationEnvironment.Instance.GetFolderPath(SpecialFolder.Documents);
                dialog.Title = "Open Document";
                dialog.Multiselect = false;

                dialog.Filter = "Affine files (*.xml, *.ziaff)|*.xml;*.ziaff|All files (*)|*";
                dialog.ShowDialog();

                this.TransformableItemsCollection = new TransformableItemsCollection(this.ExecuteSite);
                // The collection is built with the current ExecuteSite, and Load receives the
                // dialog's FileName.
                this.TransformableItemsCollection.Load(dialog.FileName);

                transformationInfoEntered = true;
            }

            // Clearing both bounds means that any primitive built before the per-accessor bounds
            // are set gets no center translations from GetOriginTransform.
            this.InputBounds = null;
            this.OutputBounds = null;

            // Call base method.
            base.PreExecuteOverride();
        }

        /// <summary>
        /// Calculates the output image bounds
        /// </summary>
        /// <param name="inputImageDocument">
        /// The source image document
        /// </param>
        /// <returns>
        /// Returns the subset bounds of the output images.
        /// </returns>
        protected virtual SubsetBounds GetOutputBounds(ImageDocument inputImageDocument)
        {
            // With CurrentView null, GetOriginTransform returns its starting matrix, so the
            // primitive built here carries no view matrix.
            this.InputBounds = inputImageDocument.Bounds.Clone();
            this.OutputBounds = inputImageDocument.Bounds.Clone();
            this.CurrentView = null;
            GetAffinePrimitive();
            // Output is enlarged only with ForceSizes and no ROI: each view's primitive maps the
            // document bounds, and the results are merged into one enclosing box.
            if (ForceSizes && this.RoiBounds == null)
            {
                SubsetBounds enclosingBounds = new SubsetBounds();
                this.InputBounds = inputImageDocument.Bounds.Clone();
                this.OutputBounds = inputImageDocument.Bounds.Clone();
                this.CurrentView = null;
                SubsetBounds primitiveBounds;
                foreach (TransformableItems transformableItems in TransformableItemsCollection)
                    foreach(View view in transformableItems) 
                    {
                        // Setting CurrentView before GetAffinePrimitive is what makes each
                        // primitive carry that view's matrix, offset by the document-bounds
                        // centers.
                        this.CurrentView = view;
                        primitiveBounds = GetAffinePrimitive().GetBounds(inputImageDocument.Bounds);
                        enclosingBounds.Union(primitiveBounds);
                    }
                this.CurrentView = null;
                // The bounds are reset so that primitives built later do not keep the
                // whole-document bounds.
                this.InputBounds = this.OutputBounds = null;

                // If no view gave valid X and Y extents, for example because the collection is
                // empty, the input document bounds are used unchanged.
                if (!enclosingBounds.ValidX || !enclosingBounds.ValidY)
                    return inputImageDocument.Bounds.Clone();

                return enclosingBounds;
            }

            return inputImageDocument.Bounds.Clone();
        }
        
        /// <summary>
        /// Returns the scaling from the reference
        /// </summary>
        /// <param name="reference">
        /// Reference scaling
        /// </param>
        /// <returns>
        /// Returns the scaling.
        /// </returns>
        protected virtual Scaling GetScaling(Scaling reference)
        {
            Matrix m;
            foreach(TransformableItems transformableItems in TransformableItemsCollection)
                foreach (View view in transformableItems)
                {
                    m = view.Matrix;
                    // Picks the first view whose diagonal entries all lie within 0.001 of 1; for
                    // example 1.0004 passes and 1.002 fails. Null is returned when no view
                    // qualifies.
                    if (Math.Abs(m[0, 0] - 1) < 0.001 && Math.Abs(m[1, 1] - 1) < 0.001 && Math.Abs(m[2, 2] - 1) < 0.001)
                    {
                        // CurrentView is set only long enough to build the primitive, then
                        // cleared, so the shared state is the same as before the call.
                        this.CurrentView = view;
                        Scaling scaling = GetAffinePrimitive().GetScaling(reference);
                        this.CurrentView = null;
                        return scaling;
                    }
                }

            return null;
        }

        /// <summary>
        /// Executes the ImageAccessor arrays.
        /// </summary>
        /// <param name="inputImageAccessorArray">
        /// Input image accessors
        /// </param>
        /// <param name="outputImageAccessorArray">
        /// Output image accessors
        /// </param>
        protected override void ExecuteImageAccessorArray(ImageAccessor[] inputImageAccessorArray, ImageAccessor[] outputImageAccessorArray)
        {
            // These subset bounds give the centers that GetOriginTransform uses for the primitives
            // built during this accessor pass.
            this.InputBounds = inputImageAccessorArray[0].Bounds.Clone();
            this.OutputBounds = outputImageAccessorArray[0].Bounds.Clone();

            // Key "0" is tried first, so a collection stored under that single key serves every
            // subset; only when it is absent is a key derived from the bounds.
            string transformableItemKey = "0";
            TransformableItemsCollection transformables = this.TransformableItemsCollection;
            if (!transformables.Contains(transformableItemKey))
            {
                if (ReferencedDimensions == null)
                    transformableItemKey = GetTransformableItemKey(InputBounds);
                else
                    transformableItemKey = TransformableItemsCollection.GetTransformableItemKey((this.InputImages[0] as ImageDocument).Bounds, InputBounds, this.UsedImageDimension, this.RegisterDimension, ReferencedDimensions);
            }

            // If the key is missing, there is no entry for the offset, or the view's transform is
            // invalid, control falls through and the output is filled with zeros.
            if (transformables.Contains(transformableItemKey))
            {
                // The view is chosen by position along the register dimension; for example, a
                // start of 12 with RegisterDimensionOffset 10 selects the view stored under "2".
                int offset = InputBounds.GetStart(this.RegisterDimension) - this.RegisterDimensionOffset;
                if (transformables[transformableItemKey].Contains(offset.ToString()))
                {
                    View currentTransformable = transformables[transformableItemKey, offset];
                    if (currentTransformable.TransformValid)
                    {
                        if (DiagnosticInfo)
                        {
                            // The entries are added with the fixed bottom row 0,0,0,1 first, then
                            // rows 2, 1 and 0 of the view matrix, and the heading last; each value
                            // is written in scientific notation with up to three decimals.
                            LocalEventLog.Instance.Add(new UserInformation(UserInformationType.Info, String.Format("a30={0:0.###E+0} | a31={1:0.###E+0} | a32={2:0.###E+0} | a33={3:0.###E+0}", 0, 0, 0, 1)));
                            LocalEventLog.Instance.Add(new UserInformation(UserInformationType.Info, String.Format("a20={0:0.###E+0} | a21={1:0.###E+0} | a22={2:0.###E+0} | a23={3:0.###E+0}", currentTransformable.Matrix[2, 0], currentTransformable.Matrix[2, 1], currentTransformable.Matrix[2, 2], currentTransformable.Matrix[2, 3])));
                            LocalEventLog.Instance.Add(new UserInformation(UserInformationType.Info, String.Format("a10={0:0.###E+0} | a11={1:0.###E+0} | a12={2:0.###E+0} | a13={3:0.###E+0}", currentTransformable.Matrix[1, 0], currentTransformable.Matrix[1, 1], currentTransformable.Matrix[1, 2], currentTransformable.Matrix[1, 3])));
                            LocalEventLog.Instance.Add(new UserInformation(UserInformationType.Info, String.Format("a00={0:0.###E+0} | a01={1:0.###E+0} | a02={2:0.###E+0} | a03={3:0.###E+0}", currentTransformable.Matrix[0, 0], currentTransformable.Matrix[0, 1], currentTransformable.Matrix[0, 2], currentTransformable.Matrix[0, 3])));
                            LocalEventLog.Instance.Add(new UserInformation(UserInformationType.Info, String.Format("Transformation of view {0} with matrix:", currentTransformable.Index))); 
                        }
                        // CurrentView must be set before the base pass because every primitive
                        // built during it reads the view from this member; clearing it afterwards
                        // keeps the view out of later calls.
                        this.CurrentView = currentTransformable;
                        base.ExecuteImageAccessorArray(inputImageAccessorArray, outputImageAccessorArray);
                        this.CurrentView = null;
                        return;
                    }
                }
            }

            // no or invalid registration data available set output to zero
            outputImageAccessorArray[0].Fill(0f);
        }

        /// <summary>
        /// Returns the primitive which performs the calculations
        /// </summary>
        /// <returns>
        /// Returns the current primitive.
        /// </returns>
        protected override ImageProcessingPrimitive GetPrimitive()
        {
            // A new primitive is built on each call from the current view, bounds and settings, so
            // nothing is cached between calls.
            return GetAffinePrimitive();
        }

        /// <summary>
        /// Pre Executes the 2D image function
        /// </summary>
        /// <param name="tileContext">
        /// Holds necessary processing parameters for each image
        /// </param>
        protected override void PreExecute2d(TileContext tileContext)
        {
            // After the base preparation, a primitive built for the current view adjusts the tile
            // context through TransformTileContext.
            base.PreExecute2d(tileContext);

            Affine2d ip = this.Get2dPrimitive();
            ip.TransformTileContext(tileContext);
        }

        /// <summary>
        /// Executes the 2D image function
        /// </summary>
        /// <param name="inputs2d">
        /// input tiles
        /// </param>
        /// <param name="outputs2d">
        /// output tiles
        /// </param>
        /// <param name="tileContext">
        /// Holds necessary processing parameters for each image 
        /// </param>
        protected override void Execute2d(Image2d[] inputs2d, Image2d[] outputs2d, TileContext tileContext)
        {
            // The output tile takes the input's settings without its pixels, then is sized to the
            // context's output rectangle with the input pixel type.
            outputs2d[0].InitializeFrom(inputs2d[0], Image2dInitializeModes.NoCopy);
            outputs2d[0].Initialize(tileContext.OutputRect.Width, tileContext.OutputRect.Height, inputs2d[0].PixelType);

            // A fresh primitive is built, and ModifyMatrix adjusts its matrix with the tile
            // context before execution.
            Affine2d ip = this.Get2dPrimitive();
            ip.ModifyMatrix(tileContext);

            // ExecuteSite is attached only for the duration of Execute and detached afterwards.
            ip.ExecuteSite = this.ExecuteSite;
            ip.Execute(inputs2d[0], outputs2d[0]);
            ip.ExecuteSite = null;
        }

        /// <summary>
        /// Pre Executes the 3D image function
        /// </summary>
        /// <param name="blockContext">
        /// Holds necessary processing parameters for each image
        /// </param>
        protected override void PreExecute3d(BlockContext blockContext)
        {
            base.PreExecute3d(blockContext);

            Affine3d ip = this.Get3dPrimitive();
            ip.TransformTileContext(blockContext);
        }

        /// <summary>
        /// Executes the 3D image function
        /// </summary>
        /// <param name="inputs3d">
        /// input tiles
        /// </param>
        /// <param name="outputs3d">
        /// output tiles
        /// </param>
        /// <param name="blockContext">
        /// Holds necessary processing parameters for each image
        /// </param>
        protected override void Execute3d(Image3d[] inputs3d, Image3d[] outputs3d, BlockContext blockContext)
        {
            // As in the 2D path, the output block copies the input settings without pixels, then
            // is sized to the output box with the input pixel type.
            outputs3d[0].InitializeFrom(inputs3d[0], Image3dInitializeModes.DontCopyPixels);
            outputs3d[0].Initialize(blockContext.OutputBox.Width, blockContext.OutputBox.Height, blockContext.OutputBox.Depth, inputs3d[0].PixelType);

            // Here the 3D primitive's matrix is adjusted with the block context before execution.
            Affine3d ip = this.Get3dPrimitive();
            ip.ModifyMatrix(blockContext);

            ip.ExecuteSite = this.ExecuteSite;
            ip.Execute(inputs3d[0], outputs3d[0]);
            ip.ExecuteSite = null;
        }

        /// <summary>
        /// Returns the registration key given dimensions
        /// </summary>
        /// <param name="subsetBounds">
        /// Bounds of the registred items
        /// </param>
        /// <returns>
        /// Returns a string which represents the key of a view collection
        /// </returns>
        protected virtual string GetTransformableItemKey(SubsetBounds subsetBounds)
        {
            // The key is derived from the whole input document's bounds, the subset bounds,
            // UsedImageDimension and RegisterDimension.
            return TransformableItemsCollection.GetTransformableItemKey((this.InputImages[0] as ImageDocument).Bounds, subsetBounds, this.UsedImageDimension, RegisterDimension);
        }


        /// <summary>
        /// Combines the virtual origin transformation for a view with user defined registration matrix affine transforms
        /// </summary>
        /// <param name="currentView">
        /// The current view which may be null
        /// </param>
        /// <param name="inputBounds">
        /// The bounds of the input image document which may be null
        /// </param>
        /// <param name="outputBounds">
        /// The bounds of the output image document which may be null
        /// </param>
        /// <returns>
        /// Returns the modified registration matrix.
        /// </returns>
        /// <remarks>
        /// Since the origin is at x=y=z=0 but the affine transforms rotate and scale about the calculated world coordinate zero, we have to add translations to transform image zero,
        /// if both bounds are specified. For the case, that both image documents have the same size the translations will be 0.
        /// </remarks>
        protected virtual Matrix GetOriginTransform(View currentView, SubsetBounds inputBounds, SubsetBounds outputBounds)
        {
            // The matrix returned unchanged when currentView is null.
            Matrix modifiedMatrix = new Matrix(3, 4, true);

            if (currentView != null)
            {
                #region origin transform

                ImageDimension usedDim = this.UsedImageDimension;
                Vector inputCenter = null;
                Vector outputCenter = null;
                if (inputBounds != null && outputBounds != null)
                {
                    // Each center is half the size plus the start; for example, SizeX 512 with
                    // StartX 0 gives 256. The z component stays 0 unless UsedImageDimension is
                    // neither X nor Y.
                    inputCenter          = new Vector(new double[] { inputBounds.SizeX/2 + inputBounds.StartX, inputBounds.SizeY/2 + inputBounds.StartY, 0});
                    outputCenter         = new Vector(new double[] { outputBounds.SizeX/2 + outputBounds.StartX, outputBounds.SizeY/2 + outputBounds.StartY, 0});
                    if (usedDim != ImageDimension.X && usedDim != ImageDimension.Y)
                    {
                        inputCenter[2]   = inputBounds.GetSize(usedDim) / 2 + inputBounds.GetStart(usedDim);
                        outputCenter[2]  = outputBounds.GetSize(usedDim) / 2 + outputBounds.GetStart(usedDim);
                    }
                }

                // The view matrix is used as is unless the input has X and Y distance-unit
                // scaling. In that case a matrix scaled by the micrometer sizes replaces it: 2D
                // when Z is missing or processing is 2D, otherwise 3D.
                Matrix registrationMatrix = currentView.Matrix;
                ImageDocument imageDocument = this.Input as ImageDocument;
                if (imageDocument != null)
                {
                    DistanceUnitItem x = imageDocument.Metadata.Scaling["X"] as DistanceUnitItem;
                    DistanceUnitItem y = imageDocument.Metadata.Scaling["Y"] as DistanceUnitItem;
                    DistanceUnitItem z = imageDocument.Metadata.Scaling["Z"] as DistanceUnitItem;
                    if (x != null && y != null)
                    {
                        if (z == null || this.ProcessingDimension == ImageDimension.None)
                        {
                            Vector scaling = new Vector(new double[] { x.TotalMicrometers, y.TotalMicrometers});
                            registrationMatrix = CurrentView.GetScaledMatrix(scaling);
                        }
                        else if (x != null && y != null && z != null)
                        {
                            Vector scaling = new Vector(new double[] { x.TotalMicrometers, y.TotalMicrometers, z.TotalMicrometers });
                            registrationMatrix = CurrentView.GetScaledMatrix(scaling);
                        }
                    }
                }

                // For landmark, registration and point views both centers are negated. When they
                // differ, the origin transform is built from the negated input and output centers;
                // otherwise the scaled registration matrix is returned directly.
                if (currentView.Modality == Modality.Landmarks
                    || currentView.Modality == Modality.Registrations
                    || currentView.Modality == Modality.Points)
                {
                    modifiedMatrix = registrationMatrix;
                    if (inputCenter != null && outputCenter != null)
                    {
                        //x, y and z are rotated and scaled about WorldCoodinate 0. So we have to move inputCenter 0 to WorldCoordinate 0 -> inputCenter *= -1; OutputCenter too
                        inputCenter *= -1;
                        outputCenter *= -1;
                        if (inputCenter != outputCenter)
                        {
                            modifiedMatrix = new Matrix(registrationMatrix.GetOriginTransform(inputCenter, outputCenter));
                        }
                    }

                    return modifiedMatrix;

                }
                // For other modalities the matrix is re-centered from the input center to the
                // output center. With ForceSizes, or when a bound is missing, the scaled
                // registration matrix is used without re-centering.
                if (!ForceSizes && inputCenter != null && outputCenter != null)
                {
                    // currently: if ForceSizes = true, the type of input and output image is the same 
                    // therefore the image centers should be the same. 

                    modifiedMatrix = new Matrix(registrationMatrix.GetOriginTransform(inputCenter, outputCenter));
                }
                else modifiedMatrix = registrationMatrix;
                #endregion
            }

            return modifiedMatrix;
        }

        /// <summary>
        /// Does nothing unless a handler is registered; it passes the collection, the input bounds
        /// (null when there is no input) and resultBounds, which is null by default.
        /// </summary>
        protected void DetectAbnormality(SubsetBounds resultBounds = null)
        {
            if (Abnormality != null)
            {
                SubsetBounds inputBounds = Input != null ? Input.Bounds : null;
                Abnormality(TransformableItemsCollection, inputBounds, resultBounds);
            }
        }

        /// <summary>
        /// Returns the primitive
        /// </summary>
        /// <returns>
        /// Returns the current primitive.
        /// </returns>
        private ImageProcessingPrimitive GetAffinePrimitive()
        {
            // IsMultiDimensional selects Affine3d; otherwise an Affine2d is built.
            if (this.IsMultiDimensional)
                return Get3dPrimitive();

            return Get2dPrimitive();
        }

        /// <summary>
        /// Returns a new description of the current image function and the inner primitive
        /// </summary>
        /// <returns>
        /// Returns the current primitive.
        /// </returns>
        private Affine2d Get2dPrimitive()
        {
            // Each call builds a new primitive, taking its matrix from GetOriginTransform with the
            // current CurrentView, InputBounds and OutputBounds.
            return new Affine2d(this.UseCPP)
            {
                Interpolation = this.Interpolation,
                BackgroundPixel = backgroundPixel,
                Matrix = (double[,])this.GetOriginTransform(this.CurrentView, this.InputBounds, this.OutputBounds),
            };
        }

        /// <summary>
        /// Returns a new description of the current image function and the inner primitive
        /// </summary>
        /// <returns>
        /// Returns the current primitive.
        /// </returns>
        private Affine3d Get3dPrimitive()
        {
            // Unlike the 2D primitive, this one also receives the used third dimension and the
            // ForceSizes setting.
            return new Affine3d(this.UseCPP)
            {
                Interpolation = this.Interpolation,
                BackgroundPixel = backgroundPixel,
                ThirdDimension = this.UsedImageDimension,
                ForceSizes = this.ForceSizes,

                Matrix = (double[,])this.GetOriginTransform(this.CurrentView, this.InputBounds, this.OutputBounds),
            };
        }

        /// <summary>
        /// Passed as BackgroundPixel to every primitive that Get2dPrimitive and Get3dPrimitive
        /// build.
        /// </summary>
        object backgroundPixel;

        #endregion
    }
}
