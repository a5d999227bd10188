using Xunit;
using Zenlelio.Micro.Analyzing.Script;

namespace Tests.ProcessingFunctions
{
    /// <summary>
    /// The measure feedback editor writes a changed assignment back into the script text with
    /// PythonScripter.SubstituteText.
    /// </summary>
    public class PythonScripterTests
    {
        [Fact]
        public void SubstitutingTheLastLineReplacesOnlyThatLine()
        {
            string text = PythonScripter.SubstituteText("a = 1\nb = 2", "b = 3", 0, 6);

            Assert.Equal("a = 1\nb = 3", text);
        }
    }
}
