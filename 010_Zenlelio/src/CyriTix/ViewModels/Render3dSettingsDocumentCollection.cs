/*
 * Lists render settings documents from the 3D render settings subfolder and makes sure a document
 * named Default exists after every refresh.
 */
namespace CyriTix.ViewModels
{
    using System;
    using System.IO;
    using System.Linq;

    using Zenlelio.Micro;
    using Zenlelio.Micro.Application;

    [Zenlelio.Micro.Reflection.PlugIn(typeof(Zenlelio.Micro.Document.IDocumentCollection))]
    public class Render3dSettingsDocumentCollection : Render3dDocumentCollection<Render3dSettingsDocument>
    {
        public static readonly string SubFolder = "3D render settings";

        public Render3dSettingsDocumentCollection()
            : base(Render3dSettingsDocument.DocumentTypeName, SubFolder)
        {
        }

        protected override string FileExtension
        {
            get
            {
                return Render3dSettingsDocument.DefaultFileExtension;
            }
        }

        public override void Refresh()
        {
            base.Refresh();

            // Matches the file name without its extension and ignoring case, so default.cz3dr
            // counts as well. When none is found, new default settings are saved as Default plus
            // the extension in the folder that base.Refresh has already created, and the document
            // is added. If saving or adding throws, the document is disposed and the error passed
            // on.
            if (this.FirstOrDefault(doc => string.Equals("Default", Path.GetFileNameWithoutExtension(doc.FileName),
                                                          StringComparison.OrdinalIgnoreCase)) == null)
            {
                var settings = new Render3dSettings();
                var doc = new Render3dSettingsDocument(settings);
                try
                {
                    doc.SaveAs(Path.Combine(this.Folder, "Default" + this.FileExtension));
                    this.Add(doc);
                }
                catch
                {
                    doc.Dispose();
                    throw;
                }
            }
        }
    }
}
