/*
 * Saves a skipped result to XML, loads it into a fresh TestResult, verifies it, and checks that it
 * is still Skipped.
 */
using Xunit;
using Zenlelio.Micro;
using Zenlelio.Micro.Diagnostics;

namespace Tests.Core005
{
    /// <summary>
    /// Test results are stored as XML and verified after loading.
    /// </summary>
    public class TestResultTests
    {
        [Fact]
        public void ASkippedResultStaysSkippedAfterSavingLoadingAndVerifying()
        {
            var skipped = new TestResult("Camera") { Result = TestResult.ResultCode.Skipped };
            var st = new XStorage("TestResult");
            skipped.SaveToXml(st);

            var loaded = new TestResult();
            loaded.LoadFromXml(XStorage.Parse(st.Xml));
            // Verify runs on the loaded copy, and the assertion shows it leaves a Skipped result
            // unchanged.
            loaded.Verify();

            Assert.Equal(TestResult.ResultCode.Skipped, loaded.Result);
        }
    }
}
