using System;
using System.IO;
using Xunit;
using Zenlelio.Micro.Analyzing.Script;

namespace Tests.ProcessingFunctions
{
    /// <summary>
    /// Analysis scripts are .py documents whose text is a hidden part and a public part around a
    /// marker line; saving and opening go through the document framework.
    /// </summary>
    public class PythonScriptDocumentTests
    {
        [Fact]
        public void AScriptSavedAsPyOpensAgainWithItsHiddenAndPublicParts()
        {
            string file = Path.Combine(Path.GetTempPath(), "p8-" + Guid.NewGuid().ToString("N") + ".py");
            try
            {
                var script = new PythonScript { TextHidden = "import math", TextPublic = "r = math.sqrt(2)" };
                script.SaveAs(file);

                var loaded = new PythonScript();
                loaded.Open(file);

                Assert.Equal("import math", loaded.TextHidden);
                Assert.Equal("r = math.sqrt(2)", loaded.TextPublic);
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void ALaterMarkerLineStaysInThePublicPart()
        {
            var script = new PythonScript();
            script.Text = "import math\r\n## public section\r\na = 1\r\n## public section\r\nb = 2";

            Assert.Equal("import math", script.TextHidden);
            Assert.Equal("a = 1\r\n## public section\r\nb = 2", script.TextPublic);
        }
    }
}
