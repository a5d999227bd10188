// Stand-in for the real-time server's low-level protocol client: no real-time server runs here, so the client offers one simulated connection on this machine, connects to it, keeps no server log, and answers the protocol messages as a simulated server would (it keeps the protocols it is sent, selects one, and runs it as a protocol without hardware: started, paused/resumed on request, ended, then its run response).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Zenlelio.Micro.Components.RTServer.Messages;
using Zenlelio.Micro.Diagnostics;

namespace Zenlelio.Micro.Components.RTServer
{
    public class LowLevelProtocolClient : ILowLevelClient
    {
        private static readonly LowLevelProtocolClient SharedInstance = new LowLevelProtocolClient();

        private readonly object locker = new object();

        /// <summary>
        /// The simulated server's protocols, by name, as the XML they were sent in.
        /// </summary>
        private readonly Dictionary<string, string> protocols = new Dictionary<string, string>();

        private string selectedProtocol = string.Empty;

        private readonly ManualResetEvent runResumed = new ManualResetEvent(true);

        private volatile bool runStopRequested;

        private volatile bool isRunning;

        /// <summary>
        /// A run without hardware lasts RunSteps steps of RunStepMilliseconds (time spent paused not counted).
        /// </summary>
        private const int RunSteps = 10;

        private const int RunStepMilliseconds = 50;

        private LowLevelProtocolClient()
        {
            AvailableSlowConnections = new List<string> { "localhost" };
        }

        /// <summary>
        /// The client that the acquisition engine uses.
        /// </summary>
        public static ILowLevelClient Instance
        {
            get { return SharedInstance; }
        }

        /// <summary>
        /// The same client, for the diagnostic window.
        /// </summary>
        public static LowLevelProtocolClient DebuggingInstance
        {
            get { return SharedInstance; }
        }

        public List<string> AvailableSlowConnections { get; private set; }

        /// <summary>
        /// The connection in use; null while not connected.
        /// </summary>
        public LowLevelProtocolConnection UsedSlowConnection { get; private set; }

        public bool IsConnected
        {
            get
            {
                lock (locker)
                {
                    return UsedSlowConnection != null && UsedSlowConnection.Connected;
                }
            }
        }

        /// <summary>
        /// Connects over the first available connection.
        /// </summary>
        public bool Initialize()
        {
            lock (locker)
            {
                if (UsedSlowConnection == null || !UsedSlowConnection.Connected)
                {
                    string name = AvailableSlowConnections[0];
                    UsedSlowConnection = new LowLevelProtocolConnection(name, "Simulated", "Simulated real-time server on " + name);
                    UsedSlowConnection.Connected = true;
                }

                return true;
            }
        }

        public void Uninitialize()
        {
            lock (locker)
            {
                if (UsedSlowConnection != null)
                {
                    UsedSlowConnection.Connected = false;
                    UsedSlowConnection = null;
                }
            }
        }

        public bool GetRTServerLogFilePath(out string path)
        {
            path = null;
            return false;
        }

        public event EventHandler<ReceivedSlowMessageEventArgs> ReceivedUnrequestedSlowMessageEvent;

        public event EventHandler<ReceivedFastDataEventArgs> ReceivedFastDataEvent;

        public MessageBase.MessageBaseError SendMessage(MessageBase message, int timeout, ref int responseValue)
        {
            Response response = null;
            MessageBase.MessageBaseError error = SendMessage(message, timeout, ref response);
            if (error == MessageBase.MessageBaseError.ALLOK)
            {
                responseValue = response.ReturnValue;
            }

            return error;
        }

        public MessageBase.MessageBaseError SendMessage(MessageBase message, int timeout, ref Response response)
        {
            if (!IsConnected)
            {
                return MessageBase.MessageBaseError.NotConnected;
            }

            // The message travels as XML, as over the slow connection.
            DataContainer received = new DataContainer();
            received.LoadFromXmlString(message.SaveToXmlString());
            response = Execute(message.Key, received);
            return response == null ? MessageBase.MessageBaseError.UnknownMessage : MessageBase.MessageBaseError.ALLOK;
        }

        public bool SendDataToFastConnection(string recipient, string dataKey, string data)
        {
            return IsConnected;
        }

