/*
 * Registers the views of a multi-view image against each other and returns the result as a
 * transformable items collection, plus an optional isotropic scale. When the input changes, the
 * outer function reads rotation angles from the V or R dimension metadata into start estimates and
 * computes resolution info. At run time it runs either the full rigid registration or, when the
 * registration method is None, only the pre-registration. The full registration seeds each pyramid
 * run through its estimate hook, either by correlating a small pyramid level or by registering
 * orthogonal projections through the pre-registration's static helpers. Estimates, processing
 * subset and resolution info are copied into whichever helper runs, and its input is detached
 * afterwards.
 */
namespace Zenlelio.Micro.Processing
{
    using Zenlelio.Micro.Diagnostics;
    using CyriTix;
    using CyriTix.Primitives;
    using Zenlelio.Micro.Metadata;
    using Zenlelio.Micro.Processing.Numerics;
    using Zenlelio.Micro.Processing.Primitives;
    using Zenlelio.Micro.Reflection;
    using Zenlelio.Micro.Utilities;
    using System;
    using System.Collections.Generic;
    using Fit = Zenlelio.Micro.Processing.Primitives.RegistrationHelper.Fit;
    using Matrix = Zenlelio.Micro.Processing.Numerics.Matrix;
    using Vector = Zenlelio.Micro.Processing.Numerics.Vector;

    /// <summary>
    /// Registration of different images in order to compensate some movement(s) that occurred between the recordings.
    /// </summary>
    [Function("MultiViewRegistration", "This function registers the views in a multi view image using intensities.")]
    public sealed partial class MultiViewRegistration : MultiDimensionalIPFunction
    {
        /// <summary>
        /// Registration of the views using the pre-registration as start estimate.
        /// </summary>
        private class Registration : RigidRegistrationBase
        {
            #region Fields
            /// <summary>
            /// The composer.
            /// </summary>
            private ImageProcessingFunction.FunctionComposer composer;

            /// <summary>
            /// The resample function.
            /// </summary>
            private Resample resample;

            /// <summary>
            /// Stores the last estimated iso scale.
            /// </summary>
            private double isoScale = Double.NaN;
            #endregion

            #region Construction
            /// <summary>
            /// Initializes a new instance of the <see cref="MultiViewRegistration.Registration"/> class.
            /// </summary>
            public Registration()
            {
                // The names are plain strings that match the properties below, so they must be
                // kept in step with them when a property is renamed.
                Metadata.Add(new FunctionPropertyMetadata("ResolutionInfo"));
                Metadata.Add(new FunctionPropertyMetadata("Method"));
                Metadata.Add(new FunctionPropertyMetadata("PreRegMethod"));
                Metadata.Add(new FunctionPropertyMetadata("Estimates"));
                Metadata.Add(new FunctionPropertyMetadata("ProcessingSubset"));
            }
            #endregion

            #region Properties

            /// <summary>
            /// Gets or sets resolution information.
            /// </summary>
            /// <value>Resolution information.</value>
            [FunctionProperty]
            public PSFChannelInfo ResolutionInfo
            {
                // Set by the outer function from the input's theoretical PSF, or null when that
                // PSF is indeterminate or the input is not a document.
                get;
                set;
            }

            /// <summary>
            /// Gets or sets a value indicating which optimization method to use in registration.
            /// </summary>
            /// <value>The method.</value>
            [FunctionProperty]
            public RegisterMethod Method
            {
                get
                {
                    // Options is a flag set kept by the base. The getter removes ZOnly, so reading
                    // gives back the method that was set: setting a method makes Options equal to
                    // method | ZOnly, and reading then returns the method again.
                    return (RegisterMethod)((int)this.Options & ~(int)RigidOptions.ZOnly);
                }

                set
                {
                    // Assigning replaces every other option bit, including AccumulateFit, which
                    // ModifyEstimate reads; only the method bits and ZOnly remain set afterwards.
                    this.Options = (RigidOptions)value | RigidOptions.ZOnly;
                }
            }

            /// <summary>
            /// Gets or sets PreRegisterMethod instance which is used to identify the preferred
            /// pre-registration algorithms depending on the given TransformableItemsCollection.
            /// </summary>
            [FunctionProperty]
            public PreRegisterMethods PreRegMethod
            {
                // Read two ways: as a bit set in the HardwareRotation test and as an exact value
                // in the switch of ModifyEstimate. A combined value that matches no case goes to
                // the default branch.
                get;
                set;
            }

            /// <summary>
            /// Gets or sets an instance of the StartEstimates class.
            /// </summary>
            [FunctionProperty]
            public StartEstimates Estimates
            {
                // Shared with the outer function and the pre-registration. It is looked up by the
                // bounds of the view being registered, and it is null when the input is not an
                // image document.
                get;
                set;
            }

            /// <summary>
            /// Gets or sets the subserteller to restrict view operations to certain
            /// dimension, such as time or z.
            /// </summary>
            [FunctionProperty]
            public SubsetInfo ProcessingSubset
            {
                // Parsed by the outer function from one-based text. Null lets every subset
                // through.
                get;
                set;
            }

            /// <summary>
            /// Gets the iso scale factor between reference and input image.
            /// </summary>
            public double IsoScale
            {
                // Read by the outer function after a run and turned into RegisterScale; a NaN
                // value gives a null scale there.
                get { return this.isoScale; }
            }

            /// <summary>
            /// Gets or sets a value indicating whether to display diagnostic information e.g. via a progress log.
            /// </summary>
            /// <value>
            /// <c>true</c> if diagnostic information gets displayed during the execution of this function; otherwise, <c>false</c>.
            /// </value>
            public bool DiagnosticInfo
            {
                // Exposes the base flag so the outer function can copy its own setting in before
                // each run.
                get
                {
                    return base.DiagnosticInfo;
                }

                set
                {
                    base.DiagnosticInfo = value;
                }
            }

            #endregion // Properties

            #region Overloads
            /// <summary>
            /// Returns the relative progress of this instance.
            /// </summary>
            /// <returns>ProgressInfo object that stores the relative progress.</returns>
            public override ProgressInfo GetProgressInfo()
            {
                // The field is copied to a local first, so a reset of the field to null cannot
                // fall between the null test and the call.
                ImageProcessingFunction.FunctionComposer composer = this.composer;
                ProgressInfo progress = base.GetProgressInfo();
                if (composer != null)
                {
                    // While a composed run is active, the composer folds this function's own
                    // progress into the overall progress.
                    return composer.GetProgressInfo(progress);
                }
                else
                {
                    return progress;
                }
            }

            /// <summary>
            /// Does the processing on a subset of images, which is an ImageAccessorCollection.
            /// </summary>
            /// <param name="inputSubset">input image accessor subset.</param>
            /// <param name="outputSubset">output image accessor subset.</param>
            protected override void ExecuteImageAccessorCollection(ImageAccessorCollection inputSubset, ImageAccessorCollection outputSubset)
            {
                // A subset that is not fully inside ProcessingSubset is skipped entirely and gets
                // no registration from this run. Only the bounds of the first accessor decide.
                if (this.ProcessingSubset == null || this.ProcessingSubset.CoversFully(inputSubset[0].Bounds))
                {
                    base.ExecuteImageAccessorCollection(inputSubset, outputSubset);
                }
            }

