using Xunit;
using Zenlelio.Micro;
using Zenlelio.Micro.Document;

namespace Tests.Core005
{
    /// <summary>
    /// A scaling saved to XML and loaded back keeps its creation time.
    /// </summary>
    public class ScalingTests
    {
        [Fact]
        public void CreationTimeSurvivesSaveAndLoad()
        {
            var scaling = new Scaling();
            var st = new XStorage("Scaling");
            scaling.SaveToXml(st);

            var loaded = new Scaling();
            loaded.LoadFromXml(XStorage.Parse(st.Xml));

            Assert.Equal(scaling.CreationDateTime.ToUniversalTime(), loaded.CreationDateTime.ToUniversalTime());
        }
    }
}
