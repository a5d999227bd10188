using System;

namespace Zenlelio.Micro.Reflection
{
    /// <summary>
    ///     Method/class attribute indicating that the item's translation is required to be overriden per each culture.
    ///     Default localization assembly for given culture must contain some translation for the annotated item
    ///     otherwise an error is published to installer log file. For Xaml/Razor views generates an error message to the conformity report.
    /// </summary>
    [AttributeUsage(AttributeTargets.All, AllowMultiple = false, Inherited = true)]
    public sealed class LocalizationRequiredAttribute : Attribute
    {
        /// <summary>
        ///     LocalizationRequiredAttribute attribute constructor.
        /// </summary>
        /// <param name="required">Indicates whether item's translation is required.</param>
        public LocalizationRequiredAttribute(bool required)
        {
            // Inherited is true, so a derived class keeps its base's marker when attributes are
            // read with inheritance. Only one instance is allowed per target.
            Required = required;
        }

        /// <summary>
        ///     True if translation is required for the in all cultures to be included in conformity report.
        /// </summary>
        public bool Required { get; set; }

        /// <summary>
        /// Determines whether the specified <see cref="System.Object"/> is equal to this instance.
        /// </summary>
        /// <param name="obj">The object to compare with the current object.</param>
        /// <returns>
        /// <c>true</c> if the specified <see cref="System.Object"/> is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        public override bool Equals(object obj)
        {
            // Equality rests on Required alone. Null or any other object type compares unequal,
            // and since the class is sealed no subclass can be equal.
            var attribute = obj as LocalizationRequiredAttribute;
            return attribute != null && attribute.Required == Required;
        }

        /// <summary>
        /// Returns a hash code for this instance.
        /// </summary>
        /// <returns>
        /// A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table. 
        /// </returns>
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
