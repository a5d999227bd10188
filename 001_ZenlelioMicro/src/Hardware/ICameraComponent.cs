/*
 * Camera contract built on the data-grabber contract. It offers continuous acquisition tracked by
 * a task id, single asynchronous images tracked by a request id, and a live mode that is started
 * and stopped synchronously. Results are delivered to an ICameraComponentEventSink.
 */
using CyriTix;
using Zenlelio.Micro.Devices;

namespace Zenlelio.Micro.Hardware
{
	public delegate void FillImageAcquisitionDataAfterSnapDelegate(Zenlelio.Micro.Devices.ImageAcquisitionData data, string cameraId, ParameterCollectionSlim CameraParameterCollection);

	public interface ICameraComponent : IDataGrabberComponent, IHardwareComponent
	{
		IHardwareComponent CameraAdapter { get; set; }

		FillImageAcquisitionDataAfterSnapDelegate FillImageAcquisitionDataAfterSnap { get; set; }

		object Camera { get; }

		bool IsStreamingModeSupported(ParameterCollection parameters);
		void StartContinuousAcquisition(ParameterCollection deviceParameters, ICameraComponentEventSink eventSink, object userData, string description);
		void Stop(string description);
		void AcquireImageAsync(string requestId, ParameterCollection deviceParameters, ICameraComponentEventSink eventSink);

		/// <summary>
		/// Success comes back as the bool, with any failure text in the out error string.
		/// </summary>
		bool StartLiveSync(ParameterCollection deviceParameters, ICameraComponentEventSink eventSink, object userData, out string error);
		bool StopLiveSync(out string error);
	}
}
