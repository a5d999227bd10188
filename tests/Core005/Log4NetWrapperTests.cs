using Xunit;
using Zenlelio.Micro.Diagnostics;

namespace Tests.Core005
{
    /// <summary>
    /// The wrapped logger mirrors errors into the local event log.
    /// </summary>
    public class Log4NetWrapperTests
    {
        [Fact]
        public void AnErrorWithoutMessageIsLoggedWithoutThrowing()
        {
            ILog2 log = Log4NetWrapper.GetLogger(typeof(Log4NetWrapperTests));

            Assert.Null(Record.Exception(() => log.Error(null)));
        }
    }
}
