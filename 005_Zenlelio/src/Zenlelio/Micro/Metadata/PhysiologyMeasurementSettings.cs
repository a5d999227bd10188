using System.Diagnostics;
namespace Zenlelio.Micro.Metadata
{
    /// <summary>
    /// Contains the recommended settings for the physiology measurement.
    /// </summary>
    public class PhysiologyMeasurementSettings : MetadataStore
    {
        /// <summary>
        /// Gets whether there is a set value for <see cref="FeatureMode "/>.
        /// </summary>
        /// <seealso cref="FeatureMode "/>
        public bool HasFeatureMode
        {
            // The key is "FeatureMode", the same as the property name.
            get { return this.HasValue("FeatureMode"); }
        }

        /// <summary>
        /// Gets whether there is a set value for <see cref="CorrectionMode "/>.
        /// </summary>
        /// <seealso cref="CorrectionMode "/>
        public bool HasCorrectionMode
        {
            get { return this.HasValue("CorrectionMode"); }
        }

        /// <summary>
        /// Gets whether there is a set value for <see cref="BackgroundImageName "/>.
        /// </summary>
        /// <seealso cref="BackgroundImageName "/>
        public bool HasBackgroundImage
        {
            // This checks the "BackgroundImageName" key, not "IsBackgroundImageUsed", so it
            // reports only whether a file name is stored.
            get { return this.HasValue("BackgroundImageName"); }
        }

        /// <summary>
        /// Gets whether there is a set value for <see cref="ConstantBackgroundValue "/>.
        /// </summary>
        /// <seealso cref="ConstantBackgroundValue "/>
        public bool HasConstantBackgroundValue
        {
            get { return this.HasValue("ConstantBackgroundValue"); }
        }

        /// <summary>
        /// Gets or sets the feature marking method (probably ROIFrap).
        /// </summary>
        /// <remarks>This method is not yet implemented. Use this property only when cooperating directly with ZENLELIO representatives!</remarks>
        /// <seealso cref="HasFeatureMode"/>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public string FeatureMode
        {
            get { return this.GetValue("FeatureMode", string.Empty); }
            set { this.SetValue("FeatureMode", value); }
        }

        /// <summary>
        /// Gets or sets the correction mode (probably no correction).
        /// </summary>
        /// <remarks>This method is not yet implemented. Use this property only when cooperating directly with ZENLELIO representatives!</remarks>
        /// <seealso cref="HasCorrectionMode"/>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public string CorrectionMode
        {
            get { return this.GetValue("CorrectionMode", string.Empty); }
            set { this.SetValue("CorrectionMode", value); }
        }

        /// <summary>
        /// Gets or sets the constant background value if background image correction is not used (0.0).
        /// </summary>
        /// <remarks>This method is not yet implemented. Use this property only when cooperating directly with ZENLELIO representatives!</remarks>
        /// <seealso cref="HasConstantBackgroundValue"/>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public double ConstantBackgroundValue
        {
            // 0.0 is returned both when the value is unset and when 0.0 is stored;
            // HasConstantBackgroundValue tells them apart.
            get { return this.GetValue("ConstantBackgroundValue", 0.0); }
            set { this.SetValue("ConstantBackgroundValue", value); }
        }

        /// <summary>
        /// Gets or sets the background image file name.
        /// </summary>
        /// <remarks>This method is not yet implemented. Use this property only when cooperating directly with ZENLELIO representatives!</remarks>
        /// <seealso cref="HasBackgroundImage"/>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public string BackgroundImageName
        {
            get { return this.GetValue("BackgroundImageName", string.Empty); }
            set { this.SetValue("BackgroundImageName", value); }
        }

        /// <summary>
        /// Gets or sets value indicating whether the background image should be used for background correction.
        /// </summary>
        /// <remarks>This method is not yet implemented. Use this property only when cooperating directly with ZENLELIO representatives!</remarks>
        /// <seealso cref="HasBackgroundImage"/>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public bool IsBackgroundImageUsed
        {
            // This value has no Has property of its own; when unset it reads as false, so no
            // background image is used.
            get { return this.GetValue("IsBackgroundImageUsed", false); }
            set { this.SetValue("IsBackgroundImageUsed", value); }
        }

        /// <summary>
        /// Creates a deep clone of this instance.
        /// </summary>
        /// <returns></returns>
        public PhysiologyMeasurementSettings Clone()
        {
            // All settings live in the base value store, so the base clone copies them.
            PhysiologyMeasurementSettings clone = new PhysiologyMeasurementSettings();
            this.AddClonedItems(clone);
            return clone;
        }
    }
}