            /// <summary>
            /// Prepares the match matrix by considering the given registration estimates in pre-registration 3D data.
            /// It modifies the fit matrix given the pyramid level of the current reference and input image.
            /// </summary>
            /// <param name="fit">Container of estimated transformation data for modification.</param>
            /// <param name="referencePyramid">Currently used reference image pyramid.</param>
            /// <param name="inputPyramid">Currently used input image pyramid.</param>
            protected override void ModifyEstimate(Fit fit, ImageAccessorCollection referencePyramid, ImageAccessorCollection inputPyramid)
            {
                // Logging depends on DiagnosticInfo, which the outer function copies in before
                // every run.
                if (this.DiagnosticInfo)
                {
                    LocalEventLog.Instance.Add(new UserInformation(UserInformationType.Info, "Pre-registration..."));
                }

                // The base estimate is built first. The steps below overwrite its rotation and
                // translation components rather than adding to them.
                base.ModifyEstimate(fit, referencePyramid, inputPyramid);

                // The last pyramid entries are used by default; the correlation branch may replace
                // them with a smaller level.
                ImageAccessor input = inputPyramid[inputPyramid.Count - 1];
                ImageAccessor reference = referencePyramid[referencePyramid.Count - 1];

                // Metadata rotations are used only when estimates exist and the HardwareRotation
                // bit is set in the method.
                if (this.Estimates != null && (this.PreRegMethod & PreRegisterMethods.HardwareRotation) != 0)
                {
                    // The lookup matches by intersection, so the first estimate that overlaps the
                    // input's bounds is used. When none overlaps, the base estimate's rotation
                    // stays.
                    var estimate = this.Estimates[input.Bounds];
                    if (estimate != null)
                    {
                        // With AccumulateFit the delta to the previous view is used, otherwise the
                        // angle relative to the first view. Both are in degrees and become
                        // radians; for example, 90 degrees gives about 1.5708.
                        bool accumulate = (this.Options & RigidOptions.AccumulateFit) != 0;
                        fit.RotX = (accumulate ? estimate.RotationXDelta : estimate.RotationX) * Math.PI / 180.0;
                        fit.RotY = (accumulate ? estimate.RotationYDelta : estimate.RotationY) * Math.PI / 180.0;
                        fit.RotZ = (accumulate ? estimate.RotationZDelta : estimate.RotationZ) * Math.PI / 180.0;
                        // Invoked after the angles change, as everywhere in this class, before the
                        // fit is used further.
                        fit.EulerRotation();
                    }
                }

                // Matched by exact value. The correlation case is handled here, and every other
                // value, None included, goes to the pre-registration helper, which leaves the fit
                // alone for values it has no case for.
                switch (this.PreRegMethod)
                {
                    case PreRegisterMethods.CorrelationHardwareRotation:
                        double rescaleValue = 1.0;
                        int topIndex = inputPyramid.Count - 1;
                        // Walks from the last level toward index 0 and stops at the first level
                        // whose largest extent across X, Y and the processing dimension is under
                        // 150. rescaleValue doubles for each level skipped. For example, extents
                        // 600, 300, 150 and 75 give three skips, so the 75 level is used with
                        // rescaleValue 8. When no level is under 150, the last level stays with
                        // rescaleValue 1.
                        for (int i = topIndex; i >= 0; i--)
                        {
                            var inputBounds = inputPyramid[i].Bounds;
                            if (new Vector(
                                    inputBounds.SizeX,
                                    inputBounds.SizeY,
                                    inputBounds.GetSize(this.ProcessingDimension)).Max() < 150.0)
                            {
                                input = inputPyramid[i];
                                reference = referencePyramid[i];
                                break;
                            }

                            if (i == 0)
                            {
                                rescaleValue = 1.0;
                                break;
                            }

                            rescaleValue *= 2;
                        }

                        // scale start estimate to larger pyramid stage
                        fit.Downscale(rescaleValue);

                        // The input at the chosen level is resampled with the estimate scaled down
                        // to that level, using linear interpolation; the reference at that level
                        // is not changed.
                        ImageAccessor transfromImage = this.Transform(input, fit, Interpolation.Linear, false, 0.0);

                        // Restores the fit to the scale of the last level straight after the
                        // transform, so the downscaling does not reach the rest of the method.
                        fit.Upscale(rescaleValue);

                        // Cross-correlates the transformed input with the reference at the same
                        // level. Only the first peak is used, and a missing or invalid peak leaves
                        // the translation as it was.
                        List<Peaks> peaks = Correlation.GetPeaks(transfromImage, reference);
                        if (peaks != null && peaks.Count > 0)
                        {
                            var peak = peaks[0];
                            if (peak.HasValidData)
                            {
                                // The peak shift is in voxels of the coarse level, so it is mapped
                                // through the fit's Skew matrix and multiplied by rescaleValue.
                                // For example, a shift of 3 at rescaleValue 8 becomes 24 before
                                // Skew is applied.
                                Matrix r = fit.Skew * (Matrix)peak.Translations[0] * rescaleValue;
                                // Only the three translation components are replaced; the
                                // rotations taken from the metadata estimate stay as set above.
                                fit.Translation[0] = r[0, 0];
                                fit.Translation[1] = r[1, 0];
                                fit.Translation[2] = r[2, 0];
                            }
                        }

                        // No Rmse value here, because of no iterative translation approach. 
                        break;
                    default:
                        // Works on the last pyramid level only. The hardware rotation angles
                        // already written into fit decide which projections the helper registers.
                        MultiViewRegistration.PreRegistration.ModifyEstimate(fit, reference, input, this.PreRegMethod, this.RegisterDimension, this.Estimates);
                        break;
                }

                if (this.DiagnosticInfo)
                {
                    LocalEventLog.Instance.Add(new UserInformation(UserInformationType.Info, "Pre-registration done."));
                }
            }
            #endregion // Overloads
        }

        /// <summary>
        /// Pre-registration of different images in order to find major different (e.g. rotations).
        /// </summary>
        private partial class PreRegistration : RigidRegistrationBase
        {
            #region Fields
            /// <summary>
            /// The composer.
            /// </summary>
            private ImageProcessingFunction.FunctionComposer composer;

            /// <summary>
            /// The ortho projection function.
            /// </summary>
            private OrthoView orthoProj = new OrthoView
            {
                MaxMemoryLoadPercentage = 50,
                IsJobmanagerVisible = false
            };

            /// <summary>
            /// The current processed view direction.
            /// </summary>
            private ViewDirection currentDirection;

            /// <summary>
            /// Flag stating special handling for static images (e.g. time series).
            /// </summary>
            private bool isStatic;

            /// <summary>
            /// Stores the last estimated iso scale.
            /// </summary>
            private double isoScale;
            #endregion

            #region Construction
            /// <summary>
            /// Initializes a new instance of the <see cref="MultiViewRegistration.PreRegistration"/> class.
            /// </summary>
            public PreRegistration()
            {
                // The same property set as the full registration, so the outer function can give
                // both helpers the same estimates, subset and resolution data.
                Metadata.Add(new FunctionPropertyMetadata("Method"));
                Metadata.Add(new FunctionPropertyMetadata("PreRegMethod"));
                Metadata.Add(new FunctionPropertyMetadata("Estimates"));
                Metadata.Add(new FunctionPropertyMetadata("ProcessingSubset"));
                Metadata.Add(new FunctionPropertyMetadata("ResolutionInfo"));
            }
            #endregion

            #region Properties

            /// <summary>
            /// Gets or sets PreRegisterMethod instance which is used to identify the preferred
            /// pre-registration algorithms depending on the given TransformableItemsCollection.
            /// Default is PreRegisterMethod.Global.
            /// </summary>
            [FunctionProperty]
            public PreRegisterMethods PreRegMethod
            {
                // Read as a bit set in the HardwareRotation test of the ModifyEstimate override,
                // and passed on to the static helpers.
                get;
                set;
            }

            /// <summary>
            /// Gets or sets an instance of the StartEstimates class.
            /// </summary>
            [FunctionProperty]
            public StartEstimates Estimates
            {
                // Shared with the ModifyEstimate override, which reads the angle that matches the
                // current projection direction.
                get;
                set;
            }

            /// <summary>
            /// Gets or sets the subserteller to restrict view operations to certain
            /// dimension, such as time or z.
            /// </summary>
            [FunctionProperty]
            public SubsetInfo ProcessingSubset
            {
                get;
                set;
            }

            /// <summary>
            /// Gets the iso scale factor between reference and input image.
            /// </summary>
            /// <remarks>
            /// Resolution relation could differ in X or Y and Z direction.
            /// The resolution relation is isotropic resulting from the used metadata.
            /// </remarks>
            public double IsoScale
            {
                // Reset to NaN at the start of every top-level run.
                get { return this.isoScale; }
            }

            /// <summary>
            /// Gets or sets a value indicating whether to display diagnostic information e.g. via a progress log.
            /// </summary>
            /// <value>
            /// <c>true</c> if diagnostic information gets displayed during the execution of this function; otherwise, <c>false</c>.
            /// </value>
            public bool DiagnosticInfo
            {
                get
                {
                    return base.DiagnosticInfo;
                }

                set
                {
                    base.DiagnosticInfo = value;
                }
            }

            /// <summary>
            /// Gets or sets a value indicating which optimization method to use in registration.
            /// </summary>
            /// <value>The method.</value>
            [FunctionProperty]
            private RegistrationMethod Method
            {
                get
                {
                    // Same masking as Registration.Method: ZOnly is dropped on read and always
                    // added on write, and a write replaces the other option bits.
                    return (RegistrationMethod)((int)this.Options & ~(int)RigidOptions.ZOnly);
                }

                set
                {
                    this.Options = (RigidOptions)value | RigidOptions.ZOnly;
                }
            }

            /// <summary>
            /// Gets or sets resolution information.
            /// </summary>
            /// <value>Resolution information.</value>
            [FunctionProperty]
            public PSFChannelInfo ResolutionInfo
            {
                get;
                set;
            }

