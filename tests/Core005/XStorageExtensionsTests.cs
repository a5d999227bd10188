using Xunit;
using Zenlelio.Micro;

namespace Tests.Core005
{
    /// <summary>
    /// A type read from storage falls back to the given default when its attribute or element is
    /// missing.
    /// </summary>
    public class XStorageExtensionsTests
    {
        [Fact]
        public void MissingTypeAttributeGivesTheDefault()
        {
            IXStorage st = XStorage.Parse("<Variable Name=\"a\" />");

            Assert.Equal(typeof(string), st.GetAttributeValueType("Type", typeof(string)));
        }

        [Fact]
        public void MissingTypeElementGivesTheDefault()
        {
            IXStorage st = XStorage.Parse("<Feature Name=\"a\"><IsUserDefined>true</IsUserDefined></Feature>");

            Assert.Equal(typeof(double), st.GetElementValueType("ReturnValueType", typeof(double)));
        }
    }
}
