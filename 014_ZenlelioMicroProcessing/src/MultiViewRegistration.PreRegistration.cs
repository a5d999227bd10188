/*
 * The rest of MultiViewRegistration's pre-registration (absent from the first commit; written from
 * its callers GetRegistrationInfo and ExecuteCore and from the class's own fields orthoProj,
 * currentDirection and isStatic). One direction: both views are projected orthogonally (the
 * direction names the rotation axis the callers read from it: Transverse looks along X and gives
 * (Z, Y), Sagittal looks along Y and gives (X, Z), OrthoXY looks along Z and gives (X, Y)), the two
 * projections become the two views of a 2D document along the register dimension (the target at
 * its own index, so that the estimates are found for it), and a pre-registration of that document
 * registers them plainly (a 2D document is static: no projections of its own); items[0][1] holds
 * the target's result. All views: every view is registered with the first view of its subset
 * through the projections each method names (the directions ModifyEstimate registers for it), and
 * ConvertFitTo3d turns the results and the view's start estimate into the view's 3D item.
 */
namespace Zenlelio.Micro.Processing
{
    using CyriTix;
    using CyriTix.Primitives;
    using Zenlelio.Micro.Processing.Primitives;
    using System;
    using System.Collections.Generic;
    using Fit = Zenlelio.Micro.Processing.Primitives.RegistrationHelper.Fit;
    using Vector = Zenlelio.Micro.Processing.Numerics.Vector;

    public sealed partial class MultiViewRegistration
    {
        private partial class PreRegistration
        {
            /// <summary>
            /// Registers the orthogonal projections of input and reference along one direction.
            /// </summary>
            /// <param name="direction">The direction.</param>
            /// <param name="input">The input (target) view.</param>
            /// <param name="reference">The reference view.</param>
            /// <param name="registerDimension">The register dimension.</param>
            /// <param name="method">The registration method of the projections.</param>
            /// <param name="preRegMethod">The pre-registration method.</param>
            /// <param name="estimates">The start estimates.</param>
            /// <returns>The items of the two projections; [0][1] is the input's.</returns>
            public static TransformableItemsCollection GetTransformableItems(ViewDirection direction, ImageAccessor input, ImageAccessor reference, ImageDimension registerDimension, RegistrationMethod method, PreRegisterMethods preRegMethod, StartEstimates estimates)
            {
                PreRegistration function = new PreRegistration
                {
                    IsJobmanagerVisible = false,
                    Dimension3rd = ThirdProcessingDimension.None,
                    RegisterDimension = registerDimension,
                    Method = method,
                    PreRegMethod = preRegMethod,
                    Estimates = estimates,
                    Quality = RegistrationQuality.High
                };
                function.currentDirection = direction;

                ImageDocument inputProjection = null;
                ImageDocument referenceProjection = null;
                ImageDocument pair = null;
                try
                {
                    inputProjection = function.Project(input, direction);
                    referenceProjection = function.Project(reference, direction);
                    pair = CreatePair(referenceProjection.CreateAccessor(), inputProjection.CreateAccessor(), input.Bounds.GetStart(registerDimension), registerDimension);

                    function.Input = pair;
                    function.Execute();
                    if (function.LastError != null)
                    {
                        ProcessingExceptionHelper.ThrowIfFaulted("GetTransformableItems", function);
                    }

                    return function.RegistrationItems;
                }
                finally
                {
                    function.Input = null;
                    inputProjection?.Dispose();
                    referenceProjection?.Dispose();
                    pair?.Dispose();
                }
            }

            /// <summary>
            /// Images without a third processing dimension have no orthogonal projections: they
            /// are registered directly.
            /// </summary>
            protected override void PreExecuteOverride()
            {
                base.PreExecuteOverride();
                this.isStatic = this.Dimension3rd == ThirdProcessingDimension.None;
            }

