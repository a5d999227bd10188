using System;

namespace Zenlelio.Micro.Reflection
{
    /// <summary>
    /// Defines that a property affects another property, so propertychangednotification for '<see cref="AffectsProperty"/>' will be sent.
    /// </summary>
    /// <example>
    /// [AffectsOtherProperty("MinimumSavePaddingIntoFixedBlockIdealMemoryRequirementsInBytes")]
    /// public bool UseFixedSavepadding { get; set; }
    /// </example>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = true)]
    public sealed class AffectsOtherPropertyAttribute : Attribute
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="otherPropertyName">The name of the other property, to send notification.</param>
        public AffectsOtherPropertyAttribute(String otherPropertyName)
        {
            // Used because AllowMultiple is set, so one property can name several dependent
            // properties each with its own attribute.
            this.AffectsProperty = otherPropertyName;
        }

        /// <summary>
        /// The name of the other property, to send notification.
        /// </summary>
        public String AffectsProperty { get; private set; }
    }
}
