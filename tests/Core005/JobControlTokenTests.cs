using Xunit;
using Zenlelio.Micro;
using Zenlelio.Micro.Jobs;

namespace Tests.Core005
{
    /// <summary>
    /// A function runs on the None token, as a sub-function gets it from a parent run on plain tokens.
    /// </summary>
    public class JobControlTokenTests
    {
        internal class Work : FunctionBase2
        {
            public bool Ran;

            protected override void ExecuteCore()
            {
                this.Ran = true;
            }
        }

        [Fact]
        public void FunctionRunsOnTheNoneToken()
        {
            var function = new Work();
            function.Execute(JobControlToken.None);

            Assert.True(function.Ran);
            Assert.Null(function.JobControl.LastError);
        }
    }
}
