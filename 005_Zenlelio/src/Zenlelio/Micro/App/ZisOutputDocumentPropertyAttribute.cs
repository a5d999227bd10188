/*
 * Attribute recording one type string, kept unchanged in a read-only field.
 */
using System;

namespace Zenlelio.Micro.App
{
    public class ZisOutputDocumentPropertyAttribute : Attribute
    {
        public readonly string Type;

        public ZisOutputDocumentPropertyAttribute(string type)
        {
            Type = type;
        }
    }
}
