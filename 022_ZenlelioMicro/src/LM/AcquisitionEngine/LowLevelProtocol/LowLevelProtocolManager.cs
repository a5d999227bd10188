/*
 * Drives low-level protocols on a real-time server through one shared client. Initialize registers
 * the message types, gets the client and subscribes to its unrequested slow messages. After that,
 * each request method sends one message and counts it a success only when the transfer reports
 * ALLOK and the reply is zero. A run subscribes to fast data and waits for the "Protocol started"
 * text, then a thread-pool worker waits for "Protocol ended" and for the server's run response.
 * Two ManualResetEvents carry that hand-off between the receive handlers and the waiting thread.
 * Fast data texts and data containers become ExecutionEvent notifications, which the manager also
 * consumes itself to track the paused state.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;

using Zenlelio.Micro.Components.RTServer;
using Zenlelio.Micro.LM.AcquisitionEngine;
using Zenlelio.Micro.LM.AcquisitionEngine.LowLevelProtocol;
using static Zenlelio.Micro.LM.AcquisitionEngine.LowLevelProtocol.ProtocolMessages;
using Zenlelio.Micro.Components.RTServer.Messages;

namespace Zenlelio.Micro.LM.AcquisitionEngine.LowLevelProtocol
{
    /// <summary>
    /// Holds a single client link in llpClientAccess; most request methods check it through
    /// IsInitialized, or check the running flag, before sending, and otherwise return false or
    /// default outputs.
    /// </summary>
    public class LowLevelProtocolManager : ILowLevelProtocolManager, INotifyPropertyChanged
    {
    
        /// <summary>
        /// holds the Log.
        /// </summary>
        private static readonly Diagnostics.ILog2 log = Diagnostics.Log4NetWrapper.GetLogger(typeof(LowLevelProtocolManager));

        /// <summary>
        /// <see cref="System.ComponentModel.PropertyChangedEventArgs"/>
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        #region LowLevelProtocolManager class specific declaration
        
        /// <summary>
        /// Carries one send-data message from a running protocol: the recipient and key from the
        /// container attributes, and its Data value as text. The fast data handler builds it only
        /// when the recipient is non-empty.
        /// </summary>
        public class ExecutionFastDataReceivedEventArgs : EventArgs
        {
            public ExecutionFastDataReceivedEventArgs(string recipient, string dataKey, string data)
            {
                this.Recipient = recipient;
                this.DataKey = dataKey;
                this.Data = data;
            }

            public string Recipient
            {
                get;
                set;
            }

            public string DataKey
            {
                get;
                set;
            }

            public string Data
            {
                get;
                set;
            }
        }

        /// <summary>
        /// Carries a send-variables message. The constructor copies every container element whose
        /// value is a LowLevelProtocolVariableBase into Variables, keyed by the variable's Id, and
        /// skips all other elements.
        /// </summary>
        public class ExecutionFastVariablesReceivedEventArgs : EventArgs
        {
            /// <summary>
            /// Filled only in the constructor; the Variables getter returns this same instance, so
            /// every handler of one event sees and can change one shared collection.
            /// </summary>
            private readonly LowLevelProtocolVariables variables = new LowLevelProtocolVariables();

            public ExecutionFastVariablesReceivedEventArgs(DataContainer container)
            {
                // Recipient and DataKey are copied from the container attributes; unlike the
                // send-data path, an empty recipient is not rejected here.
                Recipient = container.GetAttribute("Recipient").ToString();
                DataKey = container.GetAttribute("DataKey").ToString();

                // Walks all elements, so a container holding a Data element and two variables
                // yields a Variables collection with two entries.
                foreach (KeyValuePair<string, DataContainerElement> element in container.AllData)
                {
                    LowLevelProtocolVariableBase dataSetValue = container.GetDataValue(element.Key) as LowLevelProtocolVariableBase;
                    if (dataSetValue != null)
                    {
                        variables.Add(dataSetValue.Id, dataSetValue);
                    }
                }
            }

            public string Recipient
            {
                get;
                set;
            }

            public string DataKey
            {
                get;
                set;
            }

            public string Data
            {
                get;
                set;
            }

            public LowLevelProtocolVariables Variables
            {
                get
                {
                    return variables;
                }
            }

            /// <summary>
            /// Builds one log line such as Recipient: "x" DataKey: "y" Variables:, followed by the
            /// collection's own ToStringEx text.
            /// </summary>
            public string ToStringEx()
            {
                return "Recipient: \"" + Recipient + "\" DataKey: \"" + DataKey + "\" Variables: " + Variables.ToStringEx();
            }
        }

        #endregion LowLevelProtocolManager class specific declaration

        /// <summary>
        /// Backing field of Instance, created on first access; Uninitialize clears the client but
        /// keeps this instance.
        /// </summary>
        private static ILowLevelProtocolManager instance = null;

        /// <summary>
        /// Client link to the server; a non-null value means initialized. Uninitialize sets it back
        /// to null, so a later Initialize registers the types and initializes the client again.
        /// </summary>
        private ILowLevelClient llpClientAccess = null;

        /// <summary>
        /// Set by the fast data handler on "Protocol started" and reset on "Protocol ended" and in
        /// run cleanup. RunLowLevelProtocol waits on it to confirm the start, and the worker polls
        /// it to detect the end.
        /// </summary>
        private ManualResetEvent protocolIsReallyRunning = new ManualResetEvent(false);
        /// <summary>
        /// Reset when a run starts; set when the server's LowLevelProtocolRunResponse arrives or
        /// when run cleanup finishes. The worker waits on it after the end so the final feedback is
        /// in place before it is read.
        /// </summary>
        private ManualResetEvent protocolRunResultReached = new ManualResetEvent(false);

        /// <summary>
        /// Only Initialize takes this lock; the other methods run without it.
        /// </summary>
        private object syncBlock = new object();

        private bool protocolIsRunning = false;
        /// <summary>
        /// Changed only by ExecutionEventOccurred from server-reported state notifications, never
        /// by PauseLowLevelProtocol itself.
        /// </summary>
        private bool protocolIsPaused = false;

        /// <summary>
        /// Feedback of the latest run. RunLowLevelProtocol preloads it with a "No response
        /// reached!" error, and the slow message handler replaces it with the server's feedbacks,
        /// so a run whose response never arrives reads as failed.
        /// </summary>
        private LowLevelProtocolFeedbackContainer asyncResultOfLastProtocolRun = new LowLevelProtocolFeedbackContainer();

        /// <summary>
        /// Gets the only instance of the low level protocol manager
        /// <seealso cref="ILowLevelProtocolManager"/>
        /// </summary>
        public static ILowLevelProtocolManager Instance
        {
            get
            {
                // Created lazily on first read; the new manager is not initialized yet, so callers
                // still need Initialize or AutoInitialize.
                if (instance == null)
                {
                    instance = new LowLevelProtocolManager();
                }
                return instance;
            }
        }

        /// <summary>
        /// Raised for run-state changes and for data or variable messages from a running protocol.
        /// Initialize subscribes the manager's own ExecutionEventOccurred, so the paused state is
        /// tracked even with no outside listener.
        /// </summary>
        public event EventHandler ExecutionEvent;

        /// <summary>
        /// Checks, whether initialize call was successful or not
        /// </summary>
        public bool IsInitialized
        {
            get
            {
                return llpClientAccess != null;
            }
        }

        public bool IsProtocolRunning
        {
            get 
            { 
                return protocolIsRunning; 
            }
            private set 
            {
                // Compares before storing, so PropertyChanged fires only on a real change; setting
                // true twice raises one notification.
                bool changed = value != protocolIsRunning;
                protocolIsRunning = value;
                if (changed)
                {
                    OnPropertyChanged("IsProtocolRunning");
                }
            }
        }

        public bool IsProtocolPaused
        {
            // Has no change notification, unlike IsProtocolRunning.
            get
            {
                return protocolIsPaused;
            }
        }
        /// <summary>
        /// Set when a stop request is sent, whatever its outcome, and cleared only when the next
        /// run starts.
        /// </summary>
        public bool IsProtocolStopping
        {
            get;
            private set;
        }

        /// <summary>
        /// Initializes the LowLevelProtocolManager and its depending data structures.
        /// </summary>
        public bool Initialize()
        {
            // The lock stops two concurrent first calls from both registering types and fetching
            // the client.
            lock (syncBlock)
            {
                try
                {
                    // Registration and client setup run only while no client is held; on later
                    // calls only the event subscriptions below run again.
                    if (llpClientAccess == null)
                    {
                        // register classes
                        DataContainerElement.Register("AddLowLevelProtocol", typeof(AddLowLevelProtocolRequest));
                        // Each Register call links a message key to the class used for it. The
                        // slow message handler depends on "LowLevelProtocolRunResponse" arriving
                        // as a LowLevelProtocolRunResponse instance, and ignores it otherwise.
                        DataContainerElement.Register("RemoveLowLevelProtocol", typeof(RemoveLowLevelProtocolRequest));
                        DataContainerElement.Register("SelectLowLevelProtocol", typeof(SelectLowLevelProtocolRequest));
                        DataContainerElement.Register("RunLowLevelProtocol", typeof(RunLowLevelProtocolRequest));
                        DataContainerElement.Register("LowLevelProtocolRunResponse", typeof(LowLevelProtocolRunResponse));
                        DataContainerElement.Register("PauseLowLevelProtocolRequest", typeof(PauseLowLevelProtocolRequest));
                        DataContainerElement.Register("ResumeLowLevelProtocolRequest", typeof(ResumeLowLevelProtocolRequest));
                        DataContainerElement.Register("StopLowLevelProtocol", typeof(StopLowLevelProtocolRequest));
                        DataContainerElement.Register("GetAvailableProtocolsRequest", typeof(GetAvailableProtocolsRequest));
                        DataContainerElement.Register("GetAvailableProtocolsResponse", typeof(GetAvailableProtocolsResponse));
                        DataContainerElement.Register("GetSelectedProtocolNameRequest", typeof(GetSelectedProtocolNameRequest));
                        DataContainerElement.Register("GetSelectedProtocolNameResponse", typeof(GetSelectedProtocolNameResponse));
                        DataContainerElement.Register("GetProtocolVariableValueRequest", typeof(GetProtocolVariableValueRequest));
                        DataContainerElement.Register("GetProtocolVariableValueResponse", typeof(GetProtocolVariableValueResponse));
                        DataContainerElement.Register("SyncTimestampRequest", typeof(SyncTimestampRequest));
                        DataContainerElement.Register("ChangeTimeSeriesIntervalOfCurrentSelectedExperiment", typeof(ChangeTimeSeriesIntervalOfCurrentSelectedExperiment));

                        // Protocol content classes are registered under their own type names, so
                        // renaming one of these classes changes its key.
                        DataContainerElement.Register(typeof(LowLevelProtocol).Name, typeof(LowLevelProtocol));
                        DataContainerElement.Register(typeof(LowLevelProtocolSequence).Name, typeof(LowLevelProtocolSequence));
                        DataContainerElement.Register(typeof(LowLevelProtocolVariable).Name, typeof(LowLevelProtocolVariable));
                        DataContainerElement.Register(typeof(LowLevelProtocolVariableInt64).Name, typeof(LowLevelProtocolVariableInt64));
                        DataContainerElement.Register(typeof(LowLevelProtocolVariableDouble).Name, typeof(LowLevelProtocolVariableDouble));
                        DataContainerElement.Register(typeof(LowLevelProtocolWaitCommand).Name, typeof(LowLevelProtocolWaitCommand));
                        DataContainerElement.Register(typeof(LowLevelProtocolRtIoSetValueCommand).Name, typeof(LowLevelProtocolRtIoSetValueCommand));

                        // The client is a shared singleton. A null instance or a failed client
                        // Initialize makes this method return false before any event is
                        // subscribed.
                        llpClientAccess = LowLevelProtocolClient.Instance;
                        if (llpClientAccess == null)
                        {
                            log.ErrorFormat(ToString() + "Initialize(): Failed to instanciate LowLevelProtocolClient!");
                            return false;
                        }
                        else
                        {
                            if (!llpClientAccess.Initialize())
                            {
                                log.ErrorFormat(ToString() + "Initialize(): Failed to initialize LowLevelProtocolClient!");
                                llpClientAccess = null;
                                return false;
                            }
                        }
                    }

                    // Subscribes the manager to its own ExecutionEvent, so state notifications
                    // raised in the fast data handler update protocolIsPaused.
                    ExecutionEvent += this.ExecutionEventOccurred;

                    try
                    {
                        // Run responses arrive as unrequested slow messages, so this subscription
                        // must exist before a run for the server's answer to set
                        // protocolRunResultReached.
                        llpClientAccess.ReceivedUnrequestedSlowMessageEvent -= this.ReceivedSlowMessageEventHandler;
                        llpClientAccess.ReceivedUnrequestedSlowMessageEvent += this.ReceivedSlowMessageEventHandler;
                        return true;
                    }
                    catch (Exception exc)
                    {
                        log.Error("Initialize(): failed to initialize!");
                        Hardware.ServiceManager.Instance.LogException(exc);
                    }
                }
                finally
                {
                }
                // Reached only when the subscription above throws; the exception has already been
                // logged through the service manager.
                return false;
            }
        }

        /// <summary>
        /// Initializes the manager unless it is already initialized.
        /// </summary>
        public bool AutoInitialize()
        {
            // Returns early, so a repeated call neither runs Initialize nor adds the event
            // handlers again.
            if (IsInitialized)
            {
                return true;
            }

            // The return value of Initialize is ignored; success is judged by whether a client is
            // now held.
            Initialize();

            // check, whether initialization was successful or not
            if (!IsInitialized)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Uninitializes LowLevelProtocolManager including its depending data structures.
        /// </summary>
        public bool Uninitialize()
        {
            // Removes the self-subscription made in Initialize; the client's Uninitialize runs
            // before the reference is cleared.
            ExecutionEvent -= this.ExecutionEventOccurred;

            if (llpClientAccess != null)
            {
                llpClientAccess.ReceivedUnrequestedSlowMessageEvent -= this.ReceivedSlowMessageEventHandler;
                llpClientAccess.Uninitialize();
                llpClientAccess = null;
            }

            return true;
        }

        /// <summary>
        /// Adds a protocol to the low level protocol client. 
        /// </summary>
        public bool AddLowLevelProtocol(LowLevelProtocol protocol)
        {
            // Starts at -1, so only a reply that writes 0 counts as success.
            int responseValue = -1;

            if (IsInitialized)
            {
                int numCommands = protocol.GetCommandCount();
                // The timeout grows with protocol size: 10 ms per command on top of a 20 s base,
                // so a 500-command protocol gets 500 * 10 + 20000 = 25000 ms.
                int timeout = numCommands * 10 + 20000;

                MessageBase.MessageBaseError e;

                AddLowLevelProtocolRequest request = new AddLowLevelProtocolRequest(protocol);
                e = llpClientAccess.SendMessage(request, timeout, ref responseValue);
                // Success needs a clean transfer and a zero server reply; any other reply value
                // shows up only as false.
                if (e == MessageBase.MessageBaseError.ALLOK && responseValue == 0)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Removes a protocol from the low level protocol client list of protocols 
        ///  if it is not selected. The selected protocol can only be removed by explicitly
        ///  selecting another protocol or disabling the functionality.
        /// </summary>
        public bool RemoveLowLevelProtocol(string protocolKey)
        {
            if (IsInitialized)
            {
                int responseValue = -1;


                RemoveLowLevelProtocolRequest request = new RemoveLowLevelProtocolRequest(protocolKey);
                // Uses a fixed 1000 ms timeout, like the other single-step requests.
                MessageBase.MessageBaseError e = llpClientAccess.SendMessage(request, 1000, ref responseValue);

                if (e == MessageBase.MessageBaseError.ALLOK && responseValue == 0)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Gets a list of available protocols that are added by AddLowLevelProtocol. 
        /// </summary> 
       public bool GetAvailableLowLevelProtocols(out List<string> protocolNames)
        {
            bool function_result = false;

            // protocolNames stays null on every failure path, so callers must check the return
            // value before using the list.
            protocolNames = null;
            if (IsInitialized)
            {
               GetAvailableProtocolsRequest request = new GetAvailableProtocolsRequest();
                Response response = null;
               MessageBase.MessageBaseError e = llpClientAccess.SendMessage(request, 1000, ref response);

               // Besides ALLOK and a zero ReturnValue, the response must be a
               // GetAvailableProtocolsResponse; if it is another type, the method returns false
               // although the server reported success.
               if (e == MessageBase.MessageBaseError.ALLOK && response.ReturnValue == 0)
               {
                   GetAvailableProtocolsResponse pResponse = response as GetAvailableProtocolsResponse;
                   if (pResponse != null)
                   {
                       protocolNames = pResponse.ProtocolNames;
                       function_result = true;
                   }
               }
           }
           return function_result;
        }

        /// <summary>
        /// Selects an already added low level protocol by given name.
        /// </summary> 
        public bool SelectLowLevelProtocol(string protocolName)
        {
            if (IsInitialized)
            {
                int responseValue = -1;

                SelectLowLevelProtocolRequest request = new SelectLowLevelProtocolRequest(protocolName);

                MessageBase.MessageBaseError e = llpClientAccess.SendMessage(request, 1000, ref responseValue);
                if (e == MessageBase.MessageBaseError.ALLOK && responseValue == 0)
                {
                    return true;
                }
            }
            return false;
        }
        
        /// <summary>
        /// Get currently selected named low level protocol
        /// </summary> 
        public bool GetSelectedLowLevelProtocolName(out string protocolName)
        {
            bool function_result = false;

            // On failure an empty name is returned, not null.
            protocolName = string.Empty;
            if (IsInitialized)
            {
                GetSelectedProtocolNameRequest request = new GetSelectedProtocolNameRequest();
                Response response = null;

                MessageBase.MessageBaseError e = llpClientAccess.SendMessage(request, 1000, ref response);

                if (e == MessageBase.MessageBaseError.ALLOK && response.ReturnValue == 0)
                {
                    GetSelectedProtocolNameResponse pResponse = response as GetSelectedProtocolNameResponse;
                    if (pResponse != null)
                    {
                        protocolName = pResponse.ProtocolName;
                        function_result = true;
                    }
                }
            }
            return function_result;
        }

        /// <summary>
        /// get the value of a protocol variable
        /// </summary> 
        public bool GetLowLevelProtocolVariableValue(string variableName, out double variableValue)
        {
            bool function_result = false;

            // On failure 0.0 is returned, which only the return flag tells apart from a real zero
            // value.
            variableValue = 0.0;
            if (IsInitialized)
            {
                GetProtocolVariableValueRequest request = new GetProtocolVariableValueRequest(variableName);
                Response response = null;

                MessageBase.MessageBaseError e = llpClientAccess.SendMessage(request, 1000, ref response);

                if (e == MessageBase.MessageBaseError.ALLOK && response.ReturnValue == 0)
                {
                    GetProtocolVariableValueResponse pResponse = response as GetProtocolVariableValueResponse;
                    if (pResponse != null)
                    {
                        variableValue = pResponse.VariableValue;
                        function_result = true;
                    }
                }
            }
            return function_result;
        }

        /// <summary>
        /// Executes a protocol. 
        /// </summary>
        public bool RunLowLevelProtocol(bool async, ref LowLevelProtocolFeedbackContainer error)
        {
            int responseValue = -1;
            bool workerLaunched = false;
            var watch = new Zenlelio.Micro.Hardware.TickStopWatch();

            // The caller's container is cleared first, so feedback from an earlier run never mixes
            // into this result.
            error.Clear();

            if (!IsInitialized)
            {
                error.AddFeedback(new LowLevelProtocolFeedback(Diagnostics.UserInformationType.Error, "Low level protocol manager not initialized!"));
                return false;
            }

            // Run state is prepared before anything is sent. The result signal is cleared, the
            // running flag is raised with a PropertyChanged, an earlier stop request is forgotten,
            // and the last-run feedback is preloaded with an error that only a server run response
            // replaces.
            protocolRunResultReached.Reset();
            IsProtocolRunning = true;
            IsProtocolStopping = false;
            asyncResultOfLastProtocolRun.Clear();
            asyncResultOfLastProtocolRun.AddFeedback(Diagnostics.UserInformationType.Error, "No response reached!");

            // Fast data is subscribed before the request is sent, so the "Protocol started" text
            // cannot be missed.
            llpClientAccess.ReceivedFastDataEvent += this.ReceivedFastDataEventHandler;
            try
            {
                RunLowLevelProtocolRequest request = new RunLowLevelProtocolRequest();
                // A zero reply only confirms that the server took the request; the actual start is
                // signalled separately through fast data.
                MessageBase.MessageBaseError e = llpClientAccess.SendMessage(request, 1000, ref responseValue);
                log.Info("RunLowLevelProtocol(): start protocol ...");

                if (e == MessageBase.MessageBaseError.ALLOK && responseValue == 0)
                {
                    // we wait (blocking) until the low level protocol really started
                    int threadId = 0;
                    // Allows 3000 ms for "Protocol started"; if it does not arrive, the run is
                    // reported as not started and no worker is launched.
                    if (protocolIsReallyRunning.WaitOne(3000) == true)
                    {
                        log.Info("RunLowLevelProtocol(): protocol started at server side ...");
                        watch.ResetAndStart();

                        AsyncDelegate newThread = new AsyncDelegate(WaitUntilLowLevelProtocolEnds);
                        // WaitUntilLowLevelProtocolEnds runs on a thread-pool thread through the
                        // delegate. For a synchronous run this thread then blocks in EndInvoke,
                        // which copies the worker's error back into the caller's variable.
                        IAsyncResult iar = newThread.BeginInvoke(ref error, out threadId, null, null);
                        workerLaunched = true;

                        // wait only for async != true
                        if (async)
                        {
                            // In asynchronous mode the worker is left running and an error is
                            // added at once, so the method returns false while the worker keeps
                            // waiting and does its own cleanup later.
                            error.AddFeedback(new LowLevelProtocolFeedback(Diagnostics.UserInformationType.Error, "Asynchronous run not supported now!"));
                        }
                        else
                        {
                            //wait until thread is finished
                            newThread.EndInvoke(ref error, out threadId, iar);
                        }
                        // For a synchronous run the measured time spans the confirmed start up to
                        // the worker's end.
                        watch.Stop();
                        log.Info("RunLowLevelProtocol(): protocol has ended after " + watch.ElapsedMillisecondsEx + " ms at server side.");
                    }
                    else
                    {
                        error.AddFeedback(new LowLevelProtocolFeedback(Diagnostics.UserInformationType.Error, "Protocol has not been started at server side!"));
                    }
                }
                else if (e == MessageBase.MessageBaseError.ALLOK)
                {
                    // A transfer that worked but got a non-zero reply is reported with that value,
                    // for example "Error '2' occurred while receiving message on server side!".
                    error.AddFeedback(new LowLevelProtocolFeedback(Diagnostics.UserInformationType.Error, "Error '" + responseValue + "' occurred while receiving message on server side!"));
                }
                else
                {
                    error.AddFeedback(new LowLevelProtocolFeedback(Diagnostics.UserInformationType.Error, "Transfer of the command to server failed with error '" + e.ToString() + "'!"));
                }
            }
            catch (Exception exc)
            {
                // Exceptions from sending or waiting become error feedback instead of leaving the
                // method.
                error.AddFeedback(new LowLevelProtocolFeedback(Diagnostics.UserInformationType.Error, "Exception occurred: " + exc.Message));
            }
            finally
            {
                // Synchronous runs clean up here: setting protocolRunResultReached releases
                // anything still waiting for a result, and the running flag drops with a
                // PropertyChanged.
                if(!async)
                {
                    llpClientAccess.ReceivedFastDataEvent -= this.ReceivedFastDataEventHandler;
                    protocolIsReallyRunning.Reset();
                    protocolRunResultReached.Set();
                    IsProtocolRunning = false;
                }
            }

            // Removes the fast data subscription unless a worker was launched; the worker then
            // removes it itself when it finishes.
            if (!workerLaunched)
            {
                llpClientAccess.ReceivedFastDataEvent -= this.ReceivedFastDataEventHandler;
            }

            // Logs once, at the highest level present in the feedback: error first, then warning,
            // then information.
            if (error.Level >= Diagnostics.UserInformationType.Error)
            {
                log.Error("RunLowLevelProtocol(): Error occurred! Description: '" + error.Description + "'!");
            }
            else if (error.Level >= Diagnostics.UserInformationType.Warning)
            {
                log.Warn("RunLowLevelProtocol(): Warning occurred! Description: '" + error.Description + "'!");
            }
            else if (error.Level >= Diagnostics.UserInformationType.Info)
            {
                log.Info("RunLowLevelProtocol(): Information occurred! Description: '" + error.Description + "'!");
            }
            // True unless some feedback reached Error level; warnings and information still count
            // as success.
            return error.Level < Diagnostics.UserInformationType.Error;
        }

        /// <summary>
        /// Matches the signature of WaitUntilLowLevelProtocolEnds so it can be started with
        /// BeginInvoke and finished with EndInvoke, which carry the ref and out arguments across
        /// threads.
        /// </summary>
        private delegate bool AsyncDelegate(ref LowLevelProtocolFeedbackContainer error, out int threadId);

        /// <summary>
        /// Waits until the receiving of the end of the current run low level protocol. 
        /// </summary>
        public bool WaitUntilLowLevelProtocolEnds(ref LowLevelProtocolFeedbackContainer error, out int threadId)
        {
            // threadId is always reported as 0.
            threadId = 0;

            // First polls every 200 ms until the fast data handler resets protocolIsReallyRunning
            // on "Protocol ended"; this phase has no time limit.
            try
            {
                // wait (blocking) until thread 'protocol running' has finished
                while (protocolIsReallyRunning.WaitOne(0) == true)
                {
                    Thread.Sleep(200);
                }

                int i = 0;
                // Then allows up to five rounds of a 1000 ms wait plus a 1000 ms sleep for the run
                // response, about 10 s. When the counter reaches 5, one more 1000 ms wait still
                // runs before the loop ends.
                while (protocolRunResultReached.WaitOne(1000) == false && i < 5)
                {
                    log.Info("waiting for RunResult " + i + " times because t is " + protocolRunResultReached.WaitOne(0) + "!");
                    Thread.Sleep(1000);
                    i++;
                }
                // The caller's container is replaced once the loop ends. The
                // caller then holds the same object as asyncResultOfLastProtocolRun, not a copy,
                // holding either the server's feedbacks or the preloaded error.
                error = asyncResultOfLastProtocolRun;
            }
            catch (Exception exc)
            {
                // Exceptions during the wait are added as error feedback to whatever container
                // error refers to at that moment.
                error.AddFeedback(Diagnostics.UserInformationType.Error, "Exception occurred while waiting for low level protocol end: " + exc.ToString());
            }
            finally
            {
                // Same cleanup as the synchronous path of RunLowLevelProtocol. Whichever side
                // finishes, the subscription is removed, the start signal cleared, the result
                // signal set and the running flag dropped.
                llpClientAccess.ReceivedFastDataEvent -= this.ReceivedFastDataEventHandler;
                protocolIsReallyRunning.Reset();
                protocolRunResultReached.Set();
                IsProtocolRunning = false;
            }
            return error.Level < Diagnostics.UserInformationType.Error;
        }

        /// <summary>
        /// Pauses a running low level protocol 
        /// </summary> 
        public bool PauseLowLevelProtocol()
        {
            // Pause is sent only while the local running flag is set, not merely when initialized,
            // and gets a longer 3000 ms timeout than the other requests.
            if (IsProtocolRunning == true)
            {
                int responseValue = -1;
                PauseLowLevelProtocolRequest request = new PauseLowLevelProtocolRequest();

                MessageBase.MessageBaseError e = llpClientAccess.SendMessage(request, 3000, ref responseValue);
                // True means the server accepted the request; IsProtocolPaused changes only when
                // the "Protocol paused" text later arrives through fast data.
                if (e == MessageBase.MessageBaseError.ALLOK && responseValue == 0)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Resumes a paused protocol 
        /// </summary> 
        public bool ResumeLowLevelProtocol()
        {
            // Like pause, resume requires the local running flag; it uses a 1000 ms timeout.
            if (IsProtocolRunning == true)
            {
                int responseValue = -1;
                ResumeLowLevelProtocolRequest request = new ResumeLowLevelProtocolRequest();

                MessageBase.MessageBaseError e = llpClientAccess.SendMessage(request, 1000, ref responseValue);
                if (e == MessageBase.MessageBaseError.ALLOK && responseValue == 0)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Stops a running protocol. only works when the stop command part of the protocol can start properly. 
        /// </summary> 
        public bool StopLowLevelProtocol()
        {
            if (IsInitialized)
            {
                int responseValue = -1;
                StopLowLevelProtocolRequest request = new StopLowLevelProtocolRequest();

                // The stopping flag is raised before sending and stays set even when the request
                // fails.
                IsProtocolStopping = true;
                MessageBase.MessageBaseError e = llpClientAccess.SendMessage(request, 1000, ref responseValue);
                if (e == MessageBase.MessageBaseError.ALLOK && responseValue == 0)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Changes the time series interval of a running (TimeSeriesCommand) experiment
        /// </summary> 
        public bool ChangeTimeSeriesIntervalOfCurrentSelectedExperiment(double interval)
        {
            if (IsInitialized)
            {
                int responseValue = -1;
                // The interval is passed to the server unchanged, with no local range check.
                ChangeTimeSeriesIntervalOfCurrentSelectedExperiment request = new ChangeTimeSeriesIntervalOfCurrentSelectedExperiment(interval);

                MessageBase.MessageBaseError e = llpClientAccess.SendMessage(request, 1000, ref responseValue);
                if (e == MessageBase.MessageBaseError.ALLOK && responseValue == 0)
                {
                    return true;
                }
            }
            return false;
        }

        protected virtual void OnExecutionEvent(EventArgs e)
        {
            // Copies the delegate to a local, so a handler removed on another thread between the
            // check and the call cannot cause a null invocation.
            EventHandler handler = ExecutionEvent;
            if (handler != null)
            {
                handler(this, e);
            }
            else
            {
                // Having no subscribers is only logged; while initialized this branch is not
                // reached, because the manager subscribes itself.
                log.WarnFormat("OnExecutionEvent(): event executionEvent not linked!");
            }
        }

        protected void ExecutionEventOccurred(object sender, EventArgs e)
        {
            // Only run-state notifications are handled; data and variable event arguments pass
            // through without effect here.
            if (e is ProtocolRunStateChangedEventArgs)
            {
                ProtocolRunStateChangedEventArgs protocolStateChangedEvent = e as ProtocolRunStateChangedEventArgs;
                if (protocolStateChangedEvent != null)
                {
                    log.Debug("ExecutionEventOccurred(): protocol state has changed to '" + protocolStateChangedEvent.ProtocolState + "'.");
                    // Started, Resumed and Ended all clear the paused flag and only Paused sets
                    // it; any other state value leaves it unchanged.
                    switch (protocolStateChangedEvent.ProtocolState)
                    {
                        case ProtocolRunStateChangedEventArgs.ProtocolRunState.Started:
                            protocolIsPaused = false;
                            break;
                        case ProtocolRunStateChangedEventArgs.ProtocolRunState.Paused:
                            protocolIsPaused = true;
                            break;
                        case ProtocolRunStateChangedEventArgs.ProtocolRunState.Resumed:
                            protocolIsPaused = false;
                            break;
                        case ProtocolRunStateChangedEventArgs.ProtocolRunState.Ended:
                            protocolIsPaused = false;
                            break;
                    }
                }
            }
        }

        protected void OnPropertyChanged(string name)
        {
            // Uses the same local-copy pattern as OnExecutionEvent before raising the
            // notification.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }



        /// <summary>
        /// Handles unrequested slow messages; only a 'LowLevelProtocolRunResponse' is evaluated
        /// </summary>
        private void ReceivedSlowMessageEventHandler(object src, ReceivedSlowMessageEventArgs args)
        {
            // Messages that arrive while uninitialized are only logged.
            if (IsInitialized == true)
            {
                if (args != null)
                {
                    if (Diagnostics.Log4NetWrapperBase.IsFullLoggingLevelEnabled)
                    {
                        log.Debug("ReceivedSlowMessageEventHandler(): message: '" + (args.Message != null ? args.Message.Key : "null") + "'");
                    }
                    if (args.Message != null)
                    {
                        // The key match ignores case; any other unrequested message is left
                        // unmarked.
                        if (String.Equals(args.Message.Key, "LowLevelProtocolRunResponse", StringComparison.OrdinalIgnoreCase) == true)
                        {
                            LowLevelProtocolRunResponse runResponse = args.Message as LowLevelProtocolRunResponse;
                            if (runResponse != null)
                            {
                                // A response without feedbacks still signals the result, and the
                                // preloaded "No response reached!" error then stays as the run
                                // outcome.
                                if (runResponse.Feedbacks != null)
                                {
                                    asyncResultOfLastProtocolRun = runResponse.Feedbacks;
                                }
                                protocolRunResultReached.Set();
                                // Marks the message as handled by this manager.
                                args.Executed = true;
                            }
                        }
                    }
                    else
                    {
                        log.Error("ReceivedSlowMessageEventHandler(): message == null!");
                    }
                }
            }
            else
            {
                log.Error("ReceivedSlowMessageEventHandler(): instance not initialized!");
            }
        }

        /// <summary>
        /// Handled the Event if fast Data will be received ("Protocol started" or "Protocol ended" or DataContainer are allowed) 
        /// </summary>
        private void ReceivedFastDataEventHandler(object src, ReceivedFastDataEventArgs args)
        {
            if (IsInitialized == true)
            {
                if (args != null)
                {
                    if (args.Data != null)
                    {
                        // The length test needs at least one character after the 9-character
                        // "Protocol " prefix, so the prefix alone falls through to the unsupported
                        // branch.
                        if (args.Data.Length > 9 && string.Compare(args.Data, 0, "Protocol ", 0, 9, StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            // Protocol started

                            if (String.Equals(args.Data, "Protocol started", StringComparison.OrdinalIgnoreCase) == true)
                            {
                                // Releases the 3000 ms start wait in RunLowLevelProtocol.
                                protocolIsReallyRunning.Set();
                                OnExecutionEvent(new ProtocolRunStateChangedEventArgs(ProtocolRunStateChangedEventArgs.ProtocolRunState.Started));
                            }
                            else if (String.Equals(args.Data, "Protocol ended", StringComparison.OrdinalIgnoreCase) == true)
                            {
                                // Ends the worker's 200 ms polling loop, so it moves on to waiting
                                // for the run response.
                                protocolIsReallyRunning.Reset();
                                OnExecutionEvent(new ProtocolRunStateChangedEventArgs(ProtocolRunStateChangedEventArgs.ProtocolRunState.Ended));
                            }
                            else if (String.Equals(args.Data, "Protocol paused", StringComparison.OrdinalIgnoreCase) == true)
                            {
                                OnExecutionEvent(new ProtocolRunStateChangedEventArgs(ProtocolRunStateChangedEventArgs.ProtocolRunState.Paused));
                            }
                            else if (String.Equals(args.Data, "Protocol resumed", StringComparison.OrdinalIgnoreCase) == true)
                            {
                                OnExecutionEvent(new ProtocolRunStateChangedEventArgs(ProtocolRunStateChangedEventArgs.ProtocolRunState.Resumed));
                            }
                            else 
                            {
                                // Other "Protocol ..." texts are logged and otherwise ignored.
                                log.Info("ReceivedFastDataEventHandler(): received unsupported protocol info: '" + args.Data + "'.");
                            }
                        }
                        else if (args.Data.Length > 14 && string.Compare(args.Data, 0, "<DataContainer", 0, 14, StringComparison.OrdinalIgnoreCase) == 0)
                        {
                        
                            // Texts that start with "<DataContainer" and are longer than 14
                            // characters are parsed as XML. A parse exception is not caught here,
                            // so it reaches whoever raised the fast data event.
                            DataContainer container = new DataContainer();
                            container.LoadFromXmlString(args.Data);

                            string containerType = container.GetAttribute("Sender");
                            // The Sender attribute picks the event, with a case-sensitive match
                            // against the send-data or send-variables command type names; any
                            // other sender is dropped without a log entry.
                            if (String.Compare(containerType, typeof(LowLevelProtocolSendDataCommand).Name) == 0)
                            {
                                // send data command
                                string recipient = container.GetAttribute("Recipient").ToString();
                                // A send-data message with an empty recipient is logged as a
                                // warning and not forwarded.
                                if (recipient.Length > 0)
                                {
                                    string dataKey = container.GetAttribute("DataKey").ToString();
                                    string data = container.GetDataValue("Data").ToString();

                                    OnExecutionEvent(new ExecutionFastDataReceivedEventArgs(recipient, dataKey, data));
                                }
                                else
                                {
                                    log.Warn("ReceivedFastDataEventHandler(): empty recipient!");
                                }
                            }
                            else if (String.Compare(containerType, typeof(LowLevelProtocolSendVariableCommand).Name) == 0)
                            {
                                // send variables command
                                ExecutionFastVariablesReceivedEventArgs data = new ExecutionFastVariablesReceivedEventArgs(container);
                                // A variables message is forwarded without any recipient check.
                                OnExecutionEvent(data);
                            }
                        }
                        else
                        {
                            // Texts that match neither prefix are logged only at debug level.
                            log.Debug("ReceivedFastDataEventHandler(): received unsupported args.Data!");
                        }
                    }
                    else
                    {
                        log.Error("ReceivedFastDataEventHandler(): args.Data == null!");
                    }
                }
                else
                {
                    log.Error("ReceivedFastDataEventHandler(): args == null!");
                }
            }
            else
            {
                log.Error("ReceivedFastDataEventHandler(): instance not initialized!");
            }
        }


     }
}
