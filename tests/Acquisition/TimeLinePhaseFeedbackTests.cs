using System;
using System.Globalization;
using System.Threading;
using Xunit;
using Zenlelio.Micro.Acquisition;

namespace Tests.Acquisition
{
    /// <summary>
    /// The phase feedback that an experiment sends as a marker: its XML text gives back the same
    /// action time on a machine whose dates put the day first.
    /// </summary>
    public class TimeLinePhaseFeedbackTests
    {
        [Fact]
        public void ActionTimeComesBackUnchangedWhereDatesPutTheDayFirst()
        {
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo("en-GB");
            try
            {
                var feedback = new TimeLinePhaseFeedback { Name = "Phase 1", ActionTime = new DateTime(2026, 5, 12, 10, 30, 0) };

                string xml = TimeLinePhaseFeedback.ConvertTimeLinePhaseFeedbackToXml(feedback);
                TimeLinePhaseFeedback read = TimeLinePhaseFeedback.GetTimeLinePhaseFeedbackFrom(xml);

                Assert.Equal(feedback.ActionTime, read.ActionTime);
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }
    }
}
