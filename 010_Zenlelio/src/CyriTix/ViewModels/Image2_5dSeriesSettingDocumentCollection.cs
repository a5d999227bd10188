using Zenlelio.Micro.Reflection;

namespace CyriTix.ViewModels
{
    /// <summary>
    /// 	Implements a collection containing <see
    /// 	cref = "Image2_5dSeriesSettingDocument" /> instances.
    /// </summary>
    [PlugIn(typeof(Zenlelio.Micro.Document.IDocumentCollection))]
    public class Image2_5dSeriesSettingDocumentCollection : Image2_5dDocumentCollection<Image2_5dSeriesSettingDocument>
    {
        /// <summary>
        /// 	Name of the sub folder that contains 
        /// 	render tasks.
        /// </summary>
        public static readonly string SubFolder = "2_5d render settings";

        /// <summary>
        /// 	Creates a new instance of 
        /// 	<see 
        /// 		cref = "Image2_5dSeriesSettingDocumentCollection" />
        /// 	.
        /// </summary>
        public Image2_5dSeriesSettingDocumentCollection()
            : base("Render setting 2_5D", SubFolder)
        {
        }
    }
}
