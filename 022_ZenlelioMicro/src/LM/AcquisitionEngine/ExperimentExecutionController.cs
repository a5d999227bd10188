/*
 * Holds back the start or resumption of a time series until a time of day, a delay, a digital
 * input change, or the operator releases it. The synchronous path (ExecuteSync) and the
 * asynchronous path (ExecuteAsync) each arm a one-shot timer or a port change handler, may open a
 * blocking three-button prompt on a pool thread, and then wait on three shared ManualResetEvents:
 * cancel, go and stop. The timer, port and prompt threads only signal those events, and they clear
 * the shared userChoice under its lock. Stop must run before a new wait is armed, because it
 * signals cancel and detaches the timer and port. ExecuteAsync calls Stop itself.
 */
using System;
using System.Data;
using System.Text;
using System.Threading;
using System.Timers;
using Zenlelio.Micro.Acquisition;
using Zenlelio.Micro.AcquisitionEngine;
using Zenlelio.Micro.Components.RTServer;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Hardware;
using ClockTimer = System.Timers.Timer;

namespace Zenlelio.Micro.LM.AcquisitionEngine
{
	/// <summary>
	/// One instance owns the three events, the current timer and the current input port, so every
	/// wait it arms resets and reuses the same state.
	/// </summary>
	internal class ExperimentExecutionController : IDisposable
	{
		private static readonly ILog2 Log = Log4NetWrapper.GetLogger(typeof(ExperimentExecutionController));
		private static readonly ILog2 UserLog = ServiceLog4NetWrapper.GetLogger(typeof(ExperimentExecutionController));

		/// <summary>
		/// In StartAtTime, a delay of 1000 ms or less starts without showing the prompt.
		/// </summary>
		private const int DelayUntilUserInformation = 1000;

		/// <summary>
		/// Index 1 in WaitForHandles. The timer, a port change or the Continue choice sets it to
		/// release the wait.
		/// </summary>
		private readonly ManualResetEvent waitHandle = new ManualResetEvent(false);
		/// <summary>
		/// Index 2 in WaitForHandles. The Stop choice sets it, and so does the controller when it
		/// reports that the experiment is stopping.
		/// </summary>
		private readonly ManualResetEvent stopWaitHandle = new ManualResetEvent(false);
		/// <summary>
		/// Index 0 in WaitForHandles. Stop sets it to end a pending wait without a callback, and
		/// ResetHandles clears it when a new wait is armed.
		/// </summary>
		private readonly ManualResetEvent cancelWaitHandle = new ManualResetEvent(false);

		private readonly ExperimentContext context;
		private ClockTimer timer;
		/// <summary>
		/// Holds the prompt currently shown, or null. The timer and port handlers read it to
		/// dismiss the prompt, so every access goes through userChoiseLock.
		/// </summary>
		private UserInformation userChoice;
		private readonly object userChoiseLock = new object();

		/// <summary>
		/// Set by each lookup, and null when the last lookup found no port. Stop and the change
		/// handler only detach from it.
		/// </summary>
		private IIOPort digitalInPort;

		public ExperimentExecutionController(ExperimentContext context)
		{
			this.context = context;
		}

		public bool Disposed { get; protected set; }

