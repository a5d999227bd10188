/*
 * Input of a camera task: the camera's parameters when the task was queued (BasicParameters) and
 * the parameters given with the command. The task runs with both merged, the command's values
 * winning. The image stream that the task's images go to is named by the merged CameraImageStreamId.
 */
namespace Zenlelio.Micro.Cameras
{
    /// <summary>
    /// Parameters that a camera task runs with.
    /// </summary>
    public class CameraTaskInputData
    {
        public CameraTaskInputData(CameraParameterCollection basicParameters, CameraParameterCollection commandParameters)
        {
            this.BasicParameters = basicParameters ?? new CameraParameterCollection();
            this.CommandParameters = commandParameters ?? new CameraParameterCollection();
            this.MergeParameters();
        }

        /// <summary>
        /// Camera parameters that the command's parameters are applied to.
        /// </summary>
        public CameraParameterCollection BasicParameters { get; set; }

        /// <summary>
        /// Parameters given with the command.
        /// </summary>
        public CameraParameterCollection CommandParameters { get; private set; }

        /// <summary>
        /// The basic parameters with the command's parameters merged into them.
        /// </summary>
        public CameraParameterCollection MergedParameters { get; private set; }

        /// <summary>
        /// Data that the caller passed with the command.
        /// </summary>
        public object UserData { get; set; }

        /// <summary>
        /// Pool stream that the task's images are pushed to.
        /// </summary>
        public int CameraImageStreamId
        {
            get { return this.MergedParameters.CameraImageStreamId; }
        }

        /// <summary>
        /// Builds the merged parameters again from the basic and the command parameters.
        /// </summary>
        public void MergeParameters()
        {
            CameraParameterCollection merged = this.BasicParameters.Clone();
            merged.MergeParameters(this.CommandParameters);
            this.MergedParameters = merged;
        }
    }
}
