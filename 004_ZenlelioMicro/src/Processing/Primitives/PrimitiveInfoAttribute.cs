/*
 * Describes an image-processing primitive for listings: its fixed identifier (a GUID string), name,
 * caption and description.
 */
using System;

namespace Zenlelio.Micro.Processing.Primitives
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public sealed class PrimitiveInfoAttribute : Attribute
    {
        public PrimitiveInfoAttribute(string id)
        {
            this.Id = id;
        }

        public string Id { get; private set; }

        public string Name { get; set; }

        public string Caption { get; set; }

        public string Description { get; set; }
    }
}
