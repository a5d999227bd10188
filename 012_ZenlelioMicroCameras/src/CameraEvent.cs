/*
 * Keeps, per camera, a registry that maps event names to lists of listeners, and dispatches events
 * to them synchronously. An event name must be registered, by AddEvent or implicitly by
 * AddEventListener, before IssueCameraEvent will deliver it; unknown names are logged as errors
 * and dropped. Each listener receives a CameraEventArgs that wraps the name, the parameter
 * collection and an optional payload, while CameraEventData bundles a task with its progress and
 * extra data. Every registry operation except HasEvent locks the dictionary itself.
 */
using System;
using System.Collections.Generic;

using Zenlelio.Micro.Diagnostics;

namespace Zenlelio.Micro.Cameras
{
    /// <summary>
    /// Camera event data container
    /// </summary>
    public class CameraEventArgs : EventArgs
    {
        private string               eventName;
        private CameraParameterCollection eventParameters;
        private object               eventData;
        

        /// <summary>
        /// Null, empty or whitespace names are rejected, while parameters and eventData may be null
        /// and are stored as given.
        /// </summary>
        public CameraEventArgs(string name, CameraParameterCollection parameters, object eventData)
        {
            if (String.IsNullOrWhiteSpace(name))
                throw new Exception("Illegal event name");
            eventName           = name;
            eventParameters     = parameters;
            this.eventData      = eventData;
        }

        /// <summary>
        /// Being private, this leaves the validating constructor as the only way to build an
        /// instance.
        /// </summary>
        private CameraEventArgs () /* cannot be used! */ : base() { }

        public string EventName
        {
            get { return eventName;        }
        }

        public CameraParameterCollection EventParameters
        {
            get { return eventParameters; }
        }

        /// <summary>
        /// This may have special meaning for certain events.
        /// </summary>
        public object EventData
        {
            get { return eventData; }
        }
    }

    public class CameraEventData
    {
        private CameraTask       task;

        private ITaskProgress    progress;
        private object           genericData;


        /// <summary>
        /// Being private, this forces callers to use the constructor that takes a task and a
        /// progress object.
        /// </summary>
        private CameraEventData () /* cannot be used! */ { }

        public CameraEventData(CameraTask task, ITaskProgress progress = null, object genericData = null)
        {
            this.task     = task;
            this.progress = progress;
            this.genericData = genericData;
        }

        public CameraTask Task
        {
            get { return task; }
        }

        public ITaskProgress Progress
        {
            get { return progress; }
        }

        public object GenericData
        {
            get { return genericData; }
        }
    }

    /// <summary>
    /// All registered events of a camera.
    /// </summary>
    public class CameraEvents
    {
        #region InternalMessages

        public const string InitialCameraReadyMessage = "InitialCameraReady";
        /// <summary>
        /// This has the same text as CameraReadyEventKey, so the two compare equal as strings.
        /// </summary>
        public const string CameraReadyMessage  = "CameraReady";
        #endregion

        #region CameraEventsKeys

        /// <summary>
        /// These strings are the dictionary keys in eventListeners, and the default string comparer
        /// is ordinal and case-sensitive, so listeners and issuers must use exactly these values.
        /// </summary>
        public const string CameraReadyEventKey = "CameraReady";
        public const string ErrorEventKey = "Error";
        public const string ImageAvailableEventKey = "ImageAvailable";
        public const string ParameterChangedEventKey = "ParameterChanged";
        public const string ParametersChangedEventKey = "ParametersChanged";
        public const string ProgressEventKey = "Progress";
        public const string TaskFinishedEventKey = "TaskFinished";
        public const string TaskStartedEventKey = "TaskStarted";
        public const string LiveStartedEventKey = "LiveStarted";
        public const string LiveStoppedEventKey = "LiveStopped";
        public const string ContinuousImageAcquiredEventKey = "ContinuousImageAcquired";
        /// <summary>
        /// The scan mode format is sent when the scan mode format is changed. This is when a MultipleRegionOneSequenceFrame is loaded.
        /// EventData is a ScanModeFormat.
        /// </summary>
        public const string ScanModeFormatChangedEventKey = "ScanModeFormatChanged";
        /// <summary>
        /// The scan mode data available event is fired each time a region is finished with a frame.
        /// EventData is a ScanModeDataRecord.
        /// </summary>
        public const string ScanModeDataAvailableEventKey = "ScanModeDataAvailable";
        /// <summary>
        /// The scan mode frame finished event is fired each time a frame is completed during a scan
        /// EventData is a ScanModeDataRecordSet.
        /// </summary>
        public const string ScanModeFrameFinishedEventKey = "ScanModeFrameFinished";
        public const string UpdateClientEventKey = "UpdateClient";
        #endregion

