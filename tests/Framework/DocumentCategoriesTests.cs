using Xunit;
using Zenlelio.Micro.Document;
using Zenlelio.Micro.Reflection;

namespace Tests.Framework
{
    [PlugIn(typeof(IDocumentCollection), RegisterManually = true)]
    public class DocumentCategoriesTestCollection : DocumentCollection<DocumentBase>
    {
        public DocumentCategoriesTestCollection()
            : base("DocumentCategoriesTest")
        {
        }
    }

    /// <summary>
    /// The document categories the screens look up by name (hardware settings, experiments, sample
    /// holder templates ...) are the collections registered as plug-ins of IDocumentCollection: the
    /// application's document service starts with one of each.
    /// </summary>
    public class DocumentCategoriesTests
    {
        [Fact]
        public void ACollectionRegisteredAsPlugInIsFoundByItsCategory()
        {
            AssemblyAttributeReflector.Instance.RegisterPlugInType(typeof(DocumentCategoriesTestCollection));

            var categories = new DocumentCollectionSet();

            Assert.IsType<DocumentCategoriesTestCollection>(categories["documentcategoriestest"]);
            Assert.Null(categories["NoSuchCategory"]);
        }
    }
}
