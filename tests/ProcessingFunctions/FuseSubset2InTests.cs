using System;
using System.Reflection;
using Xunit;
using Zenlelio.Micro;
using Zenlelio.Micro.Processing;

namespace Tests.ProcessingFunctions
{
    /// <summary>
    /// FuseSubset2In first copies the target into Output, then fuses the subset into it.
    /// </summary>
    public class FuseSubset2InTests
    {
        [Fact]
        public void CancelDuringTheCopyStepCancelsTheCopy()
        {
            var function = new FuseSubset2In();
            var copy = (FunctionBase)typeof(FuseSubset2In).GetField("copy", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(function);

            // The function is cancelled while ExecuteCore waits for the copy step.
            function.Cancel();
            typeof(FuseSubset2In).GetMethod("WaitForCompletion", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(function, new object[] { copy });

            Assert.IsType<OperationCanceledException>(copy.LastError);
        }
    }
}