            #endregion // Properties
            #region Public methods

            /// <summary>
            /// Returns a transformation matrix to transform target to reference image.
            /// </summary>
            /// <param name="input">The input image document.</param>
            /// <param name="estimates">The estimates container.</param>
            /// <param name="method">Pre-registration method to use.</param>
            /// <param name="registerDimension">The registration dimension.</param>
            /// <returns>Transformation matrix.</returns>
            public static TransformableItemsCollection GetTransformableItems(ImageDocument input, StartEstimates estimates, PreRegisterMethods method, ImageDimension registerDimension)
            {
                // A new instance is built for each call. It sums over the third processing
                // dimension and runs at high quality, so it shares no state with other runs except
                // the estimates object passed in.
                PreRegistration function = new PreRegistration
                {
                    IsJobmanagerVisible = false,
                    Input = input,
                    Dimension3rd = ThirdProcessingDimension.Sum,
                    RegisterDimension = registerDimension,
                    PreRegMethod = method,
                    Estimates = estimates,
                    Quality = RegistrationQuality.High
                };

                // Runs synchronously; RegistrationItems holds the result only after Execute
                // returns.
                function.Execute();
                if (function.LastError != null)
                {
                    // A recorded error becomes an exception instead of partial items being
                    // returned.
                    ProcessingExceptionHelper.ThrowIfFaulted("GetTransfromableItems", function);
                }

                return function.RegistrationItems;
            }

            /// <summary>
            /// Gets the registration info.
            /// </summary>
            /// <param name="direction">The direction.</param>
            /// <param name="input">The input.</param>
            /// <param name="reference">The reference.</param>
            /// <param name="registerDimension">The register Dimension.</param>
            /// <param name="method">The registration method.</param>
            /// <param name="preRegMethod">The pre-registration method.</param>
            /// <param name="estimates">The start estimates.</param>
            /// <returns>The registration info.</returns>
            public static RegistrationInfo GetRegistrationInfo(ViewDirection direction, ImageAccessor input, ImageAccessor reference, ImageDimension registerDimension, RegistrationMethod method = Primitives.RegistrationMethod.TranslationRotation, PreRegisterMethods preRegMethod = PreRegisterMethods.None, StartEstimates estimates = null)
            {
                // Registers a single projection direction between the two documents and returns
                // the RegistrationInfo stored at index 1 of the first item. Its Translation holds
                // the projection's two axes and Rotation[0] holds the in-plane angle in degrees,
                // as ModifyEstimate reads them.
                TransformableItemsCollection items = GetTransformableItems(direction, input, reference, registerDimension, method, preRegMethod, estimates);
                return items[0][1].RegistrationInfo;
            }

            /// <summary>
            /// Modifies the estimate.
            /// </summary>
            /// <param name="fit">The fit.</param>
            /// <param name="reference">The reference.</param>
            /// <param name="input">The input.</param>
            /// <param name="method">The method.</param>
            /// <param name="estimates">The estimates container.</param>
            /// <param name="registerDimension">The register dimension.</param>
            /// <param name="regMethod">The registration method.</param>
            public static void ModifyEstimate(Fit fit, ImageAccessor reference, ImageAccessor input, PreRegisterMethods method, ImageDimension registerDimension, StartEstimates estimates = null, RegistrationMethod regMethod = Primitives.RegistrationMethod.TranslationRotation)
            {
                // Each case registers one or two orthogonal projections in 2D and writes their
                // results into the 3D fit. A value with no case leaves the fit unchanged.
                switch (method)
                {
                    case PreRegisterMethods.TransHardwareRotation:
                        // The choice of projections depends on the rotations already in fit, so
                        // the hardware rotation must be applied before this call.
                        if (fit.RotX != 0 && fit.RotY != 0)
                        {
                            RegistrationInfo info1 = GetRegistrationInfo(ViewDirection.Transverse, input, reference, registerDimension, regMethod, method, estimates);
                            RegistrationInfo info2 = GetRegistrationInfo(ViewDirection.Sagittal, input, reference, registerDimension, regMethod, method, estimates);

                            // Both projections see Z, so the one with the lower RMSE supplies it.
                            // Y always comes from the XZ result and X from the YZ result. For
                            // example, an XZ RMSE of 0.2 against a YZ RMSE of 0.5 takes Z from the
                            // first XZ component.
                            if (info1.Rmse < info2.Rmse)
                            {
                                fit.Translation[2] = info1.Translation[0];
                                fit.Translation[1] = info1.Translation[1];
                                fit.Translation[0] = info2.Translation[0];
                            }
                            else
                            {
                                fit.Translation[0] = info2.Translation[0];
                                fit.Translation[2] = info2.Translation[1];
                                fit.Translation[1] = info1.Translation[1];
                            }
                        }
                        else if (fit.RotX != 0)
                        {
                            // With only an X rotation, the XZ projection gives Z from its first
                            // component and Y from its second; X keeps its earlier value.
                            var info = GetRegistrationInfo(ViewDirection.Transverse, input, reference, registerDimension, regMethod, method, estimates);
                            fit.Translation[2] = info.Translation[0];
                            fit.Translation[1] = info.Translation[1];
                        }
                        else if (fit.RotY != 0)
                        {
                            // With only a Y rotation, the YZ projection gives X from its first
                            // component and Z from its second; Y keeps its earlier value.
                            var info = GetRegistrationInfo(ViewDirection.Sagittal, input, reference, registerDimension, regMethod, method, estimates);
                            fit.Translation[0] = info.Translation[0];
                            fit.Translation[2] = info.Translation[1];
                        }
                        else if (fit.RotZ != 0)
                        {
                            // With only a Z rotation, the XY projection gives X and Y. With no
                            // rotation at all, no projection is registered and the translation
                            // stays.
                            var info = GetRegistrationInfo(ViewDirection.Frontal, input, reference, registerDimension, regMethod, method, estimates);
                            fit.Translation[0] = info.Translation[0];
                            fit.Translation[1] = info.Translation[1];
                        }

                        break;
                    case PreRegisterMethods.Translation:
                        {
                            // Plain translation registers both projections with the default method
                            // and without pre-registration or estimates, then combines them with
                            // the same RMSE rule as the hardware case.
                            var xz = GetRegistrationInfo(ViewDirection.Transverse, input, reference, registerDimension);
                            var yz = GetRegistrationInfo(ViewDirection.Sagittal, input, reference, registerDimension);
                            if (xz.Rmse < yz.Rmse)
                            {
                                fit.Translation[2] = xz.Translation[0];
                                fit.Translation[1] = xz.Translation[1];
                                fit.Translation[0] = yz.Translation[0];
                            }
                            else
                            {
                                fit.Translation[0] = yz.Translation[0];
                                fit.Translation[2] = yz.Translation[1];
                                fit.Translation[1] = xz.Translation[1];
                            }

                            break;
                        }

                    case PreRegisterMethods.TransRotationXY:
                        {
                            var xz = GetRegistrationInfo(ViewDirection.Transverse, input, reference, registerDimension);
                            var yz = GetRegistrationInfo(ViewDirection.Sagittal, input, reference, registerDimension);

                            if (xz.Rmse < yz.Rmse)
                            {
                                fit.Translation[2] = xz.Translation[0];
                                fit.Translation[1] = xz.Translation[1];
                                fit.Translation[0] = yz.Translation[0];
                            }
                            else
                            {
                                fit.Translation[0] = yz.Translation[0];
                                fit.Translation[2] = yz.Translation[1];
                                fit.Translation[1] = xz.Translation[1];
                            }

                            // The projections return their in-plane angles in degrees. They are
                            // negated and converted, so 10 degrees in XZ gives a RotX of about
                            // −0.1745 radians.
                            fit.RotX = -xz.Rotation[0] * Math.PI / 180.0;
                            fit.RotY = -yz.Rotation[0] * Math.PI / 180.0;
                            fit.EulerRotation();
                            break;
                        }

                    case PreRegisterMethods.TransRotationX:
                        {
                            // Single-axis variant: only the XZ projection is registered, so the X
                            // translation and the Y and Z rotations keep their values.
                            var xz = GetRegistrationInfo(ViewDirection.Transverse, input, reference, registerDimension);
                            fit.Translation[2] = xz.Translation[0];
                            fit.Translation[1] = xz.Translation[1];

                            fit.RotX = -xz.Rotation[0] * Math.PI / 180.0;
                            fit.EulerRotation();
                            break;
                        }

                    case PreRegisterMethods.TransRotationY:
                        {
                            // Mirror of the X case: only the YZ projection is registered, so the Y
                            // translation and the X and Z rotations keep their values.
                            var yz = GetRegistrationInfo(ViewDirection.Sagittal, input, reference, registerDimension);
                            fit.Translation[0] = yz.Translation[0];
                            fit.Translation[2] = yz.Translation[1];

                            fit.RotY = -yz.Rotation[0] * Math.PI / 180.0;
                            fit.EulerRotation();
                            break;
                        }
                }
            }
            #endregion // Public methods

