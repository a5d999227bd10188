using Xunit;
using Zenlelio.Micro.Core;
using Zenlelio.Micro.Utilities;

namespace Tests.UIFramework
{
    /// <summary>
    /// The application opens its windows and views from sources "library;type" (ZisApplicationContext.ShowWindow
    /// creates "Zenlelio.Micro.Controls;Zenlelio.Micro.Controls.WindowFrame"); the libraries named there are now one.
    /// </summary>
    public class ViewFromSourceTests
    {
        [Fact]
        public void ATypeNamedWithItsFormerLibraryIsCreatedFromTheSuiteLibrary()
        {
            object created = Helpers.ObjectFromSource("Zenlelio.Micro.Controls;Zenlelio.Micro.Core.ObjectList");

            Assert.IsType<ObjectList>(created);
        }

        [Fact]
        public void ASourceWithoutALibraryOrWithAnUnknownTypeCreatesNothing()
        {
            Assert.Null(Helpers.ObjectFromSource("Zenlelio.Micro.Core.ObjectList"));
            Assert.Null(Helpers.ObjectFromSource("Zenlelio.Micro.Controls;Zenlelio.Micro.Controls.NoSuchWindow"));
        }
    }
}
