/*
 * Wraps one function-object property that carries FunctionPropertyAttribute, giving
 * reflection-based reads and writes of its value together with display metadata. Extract is the
 * entry point: it reflects over a function's public properties, keeps the attributed ones and
 * builds a wrapper for each in a fixed order. Each wrapper reuses metadata the function already
 * stores under the property name, or derives it from the category, the current value and any
 * ValueRangeAttribute. Derived metadata is stored back only for functions that implement
 * IDynamicMetadata. Two wrappers are equal when they refer to the same function instance and
 * property name.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using Zenlelio.Micro.Processing.Components;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Processing.Reflection
{
    public sealed class FunctionProperty : IFunctionProperty
    {
        [NotNull]
        private readonly object functionInstance;

        [NotNull]
        private readonly PropertyInfo propertyInfo;

        /// <summary>
        /// This shared comparer works on any IFunctionProperty. It matches properties by
        /// FunctionInstance reference and Name, so it does not need the concrete FunctionProperty
        /// type.
        /// </summary>
        public static IEqualityComparer<IFunctionProperty> EqualityComparer
        {
            get
            {
                return FunctionProperty.ByFunctionAndName.Instance;
            }
        }

        public FunctionProperty([NotNull] object functionInstance, [NotNull] PropertyInfo propertyInfo, [NotNull] FunctionPropertyMetadata metadata, FunctionPropertyCategories category)
        {
            if (functionInstance == null)
            {
                throw new ArgumentNullException("functionInstance");
            }
            if (propertyInfo == null)
            {
                throw new ArgumentNullException("propertyInfo");
            }
            if (metadata == null)
            {
                throw new ArgumentNullException("metadata");
            }

            // Name is always read from propertyInfo, so metadata filed under another name would
            // describe a different property.
            if (metadata.Name != propertyInfo.Name)
            {
                throw new ArgumentException("metadata.Name must be the same as propertyInfo.Name.");
            }

            this.propertyInfo = propertyInfo;
            this.functionInstance = functionInstance;
            this.Metadata = metadata;
            Category = category;
        }

        private FunctionProperty([NotNull] FunctionBase functionInstance, [NotNull] PropertyInfo propertyInfo, FunctionPropertyCategories category, ShowAllMode showAll)
        {
            if (functionInstance == null)
            {
                throw new ArgumentNullException("functionInstance");
            }
            if (propertyInfo == null)
            {
                throw new ArgumentNullException("propertyInfo");
            }

            this.propertyInfo = propertyInfo;
            this.functionInstance = functionInstance;

            FunctionPropertyMetadata metadata;
            // Metadata the function already holds takes precedence, and only a missing entry is
            // built here. The lookup uses Name, which reads propertyInfo, so that field must be
            // assigned first.
            functionInstance.Metadata.TryGetValue(this.Name, out metadata);
            if (metadata == null)
            {
                metadata = this.MakeMetadata(category, showAll);
                // Only IDynamicMetadata functions keep the built metadata. For other functions,
                // each new wrapper builds fresh metadata from the value the property holds at that
                // moment.
                if (functionInstance is IDynamicMetadata)
                {
                    functionInstance.Metadata[Name] = metadata;
                }
            }

            this.Metadata = metadata;
            Category = category;
        }

        public bool CanWrite
        {
            get
            {
                return propertyInfo.CanWrite;
            }
        }

        public FunctionPropertyCategories Category { get; private set; }

        [NotNull]
        public object FunctionInstance
        {
            get
            {
                return functionInstance;
            }
        }

        [NotNull]
        public string LocalizedName
        {
            get
            {
                return this.Metadata.Text;
            }
        }

        [NotNull]
        public FunctionPropertyMetadata Metadata { get; private set; }

        [NotNull]
        public string Name
        {
            get
            {
                return PropertyInfo.Name;
            }
        }

        [NotNull]
        public Type PropertyType
        {
            get
            {
                return PropertyInfo.PropertyType;
            }
        }

        public object Value
        {
            get
            {
                // Both accessors go through reflection on the wrapped instance. An exception
                // thrown inside the property's own getter or setter arrives wrapped in a
                // TargetInvocationException.
                return propertyInfo.GetValue(FunctionInstance, null);
            }

            set
            {
                propertyInfo.SetValue(FunctionInstance, value, null);
            }
        }

        public object[] GetCustomAttributes(Type attributeType, bool inherit)
        {
            return PropertyInfo.GetCustomAttributes(attributeType, inherit);
        }

        [NotNull]
        private PropertyInfo PropertyInfo
        {
            get
            {
                return propertyInfo;
            }
        }

        /// <summary>
        /// Extracts properties with <see cref="FunctionPropertyAttribute"/> from an instance.
        /// </summary>
        /// <param name="function">The function to extract the properties from.</param>
        /// <returns>A list of extracted properties, or empty list.</returns>
        public static IList<IFunctionProperty> Extract(FunctionBase function)
        {
            if (function == null)
            {
                throw new ArgumentNullException("function");
            }

            // Only public properties are found, and attributes declared on base properties count
            // as well, because the lookup below passes inherit as true.
            PropertyInfo[] properties = function.GetType().GetProperties();

            var propertiesWithAttributes =
                properties.Select(p => Tuple.Create(p, GetFunctionPropertyAttribute(p)));

            // Properties without the attribute are dropped. The rest are sorted by category, then
            // by order, then by property name.
            var filteredProperties =
                propertiesWithAttributes.Where(pa => pa.Item2 != null)
                                        .OrderBy(pa => pa.Item2.Category)
                                        .ThenBy(pa => pa.Item2.Order)
                                        .ThenBy(pa => pa.Item1.Name);

            // The wrappers are built here, and building one may create and store metadata. They
            // are then sorted again by category and order, with the metadata Id breaking ties.
            // OrderBy is stable, so wrappers with equal Ids keep the name order from the first
            // sort.
            var functionProperties =
                filteredProperties.Select(pa => new { FunctionProperty = new FunctionProperty(function, pa.Item1, pa.Item2.Category, pa.Item2.ShowAll), pa.Item2.Order })
                           .OrderBy(fp => fp.FunctionProperty.Category)
                           .ThenBy(fp => fp.Order)
                           .ThenBy(fp => fp.FunctionProperty.Metadata.Id);

            // ToList runs the whole query once, so each wrapper and its metadata are built exactly
            // once per call.
            return functionProperties.Select(fp => fp.FunctionProperty).ToList<IFunctionProperty>();
        }

        public bool Equals(FunctionProperty other)
        {
            if (ReferenceEquals(null, other)) return false;
            if (ReferenceEquals(this, other)) return true;
            // Equality rests on the function instance and the property name, and GetHashCode
            // combines the same two values.
            return Equals(other.functionInstance, functionInstance) && Equals(other.Name, Name);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            var other = obj as FunctionProperty;
            return other != null && this.Equals(other);
        }

        public override int GetHashCode()
        {
            return (functionInstance.GetHashCode() * 397) ^ Name.GetHashCode();
        }

        public override string ToString()
        {
            var sb = new System.Text.StringBuilder();
            sb.Append(FunctionInstance).Append('.').Append(Name)
              .Append(" (").Append(PropertyType).Append(", ").Append(Category).Append(", ")
              .Append(CanWrite ? "rw" : "r").Append(")");

            return sb.ToString();
        }

        private static bool IsInteger(object value)
        {
            // Char counts as an integer here. For example, a char property with a range attribute
            // that leaves IsDiscrete unset gets discrete steps.
            return value is Int32 ||
                   value is Int64 ||
                   value is Byte ||
                   value is Int16 ||
                   value is UInt32 ||
                   value is UInt64 ||
                   value is SByte ||
                   value is UInt16 ||
                   value is Char;
        }

        private static FunctionPropertyAttribute GetFunctionPropertyAttribute(PropertyInfo p)
        {
            var attribute =
                (FunctionPropertyAttribute)p.GetCustomAttributes(typeof(FunctionPropertyAttribute), true).FirstOrDefault();

            return attribute;
        }

        private FunctionPropertyMetadata MakeMetadata(FunctionPropertyCategories category, ShowAllMode showAll)
        {
            // The category is tested as flags, so any category containing the ImageProcessing bit
            // gets ImageProcessingFunctionPropertyMetadata.
            FunctionPropertyMetadata metadata = ((category & FunctionPropertyCategories.ImageProcessing) == 0) ?
                new FunctionPropertyMetadata(Name) :
                new ImageProcessingFunctionPropertyMetadata(Name);

            // The getter runs while the metadata is built, so the value held at wrapping time
            // becomes the default.
            object value = this.Value;

            // Only value-type properties record their current value as DefaultValue.
            if (propertyInfo.PropertyType.IsValueType)
            {
                metadata.DefaultValue = value;
            }

            object valueMetadata = null;
            var rangeAttribute = ValueRangeAttribute.GetAttribute(this.propertyInfo);

            // A range attribute takes precedence over type-based ranges. When its IsDiscrete is
            // unset, the value type decides: an int property becomes discrete, while a double one
            // stays continuous.
            if (rangeAttribute != null)
            {
                valueMetadata = new RangeMetadata(rangeAttribute.MinInclusive, rangeAttribute.MaxInclusive, rangeAttribute.SmallStep, rangeAttribute.LargeStep)
                {
                    IsDiscrete = rangeAttribute.IsDiscrete ?? IsInteger(value),
                };
            }
            else if (value is float)
            {
                // Without an attribute, float and double get their full range with a small step of
                // 0.1, and int gets its full range. Any other type, such as long or an enum, gets
                // null value metadata.
                valueMetadata = new RangeMetadata(Single.MinValue, Single.MaxValue, 0.1);
            }
            else if (value is double)
            {
                valueMetadata = new RangeMetadata(Double.MinValue, Double.MaxValue, 0.1);
            }
            else if (value is int)
            {
                valueMetadata = new RangeMetadata(Int32.MinValue, Int32.MaxValue);
            }

            metadata.ValueMetadata = valueMetadata;
            metadata.ShowAll = showAll;

            return metadata;
        }

        private sealed class ByFunctionAndName : IEqualityComparer<IFunctionProperty>
        {
            /// <summary>
            /// Lazy creates the single comparer on first access; its default mode lets only one
            /// thread run the factory.
            /// </summary>
            private static readonly Lazy<ByFunctionAndName> instance = new Lazy<ByFunctionAndName>(() => new ByFunctionAndName());

            private ByFunctionAndName()
            {
            }

            public static IEqualityComparer<IFunctionProperty> Instance
            {
                get { return FunctionProperty.ByFunctionAndName.instance.Value; }
            }

            public bool Equals(IFunctionProperty x, IFunctionProperty y)
            {
                if (x == y) return true;
                if (y == null || x == null) return false;
                // FunctionInstance is typed as object, so == here compares references.
                return x.FunctionInstance == y.FunctionInstance
                       && x.Name == y.Name;
            }

            public int GetHashCode(IFunctionProperty obj)
            {
                if (obj == null)
                {
                    // GetHashCode rejects null even though Equals accepts null arguments.
                    throw new ArgumentNullException("obj");
                }

                return (obj.FunctionInstance.GetHashCode() * 397)
                       ^ obj.Name.GetHashCode();
            }
        }
    }
}
