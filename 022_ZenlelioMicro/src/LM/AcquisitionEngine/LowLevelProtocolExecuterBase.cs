/*
 * Implements the generic per-component executer, which the acquisition engine drives through a
 * fixed sequence. BeginSetup clears the collected parameters and records the trigger mode.
 * CreateTasks turns each high-level command into a task list from the Generic.xml protocol
 * template. EndSetup prepares the collected parameters, and Start enables fast messages. While
 * started, ExecuteFastMessage dispatches real-time requests by data key, runs the ones that may
 * block off the calling thread, and answers the client over the fast connection with the same key
 * once the work finishes. CurrentState gates every step, and the IsStateOk properties define which
 * transitions each call accepts.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Zenlelio.Micro.AcquisitionEngine;
using Zenlelio.Micro.Components.RTServer;
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Hardware;
using Zenlelio.Micro.LM.AcquisitionEngine.LowLevelProtocol;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.LM.AcquisitionEngine
{
	// Inside the namespace: Zenlelio.Micro.Helper (a namespace) would hide an alias outside it.
	using Helper = Zenlelio.Micro.Hardware.Helper;

	[LowLevelProtocolExecuter(typeof(HardwareComponent))]
	public class LowLevelProtocolExecuterBase : ILowLevelProtocolExecuter
	{
		private static readonly ILog2 log = Log4NetWrapper.GetLogger(typeof(LowLevelProtocolExecuterBase));
		/// <summary>
		/// The service logger receives the user-facing messages, such as template load failures,
		/// while log receives developer diagnostics.
		/// </summary>
		private static readonly ILog2 userLog = ServiceLog4NetWrapper.GetLogger(typeof(LowLevelProtocolExecuterBase));

		/// <summary>
		/// Carries the executer and the response key and data in fields so that the wait and the
		/// reply can run on a dedicated thread. A ThreadStart delegate takes no arguments, so
		/// ExecuteFastMessage hands these values over through this object.
		/// </summary>
		private class WaitForPerformAsync
		{
			private static readonly ILog2 log = Log4NetWrapper.GetLogger(typeof(WaitForPerformAsync));
			private LowLevelProtocolExecuterBase myExecuter;
			private string myResponseDataKey = string.Empty;
			private string myResponseData = string.Empty;

			public WaitForPerformAsync(
				LowLevelProtocolExecuterBase executer,
				string responseDataKey,
				string responseData)
			{
				this.myExecuter = executer;
				this.myResponseDataKey = responseDataKey;
				this.myResponseData = responseData;
			}

			public void WaitHandleAndRespond()
			{
				if (this.myExecuter != null)
				{
					const string methodName = "WaitHandleAndRespond()";

					try
					{
						if (Log4NetWrapperBase.IsFullLoggingLevelEnabled)
						{
							this.myExecuter.Log.Debug(this.myExecuter + methodName + ": started!");
						}

						// Blocks for up to Component.Timeout milliseconds. On timeout only an
						// error is logged and the reply is still sent, so the client gets an
						// answer either way.
						if (!this.myExecuter.Component.WaitHandle.WaitOne(this.myExecuter.Component.Timeout))
						{
							this.myExecuter.Log.Error(this.myExecuter + methodName + ": timeout (" + this.myExecuter.Component.Timeout + "ms) received while switching component!");
						}

						LowLevelProtocolClient.Instance.SendDataToFastConnection(
							this.myExecuter.Component.ComponentId,
							this.myResponseDataKey,
							this.myResponseData);
					}
					catch (Exception ex)
					{
						this.myExecuter.Log.Error(this.myExecuter + methodName + ": Exception occured: " + ex.Message);
						// The exception is logged with this component's prefix and then rethrown
						// on the waiting thread.
						throw;
					}
					finally
					{
						if (Log4NetWrapperBase.IsFullLoggingLevelEnabled)
						{
							this.myExecuter.Log.Debug(this.myExecuter + methodName + ": done.");
						}
					}
				}
				else
				{
					// Without an executer there is no component to wait on and no id to reply
					// with, so nothing is sent.
					log.Error("myExecuter == NULL!");
				}
			}
		}

		public ILog2 Log
		{
			get
			{
				return log;
			}
		}

		/// <summary>
		/// Informational data CreateTasks data
		/// </summary>
		public LowLevelProtocolComponentInformation Information
		{
			get;
			protected set;
		}

		/// <summary>
		/// Access to ExperimentContext interface
		/// </summary>
		public ExperimentContext Context
		{
			get;
			set;
		}

		public IHardwareComponent Component
		{
			get;
			private set;
		}

		/// <summary>
		/// Holds a list with variables during the definition of the
		/// low level protocol.
		/// These variables are used during execution by the runtime
		/// services.
		/// </summary>
		protected LowLevelProtocolParameterEntryList Parameters
		{
			get;
			set;
		}

		/// <summary>
		/// Trigger mode used with experiment.
		/// </summary>
		protected ExperimentTriggerMode TriggerMode
		{
			get;
			set;
		}

		/// <summary>
		/// Current execution state.
		/// </summary>
		protected ExecuterState CurrentState
		{
			get;
			set;
		}

		/// <summary>
		/// Determines if the current state is suitable with BeginSetup
		/// </summary>
		protected bool IsStateOkForBeginSetup
		{
			get
			{
				// Entry is allowed from Clean, SetupDone and Stopped, so a component can be set up
				// again after a run. A call while already in BeginSetup is accepted here and then
				// ignored by BeginSetup.
				return this.CurrentState == ExecuterState.Clean ||
					this.CurrentState == ExecuterState.BeginSetup ||
					this.CurrentState == ExecuterState.SetupDone ||
					this.CurrentState == ExecuterState.Stopped;
			}
		}

		/// <summary>
		/// Determines if the current state is suitable with CreateTasks
		/// </summary>
		protected bool IsStateOkForCreateTask
		{
			get
			{
				// CreateTasks moves the state to SetupIsRunning itself, so any number of commands
				// can be converted between BeginSetup and EndSetup.
				return this.CurrentState == ExecuterState.BeginSetup ||
					this.CurrentState == ExecuterState.SetupIsRunning;
			}
		}

		/// <summary>
		/// Determines if the current state is suitable with EndSetup
		/// </summary>
		protected bool IsStateOkForEndSetup
		{
			get
			{
				// Accepting SetupDone lets EndSetup be repeated, and each repeat prepares the
				// parameters again.
				return this.CurrentState == ExecuterState.BeginSetup ||
					this.CurrentState == ExecuterState.SetupIsRunning ||
					this.CurrentState == ExecuterState.SetupDone;
			}
		}

		/// <summary>
		/// Determines if the current state is suitable with Start
		/// </summary>
		protected bool IsStateOkForStart
		{
			get
			{
				// Accepting Stopped lets the same setup be started again without a new
				// BeginSetup/EndSetup round.
				return
					this.CurrentState == ExecuterState.SetupDone ||
					this.CurrentState == ExecuterState.Stopped;
			}
		}

		/// <summary>
		/// Determines if the current state is suitable for fast messages
		/// </summary>
		protected bool IsStateOfForFastMessage
		{
			// Fast messages are accepted only while Started, and the overriding executers repeat
			// this check for their own keys.
			get { return CurrentState == ExecuterState.Started; }
		}

		/// <summary>
		/// Determines if the current state is suitable with Stop
		/// </summary>
		protected bool IsStateOkForStop
		{
			get
			{
				return
					this.CurrentState == ExecuterState.Started ||
					this.CurrentState == ExecuterState.Stopped;
			}
		}

		/// <summary>
		/// Set to TRUE if the current setup is to be used in ring-buffer mode pause demand.
		/// </summary>
		protected bool SetupIsInRingBufferPauseMode
		{
			// Written only by CreateTasks in Software trigger mode. It is true after a pause
			// command and false after a resume command or an interaction marker, even when no task
			// list could be built.
			get;
			set;
		}

		/// <summary>
		/// Template provider
		/// </summary>
		protected TemplateProvider ProtocolTemplate
		{
			get;
			private set;
		}

		/// <summary>
		/// Resolves fileName under the global resources folder and returns an initialized
		/// TemplateProvider. It returns null when the file is missing or when Initialize reports
		/// bad syntax, and both cases are written to the user log with the component's configured
		/// name.
		/// </summary>
		public static TemplateProvider GetTemplateFromFile(string fileName, IHardwareComponent component)
		{
			TemplateProvider result = null;

			// build paths
			string resourcesDirPath = ApplicationEnvironment.Instance.GetFolderPath(SpecialFolder.ProgramResources);
			// For example, "Generic.xml" resolves to
			// <GlobalResourcesDir>\Resources\ProtocolTemplates\Generic.xml.
			string filePath = Path.Combine(Path.Combine(Path.Combine(resourcesDirPath, "Resources"), "ProtocolTemplates"), fileName);

			// load template
			if (File.Exists(filePath))
			{
				result = new TemplateProvider();
				result.FileName = filePath;
				if (!result.Initialize())
				{
					userLog.ErrorFormat("Reading '{0}' fast acquisition definitions failed: Found bad syntax in file '{1}'.", component.Configuration.Name, filePath);
					result = null;
				}
			}
			else
			{
				userLog.ErrorFormat("Reading '{0}' fast acquisition definitions failed: File '{1}' doesn't exist.", component.Configuration.Name, filePath);
			}

			return result;
		}

		/// <summary>
		/// The executer starts in the Clean state with NoTrigger. If Generic.xml cannot be loaded,
		/// ProtocolTemplate stays null, and CreateTasks then returns null for the External and
		/// ring-buffer cases.
		/// </summary>
		public LowLevelProtocolExecuterBase(IHardwareComponent component)
		{
			this.Component = component;
			this.TriggerMode = ExperimentTriggerMode.NoTrigger;
			this.CurrentState = ExecuterState.Clean;

			this.Parameters = new LowLevelProtocolParameterEntryList();
			// Information starts as a success entry, and BeginSetup clears it at the start of
			// every setup.
			this.Information = new LowLevelProtocolComponentInformation(Component.ComponentId, Component.Configuration.Name, UserInformationType.Info, "Full success");

			// load all protocols defined for this component
			this.ProtocolTemplate = GetTemplateFromFile("Generic.xml", component);

			this.SetupIsInRingBufferPauseMode = false;
		}

		/// <summary>Performs the begin-setup actions</summary>
		/// <param name="triggerMode">Trigger mode to prepare for</param>
		/// <remarks>The base function does only some sanity checks and resets the state</remarks>
		public virtual void BeginSetup(ExperimentTriggerMode triggerMode)
		{
			const string methodName = "BeginSetup()";

			if (log.IsDebugEnabled)
			{
				log.DebugFormat(this + "BeginSetup( triggerMode:{0} )", triggerMode.ToString());
			}

			// Information is cleared before the state check, so even a rejected call resets it.
			Information.Clear();
			if (!IsStateOkForBeginSetup)
			{
				log.Error(this + methodName + ": Component must not be called if currentState == " + this.CurrentState.ToString());
				return;
			}

			// A second call keeps the parameters already collected and the first trigger mode.
			if (this.CurrentState == ExecuterState.BeginSetup)
			{
				// no deed if this method is called twice
				return;
			}

			// Drops the parameter sets collected during the previous setup before new commands are
			// converted.
			this.Parameters.Clear();

			this.TriggerMode = triggerMode;
			this.CurrentState = ExecuterState.BeginSetup;
		}

		/// <summary>
		/// The base class ignores markers; derived executers may override this hook.
		/// </summary>
		public virtual void AddMarker(HighLevelProtocolMarker marker)
		{
		}

		/// <summary>
		/// Performs mapping of Low-level Protocol Client's command to a list of executable tasks in the acquisition engine
		/// </summary>
		/// <param name="command">Command for the task list</param>
		/// <param name="data">An array of data for the task list.</param>
		/// <returns>A list of executable tasks for the acquisition engine.</returns>
		public virtual LowLevelProtocolTaskList CreateTasks(
			HighLevelProtocolCommandBase command,
			params object[] data)
		{
			// lpt stays null whenever no template section can be found or loaded, and a null
			// return is logged at the end.
			LowLevelProtocolTaskList lpt = null;
			ParameterCollection protocolParams = null;

			// ApplyParameters contains additional information
			var applyParameter = command as HighLevelProtocolApplyParameters;
			var trigger = this.TriggerMode;

			if (applyParameter != null)
			{
				protocolParams = applyParameter.Parameters;
				// Without UseTrigger, an apply-parameters command is converted as externally
				// triggered, whatever the experiment's mode. For example, TriggerMode Software
				// with UseTrigger false takes the External branch below.
				trigger = applyParameter.UseTrigger ? this.TriggerMode : ExperimentTriggerMode.External;
			}

			if (IsStateOkForCreateTask)
			{
				this.CurrentState = ExecuterState.SetupIsRunning;

				// Only triggered parameter sets are kept in Parameters, each tagged with the
				// command's experiment state, so that EndSetup can prepare them.
				if (protocolParams != null && applyParameter != null && applyParameter.UseTrigger)
				{
					Parameters.Add(new LowLevelProtocolParameterEntry(new ParameterCollectionGroup(protocolParams), command.ExperimentState));
				}

				switch (trigger)
				{
					case ExperimentTriggerMode.Classic:
						log.Warn(this + "CreateTasks(): ExperimentTriggerMode.Classic needs currently no protocol!");
						break;

					case ExperimentTriggerMode.External:
						if (this.ProtocolTemplate != null)
						{
							// assemble lookup keywords
							string templateKey = trigger.GetType().Name + "." + trigger.ToString();
							List<Tuple<string, string>> replaceKeywords = new List<Tuple<string, string>>();
							string taskListXmlString = string.Empty;

							// initialize macro arguments if required
							string executeValue = string.Empty;
							// ExecuteData depends on the command: the quoted parameter XML for
							// apply-parameters, the quoted experiment-state XML for pause or
							// resume, the marker id for an interaction marker, and an empty string
							// for anything else.
							if (applyParameter != null && protocolParams != null)
							{
								executeValue = Helper.GetQuotedXml(protocolParams);
							}
							else if (command is HighLevelProtocolPauseRingbufferMode || command is HighLevelProtocolResumeRingbufferMode)
							{
								executeValue = Helper.GetQuotedXml(command.ExperimentState);
							}
							else if (command is HighLevelProtocolInteractionMarker)
							{
								executeValue = (command as HighLevelProtocolInteractionMarker).MarkerId;
							}

							// default macro arguments
							replaceKeywords.Add(new Tuple<string, string>("ComponentId", this.Component.ComponentId));
							replaceKeywords.Add(new Tuple<string, string>("Command", command.GetName()));
							replaceKeywords.Add(new Tuple<string, string>("ExecuteData", executeValue));
							replaceKeywords.Add(new Tuple<string, string>("ExecutedData", string.Empty));
							// Only the External branch supplies a Timeout keyword; the Software
							// branch below omits it.
							replaceKeywords.Add(new Tuple<string, string>("Timeout", this.Component.Timeout.ToString()));

							// get xml-template based on template-key and replace keywords
							if (this.ProtocolTemplate.GetTemplate(templateKey, replaceKeywords, out taskListXmlString))
							{
								// deserialize xml-template and convert it to a task list
								lpt = new LowLevelProtocolTaskList();
								// The task list is parsed from the template XML after the keywords
								// have been replaced. If GetTemplate returns false, lpt stays
								// null.
								lpt.LoadFromXmlString(taskListXmlString);
							}
						}
						break;

					case ExperimentTriggerMode.Software:
						// use a different setup if we want to enter or resume ring buffer pause
						// mode
						if (command is HighLevelProtocolPauseRingbufferMode ||
							command is HighLevelProtocolResumeRingbufferMode ||
							command is HighLevelProtocolInteractionMarker)
						{
							// check the low-level protocol first and try to find a ring buffer pause section
							if (this.ProtocolTemplate != null)
							{
								// assemble lookup keywords
								string templateKey = trigger.GetType().Name + "." + ExperimentTriggerMode.External.ToString();
								// Software mode reuses the External template section. The type
								// name comes from trigger and the member name is fixed, so the key
								// is "ExperimentTriggerMode.External".
								List<Tuple<string, string>> replaceKeywords = new List<Tuple<string, string>>();
								string taskListXmlString = string.Empty;

								// initialize macro arguments if required
								string executeValue = string.Empty;
								if (command is HighLevelProtocolPauseRingbufferMode || command is HighLevelProtocolResumeRingbufferMode)
								{
									executeValue = Helper.GetQuotedXml(command.ExperimentState);
								}
								else if (command is HighLevelProtocolInteractionMarker)
								{
									executeValue = (command as HighLevelProtocolInteractionMarker).MarkerId;
								}

								// default macro arguments
								replaceKeywords.Add(new Tuple<string, string>("ComponentId", this.Component.ComponentId));
								replaceKeywords.Add(new Tuple<string, string>("Command", command.GetName()));
								replaceKeywords.Add(new Tuple<string, string>("ExecuteData", executeValue));
								// ExecutedData is always empty here, just as in the External
								// branch.
								replaceKeywords.Add(new Tuple<string, string>("ExecutedData", string.Empty));

								// get xml-template based on template-key and replace keywords
								if (this.ProtocolTemplate.GetTemplate(templateKey, replaceKeywords, out taskListXmlString))
								{
									// deserialize xml-template and convert it to a task list
									lpt = new LowLevelProtocolTaskList();
									lpt.LoadFromXmlString(taskListXmlString);
								}
							}

							// The flag is set even when the template lookup above produced no task
							// list.
							this.SetupIsInRingBufferPauseMode = command is HighLevelProtocolPauseRingbufferMode;
						}
						else
						{
							// Every other command under a Software trigger throws, including
							// apply-parameters with UseTrigger true.
							log.Error(this + "CreateTasks(): Component does not support " + trigger.ToString() + " trigger with command " + command.GetName() + ".");
							throw new System.NotSupportedException(this.Component.ComponentId + " does not support " + trigger.ToString() + " trigger with command " + command.GetName() + ".");
						}
						break;

					default:
						// programming error - TriggerMode 'SinglePictureAcquisition' needs to be processed separate!!!
						log.Error(this + "CreateTasks(): Component does not support " + trigger.ToString() + " trigger.");
						// Every other mode throws, including NoTrigger, which the constructor
						// sets.
						throw new System.NotSupportedException(this.Component.ComponentId + " does not support " + trigger.ToString() + " trigger.");
				}
			}
			else
			{
				// This is not allowed - a faulty operation comes not only from a faulty experiment
				// but also from a programming error and/or a design error!
				log.Error(this + "CreateTasks(): Component must not be called if currentState == " + this.CurrentState.ToString());
				// A call in the wrong state throws, and CurrentState is left unchanged.
				throw new System.NotSupportedException();
			}

			if (lpt == null)
			{
				log.Error(this + "CreateTasks(): Unable to create task list!");
			}

			return lpt;
		}

		/// <summary>Performs the end-setup actions.</summary>
		/// <returns>TRUE if no error occurs; FALSE otherwise</returns>
		public virtual bool EndSetup()
		{
			const string methodName = "EndSetup()";

			if (log.IsDebugEnabled)
			{
				log.Debug(this + methodName);
			}

			if (!IsStateOkForEndSetup)
			{
				log.Error(this + methodName + ": Component must not be called if currentState == " + CurrentState.ToString());
				return false;
			}

			this.CurrentState = ExecuterState.SetupDone;
			// Parameters are prepared for the low-level protocol here. The flag passed in is true
			// unless ActionManager lists this component in its merge exclusion list.
			this.Parameters.PrepareParametersForLowLevelProtocol(!ActionManager.Instance.IsInMergeExclusionList(this.Component.ComponentId));

			return true;
		}

		public virtual bool Start(out string description)
		{
			const string methodName = "Start()";

			if (log.IsDebugEnabled)
			{
				log.Debug(this + methodName);
			}

			description = String.Empty;

			if (!IsStateOkForStart)
			{
				description = methodName + ": Component must not be called if currentState == " + this.CurrentState.ToString();
				log.Error(description);
				return false;
			}

			this.CurrentState = ExecuterState.Started;
			return true;
		}

		/// <summary>Switches camera to ring-buffer-mode-pause.</summary>
		/// <param name="experimentState">Experiment state info.</param>
		public virtual bool PauseRingbufferMode(ExperimentStateData experimentState)
		{
			const string methodName = "PauseRingbufferMode()";

			if (log.IsDebugEnabled)
			{
				log.Debug(this + methodName);
			}

			// The base version only logs and reports success; the fast-message handler still sends
			// its reply afterwards.
			return true;
		}

		/// <summary>Resumes from ring-buffer-mode-pause.</summary>
		/// <param name="experimentState">Experiment state info.</param>
		public virtual bool ResumeRingbufferMode(ExperimentStateData experimentState)
		{
			const string methodName = "ResumeRingbufferMode()";

			if (log.IsDebugEnabled)
			{
				log.Debug(this + methodName);
			}

			return true;
		}

		public virtual bool ExecuteFastMessage(string dataKey, string data)
		{
			const string methodName = "ExecuteFastMessage()";

			// An empty key is rejected before the state check, so nothing is logged for it.
			if (string.IsNullOrEmpty(dataKey))
			{
				return false;
			}

			if (!IsStateOfForFastMessage)
			{
				log.Error(this + methodName + ": Component must not be called if currentState == " + this.CurrentState.ToString());
				return false;
			}

			try
			{
				switch (dataKey)
				{
					case "ApplyParameters":
						// Once PerformAsync has started the change, a handle that is already
						// signalled is answered on the calling thread. Otherwise a
						// highest-priority dedicated thread waits and replies, so the caller
						// returns at once. Either way the reply echoes the original data.
						if (Component.PerformAsync(data))
						{
							if (Component.WaitHandle.WaitOne(0))
							{
								WaitHandleAndRespond(dataKey, data);
							}
							else
							{
								var ar = new WaitForPerformAsync(this, dataKey, data);
								var t = new Thread(new ThreadStart(ar.WaitHandleAndRespond)) {Priority = ThreadPriority.Highest};

								t.Start();
							}
						}
						else
						{
							// A failed PerformAsync is only logged: no reply is sent, and the
							// method still returns true.
							log.ErrorFormat(this + methodName + ": PerformAsync({0}) failed!", data);
							break;
						}
						break;

					case "PauseRingbufferMode":
						// The delegate runs on a thread-pool thread through BeginRunAndReply, so
						// the caller returns true at once. The empty reply is sent even when the
						// switch fails or throws.
						Action pauseRingbuffer = delegate
						{
							if (!PauseRingbufferMode(new ExperimentStateData().LoadFromXmlString(data)))
							{
								log.Error(this + methodName + ": Problem while switching to ring buffer mode pause!");
							}
						};

						BeginRunAndReply(dataKey, pauseRingbuffer);
						break;

					case "ResumeRingbufferMode":
						Action resumeRingbuffer = delegate
						{
							if (!ResumeRingbufferMode(new ExperimentStateData().LoadFromXmlString(data)))
							{
								log.Error(this + methodName + ": Problem while resuming from ring buffer pause!");
							}
						};

						BeginRunAndReply(dataKey, resumeRingbuffer);
						break;

					// The interaction is run by the component's InteractionBehavior, when it has
					// one, before the empty reply is sent.
					case "InteractionMarker":
						Action runInteraction = delegate
						{
							// let the interaction in the interaction service run
							if (this.Component.InteractionBehavior != null)
							{
								this.Component.InteractionBehavior.PerformInteractionMarker(data);
							}
							else
							{
								log.Error(this + methodName + ": No InteractionBehavior implemented for this component!");
							}
						};

						BeginRunAndReply(dataKey, runInteraction);
						break;

					default:
						// An unknown key returns false without sending a reply.
						return false;
				}

				return true;
			}
			catch (Exception ex)
			{
				// Only exceptions raised while a request is being started land here; the work run
				// later on other threads is outside this try.
				log.ErrorFormat(this + methodName + ": Exception while processing command type '{0}': {1}.", dataKey, ex);
				return false;
			}
		}

		/// <summary>
		/// Runs the work on a thread-pool thread and then sends the empty reply for dataKey, also
		/// when the work throws. The exception is logged there, because the caller has already
		/// returned.
		/// </summary>
		protected void BeginRunAndReply(string dataKey, Action work)
		{
			Action run = delegate
			{
				try
				{
					work();
				}
				catch (Exception ex)
				{
					log.ErrorFormat(this + "ExecuteFastMessage(): Exception while processing command type '{0}': {1}.", dataKey, ex);
				}
				finally
				{
					LowLevelProtocolClient.Instance.SendDataToFastConnection(Component.ComponentId, dataKey, string.Empty);
				}
			};

			run.BeginInvoke(null, null);
		}

		/// <summary>Performs a synchronous WaitHandle operation and answers with a FastMessage to LL-Protocol client.</summary>
		public void WaitHandleAndRespond(string responseDataKey, string responseData)
		{
			const string methodName = "WaitHandleAndRespond()";

			try
			{
				if (Log4NetWrapperBase.IsFullLoggingLevelEnabled)
				{
					log.Debug(this + methodName + ": started!");
				}

				if (!Component.WaitHandle.WaitOne(Component.Timeout))
				{
					log.Error(this + methodName + ": timeout (" + Component.Timeout + "ms) received while switching component!");
				}

				LowLevelProtocolClient.Instance.SendDataToFastConnection(
					Component.ComponentId,
					responseDataKey,
					responseData);
			}
			catch (Exception ex)
			{
				log.Error(this + methodName + ": Exception occured: " + ex.Message);
				throw;
			}
			finally
			{
				if (Log4NetWrapperBase.IsFullLoggingLevelEnabled)
				{
					log.Debug(this + methodName + ": done.");
				}
			}
		}

		public virtual bool ReceiveFastVariables(string dataKey, LowLevelProtocolVariables variables)
		{
			// An empty variable set returns false. The base version only logs the variables and
			// accepts them.
			if (variables.Count < 1)
			{
				return false;
			}

			if (log.IsDebugEnabled)
			{
				string msg = this + "ReceiveFastVariables(): DataKey: \"" + dataKey + "\". Variables received: " + variables.ToString();
				log.Debug((msg));
			}

			return true;
		}

		public virtual bool Stop()
		{
			const string methodName = "Stop()";

			if (log.IsDebugEnabled)
			{
				log.Debug(this + methodName);
			}

			// Setting Stopped lets Start or BeginSetup be called next.
			this.CurrentState = ExecuterState.Stopped;
			if (!IsStateOkForStop)
			{
				log.Error(this + methodName + ": Component must not be called if currentState == " + CurrentState.ToString());
				return false;
			}

			return true;
		}

		public override string ToString()
		{
			// This text is the prefix of every log message that this executer writes.
			return Component.ToString();
		}

		/// <summary>
		/// Builds a task list with one StartAction task from an RtSettings XML string. An empty
		/// input gives an empty list for this component, and a root not named RtSettings is wrapped
		/// in a new RtSettings element. For example, &lt;RtSettings
		/// Name="A"&gt;&lt;G&gt;&lt;C/&gt;&lt;/G&gt;&lt;/RtSettings&gt; yields task "A" with the
		/// command deserialized from C.
		/// </summary>
		protected LowLevelProtocolTaskList ConvertMtbRealtimeSettings(string realtimeSettings)
		{
			var ptl = new LowLevelProtocolTaskList(string.Empty, this.Component.ComponentId);

			if (string.IsNullOrEmpty(realtimeSettings))
			{
				return ptl;
			}

			IXStorage settingsStorage;
			var xs = XStorage.Parse(realtimeSettings);
			if (xs.Name == "RtSettings")
			{
				settingsStorage = xs;
			}
			else
			{
				settingsStorage = new XStorage("RtSettings");
				settingsStorage.AddElement(xs);
			}

			// The name comes from the root's Name attribute; a wrapped root has none, so the list
			// and task names are empty.
			ptl.Name = settingsStorage.GetAttributeValue("Name", String.Empty);
			var te = ptl.CreateNewTask(
				ptl.Name,
				LowLevelProtocolTask.LowLevelProtocolTaskType.StartAction,
				LowLevelProtocolTask.LowLevelProtocolTaskAccuracy.High,
				LowLevelProtocolTask.LowLevelProtocolTaskBinding.Strong,
				null);

			var stgs = settingsStorage.GetElements(null);
			foreach (var stg in stgs)
			{
				// Commands sit two levels below the root, and each element is deserialized
				// independently, so one bad element does not stop the others.
				var cmdStgs = stg.GetElements(null);
				foreach (var cmdStg in cmdStgs)
				{
					object deserializedCmdObject;
					if (DataContainerElement.DeserializeObject(cmdStg, out deserializedCmdObject))
					{
						LowLevelProtocolCommand deserializedCommand = deserializedCmdObject as LowLevelProtocolCommand;
						if (deserializedCommand != null)
						{
							// Each command is stamped with this component as its owner before it
							// is added to the single task.
							deserializedCommand.Owner = Component.ComponentId;
							te.CommandList.Add(deserializedCommand);
						}
						else
						{
							log.Warn("CreateTasks(): deserialized object is no LowLevelProtocolCommand!");
						}
					}
					else
					{
						log.Warn("CreateTasks(): failed to deserialize LowLevelProtocolCommand!");
					}
				}
			}
			return ptl;
		}
	}
}