            /// <summary>
            /// Pre-registers every view of each subset with the first view of the subset.
            /// </summary>
            /// <returns>One item per view.</returns>
            private TransformableItemsCollection GetTransformableItems()
            {
                var items = new TransformableItemsCollection();
                ImageDocument document = this.Input as ImageDocument;
                ImageAccessorCollection subsets = this.InputImageAccessors;
                if (document == null || subsets == null)
                {
                    return items;
                }

                ImageDimension[] registerDimensions = { this.RegisterDimension };
                var viewSets = new List<ImageAccessorCollection>();
                int pairCount = 0;
                foreach (ImageAccessor subset in subsets)
                {
                    ImageAccessorCollection views = subset.Split3d(0, null, registerDimensions, false);
                    if (views.Count > 0 && (this.ProcessingSubset == null || this.ProcessingSubset.CoversFully(views[0].Bounds)))
                    {
                        viewSets.Add(views);
                        pairCount += views.Count - 1;
                    }
                }

                foreach (ImageAccessorCollection views in viewSets)
                {
                    ImageAccessor reference = views[0];
                    Fit fit = new Fit();
                    fit.Reset();
                    AppendRegistrationItem(ref items, document.Bounds, reference.Bounds, this.RegisterDimension, this.UsedImageDimension, fit);
                    for (int view = 1; view < views.Count; view++)
                    {
                        if (this.ExecuteSite.CancellationPending)
                        {
                            return items;
                        }

                        ImageAccessor input = views[view];
                        StartEstimate estimate = this.Estimates != null ? this.Estimates[input.Bounds] : null;
                        RegistrationInfo[] info = this.GetProjectionInfos(input, reference, estimate);

                        fit = new Fit();
                        fit.SetInitalEstimate(input.Bounds.SizeX, input.Bounds.SizeY, Math.Max(1, input.Bounds.GetSize(this.ProcessingDimension)));
                        ConvertFitTo3d(fit, info, estimate, this.PreRegMethod);
                        double mse = 0;
                        int count = 0;
                        foreach (RegistrationInfo item in info)
                        {
                            if (!double.IsNaN(item.Rmse))
                            {
                                mse += item.Rmse * item.Rmse;
                                count++;
                            }
                        }

                        fit.MatchMSE = count > 0 ? mse / count : 0;
                        AppendRegistrationItem(ref items, document.Bounds, input.Bounds, this.RegisterDimension, this.UsedImageDimension, fit);
                        this.composer.IncrementProgress(1.0 / pairCount);
                    }
                }

                return items;
            }

            /// <summary>
            /// Registers the projections the method reads in ConvertFitTo3d (as ModifyEstimate
            /// registers them for it); the correlation method gives the 3D translation of the
            /// strongest peak.
            /// </summary>
            private RegistrationInfo[] GetProjectionInfos(ImageAccessor input, ImageAccessor reference, StartEstimate estimate)
            {
                ImageDimension dimension = this.RegisterDimension;
                switch (this.PreRegMethod)
                {
                    case PreRegisterMethods.CorrelationHardwareRotation:
                        {
                            var translation = new Vector(0.0, 0.0, 0.0);
                            List<Peaks> peaks = Correlation.GetPeaks(input, reference);
                            if (peaks != null && peaks.Count > 0 && peaks[0].HasValidData)
                            {
                                Vector shift = peaks[0].Translations[0];
                                for (int i = 0; i < shift.Length && i < 3; i++)
                                {
                                    translation[i] = shift[i];
                                }
                            }

                            return new[] { new RegistrationInfo(translation, new Vector(0.0), new Vector(1.0), double.NaN) };
                        }

                    case PreRegisterMethods.TransHardwareRotation:
                        {
                            // The same test ConvertFitTo3d makes on the rotations it takes.
                            bool hardware = estimate != null && (this.PreRegMethod & PreRegisterMethods.HardwareRotation) != 0;
                            bool rotX = hardware && estimate.RotationX != 0;
                            bool rotY = hardware && estimate.RotationY != 0;
                            bool rotZ = hardware && estimate.RotationZ != 0;
                            RegistrationMethod method = Primitives.RegistrationMethod.TranslationRotation;
                            if (rotX && rotY)
                            {
                                return new[]
                                {
                                    GetRegistrationInfo(ViewDirection.Transverse, input, reference, dimension, method, this.PreRegMethod, this.Estimates),
                                    GetRegistrationInfo(ViewDirection.Sagittal, input, reference, dimension, method, this.PreRegMethod, this.Estimates)
                                };
                            }

                            if (rotX || rotY || rotZ)
                            {
                                ViewDirection direction = rotX ? ViewDirection.Transverse : rotY ? ViewDirection.Sagittal : ViewDirection.Frontal;
                                return new[] { GetRegistrationInfo(direction, input, reference, dimension, method, this.PreRegMethod, this.Estimates) };
                            }

                            return new RegistrationInfo[0];
                        }

                    case PreRegisterMethods.Translation:
                    case PreRegisterMethods.TransRotationXY:
                        return new[]
                        {
                            GetRegistrationInfo(ViewDirection.Transverse, input, reference, dimension),
                            GetRegistrationInfo(ViewDirection.Sagittal, input, reference, dimension)
                        };
                    case PreRegisterMethods.TransRotationX:
                        return new[] { GetRegistrationInfo(ViewDirection.Transverse, input, reference, dimension) };
                    case PreRegisterMethods.TransRotationY:
                        return new[] { GetRegistrationInfo(ViewDirection.Sagittal, input, reference, dimension) };
                    default:
                        return new RegistrationInfo[0];
                }
            }

