/*
 * Callback contract that a camera reports into: parameter updates, image and block availability,
 * progress, completion, errors and readiness, each handing the caller's userData back.
 */
using Zenlelio.Micro.Devices;
using CyriTix;

namespace Zenlelio.Micro.Hardware
{
	public interface ICameraComponentEventSink
	{
		void Reset(object userData);

		void Update(ParameterCollection parameters, object userData);

		bool NotifyImageAvailable(int imageId, object userData);

		bool NotifyBlockAvailable(int imageId, object userData, object eventData, SubsetBounds bounds);

		void Progress(int progress, bool needsUpdate, object userData);

		void Finished(object userData);

		void Error(string errorId, string message, object userData);

		void CameraReady(string message, object userData);
	}
}
