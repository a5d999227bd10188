using Xunit;
using Zenlelio.Micro.Acquisition;

namespace Tests.Acquisition
{
    /// <summary>
    /// A scanner tray whose slide list has not been shown yet.
    /// </summary>
    public class TrayItemTests
    {
        [Fact]
        public void SelectingAllSlidesOfANewTrayLeavesItsEmptySlideList()
        {
            var tray = new TrayItem("Tray 1", 1);

            tray.SelectAllSlides4Processing(true);

            Assert.Empty(tray.SlideItems);
        }
    }
}
