/*
 * Fills the third-processing-dimension selector of a function from an image region. The overloads
 * narrow the input step by step: from a function to its property by name, then a check that the
 * property has type ThirdProcessingDimension, then a rewrite of that property's metadata. The
 * choices are the enum's default value plus every dimension of the bounds that can serve as a
 * third processing axis and spans more than one element. When only the default remains, the
 * selector is hidden; otherwise it is shown and its list is given those choices.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyriTix;
using Zenlelio.Micro.Processing.Components;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Processing.Reflection
{
    public class Dimension3rdMetadataUpdater
    {
        public void UpdateMetadata([NotNull] FunctionBase function, [NotNull] SubsetBounds bounds)
        {
            if (function == null)
            {
                throw new ArgumentNullException("function");
            }
            if (bounds == null)
            {
                throw new ArgumentNullException("bounds");
            }

            try
            {
                this.UpdateMetadata(function, "Dimension3rd", bounds);
            }
            catch (ArgumentException ex)
            {
                // ArgumentOutOfRangeException derives from ArgumentException, so both the
                // missing-name and the wrong-type failures are rethrown here under the parameter
                // name "function". That name is used because this overload fixes the property name
                // itself.
                throw new ArgumentException(ex.Message, "function", ex);
            }
        }

        public void UpdateMetadata([NotNull] FunctionBase function, [NotNull] string propertyName, [NotNull] SubsetBounds bounds)
        {
            if (propertyName == null)
            {
                throw new ArgumentNullException("propertyName");
            }

            // Extract reflects over the whole function and may build or store metadata for every
            // attributed property, not only the one looked up here.
            var property =
                FunctionProperty.Extract(function).FirstOrDefault(fp => fp.Name == propertyName);

            if (property == null)
            {
                throw new ArgumentOutOfRangeException("propertyName", "The specified function has no function property with that name: " + propertyName);
            }

            if (property.PropertyType != typeof(ThirdProcessingDimension))
            {
                throw new ArgumentException("The property must have the ThirdProcessingDimension type.", "propertyName");
            }

            this.UpdateMetadata(property, bounds);
        }

        public void UpdateMetadata([NotNull] IFunctionProperty dimension3rd, [NotNull] SubsetBounds bounds)
        {
            if (dimension3rd == null)
            {
                throw new ArgumentNullException("dimension3rd");
            }
            if (bounds == null)
            {
                throw new ArgumentNullException("bounds");
            }

            if (dimension3rd.PropertyType != typeof(ThirdProcessingDimension))
            {
                throw new ArgumentException("The property must have the ThirdProcessingDimension type.", "dimension3rd");
            }

            FunctionPropertyMetadata metadata = dimension3rd.Metadata;
            if (metadata == null)
            {
                throw new ArgumentException("The property does not have metadata.");
            }

            var thirdDimensions = GetThirdProcessingDimensions(bounds);
            // A length of 1 means only the default is left, because no contained dimension both
            // qualifies and has a size above 1.
            if (thirdDimensions.Length == 1)
            {
                metadata.Visibility = System.Windows.Visibility.Collapsed;
            }
            else
            {
                metadata.Visibility = System.Windows.Visibility.Visible;
                // The metadata must already hold a MetadataListItemCollection as its value
                // metadata; the choices are handed over as plain Enum values.
                var propertyMetadata = metadata.GetValueMetadata<MetadataListItemCollection>();
                propertyMetadata.EnsureContent(thirdDimensions.Cast<Enum>());
            }
        }

        [NotNull]
        private static ThirdProcessingDimension[] GetThirdProcessingDimensions([NotNull] SubsetBounds bounds)
        {
            var dimensions = bounds.GetContainedDimensions(false, false);
            IEnumerable<ThirdProcessingDimension> thirdDimensions =
                dimensions.Where(d => d.IsValidThirdProcessingDimension() && bounds.GetSize(d) > 1)
                          .Select(d => d.ToThirdProcessingDimension());

            // The default value is always placed first, so the array is never empty and its first
            // choice is always the default.
            ThirdProcessingDimension[] result = new[] { default(ThirdProcessingDimension) }.Concat(thirdDimensions).ToArray();
            return result;
        }
    }
}