            #region Overloads
            /// <summary>
            /// Returns the relative progress of this instance.
            /// </summary>
            /// <returns>ProgressInfo object that stores the relative progress.</returns>
            public override ProgressInfo GetProgressInfo()
            {
                // Same local-copy pattern as the full registration, because ExecuteCore clears the
                // field in its finally block.
                ImageProcessingFunction.FunctionComposer composer = this.composer;
                ProgressInfo progress = base.GetProgressInfo();
                if (composer != null)
                {
                    return composer.GetProgressInfo(progress);
                }
                else
                {
                    return progress;
                }
            }

            /// <summary>
            /// Executes this image processing function.
            /// </summary>
            protected override void ExecuteCore()
            {
                // A call made while the composer created below is running its core is a nested
                // call and goes straight to the base registration.
                if (this.composer != null && this.composer.IsRunningCore)
                {
                    base.ExecuteCore();
                }
                else
                {
                    // Created before anything else so that progress reporting and nested calls
                    // find it; the finally block clears it even when registration fails.
                    this.composer = new ImageProcessingFunction.FunctionComposer(this);
                    // NaN marks that no scale was estimated; the outer function turns this into a
                    // null RegisterScale.
                    this.isoScale = Double.NaN;
                    try
                    {
                        // Static images e.g. time series can't be preregistered using ortho views, but should rather be moved using hardware motion data.
                        if (this.isStatic)
                        {
                            // The whole progress share goes to a single core run instead of a
                            // projection-wise pre-registration.
                            this.composer.ExecuteCoreFunction(1.0d);
                        }
                        else
                        {
                            if (this.DiagnosticInfo)
                            {
                                LocalEventLog.Instance.Add(new UserInformation(UserInformationType.Info, "Pre-registration (all views)..."));
                            }

                            // The parameterless GetTransformableItems produces the items that the
                            // outer function reads back once the run returns.
                            this.RegistrationItems = this.GetTransformableItems();

                            if (this.DiagnosticInfo)
                            {
                                LocalEventLog.Instance.Add(new UserInformation(UserInformationType.Info, "Pre-registration done."));
                            }
                        }
                    }
                    finally
                    {
                        // Cleared in all cases, so GetProgressInfo falls back to the base progress
                        // and the next call starts a fresh top-level run.
                        this.composer = null;
                    }
                }
            }

            /// <summary>
            /// Does the processing on a subset of images, which is an ImageAccessorCollection.
            /// </summary>
            /// <param name="inputSubset">input image accessor subset.</param>
            /// <param name="outputSubset">output image accessor subset.</param>
            protected override void ExecuteImageAccessorCollection(ImageAccessorCollection inputSubset, ImageAccessorCollection outputSubset)
            {
                // Same subset rule as the full registration: only subsets fully covered by
                // ProcessingSubset are registered, and null covers all.
                if (this.ProcessingSubset == null || this.ProcessingSubset.CoversFully(inputSubset[0].Bounds))
                {
                    base.ExecuteImageAccessorCollection(inputSubset, outputSubset);
                }
            }

            /// <summary>
            /// Prepares the match matrix by considering the given hardware rotation estimates
            /// for the currently processed view direction.
            /// </summary>
            /// <param name="fit">Container of estimated transformation data for modification.</param>
            /// <param name="referencePyramid">Currently used reference image pyramid.</param>
            /// <param name="inputPyramid">Currently used input image pyramid.</param>
            protected override void ModifyEstimate(Fit fit, ImageAccessorCollection referencePyramid, ImageAccessorCollection inputPyramid)
            {
                // The fit here belongs to a 2D projection, so only the in-plane rotation RotZ is
                // seeded from the metadata.
                base.ModifyEstimate(fit, referencePyramid, inputPyramid);

                ImageAccessor input = inputPyramid[inputPyramid.Count - 1];

                if (this.Estimates != null && (this.PreRegMethod & PreRegisterMethods.HardwareRotation) != 0)
                {
                    var estimate = this.Estimates[input.Bounds];
                    if (estimate != null)
                    {
                        bool accumulate = (this.Options & RigidOptions.AccumulateFit) != 0;
                        double rotX = (accumulate ? estimate.RotationXDelta : estimate.RotationX) * Math.PI / 180.0;
                        double rotY = (accumulate ? estimate.RotationYDelta : estimate.RotationY) * Math.PI / 180.0;
                        double rotZ = (accumulate ? estimate.RotationZDelta : estimate.RotationZ) * Math.PI / 180.0;

                        // The angle matching the projection becomes the in-plane angle, negated:
                        // XZ takes the X angle, YZ the Y angle and XY the Z angle. For example, an
                        // X estimate of 90 degrees gives a RotZ of about −1.5708 in the XZ view.
                        // Any other direction leaves RotZ as the base set it.
                        switch (this.currentDirection)
                        {
                            case ViewDirection.Transverse:
                                fit.RotZ = -rotX;
                                break;
                            case ViewDirection.Sagittal:
                                fit.RotZ = -rotY;
                                break;
                            case ViewDirection.Frontal:
                                fit.RotZ = -rotZ;
                                break;
                        }

                        // Invoked even when no direction matched, so the fit always reflects its
                        // current angles.
                        fit.EulerRotation();
                    }
                }
            }
            #endregion // Overloads

            #region Privates

            /// <summary>
            /// Converts the transformation info to 3D.
            /// </summary>
            /// <param name="fit">transformation info storage object</param>
            /// <param name="info">information from ortho planes</param>
            /// <param name="estimate">start estimate from metadata (optional)</param>
            /// <param name="method">pre-registration method</param>
            private static void ConvertFitTo3d(Fit fit, RegistrationInfo[] info, StartEstimate estimate, PreRegisterMethods method)
            {
                // The angles are cleared first, so without a hardware estimate the fit starts with
                // no rotation, whatever it held before.
                fit.RotX = fit.RotY = fit.RotZ = 0;

                // Unlike the ModifyEstimate methods, this uses the angles relative to the first
                // view and never the deltas.
                if (estimate != null && (method & PreRegisterMethods.HardwareRotation) != 0)
                {
                    fit.RotX = estimate.RotationX * Math.PI / 180.0;
                    fit.RotY = estimate.RotationY * Math.PI / 180.0;
                    fit.RotZ = estimate.RotationZ * Math.PI / 180.0;
                    fit.EulerRotation();
                }

                // info[0] supplies Z and Y and info[1] supplies X and Z, the same split as the XZ
                // and YZ results in ModifyEstimate. A method with no case keeps only the rotation
                // set above.
                switch (method)
                {
                    // The correlation result already holds a 3D translation in info[0], which is
                    // copied component by component.
                    case PreRegisterMethods.CorrelationHardwareRotation:
                        fit.Translation[0] = info[0].Translation[0];
                        fit.Translation[1] = info[0].Translation[1];
                        fit.Translation[2] = info[0].Translation[2];
                        fit.EulerRotation();
                        break;
                    case PreRegisterMethods.TransHardwareRotation:
                        // With both rotations, Y comes from info[0], X from info[1], and Z from
                        // whichever has the lower RMSE. With a single rotation only info[0] is
                        // read, so one entry is enough.
                        if (fit.RotX != 0 && fit.RotY != 0)
                        {
                            fit.Translation[1] = info[0].Translation[1];
                            fit.Translation[0] = info[1].Translation[0];

                            if (info[0].Rmse < info[1].Rmse)
                            {
                                fit.Translation[2] = info[0].Translation[0];
                            }
                            else
                            {
                                fit.Translation[2] = info[1].Translation[1];
                            }
                        }
                        else if (fit.RotX != 0)
                        {
                            fit.Translation[2] = info[0].Translation[0];
                            fit.Translation[1] = info[0].Translation[1];
                        }
                        else if (fit.RotY != 0)
                        {
                            fit.Translation[0] = info[0].Translation[0];
                            fit.Translation[2] = info[0].Translation[1];
                        }
                        else if (fit.RotZ != 0)
                        {
                            fit.Translation[0] = info[0].Translation[0];
                            fit.Translation[1] = info[0].Translation[1];
                        }

                        fit.EulerRotation();
                        break;
                    // Same combination as the two-rotation case but without any hardware rotation;
                    // info needs two entries.
                    case PreRegisterMethods.Translation:
                        fit.Translation[1] = info[0].Translation[1];
                        fit.Translation[0] = info[1].Translation[0];

                        if (info[0].Rmse < info[1].Rmse)
                        {
                            fit.Translation[2] = info[0].Translation[0];
                        }
                        else
                        {
                            fit.Translation[2] = info[1].Translation[1];
                        }

                        break;
                    case PreRegisterMethods.TransRotationXY:
                        fit.Translation[1] = info[0].Translation[1];
                        fit.Translation[0] = info[1].Translation[0];

                        if (info[0].Rmse < info[1].Rmse)
                        {
                            fit.Translation[2] = info[0].Translation[0];
                        }
                        else
                        {
                            fit.Translation[2] = info[1].Translation[1];
                        }

                        // The projection angles in degrees are negated and converted, overwriting
                        // any hardware angles set above.
                        fit.RotX = -info[0].Rotation[0] * Math.PI / 180.0;
                        fit.RotY = -info[1].Rotation[0] * Math.PI / 180.0;
                        fit.EulerRotation();
                        break;
                    case PreRegisterMethods.TransRotationX:
                        fit.Translation[2] = info[0].Translation[0];
                        fit.Translation[1] = info[0].Translation[1];

                        fit.RotX = -info[0].Rotation[0] * Math.PI / 180.0;
                        fit.EulerRotation();
                        break;
                    case PreRegisterMethods.TransRotationY:
                        fit.Translation[0] = info[0].Translation[0];
                        fit.Translation[2] = info[0].Translation[1];

                        fit.RotY = -info[0].Rotation[0] * Math.PI / 180.0;
                        fit.EulerRotation();
                        break;
                }
            }

