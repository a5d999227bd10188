/*
 * Gives a property of a processing primitive its place in the order of the parameters.
 */
using System;

namespace Zenlelio.Micro.Reflection
{
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class FunctionPropertySortKeyAttribute : Attribute
    {
        public FunctionPropertySortKeyAttribute(int sortKey)
        {
            SortKey = sortKey;
        }

        public int SortKey { get; }
    }
}
