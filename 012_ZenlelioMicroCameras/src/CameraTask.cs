/*
 * A camera command queued on a camera's task queue. Its Operation is the command's index in the
 * camera's command list (NullTask for an unknown command). A continuous task (live) runs step by
 * step through the states Starting, Running, Finishing and Stopped. Completing or failing the task
 * signals ReadyEvent, which releases callers that wait for it (ExecuteCommand, initialization).
 */
namespace Zenlelio.Micro.Cameras
{
    /// <summary>
    /// Task of a camera's tasking engine.
    /// </summary>
    public class CameraTask : Task
    {
        /// <summary>
        /// Operation of a task whose command the camera does not know.
        /// </summary>
        public const int NullTask = -1;

        /// <summary>
        /// Text of the task event raised when the task failed.
        /// </summary>
        public const string Error = "Error";

        private volatile bool isRunning;

        public CameraTask()
            : this(false)
        {
        }

        public CameraTask(bool isContinuous)
        {
            this.IsContinuous = isContinuous;
            this.CState = isContinuous ? ContinuousState.Starting : ContinuousState.Stopped;
        }

        /// <summary>
        /// Steps of a continuous task.
        /// </summary>
        public enum ContinuousState
        {
            Stopped,
            Starting,
            Running,
            Finishing,
        }

        /// <summary>
        /// Whether the task runs until it is stopped (live) rather than once.
        /// </summary>
        public bool IsContinuous { get; private set; }

        /// <summary>
        /// Set on a continuous task that was stopped for an interrupting task: the camera starts it again once the
        /// queue is empty.
        /// </summary>
        public bool Restart { get; set; }

        /// <summary>
        /// Step of a continuous task.
        /// </summary>
        public ContinuousState CState { get; set; }

        /// <summary>
        /// True while the camera performs the task's command.
        /// </summary>
        public bool IsRunning
        {
            get { return this.isRunning; }
            set { this.isRunning = value; }
        }

        /// <summary>
        /// Any command index of the camera, or NullTask.
        /// </summary>
        public override bool IsValidOperation(int operation)
        {
            return operation >= NullTask;
        }

        /// <summary>
        /// Reports the task as done and releases whoever waits for it.
        /// </summary>
        public void RaiseCameraTaskCompletedEvent()
        {
            this.RaiseCompletedEvent();
            this.ReadyEvent.Set();
        }

        /// <summary>
        /// Reports the task as failed (its ErrorData holds why) and releases whoever waits for it.
        /// </summary>
        public void RaiseCameraTaskErrorEvent()
        {
            this.OnTaskEvent(new TaskEventArgs(this, Error));
            this.ReadyEvent.Set();
        }
    }
}
