/*
 * Loads a scan profile from storage whose common data holds only a description and expects that to
 * throw, then loads empty storage into the same profile, which must succeed.
 */
using System;
using Xunit;
using Zenlelio.Micro;
using Zenlelio.Micro.Acquisition;

namespace Tests.Acquisition
{
    /// <summary>
    /// A scan profile loaded from its stored settings.
    /// </summary>
    public class ScanProfileTests
    {
        [Fact]
        public void AProfileStaysLoadableAfterALoadThatFailed()
        {
            IXPersistable profile = new ScanProfile();
            var bad = new XStorage("ScanProfile");
            // A common-data element with only a Description makes the load throw.
            bad.AddElement("ScanProfileCommonData").AddElementValue("Description", "x");
            Assert.ThrowsAny<Exception>(() => profile.LoadFromXml(bad));

            profile.LoadFromXml(new XStorage("ScanProfile"));
        }
    }
}
