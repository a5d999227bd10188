/*
 * Aligns the views of a multi-view image with fiducials by driving owned sub-functions: a landmark
 * registration, a fusion transform, landmark removal, concatenation and dual-side fusion. Nearly
 * every parameter is a pass-through property that reads and writes one of these sub-functions, so
 * they hold the state; only the isotropic-output and landmark-removal flags and OmitTransformation
 * are stored here. The constructor merges the sub-functions' metadata into this function's own.
 * UpdateMetadata then pushes Dimension3rd down and shows or hides parameters to match the current
 * input and flags.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Processing;
using Zenlelio.Micro.Processing.Numerics;
using Zenlelio.Micro.Processing.Primitives;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Processing
{
    [Function("LandmarkAlignment", "This function aligns the views in a multi view image by segmenting and aligning fiducials.")]
    [ImageProcessing(1, 1, AffectedImageParts.Pixels | AffectedImageParts.ImageMetadata | AffectedImageParts.ImageMetadata, SupportedImageTypes = SupportedImageTypes.IImage, CanProcessMultiBlockImages = true)]
    public partial class LandmarkAlignment : MultiDimensionalIPFunction1In1Out
    {
        #region Members and Construction
        /// <summary>
        /// Read by GetProgressInfo; while it is null, only the base progress is reported.
        /// </summary>
        ImageProcessingFunction.FunctionComposer composer;
        LandmarkRegistration registration;
        LandmarkRemoval lmrkRemoval;
        FusionTransform fusionTransform;
        Concatenate concatenate;
        DualSideFusion dualSideFusion;
        /// <summary>
        /// Together with OmitTransformation, these are the only parameter values this class stores
        /// itself.
        /// </summary>
        private bool isotropicOutput;
        private bool useLandmarkRemoval;

        public LandmarkAlignment()
        {
            concatenate = new Concatenate() { KeepInputData = true, ForceToUniformity = true, NumberOfInputs = 1 };
            // Both fusion sub-functions are capped at the same memory load percentage.
            dualSideFusion = new DualSideFusion() { MaxMemoryLoadPercentage = 50 };
            registration = new LandmarkRegistration() { ExtremaInPositionList = true };
            fusionTransform = new FusionTransform() { MaxMemoryLoadPercentage = 50 };
            lmrkRemoval = new LandmarkRemoval();
            // Merge order decides ownership of shared keys: fusionTransform's entries go in first,
            // then this class's own, then lmrkRemoval's, then registration's. On a duplicate key
            // the earliest definition wins and later ones are skipped.
            foreach (var keyValuePair in fusionTransform.Metadata)
            {
                if (!Metadata.ContainsKey(keyValuePair.Key))
                {
                    Metadata.Add(keyValuePair.Value);
                }
            }
            // Values and label strings alternate. The list offers three methods, but
            // DualSideFusion forwards only Average and Maximum to its base class;
            // WeightedDftAverage selects its projection path.
            MetadataListItemCollection valueMetadata = new MetadataListItemCollection(new object[]
            {
                ProjectionMethod.Average,
                "@ProjectionMethod_Average|Average",
                ProjectionMethod.WeightedDftAverage,
                "@ProjectionMethod_WeightedDftAverage|WeightedDftAverage",
                ProjectionMethod.Maximum,
                "@ProjectionMethod_Maximum|Maximum"
            });
            // The default comes from dualSideFusion's current method, which its constructor sets
            // to Average.
            Metadata.Add(new FunctionPropertyMetadata("DualSideFusion", valueMetadata, dualSideFusion.FusionMethod, ShowAllMode.ShowInAdvMode));
            Metadata.Add(new FunctionPropertyMetadata("DualSideFusionRoiBounds", null));
            // Both stay hidden until UpdateMetadata, which reveals DualSideFusion only for an
            // input with SizeI above 1; the ROI bounds entry is never made visible here.
            Metadata["DualSideFusion"].Visibility = Visibility.Collapsed;
            Metadata["DualSideFusionRoiBounds"].Visibility = Visibility.Collapsed;
            Metadata.Add(new FunctionPropertyMetadata("IsotropicOutput"));
            Metadata.Add(new FunctionPropertyMetadata("UseLandmarkRemoval"));
            Metadata.Add(new FunctionPropertyMetadata("DiagnosticInfo"));
            foreach (var keyValuePair in lmrkRemoval.Metadata)
            {
                if (!Metadata.ContainsKey(keyValuePair.Key))
                {
                    Metadata.Add(keyValuePair.Value);
                }
            }
            foreach (var keyValuePair in registration.Metadata)
            {
                if (!Metadata.ContainsKey(keyValuePair.Key))
                {
                    Metadata.Add(keyValuePair.Value);
                }
            }
            // These lookups rely on the merges above having added the keys. The metadata default
            // of ForceSizes is set to false so that it agrees with the value assigned a few lines
            // below.
            Metadata["DetectMinima"].Visibility = Visibility.Collapsed;
            Metadata["ForceSizes"].DefaultValue = false;
            // Radius writes through to lmrkRemoval, replacing whatever default that sub-function
            // started with.
            Radius = 5.0;
            Sigma = registration.Sigma;
            DeltaSigma = registration.DeltaSigma;
            ForceSizes = false;
            CanRoiProcessing = false;
            // Runs last so that the initial visibilities match the flags and the smoothing prior
            // set above.
            UpdateMetadata();
        }
        #endregion

        #region Parameters
        [FunctionProperty]
        public double Sigma
        {
            get => registration.Sigma;
            set => registration.Sigma = value;
        }
        [FunctionProperty]
        public double DeltaSigma
        {
            get => registration.DeltaSigma;
            set => registration.DeltaSigma = value;
        }
        [FunctionProperty]
        public double LogCurvature
        {
            get => registration.LogCurvature;
            set => registration.LogCurvature = value;
        }
        [FunctionProperty]
        public SmoothingPrior SmoothingPrior
        {
            get => registration.SmoothingPrior;
            set => registration.SmoothingPrior = value;
        }
        [FunctionProperty]
        public bool DetectMinima
        {
            get => registration.DetectMinima;
            set => registration.DetectMinima = value;
        }
        [FunctionProperty]
        public bool IsotropicOutput
        {
            get => isotropicOutput;
            set => isotropicOutput = value;
        }
        [FunctionProperty]
        public bool UseLandmarkRemoval
        {
            get => useLandmarkRemoval;
            set => useLandmarkRemoval = value;
        }
        [FunctionProperty]
        public bool AllowScalingModification
        {
            get => registration.AllowScalingModification;
            set => registration.AllowScalingModification = value;
        }
        [FunctionProperty]
        public bool AllowIntensityFiltering
        {
            get => registration.AllowIntensityFiltering;
            set => registration.AllowIntensityFiltering = value;
        }
        [FunctionProperty]
        public string RegistrationSubset
        {
            get => registration.RegistrationSubset;
            set => registration.RegistrationSubset = value;
        }
        [FunctionProperty]
        public bool DiagnosticInfo
        {
            get => registration.DiagnosticInfo;
            // The getter reads only registration, but the setter writes both sub-functions so that
            // they stay in step.
            set
            {
                registration.DiagnosticInfo = value;
                fusionTransform.DiagnosticInfo = value;
            }
        }
        [FunctionProperty]
        public bool Fusion
        {
            get => fusionTransform.Fusion;
            set => fusionTransform.Fusion = value;
        }
        /// <summary>
        /// Sets the fusionTransform method, not the one used for dual-side merging; that one is the
        /// DualSideFusion property.
        /// </summary>
        [FunctionProperty]
        public ProjectionMethod FusionMethod
        {
            get => fusionTransform.FusionMethod;
            set => fusionTransform.FusionMethod = value;
        }
        [FunctionProperty]
        public int BlendingOverlap
        {
            get => fusionTransform.BlendingOverlap;
            set => fusionTransform.BlendingOverlap = value;
        }
        [FunctionProperty]
        public FusionBoundsList FusionRoiBounds
        {
            get => fusionTransform.FusionRoiBounds;
            set => fusionTransform.FusionRoiBounds = value;
        }
        public float RoiThreshold
        {
            get => fusionTransform.RoiThreshold;
            set => fusionTransform.RoiThreshold = value;
        }
        [FunctionProperty]
        public bool ForceSizes
        {
            get => fusionTransform.ForceSizes;
            set => fusionTransform.ForceSizes = value;
        }
        [FunctionProperty]
        public Interpolation Interpolation
        {
            get => fusionTransform.Interpolation;
            set => fusionTransform.Interpolation = value;
        }
        [FunctionProperty]
        public ImageDimension RegisterDimension
        {
            get => fusionTransform.RegisterDimension;
            set => fusionTransform.RegisterDimension = value;
        }
        [FunctionProperty]
        public double Strength
        {
            get => lmrkRemoval.Strength;
            set => lmrkRemoval.Strength = value;
        }
        [FunctionProperty]
        public double Radius
        {
            get => lmrkRemoval.Radius;
            set => lmrkRemoval.Radius = value;
        }
        [FunctionProperty]
        public double ShellThickness
        {
            get => lmrkRemoval.ShellThickness;
            set => lmrkRemoval.ShellThickness = value;
        }
        [FunctionProperty]
        public ProjectionMethod DualSideFusion
        {
            get => dualSideFusion.FusionMethod;
            set => dualSideFusion.FusionMethod = value;
        }
        [FunctionProperty]
        public FusionBoundsList DualSideFusionRoiBounds
        {
            get => dualSideFusion.FusionRoiBounds;
            set => dualSideFusion.FusionRoiBounds = value;
        }
        /// <summary>
        /// Auto-property; the only use here is in GetWeight, where it lowers the starting count
        /// from 2 to 1.
        /// </summary>
        public bool OmitTransformation { get; set; }
        public AbnormalityDelegate Abnormality
        {
            get => fusionTransform.Abnormality;
            set => fusionTransform.Abnormality = value;
        }
        public TransformableItemsCollection TransformationItems => registration.RegisterItems;
        #endregion

        #region Metadata updates
        /// <summary>
        /// The base update runs first, then Dimension3rd is copied to both sub-functions. This must
        /// happen before UpdateRegisterDimensionMetadata, because fusionTransform computes its
        /// RegisterDimension choices from it. With a null input, the DualSideFusion visibility is
        /// left unchanged.
        /// </summary>
        public override void UpdateMetadata()
        {
            base.UpdateMetadata();
            fusionTransform.Dimension3rd = Dimension3rd;
            registration.Dimension3rd = Dimension3rd;
            UpdateRegisterDimensionMetadata();
            UpdateLandmarkRemovalMetadata();
            UpdateSmoothingMetadata();
            if (Input != null)
            {
                Metadata["DualSideFusion"].Visibility = Input.Bounds.SizeI > 1 ? Visibility.Visible : Visibility.Collapsed;
            }
        }
        #endregion

        #region Progress / checks
        public override ProgressInfo GetProgressInfo()
        {
            // The field is copied to a local first, so the null check and the call use the same
            // reference even if the field is replaced in between.
            var composer = this.composer;
            ProgressInfo progressInfo = base.GetProgressInfo();
            return (composer != null) ? composer.GetProgressInfo(progressInfo) : progressInfo;
        }
        protected override void PreExecuteOverride()
        {
            ResetInternalState();
            ClassDataChecks.CheckData(this);
        }
        protected override void OnInputChanged()
        {
            base.OnInputChanged();
            // Drops the outputs held by these two sub-functions so that nothing produced from the
            // previous input stays attached to them.
            concatenate.Output = null;
            dualSideFusion.Output = null;
        }
        protected override CyriTix.Primitives.ImageProcessingPrimitive GetPrimitive() => null;
        /// <summary>
        /// When dual-side ROI bounds are set, the base entries that start with that name are
        /// replaced by one numbered entry per bound. The counter advances only for non-null bounds,
        /// so the list a, null, b yields "DualSideFusionRoiBounds1: a", "empty" and
        /// "DualSideFusionRoiBounds2: b". The whole list is then sorted as strings, which places a
        /// tenth bound before the second. An empty list removes the entries and adds none.
        /// </summary>
        protected override string[] GetParameterValues()
        {
            var parameterValues = base.GetParameterValues();
            if (DualSideFusionRoiBounds != null)
            {
                var paramList = new List<string>();
                foreach (var param in parameterValues)
                {
                    if (!param.StartsWith("DualSideFusionRoiBounds"))
                    {
                        paramList.Add(param);
                    }
                }
                int i = 0;
                DualSideFusionRoiBounds.ForEach(x => paramList.Add(x != null ? "DualSideFusionRoiBounds" + ++i + ": " + x.ToString() : "empty"));
                paramList.Sort();
                return paramList.ToArray();
            }
            return parameterValues;
        }
        void UpdateLandmarkRemovalMetadata()
        {
            // Strength, Radius and ShellThickness are shown only while landmark removal is on.
            if (useLandmarkRemoval)
            {
                Metadata["Strength"].Visibility = Visibility.Visible;
                Metadata["Radius"].Visibility = Visibility.Visible;
                Metadata["ShellThickness"].Visibility = Visibility.Visible;
                return;
            }
            Metadata["Strength"].Visibility = Visibility.Collapsed;
            Metadata["Radius"].Visibility = Visibility.Collapsed;
            Metadata["ShellThickness"].Visibility = Visibility.Collapsed;
        }
        void UpdateSmoothingMetadata()
        {
            // Gaussian shows only Sigma, DifferenceOfGaussians shows Sigma and DeltaSigma, and
            // None hides both. Any other value leaves the current visibilities untouched.
            switch (SmoothingPrior)
            {
            case SmoothingPrior.Gaussian:
                Metadata["Sigma"].Visibility = Visibility.Visible;
                Metadata["DeltaSigma"].Visibility = Visibility.Collapsed;
                return;
            case SmoothingPrior.DifferenceOfGaussians:
                Metadata["Sigma"].Visibility = Visibility.Visible;
                Metadata["DeltaSigma"].Visibility = Visibility.Visible;
                return;
            case SmoothingPrior.None:
                Metadata["Sigma"].Visibility = Visibility.Collapsed;
                Metadata["DeltaSigma"].Visibility = Visibility.Collapsed;
                return;
            default:
                return;
            }
        }
        void UpdateRegisterDimensionMetadata()
        {
            // fusionTransform gets this function's input only for its metadata update. Its own
            // previous input, possibly null, is restored afterwards, so its execution state is
            // unchanged.
            if (Input != null)
            {
                var input = fusionTransform.Input;
                fusionTransform.Input = Input;
                fusionTransform.UpdateMetadata();
                fusionTransform.Input = input;
            }
            // The choices computed by fusionTransform are copied across. An empty list means there
            // is nothing to pick, so the parameter is hidden.
            var valueMetadata = fusionTransform.Metadata.GetValueMetadata<MetadataListItemCollection>("RegisterDimension");
            Metadata["RegisterDimension"].Visibility = valueMetadata.Count == 0 ? Visibility.Collapsed : Visibility.Visible;
            Metadata["RegisterDimension"].ValueMetadata = valueMetadata;
        }
        /// <summary>
        /// Counts steps, starting at 2 (or 1 with OmitTransformation) and adding one each for
        /// landmark removal, a non-uniform input and multiple illuminations, then returns the
        /// reciprocal. With removal and non-uniform input but one illumination, the count is
        /// 2+1+1=4, giving 0.25. The divisor is always between 1 and 5, so the result lies between
        /// 0.2 and 1.
        /// </summary>
        double GetWeight(bool isNonUniform, bool isMultiIllumination)
        {
            double num = OmitTransformation ? 1.0 : 2.0;
            if (useLandmarkRemoval)
            {
                num += 1.0;
            }
            if (isNonUniform)
            {
                num += 1.0;
            }
            if (isMultiIllumination)
            {
                num += 1.0;
            }
            return 1.0 / num;
        }
        #endregion
    }
}