        /// <summary>
        /// The simulated server's handling of one message; null for a message it does not know.
        /// </summary>
        private Response Execute(string key, DataContainer message)
        {
            lock (locker)
            {
                switch (key)
                {
                    case "AddLowLevelProtocol":
                        return AddProtocol(message);
                    case "RemoveLowLevelProtocol":
                        return CreateResponse(null, protocols.Remove(Convert.ToString(message.GetDataValue("ProtocolKey"))) ? 0 : 1);
                    case "SelectLowLevelProtocol":
                        string name = Convert.ToString(message.GetDataValue("ProtocolKey"));
                        if (!protocols.ContainsKey(name))
                        {
                            return CreateResponse(null, 1);
                        }

                        selectedProtocol = name;
                        return CreateResponse(null, 0);
                    case "GetAvailableProtocolsRequest":
                        Response names = CreateResponse("GetAvailableProtocolsResponse", 0);
                        names.SetDataValue("Names", protocols.Keys.ToList());
                        return names;
                    case "GetSelectedProtocolNameRequest":
                        Response selected = CreateResponse("GetSelectedProtocolNameResponse", 0);
                        selected.SetDataValue("SelectedProtocolName", selectedProtocol);
                        return selected;
                    case "GetProtocolVariableValueRequest":
                        // A protocol without hardware changes no variable: every value stays at its start value 0.
                        Response variable = CreateResponse("GetProtocolVariableValueResponse", 0);
                        variable.SetDataValue("VariableName", Convert.ToString(message.GetDataValue("VariableName")));
                        variable.SetDataValue("VariableValue", 0.0);
                        return variable;
                    case "RunLowLevelProtocol":
                        return CreateResponse(null, StartRun() ? 0 : 1);
                    case "PauseLowLevelProtocolRequest":
                        return CreateResponse(null, PauseRun(true) ? 0 : 1);
                    case "ResumeLowLevelProtocolRequest":
                        return CreateResponse(null, PauseRun(false) ? 0 : 1);
                    case "StopLowLevelProtocol":
                        runStopRequested = true;
                        runResumed.Set();
                        return CreateResponse(null, 0);
                    case "SyncTimestampRequest":
                    case "ChangeTimeSeriesIntervalOfCurrentSelectedExperiment":
                        return CreateResponse(null, 0);
                    default:
                        return null;
                }
            }
        }

        private Response AddProtocol(DataContainer message)
        {
            string xml = message.SaveToXmlString();
            IXStorage protocol = XStorage.Parse(xml).GetElements("Data").FirstOrDefault(e => e.GetAttributeValue("Key", string.Empty) == "Protocol");
            string name = protocol == null ? null : protocol.GetAttributeValue("Name", null);
            if (string.IsNullOrEmpty(name))
            {
                return CreateResponse(null, 1);
            }

            protocols[name] = protocol.Xml;
            return CreateResponse(null, 0);
        }

        private bool StartRun()
        {
            if (isRunning || !protocols.ContainsKey(selectedProtocol))
            {
                return false;
            }

            isRunning = true;
            runStopRequested = false;
            runResumed.Set();
            ThreadPool.QueueUserWorkItem(state => Run());
            return true;
        }

        private bool PauseRun(bool pause)
        {
            if (!isRunning)
            {
                return false;
            }

            if (pause)
            {
                runResumed.Reset();
                SendFastData("Protocol paused");
            }
            else
            {
                runResumed.Set();
                SendFastData("Protocol resumed");
            }

            return true;
        }

        /// <summary>
        /// A run of a protocol without hardware: it starts, runs for a fixed time (longer while paused), ends (early when stopped), and
        /// the run response follows the end.
        /// </summary>
        private void Run()
        {
            Response runResponse = CreateResponse("LowLevelProtocolRunResponse", 0);
            try
            {
                SendFastData("Protocol started");
                int steps = RunSteps;
                while (!runStopRequested && steps > 0)
                {
                    if (runResumed.WaitOne(RunStepMilliseconds))
                    {
                        Thread.Sleep(RunStepMilliseconds);
                        steps--;
                    }
                }

                if (runStopRequested)
                {
                    runResponse.Feedbacks.AddFeedback(UserInformationType.Info, "Protocol stopped.");
                }
            }
            finally
            {
                isRunning = false;
                SendFastData("Protocol ended");
            }

            EventHandler<ReceivedSlowMessageEventArgs> handler = ReceivedUnrequestedSlowMessageEvent;
            if (handler != null)
            {
                handler(this, new ReceivedSlowMessageEventArgs(runResponse));
            }
        }

        private void SendFastData(string data)
        {
            EventHandler<ReceivedFastDataEventArgs> handler = ReceivedFastDataEvent;
            if (handler != null)
            {
                handler(this, new ReceivedFastDataEventArgs(data));
            }
        }

        /// <summary>
        /// A response of the type registered under the name (a plain response without one) with the return value.
        /// </summary>
        private static Response CreateResponse(string name, int returnValue)
        {
            Response response = (name == null ? null : DataContainerElement.CreateRegistered(name) as Response) ?? new Response();
            response.ReturnValue = returnValue;
            return response;
        }
    }
}
