// Stand-in for the camera component assembly's basic camera event sink: a receiver of a camera's reports that keeps what it was told (finished, error, ready) and takes every image; sinks derive from it and handle what they need.
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Hardware;
using CyriTix;

namespace Zenlelio.Micro.Components.Cameras
{
    public class BasicCameraEventSink : ICameraComponentEventSink
    {
        public bool IsFinished { get; private set; }

        public string LastErrorId { get; private set; }

        public string LastErrorMessage { get; private set; }

        public bool IsCameraReady { get; private set; }

        public int LastProgress { get; private set; }

        public virtual void Reset(object userData)
        {
            IsFinished = false;
            LastErrorId = null;
            LastErrorMessage = null;
            LastProgress = 0;
        }

        public virtual void Update(ParameterCollection parameters, object userData)
        {
        }

        public virtual bool NotifyImageAvailable(int imageId, object userData)
        {
            return true;
        }

        public virtual bool NotifyBlockAvailable(int imageId, object userData, object eventData, SubsetBounds bounds)
        {
            return true;
        }

        public virtual void Progress(int progress, bool needsUpdate, object userData)
        {
            LastProgress = progress;
        }

        public virtual void Finished(object userData)
        {
            IsFinished = true;
        }

        public virtual void Error(string errorId, string message, object userData)
        {
            LastErrorId = errorId;
            LastErrorMessage = message;
        }

        public virtual void CameraReady(string message, object userData)
        {
            IsCameraReady = true;
        }
    }
}
