using System.Globalization;
using System.Threading;
using Xunit;
using Zenlelio.Micro.Acquisition;
using Zenlelio.Micro.Acquisition.ViewModels;

namespace Tests.Acquisition017
{
    public class FocusPointStrategyHelperTests
    {
        // A NaN centre-area fraction is replaced by 0 also under a culture that writes NaN in its own words.
        [Fact]
        public void NaNFractionIsReplacedUnderAnyCulture()
        {
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo("ru-RU");
            try
            {
                var helper = new FocusPointStrategyHelper(FocusPointStrategyTypes.CenterArea);
                helper.FocusPointStrategyParameter = double.NaN;

                Assert.Equal(0, helper.FocusPointStrategyParameter);
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }
    }
}