            /// <summary>
            /// Appends the registration item.
            /// </summary>
            /// <param name="registrationItems">The registration items.</param>
            /// <param name="coveringBounds">The covering bounds.</param>
            /// <param name="subsetBounds">The subset bounds.</param>
            /// <param name="registerDimension">The register dimension.</param>
            /// <param name="dimension3rd">The dimension3rd.</param>
            /// <param name="fit">The fit.</param>
            private static void AppendRegistrationItem(
                ref TransformableItemsCollection registrationItems,
                SubsetBounds coveringBounds,
                SubsetBounds subsetBounds,
                ImageDimension registerDimension,
                ImageDimension dimension3rd,
                Fit fit)
            {
                // The key ties the item to the position of the subset inside the covering bounds
                // for the given processing and register dimensions.
                string subsetKey = TransformableItemsCollection.GetTransformableItemKey(coveringBounds, subsetBounds, dimension3rd, registerDimension);
                Vector rot = new Vector(fit.RotX, fit.RotY, fit.RotZ);
                // Angles are stored in degrees, the reverse of the conversion applied when the fit
                // was built.
                rot *= 180.0 / Math.PI;
                Vector trans = new Vector(fit.Translation);
                // Lambda is treated as a log scale, so exp(0) = 1 stores a scale of one, meaning
                // no scaling.
                Vector scale = new Vector(Math.Exp(fit.Lambda));
                // The last argument is the RMSE, the square root of the fit's mean squared error;
                // for example, 0.25 becomes 0.5.
                registrationItems.AppendRegistration(subsetKey, fit.GetTransformMatrix(true), trans, rot, scale, Math.Sqrt(fit.MatchMSE));   
            }

            /// <summary>
            /// Appends the registration item.
            /// </summary>
            /// <param name="registrationItems">The registration items.</param>
            /// <param name="subsetKey">The subset key.</param>
            /// <param name="fit">The fit.</param>
            private static void AppendRegistrationItem(ref TransformableItemsCollection registrationItems, string subsetKey, Fit fit)
            {
                // Same conversion as the overload above, for callers that already hold a key.
                Vector rot = new Vector(fit.RotX, fit.RotY, fit.RotZ);
                rot *= 180.0 / Math.PI;
                Vector trans = new Vector(fit.Translation);
                Vector scale = new Vector(Math.Exp(fit.Lambda));
                registrationItems.AppendRegistration(subsetKey, fit.GetTransformMatrix(true), trans, rot, scale, Math.Sqrt(fit.MatchMSE));
            }
            #endregion
        }

        /// <summary>
        /// Correlation class for motion estimation using global however highly equalized normalized cross correlation (NCC).
        /// </summary>
        private class PreCorrelation : Correlation
        {
            /// <summary>
            /// The composer.
            /// </summary>
            private ImageProcessingFunction.FunctionComposer composer;

            /// <summary>
            /// The affine transform function for global transformation.
            /// </summary>
            private AffineTransform transform = new AffineTransform 
            {
                IsJobmanagerVisible = false,
                Interpolation = Zenlelio.Micro.Processing.Numerics.Interpolation.Linear,
                MaxMemoryLoadPercentage = 50,
                ForceSizes = false
            };

            /// <summary>
            /// Initializes a new instance of the <see cref="PreCorrelation"/> class.
            /// </summary>
            public PreCorrelation()
            {
                // Adds the two properties that this correlation subclass brings.
                Metadata.Add(new FunctionPropertyMetadata("Estimates"));
                Metadata.Add(new FunctionPropertyMetadata("ProcessingSubset"));
            }
            
            /// <summary>
            /// Gets or sets an instance of the start estimates class.
            /// </summary>
            [FunctionProperty]
            public StartEstimates Estimates
            {
                // Looked up per target subset; only the delta angles are read, so CalculateDeltas
                // must have run for them to be non-zero.
                get;
                set;
            }

            /// <summary>
            /// Gets or sets the registration dimension. The dimension which will be registered (i.e. Z,T).
            /// </summary>
            [FunctionProperty]
            public override ImageDimension RegisterDimension
            {
                get
                {
                    return base.RegisterDimension;
                }

                set
                {
                    // The inner transform's dimension is the one compared, and it changes together
                    // with the base value, so the global transform and the correlation work along
                    // the same register dimension.
                    if (this.transform.RegisterDimension != value)
                    {
                        this.transform.RegisterDimension = value;
                        base.RegisterDimension = value;
                    }
                }
            }

            /// <summary>
            /// Gets or sets the subserteller to restrict view operations to certain
            /// dimension, such as time or z.
            /// </summary>
            [FunctionProperty]
            public SubsetInfo ProcessingSubset
            {
                get;
                set;
            }

            /// <summary>
            /// Returns the relative progress of this instance.
            /// </summary>
            /// <returns>ProgressInfo object that stores the relative progress.</returns>
            public override ProgressInfo GetProgressInfo()
            {
                // Same local-copy pattern as the registration helpers, so that a cleared field
                // cannot be dereferenced.
                ImageProcessingFunction.FunctionComposer composer = this.composer;
                ProgressInfo progress = base.GetProgressInfo();
                if (composer != null)
                {
                    return composer.GetProgressInfo(progress);
                }
                else
                {
                    return progress;
                }
            }

            /// <summary>
            /// Does the processing on a subset of images, which is an ImageAccessorCollection.
            /// </summary>
            /// <param name="inputSubset">input image accessor subset.</param>
            /// <param name="outputSubset">output image accessor subset.</param>
            protected override void ExecuteImageAccessorCollection(ImageAccessorCollection inputSubset, ImageAccessorCollection outputSubset)
            {
                // Only subsets fully covered by ProcessingSubset are correlated; a null subset
                // covers all.
                if (this.ProcessingSubset == null || this.ProcessingSubset.CoversFully(inputSubset[0].Bounds))
                {
                    base.ExecuteImageAccessorCollection(inputSubset, outputSubset);
                }
            }

