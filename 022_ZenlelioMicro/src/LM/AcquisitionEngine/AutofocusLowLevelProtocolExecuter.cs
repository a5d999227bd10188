/*
 * Adds the RunAutofocus fast message to the generic executer and passes every other key to the
 * base class. A RunAutofocus request first sends any unsent state, then reads the camera name and
 * parameters from the XML in data. It runs the autofocus synchronously, records a focus action
 * event with the old and new positions and the duration, and finally replies to the client.
 */
using System;
using System.Diagnostics;
using Zenlelio.Micro.Components.Compounds;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Hardware;
using Zenlelio.Micro.Metadata;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Components.RTServer;

namespace Zenlelio.Micro.LM.AcquisitionEngine
{
	[LowLevelProtocolExecuter(typeof(Zenlelio.Micro.Components.Compounds.Autofocus))]
	public class AutofocusLowLevelProtocolExecuter : LowLevelProtocolExecuterBase
	{
		private static readonly ILog2 log = Log4NetWrapper.GetLogger(typeof(AutofocusLowLevelProtocolExecuter));
		private static readonly ILog2 userLog = ServiceLog4NetWrapper.GetLogger(typeof(AutofocusLowLevelProtocolExecuter));

		[NotNull]
		private readonly Autofocus autofocus;

		public AutofocusLowLevelProtocolExecuter([NotNull] Zenlelio.Micro.Components.Compounds.Autofocus autofocus)
			: base(autofocus)
		{
			// A missing autofocus fails at construction rather than at the first RunAutofocus
			// message.
			if (autofocus == null)
			{
				throw new ArgumentNullException("autofocus");
			}

			this.autofocus = autofocus;
		}

		public override bool ExecuteFastMessage(string dataKey, [NotNull] string data)
		{
			// no RunAutofocus - search base implementation
			if (dataKey != "RunAutofocus")
			{
				return base.ExecuteFastMessage(dataKey, data);
			}

			if (!IsStateOfForFastMessage)
			{
				log.ErrorFormat("ExecuteFastMessage(): Component must not be called if currentState == {0}", CurrentState.ToString());
				return false;
			}

			try
			{
				// send all parameters never sent last time
				Context.Controller.SendAnyUnsentState(Context);

				// get additional parameter for software autofocus
				var param = new ParameterCollection();
				// The whole parameter collection, not only AutofocusCameraName, is handed to the
				// autofocus as the validated camera parameters.
				param.LoadFromXmlString(data);

				ChannelData channelParams = new ChannelData();
				var camName = param.Find("AutofocusCameraName");
				channelParams.ImagingDeviceName = camName.ToStringValue();
				channelParams.ValidatedCameraParameters = param;
				this.autofocus.SetCamera(channelParams.ImagingDeviceName, channelParams.ValidatedCameraParameters);

				// get focus position before settings for metadata
				DateTime startTime = DateTime.UtcNow;
				// The starting position is read from component "MTBFocus" before the run, so the
				// event can report both the old and the new position.
				double oldFocusPosition = (Zenlelio.Micro.Hardware.HardwareManager.Instance.HardwareComponentById("MTBFocus") as Zenlelio.Micro.Components.Mtb.MtbFocus).GetPosition();

				// start autofocus
				Stopwatch runningAfTime = Stopwatch.StartNew();
				// Start blocks the calling thread, and the stopwatch measures only this call; its
				// elapsed seconds go into the event.
				AutofocusResponse response = this.autofocus.Start();
				runningAfTime.Stop();

				// get focus results for metadata
				var result = FocusActionEventMetadata.FocusActionResult.Failure;
				// When no focus is found, the new position stays null and the result stays Failed.
				double? newFocusPosition = null;
				if (response.FocusFound)
				{
					result = FocusActionEventMetadata.FocusActionResult.Success;
					newFocusPosition = response.FocusPosition;
				}

				Context.Get<FocusHelper>().WriteFocusActionEvent(
					FocusActionEventMetadata.FocusActionType.SoftwareAutofocusRun,
					result,
					oldFocusPosition,
					newFocusPosition,
					null,
					runningAfTime.Elapsed.TotalSeconds,
					startTime,
					response.FocusResultMessage,
					true);

                if ((!response.FocusFound) && !string.IsNullOrEmpty(response.FocusResultMessage))
                {
                    var message = string.Format("The software autofocus run failed: {0}", response.FocusResultMessage);
                    log.WarnFormat("ExecuteFastMessage(): {0}", message);
                    userLog.Warn(message);
                }

                // The reply is sent when every step succeeds. After an exception the error is
                // logged, the reply is still sent, and the method still returns true.
                LowLevelProtocolClient.Instance.SendDataToFastConnection(Component.ComponentId, dataKey, string.Empty);
			}
			catch (Exception ex)
			{
				log.ErrorFormat("ExecuteFastMessage(): loading parameters from data xml string failed with exception: {0}.", ex.ToString());
				try
				{
					LowLevelProtocolClient.Instance.SendDataToFastConnection(Component.ComponentId, dataKey, string.Empty);
				}
				catch (Exception sendEx)
				{
					log.ErrorFormat("ExecuteFastMessage(): sending reply failed with exception: {0}.", sendEx.ToString());
				}
			}

			return true;
		}
	}
}
