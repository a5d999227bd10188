/*
 * Base class for rigid registration functions with one output image, a selectable registration
 * method and an interpolation mode. ExecuteCore runs in two stages through a FunctionComposer.
 * First the composer runs the core registration, accounting for 0.8 of the progress; when
 * ExecuteCore is reached again while the composer reports its core step is running, it goes
 * straight to the base implementation. After that, an AffineTransform sub-function applies the
 * resulting RegistrationItems to the input, accounting for the remaining 0.2. GetProgressInfo
 * reads the composer shared with ExecuteCore, and UpdateMetadata keeps the Dimension3rd choices
 * consistent with the register dimension and the method.
 */
using System;
using System.Windows;
using CyriTix;
using Zenlelio.Micro.Processing.Numerics;
using Zenlelio.Micro.Processing.Primitives;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Utilities;
using System.Linq;

namespace Zenlelio.Micro.Processing
{
    /// <summary>
    /// Provides the base class for rigid registration functions.
    /// </summary>
    public abstract class RigidRegistrationTemplate : RigidRegistrationBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RigidRegistrationTemplate"/> class.
        /// </summary>
        protected RigidRegistrationTemplate()
        {
            // The two constructors set CanRoiProcessing and call Init in opposite orders; Init
            // does not touch CanRoiProcessing, so both end in the same state.
            CanRoiProcessing = false;
            Init();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RigidRegistrationTemplate"/> class.
        /// </summary>
        /// <param name="fixedRegisterDimension">The register dimension.</param>
        protected RigidRegistrationTemplate(ImageDimension fixedRegisterDimension)
            : base(fixedRegisterDimension)
        {
            Init();
            CanRoiProcessing = false;
        }

        private void Init()
        {
            // Reserves slot 0 of OutputImages, the slot that the Output property reads and writes.
            OutputImages.Add(null);
            RegistrationMethod = RegistrationMethod.TranslationIsoScaling;

            // Each enum value is paired with a localizable label, and the listed default matches
            // the value assigned just above.
            this.Metadata.Add(new FunctionPropertyMetadata(
                nameof(RegistrationMethod),
                "Registration_RegistrationMethod",
                new MetadataListItemCollection(
                    RegistrationMethod.Translation,
                    "@RegistrationMethod_Translation|Translation",
                    RegistrationMethod.TranslationIsoScaling,
                    "@RegistrationMethod_TranslationIsoScaling|TranslationIsoScaling",
                    RegistrationMethod.TranslationSkewScaling,
                    "@RegistrationMethod_TranslationSkewScaling|TranslationSkewScaling",
                    RegistrationMethod.Rotation,
                    "@RegistrationMethod_Rotation|Rotation",
                    RegistrationMethod.TranslationRotation,
                    "@RegistrationMethod_TranslationRotation|TranslationRotation",
                    RegistrationMethod.RotationIsoScaling,
                    "@RegistrationMethod_RotationIsoScaling|RotationIsoScaling",
                    RegistrationMethod.TranslationRotationIsoScaling,
                    "@RegistrationMethod_TranslationRotationIsoScaling|TranslationRotationIsoScaling",
                    RegistrationMethod.Affine,
                    "@RegistrationMethod_Affine|Affine"),
                RegistrationMethod.TranslationIsoScaling));

            // The Linear default here matches the initializer of _interpolation.
            this.Metadata.Add(new FunctionPropertyMetadata(nameof(Interpolation), MetadataListItemCollection.ForEnum(typeof(Interpolation), "Interpolation"), Interpolation.Linear, ShowAllMode.ShowNever));

            UseTiling = true;
        }

        /// <summary>
        /// Gets or sets the output image.
        /// </summary>
        /// <value>The output.</value>
        [FunctionPropertyAttribute(FunctionPropertyCategories.PrimaryOutputImage)]
        public IImage Output
        {
            get { return OutputImages.GetItemSafe(0); }
            set { OutputImages.SetItemSafe(0, value); }
        }

        /// <summary>
        /// Gets or sets the registration method.
        /// </summary>
        [FunctionPropertyAttribute]
        public RegistrationMethod RegistrationMethod
        {
            get { return _method; }
            set
            {
                _method = value;
                // The cast makes RigidOptions follow the chosen method, and AssignInverseToForward
                // is always added, so each assignment of RegistrationMethod recomputes Options
                // from scratch.
                Options = (RigidOptions)value | RigidOptions.AssignInverseToForward;
            }
        }

        /// <summary>
        /// Gets or sets the interpolation.
        /// </summary>
        [FunctionPropertyAttribute]
        public Interpolation Interpolation
        {
            get { return _interpolation; }
            set { _interpolation = value; }
        }

        private Interpolation _interpolation = Interpolation.Linear;
        /// <summary>
        /// Non-null only while ExecuteCore is running its two stages, and cleared in its finally
        /// block.
        /// </summary>
        private ImageProcessingFunction.FunctionComposer _composer;
        private RegistrationMethod _method;
        private bool _forceSizes;

        /// <summary>
        /// Gets or sets a value indicating whether we should force sizes at output.
        /// </summary>
        /// <value><c>true</c> if forcing sizes; otherwise, <c>false</c>.</value>
        protected bool ForceSizes
        {
            get
            {
                return _forceSizes;
            }

            set
            {
                _forceSizes = value;
            }
        }

        public override ProgressInfo GetProgressInfo()
        {
            // Reading the field once means the null check and the call use the same instance, even
            // if ExecuteCore clears the field in between.
            ImageProcessingFunction.FunctionComposer composer = _composer;
            ProgressInfo p = base.GetProgressInfo();
            if (composer != null)
            {
                p = composer.GetProgressInfo(p);
            }

            return p;
        }

        /// <summary>
        /// Updates the metadata.
        /// </summary>
        public override void UpdateMetadata()
        {
            base.UpdateMetadata();

            // Without an ImageDocument input, only the base metadata update is applied.
            ImageDocument doc = Input as ImageDocument;
            if (doc == null)
            {
                return;
            }

            MetadataListItemCollection thirdDims = this.Metadata[nameof(Dimension3rd)].ValueMetadata as MetadataListItemCollection;
            // Remove third register dimension if in fixed register mode
            if (UseFixedRegisterDimension)
            {
                // The two dimensions are different enum types, so they are compared by name; a
                // Dimension3rd that names the register dimension is reset to None.
                if (this.Dimension3rd.ToString() == this.RegisterDimension.ToString())
                {
                    this.Dimension3rd = ThirdProcessingDimension.None;
                }
                // The scan runs from the end and stops at the first match, so at most one list
                // entry is removed per update.
                for (int i = thirdDims.Count - 1; i >= 0; i--)
                {
                    if (thirdDims[i].Value.ToString() == this.RegisterDimension.ToString())
                    {
                        thirdDims.RemoveAt(i);
                        break;
                    }
                }

                // are we at the old one, switch to first if possible
                if (this.Dimension3rd.ToString() == this.RegisterDimension.ToString())
                {
                    if (thirdDims.Count == 1)
                        this.Dimension3rd = (ThirdProcessingDimension)thirdDims[0].Value;
                    else
                        this.Dimension3rd = (ThirdProcessingDimension)thirdDims[1].Value;
                }
            }

            // Hide for affine registration method or if there is nothing to choose
            if (thirdDims.Count < 2 || this.RegistrationMethod == RegistrationMethod.Affine)
            {
                // With fewer than two choices left, or with the Affine method, the setting is
                // hidden and forced to None.
                this.Metadata[nameof(Dimension3rd)].Visibility = Visibility.Collapsed;
                this.Dimension3rd = ThirdProcessingDimension.None;
            }
            else
            {
                this.Metadata[nameof(Dimension3rd)].Visibility = Visibility.Visible;
                // Outside fixed-register mode, a value that is no longer among the choices falls
                // back to the last entry of the list.
                if (!thirdDims.Any(item => this.Dimension3rd == (ThirdProcessingDimension)item.Value) && !UseFixedRegisterDimension)
                {
                    this.Dimension3rd = (ThirdProcessingDimension)thirdDims[thirdDims.Count - 1].Value;
                }
            }
        }

        /// <summary>
        /// Execution hook for inherited classes.
        /// </summary>
        protected override void ExecuteCore()
        {
            // This re-entry path runs the base registration for the composer's core step instead
            // of starting a second composition.
            if (_composer != null && _composer.IsRunningCore)
            {
                base.ExecuteCore();
                return;
            }

            // A new composer is created for every run, and GetProgressInfo picks it up from the
            // field.
            _composer = new FunctionComposer(this);

            try
            {
                AffineTransform affine = new AffineTransform();
                // The 0.8 and 0.2 weights divide the progress range between the core registration
                // and the transform step and add up to 1.
                _composer.ExecuteCoreFunction(0.8); // We do not known the Cpu usage - therefor we assume the part of the core procesing!
                // The transform is configured only after the core step has run, so it receives the
                // RegistrationItems that step produced.
                affine.TransformableItemsCollection = RegistrationItems;
                affine.ForceSizes = _forceSizes;
                affine.Input = Input;
                affine.Output = Output;
                affine.Interpolation = _interpolation;
                affine.Dimension3rd = this.Dimension3rd;
                affine.RegisterDimension = this.RegisterDimension;
                _composer.ExecuteSubFunction(affine, 0.2); // We do not known the Cpu usage - therefor we assume the part of the core procesing!
            }
            finally
            {
                // The finally block clears the composer even when a step throws, so progress
                // reporting stops delegating and the next run starts fresh.
                _composer = null;
            }
        }
    }
}