            /// <summary>
            /// Transforms target image using the transformation declared in transformation matrix.
            /// </summary>
            /// <param name="targetImage">transformed target image</param>
            /// <param name="origTargetBounds">original image subset</param>
            /// <param name="transformation">global transformation info</param>
            /// <returns>Transformed target image.</returns>
            protected override ImageDocument TransformTargetImage(ImageDocument targetImage, SubsetBounds origTargetBounds, out Fit transformation)
            {
                // Null tells the caller that no global transform was applied to the target.
                transformation = null;

                // first get the correct transform, then transform target image globally
                double subProgress = 1.0 / (this.SubSetCount * (base.InputImageAccessors[0].Bounds.GetSize(this.RegisterDimension) - 1));

                // Each call accounts for 1/(SubSetCount × (N − 1)) of the progress, where N is the
                // size along the register dimension; for example, 2 subsets and 5 views give 1/8.
                // The else branch books the same share, so the total is the same with or without
                // estimates.
                if (this.Estimates != null && this.Estimates.Contains(origTargetBounds))
                {
                    // Covering bounds that span the whole input along the register dimension, used
                    // only to build the item key.
                    SubsetBounds filledBounds = new SubsetBounds();
                    filledBounds.SetSize(this.RegisterDimension, this.Input.Bounds.GetSize(this.RegisterDimension));

                    var estimate = this.Estimates[origTargetBounds];
                    if (estimate != null)
                    {
                        // A fresh fit sized to the target that carries only the delta rotations to
                        // the previous view, converted from degrees to radians.
                        transformation = new Fit();
                        transformation.SetInitalEstimate(targetImage.Bounds.SizeX, targetImage.Bounds.SizeY, targetImage.Bounds.SizeZ);
                        transformation.RotX = estimate.RotationXDelta * Math.PI / 180.0;
                        transformation.RotY = estimate.RotationYDelta * Math.PI / 180.0;
                        transformation.RotZ = estimate.RotationZDelta * Math.PI / 180.0;
                        transformation.EulerRotation();
                        
                        // The transform gets a new collection holding just this item on every
                        // call, so items from earlier subsets are not applied again.
                        transform.TransformableItemsCollection = new TransformableItemsCollection();
                        ItemsCoreExtensions.AppendRegistrationItem(transform.TransformableItemsCollection, filledBounds, this.CurrentImageAccessor.Bounds, this.RegisterDimension, this.UsedImageDimension, transformation);
                        transform.Input = targetImage;
                        // The output document is created once and reused, so each call writes into
                        // the same document that the previous call returned.
                        if (transform.Output == null)
                            transform.Output = new ImageDocument();
                        transform.Dimension3rd = this.Dimension3rd;
                        transform.RegisterDimension = this.RegisterDimension;
                        // Runs as a sub-function so that its progress counts toward the composer's
                        // total with the share computed above.
                        composer.ExecuteSubFunction(transform, subProgress);
                        return transform.Output as ImageDocument;
                    }
                }
                else
                {
                    composer.IncrementProgress(subProgress);
                }

                // Without a matching estimate, the target is returned unchanged and transformation
                // stays null.
                return targetImage;
            }
        }
        #region start estimates
        /// <summary>
        /// Container for helper start estimates.
        /// </summary>
        private class StartEstimates : List<StartEstimate>
        {
            #region constructor
            /// <summary>
            /// Initializes a new instance of the <see cref="StartEstimates"/> class.
            /// </summary>
            /// <param name="image">Image document which contains the metadata for start estimates.</param>
            public StartEstimates(ImageDocument image)
            {
                // Angles come from the V dimension when present and otherwise from R; when both
                // exist, V wins.
                DimensionsMetadata dims = image.Metadata.Information.Image.Dimensions;

                if (dims.HasV)
                {
                    this.RetrieveStartEstimatesVDimension(image);
                }
                else if (dims.HasR)
                {
                    // A one-element subset along R that is moved to each index in turn; Clone
                    // keeps every stored estimate from sharing the changing object.
                    SubsetBounds subset = new SubsetBounds { SizeR = 1 };

                    DimensionsRMetadata dm1 = dims.R;
                    if (dm1.HasValidData)
                    {
                        for (int r = 0; r < image.Bounds.SizeR; r++)
                        {   
                            subset.StartR = r;

                            // Only the values "X" and "Y", upper or lower case, are recognised.
                            // Any other value, or a missing attribute, adds no estimates for R.
                            if (dm1.CustomAttributes.Contains("RotationDirection"))
                            {
                                string rotAxis = dm1.CustomAttributes["RotationDirection"].ToString();
                                if (rotAxis == "X" || rotAxis == "x")
                                {
                                    // The position is used as an angle in degrees, as the later
                                    // conversions to radians assume.
                                    this.Add(new StartEstimate { Bounds = subset.Clone(), RotationX = dm1.GetAbsolutePosition(r) });
                                    this.HasRotationX = true;
                                }
                                else if (rotAxis == "Y" || rotAxis == "y")
                                {
                                    this.Add(new StartEstimate { Bounds = subset.Clone(), RotationY = dm1.GetAbsolutePosition(r) });
                                    this.HasRotationY = true;
                                }
                            }
                        }
                    }
                }

                // Runs after either source, so the stored angles become relative to the first view
                // and the deltas are filled in.
                this.CalculateDeltas();
            }

            /// <summary>
            /// Initializes a new instance of the <see cref="StartEstimates"/> class.
            /// </summary>
            public StartEstimates()
            {
            }
            #endregion // constructor

            #region properties
            /// <summary>
            /// Gets a value indicating whether start estimates contain data from x axis rotation.
            /// </summary>
            public bool HasRotationX
            {
                // Set as soon as any X estimate is added; the setters are private, so only the
                // metadata readers change these flags.
                get;
                private set;
            }

            /// <summary>
            /// Gets a value indicating whether start estimates contain data from y axis rotation.
            /// </summary>
            public bool HasRotationY
            {
                get;
                private set;
            }

            /// <summary>
            /// Gets a value indicating whether start estimates contain data from z axis rotation.
            /// </summary>
            public bool HasRotationZ
            {
                get;
                private set;
            }

            /// <summary>
            /// Gets the item with the specified bounds.
            /// </summary>
            /// <param name="bounds">Subset to extract metadata from.</param>
            /// <returns>Start estimate for the given subset.</returns>
            public StartEstimate this[SubsetBounds bounds]
            {
                // Returns the first intersecting estimate or null, so callers must test for null.
                get { return this.GetItem(bounds); }
            }
            #endregion // properties

            #region public methods
            /// <summary>
            /// Determines whether the estimates contain values for the specified subset.
            /// </summary>
            /// <param name="bounds">The subset bounds to check.</param>
            /// <returns>Flag whether estimates contain values for the specified subset.</returns>
            public bool Contains(SubsetBounds bounds)
            {
                // True when any estimate intersects the bounds, using the same first-match rule as
                // the indexer.
                if (this.GetItem(bounds) == null)
                {
                    return false;
                }

                return true;
            }

            /// <summary>
            /// Calculates the deltas.
            /// </summary>
            public void CalculateDeltas()
            {
                // With fewer than two estimates nothing changes, so a single view keeps its
                // absolute angle and zero deltas.
                if (this.Count < 2)
                {
                    return;
                }

                // Angles are rebased on the first entry. For example, X angles of 30, 75 and 120
                // become 0, 45 and 90, and a second call changes nothing because the first angle
                // is then zero.
                double startX = this[0].RotationX;
                double startY = this[0].RotationY;
                double startZ = this[0].RotationZ;
                for (int i = 0; i < this.Count; i++)
                {
                    this[i].RotationX -= startX;
                    this[i].RotationY -= startY;
                    this[i].RotationZ -= startZ;
                }

                // Each delta is the difference to the previous entry in list order, which is index
                // order from the readers. With the values above the deltas are 0, 45 and 45, and
                // the first stays zero.
                for (int i = 1; i < this.Count; i++)
                {
                    this[i].RotationXDelta = this[i].RotationX - this[i - 1].RotationX;
                    this[i].RotationYDelta = this[i].RotationY - this[i - 1].RotationY;
                    this[i].RotationZDelta = this[i].RotationZ - this[i - 1].RotationZ;
                }
            }

            /// <summary>
            /// Returns a hash code for this instance.
            /// </summary>
            /// <returns>A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table.</returns>
            public override int GetHashCode()
            {
                // Sums the angles and bounds sizes of all items, so the result ignores order and
                // different lists can share a value; the sum is truncated to int.
                double hash = 0;
                foreach (var item in this)
                {
                    hash += item.RotationX + item.RotationY + item.RotationZ + item.Bounds.GetTotalSize();
                }

                return (int)hash;
            }

            /// <summary>
            /// Returns a string that represents the object which is the hash code in that case.
            /// </summary>
            /// <returns>A string that represents the object which is the hash code in that case.</returns>
            public override string ToString()
            {
                // Combines the summed hash with the item count, for example "12: Count = 3".
                return string.Format("{0}: Count = {1}", this.GetHashCode(), this.Count);
            }

            /// <summary>
            /// Gets the item.
            /// </summary>
            /// <param name="bounds">The bounds.</param>
            /// <returns>Start estimate for the given subset or null if item was not found.</returns>
            private StartEstimate GetItem(SubsetBounds bounds)
            {
                // A linear search in insertion order; when several estimates overlap the bounds,
                // the one added first wins.
                foreach (var item in this)
                {
                    if (item.Bounds.IntersectsWith(bounds))
                    {
                        return item;
                    }
                }

                return null;
            }
            #endregion // public methods