            /// <summary>
            /// The orthogonal projection of a view seen along the direction's axis (maximum over the
            /// whole extent).
            /// </summary>
            private ImageDocument Project(ImageAccessor image, ViewDirection direction)
            {
                // A copy: a document made straight from the view would share (and dispose) the
                // view's sub blocks.
                ImageDocument source = image.CreateCopy().CreateDocument();
                try
                {
                    switch (direction)
                    {
                        case ViewDirection.Transverse:
                            this.orthoProj.ViewDirection = ViewDirection.Sagittal;
                            this.orthoProj.Size = image.Bounds.SizeX;
                            break;
                        case ViewDirection.Sagittal:
                            this.orthoProj.ViewDirection = ViewDirection.Transverse;
                            this.orthoProj.Size = image.Bounds.SizeY;
                            break;
                        default:
                            this.orthoProj.ViewDirection = ViewDirection.Frontal;
                            this.orthoProj.Size = Math.Max(1, image.Bounds.SizeZ);
                            break;
                    }

                    this.orthoProj.Start = 0;
                    this.orthoProj.Input = source;
                    this.orthoProj.Output = new ImageDocument();
                    this.orthoProj.Execute();
                    if (this.orthoProj.LastError != null)
                    {
                        ProcessingExceptionHelper.ThrowIfFaulted("GetTransformableItems", this.orthoProj);
                    }

                    return (ImageDocument)this.orthoProj.Output;
                }
                finally
                {
                    this.orthoProj.Input = null;
                    this.orthoProj.Output = null;
                    source?.Dispose();
                }
            }

            /// <summary>
            /// A 2D document holding the reference and the input projection as two neighbouring
            /// views along the register dimension, the input at its own index.
            /// </summary>
            private static ImageDocument CreatePair(ImageAccessor reference, ImageAccessor input, int inputIndex, ImageDimension registerDimension)
            {
                int start = Math.Max(0, inputIndex - 1);
                SubsetBounds bounds = input.Bounds.Clone();
                bounds.SetStart(registerDimension, start);
                bounds.SetSize(registerDimension, 2);

                var pair = new ImageDocument();
                pair.Initialize(input.PixelType, bounds);
                CopyView(reference, pair, bounds, start, registerDimension);
                CopyView(input, pair, bounds, start + 1, registerDimension);
                return pair;
            }

            /// <summary>
            /// Copies one projection's pixels into the view at the given index.
            /// </summary>
            private static void CopyView(ImageAccessor source, ImageDocument target, SubsetBounds bounds, int index, ImageDimension registerDimension)
            {
                SubsetBounds viewBounds = bounds.Clone();
                viewBounds.SetStart(registerDimension, index);
                viewBounds.SetSize(registerDimension, 1);
                var pixels = new byte[PixelHelper.GetBytesPerPixel(target.PixelType) * viewBounds.SizeX * viewBounds.SizeY];
                source.CopyPixelsToArray(pixels, target.PixelType);
                target.CreateAccessor(viewBounds).CopyPixelsFromArray(pixels, target.PixelType);
            }
        }
    }
}
