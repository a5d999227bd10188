using System;


using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;


// used to tag a property of a class as being a property that can be overridden by a user selectable input document
namespace Zenlelio.Micro.App
{
    /// <summary>
    /// Type names the document kind this property accepts as an input override.
    /// </summary>
    public class ZisInputDocumentPropertyAttribute : Attribute
    {
        public readonly string Type;

        public ZisInputDocumentPropertyAttribute(string type)
        {
            this.Type = type;
        }
    }

}