            #region privates

            /// <summary>
            /// Reads out ordered start estimate information for v dimension and stores it in the object itself.
            /// </summary>
            /// <param name="image">Metadata container</param>
            private void RetrieveStartEstimatesVDimension(ImageDocument image)
            {
                // Repeats the constructor's check, so the method simply returns for an image
                // without a V dimension.
                if (!image.Metadata.Information.Image.Dimensions.HasV)
                {
                    return;
                }

                Zenlelio.Micro.Metadata.DimensionsVMetadata dimV = image.Metadata.Information.Image.Dimensions.V;

                // Check for one of the two possible axes of rotation
                bool isOrthoX;
                bool isOrthoY;

                // Without axis metadata, the rotation is taken to be about Y.
                if (!dimV.HasAxisOfRotation)
                {
                    isOrthoX = false;
                    isOrthoY = true;
                }
                else
                {
                    isOrthoX = dimV.IsAxisOfRotationAboutPositiveX;
                    isOrthoY = dimV.IsAxisOfRotationAboutPositiveY;

                    // An axis that is neither positive X nor positive Y yields no estimates at
                    // all.
                    if (!isOrthoX && !isOrthoY)
                    {
                        return;
                    }
                }

                // Fill metadata list with valid dimension values.
                SubsetBounds subset = new SubsetBounds();

                // use third processing dimension values
                subset.SizeV = 1;

                // Covers SizeV indices of the image starting at StartV.
                int min = image.Bounds.StartV;
                int max = min + image.Bounds.SizeV;

                double angle = default(double);

                for (int v = min; v < max; v++)
                {
                    // Indices without an angle are skipped, so Count can fall below the number of
                    // views; HasEstimates checks for that case.
                    if (dimV.GetAbsoluteAngleForVIndex(v, out angle))
                    {
                        subset.StartV = v;
                        // X wins when the metadata reports both axes.
                        if (isOrthoX)
                        {
                            this.Add(new StartEstimate { Bounds = subset.Clone(), RotationX = angle });
                            this.HasRotationX = true;
                        }
                        else if (isOrthoY)
                        {
                            this.Add(new StartEstimate { Bounds = subset.Clone(), RotationY = angle });
                            this.HasRotationY = true;
                        }
                    }
                }
            }
            #endregion // privates
        }

        /// <summary>
        /// Container for ordered start estimate for a certain subset.
        /// </summary>
        private class StartEstimate
        {
            #region properties
            /// <summary>
            /// Gets or sets the bounds to which the following transformation data belong.
            /// </summary>
            public SubsetBounds Bounds
            {
                // The single-index subset along V or R that the angles belong to; lookups match it
                // by intersection.
                get;
                set;
            }

            /// <summary>
            /// Gets or sets the rotational motion in x direction around the plane normal.
            /// </summary>
            public double RotationX
            {
                // Degrees, and relative to the first estimate once CalculateDeltas has run.
                get;
                set;
            }

            /// <summary>
            /// Gets or sets the rotational motion in y direction around the plane normal.
            /// </summary>
            public double RotationY
            {
                get;
                set;
            }

            /// <summary>
            /// Gets or sets the rotational motion in z direction around the plane normal.
            /// </summary>
            public double RotationZ
            {
                get;
                set;
            }

            /// <summary>
            /// Gets or sets the rotational motion in x direction around the plane normal.
            /// </summary>
            public double RotationXDelta
            {
                // Degrees relative to the previous estimate in list order. It stays zero for the
                // first estimate, and when CalculateDeltas has not run or saw fewer than two
                // entries.
                get;
                set;
            }

            /// <summary>
            /// Gets or sets the rotational motion in y direction around the plane normal.
            /// </summary>
            public double RotationYDelta
            {
                get;
                set;
            }

            /// <summary>
            /// Gets or sets the rotational motion in z direction around the plane normal.
            /// </summary>
            public double RotationZDelta
            {
                get;
                set;
            }
            #endregion // properties

            #region overloads
            /// <summary>
            /// Returns a string that represents the current object.
            /// </summary>
            /// <returns>A string that represents the current object.</returns>
            public override string ToString()
            {
                // Shows the angles relative to the first view only, not the deltas.
                return string.Format("Rx: {0} Ry: {1} Rz: {2}", this.RotationX, this.RotationY, this.RotationZ);
            }
            #endregion // overloads
        }
        #endregion // start estimates

        /// <summary>
        /// The composer.
        /// </summary>
        private ImageProcessingFunction.FunctionComposer composer;

        /// <summary>
        /// The registration function.
        /// </summary>
        private Registration registration;

        /// <summary>
        /// The pre registration function.
        /// </summary>
        private PreRegistration preRegistration;

        /// <summary>
        /// Stores resolution limit in processing dimensions.
        /// </summary>
        private PSFChannelInfo resolutionInfo;

        /// <summary>
        /// Stores the start estimates.
        /// </summary>
        private StartEstimates startEstimates;

        /// <summary>
        /// Stores the scale difference.
        /// </summary>
        private Vector registerScale;

        /// <summary>
        /// Stores whether helper functions shall be updated in next UpdateMetadata call.
        /// </summary>
        private bool updateHelpersOnNextUpdateMetadata = false;

        /// <summary>
        /// Initializes a new instance of the <see cref="MultiViewRegistration"/> class.
        /// </summary>
        public MultiViewRegistration()
        {
            // Switched off for the outer function itself; GetPrimitive returns null to match.
            this.CanRoiProcessing = false;
            this.UseDirtyHandling = false;
            // AllowLevelFallback is set once here on both helpers; every other setting is copied
            // in on each run.
            this.registration = new Registration
            {
                AllowLevelFallback = true
            };

            this.preRegistration = new PreRegistration
            {
                AllowLevelFallback = true
            };
        }

        #region Properties

        /// <summary>
        /// Gets or sets the input image of this processing function.
        /// </summary>
        /// <value>
        /// The input image.
        /// </value>
        public IImage Input
        {
            get
            {
                return this.InputImages.GetItemSafe(0);
            }

            set
            {
                // OnInputChanged runs only when SetItemSafe returns true. It rebuilds the start
                // estimates and resolution info and marks the helpers for refresh.
                if (this.InputImages.SetItemSafe(0, value))
                {
                    this.OnInputChanged();
                }
            }
        }

        /// <summary>
        /// Gets or sets RegisterDimension.
        /// </summary>
        public ImageDimension RegisterDimension
        {
            get
            {
                // Stored on the full registration only; the pre-registration receives it in
                // ExecuteCore.
                return this.registration.RegisterDimension;
            }

            set
            {
                this.registration.RegisterDimension = value;
            }
        }

        /// <summary>
        /// Gets or sets RegistrationQuality.
        /// </summary>
        public RegistrationQuality Quality
        {
            get
            {
                // Applies to the full registration only; the pre-registration always runs at high
                // quality.
                return this.registration.Quality;
            }

            set
            {
                this.registration.Quality = value;
            }
        }

        /// <summary>
        /// Gets or sets RegistrationMethod.
        /// </summary>
        public RegisterMethod RegistrationMethod
        {
            get
            {
                return this.registration.Method;
            }

            set
            {
                // The cache reset happens only on an actual change, and it is applied to both
                // helpers although only the full registration's method is changed.
                if (this.registration.Method != value)
                {
                    this.registration.Method = value;

                    // clear function cache
                    this.registration.UseDirtyHandling = false;
                    this.registration.UseDirtyHandling = true;

                    this.preRegistration.UseDirtyHandling = false;
                    this.preRegistration.UseDirtyHandling = true;
                }
            }
        }

        /// <summary>
        /// Gets or sets PreRegisterMethod instance which is used to identify the preferred
        /// pre-registration algorithms depending on the given TransformableItemsCollection.
        /// Default is PreRegisterMethod.Global.
        /// </summary>
        public PreRegisterMethods PreRegistrationMethod
        {
            get
            {
                return this.registration.PreRegMethod;
            }

            set
            {
                // Each helper is compared and reset on its own, so a helper whose value already
                // matches keeps its cache.
                if (this.registration.PreRegMethod != value)
                {
                    this.registration.PreRegMethod = value;

                    // clear function cache
                    this.registration.UseDirtyHandling = false;
                    this.registration.UseDirtyHandling = true;
                }

                if (this.preRegistration.PreRegMethod != value)
                {
                    this.preRegistration.PreRegMethod = value;

                    // clear function cache
                    this.preRegistration.UseDirtyHandling = false;
                    this.preRegistration.UseDirtyHandling = true;
                }
            }
        }

