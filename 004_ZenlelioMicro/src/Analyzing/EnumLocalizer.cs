/*
 * An enumeration value with its localization group, as a grouping key for views: two localizers
 * are equal when their values are, and the text is the value's name.
 */
using System.Collections.Generic;

namespace Zenlelio.Micro.Analyzing
{
    public sealed class EnumLocalizer<T>
        where T : struct
    {
        public EnumLocalizer(T value, string groupKey)
        {
            Value = value;
            GroupKey = groupKey;
        }

        public T Value { get; }

        public string GroupKey { get; }

        public override bool Equals(object obj)
        {
            return obj is EnumLocalizer<T> other && EqualityComparer<T>.Default.Equals(Value, other.Value);
        }

        public override int GetHashCode()
        {
            return Value.GetHashCode();
        }

        public override string ToString()
        {
            return Value.ToString();
        }
    }
}
