/*
 * Runs one camera snap while blocking the calling thread, keeping that thread's dispatcher
 * responsive and reporting progress along the way. AcquireSnap creates an acquisition function
 * from the camera, starts it asynchronously and polls every 30 ms. On each pass it forwards the
 * progress percentage to the callback and pumps dispatcher work, until the function's Completed
 * event sets the shared AutoResetEvent. CancelSnap may be called from another thread; it shares
 * the running flag with AcquireSnap under a lock, so a cancel reaches the function only between
 * start and finish. The callback receives either Error or Finished, and the image is handed out
 * only after full completion.
 */
namespace Zenlelio.Micro.Acquisition.Wizards
{
    using System;
    using System.Threading;
    using System.Windows.Threading;

    using Zenlelio.Micro;
    using Zenlelio.Micro.Devices.Cameras;
    using CyriTix;

    /// <summary>
    /// Manages snap taking of a camera for a wizard.
    /// </summary>
    public class DualCameraImageAcquisition
    {
        /// <summary>
        /// Inner thread synchronization.
        /// Initially unset.
        /// Set when snap has completed or when acquistion is cancelled.
        /// </summary>
        private AutoResetEvent snapCompletedEvent = new AutoResetEvent(false);

        /// <summary>
        /// Lock object synchronizing member variables
        /// <see cref="snapFunction"/>, and
        /// <see cref="isSnapAcquisitionRunning"/>
        /// </summary>
        private object lockObject = new object();

        /// <summary>
        /// Camera device variable.
        /// </summary>
        private Camera camera1;

        /// <summary>
        /// Keep reference to snap function used.
        /// </summary>
        private CameraFunction snapFunction = null;

        /// <summary>
        /// Try to prevent canceling the snap function if not running.
        /// Synchronization done by the
        /// <see cref="lockObject"/> object by lock statements.
        /// </summary>
        private bool isSnapAcquisitionRunning = false;

        /// <summary>
        /// Initializes a new instance of the
        /// <see cref="DualCameraImageAcquisition"/> class.
        /// </summary>
        /// <param name="cameraDevice">
        /// Camera used for the acquisition.
        /// </param>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="cameraDevice"/> is null.
        /// </exception>
        public DualCameraImageAcquisition(Camera cameraDevice)
        {
            // The field is assigned before the check, but the exception still stops construction,
            // so no instance ever holds a null camera.
            this.camera1 = cameraDevice;
            if (this.camera1 == null)
            {
                // Bail out when null arguments are passed.
                throw new ArgumentNullException("cameraDevice");
            }
        }

        /// <summary>
        /// Start an image acquisition. Asynchronously execute a camera function to acquire
        /// the image, monitor progress and return acquired image when done.
        /// This method should be used in a Worker thread.
        /// </summary>
        /// <param name="callback">Callback to inform caller about the progress of the snap acquisition</param>
        /// <param name="acquiredImage">Result of acquisition. May be null in case of error or cancel.</param>
        /// <returns>Snap acuisition result.
        /// Indicates cancel and error through
        /// <see cref="Micro.CompletionStatus.CanceledByOperator"/> and
        /// <see cref="Micro.CompletionStatus.ErrorOccurred"/>, respectively.</returns>
        internal CompletionStatus AcquireSnap(IDualCameraAcquisitionCallback callback, out ImageDocument acquiredImage)
        {
            // Clears any signal left from an earlier snap so the wait loop below does not end at
            // once.
            this.snapCompletedEvent.Reset();
            acquiredImage = null;

            // From here on CancelSnap forwards a cancel request to the function instead of
            // ignoring it.
            lock (lockObject)
            {
                this.isSnapAcquisitionRunning = true;
            }

            // A new function is created for each snap, and the handler is attached before
            // ExecuteAsync so an early completion still sets the event.
            this.snapFunction = this.camera1.CreateAcquisitionFunction();
            this.snapFunction.Completed += this.CameraFunction_Completed;
            this.snapFunction.ExecuteAsync();

            // Polls instead of blocking: each pass waits 30 ms, reports progress, runs pending
            // dispatcher work, then checks the event without waiting. The body always runs at
            // least once, so even an instant snap sends one progress report.
            do
            {
                System.Threading.Thread.Sleep(30);
                callback.Progress(this.snapFunction.ProgressPercentage);
                DoEvents();
            }
            while (!snapCompletedEvent.WaitOne(0));

            // Detaching the handler stops this function from signalling the event during a later
            // snap.
            this.snapFunction.Completed -= this.CameraFunction_Completed;

            lock (lockObject)
            {
                this.isSnapAcquisitionRunning = false;
            }

            // Any status other than Normal, such as a cancel or an error, is passed back
            // unchanged, with the function's last error given to the callback and acquiredImage
            // left null.
            if (this.snapFunction.CompletionStatus != CompletionStatus.Normal)
            {
                // Report acquisition error or cancel.
                callback.Error(this.snapFunction.LastError);
                return this.snapFunction.CompletionStatus;
            }

            callback.Finished();
            acquiredImage = this.snapFunction.SnapImageDocument;

            // A function that completed without an image document is reported as Error, although
            // Finished has already been sent to the callback.
            if (acquiredImage != null)
            {
                return CompletionStatus.Normal;
            }
            else
            {
                return CompletionStatus.ErrorOccurred;
            }
        }

        /// <summary>
        /// Request canceling.
        /// </summary>
        internal void CancelSnap()
        {
            // The lock makes the check and the cancel call atomic against AcquireSnap clearing the
            // flag, so a cancel that arrives after the loop has ended is ignored.
            lock (lockObject)
            {
                if (this.isSnapAcquisitionRunning)
                {
                    // Cancel only if running.
                    this.snapFunction.Cancel();
                }
            }
        }

        /// <summary>
        /// Camera function completed evemt handler.
        /// </summary>
        /// <param name="sender">Event trigger.</param>
        /// <param name="e">
        /// <see cref="FunctionCompletedEventArgs"/> completed event argument.
        /// </param>
        private void CameraFunction_Completed(object sender, EventArgs e)
        {
            // Runs on whatever thread raises Completed; it only sets the event, and the polling
            // loop notices it on its next pass.
            this.snapCompletedEvent.Set();
        }

        /// <summary>
        /// Give Window a chance to do its pending tasks like
        /// event handling.
        /// </summary>
        private void DoEvents()
        {
            // Queues a Background-priority callback that ends the nested frame, then pushes the
            // frame; work of higher priority already waiting on this thread's dispatcher, such as
            // input and rendering, runs before PushFrame returns.
            DispatcherFrame frame = new DispatcherFrame();
            Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background, new SendOrPostCallback(DoEventHandler), frame);
            Dispatcher.PushFrame(frame);
        }

        /// <summary>
        /// Let dispatcher stop on a frame.
        /// </summary>
        /// <param name="arg">frame object to be handled</param>
        private void DoEventHandler(object arg)
        {
            var frame = arg as DispatcherFrame;
            // Setting Continue to false makes PushFrame return once this callback has run.
            frame.Continue = false; // stops the frame
        }
    }
}