        /// <summary>
        /// Gets or sets the subserteller to restrict view operations to certain
        /// dimension, such as time or z.
        /// </summary>
        /// The subserteller.
        public string RegistrationSubset
        {
            // Parsed into a SubsetInfo with one-based indices at the start of every run and passed
            // to whichever helper runs.
            get;
            set;
        }

        /// <summary>
        /// Gets the registration items.
        /// </summary>
        /// The registration items.
        public TransformableItemsCollection RegisterItems
        {
            // Replaced with the helper's items on every run; null before the first run.
            get;
            private set;
        }

        /// <summary>
        /// Gets a value indicating whether this instance has registration information.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance has started estimates; otherwise, <c>false</c>.
        /// </value>
        public bool HasEstimates
        {
            get
            {
                // True only for an image document with at least as many estimates as positions
                // along the register dimension. For example, 4 views with only 3 readable angles
                // give false.
                return this.startEstimates != null && this.Input is ImageDocument
                    && !(this.startEstimates == null || this.startEstimates.Count < (this.Input as ImageDocument).Bounds.GetSize(this.RegisterDimension));
            }
        }

        /// <summary>
        /// Gets the iso scale factor between reference and input image.
        /// </summary>
        /// <remarks>
        /// Resolution relation could differ in X or Y and Z direction.
        /// The resolution relation is isotropic resulting from the used metadata.
        /// </remarks>
        public Vector RegisterScale
        {
            // Null before a run and whenever the helper reported a NaN scale; otherwise the same
            // value on all three axes.
            get { return this.registerScale; }
        }

        /// <summary>
        /// Gets or sets the pyramid filter.
        /// </summary>
        /// <value>
        /// The pyramid filter.
        /// </value>
        public DecimationFilter PyramidFilter
        {
            get
            {
                // Only the full registration receives this filter; the pre-registration keeps its
                // own.
                return this.registration.PyramidFilter;
            }

            set
            {
                this.registration.PyramidFilter = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to display diagnostic information e.g. via a progress log.
        /// </summary>
        /// <value>
        /// <c>true</c> if diagnostic information gets displayed during the execution of this function; otherwise, <c>false</c>.
        /// </value>
        public bool DiagnosticInfo { get; set; }

        #endregion // Properties

        #region Overloads

        /// <summary>
        /// Returns the relative progress of this instance.
        /// </summary>
        /// <returns>ProgressInfo object that stores the relative progress.</returns>
        public override ProgressInfo GetProgressInfo()
        {
            // Same local-copy pattern as the helpers, because ExecuteCore clears the field in its
            // finally block.
            ImageProcessingFunction.FunctionComposer composer = this.composer;
            ProgressInfo progress = base.GetProgressInfo();
            if (composer != null)
            {
                return composer.GetProgressInfo(progress);
            }
            else
            {
                return progress;
            }
        }

        /// <summary>
        /// Performs custom operations when image metadata was updated.
        /// </summary>
        public override void UpdateMetadata()
        {
            // The helpers are refreshed after the base update so they see the current input
            // metadata; this happens only after an input change.
            base.UpdateMetadata();
            this.UpdateHelpers();
        }

        /// <summary>
        /// Executes this image processing function.
        /// </summary>
        protected override void ExecuteCore()
        {
            // Held only for the duration of the run, so that GetProgressInfo can report nested
            // progress.
            this.composer = new ImageProcessingFunction.FunctionComposer(this);
            try
            {
                double isoScale;
                SubsetInfo subset = new SubsetInfo(this.RegistrationSubset, IndexingMode.OneBased);

                // None skips the full registration and returns only the pre-registration items.
                // Any other method runs the full registration, which gets its pre-alignment
                // through its estimate hook.
                if (this.RegistrationMethod != RegisterMethod.None)
                {
                    this.registration.Input = this.Input;
                    this.registration.ProcessingSubset = subset;
                    this.registration.Dimension3rd = this.Dimension3rd;
                    this.registration.RegisterDimension = this.RegisterDimension;
                    this.registration.Estimates = this.startEstimates;
                    this.registration.ResolutionInfo = this.resolutionInfo;
                    this.registration.DiagnosticInfo = this.DiagnosticInfo;
                    // The helper runs with the whole progress share of this function.
                    this.composer.ExecuteSubFunction(this.registration, 1);
                    this.RegisterItems = this.registration.RegistrationItems;
                    isoScale = this.registration.IsoScale;
                    // The input is detached after the run, so the helper holds no reference to the
                    // document between runs; UpdateHelpers attaches it again only briefly.
                    this.registration.Input = null;
                }
                else
                {
                    this.preRegistration.Input = this.Input;
                    this.preRegistration.ProcessingSubset = subset;
                    this.preRegistration.Estimates = this.startEstimates;
                    this.preRegistration.Dimension3rd = this.Dimension3rd;
                    this.preRegistration.RegisterDimension = this.RegisterDimension;
                    // Pre-registration quality is fixed here instead of being taken from the
                    // Quality property.
                    this.preRegistration.Quality = RegistrationQuality.High;
                    this.preRegistration.ResolutionInfo = this.resolutionInfo;
                    this.preRegistration.DiagnosticInfo = this.DiagnosticInfo;
                    this.composer.ExecuteSubFunction(this.preRegistration, 1);
                    this.RegisterItems = this.preRegistration.RegistrationItems;
                    isoScale = this.preRegistration.IsoScale;
                    this.preRegistration.Input = null;
                }

                // NaN means no scale estimate; otherwise the vector is uniform, so 1.25 gives
                // (1.25, 1.25, 1.25).
                this.registerScale = Double.IsNaN(isoScale) ? null : new Vector(isoScale, isoScale, isoScale);

                // When the subset text named any dimension, the items computed for the processed
                // subsets are extended over the input's full bounds.
                if (subset.DimensionSubsets.Count > 0)
                {
                    SubsetBounds bounds = this.Input.Bounds;
                    this.RegisterItems.ExtendRegistrationItems(bounds, this.RegisterDimension, this.ProcessingDimension);
                }
            }
            finally
            {
                // Cleared even on failure, which returns GetProgressInfo to the base progress.
                this.composer = null;
            }
        }

        /// <summary>
        /// Called to create a new primitive.
        /// </summary>
        /// <returns>A no op primitive.</returns>
        protected override ImageProcessingPrimitive GetPrimitive()
        {
            // Overrides dirty handling - we don't need or want a primitive.
            return null;
        }
        #endregion // Overloads

        #region Privates

        /// <summary>
        /// Resets internal state when input has changed.
        /// </summary>
        private void OnInputChanged()
        {
            // Set before anything else, so the helpers are refreshed on the next UpdateMetadata
            // even when the input is not a document.
            this.updateHelpersOnNextUpdateMetadata = true;
            ImageDocument doc = this.Input as ImageDocument;
            if (doc != null)
            {
                // The resolution info comes from channel 0 of a theoretical PSF computed from the
                // document's metadata.
                TheoreticalPSF psf = new TheoreticalPSF(doc);
                this.resolutionInfo = psf.GetPSFChannelInfo(0);
                // The estimates are rebuilt from metadata for every new document and are kept even
                // when the resolution info is dropped.
                this.startEstimates = new StartEstimates(doc);
                // An indeterminate PSF, detected from its text form, leaves resolutionInfo null,
                // so the helpers run without it.
                if (this.resolutionInfo.ToString().Contains("Indeterminate") == true)
                {
                    this.resolutionInfo = null;
                    return;
                }
            }
            else
            {
                // A non-document input clears both fields, so HasEstimates becomes false.
                this.resolutionInfo = null;
                this.startEstimates = null;
            }
        }

        /// <summary>
        /// Updates helper functions.
        /// </summary>
        private void UpdateHelpers()
        {
            if (this.updateHelpersOnNextUpdateMetadata)
            {
                // Cleared first so that the refresh happens once per input change.
                this.updateHelpersOnNextUpdateMetadata = false;
                foreach (RigidRegistrationBase function in new RigidRegistrationBase[] { this.registration, this.preRegistration })
                {
                    // Each helper gets the current input only for its metadata update. The finally
                    // block restores the previous input, normally null after a run, even when the
                    // update throws.
                    var oldInput = function.Input;
                    try
                    {
                        function.Input = this.Input;
                        function.UpdateMetadata();
                    }
                    finally
                    {
                        function.Input = oldInput;
                    }
                }
            }
        }
        #endregion // Privates
    }
}
