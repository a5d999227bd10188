using Xunit;
using Zenlelio.Micro.Devices;

namespace Tests.Devices
{
    public class HardwareAllocatorTests
    {
        // A context that takes the hardware back and then releases it is not brought back later:
        // after A hands over to B, takes it back and releases it, B gets the hardware, and
        // releasing B leaves A inactive.
        [Fact]
        public void AReleasedContextIsNotReactivatedWhenTheNextOneIsReleased()
        {
            var allocator = HardwareAllocator.Instance;
            var a = new HardwareContext(false, null);
            var b = new HardwareContext(false, null);
            try
            {
                Assert.True(allocator.Activate(a));
                Assert.True(allocator.Activate(b));
                Assert.True(allocator.Activate(a));

                allocator.Release(a);
                Assert.True(b.Active);

                allocator.Release(b);
                Assert.False(a.Active);
            }
            finally
            {
                b.Dispose();
                a.Dispose();
            }
        }
    }
}
