/*
 * Opens a file as an ObbevikDocument by picking one of the document types that the application's
 * reflector reports. CreateDocumentFromFile first tries a type whose extension list matches the
 * file. If that yields nothing, it creates an instance of each type in turn and asks whether it
 * can open the file. QueryCapability is the shared test: an instance is returned only if it is an
 * ObbevikDocument whose own QueryCapability accepts the path.
 */
namespace Zenlelio.Micro.Document
{
    using System;
    using System.IO;
    using Zenlelio.Micro.App;
    using Zenlelio.Micro.Core;
    using Zenlelio.Micro.Interface;
    using Zenlelio.Micro.Utilities;

    /// <summary>
    /// This class is responsible to instantiate a ObbevikDocument object
    /// from a file, selecting the document type by the file extension
    /// or by asking each available document type.
    /// </summary>
    public class DocumentFactory
    {
        private TypesCollection documentAttributesCollection;

        /// <summary>
        /// The type list is fetched from the reflector on first access and then cached for the
        /// lifetime of this factory.
        /// </summary>
        public TypesCollection DocumentAttributes
        {
            get
            {
                if (this.documentAttributesCollection == null)
                {
                    this.documentAttributesCollection = ZisApplication.Current.AssemblyAttributeReflector.GetDocumentAttributeCollection();
                }

                return this.documentAttributesCollection;
            }
        }

        /// <summary>
        /// Creates an instance of the ObbevikDocument based on the specified file.
        /// </summary>
        /// <param name="file">The file to open.</param>
        /// <returns></returns>
        public ObbevikDocument CreateDocumentFromFile(string file)
        {
            // A path that does not exist yields null without querying any document type.
            if (!File.Exists(file))
            {
                return null;
            }

            ObbevikDocument document = this.FromExtension(file);

            // If no extension matched, or the matched type declined the file, every type is asked
            // as a new instance, including the one already tried.
            if (document == null)
            {
                document = this.FromDocuments(file);
            }

            return document;
        }

        internal ObbevikDocument FromDocuments(string file)
        {
            ObbevikDocument document = null;
            object result;
            // Types are asked in collection order, and each gets a fresh instance. The first type
            // that accepts the file wins, so later types are never created.
            foreach (TypeInformation documentAttribute in this.DocumentAttributes)
            {
                result = ZisApplication.Current.AssemblyAttributeReflector.InstanceFromTypeInformation(documentAttribute);
                document = this.QueryCapability(file, result); 
                if (document != null)
                {
                    break;
                }
            }

            return document;
        }

        internal ObbevikDocument FromExtension(string file)
        {
            string extension = Path.GetExtension(file);
            string[] attribute;
            object result;
            foreach (TypeInformation documentAttribute in this.DocumentAttributes)
            {
                // StringValue holds the type's extensions separated by '|', and each is compared
                // with Path.GetExtension, which includes the leading dot. With '.abc|.abd', a file
                // 'x.abd' matches the second entry. The comparison is ordinal and case-sensitive,
                // so 'x.ABD' does not match.
                attribute = documentAttribute.StringValue.Split(new char[] { '|' });
                if (attribute != null)
                {
                    foreach (string fileExtension in attribute)
                    {
                        if (fileExtension == extension)
                        {
                            result = ZisApplication.Current.AssemblyAttributeReflector.InstanceFromTypeInformation(documentAttribute);
                            // The first matching type decides: its answer is returned even when it
                            // is null, and no other type with the same extension is tried here.
                            return this.QueryCapability(file, result);
                        }
                    }
                }
            }

            return null;
        }

        internal ObbevikDocument QueryCapability(string file, object obj)
        {
            // A type for which the reflector produced no instance counts as unable to open the
            // file.
            if (obj == null)
            {
                return null;
            }

            // An instance that is not a ObbevikDocument counts as unable to open the file.
            ObbevikDocument document = obj as ObbevikDocument;
            if (document != null)
            {
                if (document.QueryCapability(file))
                {
                    return document;
                }
            }

            return null;
        }
    }
}
