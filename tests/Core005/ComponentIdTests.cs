using System.Collections.Generic;
using Xunit;
using Zenlelio.Micro;

namespace Tests.Core005
{
    /// <summary>
    /// Ids that == calls equal are found as the same key.
    /// </summary>
    public class ComponentIdTests
    {
        [Fact]
        public void IdWithoutSecondaryIsFoundAsTheParsedId()
        {
            var ids = new HashSet<ComponentId> { new ComponentId("Camera", null) };

            Assert.Contains(ComponentId.FromString("Camera"), ids);
        }
    }
}
