/*
 * Stores a render settings object as an XML document with its own type name and extension. A
 * static import returns null instead of a document when reading fails.
 */
namespace CyriTix.ViewModels
{
    using Zenlelio.Micro.Document;
    using Zenlelio.Micro.Reflection;

    public class Render3dSettingsDocument : XmlSerializableDocument<Render3dSettings>
    {
        public const string DocumentTypeName = "Render setting";
        public const string DefaultFileExtension = ".cz3dr";

        public Render3dSettingsDocument()
            : base(DocumentTypeName)
        {
        }

        public Render3dSettingsDocument(Render3dSettings setting)
            : base(DocumentTypeName, setting)
        {
        }

        public override string FileExtension
        {
            get
            {
                return DefaultFileExtension;
            }
        }

        [CanBeNull]
        public static Render3dSettingsDocument Import([NotNull] string targetPath)
        {
            // On a false result or an exception, the new document is disposed before null is
            // returned or the exception is rethrown.
            var doc = new Render3dSettingsDocument();
            try
            {
                if (!doc.ImportCore(targetPath))
                {
                    doc.Dispose();
                    doc = null;
                }

                return doc;
            }
            catch
            {
                if(doc!=null)
                    doc.Dispose();

                throw;
            }
        }
    }
}
