/*
 * Times two discrete moves, "1" to "12" and "11" to "2", whose names joined without a separator
 * both read "112". It then saves the estimator to XStorage and reads back each route's From and
 * To. Two separate estimates show that routes are kept by the pair of positions, not by joined
 * text.
 */
using System.Linq;
using Xunit;
using Zenlelio.Micro;
using Zenlelio.Micro.Hardware;

namespace Tests.Service
{
    /// <summary>
    /// The service learns how long a changer takes between two named positions, one estimate a route.
    /// </summary>
    public class TravelTimeEstimatorTests
    {
        [Fact]
        public void RoutesWhoseNamesJoinToTheSameTextKeepAnEstimateEach()
        {
            var estimator = new TravelTimeEstimator("Turret", "TurretTravelTimes", false);
            estimator.StartDiscrete("1");
            estimator.StopDiscrete("12");
            estimator.StartDiscrete("11");
            estimator.StopDiscrete("2");

            var st = new XStorage("TravelTimeEstimator");
            estimator.SaveToXml(st);

            // Joined with '>' here only so the expected array shows each route clearly.
            string[] routes = st.GetElement("DiscreteEstimatorCollection").GetElements("DiscreteEstimator")
                .Select(route => route.GetAttributeValue("From", string.Empty) + ">" + route.GetAttributeValue("To", string.Empty)).ToArray();
            Assert.Equal(new[] { "1>12", "11>2" }, routes);
        }
    }
}
