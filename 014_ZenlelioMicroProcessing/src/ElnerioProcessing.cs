/*
 * Turns raw spinning-disk images into sectioned and/or widefield output by pairing each input
 * plane with planes from a calibration image and handing them to a per-plane ElnerioProcessing2d
 * primitive. Setting the input or the calibration image rebuilds the calibration info, which holds
 * the coverage regions, scale and per-entry mean values. Each run loads the calibration planes for
 * the current channel, rescaling them first when their size differs from the input. It then runs
 * up to two analysis passes without output, one to find a compensation factor and one to find the
 * normalization range, before the reconstruction pass that writes the output. The passes share the
 * operation, normalization and compensation fields, and stack planes are handled in parallel
 * threads.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

using System.Windows;

using Zenlelio.Micro;
using Zenlelio.Micro.Diagnostics;
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Metadata;
using Zenlelio.Micro.Processing;
using Zenlelio.Micro.Processing.Components;
using Zenlelio.Micro.Processing.Primitives;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Processing {
    #region Elnerio Function definition

    [FunctionAttribute("VivaTomeProcessing", "Given a valid calibration image this function processes the VivaTome image.")]
    public class ElnerioProcessing : ImageProcessingFunction, IDynamicMetadata {

        #region Private Variables

        /// <summary>
        /// Exists only for the duration of ExecuteCore and drives every pass; null outside a run.
        /// </summary>
        FunctionComposer composer;
        ImageDocument calibrationImage;
        /// <summary>
        /// Calibration planes used by the pass that is running: light only, or light, transmitted
        /// and reflected with shading correction.
        /// </summary>
        ImageAccessorCollection currentCalibrationComponents;
        /// <summary>
        /// Rebuilt whenever Input or CalibrationImage changes; empty until both are valid image
        /// documents.
        /// </summary>
        ElnerioCalibrationInfo elnerioInfo;
        /// <summary>
        /// Holds the user's normalization settings plus the min/max values gathered during the Auto
        /// pass and the factors derived from them.
        /// </summary>
        SimNormalizationInfo normalizationInfo;
        /// <summary>
        /// Selects what the primitive does in the next pass; GetPrimitive copies it, so it must be
        /// set before each pass starts.
        /// </summary>
        ElnerioProcessing2d.ElnerioOperation operation;
        /// <summary>
        /// Guards the merging of per-plane statistics, because Execute3d runs Execute2d on several
        /// threads at once.
        /// </summary>
        private object lockObj = new object();
        /// <summary>
        /// Lowest sectioned minimum seen in the InputImage compensation pass; the compensation
        /// factor is taken from the plane that produced it.
        /// </summary>
        double sectionedMin;
        private readonly ImageDimension registerDimension = ElnerioCalibration.RegisterDimension;
		#endregion

		#region Construction

        /// <summary>
        /// One null slot each for input and output, so the Input and Output properties can use
        /// index 0.
        /// </summary>
        public ElnerioProcessing() {
            InputImages.Add(null);
            OutputImages.Add(null);

            // metadata
            var pmode = new FunctionPropertyMetadata("ProcessingMode", MetadataListItemCollection.ForEnum(typeof(ElnerioProcessingMode)), ElnerioProcessingMode.SideBySide);
            Metadata.Add(pmode);

            var cmode = new FunctionPropertyMetadata("CompensationMode", MetadataListItemCollection.ForEnum(typeof(CompensationMode)), CompensationMode.Calibration);
            Metadata.Add(cmode);

            Metadata.Add(new ImageProcessingFunctionPropertyMetadata("CompensationFactor", new Zenlelio.Micro.RangeMetadata(0.5, 1.5, .001), 1.0));

            // 4. Normalization
            var normalizationMeta = new MetadataListItemCollection();
            normalizationMeta.Add(NormalizeMode.Clip, "@Normalization_Clip|Clip");
            normalizationMeta.Add(NormalizeMode.Auto, "@Normalization_Auto|Auto");
            var nmode = new FunctionPropertyMetadata("Normalization", normalizationMeta, NormalizeMode.Clip);
            Metadata.Add(nmode);

            //5 Shading Correction
            var usShading = new FunctionPropertyMetadata("UseShadingCorrection", null, false);
            Metadata.Add(usShading);

            // Defaults are read back from the metadata just registered, so the initial property
            // values always match what the metadata reports.
            ProcessingMode = (ElnerioProcessingMode)Metadata["ProcessingMode"].DefaultValue;
            CompensationMode = (CompensationMode)Metadata["CompensationMode"].DefaultValue;
            UseShadingCorrection = (bool)Metadata["UseShadingCorrection"].DefaultValue;
            Normalization = (NormalizeMode)Metadata["Normalization"].DefaultValue;

            // Stored in normalizationInfo, which every primitive receives.
            SaturationThreshold = 5;

            CanRoiProcessing = false;
        }

        #endregion
        
        #region Public Properties

        [FunctionPropertyAttribute(Micro.Reflection.FunctionPropertyCategories.PrimaryInputImage)]
        public IImage Input {
            get { return InputImages.GetItemSafe(0); }
            set {
                if (InputImages.SetItemSafe(0, value)) {
                    // Recomputed only when the slot value actually changed.
                    elnerioInfo = GetElnerioInfo(InputImages[0], calibrationImage);
                }
            }
        }

        [FunctionPropertyAttribute(Micro.Reflection.FunctionPropertyCategories.Parameter)]
        public IImage CalibrationImage {
            get { return calibrationImage; }
            set {
                if (calibrationImage != value) {
                    // Any value that is not an ImageDocument is stored as null, which
                    // PreExecuteOverride rejects as an invalid calibration.
                    calibrationImage = value as ImageDocument;
                    elnerioInfo = GetElnerioInfo(InputImages[0], value);
                }
            }
        }

        [FunctionPropertyAttribute(Micro.Reflection.FunctionPropertyCategories.PrimaryOutputImage)]
        public IImage Output {
            get { return OutputImages.GetItemSafe(0); }
            set { OutputImages.SetItemSafe(0, value); }
        }

        [FunctionProperty]
        public ElnerioProcessingMode ProcessingMode { get; set; }

        [FunctionProperty]
        public CompensationMode CompensationMode { get; set; }

        [FunctionPropertyAttribute(Zenlelio.Micro.Reflection.FunctionPropertyCategories.Parameter)]
        public double CompensationFactor {
            // Stored per channel, so each channel of a multichannel image can hold its own factor.
            get { return (double)GetCurrentChannelParameterValue("CompensationFactor"); }
            set { SetCurrentChannelParameterValue("CompensationFactor", value); }
        }

        [FunctionProperty]
        public NormalizeMode Normalization {
            get { return normalizationInfo.NormalizationMode;}
            set {
                normalizationInfo.NormalizationMode = value;
            }
        }

        [FunctionProperty]
        public bool UseShadingCorrection{ get; set; }

        public int SaturationThreshold {
            get { return normalizationInfo.SaturationThreshold; }
            set { normalizationInfo.SaturationThreshold = value; }
        }
        #endregion

        #region Overrides

        /// <summary>
        /// Called to refresh the metadata after settings change: the Normalization choices depend
        /// on ProcessingMode and the factor's editability on CompensationMode.
        /// </summary>
        public virtual void UpdateMetadata() {
            UpdateNormalizationMetadata();
            UpdateCompensationFactorMetadata();
        }

        public override bool SupportsInputPixelType(PixelType pixelType) {
            return GetPrimitive().SupportsInputPixelType(pixelType);
        }

        public override bool HasMultiChannelPropertiesOverride() {
            return true;
        }

        public override ProgressInfo GetProgressInfo() {
            // Copied to a local because ExecuteCore clears the field in its finally block,
            // possibly between the null check and the call.
            var composer = this.composer;
            var info = base.GetProgressInfo();
            return composer != null ? composer.GetProgressInfo(info) : info;
        }

        protected override void PreExecuteOverride() {
            // An empty info means the input or calibration lacks valid X and Y bounds or was not
            // an image document.
            if (elnerioInfo.IsEmpty || calibrationImage == null) {
                throw new ImageProcessingException(Name, "Invalid Calibration.");
            }

            var document = Input as ImageDocument;
            if (document == null) throw new ImageProcessingInputException(Name, "Input image missing.");
            if (document.Bounds.IsTiles) {
                throw new ImageProcessingInputException(Name, "Mosaic images are not supported.");
            }
            if (PixelHelper.GetIsColor(document.PixelType)) {
                throw new ImageProcessingInputException(Name, "Colour images are not supported.");
            }
            // Z wins over T, so a stack that is also a time series is processed plane by plane
            // along Z.
            if (document.Bounds.IsZStack) {
                ProcessingDimension = ImageDimension.Z;
            }
            else if (document.Bounds.IsTimeLapse) {
                ProcessingDimension = ImageDimension.T;
            }
            else {
                ProcessingDimension = ImageDimension.None;
            }
            UseTiling = false;

            var bits = document.Metadata.Information.Image.ComponentBitCount;
            // Largest value the pixel's bit depth can hold; for a 12-bit image, (1 << 12) - 1 =
            // 4095. Used as the clip value and as the target range for Auto normalization.
            normalizationInfo.ClipValue = bits >= 31 ? int.MaxValue : (1 << bits) - 1;

            base.PreExecuteOverride();
        }

        protected override void ExecuteCore() {
            composer = new FunctionComposer(this);
            try {
                base.ExecuteCore();
            }
            finally {
                // Cleared even on failure, so GetProgressInfo stops forwarding to a finished
                // composer.
                composer = null;
            }
        }

        protected override void ExecuteImageAccessorArray(ImageAccessor[] inputImageAccessorArray, ImageAccessor[] outputImageAccessorArray) {
            var weight = GetProgressWeight();
            // Cloned so the input accessor's bounds are not altered when the channel dimension is
            // marked valid for selecting calibration data.
            var calibrationBounds = inputImageAccessorArray[0].Bounds.Clone();
            calibrationBounds.SetValid(ImageDimension.C, true);
            using (var accessorCollection = GetCalibrationData(calibrationBounds, weight)) {
                // The calibration must provide exactly three planes for this channel, taken in the
                // order light, transmitted, reflected.
                if (accessorCollection.Count != 3) throw new ImageProcessingException(Name, "Invalid Calibration.");
                var light = accessorCollection[0];
                var transmitted = accessorCollection[1];
                var reflected = accessorCollection[2];
                currentCalibrationComponents = new ImageAccessorCollection { light };
                if (UseShadingCorrection) {
                    currentCalibrationComponents.Add(transmitted);
                    currentCalibrationComponents.Add(reflected);
                }

                // Clamps the channel index to the last calibration entry; with two entries and
                // StartC 3 the index is 1.
                int tIndex = Math.Min(elnerioInfo.MeanTransmitted.Length - 1, calibrationBounds.StartC);
                switch (CompensationMode) {
                    case CompensationMode.Calibration:
                        if (elnerioInfo.MeanTransmitted[tIndex] == 0) throw new ImageProcessingException(Name, "Invalid Calibration.");
                        // Ratio of the calibration's mean values; a reflected mean of 800 and a
                        // transmitted mean of 1000 give 0.8.
                        CompensationFactor = elnerioInfo.MeanReflected[tIndex] / elnerioInfo.MeanTransmitted[tIndex];
                        break;
                    case CompensationMode.InputImage:
                        operation = ElnerioProcessing2d.ElnerioOperation.AutoCFactor;
                        sectionedMin = double.MaxValue;
                        // Analysis pass with no output: Execute2d gathers each plane's minimum and
                        // sets CompensationFactor from the lowest one, so the reconstruction pass
                        // below uses that factor.
                        composer.ExecuteDelegateFunction(base.ExecuteImageAccessorArray, inputImageAccessorArray, null, weight);
                        break;
                    case CompensationMode.User:
                        // nothing to do
                        break;
                }

                // Cleared first, so the primitive sees valid factors only after the Auto pass
                // below has filled them in.
                normalizationInfo.IsValid = false;
                if (Normalization == NormalizeMode.Auto) {
                    operation = ElnerioProcessing2d.ElnerioOperation.Normalization;

                    // Start values chosen so the first Math.Min/Math.Max merge in Execute2d always
                    // replaces them.
                    normalizationInfo.MaxSectioned = float.MinValue;
                    normalizationInfo.MinSectioned = float.MaxValue;
                    normalizationInfo.MaxWidefield = float.MinValue;
                    normalizationInfo.MinWidefield = float.MaxValue;

                    composer.ExecuteDelegateFunction(base.ExecuteImageAccessorArray, inputImageAccessorArray, null, weight);
                    var maxSectioned = normalizationInfo.MaxSectioned;
                    var minSectioned = normalizationInfo.MinSectioned;
                    var maxWidefield = normalizationInfo.MaxWidefield;
                    var minWidefield = normalizationInfo.MinWidefield;

                    // Maps the measured range onto 0..ClipValue; with min 100, max 1100 and clip
                    // 4095 the factor is 4.095 and the offset -100. A flat range gets factor 0.5
                    // and offset 1 instead of dividing by zero.
                    normalizationInfo.NormFactorSectioned = maxSectioned != minSectioned ? normalizationInfo.ClipValue / (maxSectioned - minSectioned) : 0.5f;
                    normalizationInfo.NormOffsetSectioned = maxSectioned != minSectioned ? -minSectioned : 1;

                    normalizationInfo.NormFactorWidefield = maxWidefield != minWidefield ? normalizationInfo.ClipValue / (maxWidefield - minWidefield) : 0.5f;
                    normalizationInfo.NormOffsetWidefield = maxWidefield != minWidefield ? -minWidefield : 1;

                    normalizationInfo.IsValid = true;
                }

                // Set last so the output pass always reconstructs, whichever analysis passes ran
                // before it.
                operation = ElnerioProcessing2d.ElnerioOperation.Reconstruction;
                composer.ExecuteDelegateFunction(base.ExecuteImageAccessorArray, inputImageAccessorArray, outputImageAccessorArray, weight);
            }
            currentCalibrationComponents = null;
        }

        protected override void Execute2d(Image2d[] inputs2d, Image2d[] outputs2d, TileContext tileContext) {
            Image2d[] specimen = null;
            try {
                // Scaling passes receive a bare calibration plane and must skip this block, since
                // currentCalibrationComponents is not assigned until GetCalibrationData returns.
                if (operation != ElnerioProcessing2d.ElnerioOperation.Scaling) {
                    // Slot 0 is the input plane and the rest are calibration planes, giving two
                    // planes or, with shading correction, four.
                    specimen = new Image2d[inputs2d.Length + currentCalibrationComponents.Count];
                    // Crops the tile rectangle to the calibration plane size so the calibration
                    // views never reach past the calibration data.
                    var r = tileContext.InputRect.Intersect(new Int32Rect(0, 0, currentCalibrationComponents[0].Bounds.SizeX, currentCalibrationComponents[0].Bounds.SizeY));
                    specimen[0] = inputs2d[0];
                    for (int i = 1; i < specimen.Length; i++) {
                        specimen[i] = new Image2d();
                        specimen[i].InitializeFrom(currentCalibrationComponents[i - 1], r, inputs2d[0].Border, Image2dInitializeModes.Replace, currentCalibrationComponents[i - 1].PixelType);
                    }

                    //resize the ouput image
                    if (outputs2d != null && outputs2d[0] != null) {
                        var c1 = elnerioInfo.GetIntersectedCoverageRegion(inputs2d[0].Height);
                        // Side-by-side output places two images next to each other, so a coverage
                        // region 500 wide gives an output 1000 wide.
                        var w = ProcessingMode == ElnerioProcessingMode.SideBySide ? 2 * c1.Width : c1.Width;
                        c1 = new Int32Rect(0, 0, w, c1.Height);
                        c1 = tileContext.InputRect.Intersect(c1);
                        outputs2d[0].Initialize(c1.Width, c1.Height, inputs2d[0].PixelType);
                    }
                    // Set before GetPrimitive below copies elnerioInfo; the region is chosen for the
                    // calibration plane's channel and scaled to the tile's height.
                    elnerioInfo.CurrentCoverageRegion = elnerioInfo.GetScaledCoverageRegions(tileContext.InputBoundingRect.Height)[Math.Min(elnerioInfo.CoverageRegions.Length - 1, currentCalibrationComponents[0].Bounds.StartC)];
                    inputs2d = specimen;
                }

                var primitive = GetPrimitive();
                primitive.TileContext = tileContext;
                primitive.ExecuteSite = ExecuteSite;
                primitive.Execute(inputs2d, outputs2d);
                primitive.ExecuteSite = null;

                // A null output marks an analysis pass, whose per-plane results are merged into
                // the shared fields.
                if (outputs2d == null) {
                    bool lockTaken = false;
                    try {
                        Monitor.Enter(lockObj, ref lockTaken);

                        normalizationInfo.MinWidefield = Math.Min(normalizationInfo.MinWidefield, primitive.NormalizationInfo.MinWidefield);
                        normalizationInfo.MinSectioned = Math.Min(normalizationInfo.MinSectioned, primitive.NormalizationInfo.MinSectioned);

                        normalizationInfo.MaxWidefield = Math.Max(normalizationInfo.MaxWidefield, primitive.NormalizationInfo.MaxWidefield);
                        normalizationInfo.MaxSectioned = Math.Max(normalizationInfo.MaxSectioned, primitive.NormalizationInfo.MaxSectioned);

                        // Keeps the factor from the plane with the smallest sectioned minimum seen
                        // so far, so the pass result does not depend on thread order.
                        if (primitive.SectionedMinimumPixelValue < sectionedMin) {
                            sectionedMin = primitive.SectionedMinimumPixelValue;
                            CompensationFactor = primitive.CompensationFactor;
                        }
                    }
                    finally {
                        if (lockTaken)
                            Monitor.Exit(lockObj);
                    }
                }
            }
            finally {
                if (specimen != null) {
                    // Starts at 1 because slot 0 is the caller's input plane and must not be
                    // disposed here.
                    for (int i = 1; i < specimen.Length; i++)
                        specimen[i].Dispose();
                }
            }
        }

        protected override void Execute3d(Image3d[] inputs3d, Image3d[] outputs3d, BlockContext blockContext) {
            // Splits the depth into one stratum per processor; depth 10 with 4 processors gives
            // strata [0,2), [2,4), [4,6) and [6,10), since the last stratum takes the remainder.
            // With fewer planes than processors the stratum size is 0 and the last thread does all
            // planes.
            int threadCount = Environment.ProcessorCount;
            var stratumSize = inputs3d[0].Depth / threadCount;
            TileContext tileContext = blockContext.GetTileContext();
            Parallel.For(0, threadCount, (j, loopState) => {
                int from = j * stratumSize;
                int to = j == (threadCount - 1) ? inputs3d[0].Depth : from + stratumSize;
                for (int i3d = from; i3d < to; i3d++) {
                    // Cancellation is checked before every plane, so a cancelled run stops within
                    // one plane per thread.
                    if (ExecuteSite.CancellationPending) {
                        loopState.Break();
                        break;
                    }
                    Image2d[] inputs2d = new Image2d[inputs3d.Length];
                    Image2d[] outputs2d = outputs3d != null ? new Image2d[outputs3d.Length] : null;
                    for (int j3d = 0; j3d < inputs3d.Length; j3d++)
                        inputs2d[j3d] = inputs3d[j3d][i3d];

                    if (outputs3d != null) {
                        for (int j3d = 0; j3d < outputs3d.Length; j3d++)
                            outputs2d[j3d] = outputs3d[j3d][i3d];
                    }
                    Execute2d(inputs2d, outputs2d, tileContext);
                }
            });
        }

        protected override void InitializeOutputImageDocumentOverride(ImageDocument referenceImageDocument, ImageDocument outputImageDocument) {
            ElnerioProcessing2d primitive = GetPrimitive();
            // The primitive derives the output bounds, whose size can differ from the input, for
            // example in side-by-side mode.
            var outputBounds = primitive.GetBounds(referenceImageDocument.Bounds);
            outputImageDocument.Initialize(referenceImageDocument.PixelType, outputBounds);
            outputImageDocument.SetMetadata(referenceImageDocument.Metadata.Clone());
        }
		#endregion

		#region Private Methods

        /// <summary>
        /// Counts the passes over the data: always reconstruction, plus scaling, the compensation
        /// pass and the normalization pass when they apply. With all three and TotalLoopCount 5 the
        /// weight is 1 / (5 * 4) = 0.05.
        /// </summary>
        private double GetProgressWeight() {
            double subLoopCount = 1;
            if (elnerioInfo.ScaleX != 1 || elnerioInfo.ScaleY != 1) {
                subLoopCount++;
            }

            if (CompensationMode == CompensationMode.InputImage) {
                subLoopCount++;
            }

            if (Normalization == NormalizeMode.Auto) {
                subLoopCount++;
            }

            return 1.0 / (TotalLoopCount * subLoopCount);
        }

        /// <summary>
        /// A new primitive per call, taking a snapshot of the current settings, operation and
        /// calibration info; later field changes do not reach primitives already created.
        /// </summary>
        private ElnerioProcessing2d GetPrimitive() {
            var primitive = new ElnerioProcessing2d {
                CalibrationInfo = elnerioInfo,
                ProcessingMode = ProcessingMode,
                NormalizationInfo = normalizationInfo,
                CompensationFactor = CompensationFactor,
                Operation = operation,
            };
            return primitive;
        }

        private ImageAccessorCollection GetCalibrationData(SubsetBounds inputBounds, double progWeight) {
            inputBounds = inputBounds.Clone();
            // Marking the register dimension invalid keeps every register entry when the subset is
            // taken by the input's bounds.
            inputBounds.SetValid(registerDimension, false);
            var calibrationCollection = calibrationImage.CreateAccessor().Split3d(registerDimension);
            calibrationCollection = calibrationCollection.GetSubset(inputBounds);

            if (elnerioInfo.ScaleX != 1.0 || elnerioInfo.ScaleY != 1.0) {
                double components = 0;
                foreach (var accessor in calibrationCollection) {
                    var accessor2ds = accessor.Split2d();
                    foreach (var accessor2d in accessor2ds) {
                        components++;
                    }
                }
                // Splits this pass's progress share evenly among the planes being scaled.
                progWeight /= (components > 0 ? components : 1);
                var oldDim = ProcessingDimension;
                // Scaling works on single calibration planes, so the stack dimension is switched
                // off and restored before returning.
                ProcessingDimension = ImageDimension.None;
                operation = ElnerioProcessing2d.ElnerioOperation.Scaling;
                {
                    var newAccessorCollection = new ImageAccessorCollection();
                    foreach (var accessor in calibrationCollection) {
                        var accessor2ds = accessor.Split2d();
                        foreach (var accessor2d in accessor2ds) {
                            var scaledBounds = accessor2d.Bounds.Clone();
                            // Rounds to the nearest pixel; 1000 * 0.5 + 0.5 = 500.5 gives 500.
                            scaledBounds.SizeX = (int)(scaledBounds.SizeX * elnerioInfo.ScaleX + 0.5);
                            scaledBounds.SizeY = (int)(scaledBounds.SizeY * elnerioInfo.ScaleY + 0.5);
                            scaledBounds.Intersect(inputBounds);

                            var component = ImageAccessor.CreateStandaloneInstance(scaledBounds, accessor2d.PixelType);
                            composer.ExecuteImageAccessor2dArray(new[] { accessor2d }, new[] { component }, progWeight);
                            newAccessorCollection.Add(component);
                        }
                    }
                    ProcessingDimension = oldDim;
                    return newAccessorCollection;
                }
            }

            // A single register entry is split into its 2D planes, so the caller's count-of-three
            // check sees the light, transmitted and reflected planes.
            if (calibrationCollection.Count == 1) {
                calibrationCollection = calibrationCollection[0].Split2d();
            }

            return calibrationCollection;
        }

		private ElnerioCalibrationInfo GetElnerioInfo(object inputImage, object calibrationImage) {
			if (inputImage is ImageDocument && calibrationImage is ImageDocument) {
				var document = (ImageDocument)inputImage;
				var calibration = (ImageDocument)calibrationImage;
				if (document.Bounds.ValidX && document.Bounds.ValidY &&
				    calibration.Bounds.ValidX && calibration.Bounds.ValidY) {
					// -1 is passed when the calibration metadata carries no center value.
					int caliCenter = -1;
					if (calibration.Metadata.Information.Processing.SIM.HasElnerioCenterValue) {
						caliCenter = calibration.Metadata.Information.Processing.SIM.ElnerioCenterValue.Value;
					}

					var info = new ElnerioCalibrationInfo(caliCenter, document.Bounds, calibration.Bounds);

					var bounds = new SubsetBounds();
					bounds.SetStart(registerDimension, 0);

					using (var collection = calibration.CreateAccessor().Split3d(ImageDimension.C)) {
						// One set of coverage region and means per channel; the channel
						// index is clamped against this count in ExecuteImageAccessorArray.
						int lambdaCount = collection.Count;
						info.MeanReflected = new double[lambdaCount];
						info.MeanTransmitted = new double[lambdaCount];
						info.CoverageRegions = new Int32Rect[lambdaCount];
						for (int i = 0; i < lambdaCount; i++) {
							var dimensionCollection = collection[i].Split3d(registerDimension);
							try {
								// Along the register dimension, entry 0 carries the cut rectangle,
								// entry 1 the transmitted mean and entry 2 the reflected mean.
								info.CoverageRegions[i] = dimensionCollection[0].MetadataNodes[0].Information.Processing.SIM.ElnerioCutRectangle;
								info.MeanTransmitted[i] = dimensionCollection[1].MetadataNodes[0].Information.Processing.SIM.ElnerioMeanValue.Value;
								info.MeanReflected[i] = dimensionCollection[2].MetadataNodes[0].Information.Processing.SIM.ElnerioMeanValue.Value;
							}
							catch {
								string message = Localizer.Instance.GetString("VivaTomeProcesingMessage_InconsistentCalibration", "Inconsistent calibration information present." );
								LocalEventLog.Instance.Add(new UserInformation(UserInformationType.Warning, message));
								info.MeanTransmitted[i] = 1;
								info.MeanReflected[i] = 1;
							}
							finally {
								dimensionCollection.Dispose();
							}
						}
					}

					return info;
				}
			}
			// Returned when either argument is not an ImageDocument or lacks valid X and Y;
			// PreExecuteOverride rejects this empty info.
			return new ElnerioCalibrationInfo();
		}

        private void UpdateCompensationFactorMetadata() {
            // The factor can be edited only in User mode; the other modes compute it during
            // execution.
            Metadata["CompensationFactor"].IsEnabled = CompensationMode == CompensationMode.User;
        }

        private void UpdateNormalizationMetadata() {
            var normalizationMeta = Metadata.GetValueMetadata<MetadataListItemCollection>("Normalization");
            // These modes keep only the first list entry, Clip from the constructor, and force
            // Clip, since Auto is not offered for them.
            if (ProcessingMode == ElnerioProcessingMode.Flat || ProcessingMode == ElnerioProcessingMode.Reflected) {
                for (var i = normalizationMeta.Count - 1; i > 0; i--) {
                    normalizationMeta.RemoveAt(i);
                }
                Normalization = NormalizeMode.Clip;
                return;
            }
            // Re-adds Auto when a previous switch to Flat or Reflected removed it.
            if (normalizationMeta.Count == 1) {
                normalizationMeta.Add(new MetadataListItem(NormalizeMode.Auto, "Auto", "Normalization_Auto"));
            }
        }

		#endregion
    }
    #endregion
}
