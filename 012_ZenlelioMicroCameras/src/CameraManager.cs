/*
 * Base class for camera managers. It hands out one shared driver per camera id and tracks how
 * often each id is requested. It also reports cameras that come or go as Connected/Disconnected
 * events. Subclasses supply CreateCameraCore and CameraIds. Changes are found in one of two ways:
 * a watchdog task that regularly compares CameraIds with a saved snapshot, or plug-and-play
 * notifications filtered by a predicate. GetCamera and ReleaseCamera lock on activeCameras. The
 * watchdog's reads of CameraIds are guarded by sourceCollectionLock and marked through
 * WasNotCalledByWatchDog.
 */
using Zenlelio.Micro;
using Zenlelio.Micro.Cameras;
using Zenlelio.Micro.Diagnostics;
using System;
using System.Collections.Generic;
using System.Diagnostics.Contracts;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Zenlelio.Micro.Cameras
{
    /// <summary>
    /// Base class for implementing camera managers
    /// </summary>
    public class CameraManager
    {
        /// <summary>
        /// One entry per opened camera id. GetNextCameraId and the plug-out check also read it.
        /// </summary>
        Dictionary<int, CameraInfo> activeCameras = new Dictionary<int, CameraInfo>();

        /// <summary>
        /// Snapshot of CameraIds that the watchdog compares against and updates as it raises
        /// events.
        /// </summary>
        IList<int> reference = new List<int>();
        /// <summary>
        /// Set to false only while the watchdog reads CameraIds, so CameraIds overrides can tell
        /// that call apart from ordinary calls.
        /// </summary>
        bool wasNotCalledByWatchDog = true;
        CancellationTokenSource cameraWatchTaskCancellationSource;
        System.Threading.Tasks.Task cameraWatchTask;
        /// <summary>
        /// Saved when the watchdog starts. A restart uses it to bound how long it waits for the old
        /// task to stop.
        /// </summary>
        TimeSpan cameraWatchTaskInterval;
        /// <summary>
        /// Accepts every device until StartHandlingPlugAndPlayEvents installs a predicate.
        /// </summary>
        Func<string, string, bool> isPlugNPlayDeviceHandledByThis = (name, deviceId) => { return true; };
        object sourceLock = new object();
        object sourceCollectionLock = new object();

        /// <summary>
        /// Destructor
        /// Checkes for active cameras after Camera Manager shut down and returns error
        /// if some cameras were not released.
        /// </summary>
        ~CameraManager()
        {
            // Runs only at finalization. A camera still counted as in use is logged rather than
            // released.
            foreach (int c in activeCameras.Keys)
            {
                if (activeCameras[c].RefCount != 0)
                {
                    log.ErrorFormat(@"~CameraManager() - Camera {0} has reference count {1}", activeCameras[c].Camera.UniqueName, activeCameras[c].RefCount);
                }
            }
            activeCameras.Clear();
        }
        #region Events

        /// <summary>
        /// This event will notify us if the Camera has been connected or disconnected
        /// </summary>
        public event EventHandler<CameraConnectionStateEventArgs> CameraConnectionStateChangedEvent;

        #endregion

        /// <summary>
        /// If coming from watchdog event
        /// </summary>
        public bool WasNotCalledByWatchDog
        {
            get
            {
                return wasNotCalledByWatchDog;
            }
            set
            {
                wasNotCalledByWatchDog = value;
            }
        }

        /// <summary>
        /// Gets the camera identifiers.
        /// </summary>
        public virtual List<int> CameraIds
        {
            get
            {
                return new List<int>();
            }
        }

        /// <summary>
        /// Gets the name of the camera.
        /// </summary>
        /// <value>
        /// The name of the camera.
        /// </value>
        public virtual string Name
        {
            get
            {
                return "CameraManager Name";
            }
        }

        /// <summary>
        /// Gets the description of the camera.
        /// </summary>
        /// <value>
        /// The description of the camera.
        /// </value>
        public virtual string Description
        {
            get
            {
                return "CameraManager Description";
            }
        }


        /// <summary>
        /// Gets the vendor version.
        /// </summary>
        public virtual string VendorVersion
        {
            get
            {
                return "CameraManager VendorVersion";
            }
        }

        /// <summary>
        /// Gets the license when this driver has a license.
        /// </summary>
        public virtual ZENLicenseID License
        {
            get
            {
                return ZENLicenseID.ConfocalAcquisition_0;
            }
        }

        /// <summary>
        /// Returns true if the camera watchdog currently is running.
        /// </summary>
        public bool IsCameraWatchdogRunning
        {
            get
            {
                if (cameraWatchTask == null)
                {
                    return false;
                }

                // Only the Running status counts. A task that has been created but not yet
                // scheduled reports false here.
                return cameraWatchTask.Status == System.Threading.Tasks.TaskStatus.Running;
            }
        }

        /// <summary>
        /// Gets the type of the camera.
        /// </summary>
        /// <param name="cameraId">The camera id.</param>
        /// <returns>Returns the type of the camera</returns>
        public virtual CameraType GetCameraType(int cameraId)
        {
            return CameraType.Normal;
        }

        /// <summary>
        /// Return the automatically generated camera name
        /// </summary>
        /// <returns>A unique camera name</returns>
        public virtual string ConfigurationName(int cameraId)
        {
            // Id 0 gets the bare manager name; other ids get their 1-based number, e.g. id 2 with
            // name "DS" gives "DS_3".
            if (cameraId == 0)
            {
                return string.Format("{0}", Name);
            }
            return string.Format("{0}_{1}", Name, cameraId + 1);
        }

        /// <summary>
        /// Open a camera for the camera id.
        /// </summary>
        /// <param name="cameraId">The camera identifier.</param>
        /// <returns>
        /// The new open camera
        /// </returns>
        public Camera GetCamera(int cameraId)
        {
            lock (activeCameras)
            {
                CameraInfo ci = new CameraInfo();
                // An existing entry returns the same driver instead of creating a second one for
                // that id.
                if (activeCameras.ContainsKey(cameraId))
                {
                    ci = activeCameras[cameraId];
                    ci.RefCount++;
                    activeCameras[cameraId] = ci;
                    Contract.Assert(ci.Camera != null);
                    if (Log4NetWrapperBase.IsFullLoggingLevelEnabled)
                    {
                        log.DebugFormat(@"{0}.GetCamera - returning active camera[{1}], {2} references", Name, cameraId, ci.RefCount);
                    }
                    return (ci.Camera);
                }

                Camera camera = CreateCameraCore(cameraId);

                // A null result is not stored, so a later call with the same id tries to create
                // the camera again.
                if (camera != null)
                {
                    ci.Camera = camera;
                    ci.RefCount = 1;
                    if (Log4NetWrapperBase.IsFullLoggingLevelEnabled)
                    {
                        log.DebugFormat(@"{0}.GetCamera - returning created camera[{1}], {2} references", Name, cameraId, ci.RefCount);
                    }
                    activeCameras.Add(cameraId, ci);
                }

                return camera;
            }
        }


        /// <summary>
        /// Release resources hold by the camera
        /// </summary>
        /// <param name="cameraId"></param>
        public void ReleaseCamera(int cameraId)
        {
            lock (activeCameras)
            {
                CameraInfo ci;

                // An unknown id is ignored. The entry stays in activeCameras, so GetCamera keeps
                // returning the same driver for that id.
                if (activeCameras.ContainsKey(cameraId))
                {
                    ci = activeCameras[cameraId];
                    ci.RefCount--;
                    activeCameras[cameraId] = ci;
                    if (Log4NetWrapperBase.IsFullLoggingLevelEnabled)
                    {
                        log.DebugFormat(@"{0}.ReleaseCamera - releasing camera[{1}], {2} references", Name, cameraId, ci.RefCount);
                    }
                }
            }
        }

        /// <summary>
        /// Initializes the camera hardware
        /// </summary>
        /// <returns></returns>
        public virtual bool Initialize()
        {
            return false;
        }

        /// <summary>
        /// Uninitializes the camera hardware
        /// </summary>
        public virtual void Uninitialize()
        {
            PlugNPlayDeviceLookout.Instance.DeviceConnectionChanged -= OnPlugAndPlayDeviceConnectionChanged;
        }

        /// <summary>
        /// Starts the camera watchdog.
        /// </summary>
        public void StartCameraWatchdog(TimeSpan interval)
        {
            // Restarting cancels the old task and polls every 100 ms. It gives up after twice the
            // old interval, e.g. 4 seconds for a 2-second interval, and then throws
            // TimeoutException.
            if (IsCameraWatchdogRunning)
            {
                StopCameraWatchdog();
                // Waiting for the watchdog task to gracefully end its work.
                // In case this should not happen an exception is thrown after a defined time.
                DateTime startedAt = DateTime.UtcNow;
                Func<bool> watchDogStopBlockingTimedOut = () =>
                {
                    return (DateTime.UtcNow - startedAt).TotalMilliseconds > cameraWatchTaskInterval.TotalMilliseconds * 2;
                };
                while (IsCameraWatchdogRunning)
                {
                    if (watchDogStopBlockingTimedOut())
                    {
                        throw new TimeoutException("Stopping previous watchdog timed out.");
                    }
                    Thread.Sleep(100);
                }
            }
            // Takes a copy, not the list itself, so the watchdog's Add/Remove on reference never
            // change the source list.
            reference = Clone(CameraIds);

            cameraWatchTaskCancellationSource = new CancellationTokenSource();
            // With no cameras at start, no task is created and the watchdog stays stopped.
            if (reference.Count > 0)
            {
                // The same token is passed to the task and to the loop. Cancelling before the task
                // starts skips it; cancelling later ends the loop at its next check.
                cameraWatchTask = System.Threading.Tasks.Task.Factory.StartNew(() => CameraWatchProc(cameraWatchTaskCancellationSource.Token, (int)interval.TotalMilliseconds), cameraWatchTaskCancellationSource.Token);
                cameraWatchTaskInterval = interval;
            }
        }

        /// <summary>
        /// Stops the camera watchdog.
        /// </summary>
        public void StopCameraWatchdog()
        {
            if (cameraWatchTaskCancellationSource == null)
            {
                return;
            }
            // Only signals cancellation. The loop can still sleep for up to one interval before it
            // exits.
            cameraWatchTaskCancellationSource.Cancel();
        }

        /// <summary>
        /// Open a camera for the camera id (implementation).
        /// </summary>
        /// <param name="cameraId">The camera identifier.</param>
        /// <returns>
        /// The new open camera
        /// </returns>
        /// <exception cref="System.NotImplementedException">CameraManager.CreateCameraCore</exception>
        protected virtual Camera CreateCameraCore(int cameraId)
        {
            throw new NotImplementedException(@"CameraManager.CreateCameraCore");
        }

        /// <summary>
        /// register camera manager as event handler when device plugged out or in event is incoming
        /// </summary>
        /// <param name="predicate">query if the incoming device identifier matches to this camera</param>
        protected void StartHandlingPlugAndPlayEvents(Func<string, string, bool> predicate)
        {
            isPlugNPlayDeviceHandledByThis = predicate;
            // Subscribes to the shared plug-and-play source. Every call adds one more handler.
            PlugNPlayDeviceLookout.Instance.DeviceConnectionChanged += OnPlugAndPlayDeviceConnectionChanged;
        }

        /// <summary>
        /// Gets the next camera id.
        /// </summary>
        /// <returns>next camera id which is not in use</returns>
        /// <exception cref="System.Exception">CameraId overflow</exception>
        protected virtual int GetNextCameraId()
        {
            // Returns the lowest id with no active camera, e.g. 2 when ids 0, 1 and 3 are active.
            for (int cameraId = 0; cameraId < Int32.MaxValue; cameraId++)
            {
                if (!activeCameras.ContainsKey(cameraId))
                {
                    return cameraId;
                }
            }
            throw new Exception(@"CameraId overflow");
        }

        /// <summary>
        /// Raises the connected event.
        /// </summary>
        /// <param name="cameraId">The camera id.</param>
        protected void RaiseConnectedEvent(int cameraId)
        {
            OnCameraConnectionStateChanged(new CameraConnectionStateEventArgs(CameraConnectionStateEventArgs.EventReason.Connected, cameraId));
        }

        /// <summary>
        /// Raises the disconnect event.
        /// </summary>
        /// <param name="cameraId">The camera id.</param>
        protected void RaiseDisconnectEvent(int cameraId)
        {
            OnCameraConnectionStateChanged(new CameraConnectionStateEventArgs(CameraConnectionStateEventArgs.EventReason.Disconnected, cameraId));
        }

        /// <summary>
        /// Called when a plug and play device event is triggered.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="PlugNPlayEventArgs"/> instance containing the event data.</param>
        private void OnPlugAndPlayDeviceConnectionChanged(object sender, PlugNPlayEventArgs e)
        {
            if (!isPlugNPlayDeviceHandledByThis(e.Name, e.DeviceId))
            {
                return;
            }
            PlugNPlayEventTypes eventType = e.EventType;
            if (eventType == PlugNPlayEventTypes.DevicePluggedIn)
            {
                // A plug-in is reported with the next free id; no camera is created here.
                int cameraId = GetNextCameraId();
                RaiseConnectedEvent(cameraId);
            }
            else if (eventType == PlugNPlayEventTypes.DevicePluggedOut)
            {
                List<int> removedCameraIds = new List<int>();
                lock (activeCameras)
                {
                foreach (int cameraId in activeCameras.Keys)
                {
                    // Asks every active camera whether it is still connected, since the event does
                    // not say which camera was removed. Each one that fails is released and
                    // reported as disconnected.
                    if (!activeCameras[cameraId].Camera.CheckConnection())
                    {
                        removedCameraIds.Add(cameraId);
                    }
                }
                }
                foreach (int cameraId in removedCameraIds)
                {
                    ReleaseCamera(cameraId);
                    RaiseDisconnectEvent(cameraId);
                }
            }
        }

        /// <summary>
        /// Camera watchdog method that polls the list of available cameras and compares it with a reference list. In
        /// case of changes, an event is fired to update the camera manager view.
        /// </summary>
        /// <param name="ct">cancellation token</param>
        /// <param name="ms">The interval in milliseconds of list polling.</param>
        private void CameraWatchProc(CancellationToken ct, int ms)
        {
            List<int> newCameras;
            List<int> removedCameras;
            while (!ct.IsCancellationRequested)
            {
                // Both differences are computed under the lock, so CameraIds is read while the
                // flag is false. For example, reference {0,1} and CameraIds {1,2} give new {2} and
                // removed {0}.
                lock (sourceCollectionLock)
                {
                    wasNotCalledByWatchDog = false;
                    newCameras = CameraIds.Except(reference).ToList();
                    removedCameras = reference.Except(CameraIds).ToList();
                    wasNotCalledByWatchDog = true;
                }
                // Events are raised outside the lock, on the watchdog thread, after reference is
                // updated for each id.
                foreach (int c in newCameras)
                {
                    reference.Add(c);
                    RaiseConnectedEvent(c);
                }
                foreach (int c in removedCameras)
                {
                    reference.Remove(c);
                    RaiseDisconnectEvent(c);
                }
                // The interval is counted from the end of one pass, so the time between polls is
                // the interval plus the time a pass takes.
                Thread.Sleep(ms);
            }
        }

        /// <summary>
        /// Returns a deep copy of the argument.
        /// </summary>
        /// <param name="source">The source.</param>
        /// <returns></returns>
        private IList<int> Clone(IList<int> source)
        {
            IList<int> result = new List<int>();
            lock (sourceLock)
            {
                foreach (int i in source)
                {
                    result.Add(i);
                }
            }
            return result;
        }

        /// <summary>
        /// Called when the camera connection changed.
        /// </summary>
        /// <param name="args">The <see cref="CameraConnectionStateEventArgs"/> instance containing the event data.</param>
        private void OnCameraConnectionStateChanged(CameraConnectionStateEventArgs args)
        {
            // Copied to a local so a handler removed between the null check and the call can't
            // leave it null. Handlers run on the raising thread, which may be the watchdog task or
            // the plug-and-play source.
            EventHandler<CameraConnectionStateEventArgs> handler = CameraConnectionStateChangedEvent;
            if (handler != null)
            {
                handler(this, args);
            }
        }

        // the following struct is required since the Camera object
        // internally holds a reference to the driver/camera manager object
        // to allow cleanup upon the Dispose call in the Camera wrapper.
        // Thus there is no automatic instantiation of driver or camera
        // manager instances.
        private struct CameraInfo
        {
            /// <summary>
            /// Held here so the same driver instance can be returned for an id; RefCount is logged
            /// by GetCamera, ReleaseCamera and the finalizer.
            /// </summary>
            public Camera Camera;
            public int RefCount;
        }

        private static ILog2 log = Log4NetWrapper.GetLogger(typeof(CameraManager));
    }
}
