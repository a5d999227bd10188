/*
 * Answers the "ImageDocumentWindow" instance type with a new image document instead of a window.
 * CreateInstance sets the AIMImage of the provider's UI service to null, then opens a fresh
 * document and sets its type to "Image". It uses the provider as the document's data context and
 * adds the document to the application's list before returning it.
 */
namespace Zenlelio.Micro.AIM;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

using Zenlelio.Micro.App;
using Zenlelio.Micro.Interface;
using Zenlelio.Micro.UI.Service;
using Zenlelio.Micro.Document;

class ZisUiImageDocumentWindowCreator : IZisWindowCreator
{
    #region IZisWindowCreator Members

    private string instanceType = "ImageDocumentWindow";
    public string InstanceType
    {
        get { return instanceType; }
        set { instanceType = value; }
    }

    public object  CreateInstance(DataSourceProvider dataSourceProvider)
    {
        object image = null;
        ObbevikDocument doc = null;

        // The provider must be an ObjectDataProvider wrapping a ZisUIServiceInstance, or the
        // following lines throw.
        ObjectDataProvider odp = dataSourceProvider as ObjectDataProvider;
        ZisUIServiceInstance uiService = odp.ObjectInstance as ZisUIServiceInstance;
        uiService.AIMImage = image;

        doc = new ObbevikDocument();
        doc.Open("", false);
        doc.DocumentType = "Image";
        doc.DataContext = dataSourceProvider;
        
        ZisApplication.Current.Documents.Add(doc);

        return doc;
    }

    #endregion
}
