using Xunit;
using Zenlelio.Micro;

namespace Tests.Core005
{
    /// <summary>
    /// The completed handle of a function's job control, as the scripting waits read it.
    /// </summary>
    public class JobControlTests
    {
        [Fact]
        public void CompletedHandleReadAfterTheRunIsSet()
        {
            var function = new JobControlTokenTests.Work();
            function.Execute();

            Assert.True(((IGetJobHandles)function).GetIsCompleteHandle().WaitOne(0));
        }
    }
}