        private static ILog2 log = Log4NetWrapper.GetLogger(typeof(CameraEvents));

        /// <summary>
        /// The one and only event list
        /// </summary>
        private Dictionary<string, List<ICameraEventListener>> eventListeners =
            new Dictionary<string, List<ICameraEventListener> >();

        /// <summary>
        /// Returns true if we have an event
        /// </summary>
        public bool HasEvent(string name)
        {
            // IssueCameraEvent calls this while it already holds the lock on eventListeners.
            return eventListeners.ContainsKey(name);
        }

        /// <summary>
        /// Register an event as usable
        /// </summary>
        public void AddEvent(string name)
        {
            lock (eventListeners)
            {
                // Adding a name that already exists does nothing, so listeners already attached to
                // it are kept.
                if (!eventListeners.ContainsKey(name))
                    eventListeners.Add(name, new List<ICameraEventListener>());
            }
        }

        public int GetListenerCount()
        {
            // The count sums every list, so a listener registered for two events, or twice for one
            // event, is counted each time.
            int count = 0;

            lock (eventListeners)
                foreach (var pair in eventListeners)
                {
                    var listeners = pair.Value;
                    count += listeners.Count;
                }

            return count;
        }

        public List<string> GetEventNames()
        {
            List<string> l;

            lock (eventListeners)
            {
                // A copy is taken under the lock, so the caller can iterate the names without
                // holding it.
                l = new List<string>();
                foreach (var pair in eventListeners)
                    l.Add(pair.Key);
            }

            return l;
        }

        /// <summary>
        /// Register for an event
        /// </summary>
        /// <param name="eventName"></param>
        /// <param name="listener"></param>
        public void AddEventListener(string eventName, ICameraEventListener listener)
        {
            lock (eventListeners)
            {
                // Duplicates are not filtered, so adding the same listener twice makes it receive
                // each event twice; an unknown name is registered on the spot.
                if (eventListeners.ContainsKey(eventName))
                    eventListeners[eventName].Add(listener);
                else
                {
                    var l = new List<ICameraEventListener>();
                    l.Add(listener);
                    eventListeners.Add(eventName, l);
                }
            }
        }

        /// <summary>
        /// Remove an event registration.
        /// </summary>
        public void RemoveEventListener(string eventName, ICameraEventListener listener)
        {
            // Unknown names are ignored, and List.Remove drops only the first match, so a listener
            // added twice stays registered once.
            lock (eventListeners)
                if (eventListeners.ContainsKey(eventName))
                    eventListeners[eventName].Remove(listener);
        }

        /// <summary>
        /// Issue an event to all registered listeners
        /// </summary>
        /// <param name="camera"></param>
        /// <param name="eventName"></param>
        /// <param name="eventParameters"></param>
        /// <param name="genericData"></param>
        public void IssueCameraEvent(Camera camera, string eventName, CameraParameterCollection eventParameters,
                                     object genericData = null)
        {
            // Listeners run on the caller's thread while the lock is held, so other threads that
            // add or remove listeners wait until dispatch ends; a callback that changes this
            // event's list on the same thread makes the foreach throw InvalidOperationException.
            lock (eventListeners)
            {
                if (!HasEvent(eventName))
                {
                    var msg = String.Format("Camera {0} - event {1} not in  event list", camera.UniqueName, eventName);
                    log.Error(msg);
                    return;
                }

                var listenerList = eventListeners[eventName];
                if (listenerList.Count > 0)
                {
                    foreach (var listener in listenerList)
                    {
                        // Each listener gets its own args object, but all of them share the same
                        // parameter collection and data references.
                        var evt = new CameraEventArgs(eventName, eventParameters, genericData);
                        listener.OnCameraEvent(camera, evt);
                    }
                }
            }
        }
    }
}
