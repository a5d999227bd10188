/*
 * Fuses images over time, reusing ContentFusion with its third dimension fixed to T and its
 * alignment option relabelled as time alignment. UpdateMetadata runs the base update and then
 * checks the monitored bounds. A multi-dimensional image that is not a time lapse gets a warning.
 * PreExecuteOverride rejects any processing dimension other than T or the zero value.
 */
namespace Zenlelio.Micro.Processing
{
    using Imaging;
    using Imaging.Primitives;
    using Zenlelio.Micro.Reflection;
    using Zenlelio.Micro.Diagnostics;

    using Zenlelio.Micro.Processing.Primitives;


    [Function("ExtendedTime", "Performs channel fusion.")]
    internal class ExtendedTime : ContentFusion
    {
        public ExtendedTime()
        {
            Metadata[nameof(Dimension3rd)].ShowAll = ShowAllMode.ShowAlways;
            Metadata[nameof(StackAlignment)].Text = Localizer.Instance.GetString("StackAlignment", "Time alignment");
            Dimension3rd = ThirdProcessingDimension.T;
        }

        public override void UpdateMetadata()
        {
            base.UpdateMetadata();
            UpdateUi();
        }

        protected override void PreExecuteOverride()
        {
            base.PreExecuteOverride();

            // The check runs after the base pre-execution, so it tests the processing dimension as
            // set there.
            if (this.ProcessingDimension != ImageDimension.T && this.ProcessingDimension != 0)
            {
                throw ProcessingExceptionHelper.WrongInputSize(this.ToString(), ImageDimension.T, 1, "> 1", 0);
            }
        }   

        private void UpdateUi()
        {
            if (MonitoredBounds != null)
            {
                // Images with two or fewer dimensions pass silently. For a non-time-lapse stack,
                // the warning is logged and Dimension3rd is left as it is.
                if (!MonitoredBounds.IsTimeLapse && MonitoredBounds.Dimensionality > 2)
                {
                    LocalEventLog.Instance.Add(new UserInformation(UserInformationType.Warning, "Image is not time lapse!"));
                    return;
                }

                if (MonitoredBounds.IsTimeLapse)
                {
                    Dimension3rd = ThirdProcessingDimension.T;
                }
            }
        }
    }
}
