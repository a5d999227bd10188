/*
 * Configures a PSFBeadAverage function and previews its input as one composite image of three
 * orthogonal projections, optionally overlaid with detected bead positions and dashed exclusion
 * ellipses. When the function's Input changes, the view model estimates BeadProximity from a
 * theoretical PSF and hands the input to the nested OrthoViewGenerator. The generator runs three
 * OrthoView jobs asynchronously and copies their results into the shared preview image. Each
 * finished projection starts a LocalExtrema search on that projection. Once all three searches
 * finish, the function turns their results into 3D and proximity-filtered bead locations, and the
 * view model redraws its graphics layer. Two counters in the generator track how many projections
 * and searches have completed, and IsRunning gates recomputation on them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.ComponentModel;
using Zenlelio.Micro.Document;
using Zenlelio.Micro.Graphics;
using Zenlelio.Micro.Processing;
using Zenlelio.Micro.Reflection;
using CyriTix;
using CyriTix.View;
using CyriTix.ViewModels;
using Zenlelio.Micro.Scripting;
using Zenlelio.Micro.Application;
using DocumentContainer = Zenlelio.Micro.Application.DocumentContainer;
using Zenlelio.Micro.LM.Application;
using Zenlelio.Micro.Processing.Numerics;
using Zenlelio.Micro.Processing.Primitives;
using Vector = Zenlelio.Micro.Processing.Numerics.Vector;


namespace Zenlelio.Micro.Processing.ViewModels
{
    /// <summary>
    /// Contains the PSFBeadAverageViewModel class.
    /// </summary>
    [DataContextEntry("PSFBeadAverageViewModel")]
    public class PSFBeadAverageViewModel : ExtendedViewModelBase, IGetFunction
    {
        /// <summary>
        /// Created lazily by PreviewViewInfo around an empty ImageDocument; that document is the
        /// output the generator writes the composite projection into.
        /// </summary>
        private DocumentContainer viewContainer;
        private OrthoViewGenerator viewGenerator;
        /// <summary>
        /// Backs ShowPoints; when false, ShowGraphics only empties the layer and the property
        /// setters skip recomputing locations.
        /// </summary>
        bool showPoints;

        /// <summary>
        /// Default constructor.
        /// </summary>
        public PSFBeadAverageViewModel()
        {
            this.Function = new PSFBeadAverage();
            // Setting Isotropic to false here overrides the true the generator gives each
            // OrthoView, so Execute keeps both axial stretch ratios at 1 unless Isotropic is set
            // again.
            viewGenerator = new OrthoViewGenerator(this) { Isotropic = false };
            // Observing the function is what routes its "Input" change to
            // OnObservedObjectPropertyChanged, which starts the preview.
            this.StartListening(this.Function);
        }


        #region datacontext

        public PSFBeadAverage Function { get; private set; }

        public double BeadProximity
        {
            get { return this.Function.BeadProximity; }
            set
            {
                if (value != this.Function.BeadProximity)
                {
                    this.Function.BeadProximity = value;
                    this.OnPropertyChanged("BeadProximity");
                    // Only the proximity filtering is redone, from the raw locations already
                    // found; no new extrema search is run.
                    if (showPoints)
                    {
                        viewGenerator.UpdateProximityLocations();
                    }
                }
            }
        }


        public double LogCurvature
        {
            get { return this.Function.LogCurvature; }
            set
            {
                if (value != this.Function.LogCurvature)
                {
                    this.Function.LogCurvature = value;
                    this.OnPropertyChanged("LogCurvature");
                    // A new curvature changes what counts as an extremum, so all three searches
                    // are rerun and the redraw follows when they complete.
                    if (showPoints)
                    {
                        viewGenerator.UpdateRawExtremaLocations();
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the ShowPoints property.
        /// </summary>
        public bool ShowPoints
        {
            get { return this.showPoints; }
            set
            {
                if (value != this.showPoints)
                {
                    this.showPoints = value;
                    this.OnPropertyChanged("ShowPoints");

                    // Turning points on reruns the searches with current parameters; ShowGraphics
                    // then runs at once, drawing the proximity locations already stored, or just
                    // emptying the layer when turning off.
                    if (value)
                    {
                        viewGenerator.UpdateRawExtremaLocations();
                    }
                    ShowGraphics();
                }
            }
        }

        /// <summary>
        /// Gets the preview view info.
        /// </summary>
        public ViewInfo PreviewViewInfo
        {
            get
            {
                // The container is built on first access and reused, so every call returns a view
                // of the same preview document; the result is null if no view uses an
                // Image2dViewModel.
                if (viewContainer == null)
                {
                    ImageDocument image = new ImageDocument();
                    viewContainer = new DocumentContainer(image);
                }
                return (from v in this.viewContainer.ViewInfos where v.Viewer is Image2dViewModel select v).FirstOrDefault();
            }
        }

        /// <summary>
        /// Gets the input image.
        /// </summary>
        public IImage Image
        {
            // The function's input; this is the image that Execute projects.
            get { return this.Function.Input; }
        }

        /// <summary>
        /// Gets Function object.
        /// </summary>
        public FunctionBase GetFunction()
        {
            return this.Function;
        }

        /// <summary>
        /// Called by the generator each time proximity locations are recomputed.
        /// </summary>
        internal void OnLocationsChanged()
        {
            ShowGraphics();
        }

        /// <summary>
        /// Called once all three projections are in the preview, so bindings on Image re-read it.
        /// </summary>
        internal void OnProjectionsChanged()
        {
            RaisePropertyChanged("Image");
        }

        #endregion datacontext




        #region event_handler
        protected override void OnObservedObjectPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnObservedObjectPropertyChanged(sender, e);

            switch (e.PropertyName)
            {
                case "Input":
                    {
                        // Only a present image gets a proximity estimate; the preview is rebuilt
                        // either way, and a null Image makes Execute empty it.
                        if (Image != null)
                        {
                            

                            Vector voxelSize = VoxelSizeInMicrons(Image.GetMetadata().Scaling);
                            if (voxelSize == null)
                                voxelSize = new Vector(1, 1, 1);

                            TheoreticalPSF tp = new TheoreticalPSF(Image as ImageDocument);
                            // The proximity is derived only when the PSF's text does not contain
                            // "Indeterminate"; otherwise the previous BeadProximity stays.
                            if (!(tp.ToString().Contains("Indeterminate")))
                                {
                                double transverse;
                                double axial;

                                transverse = 3 * tp.ChannelParameters[0].Info.TransverseFWHM;
                                axial = 4 * tp.ChannelParameters[0].Info.AxialFWHM;

                                // The larger of three transverse and four axial widths wins, e.g.
                                // FWHMs 0.25 and 0.7 give max(0.75, 2.8) = 2.8; going through the
                                // property also refreshes proximity locations when points are
                                // shown.
                                BeadProximity = Math.Max(transverse, axial);
                            }
                        }

                        // Old markers refer to the previous image, so they are removed before the
                        // new input is projected.
                        ClearGraphics();
                        viewGenerator.Execute(Image, PreviewViewInfo.Document as IImage);
                        break;
                    }

                default:
                    break;
            }
        }
        #endregion event_handler

        
        #region private_function_members

        /// <summary>
        /// Finds an ellipse by name or adds one with thickness 1 and hidden measurement, then
        /// always sets stroke, dash style and protection, so repeated calls with one name restyle a
        /// single element instead of adding another.
        /// </summary>
        static EllipseGraphics GetEllipseGraphics(GraphicElementCollection elements, Color colour, LineDrawStyle style, string name)
        {
            EllipseGraphics eg = elements.FindName(name) as EllipseGraphics;
            if (eg == null)
            {
                eg = new EllipseGraphics();
                elements.Add(eg);
                eg.Name = name;
                eg.IsMeasurementVisible = false;
                eg.StrokeThickness = 1.0;
            }
            eg.Stroke = new SolidColorBrush(colour);
            eg.LineDrawStyle = style;
            eg.IsProtected = true;

            return eg;
        }

        /// <summary>
        /// Draws a white solid marker and a dashed ellipse of the given radii in the given colour,
        /// centred on the point's first two coordinates.
        /// </summary>
        void DrawPoint(GraphicLayer layer, Vector point, double radiusX, double radiusY, Color colour)
        {
            const double pointRadius = 5.0;
            // The marker keeps the dashed ellipse's aspect with its shorter radius at 5: radii 4
            // and 2 give ratio 0.5, so rx = 5 / 0.5 = 10 and ry = 5; radii 2 and 6 give ratio 3,
            // so rx = 5 and ry = 15.
            double ratio = radiusY / radiusX;
            double rx = pointRadius / ((ratio < 1) ? ratio : 1);
            double ry = pointRadius * ((ratio > 1) ? ratio : 1);

            // ellipse with white outline to identify locations
            EllipseGraphics eg = GetEllipseGraphics(layer.Elements, Color.FromRgb(255, 255, 255), LineDrawStyle.Solid, point.ToString() + String.Format(" {0:g2}", pointRadius) + " marker");
            eg.SetEllipse(point[0], point[1], rx, ry);

            // ellipse representing the proximity measurement
            eg = GetEllipseGraphics(layer.Elements, colour, LineDrawStyle.Dash, point.ToString() + String.Format(" {0:g2}", radiusX));
            eg.SetEllipse(point[0], point[1], radiusX, radiusY);

        }

        /// <summary>
        /// Clear graphics from the image
        /// </summary>
        private void ClearGraphics(string layerName = null)
        {

            // Uses the layer found by layerName, null by default, and does nothing if the preview
            // document or that layer is absent.
            if (PreviewViewInfo.Document is ImageDocument image)
            {
                GraphicLayer layer = image.Metadata.Layers.FindName(layerName);
                if (layer != null)
                {
                    layer.Elements.Clear();
                }
            }
        }

        /// <summary>
        /// Rebuilds the overlay: the layer is found or created as an active internal layer, always
        /// emptied, then refilled only when points are shown and proximity locations exist.
        /// </summary>
        private void ShowGraphics(string layerName=null)
        {
            if (PreviewViewInfo.Document is ImageDocument image)
            {
                DisplaySetting ds = image.Metadata.DisplaySetting;

                GraphicLayer layer = image.Metadata.Layers.FindName(layerName);
                if (layer == null)
                {
                    layer = new GraphicLayer(layerName);
                    layer.Active = true;
                    layer.Usage = "Internal";
                    image.Metadata.Layers.Add(layer);
                }
                layer.Elements.Clear();

                if (showPoints)
                {
                    List<Vector[]> locations = this.viewGenerator.ProximityLocations;
                    if (locations != null)
                    {
                        Vector sizes = VoxelSizeInMicrons(image.Metadata.Scaling);
                        // BeadProximity is treated as a diameter and turned into per-axis pixel
                        // radii by dividing by the voxel size in microns; 2 with voxel size (0.1,
                        // 0.1, 0.5) gives radii (10, 10, 2).
                        double rlen = BeadProximity * 0.5;

                        Vector relements = new Vector(rlen, rlen, rlen);

                        // Without scaling, the radii are used directly as pixels.
                        if (sizes != null)
                        {
                            relements /= sizes;
                        }

                        // Locations are listed per channel, so index i selects the channel colour
                        // for that list.
                        for (int i = 0; i < locations.Count; i++)
                        {
                            Vector[] ops = locations[i];
                            Color clr = ds.Channels[i].Color;

                            foreach (Vector p in ops)
                            {
                                // Each bead is drawn three times: in X-Y at its position, in the
                                // band below the frontal image using X and Z, and in the band to
                                // its right using Z and Y, each with the radii of the matching two
                                // axes.
                                DrawPoint(layer, p, relements[0], relements[1], clr);

                                Vector frontalOrthoLocation = new Vector(p[0], this.viewGenerator.FrontalImage.Bounds.SizeY + p[2]);
                                DrawPoint(layer, frontalOrthoLocation, relements[0], relements[2], clr);

                                Vector transverseOrthoLocation = new Vector(this.viewGenerator.FrontalImage.Bounds.SizeX + p[2], p[1]);
                                DrawPoint(layer, transverseOrthoLocation, relements[2], relements[1], clr);
                            }
                        }
                    }
                }
            }
        }

        #endregion private_function_members



        #region embedded

        /// <summary>
        /// The voxel size in microns along X, Y and Z, or null when an axis has no distance scaling.
        /// </summary>
        private static Vector VoxelSizeInMicrons(Scaling scaling)
        {
            return scaling["X"] is DistanceUnitItem sx && scaling["Y"] is DistanceUnitItem sy && scaling["Z"] is DistanceUnitItem sz ? new Vector(sx.TotalMicrometers, sy.TotalMicrometers, sz.TotalMicrometers) : null;
        }

        /// <summary>
        /// Builds the composite projection and bead locations asynchronously, holding the view
        /// model only through a weak reference so it does not keep it alive.
        /// </summary>
        class OrthoViewGenerator
        {
            readonly WeakReference container;
            OrthoView oviewFrontal;
            OrthoView oviewTransverse;
            OrthoView oviewSagittal;

            LocalExtrema lextremaFrontal;
            LocalExtrema lextremaTransverse;
            LocalExtrema lextremaSagittal;

            ImageDocument result;
            SubsetBounds inputBounds;

            /// <summary>
            /// Each counter counts completed jobs of its kind out of three; Execute resets both to
            /// 0, and the third completion triggers the next stage.
            /// </summary>
            int orthoViewCompletedCounter;
            int localExtremaCompletedCounter;

            List<Vector[]> raw3dLocations;
            List<Vector[]> proximityLocations;

            public OrthoViewGenerator(PSFBeadAverageViewModel viewModel)
            {
                this.container = new WeakReference(viewModel);
                // Starting at 2 with the extrema counter at 0 makes IsRunning true before the
                // first Execute, so the update methods do nothing until a preview has been built.
                this.orthoViewCompletedCounter = 2;

                // The searches start with the function's current parameters and keep their extrema
                // in ExtremaLocations, which UpdateRawLocations reads; SetIPFParameters recopies
                // the parameters before each rerun.
                PSFBeadAverage beadav = viewModel.Function;
                lextremaFrontal = new LocalExtrema();
                lextremaFrontal.IsJobmanagerVisible = false;
                lextremaFrontal.SmoothingPrior = beadav.SmoothingPrior;
                lextremaFrontal.LogCurvature = beadav.LogCurvature;
                lextremaFrontal.Sigma = beadav.Sigma;
                lextremaFrontal.DeltaSigma = beadav.DeltaSigma;
                lextremaFrontal.ExtremaInPositionList = true;
                lextremaFrontal.CreatePositionList = true;  
                lextremaFrontal.Completed += this.LocalExtrema_Completed;


                lextremaTransverse = new LocalExtrema();
                lextremaTransverse.IsJobmanagerVisible = false;
                lextremaTransverse.SmoothingPrior = beadav.SmoothingPrior;
                lextremaTransverse.LogCurvature = beadav.LogCurvature;
                lextremaTransverse.Sigma = beadav.Sigma;
                lextremaTransverse.DeltaSigma = beadav.DeltaSigma;
                lextremaTransverse.ExtremaInPositionList = true;
                lextremaTransverse.CreatePositionList = true;  
                lextremaTransverse.Completed += this.LocalExtrema_Completed;


                lextremaSagittal = new LocalExtrema();
                lextremaSagittal.IsJobmanagerVisible = false;
                lextremaSagittal.SmoothingPrior = beadav.SmoothingPrior;
                lextremaSagittal.LogCurvature = beadav.LogCurvature;
                lextremaSagittal.Sigma = beadav.Sigma;
                lextremaSagittal.DeltaSigma = beadav.DeltaSigma;
                lextremaSagittal.ExtremaInPositionList = true;
                lextremaSagittal.CreatePositionList = true;
                lextremaSagittal.Completed += this.LocalExtrema_Completed;


                // The three projections differ only in ViewDirection, in the Size set by Execute
                // and in the handler that places their output.
                oviewFrontal = new OrthoView();
                oviewFrontal.Output = new ImageDocument();
                oviewFrontal.FrontalDimension = ImageDimension.Z;
                oviewFrontal.IsJobmanagerVisible = false;
                oviewFrontal.Isotropic = true;
                oviewFrontal.Start = 0;
                oviewFrontal.ViewDirection = ViewDirection.Frontal;
                oviewFrontal.ImageAccessorSplitMode = ImageSubsetSplitMode.ByDimensionality;
                oviewFrontal.Completed += this.OvFrontal_Completed;

                oviewTransverse = new OrthoView();
                oviewTransverse.Output = new ImageDocument();
                oviewTransverse.FrontalDimension = ImageDimension.Z;
                oviewTransverse.IsJobmanagerVisible = false;
                oviewTransverse.Isotropic = true;
                oviewTransverse.Start = 0;
                oviewTransverse.ViewDirection = ViewDirection.Transverse;
                oviewTransverse.ImageAccessorSplitMode = ImageSubsetSplitMode.ByDimensionality;
                oviewTransverse.Completed += this.OvTransversal_Completed;

                oviewSagittal = new OrthoView();
                oviewSagittal.Output = new ImageDocument();
                oviewSagittal.FrontalDimension = ImageDimension.Z;
                oviewSagittal.IsJobmanagerVisible = false;
                oviewSagittal.Isotropic = true;
                oviewSagittal.Start = 0;
                oviewSagittal.ViewDirection = ViewDirection.Sagittal;
                oviewSagittal.ImageAccessorSplitMode = ImageSubsetSplitMode.ByDimensionality;
                oviewSagittal.Completed += this.OvSagittal_Completed;
            }

            /// <summary>
            /// True while either counter is below 3, so it stays true until all three projections
            /// and all three extrema searches are done.
            /// </summary>
            public bool IsRunning
            {
                get { return orthoViewCompletedCounter < 3 || localExtremaCompletedCounter < 3; }
            }

            /// <summary>
            /// Applied to all three views and read by Execute to decide whether Z is stretched by
            /// voxel-size ratios.
            /// </summary>
            public bool Isotropic
            {
                get { return oviewFrontal.Isotropic; }
                set
                {
                    oviewFrontal.Isotropic = value;
                    oviewTransverse.Isotropic = value;
                    oviewSagittal.Isotropic = value;
                }
            }

            public IImage FrontalImage
            {
                get { return oviewFrontal.Output; }
            }

            public IImage TransverseImage
            {
                get { return oviewTransverse.Output; }
            }

            public IImage SagittalImage
            {
                get { return oviewSagittal.Output; }
            }

            public List<Vector[]> ProximityLocations
            {
                get { return this.proximityLocations; }
            }

            public List<Vector[]> RawLocations {
                get { return this.raw3dLocations; }
            }

            /// <summary>
            /// Gives the projections empty outputs and empties the extrema lists; counters and
            /// stored locations are left unchanged.
            /// </summary>
            public void Clear()
            {
                oviewFrontal.Output = new ImageDocument();
                oviewTransverse.Output = new ImageDocument();
                oviewSagittal.Output = new ImageDocument();
                lextremaFrontal.ExtremaLocations.Clear();
                lextremaTransverse.ExtremaLocations.Clear();
                lextremaSagittal.ExtremaLocations.Clear();
            }

            /// <summary>
            /// Prepares the output as a single-plane composite large enough for all three
            /// projections, then starts them; their completion handlers fill it in.
            /// </summary>
            public void Execute(IImage input, IImage output)
            {
                // With no input or no output, the output is emptied if present and the generator
                // cleared; no job is started.
                if (input == null || output == null)
                {
                    if (output != null)
                    {
                        (output as ImageDocument).Initialize(new SubsetBounds());
                        output.GetMetadata().Clear();
                    }
                    Clear();
                    return;
                }
                this.orthoViewCompletedCounter = 0;
                this.localExtremaCompletedCounter = 0;

                SubsetBounds ib = input.Bounds;

                oviewFrontal.Input = input;
                oviewFrontal.Size = ib.SizeZ;
                oviewTransverse.Input = input;
                oviewTransverse.Size = ib.SizeY;
                oviewSagittal.Input = input;
                oviewSagittal.Size = ib.SizeX;

                // Kept so the completion handlers place projections at offsets of the original X
                // and Y sizes.
                inputBounds = ib.Clone();
                // isotropic?
                DistanceUnitItem xres = input.GetMetadata().Scaling["X"] as DistanceUnitItem;
                DistanceUnitItem yres = input.GetMetadata().Scaling["Y"] as DistanceUnitItem;
                DistanceUnitItem zres = input.GetMetadata().Scaling["Z"] as DistanceUnitItem;

                double ratioXZ = 1;
                double ratioYZ = 1;
                // The ratios stay 1 unless Isotropic is set and all three axes have distance
                // scaling.
                if (this.Isotropic && xres != null && yres != null && zres != null)
                {
                    ratioYZ = zres.Value / xres.Value;
                    ratioXZ = zres.Value / yres.Value;
                }
                
                // The composite is X + Z by Y + Z pixels, rounded: input 100 x 80 x 20 with ratios
                // 1 gives 120 x 100 x 1, and with a Z step five times the Y step SizeX becomes 100
                // + 100 = 200.
                SubsetBounds sb = ib.Clone();
                sb.SizeZ = 1;
                sb.SizeX += (int)(ib.SizeZ * ratioXZ + 0.5);
                sb.SizeY += (int)(ib.SizeZ * ratioYZ + 0.5);

                // The output is cast without a check, so it must be an ImageDocument.
                ImageDocument imageOut = output as ImageDocument;
                imageOut.Initialize(input.PixelType, sb);
                imageOut.SetMetadata(input.GetMetadata().Clone());

                // Stored as the copy target and as the lock shared by all completion handlers.
                this.result = imageOut;

                this.oviewFrontal.ExecuteAsync();
                this.oviewTransverse.ExecuteAsync();
                this.oviewSagittal.ExecuteAsync();
            }

            /// <summary>
            /// Reruns the three searches on the existing projections with current parameters, only
            /// when IsRunning is false.
            /// </summary>
            public void UpdateRawExtremaLocations()
            {
                if (!this.IsRunning)
                {
                    SetIPFParameters();

                    this.localExtremaCompletedCounter = 0;
                    this.lextremaFrontal.ExecuteAsync();
                    this.lextremaTransverse.ExecuteAsync();
                    this.lextremaSagittal.ExecuteAsync();
                }
            }

            /// <summary>
            /// Filters the stored raw locations through the function and asks the view model to
            /// redraw; skipped while IsRunning is true.
            /// </summary>
            public void UpdateProximityLocations()
            {
                if (!this.IsRunning)
                {
                    PSFBeadAverageViewModel vm = this.container.Target as PSFBeadAverageViewModel;

                    this.proximityLocations = vm.Function.GetProximityLocations(this.raw3dLocations);
                    vm.OnLocationsChanged();
                }
            }

            private void LocalExtrema_Completed(object sender, FunctionCompletedEventArgs e)
            {
                // Completions can interleave, so counting and the check for the third result use
                // the same lock as the projection copies.
                lock (result)
                {
                    this.localExtremaCompletedCounter++;
                    this.UpdateRawLocations();
                }

            }


            private void OvFrontal_Completed(object sender, FunctionCompletedEventArgs e)
            {
                IImage output = this.oviewFrontal.Output;

                // The search starts as soon as this projection is ready, without waiting for the
                // other two.
                this.lextremaFrontal.Input = output;
                this.lextremaFrontal.ExecuteAsync();

                lock (result)
                {
                    // Placed at the composite's top-left corner.
                    CopyInto(output, result, new Int32Rect(0, 0, output.Bounds.SizeX, output.Bounds.SizeY));
                    this.UpdateProjection();
                }
            }

            private void OvTransversal_Completed(object sender, FunctionCompletedEventArgs e)
            {
                IImage output = this.oviewTransverse.Output;

                this.lextremaTransverse.Input = output;
                this.lextremaTransverse.ExecuteAsync();

                lock (result)
                {
                    // Placed below the input's X-Y area, starting at row inputBounds.SizeY.
                    CopyInto(output, result, new Int32Rect(0, this.inputBounds.SizeY, output.Bounds.SizeX, output.Bounds.SizeY));
                    this.UpdateProjection();
                }
            }

            private void OvSagittal_Completed(object sender, FunctionCompletedEventArgs e)
            {
                IImage output = this.oviewSagittal.Output;

                this.lextremaSagittal.Input = output;
                this.lextremaSagittal.ExecuteAsync();

                lock (result)
                {
                    // Placed to the right, starting at column inputBounds.SizeX.
                    CopyInto(output, result, new Int32Rect(this.inputBounds.SizeX, 0, output.Bounds.SizeX, output.Bounds.SizeY));
                    this.UpdateProjection();
                }
            }

            /// <summary>
            /// Copies the projection's pixels plane by plane into the composite, its X-Y origin at
            /// rect's X and Y from the composite's X-Y start, in the composite's one Z plane.
            /// </summary>
            private static void CopyInto(IImage source, ImageDocument target, Int32Rect rect)
            {
                using (ImageAccessor sourceAccessor = source.CreateAccessor(source.Bounds))
                using (ImageAccessorCollection planes = sourceAccessor.Split2d())
                {
                    foreach (ImageAccessor plane in planes)
                    {
                        SubsetBounds targetBounds = plane.Bounds.Clone();
                        targetBounds.StartX = target.Bounds.StartX + rect.X;
                        targetBounds.StartY = target.Bounds.StartY + rect.Y;
                        if (targetBounds.Contains(ImageDimension.Z) && target.Bounds.Contains(ImageDimension.Z))
                        {
                            targetBounds.StartZ = target.Bounds.StartZ;
                        }

                        var pixels = new byte[PixelHelper.GetBytesPerPixel(target.PixelType) * rect.Width * rect.Height];
                        plane.CopyPixelsToArray(pixels, target.PixelType);
                        using (ImageAccessor targetAccessor = target.CreateAccessor(targetBounds))
                        {
                            targetAccessor.CopyPixelsFromArray(pixels, target.PixelType);
                        }
                    }
                }
            }

            private void UpdateProjection()
            {
                PSFBeadAverageViewModel vm = this.container.Target as PSFBeadAverageViewModel;

                // Every copy raises a data change so the preview updates per projection; the view
                // model is notified only after the third.
                result.RaiseDataChanged();
                this.orthoViewCompletedCounter++;
                if (this.orthoViewCompletedCounter == 3)
                {
                    vm.OnProjectionsChanged();
                }
            }

            private void UpdateRawLocations()
            {
                // Only the third completion proceeds: each search's extrema are filtered, combined
                // by the function into 3D locations, then proximity-filtered.
                if (this.localExtremaCompletedCounter == 3)
                {
                    PSFBeadAverageViewModel vm = this.container.Target as PSFBeadAverageViewModel;

                    this.raw3dLocations = vm.Function.GetLocationsFromProjections(
                        LocalExtrema.FilterExtremaLocationsArray(this.lextremaFrontal.ExtremaLocations, 0.02, true, 2),
                        LocalExtrema.FilterExtremaLocationsArray(this.lextremaTransverse.ExtremaLocations, 0.02, true, 2),
                        LocalExtrema.FilterExtremaLocationsArray(this.lextremaSagittal.ExtremaLocations, 0.02, true, 2));

                    this.UpdateProximityLocations();
                }
            }

            /// <summary>
            /// Copies the function's smoothing, sigma and curvature settings to all three searches
            /// so reruns match the current values.
            /// </summary>
            private void SetIPFParameters()
            {
                PSFBeadAverage beadav = (this.container.Target as PSFBeadAverageViewModel).Function;

                this.lextremaFrontal.SmoothingPrior = this.lextremaTransverse.SmoothingPrior = this.lextremaSagittal.SmoothingPrior = beadav.SmoothingPrior;
                this.lextremaFrontal.Sigma = this.lextremaTransverse.Sigma = this.lextremaSagittal.Sigma = beadav.Sigma;
                this.lextremaFrontal.DeltaSigma = this.lextremaTransverse.DeltaSigma = this.lextremaSagittal.DeltaSigma = beadav.DeltaSigma;
                this.lextremaFrontal.LogCurvature = this.lextremaTransverse.LogCurvature = this.lextremaSagittal.LogCurvature = beadav.LogCurvature;
            }
        }

        #endregion embedded
    }
}
