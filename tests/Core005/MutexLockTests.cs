using System.Threading;
using Xunit;
using Zenlelio.Micro.Utilities;

namespace Tests.Core005
{
    /// <summary>
    /// A mutex left behind by a thread that ended while holding it is taken, and given back on dispose.
    /// </summary>
    public class MutexLockTests
    {
        [Fact]
        public void AbandonedMutexIsReleasedOnDispose()
        {
            using (var mutex = new Mutex(false))
            {
                var owner = new Thread(() => mutex.WaitOne());
                owner.Start();
                owner.Join();

                using (var mutexLock = new MutexLock(mutex, 1000, false))
                {
                    Assert.True(mutexLock.LockTaken);
                }

                bool takenByOther = false;
                var other = new Thread(() => takenByOther = mutex.WaitOne(0));
                other.Start();
                other.Join();
                Assert.True(takenByOther);
            }
        }
    }
}
