/*
 * Wraps a single 2.5D rendering setting as a document whose files use the ".xml" extension. Import
 * offers the shared open dialog and returns the loaded document, or null when nothing was
 * imported.
 */
using Zenlelio.Micro.Document;
using Zenlelio.Micro.Resources;

namespace CyriTix.ViewModels
{
    /// <summary>
    /// 	Implements a document that contains a <see cref = "Image2_5dSeriesSetting" />.
    /// </summary>
    public class Image2_5dSeriesSettingDocument : XmlSerializableDocument<Image2_5dSeriesSetting>
    {
        /// <summary>
        /// 	The name of the render seting document type.
        /// </summary>
        public const string DocumentTypeName = "Render setting 2_5D";

        /// <summary>
        /// 	The default file extension used by 
        /// 	<see 
        /// 		cref = "Image2_5dSeriesSettingDocument" />
        /// 	 instances.
        /// </summary>
        public const string DefaultFileExtension = ".xml";

        /// <summary>
        /// 	Initializes a new instance of the
        /// 	<see 
        /// 		cref = "Image2_5dSeriesSettingDocument" />
        /// 	 class.
        /// </summary>
        public Image2_5dSeriesSettingDocument()
            : base(DocumentTypeName)
        {
        }

        /// <summary>
        /// 	Initializes a new instance of the <see 
        /// 		cref = "Image2_5dSeriesSettingDocument" />
        /// 	 class.
        /// </summary>
        /// <param name = "setting">
        /// 	The sequence setting.
        /// </param>
        public Image2_5dSeriesSettingDocument(Image2_5dSeriesSetting setting)
            : base("Render setting 2_5D", setting)
        {
        }

        /// <summary>
        /// 	Gets the default file extension.
        /// </summary>
        /// <value>
        /// 	The default file extension.
        /// </value> 
        public override string FileExtension
        {
            // Used by the base class when trimming DisplayName, checking save-as names and
            // building the import and export dialog filters.
            get { return DefaultFileExtension; }
        }

        /// <summary>
        /// 	Imports a sequence setting from the specified path.
        /// </summary>
        /// <param name = "targetPath">
        /// 	The target path to save the setting object.
        /// </param>
        /// <returns>
        /// 	The sequence setting if import has been successful, otherwise <c>null</c>.
        /// </returns>
        public static Image2_5dSeriesSettingDocument Import(string targetPath)
        {
            // The new, empty document is returned only if ImportCore reports success. That happens
            // after the chosen file has been copied to targetPath and opened, or opened in place
            // when targetPath is null.
            var doc = new Image2_5dSeriesSettingDocument();
            if (!doc.ImportCore(targetPath))
            {
                return null;
            }
            return doc;
        }
    }
}