		public ExperimentContext Context
		{
			get { return context; }
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Blocks the caller until the start condition is met. Returns true to start, or false when
		/// the wait ended by stop or cancel. Manual mode, and a trigger with no usable port, return
		/// true at once.
		/// </summary>
		internal bool ExecuteSync(TimeSeriesMode executionMode, DateTime referenceDate)
		{
			if (executionMode is TimeSeriesManualMode)
			{
				return true;
			}

			if (executionMode is TimeSeriesTimeOfDayMode)
			{
				var timeOfDayMode = executionMode as TimeSeriesTimeOfDayMode;

				var now = DateTime.Now;

				// Example: at 14:00 a target of 09:30 gives a negative delay, so the start moves
				// to 09:30 tomorrow and the delay becomes 70,200,000 ms (19.5 h).
				var startTime = new DateTime(now.Year, now.Month, now.Day, timeOfDayMode.Hours, timeOfDayMode.Minutes,
					timeOfDayMode.Seconds);

				var delay = startTime.Subtract(now).TotalMilliseconds;
				if (delay < 0)
				{
					startTime = startTime.AddDays(1);
					delay = startTime.Subtract(now).TotalMilliseconds;
				}

				return StartAtTime(startTime, delay);
			}

			if (executionMode is TimeSeriesDelayMode)
			{
				var delayMode = executionMode as TimeSeriesDelayMode;

				// startTime is only shown in the prompt and the log. The timer counts the full
				// delay from this call, not from referenceDate.
				var startDelay = TimeSeriesSetup.GetTimeSpanUnitItem(delayMode.Delay, delayMode.Unit);
				var startTime = referenceDate.Add(startDelay.ToTimeSpan());

				return StartAtTime(startTime, startDelay.TotalMilliseconds);
			}

			if (executionMode is TimeSeriesTriggerMode)
			{
				var triggerMode = executionMode as TimeSeriesTriggerMode;
				return StartOnTrigger(triggerMode.DigitalIn);
			}

			// Any other TimeSeriesMode subclass throws here.
			throw new NotImplementedException();
		}

		/// <summary>
		/// Receives the context's ExperimentRequest, and true when a button on the prompt released
		/// the wait rather than the timer or the port.
		/// </summary>
		internal delegate void ExecutionModeActionDelegate(ExperimentRequest request, bool requestedByUser);

		/// <summary>
		/// Arms the wait and returns at once. When the wait ends on go, callback runs on a pool
		/// thread; when it ends on stop, resumeStopCallback runs instead.
		/// </summary>
		internal void ExecuteAsync(TimeSeriesMode executionMode, ExecutionModeActionDelegate callback,
			DateTime referenceDate, ExecutionModeActionDelegate resumeStopCallback = null, bool requestedByUser = false,
			bool afterResume = false)
		{
			// Ignore other than trigger mode
			if (afterResume && (!(executionMode is TimeSeriesTriggerMode)))
			{
				return;
			}

			// Stop execution mode
			Stop();

			// Manual mode waits only when a stop callback exists and the run was not requested by
			// the user. In that case only the prompt can release the wait.
			if (executionMode is TimeSeriesManualMode)
			{
				if (resumeStopCallback != null && !requestedByUser)
				{
					CallbackManual(callback, resumeStopCallback);
				}

				return;

			}
			else if (executionMode is TimeSeriesTimeOfDayMode)
			{
				var timeOfDayMode = executionMode as TimeSeriesTimeOfDayMode;

				var now = DateTime.Now;

				var startTime = new DateTime(now.Year, now.Month, now.Day, timeOfDayMode.Hours, timeOfDayMode.Minutes,
					timeOfDayMode.Seconds);

				var delay = startTime.Subtract(now).TotalMilliseconds;
				if (delay < 0)
				{
					startTime = startTime.AddDays(1);
					delay = startTime.Subtract(now).TotalMilliseconds;
				}

				CallbackAtTime(callback, startTime, delay, resumeStopCallback);
				return;

			}
			else if (executionMode is TimeSeriesDelayMode)
			{
				var delayMode = executionMode as TimeSeriesDelayMode;

				var delay = TimeSeriesSetup.GetTimeSpanUnitItem(delayMode.Delay, delayMode.Unit);
				var startTime = referenceDate.Add(delay.ToTimeSpan());

				CallbackAtTime(callback, startTime, delay.TotalMilliseconds, resumeStopCallback);
				return;

			}
			else if (executionMode is TimeSeriesTriggerMode)
			{
				var triggerMode = executionMode as TimeSeriesTriggerMode;
				CallbackOnTrigger(callback, triggerMode.DigitalIn, resumeStopCallback);
				return;
			}

			throw new NotImplementedException();
		}

		/// <summary>
		/// Ends any wait in progress. Go and stop are cleared and cancel is set, so a pending
		/// WaitForHandles returns 0 and its waiter exits without a callback. An open prompt is
		/// closed. With no timer, port or prompt armed, only the events change.
		/// </summary>
		internal void Stop()
		{
			waitHandle.Reset();
			stopWaitHandle.Reset();
			cancelWaitHandle.Set();
			CloseUserChoice();

			if (timer != null)
			{
				timer.Stop();
				timer.Elapsed -= Timer_Elapsed;
				timer = null;
			}

			if (digitalInPort != null)
			{
				// Puts the port back into its idle state: 1 Hz polling with change events locked,
				// the same state the change handler leaves it in.
				digitalInPort.PollingFrequency = PollingFrequency._1Hz;
				digitalInPort.ValueChangedEvent -= Port_ValueChangedEvent;
				digitalInPort.SetValueChangedLockState(true);
			}
		}

		/// <summary>
		/// Blocks until the named input changes or the operator chooses. A missing IO manager, an
		/// empty port name or an unknown port logs a warning and returns true, so the series starts
		/// without waiting.
		/// </summary>
		private bool StartOnTrigger(string digitalIn)
		{
			Log.DebugFormat("StartOnTrigger(digitalIn:{0})", digitalIn);

			Localizer localizer = Localizer.Instance;

			var ioPortManager = IOPortManager.Instance;


			if (ioPortManager == null)
			{
				UserLog.WarnFormat(
					localizer.GetString("ExperimentExecutionController_IgnoreStartModeNoIOCard",
						"Ignoring start mode of time series, because no IO card is available."));
				return true;
			}

			if (string.IsNullOrEmpty(digitalIn))
			{
				UserLog.WarnFormat(
					localizer.GetString("ExperimentExecutionController_IgnoreStartModeEmptyIOPort",
						"Ignoring start mode of time series, because digital input port is not specified."));
				return true;
			}

			// Port keys are compared exactly with ==, and the first match wins.
			digitalInPort = null;
			foreach (var port in ioPortManager.AvailablePorts)
			{
				if (port.PortKey == digitalIn)
				{
					digitalInPort = port;
					break;
				}
			}

			if (digitalInPort == null)
			{
				UserLog.WarnFormat(
						  localizer.GetStringFormat("ExperimentExecutionController_IgnoreStartNoInputPort",
							  "Ignoring start mode of time series, because digital input port '{0}' is not available.", digitalIn));
				return true;
			}

			//port setting
			digitalInPort.SetValueChangedLockState(false);
			// Subscribing after the unlock and raising polling to 3 Hz lets changes arrive during
			// the wait. The handler undoes all three steps on the first change.
			digitalInPort.ValueChangedEvent += Port_ValueChangedEvent;
			digitalInPort.PollingFrequency = PollingFrequency._3Hz;

			// Clears any cancel left set by an earlier Stop; without this the wait would return 0
			// at once.
			ResetHandles();

			// Lets a stop from the controller end this wait through stopWaitHandle. The
			// subscription is removed once the wait returns.
			context.Controller.ActiveExperimentChanged += ExperimentController_ActiveExperimentChanged;

			Action waitAsync = () =>
			{
				UserInformation shown;
				lock (userChoiseLock)
				{
					userChoice = new UserInformation(
						localizer.GetStringFormat("ExperimentExecutionController_ExperimentDelayedInput",
							"Experiment will start after value of digital input port\n\n{0}\n\n has changed.",
							digitalIn),
						localizer.GetString("ExperimentExecutionController_Ok", "Ok"),
						localizer.GetString("ExperimentExecutionController_Continue", "Continue Now"),
						localizer.GetString("ExperimentExecutionController_Stop", "Stop Experiment"));
					userChoice.Title = localizer.GetString("ExperimentExecutionController_ExperimentDelayedTitle",
						"Experiment start is delayed");
					shown = userChoice;
				}

				// Blocks this pool thread until the prompt is answered or dismissed. Choice 0
				// leaves the wait running, 1 sets go and 2 sets stop; any other value throws on
				// the pool thread.
				var choice = TakeUserChoice(shown);
				switch (choice)
				{
					case 0:
						break;
					case 1:
						waitHandle.Set();
						break;
					case 2:
						stopWaitHandle.Set();
						break;
					default:
						throw new NotImplementedException();
				}

				ForgetUserChoice(shown);
			};
			// Runs the prompt on a pool thread through delegate BeginInvoke, so this thread can
			// block in WaitForHandles.
			waitAsync.BeginInvoke(null, null);

			var index = WaitForHandles();
			// Undoes the port setup in case the wait ended by the prompt, a stop or a cancel
			// rather than by a change.
			digitalInPort.PollingFrequency = PollingFrequency._1Hz;
			digitalInPort.ValueChangedEvent -= Port_ValueChangedEvent;
			digitalInPort.SetValueChangedLockState(true);

			context.Controller.ActiveExperimentChanged -= ExperimentController_ActiveExperimentChanged;

			// Only go (index 1) starts the series; stop (2) and cancel (0) return false.
			return index == 1;
		}

		/// <summary>
		/// Asynchronous form of StartOnTrigger with the same port lookup and warnings. On a failed
		/// lookup it returns without calling either callback, and the wait itself runs in
		/// HandleAsyncUserInformation.
		/// </summary>
		private void CallbackOnTrigger(ExecutionModeActionDelegate callback, string digitalIn,
			ExecutionModeActionDelegate resumeStopCallback)
		{
			Log.DebugFormat("CallbackOnTrigger(digitalIn:{0})", digitalIn);

			Localizer localizer = Localizer.Instance;

			var ioPortManager = IOPortManager.Instance;
			if (ioPortManager == null)
			{
				UserLog.WarnFormat(
					localizer.GetString("ExperimentExecutionController_IgnoreStartModeNoIOCard",
						"Ignoring start mode of time series, because no IO card is available."));
				return;
			}

			if (string.IsNullOrEmpty(digitalIn))
			{
				UserLog.WarnFormat(
					localizer.GetString("ExperimentExecutionController_IgnoreStartModeEmptyIOPort",
						"Ignoring start mode of time series, because digital input port is not specified."));
				return;
			}

			digitalInPort = null;
			foreach (var port in ioPortManager.AvailablePorts)
				if (port.PortKey == digitalIn)
				{
					digitalInPort = port;
					break;
				}

			if (digitalInPort == null)
			{
				UserLog.WarnFormat(
					localizer.GetStringFormat("ExperimentExecutionController_IgnoreStartModeNoIOPort",
						"Ignoring start mode of time series, because digital input port '{0}' is not available.", digitalIn));
				return;
			}

			digitalInPort.SetValueChangedLockState(false);
			digitalInPort.ValueChangedEvent += Port_ValueChangedEvent;
			digitalInPort.PollingFrequency = PollingFrequency._3Hz;

			ResetHandles();

			HandleAsyncUserInformation(callback, resumeStopCallback, localizer.GetStringFormat(
				"ExperimentExecutionController_ExperimentPausedInput",
				"Experiment will continue after value of digital input port\n\n{0}\n\n has changed.", digitalIn));
		}


		/// <summary>
		/// Arms a one-shot timer and shows the prompt only when the delay exceeds
		/// DelayUntilUserInformation. Then it blocks until go, stop or cancel.
		/// </summary>
		private bool StartAtTime(DateTime startTime, double delay)
		{
			Log.DebugFormat($"StartAtTime(startTime:{startTime:G}, delay:{delay} ms)");

			var localizer = Localizer.Instance;

			ResetHandles();

			context.Controller.ActiveExperimentChanged += ExperimentController_ActiveExperimentChanged;

			timer = new ClockTimer();

			// System.Timers.Timer accepts an Interval only above zero and up to Int32.MaxValue ms
			// (about 24.8 days), so the delay must lie in that range.
			timer.Interval = delay;
			timer.Elapsed += Timer_Elapsed;
			// One shot: Elapsed fires once and sets go.
			timer.AutoReset = false;

			timer.Start();

			if (delay > DelayUntilUserInformation)
			{
				Action waitAsync = () =>
				{
					UserInformation shown;
					lock (userChoiseLock)
					{
						userChoice = new UserInformation(
							localizer.GetStringFormat("ExperimentExecutionController_ExperimentDelayedDate",
								"Experiment will start at\n\n{0:G}\n\n", startTime),
							localizer.GetString("ExperimentExecutionController_Ok", "Ok"),
							localizer.GetString("ExperimentExecutionController_Continue", "Continue Now"),
							localizer.GetString("ExperimentExecutionController_Stop", "Stop Experiment"));
						userChoice.Title = localizer.GetString("ExperimentExecutionController_ExperimentDelayedTitle",
							"Experiment start is delayed");
						shown = userChoice;
					}

					var choice = TakeUserChoice(shown);
					switch (choice)
					{
						case 0:
							break;
						case 1:
							waitHandle.Set();
							break;
						case 2:
							stopWaitHandle.Set();
							break;
						default:
							throw new NotImplementedException();
					}

					ForgetUserChoice(shown);
				};
				waitAsync.BeginInvoke(null, null);
			}

			var index = WaitForHandles();

			// Detaching the handler keeps a later firing from setting go during the next wait.
			timer.Elapsed -= Timer_Elapsed;
			timer = null;

			context.Controller.ActiveExperimentChanged -= ExperimentController_ActiveExperimentChanged;

			return index == 1;
		}

		/// <summary>
		/// Asynchronous timed wait. Unlike StartAtTime, it does not subscribe to
		/// ActiveExperimentChanged, and it shows the prompt whenever a stop callback is given,
		/// whatever the delay.
		/// </summary>
		private void CallbackAtTime(ExecutionModeActionDelegate callback, DateTime time, double delay,
			ExecutionModeActionDelegate resumeStopCallback)
		{
			Log.DebugFormat($"CallbackAtTime(time:{time:G}, delay:{delay} ms)");

			ResetHandles();

			timer = new ClockTimer();

			timer.Interval = delay;
			timer.Elapsed += Timer_Elapsed;
			timer.AutoReset = false;

			timer.Start();

			HandleAsyncUserInformation(callback, resumeStopCallback, Localizer.Instance.GetStringFormat(
				"ExperimentExecutionController_ExperimentPausedDate",
				"Experiment will continue at\n\n{0:G}\n\n", time));
		}

		/// <summary>
		/// Waits on the prompt alone. With no timer or port armed, only the operator can set go or
		/// stop, and only Stop can cancel.
		/// </summary>
		private void CallbackManual(ExecutionModeActionDelegate callback, ExecutionModeActionDelegate resumeStopCallback)
		{
			Log.DebugFormat("CallbackManual()");

			ResetHandles();

			HandleAsyncUserInformation(callback, resumeStopCallback, Localizer.Instance.GetString(
				"ExperimentExecutionController_ExperimentPausedManual",
				"\n\n"));
		}


		/// <summary>
		/// Starts the optional prompt and a waiter, both on pool threads, and returns at once. The
		/// waiter calls callback on index 1 and resumeStopCallback on index 2, and exits silently
		/// on index 0.
		/// </summary>
		private void HandleAsyncUserInformation(ExecutionModeActionDelegate callback,
			ExecutionModeActionDelegate resumeStopCallback, string message)
		{
			// Both lambdas capture this local. The prompt thread sets it before signalling, so the
			// waiter reads true when a button caused the release.
			var requestedByUser = false;
			var localizer = Localizer.Instance;

			// Without a stop callback no prompt is shown, so only the timer, the port or Stop can
			// end the wait.
			if (resumeStopCallback != null)
			{
				Action waitAsync = () =>
				{
					UserInformation shown;
					lock (userChoiseLock)
					{
						userChoice = new UserInformation(message,
							localizer.GetString("ExperimentExecutionController_Ok", "Ok"),
							localizer.GetString("ExperimentExecutionController_Continue", "Continue Now"),
							localizer.GetString("ExperimentExecutionController_Stop", "Stop Experiment"));
						userChoice.Title = localizer.GetString("ExperimentExecutionController_ExperimentPausedTitle",
							"Experiment was paused");
						shown = userChoice;
					}

					var choice = TakeUserChoice(shown);
					switch (choice)
					{
						case 0:
							break;
						case 1:
							requestedByUser = true;
							waitHandle.Set();
							break;
						case 2:
							requestedByUser = true;
							stopWaitHandle.Set();
							break;
						default:
							throw new NotImplementedException();
					}

					ForgetUserChoice(shown);
				};
				waitAsync.BeginInvoke(null, null);
			}

			Action handell = () =>
			{
				var index = WaitForHandles();
				if (index == 0)
				{
					return;
				}

				if (index == 1)
				{
					if (callback != null)
					{
						callback(context.ExperimentRequest, requestedByUser);
					}
				}
				else if (index == 2)
				{
					if (resumeStopCallback != null)
					{
						resumeStopCallback(context.ExperimentRequest, requestedByUser);
					}
				}
			};
			handell.BeginInvoke(null, null);
		}

		/// <summary>
		/// Must run before a new wait is armed, because a cancel left set by Stop would end that
		/// wait at once.
		/// </summary>
		private void ResetHandles()
		{
			waitHandle.Reset();
			stopWaitHandle.Reset();
			cancelWaitHandle.Reset();
		}

		/// <summary>
		/// Blocks until the prompt is answered or dismissed. A prompt that has since been closed or
		/// replaced gives 0, so it no longer releases a wait.
		/// </summary>
		private int TakeUserChoice(UserInformation shown)
		{
			var choice = ServiceManager.Instance.TakeUserInformationChoiceBlocking(shown, null);
			lock (userChoiseLock)
			{
				return userChoice == shown ? choice : 0;
			}
		}

		/// <summary>
		/// Forgets the prompt once its answer is handled, unless a newer prompt replaced it.
		/// </summary>
		private void ForgetUserChoice(UserInformation shown)
		{
			lock (userChoiseLock)
			{
				if (userChoice == shown)
				{
					userChoice = null;
				}
			}
		}

		private void CloseUserChoice()
		{
			lock (userChoiseLock)
			{
				if (userChoice != null)
				{
					ServiceManager.Instance.TakeUserInformationAsync(null,
						new UserInformation(userChoice.UniqueId));
					userChoice = null;
				}
			}
		}

		private int WaitForHandles()
		{
			// WaitAny returns the lowest index among signalled events, so cancel outranks go and
			// go outranks stop. Callers depend on this order: 0 cancel, 1 go, 2 stop.
			var handles = new WaitHandle[] { cancelWaitHandle, waitHandle, stopWaitHandle };
			return WaitHandle.WaitAny(handles);
		}

		private void Port_ValueChangedEvent(object sender, IOPortValueChangedEventArgs e)
		{
			Log.DebugFormat("Port_ValueChangedEvent()");

			// Sets go before dismissing the prompt, so the waiter is released even if the prompt
			// thread then reports choice 0.
			waitHandle.Set();
			lock (userChoiseLock)
			{
				if (userChoice != null)
				{
					// Passes the open prompt's UniqueId back to the service manager. This runs
					// under the lock so the prompt thread cannot clear userChoice in between.
					ServiceManager.Instance.TakeUserInformationAsync(null,
						new UserInformation(userChoice.UniqueId));
				}
			}

			// Detaches after the first change, so later changes are ignored until the port is
			// armed again.
			if (digitalInPort != null)
			{
				digitalInPort.PollingFrequency = PollingFrequency._1Hz;
				digitalInPort.ValueChangedEvent -= Port_ValueChangedEvent;
				digitalInPort.SetValueChangedLockState(true);
			}
		}

		private void Timer_Elapsed(object sender, ElapsedEventArgs e)
		{
			Log.DebugFormat("Timer_Elapsed()");

			waitHandle.Set();
			lock (userChoiseLock)
			{
				if (userChoice != null)
				{
					ServiceManager.Instance.TakeUserInformationAsync(null,
						new UserInformation(userChoice.UniqueId));
				}
			}

			// timer can already be null here if Stop or StartAtTime cleared it first.
			if (timer != null)
			{
				timer.Elapsed -= Timer_Elapsed;
			}
		}

		private void ExperimentController_ActiveExperimentChanged(object sender, EventArgs e)
		{
			// Only a stopping controller ends the wait; other changes of the active experiment are
			// ignored.
			if(!context.Controller.IsExperimentStopping) return;
				stopWaitHandle.Set();
		}

		/// <summary>
		/// Disposes the three events once, and later calls see Disposed already true. The timer and
		/// the port subscription are not touched here.
		/// </summary>
		private void Dispose(bool disposing)
		{
			if (!Disposed)
			{
				if (disposing)
				{
					waitHandle.Dispose();
					stopWaitHandle.Dispose();
					cancelWaitHandle.Dispose();
				}

				Disposed = true;
			}
		}
	}
}
