/*
 * Builds a Euclidean distance map through an EuclideanDistanceExecuter that lives only for one
 * run. PreExecuteOverride validates the images, creates the executer and shapes the output as a
 * copy of the input with its own metadata. ExecuteCore then runs the executer, and
 * PostExecuteOverride cleans it up, drops it and recomputes each output channel's display range.
 * ExecuteCore dereferences the executer without a check, so it relies on PreExecuteOverride having
 * run first. GetProgressInfo reports the executer's progress while it exists and otherwise falls
 * back to the base result.
 */
using Zenlelio.Micro;
using CyriTix;
using CyriTix.View;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Processing
{
    [ImageProcessing(1, 1, AffectedImageParts.Pixels, SupportedImageTypes = SupportedImageTypes.Unspecified, CanProcessMultiBlockImages = true, CanProcessInPlace = false)]
    public class Distance : FunctionBase
    {
        /// <summary>
        /// Non-null only from PreExecuteOverride until PostExecuteOverride clears it.
        /// </summary>
        private EuclideanDistanceExecuter executer;


        [FunctionProperty(FunctionPropertyCategories.PrimaryInputImage)]
        public IImage Input
        {
            get;
            set;
        }


        [FunctionProperty(FunctionPropertyCategories.PrimaryOutputImage)]
        public IImage Output
        {
            get;
            set;
        }

        public override ProgressInfo GetProgressInfo()
        {
            ProgressInfo baseInfo = base.GetProgressInfo();
            // Reading the field once into a local means the null check and the GetProgress call
            // use the same reference, even if PostExecuteOverride clears the field in between.
            EuclideanDistanceExecuter progressReporter = this.executer;
            if (progressReporter == null)
                return baseInfo;

            double progress = progressReporter.GetProgress();
            // Only the progress value is replaced; the message, start time, remaining time and
            // last error come from the base info unchanged.
            return new ProgressInfo(progress, baseInfo.Message, baseInfo.TimeStarted, baseInfo.ExpectedRemainingTime, baseInfo.LastError);
        }

        public void InitializeOutputDocuments()
        {
            ImageDocument output = Output as ImageDocument;
            ImageDocument input = Input as ImageDocument;
            if (input == null)
            {
                throw new ImageProcessingInputException(0, base.Name, "Input is not set or not an ImageDocument.", null, null);
            }
            if (output == null)
            {
                throw new ImageProcessingOutputException(0, base.Name, "Output is not set or not an ImageDocument.", null, null);
            }
            output.InitializeFrom(input);
            // The output receives a clone of the input metadata rather than the same metadata
            // object.
            output.SetMetadata(input.Metadata.Clone());
        }

        protected override void ExecuteCore()
        {
            this.executer.Execute();
        }

        protected override void PostExecuteOverride()
        {
            this.executer.Cleanup();
            this.executer = null;
            ResetDisplaySetting();
        }

        private void ResetDisplaySetting()
        {
            // Count is re-read on every pass, and each channel gets an accessor starting at
            // channel index i, so SetMinMax bases its range on the finished output data for that
            // channel.
            for (int i = 0; i < Output.GetMetadata().DisplaySetting.Channels.Count; i++)
            {
                ChannelSetting channelSetting = Output.GetMetadata().DisplaySetting.Channels[i];
                ImageAccessor accessor = Output.CreateAccessor(new SubsetBounds
                {
                     StartC = i
                });
                channelSetting.SetCurrentImageAccessor(accessor);
                channelSetting.SetMinMax();
            }
        }

        protected override void PreExecuteOverride()
        {
            // Validation runs before the executer exists, so a failed check leaves the field null.
            ImageProcessingFunction.DataCheck.GetClassChecks(this).CheckData(this, new IImage[]
            {
                Input
            }, new IImage[]
            {
                Output
            });
            this.executer = new EuclideanDistanceExecuter(this);
            this.InitializeOutputDocuments();
        }

    }
}//namespace Zenlelio.Micro.Processing
