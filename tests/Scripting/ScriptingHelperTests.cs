using System.Reflection;
using System.Threading;
using Xunit;
using Zenlelio.Micro.Scripting.Core;

namespace Tests.Scripting
{
    /// <summary>
    /// A script waits until a device it has moved signals that it is done.
    /// </summary>
    public class ScriptingHelperTests
    {
        // The device is done before the wait begins, as after a zero-distance move.
        [Fact]
        public void ASignalGivenBeforeTheWaitEndsItAsDone()
        {
            var finished = new ManualResetEvent(true);
            MethodInfo wait = typeof(ZenDevicesCore).Assembly.GetType("Zenlelio.Micro.Helper.ScriptingHelper")
                .GetMethod("WaitOnFinished", BindingFlags.Static | BindingFlags.NonPublic);

            Assert.True((bool)wait.Invoke(null, new object[] { 1, finished, null }));
        }
    }
}
