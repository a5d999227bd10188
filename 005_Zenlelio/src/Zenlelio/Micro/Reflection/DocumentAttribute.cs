using System;
using System.Linq;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Reflection
{
    /// <summary>
    /// Class attribute used to define the a Document type.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
    public sealed class DocumentAttribute : Attribute
    {
        /// <summary>
        /// This constructor serves both the attribute syntax and the default instance that Get
        /// falls back to.
        /// </summary>
        public DocumentAttribute()
        {
            SavePathOptionKey = "DocumentPath";
        }

        /// <summary>
        /// Option key used for persistent saving of the save path of documentation.
        /// </summary>
        public string SavePathOptionKey { get; set; }

        /// <summary>
        /// Gets the DocumentAttribute from Document. If the document is of different type null is returned.
        /// </summary>
        /// <param name="document">The document object.</param>
        /// <returns></returns>
        public static DocumentAttribute Get(object document)
        {
            // The lookup includes base classes, so a document type inherits its base class's
            // attribute. A null document skips the lookup.
            DocumentAttribute docAttribute = document == null ? null : (DocumentAttribute)document.GetType().GetCustomAttributes(typeof(DocumentAttribute), true).FirstOrDefault();
            // ReSharper disable once ConvertIfStatementToNullCoalescingExpression
            if (docAttribute == null)
            {
                // Get never returns null. A null document, or one without the attribute, gets a
                // fresh default whose SavePathOptionKey is "DocumentPath".
                docAttribute = new DocumentAttribute();
            }

            return docAttribute;
        }
    }
}
