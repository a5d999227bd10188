/*
 * Holds immutable event data, set once in the constructor, that says which camera id connected or
 * disconnected.
 */
using System;

namespace Zenlelio.Micro.Cameras
{
    public class CameraConnectionStateEventArgs : EventArgs
    {
        /// <summary>
        /// Disconnected is the first member, so a default EventReason value means Disconnected.
        /// </summary>
        public enum EventReason { Disconnected, Connected }

        private EventReason reason;
        private int         cameraId;

        public CameraConnectionStateEventArgs(EventReason reason, int cameraId)
        {
            this.reason   = reason;
            this.cameraId = cameraId;
        }

        public int CameraId
        {
            get { return cameraId; }
        }

        public EventReason Reason
        {
            get { return reason; }
        }
    }
}
