/*
 * Adapts a supplied PSF or OTF image to a reference image by chaining sub-functions: PSF
 * generation, type conversion, plane cutting, resampling and centered copying. Assigning Input or
 * ReferenceImage re-derives the source type, the suggested destination type and the dimension, so
 * those assignments should come before execution. PreExecuteOverride then computes the destination
 * and anticipated bounds that ExecuteCore and PostExecuteOverride read. ExecuteCore either
 * generates a theoretical PSF or converts, resamples and center-copies the supplied one. It splits
 * a progress weight of 1.0 across these steps through a composer that exists only while it runs.
 * PostExecuteOverride finally centers the output's scaling origins and records or clears its
 * anticipated polar size.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;

using Zenlelio.Micro;
using Zenlelio.Micro.Processing;
using Zenlelio.Micro.Reflection;
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Document;
using Zenlelio.Micro.Metadata;
using Zenlelio.Micro.Utilities;

using Numerics = Zenlelio.Micro.Processing.Numerics;
using Zenlelio.Micro.Processing.Primitives;
using Zenlelio.Micro.Processing.Numerics;


namespace Zenlelio.Micro.Processing
{
    /// <summary>
    /// Holds the adaptation options and the bounds computed for one execution; the private
    /// CopyCenter function and the factory methods below supply the individual steps.
    /// </summary>
    [Function("PSFAdaptation")]
    public class PSFAdaptation : ImageProcessingFunction
    {
        #region Members

        /// <summary>
        /// Created at the start of ExecuteCore and reset to null in its finally block, so it is
        /// non-null only during execution; every helper that calls it must therefore run from
        /// inside ExecuteCore.
        /// </summary>
        private FunctionComposer composer = null;
        /// <summary>
        /// Backs AddCircularizationMargin and is passed to the bounds computation in
        /// PreExecuteOverride.
        /// </summary>
        private Boolean useExteriorBorder = true;
        private PsfDimension dstDimension = PsfDimension.Cube;
        /// <summary>
        /// Type detected from the input PSF by OnInputChanged; it stays None until an Input is
        /// assigned or SetDftSuggestedDestinationPsfType runs, and ExecuteCore's conversion switch
        /// and RequiresComplexPsf read it.
        /// </summary>
        private PsfTypes srcType = PsfTypes.None;
        /// <summary>
        /// Requested output type; OnInputChanged and OnReferenceChanged overwrite it whenever the
        /// helper returns a suggestion other than None.
        /// </summary>
        private PsfTypes dstType = PsfTypes.None;
        /// <summary>
        /// Prefix of a default ImageDocument's ToString with trailing digits and colons trimmed;
        /// GetParameterValues uses it to recognise parameter strings that name image documents.
        /// </summary>
        private String docString = new ImageDocument().ToString().TrimEnd("0123456789:".ToCharArray()); 

        /// <summary>
        /// Output bounds computed in PreExecuteOverride; for polar frequency types its SizeX is
        /// replaced by the polar width.
        /// </summary>
        private SubsetBounds dstBounds;
        /// <summary>
        /// Anticipated bounds from the same computation; they size the generated PSF and define the
        /// cartesian plane and the anticipated polar width and height metadata.
        /// </summary>
        private SubsetBounds antBounds;
        /// <summary>
        /// Result of PSF validation in OnInputChanged; while false, UsePSFGenerator reports true
        /// regardless of the stored request.
        /// </summary>
        private Boolean validInput;
        private Boolean usePSFGenerator;
        /// <summary>
        /// Backs ExcludeExteriorZMargin and is passed to the bounds computation together with the
        /// circularization flag.
        /// </summary>
        private Boolean excludeExteriorZMargin = false;

        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// Input slot 0 holds the PSF, input slot 1 the reference, and output slot 0 receives the
        /// adapted PSF; empty documents fill the slots until images are assigned.
        /// </summary>
        public PSFAdaptation()
        {
            this.InputImages.Add(new ImageDocument());
            this.InputImages.Add(new ImageDocument());
            this.OutputImages.Add(new ImageDocument());

            // Alternating value and label pairs; each destination type is offered in polar and
            // cartesian form, and the polar variant is built by OR-ing the Polar flag.
            MetadataListItemCollection valList = new MetadataListItemCollection(new Object[] {
                PsfTypes.Psf | PsfTypes.Polar, "@PSFType_PSF, Polar|Polar PSF",
                PsfTypes.Psf, "@PSFType_PSF|Cartesian PSF",
                PsfTypes.Otf | PsfTypes.Polar, "@PSFType_OTF, Polar|Polar OTF",
                PsfTypes.Otf, "@PSFType_OTF|Cartesian OTF",
                PsfTypes.SliceOtf | PsfTypes.Polar, "@PSFType_SliceOTF, Polar|Polar slice OTF",
                PsfTypes.SliceOtf, "@PSFType_SliceOTF|Cartesian slice OTF"
            });

            // Registers the default as polar PSF; the next line copies that default into the
            // property so field and metadata agree.
            this.Metadata.Add(new FunctionPropertyMetadata("DestinationType", valList, PsfTypes.Psf | PsfTypes.Polar, ShowAllMode.ShowAlways) { });
            this.DestinationType = this.Metadata["DestinationType"].GetDefaultValue<PsfTypes>();

            valList = new MetadataListItemCollection(new Object[] {
                PsfDimension.Cube, "@PSFDimension_ThreeDimensional|3D",
                PsfDimension.Transverse, "@PSFDimension_Transverse|Transverse",
                PsfDimension.AxialXZSection, "@PSFDimension_AxialXZSection|Axial X-Z section",
                PsfDimension.AxialZYSection, "@PSFDimension_AxialZYSection|Axial Z-Y section"
            });
            // Same pattern for the dimension, with Cube as the default.
            this.Metadata.Add(new FunctionPropertyMetadata("Dimension", valList, PsfDimension.Cube, ShowAllMode.ShowAlways) { });
            this.Dimension = this.Metadata["Dimension"].GetDefaultValue<PsfDimension>();

            this.Metadata.Add(new FunctionPropertyMetadata("AddCircularizationMargin"));

            this.Metadata.Add(new FunctionPropertyMetadata("UsePSFGenerator"));

            this.Metadata.Add(new FunctionPropertyMetadata("ExcludeExteriorZMargin"));

            // Region-of-interest processing is turned off, so the function always works on whole
            // images.
            this.CanRoiProcessing = false;
        }

        #endregion

        #region Properties

        #region Functional properties

        [FunctionProperty(FunctionPropertyCategories.PrimaryInputImage)]
        public IImage Input
        {
            get
            {
                return this.InputImages.GetItemSafe(0);
            }
            set
            {
                // The input-derived state is recomputed only when SetItemSafe returns true, so
                // assigning an image that does not change the slot does not re-run it.
                if (this.InputImages.SetItemSafe(0, value))
                {
                    this.OnInputChanged();
                }
            }
        }

        [FunctionProperty(FunctionPropertyCategories.InputImage)]
        public IImage ReferenceImage
        {
            get
            {
                return this.InputImages.GetItemSafe(1);
            }
            set
            {
                // A changed reference re-detects Dimension from the reference, replacing any value
                // set earlier.
                if (this.InputImages.SetItemSafe(1, value))
                {
                    this.OnReferenceChanged();
                }
            }
        }

        [FunctionProperty(FunctionPropertyCategories.PrimaryOutputImage)]
        public IImage Output
        {
            get
            {
                return this.OutputImages.GetItemSafe(0);
            }
            set
            {
                // Unlike the input setters, replacing the output triggers no recomputation.
                this.OutputImages.SetItemSafe(0, value);
            }
        }

        [FunctionProperty]
        public PsfTypes DestinationType
        {
            get
            {
                return this.dstType;
            }

            set
            {
                // The value holds only until the next input or reference change yields a
                // suggestion, so set it after Input and ReferenceImage.
                this.dstType = value;
            }
        }

        [FunctionProperty]
        public PsfDimension Dimension
        {
            get
            {
                return this.dstDimension;
            }

            set
            {
                // OnReferenceChanged also overwrites this with the dimension detected from the
                // reference.
                this.dstDimension = value;
            }
        }

        [FunctionProperty]
        public Boolean AddCircularizationMargin
        {
            get
            {
                return this.useExteriorBorder;
            }

            set
            {
                this.useExteriorBorder = value;
            }
        }

        [FunctionProperty]
        public Boolean UsePSFGenerator
        {
            get
            {
                // Reports true whenever the input failed validation, so an unusable PSF always
                // sends ExecuteCore into the generator path; the setter only stores the request.
                return !this.validInput || this.usePSFGenerator;
            }

            set
            {
                this.usePSFGenerator = value;
            }
        }

        /// <summary>
        /// Reduces the anticipated bounds to the cartesian plane of the chosen dimension. For
        /// example, anticipated bounds of 256 × 256 × 64 give 256 × 256 for Transverse, 256 × 64
        /// for AxialXZSection and 64 × 256 for AxialZYSection.
        /// </summary>
        public SubsetBounds CartesianDestinationBounds
        {
            get
            {
                SubsetBounds sBounds;
                switch (this.dstDimension)
                {
                    case PsfDimension.Transverse:
                        sBounds = new SubsetBounds(this.antBounds.SizeX, this.antBounds.SizeY);
                        break;

                    case PsfDimension.AxialXZSection:
                        sBounds = new SubsetBounds(this.antBounds.SizeX, this.antBounds.SizeZ);
                        break;

                    case PsfDimension.AxialZYSection:
                        sBounds = new SubsetBounds(this.antBounds.SizeZ, this.antBounds.SizeY);
                        break;

                    case PsfDimension.Cube:
                    default:
                        // Cube returns antBounds itself rather than a copy, so a caller that
                        // modifies the result also changes antBounds.
                        return this.antBounds;
                }

                sBounds.SizeC = this.antBounds.SizeC;
                sBounds.SizeT = this.antBounds.SizeT;
                sBounds.SizeR = this.antBounds.SizeR;
                sBounds.SizeI = this.antBounds.SizeI;

                return sBounds;
            }
        }

        public Boolean ExcludeExteriorZMargin
        {
            get
            {
                return this.excludeExteriorZMargin;
            }

            set
            {
                this.excludeExteriorZMargin = value;
            }
        }

        /// <summary>
        /// When set, ExecuteCore takes the generator path only if UsePSFGenerator reports true, and
        /// the input and reference handlers force the destination type to Otf.
        /// </summary>
        public Boolean UseForCorrelation { get; set; }

        /// <summary>
        /// While false, every sub-function factory passes ImageSubsetSplitMode.None instead of this
        /// function's split mode.
        /// </summary>
        protected Boolean AllowSubblockSplitting { get; set; }

        #endregion

        #endregion

        #region Methods

        /// <summary>
        /// Re-runs the input handling: it revalidates the input, possibly replacing it, re-detects
        /// the source type and re-applies the suggested destination type.
        /// </summary>
        public void SetDftSuggestedDestinationPsfType()
        {
            this.OnInputChanged();
        }

        public override String ToString()
        {
            return String.Format("{0}, {1}, {2}", base.ToString(), this.Dimension.ToString(), this.DestinationType.ToString());
        }

        public override ProgressInfo GetProgressInfo()
        {
            this.ProgressMessage = "Adaptation";
            // During execution the composer folds sub-function progress into the base progress;
            // outside execution only the base progress is returned.
            return this.composer != null ? this.composer.GetProgressInfo(base.GetProgressInfo()) : base.GetProgressInfo();
        }

        protected override void PreExecuteOverride()
        {
            // In single-site split mode, the bounds come from the first mosaic tile of the
            // reference rather than from the whole reference.
            IImage ri = this.ImageAccessorSplitMode == ImageSubsetSplitMode.SingleSites ? PSFAdaptationHelper.GetFirstMosaicTile(this.ReferenceImage) : this.ReferenceImage;
            // Element 0 holds the destination bounds and element 1 the anticipated bounds.
            SubsetBounds[] sBounds = PSFAdaptationHelper.GetAdaptedBounds(this.Input, ri, this.dstType, this.dstDimension, this.useExteriorBorder, this.excludeExteriorZMargin);
            this.dstBounds = sBounds[0];
            this.antBounds = sBounds[1];

            // For polar frequency types, the output width is derived from the larger anticipated
            // side. For example, anticipated 256 × 200 passes 256 to GetPolarWidth, and a
            // differing result replaces dstBounds.SizeX.
            if (PSFTypeHelper.IsPolar(this.dstType) && !PSFTypeHelper.IsSpatial(this.dstType))
            {
                Int32 width = PSFTypeHelper.GetPolarWidth(this.dstType, Math.Max(this.antBounds.SizeX, this.antBounds.SizeY));

                if (width != this.dstBounds.SizeX)
                    this.dstBounds.SizeX = width;
            }
        }

        protected override void ExecuteCore()
        {
            this.composer = new FunctionComposer(this);
            this.ProgressMessage = "Adaptation";
            try
            {
                // Progress share of the remaining work. Each branch divides it by its number of
                // steps, and a step that is skipped increments progress by its share instead of
                // running a sub-function.
                Double weight = 1.0;

                IImage psfInput = this.Input;
                IImage psfOutput = this.Output;

                // True when the source is a spatial PSF, the reference has complex pixels and the
                // input does not. Such a PSF is converted with complex expansion and is never
                // replaced by a generated one unless UsePSFGenerator reports true.
                Boolean requiresComplexPsf = this.RequiresComplexPsf(this.Input);

                Boolean psfGeneratorRequired = PSFAdaptationHelper.IsPSFGeneratorRequired(this.Input, this.ReferenceImage, this.dstType);

                // The generator runs when requested, when the input is invalid, or when the helper
                // reports that the supplied PSF cannot serve this reference. In that last case it
                // runs only if the result is not for correlation and needs no complex expansion.
                if (this.UsePSFGenerator || (psfGeneratorRequired && !this.UseForCorrelation && !requiresComplexPsf))
                {
                    IImage ri = this.ImageAccessorSplitMode == ImageSubsetSplitMode.SingleSites ? PSFAdaptationHelper.GetFirstMosaicTile(this.ReferenceImage) : this.ReferenceImage;
                    PsfSource source = PSFAdaptationHelper.GetPSFSource(this.Input);

                    // Sectioning sources are modelled with Richards diffraction theory and all
                    // other sources with scalar theory.
                    var diffTheory = source == PsfSource.Sectioning ? DiffractionTheory.Vectorial : DiffractionTheory.Scalar;

                    // The generator always produces the polar form of the destination type, sized
                    // to the anticipated bounds; the bounds are cloned so the generator gets its
                    // own instance.
                    using (PSFGenerator psfGenerator = new PSFGenerator
                    {
                        IsJobmanagerVisible = this.IsJobmanagerVisible,
                        Input = ri,
                        Type = this.dstType | PsfTypes.Polar,
                        Theory = diffTheory,
                        Bounds = this.antBounds.Clone()
                    })
                    {
                        // The Polar flag was added above, so the types differ only for a cartesian
                        // destination. That case needs three weighted steps: generation, then
                        // plane cutting or conversion.
                        if (psfGenerator.Type != this.dstType)
                        {
                            weight /= 3.0;
                            psfGenerator.Output = new ImageDocument();

                            this.composer.ExecuteSubFunction(psfGenerator, weight);
                            // When the generator's Dimension is not Transverse and the cut
                            // succeeds, psfOutput already holds the result, so the conversion is
                            // skipped and its share is counted as progress. Otherwise the
                            // generated image goes to the converter.
                            if (psfGenerator.Dimension != PsfDimension.Transverse &&
                                this.PSFDimensionProcessing(psfGenerator.Output, psfOutput, weight))
                            {
                                this.composer.IncrementProgress(weight);
                                return;
                            }

                            this.composer.ExecuteSubFunction(this.PsfConverter(psfGenerator.Output, psfOutput, this.dstType, requiresComplexPsf), weight);
                        }
                        else
                        {
                            // A polar destination lets the generator write straight into the
                            // output, which leaves two weighted steps.
                            weight /= 2.0;
                            psfGenerator.Output = psfOutput;

                            this.composer.ExecuteSubFunction(psfGenerator, weight);
                            // The plane cut here reads and writes the same image, psfOutput; when
                            // no cut was made, its share is counted as progress.
                            if (psfGenerator.Dimension != PsfDimension.Transverse &&
                                !this.PSFDimensionProcessing(psfGenerator.Output, psfOutput, weight))
                            {
                                this.composer.IncrementProgress(weight);
                            }
                        }

                        return;
                    }
                }
                // Supplied-PSF path; psfInput1 always refers to the image the next step reads.
                IImage psfInput1 = psfInput;

                // A 3D input is first reduced to the requested plane; if that succeeds, the rest
                // of the chain is skipped.
                if (PSFAdaptationHelper.DetectDimension(psfInput1) == PsfDimension.Cube)
                {
                    weight /= 2.0;
                    // When the source type without Polar already equals the destination type, the
                    // cut writes into the output directly; otherwise it writes into an
                    // intermediate that is converted afterwards.
                    psfInput1 = (this.srcType & ~PsfTypes.Polar) != this.dstType ? new ImageDocument() : psfOutput;

                    if (this.PSFDimensionProcessing(this.Input, psfInput1, weight))
                    {
                        // The cut's type is detected again, because a polar cut yields a cartesian
                        // PSF while a cartesian cut keeps the source type.
                        PsfTypes psfCheck = PSFAdaptationHelper.CheckPSF(psfInput1);

                        if (psfCheck != this.dstType)
                        {
                            this.composer.ExecuteSubFunction(this.PsfConverter(psfInput1, psfOutput, this.dstType), weight);
                        }
                        else
                        {
                            this.composer.IncrementProgress(weight);
                        }

                        return;
                    }
                    else
                    {
                        // Nothing was cut for a Cube destination, so the chain restarts from the
                        // original input.
                        psfInput1 = this.Input;
                        this.composer.IncrementProgress(weight);
                    }
                }

                // The remaining chain has three equal shares: conversion to a spatial PSF,
                // resampling, and the centered copy with its optional final conversion.
                weight /= 3.0;

                {
                    // This local shadows the field; after the switch it holds the type of
                    // psfInput1, not the requested output type.
                    PsfTypes dstType = this.dstType;
                    {
                        IImage psfInput2;

                        // OTFs are first turned into spatial PSFs, keeping their polar or
                        // cartesian form, so that the following resampling and centered copy act
                        // on a spatial PSF.
                        switch (this.srcType)
                        {
                            case PsfTypes.Otf:
                            case PsfTypes.SliceOtf:
                                dstType = PsfTypes.Psf;
                                psfInput2 = new ImageDocument();
                                this.composer.ExecuteSubFunction(this.PsfConverter(psfInput1, psfInput2, dstType), weight);
                                psfInput1 = psfInput2;
                                break;

                            case PsfTypes.Otf | PsfTypes.Polar:
                            case PsfTypes.SliceOtf | PsfTypes.Polar:
                                dstType = PsfTypes.Psf | PsfTypes.Polar;
                                psfInput2 = new ImageDocument();
                                this.composer.ExecuteSubFunction(this.PsfConverter(psfInput1, psfInput2, dstType), weight);
                                psfInput1 = psfInput2;
                                break;

                            // Combined PSF and OTF types, and any other source type, pass through
                            // unchanged, and this step's share is counted as progress.
                            case PsfTypes.Psf | PsfTypes.Otf:
                            case PsfTypes.Psf | PsfTypes.Otf | PsfTypes.Polar:
                            default:
                                dstType = this.srcType;
                                this.composer.IncrementProgress(weight);
                                break;
                        }

                        // Polar images are resampled along radius and one axial ratio only;
                        // cartesian images are resampled along X, Y and Z.
                        if (PSFTypeHelper.IsPolar(dstType))
                        {
                            Double ratioR;
                            Double ratioZ;

                            // The ratios come from the original input's and the reference's
                            // scaling, even when psfInput1 is a converted intermediate; resampling
                            // runs only when a ratio deviates from 1 by more than 0.05.
                            if (this.ScalingRatio(out ratioR, out ratioZ))
                            {
                                ImageDocument resampleOut = new ImageDocument();
                                this.composer.ExecuteSubFunction(this.PsfResample(psfInput1, resampleOut, ratioR, ratioZ), weight);
                                psfInput1 = resampleOut;
                            }
                            else
                            {
                                this.composer.IncrementProgress(weight);
                            }
                        }
                        else
                        {
                            Double ratioX;
                            Double ratioY;
                            Double ratioZ;

                            if (this.ScalingRatio(out ratioX, out ratioY, out ratioZ))
                            {
                                ImageDocument resampleOut = new ImageDocument();
                                this.composer.ExecuteSubFunction(this.PsfResample(psfInput1, resampleOut, ratioX, ratioY, ratioZ), weight);
                                psfInput1 = resampleOut;
                            }
                            else
                            {
                                this.composer.IncrementProgress(weight);
                            }
                        }

                        {
                            // Works on a copy, so the stored destination bounds stay intact for
                            // PostExecuteOverride and later runs.
                            SubsetBounds dstBounds = this.dstBounds.Clone();

                            // A single-row input keeps one row, and a polar one also gets half the
                            // destination width; for example, a width of 128 becomes 64.
                            if (psfInput1.Bounds.SizeY == 1)
                            {
                                dstBounds.SizeY = 1;

                                if (PSFTypeHelper.IsPolar(dstType))
                                    dstBounds.SizeX = this.dstBounds.SizeX / 2;
                            }

                            // If the chain's type still differs from the requested one, this last
                            // share is split between the centered copy and the final conversion.
                            if (dstType != this.dstType)
                            {
                                weight /= 2.0;
                                {
                                    ImageDocument copyCenteredOnput = new ImageDocument();

                                    this.composer.ExecuteSubFunction(this.PsfCopyCenter(psfInput1, copyCenteredOnput, dstBounds), weight);

                                    // The anticipated cartesian width and height are written into
                                    // the intermediate's PSF metadata before the converter reads
                                    // that image.
                                    ProcessingPSFMetadata psf = FFTHelpers.GetMetaData(copyCenteredOnput).Information.Processing.PSF;
                                    psf.AnticipatedPolarWidth = this.antBounds.SizeX;
                                    psf.AnticipatedPolarHeight = this.antBounds.SizeY;

                                    this.composer.ExecuteSubFunction(this.PsfConverter(copyCenteredOnput, psfOutput, this.dstType, requiresComplexPsf), weight);
                                }
                            }
                            else
                            {
                                this.composer.ExecuteSubFunction(this.PsfCopyCenter(psfInput1, psfOutput, dstBounds), weight);
                            }
                        }
                    }
                }
            }
            finally
            {
                // Reset even when a step throws, so GetProgressInfo falls back to base progress
                // afterwards.
                this.composer = null;
                this.ProgressMessage = null;
            }
        }

        /// <summary>
        /// Runs after execution and places the output's scaling origins at its center pixel.
        /// </summary>
        protected override void PostExecuteOverride()
        {
            ImageDocument docOutput = this.Output as ImageDocument;

            if (docOutput != null)
            {
                Scaling scaling = docOutput.Metadata.Scaling;
                ProcessingPSFMetadata psf = docOutput.Metadata.Information.Processing.PSF;

                if (scaling.Items.Contains("Y"))
                {
                    // The integer half minus 0.5 puts the origin between the two central rows of
                    // an even size; for example, SizeY 64 gives 31.5.
                    scaling["Y"].Origin = docOutput.Bounds.SizeY / 2 - 0.5;
                }

                // A polar output keeps its X origin at column 0 and records the cartesian size it
                // stands for; a cartesian output centers X and Z and clears that record.
                if (PSFTypeHelper.IsPolar(this.dstType))
                {
                    if (scaling.Items.Contains("X"))
                        scaling["X"].Origin = 0;

                    psf.AnticipatedPolarWidth = this.CartesianDestinationBounds.SizeX;
                    psf.AnticipatedPolarHeight = this.CartesianDestinationBounds.SizeY;
                }
                else
                {
                    if (scaling.Items.Contains("X"))
                    {
                        scaling["X"].Origin = docOutput.Bounds.SizeX / 2 - 0.5;
                    }

                    if (scaling.Items.Contains("Z"))
                    {
                        scaling["Z"].Origin = docOutput.Bounds.SizeZ / 2 - 0.5;
                    }

                    psf.AnticipatedPolarWidth = null;
                    psf.AnticipatedPolarHeight = null;
                }
            }
        }

        /// <summary>
        /// Rewrites parameter strings that name image documents into readable labels that carry
        /// each document's sizes, then sorts the list.
        /// </summary>
        protected override string[] GetParameterValues()
        {
            string[] parameterValues = base.GetParameterValues();

            for (int i = 0; i < parameterValues.Length; i++)
            {
                // Only strings that begin with the trimmed document prefix refer to images; all
                // others pass through unchanged apart from the sort.
                if (parameterValues[i].StartsWith(this.docString))
                {
                    string uid = string.Empty;

                    // The text before the first '@' is treated as the document identifier; when
                    // '@' is absent or comes first, uid stays empty.
                    int idx = parameterValues[i].IndexOfAny("@".ToCharArray());

                    if (idx > 0)
                    {
                        uid = parameterValues[i].Substring(0, idx);
                    }

                    // An input document with a matching identifier is labelled as the input PSF or
                    // as the reference; a non-matching one is marked as not monitored when
                    // DontMonitor returns true.
                    foreach (Object obj in this.InputImages)
                    {
                        ImageDocument doc = obj as ImageDocument;

                        if (doc != null)
                        {
                            string docString = doc.ToString();

                            if (uid == docString)
                            {
                                // The label lists SizeX, SizeY and SizeZ, followed by the channel
                                // start and channel count.
                                string docSize = "(" + doc.Bounds.SizeX.ToString() + "," + doc.Bounds.SizeY.ToString() + "," + doc.Bounds.SizeZ.ToString() + ", C(" + doc.Bounds.StartC.ToString() + "," + doc.Bounds.SizeC.ToString() + "))";
                                // The document counts as a PSF unless its metadata carries a PSF
                                // source that is explicitly None.
                                bool isPsfGenerated = true;

                                if (doc.Metadata.Information.Processing.HasPSF && doc.Metadata.Information.Processing.PSF.HasSource)
                                {
                                    var source = doc.Metadata.Information.Processing.PSF.Source;

                                    if (source == PsfSource.None && source.HasValue)
                                    {
                                        isPsfGenerated = false;
                                    }
                                }

                                // A PSF document keeps the text from '@' onward in its label,
                                // while the reference label drops it.
                                if (doc.DocumentSubType == "PSF" && isPsfGenerated != false)
                                {
                                    parameterValues[i] = "Input PSF " + docSize + parameterValues[i].Substring(idx);
                                }
                                else
                                {
                                    parameterValues[i] = "Reference " + docSize;
                                }
                            }
                            else
                            {
                                if (this.DontMonitor(uid, docString))
                                {
                                    parameterValues[i] = "Not monitored";
                                }
                            }
                        }
                    }

                    // Output documents follow the same rule: a matching identifier gives the
                    // adapted-PSF label, and DontMonitor decides for the rest.
                    foreach (Object obj in this.OutputImages)
                    {
                        ImageDocument doc = obj as ImageDocument;

                        if (doc != null)
                        {
                            string docString = doc.ToString();

                            if (uid == docString)
                            {
                                string docSize = "(" + doc.Bounds.SizeX.ToString() + "," + doc.Bounds.SizeY.ToString() + "," + doc.Bounds.SizeZ.ToString() + ", C(" + doc.Bounds.StartC.ToString() + "," + doc.Bounds.SizeC.ToString() + "))";

                                parameterValues[i] = "Adapted PSF " + docSize + parameterValues[i].Substring(idx);
                            }
                            else
                            {
                                if (this.DontMonitor(uid, docString))
                                {
                                    parameterValues[i] = "Not monitored";
                                }
                            }
                        }
                    }
                }
            }

            // Sorted with the default string comparer, so the returned order is alphabetical
            // rather than by slot.
            Array.Sort<string>(parameterValues);

            return parameterValues;
        }

        /// <summary>
        /// Returns true when selection begins with docString and either equals it or continues with
        /// a character other than '@' or a digit. With docString "A1", "A1" and "A1x" give true,
        /// while "A1@p", "A12" and "B1" give false.
        /// </summary>
        private bool DontMonitor(string selection, string docString)
        {
            if (selection.StartsWith(docString))
            {
                if (docString.Length < selection.Length)
                {
                    char nextCharacter = selection[docString.Length];

                    bool digit = nextCharacter == '0' || nextCharacter == '1' || nextCharacter == '2' || nextCharacter == '3' || nextCharacter == '4' || nextCharacter == '5' || nextCharacter == '6' || nextCharacter == '7' || nextCharacter == '8' || nextCharacter == '9';

                    if (nextCharacter != '@' && !digit)
                    {
                        return true;
                    }
                }
                else
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns true when the PSF dimension is changed
        /// </summary>
        /// <param name="psfInput"></param>
        /// <param name="psfOutput"></param>
        /// <param name="weight"></param>
        /// <returns></returns>
        private Boolean PSFDimensionProcessing(IImage psfInput, IImage psfOutput, Double weight)
        {
            // A Cube destination needs no cut: the method returns false and leaves psfOutput
            // untouched.
            if (this.dstDimension != PsfDimension.Cube)
            {
                if (this.RequiresComplexPsf(this.Input))
                {
                    throw new NotImplementedException("PSF dimension processing is not implemented for complex PSF's.");
                }
                PsfTypes srcType = PSFAdaptationHelper.CheckPSF(psfInput);
                // Types without the Psf flag are treated as OTFs, which are converted to a spatial
                // PSF, cut, and converted back.
                Boolean isOtf = (srcType & PsfTypes.Psf) == 0;
                Boolean ratioProcessing = false;
                IImage intermediateInput = psfInput;

                // The share is split four ways for an OTF (convert, cut, resample, convert back)
                // and two ways for a PSF (cut, resample).
                weight /= isOtf ? 4 : 2;

                // Cartesian branch: the cut is made from a cartesian spatial PSF, and an OTF is
                // restored to its original type at the end.
                if (!PSFTypeHelper.IsPolar(srcType))
                {
                    if (isOtf)
                    {
                        intermediateInput = new ImageDocument();
                        this.composer.ExecuteSubFunction(this.PsfConverter(psfInput, intermediateInput, PsfTypes.Psf), weight);
                    }

                    // A PSF is cut straight into the output; an OTF is cut into an intermediate
                    // that is converted back afterwards.
                    IImage psfIntermediate2nd = isOtf ? new ImageDocument() : psfOutput;
                    this.CenterPlaneCut(intermediateInput, psfIntermediate2nd, this.dstDimension, weight);

                    Double ratioX;
                    Double ratioY;
                    Double ratioZ;
                    // The three-axis ratios are computed for the destination dimension, but only X
                    // and Y are applied, because the cut is a single plane.
                    if (this.Input != null && this.ScalingRatio(out ratioX, out ratioY, out ratioZ))
                    {
                        IImage resampleOut = isOtf ? new ImageDocument() : psfOutput;
                        this.composer.ExecuteSubFunction(this.PsfResample(psfIntermediate2nd, resampleOut, ratioX, ratioY), weight);
                        psfIntermediate2nd = resampleOut;
                        ratioProcessing = true;
                    }

                    if (isOtf)
                    {
                        this.composer.ExecuteSubFunction(this.PsfConverter(psfIntermediate2nd, psfOutput, srcType), weight);
                    }
                }
                else
                {
                    // Polar branch: the polar cut yields a cartesian PSF, so an OTF is finally
                    // converted to the cartesian form of its type.
                    if (isOtf)
                    {
                        intermediateInput = new ImageDocument();
                        this.composer.ExecuteSubFunction(this.PsfConverter(psfInput, intermediateInput, PsfTypes.Psf | PsfTypes.Polar), weight);
                    }

                    IImage psfIntermediate2nd = isOtf ? new ImageDocument() : psfOutput;
                    this.PolarCenterPlaneCut(intermediateInput, psfIntermediate2nd, this.dstDimension, weight);

                    Double ratioX;
                    Double ratioY;
                    Double ratioZ;
                    if (this.Input != null && this.ScalingRatio(out ratioX, out ratioY, out ratioZ))
                    {
                        IImage resampleOut = isOtf ? new ImageDocument() : psfOutput;
                        this.composer.ExecuteSubFunction(this.PsfResample(psfIntermediate2nd, resampleOut, ratioX, ratioY), weight);
                        psfIntermediate2nd = resampleOut;
                        ratioProcessing = true;
                    }

                    if (isOtf)
                    {
                        this.composer.ExecuteSubFunction(this.PsfConverter(psfIntermediate2nd, psfOutput, srcType & ~PsfTypes.Polar), weight);
                    }
                }

                // When no resampling ran, its share is counted as progress so the caller's weight
                // is still consumed.
                if (!ratioProcessing)
                {
                    this.composer.IncrementProgress(weight);
                }

                return true;
            }
            return false;
        }

        /// <summary>
        /// Polar ratios: the radial ratio comes from the X scalings, and the axial ratio from the Z
        /// scalings, or from Y when Z is missing on either side. An axis without distance units on
        /// both sides leaves its ratio at 1.
        /// </summary>
        private Boolean ScalingRatio(out Double scaleRatioR, out Double scaleRatioZ)
        {
            scaleRatioR = scaleRatioZ = 1;
            ImageDocument psfDocument = this.Input as ImageDocument;
            // An accessor is resolved to its container document so the document's scaling metadata
            // can be read.
            if (this.Input is ImageAccessor)
            {
                psfDocument = (this.Input as ImageAccessor).Container as ImageDocument;
            }
            ImageDocument refDocument = this.ReferenceImage as ImageDocument;
            if (this.ReferenceImage is ImageAccessor)
            {
                refDocument = (this.ReferenceImage as ImageAccessor).Container as ImageDocument;
            }

            if (psfDocument == null)
            {
                throw ProcessingExceptionHelper.MissingInput(this.Name);
            }
            if (refDocument == null)
            {
                throw ProcessingExceptionHelper.MissingParameter(this.Name, "ReferenceImage");
            }

            // The PSF's scaling is read through the converter primitive's GetSpatialScaling rather
            // than straight from metadata; the reference scaling is cloned from the reference
            // metadata.
            PSFConverterPrimitive pcp = (PSFConverterPrimitive)PSFAdaptationHelper.GetConverterPrimitive(psfDocument, this.dstType);
            Scaling psfScaling = pcp.GetSpatialScaling(psfDocument);
            Scaling refScaling = refDocument.Metadata.Scaling.Clone();

            if (psfScaling.Items.Contains("X") && refScaling.Items.Contains("X") &&
                psfScaling["X"] is DistanceUnitItem && refScaling["X"] is DistanceUnitItem)
            {
                scaleRatioR = psfScaling["X"].Value / refScaling["X"].Value;
            }

            if (psfScaling.Items.Contains("Z") && refScaling.Items.Contains("Z") &&
                psfScaling["Z"] is DistanceUnitItem && refScaling["Z"] is DistanceUnitItem)
            {
                scaleRatioZ = psfScaling["Z"].Value / refScaling["Z"].Value;
            }
            else if (psfScaling.Items.Contains("Y") && refScaling.Items.Contains("Y") &&
                psfScaling["Y"] is DistanceUnitItem && refScaling["Y"] is DistanceUnitItem)
            {
                scaleRatioZ = psfScaling["Y"].Value / refScaling["Y"].Value;
            }

            // The threshold is 0.05 on either ratio. For example, a PSF pixel of 0.1 over a
            // reference pixel of 0.11 gives 0.909 and triggers resampling, while 0.1 over 0.104
            // gives 0.962 and does not.
            if (Math.Abs(scaleRatioR - 1) > 0.05 ||
                Math.Abs(scaleRatioZ - 1) > 0.05)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Cartesian ratios per destination dimension. Missing values default to 1, but each case
        /// computes ratios only when its required axes carry distance units; Cube also needs more
        /// than one Z plane in the PSF.
        /// </summary>
        private Boolean ScalingRatio(out Double scaleRatioX, out Double scaleRatioY, out Double scaleRatioZ)
        {
            scaleRatioX = scaleRatioY = scaleRatioZ = 1;
            ImageDocument psfDocument = this.Input as ImageDocument;
            if (this.Input is ImageAccessor)
            {
                psfDocument = (this.Input as ImageAccessor).Container as ImageDocument;
            }
            ImageDocument refDocument = this.ReferenceImage as ImageDocument;
            if (this.ReferenceImage is ImageAccessor)
            {
                refDocument = (this.ReferenceImage as ImageAccessor).Container as ImageDocument;
            }

            if (psfDocument == null)
            {
                throw ProcessingExceptionHelper.MissingInput(this.Name);
            }
            if (refDocument == null)
            {
                throw ProcessingExceptionHelper.MissingParameter(this.Name, "ReferenceImage");
            }

            PSFConverterPrimitive pcp = (PSFConverterPrimitive)PSFAdaptationHelper.GetConverterPrimitive(psfDocument, this.dstType);
            Scaling psfScaling = pcp.GetSpatialScaling(psfDocument);
            Scaling refScaling = refDocument.Metadata.Scaling.Clone();

            Boolean containsXpsf = psfScaling.Items.Contains("X") && psfScaling.Items["X"] is DistanceUnitItem;
            Boolean containsYpsf = psfScaling.Items.Contains("Y") && psfScaling.Items["Y"] is DistanceUnitItem;
            Boolean containsZpsf = psfScaling.Items.Contains("Z") && psfScaling.Items["Z"] is DistanceUnitItem;
            Boolean containsXref = refScaling.Items.Contains("X") && refScaling.Items["X"] is DistanceUnitItem;
            Boolean containsYref = refScaling.Items.Contains("Y") && refScaling.Items["Y"] is DistanceUnitItem;
            Boolean containsZref = refScaling.Items.Contains("Z") && refScaling.Items["Z"] is DistanceUnitItem;

            Double psfX = containsXpsf ? psfScaling["X"].Value : 1.0;
            Double psfY = containsYpsf ? psfScaling["Y"].Value : 1.0;
            Double psfZ = containsZpsf ? psfScaling["Z"].Value : 1.0;
            Double refX = containsXref ? refScaling["X"].Value : 1.0;
            Double refY = containsYref ? refScaling["Y"].Value : 1.0;
            Double refZ = containsZref ? refScaling["Z"].Value : 1.0;

            switch (dstDimension)
            {
                case PsfDimension.Cube:
                    if (containsXpsf && containsYpsf && containsZpsf && containsXref && containsYref && containsZref && psfDocument.Bounds.SizeZ > 1)
                    {
                        scaleRatioX = psfX / refX;
                        scaleRatioY = psfY / refY;
                        scaleRatioZ = psfZ / refZ;
                    }
                    break;
                case PsfDimension.Transverse:
                    if (containsXpsf && containsYpsf && containsXref && containsYref)
                    {
                        scaleRatioX = psfX / refX;
                        scaleRatioY = psfY / refY;
                    }
                    break;
                // In an axial XZ section the reference's Y axis corresponds to the PSF's Z axis,
                // so the Y ratio is PSF Z over reference Y; for example, 0.2 over 0.1 gives 2.
                case PsfDimension.AxialXZSection:
                    if (containsXpsf && containsYpsf && containsZpsf && containsXref && containsYref)
                    {
                        scaleRatioX = psfX / refX;
                        scaleRatioY = psfZ / refY;
                    }
                    break;
                // In a ZY section the reference's X axis corresponds to the PSF's Z axis, so the X
                // ratio is PSF Z over reference X.
                case PsfDimension.AxialZYSection:
                    if (containsXpsf && containsYpsf && containsZpsf && containsXref && containsYref)
                    {
                        scaleRatioX = psfZ / refX;
                        scaleRatioY = psfY / refY;
                    }
                    break;
            }

            // The same 0.05 threshold applies to every axis; the Z ratio stays 1 for all
            // dimensions except Cube.
            if (Math.Abs(scaleRatioX - 1) > 0.05 ||
                Math.Abs(scaleRatioY - 1) > 0.05 ||
                Math.Abs(scaleRatioZ - 1) > 0.05)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Cuts a cartesian plane out of a polar PSF. BorderUtility in Reflect mode is asked for a
        /// left border of SizeX − 1 columns (63 for 64 columns) and no other border. The result is
        /// used directly for XZ, rotated for ZY, or reduced to one row for Transverse, and one
        /// share is kept for the final crop.
        /// </summary>
        private void PolarCenterPlaneCut(IImage input, IImage output, PsfDimension cutDirection, Double weight)
        {
            SubsetBounds bounds = (input as ImageDocument).Bounds.Clone();

            using (BorderUtility borderUtil = new BorderUtility())
            {
                borderUtil.BorderMode = BorderMode.Reflect;
                borderUtil.Left = bounds.SizeX - 1;
                borderUtil.Top = borderUtil.Right = borderUtil.Bottom = 0;
                borderUtil.ShowTiles = false;

                borderUtil.Input = input;
                // Channels serve as the third processing dimension for the border step.
                borderUtil.Dimension3rd = ThirdProcessingDimension.C;

                if (cutDirection == PsfDimension.AxialXZSection)
                {
                    weight /= 2.0;

                    borderUtil.Output = output;
                    this.composer.ExecuteSubFunction(borderUtil, weight);
                }
                else if (cutDirection == PsfDimension.AxialZYSection)
                {
                    // For ZY, the bordered image goes to an intermediate, is rotated by −90
                    // degrees into the output, and is then shifted there; each of the four steps
                    // gets a quarter share.
                    weight /= 4.0;

                    borderUtil.Output = new ImageDocument();
                    this.composer.ExecuteSubFunction(borderUtil, weight);

                    this.composer.ExecuteSubFunction(this.Rotation90(borderUtil.Output, output), weight);

                    if (bounds.SizeY % 2 == 0)         // right correction cause of border util result
                    {
                        this.composer.ExecuteSubFunction(this.ShiftX(output, output, 1), weight);
                    }
                    else
                    {
                        // Odd heights need no shift, so that share is counted as progress.
                        this.composer.IncrementProgress(weight);
                    }
                }
                else if (cutDirection == PsfDimension.Transverse)
                {
                    weight /= 3.0;

                    // One row is kept, and the centered copy picks which one: for 64 rows
                    // GetStartForCenterCopy returns −32, so input row 32 is used.
                    bounds.SizeY = 1;

                    ImageDocument copyCenteredOnput = new ImageDocument();
                    this.composer.ExecuteSubFunction(this.PsfCopyCenter(input, copyCenteredOnput, bounds), weight);

                    Scaling scaling = copyCenteredOnput.Metadata.Scaling;
                    // The Y scaling entry is removed from the one-row result before it is
                    // converted to a cartesian PSF.
                    scaling.Items.Remove("Y");

                    this.composer.ExecuteSubFunction(this.PsfConverter(copyCenteredOnput, output, PsfTypes.Psf), weight);
                }
            }

            // Whatever branch ran, the output is tagged as a cartesian PSF of the cut dimension.
            ProcessingPSFMetadata psf = FFTHelpers.GetMetaData(output).Information.Processing.PSF;
            psf.Dimension = cutDirection;
            psf.Type = PsfTypes.Psf;
            (output as ImageDocument).DocumentSubType = "PSF";

            {
                SubsetBounds outputBounds = (output as ImageDocument).Bounds.Clone();
                SubsetBounds dstBounds = this.CartesianDestinationBounds;

                // If the cut's X or Y size differs from the cartesian destination bounds, the
                // output is cropped or padded in place around its center; otherwise that share is
                // counted as progress.
                if (dstBounds.SizeX != outputBounds.SizeX ||
                    dstBounds.SizeY != outputBounds.SizeY)
                {
                    this.composer.ExecuteSubFunction(this.PsfCopyCenter(output, output, dstBounds), weight);
                }
                else
                    this.composer.IncrementProgress(weight);
            }
        }

        /// <summary>
        /// Cuts a plane out of a cartesian PSF in three equal steps. Rotate runs with its ROI set
        /// to the central Z plane, the result is copied centered, and the plane is finally cropped
        /// to the destination.
        /// </summary>
        private void CenterPlaneCut(IImage input, IImage output, PsfDimension cutDirection, Double weight)
        {
            weight /= 3.0;

            using (Rotate rotate = new Rotate { IsJobmanagerVisible = this.IsJobmanagerVisible })
            {
                SubsetBounds sBounds = (input as ImageDocument).Bounds.Clone();
                Int32 sizeZ = sBounds.SizeZ;

                // The central plane is found by integer half: 64 planes give plane 32, and 63
                // planes give plane 31.
                sBounds.StartZ = sizeZ / 2;
                sBounds.SizeZ = 1;

                rotate.Input = input;
                rotate.Output = new ImageDocument();

                // Z stacks rotate with Z as the third dimension; other images use channels.
                rotate.Dimension3rd = input.Bounds.IsZStack ? ThirdProcessingDimension.Z : ThirdProcessingDimension.C;

                rotate.RoiBounds = sBounds;
                rotate.ForceSizes = true;

                // XZ rotates about X by −90 degrees, and the copy bounds then take sizeZ rows
                // centered in Y; for example, SizeY 256 with 64 planes gives StartY 96 and SizeY
                // 64.
                if (cutDirection == PsfDimension.AxialXZSection)
                {
                    rotate.AngleX = -90;

                    Int32 startY = Math.Max(0, sBounds.SizeY - sizeZ);

                    sBounds.StartY = startY / 2;
                    sBounds.SizeY = sizeZ;
                }
                else if (cutDirection == PsfDimension.AxialZYSection)
                {
                    // ZY rotates about Y by −90 degrees and centers sizeZ columns in X in the same
                    // way.
                    rotate.AngleY = -90;

                    Int32 startX = Math.Max(0, sBounds.SizeX - sizeZ);

                    sBounds.StartX = startX / 2;
                    sBounds.SizeX = sizeZ;
                }

                // No angle is set for Transverse, so the rotate step runs with the ROI of the
                // central plane only.
                this.composer.ExecuteSubFunction(rotate, weight);
                this.composer.ExecuteSubFunction(this.PsfCopyCenter(rotate.Output, output, sBounds), weight);
            }

            (output as ImageDocument).Metadata.Information.Processing.PSF.Dimension = cutDirection;

            {
                SubsetBounds outputBounds = (output as ImageDocument).Bounds.Clone();
                SubsetBounds dstBounds = this.CartesianDestinationBounds;

                // The same final crop or pad to the cartesian destination bounds as in the polar
                // cut.
                if (dstBounds.SizeX != outputBounds.SizeX ||
                    dstBounds.SizeY != outputBounds.SizeY)
                {
                    this.composer.ExecuteSubFunction(this.PsfCopyCenter(output, output, dstBounds), weight);
                }
                else
                    this.composer.IncrementProgress(weight);
            }
        }
        #region Calls of subfunctions

       /// <summary>
       /// Two-dimensional resampling with nearest-neighbour interpolation and forced sizes;
       /// channels serve as the third dimension.
       /// </summary>
       private Resample PsfResample(IImage input, IImage output, Double scaleX, Double scaleY)
        {
            Resample func = new Resample
            {
                Input = input,
                Output = output,
                ScaleX = scaleX,
                ScaleY = scaleY,
                Interpolation = Numerics.Interpolation.NearestNeighbour,
                ForceSizes = true,
                Dimension3rd = ThirdProcessingDimension.C,
                IsJobmanagerVisible = this.IsJobmanagerVisible,
                ImageAccessorSplitMode = this.AllowSubblockSplitting ? this.ImageAccessorSplitMode : ImageSubsetSplitMode.ByDimensionality
            };
            return func;
        }

        /// <summary>
        /// Three-dimensional variant that also scales along Z, which it uses as the third
        /// dimension.
        /// </summary>
        private Resample PsfResample(IImage input, IImage output, Double scaleX, Double scaleY, Double scaleZ)
        {
            Resample func = new Resample
            {
                Input = input,
                Output = output,
                ScaleX = scaleX,
                ScaleY = scaleY,
                Scale3rd = scaleZ,
                Interpolation = Numerics.Interpolation.NearestNeighbour,
                Dimension3rd = ThirdProcessingDimension.Z,
                ForceSizes = true,
                IsJobmanagerVisible = this.IsJobmanagerVisible,
                ImageAccessorSplitMode = this.AllowSubblockSplitting ? this.ImageAccessorSplitMode : ImageSubsetSplitMode.ByDimensionality
            };
            return func;
        }
        /// <summary>
        /// Rotates by −90 degrees about the origin with bilinear interpolation; the ZY polar cut
        /// uses it.
        /// </summary>
        private Rotate Rotation90(IImage input, IImage output)
        {
            Rotate func = new Rotate
            {
                Input = input,
                Output = output,
                AngleX = 0,
                AngleY = 0,
                Angle = -90,
                CenterX = 0,
                CenterY = 0,
                Center3rd = 0,
                Interpolation = Numerics.Interpolation.Linear,
                ForceSizes = true,
                Dimension3rd = ThirdProcessingDimension.C,
                IsJobmanagerVisible = this.IsJobmanagerVisible,
                ImageAccessorSplitMode = this.AllowSubblockSplitting ? this.ImageAccessorSplitMode : ImageSubsetSplitMode.ByDimensionality
            };
            return func;
        }

        /// <summary>
        /// Shifts along X only; the ZY polar cut calls it in place with a shift of 1.
        /// </summary>
        private Shift ShiftX(IImage input, IImage output, Double shiftX)
        {
            Shift func = new Shift
            {
                Input = input,
                Output = output,
                ShiftX = shiftX,
                ShiftY = 0,
                Shift3rd = 0,
                Dimension3rd = ThirdProcessingDimension.C,
                IsJobmanagerVisible = this.IsJobmanagerVisible,
                ImageAccessorSplitMode = this.AllowSubblockSplitting ? this.ImageAccessorSplitMode : ImageSubsetSplitMode.ByDimensionality
            };
            return func;
        }

        /// <summary>
        /// Builds a pixel-type change with the same job visibility and split-mode rule as the other
        /// factories.
        /// </summary>
        private ChangePixelType ChangePixelType(IImage input, IImage output, PixelType pixelType)
        {
            ChangePixelType func = new ChangePixelType
            {
                Input = input,
                Output = output,
                PixelType = pixelType,
                IsJobmanagerVisible = this.IsJobmanagerVisible,
                ImageAccessorSplitMode = this.AllowSubblockSplitting ? this.ImageAccessorSplitMode : ImageSubsetSplitMode.ByDimensionality
            };
            return func;
        }

        /// <summary>
        /// Z stacks are converted with Z as the third dimension and other images with channels;
        /// complex expansion is off unless requested.
        /// </summary>
        private PSFConverter PsfConverter(IImage input, IImage output, PsfTypes dstType, Boolean complexExpansion = false)
        {
            PSFConverter func = new PSFConverter
            {
                Input = input,
                Output = output,
                DestinationType = dstType,
                ComplexExpansion = complexExpansion,
                IsJobmanagerVisible = this.IsJobmanagerVisible,
                ImageAccessorSplitMode = this.AllowSubblockSplitting ? this.ImageAccessorSplitMode : ImageSubsetSplitMode.ByDimensionality,
                Dimension3rd = input.Bounds.IsZStack ? ThirdProcessingDimension.Z : ThirdProcessingDimension.C
            };
            return func;
        }

        /// <summary>
        /// Copies an input into target bounds so that the centers line up, cropping the input where
        /// it is larger and zero-padding where it is smaller. For each axis, GetStartForCenterCopy
        /// gives either a positive output offset or a negative input offset. PreExecuteOverride
        /// turns these offsets into the input and output rectangles that the two GetIntersecting
        /// overrides return to the tile framework.
        /// </summary>
        private class CopyCenter : ImageProcessingFunction1In1Out
        {
            /// <summary>
            /// Target bounds as requested, kept unchanged; the two fields below are the rectangles
            /// derived from them for each run.
            /// </summary>
            private SubsetBounds srcOutputBounds;
            private SubsetBounds outputBounds;
            private SubsetBounds inputBounds;
            /// <summary>
            /// Set when the target is larger than the input in X or Y, so each output tile is
            /// zeroed before copying.
            /// </summary>
            private Boolean needsClearing;

            public CopyCenter(IImage input, IImage output, SubsetBounds bounds)
            {
                this.Input = input;
                this.Output = output;

                this.srcOutputBounds = bounds.Clone();
            }

            /// <summary>
            /// Accepts exactly the pixel types that Copy2d accepts.
            /// </summary>
            public override Boolean SupportsInputPixelType(PixelType pixelType)
            {
                ImageProcessingPrimitive imp = new Copy2d();

                return imp.SupportsInputPixelType(pixelType);
            }

            protected override void PreExecuteOverride()
            {
                Boolean accessorType = false;
                SubsetBounds bounds = null;

                if (this.Input is ImageDocument)
                {
                    var doc = (ImageDocument)this.Input;
                    bounds = doc.Bounds;
                }
                else if (this.Input is ImageAccessor)
                {
                    accessorType = true;
                    var acc = (ImageAccessor)this.Input;
                    bounds = acc.Bounds;
                }

                if (bounds != null)
                {
                    this.inputBounds = bounds.Clone();
                    this.outputBounds = this.srcOutputBounds.Clone();
                    // When true, X is anchored at column 0 instead of centered and Z is left as it
                    // is; it stays true only for polar data where neither side is a Z stack.
                    Boolean useCentered = !this.inputBounds.IsZStack && !this.outputBounds.IsZStack;

                    if (!PSFTypeHelper.IsPolar(PSFAdaptationHelper.CheckPSF(this.Input)))
                    {
                        if (useCentered)
                        {
                            useCentered = false;
                        }
                    }

                    // A positive offset places the whole input row at that output column; a
                    // negative one crops the input from column −offset to the output width. For
                    // example, 5 into 9 gives offset 2, and 8 into 5 gives −2, which copies input
                    // columns 2 to 6.
                    Int32 offsetX = this.GetStartForCenterCopy(bounds.SizeX, this.srcOutputBounds.SizeX);

                    if (offsetX >= 0) { this.outputBounds.StartX = useCentered ? 0 : offsetX; this.outputBounds.SizeX = bounds.SizeX; }
                    else { this.inputBounds.StartX = useCentered ? 0 : -offsetX; this.inputBounds.SizeX = this.outputBounds.SizeX; }

                    Int32 offsetY = this.GetStartForCenterCopy(bounds.SizeY, this.srcOutputBounds.SizeY);

                    // Y is always centered, whatever the mode.
                    if (offsetY >= 0) { this.outputBounds.StartY = offsetY; this.outputBounds.SizeY = this.inputBounds.SizeY; }
                    else { this.inputBounds.StartY = -offsetY; this.inputBounds.SizeY = this.outputBounds.SizeY; }

                    if (!useCentered)
                    {
                        Int32 offsetZ = this.GetStartForCenterCopy(bounds.SizeZ, this.srcOutputBounds.SizeZ);

                        if (offsetZ >= 0) { this.outputBounds.StartZ = offsetZ; this.outputBounds.SizeZ = this.inputBounds.SizeZ; }
                        else { this.inputBounds.StartZ = -offsetZ; this.inputBounds.SizeZ = this.outputBounds.SizeZ; }
                    }
                }

                // For accessor inputs, the output is replaced by a standalone accessor with the
                // target bounds and the input pixel type, which discards the Output set in the
                // constructor.
                if (accessorType)
                {
                    this.Output = ImageAccessor.CreateStandaloneInstance(this.srcOutputBounds, ((ImageAccessor)this.Input).PixelType);
                }

                base.PreExecuteOverride();
            }

            protected override void PreExecute2d(TileContext tileContext)
            {
                // Clamps each tile's rectangles to the image bounding rectangles, so tiles never
                // reach outside either image.
                tileContext.InputRect = tileContext.InputRect.Intersect(tileContext.InputBoundingRect, true);
                tileContext.OutputRect= tileContext.OutputRect.Intersect(tileContext.OutputBoundingRect, true);
            }

            /// <summary>
            /// Ignores the requested bounds and returns the rectangle computed in
            /// PreExecuteOverride.
            /// </summary>
            protected override SubsetBounds GetIntersectingInputBounds(SubsetBounds bounds)
            {
                return this.inputBounds;
            }

            protected override SubsetBounds GetIntersectingOutputBounds(SubsetBounds bounds)
            {
                return this.outputBounds;
            }

            protected override void InitializeOutputImageDocumentOverride(ImageDocument inputImageDocument, ImageDocument outputImageDocument)
            {
                // The output covers the full target bounds, is filled with zeros, and takes cloned
                // metadata and the subtype of the input. Copying 64 × 64 into 128 × 64, for
                // example, also sets needsClearing.
                outputImageDocument.Initialize(inputImageDocument.PixelType, this.srcOutputBounds);
                outputImageDocument.CreateAccessor().Fill(0f);
                outputImageDocument.SetMetadata(inputImageDocument.Metadata.Clone(true));
                outputImageDocument.DocumentSubType = inputImageDocument.DocumentSubType;

                if (this.srcOutputBounds.SizeX > inputImageDocument.Bounds.SizeX || this.srcOutputBounds.SizeY > inputImageDocument.Bounds.SizeY)
                {
                    this.needsClearing = true;
                }
                else
                {
                    this.needsClearing = false;
                }
            }

            protected override void Execute2d(Image2d input2d, Image2d output2d, TileContext tileContext)
            {
                Copy2d copy = new Copy2d();

                // Each tile's output is sized to its output rectangle and cleared if needed;
                // Copy2d then copies it under this function's ExecuteSite, which is reset
                // afterwards.
                output2d.Initialize(tileContext.OutputRect.Width, tileContext.OutputRect.Height, input2d.PixelType);
                if (this.needsClearing)
                {
                    output2d.Clear(0);
                }

                copy.ExecuteSite = base.ExecuteSite;
                copy.Execute(input2d, output2d);
                copy.ExecuteSite = null;
            }

            /// <summary>
            /// Returns the offset that aligns the centers, adjusted for odd and even sizes. For
            /// example, source 5 into 9 gives 2; 5 into 8 gives 1 + 1 = 2; 4 into 7 gives 1; 9 into
            /// 7 turns −1 into −2; and 8 into 5 turns −1 into −2.
            /// </summary>
            private Int32 GetStartForCenterCopy(Int32 srcSize, Int32 dstSize)
            {
                bool isSrcUnsymmetric = srcSize % 2 == 1;
                bool isDstUnsymmetric = dstSize % 2 == 1;

                // Integer division truncates toward zero, so (5 − 8) / 2 is −1, not −2, before the
                // parity adjustment.
                int startIndex = (dstSize - srcSize) / 2;

                if (isSrcUnsymmetric)
                {
                    if (isDstUnsymmetric)
                    {
                        if (startIndex <= 0)
                            return startIndex != 0 ? startIndex - 1 : 0;

                        return startIndex;
                    }
                    else
                    {
                        if (startIndex <= 0)
                            return startIndex;

                        return startIndex + 1;
                    }
                }
                else
                {
                    if (isDstUnsymmetric)
                    {
                        if (startIndex >= 0)
                            return startIndex != 0 ? startIndex : 0;

                        return startIndex - 1;
                    }
                    else
                    {
                        return startIndex;
                    }
                }
            }
        }

        private PSFAdaptation.CopyCenter PsfCopyCenter(IImage input, IImage output, SubsetBounds dstBounds)
        {
            // Wraps CopyCenter with this function's job visibility and the split-mode rule.
            PSFAdaptation.CopyCenter func = new PSFAdaptation.CopyCenter(input, output, dstBounds)
            {
                IsJobmanagerVisible = this.IsJobmanagerVisible,
                ImageAccessorSplitMode = this.AllowSubblockSplitting ? this.ImageAccessorSplitMode : ImageSubsetSplitMode.ByDimensionality
            };
            return func;
        }
        #endregion
        private Boolean RequiresComplexPsf(IImage image)
        {
            // Needs the source type to carry the Psf flag, the reference to have complex pixels
            // and the given image not to; the pixel types are read through IImage.
            return ((this.srcType & PsfTypes.Psf) != 0) &&
                  PixelHelper.IsComplex(this.ReferenceImage.PixelType) &&
                 !PixelHelper.IsComplex(image.PixelType);
        }

        private void OnInputChanged()
        {
            // An invalid input is replaced by writing slot 0 directly, which bypasses the Input
            // setter and so does not re-enter this method; the replacement is then validated
            // again.
            this.validInput = PSFAdaptationHelper.IsPSFValid(this.Input);

            if (!this.validInput)
            {
                this.InputImages[0] = PSFAdaptationHelper.GetForcedPSFImage(this.Input);
                this.validInput = PSFAdaptationHelper.IsPSFValid(this.Input);
            }

            // The reference's pixel type is read here, so a reference image must be present
            // whenever the input changes.
            Boolean refComplexType = PixelHelper.IsComplex(this.ReferenceImage.PixelType);

            this.srcType = PSFAdaptationHelper.CheckPSF(this.Input);
            // The suggestion depends on the input, the current Dimension and UsePSFGenerator; a
            // result of None leaves the destination type unchanged, otherwise correlation or a
            // complex reference forces Otf.
            PsfTypes dstType = PSFAdaptationHelper.GetPSFTypeForDFTConvolutions(this.Input, this.Dimension, this.UsePSFGenerator);

            if (dstType != PsfTypes.None)
            {
                this.dstType = this.UseForCorrelation || refComplexType ? PsfTypes.Otf : dstType;
            }
        }


        private void OnReferenceChanged()
        {
            // The dimension is detected first, so the suggestion below already uses the
            // reference's dimension.
            this.Dimension = PSFAdaptationHelper.DetectDimension(this.ReferenceImage);

            PsfTypes dstType = PSFAdaptationHelper.GetPSFTypeForDFTConvolutions(this.Input, this.Dimension, this.UsePSFGenerator);
            Boolean refComplexType = PixelHelper.IsComplex(this.ReferenceImage.PixelType);

            if (dstType != PsfTypes.None)
            {
                this.dstType = this.UseForCorrelation || refComplexType ? PsfTypes.Otf : dstType;
            }
        }
        #endregion
    }
}
