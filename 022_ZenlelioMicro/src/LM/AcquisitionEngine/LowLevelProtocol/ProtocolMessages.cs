/*
 * Defines the messages exchanged with the real-time server to list, add, remove and select
 * low-level protocols, run, pause, resume and stop them, change the time-series interval, sync
 * timestamps and read a protocol variable. Each message stores its payload as named data entries
 * through AddData in its constructor. Typed properties read or rewrite those entries by the same
 * key, so a constructor and its properties must use matching key strings. Only the two query
 * requests set WantsResponse. Their replies are read through Response classes whose getters use
 * the keys the server fills.
 */
using System;
using System.Collections.Generic;
using Zenlelio.Micro.Components.RTServer.Messages;

namespace Zenlelio.Micro.LM.AcquisitionEngine.LowLevelProtocol
{
    class ProtocolMessages
    {
        internal class GetAvailableProtocolsRequest : MessageBase
        {
            /// <summary>
            /// Sends a fixed list of three names under the Names key and asks for a reply.
            /// </summary>
            public GetAvailableProtocolsRequest()
            {
                List<string> listOfNames = new List<string>();
                listOfNames.Add("Name1");
                listOfNames.Add("Name2");
                listOfNames.Add("Name3");

                AddData("Names", listOfNames);
                WantsResponse = true;
            }
        }

        internal class GetAvailableProtocolsResponse : Response
        {
            public GetAvailableProtocolsResponse()
            {
            }

            public List<string> ProtocolNames
            {
                get
                {
                    // Yields null when the stored value is not a List of strings, because the as
                    // cast does not throw.
                    List<string> names = GetDataValue("Names", true) as List<string>;

                    return names;
                }
            }
        }

        internal class GetSelectedProtocolNameRequest : MessageBase
        {
            public GetSelectedProtocolNameRequest()
            {
                WantsResponse = true;
            }
        }

        internal class GetSelectedProtocolNameResponse : Response
        {
            public GetSelectedProtocolNameResponse()
            {
                // Starts with an empty name under the key that the ProtocolName getter reads.
                AddData("SelectedProtocolName", string.Empty);
            }

            public string ProtocolName
            {
                get
                {
                    string name = GetDataValue("SelectedProtocolName", true) as string;

                    return name;
                }
            }
        }

        internal class AddLowLevelProtocolRequest : MessageBase
        {
            /// <summary>
            /// Without an argument, a new LowLevelProtocol is sent.
            /// </summary>
            public AddLowLevelProtocolRequest()
                : this(new LowLevelProtocol())
            { }

            public AddLowLevelProtocolRequest(LowLevelProtocol protocol)
            {
                AddData("Protocol", protocol);
            }

            public LowLevelProtocol Protocol
            {
                get { return GetDataValue("Protocol", true) as LowLevelProtocol; }
                private set { SetDataValue("Protocol", value); }
            }
        }

        internal class RemoveLowLevelProtocolRequest : MessageBase
        {
            /// <summary>
            /// Without a key, the literal text unknown is sent as the protocol key.
            /// </summary>
            public RemoveLowLevelProtocolRequest()
                : this("unknown")
            { }

            public RemoveLowLevelProtocolRequest(string protocolKey)
            {
                AddData("ProtocolKey", protocolKey);
            }

            public string ProtocolKey
            {
                // Convert.ToString turns a null entry into an empty string rather than null.
                get { return Convert.ToString(GetDataValue("ProtocolKey", true)); }
                set { SetDataValue("ProtocolKey", value); }
            }
        }

        internal class SelectLowLevelProtocolRequest : MessageBase
        {
            public SelectLowLevelProtocolRequest()
                : this("unknown")
            { }

            public SelectLowLevelProtocolRequest(string protocolKey)
            {
                AddData("ProtocolKey", protocolKey);
            }

            public string ProtocolKey
            {
                get { return Convert.ToString(GetDataValue("ProtocolKey", true)); }
                set { SetDataValue("ProtocolKey", value); }
            }
        }

        /// <summary>
        /// The run, pause, resume and stop requests carry no data, so the message type alone names
        /// the command, and none of them sets WantsResponse.
        /// </summary>
        internal class RunLowLevelProtocolRequest : MessageBase
        {
        }

        internal class PauseLowLevelProtocolRequest : MessageBase
        {
        }

        internal class ResumeLowLevelProtocolRequest : MessageBase
        {
        }

        internal class StopLowLevelProtocolRequest : MessageBase
        {
        }

        internal class ChangeTimeSeriesIntervalOfCurrentSelectedExperiment : MessageBase
        {
            public ChangeTimeSeriesIntervalOfCurrentSelectedExperiment()
                : this(0)
            { }

            /// <summary>
            /// The interval is sent as given, and the default constructor sends 0.
            /// </summary>
            public ChangeTimeSeriesIntervalOfCurrentSelectedExperiment(double newIntervalTime)
            {
                AddData("NewIntervalTime", newIntervalTime);
            }

            public double NewIntervalTime
            {
                get { return Convert.ToDouble(GetDataValue("NewIntervalTime", true)); }
                set { SetDataValue("NewIntervalTime", value); }
            }
        }

        /// <summary>
        /// Carries no data of its own.
        /// </summary>
        internal class LowLevelProtocolRunResponse : Response
        {
        }

        internal class SyncTimestampRequest : MessageBase
        {
            public SyncTimestampRequest()
                : this(0L, 0L)
            { }

            /// <summary>
            /// Pairs a file-time value with a performance-counter reading, both sent as 64-bit
            /// integers. The default constructor sends zeros.
            /// </summary>
            public SyncTimestampRequest(long fileTime, long performanceCounter)
            {
                AddData("FileTime", fileTime);
                AddData("PerformanceCounter", performanceCounter);
            }

            public long FileTime
            {
                get { return Convert.ToInt64(GetDataValue("FileTime", true)); }
                set { SetDataValue("FileTime",value); }
            }

            public long PerformanceCounter
            {
                get { return Convert.ToInt64(GetDataValue("PerformanceCounter", true)); }
                set { SetDataValue("PerformanceCounter", value); }
            }
        }

        internal class GetProtocolVariableValueRequest : MessageBase
        {
            public GetProtocolVariableValueRequest()
                : this(string.Empty)
            { }

            /// <summary>
            /// Asks for the value of the named variable. The default name is empty.
            /// </summary>
            public GetProtocolVariableValueRequest(string variableName)
            {
                AddData("VariableName", variableName);
            }

            public string VariableName
            {
                get { return Convert.ToString(GetDataValue("VariableName", true)); }
                set { SetDataValue("VariableName", value); }
            }
        }

        internal class GetProtocolVariableValueResponse : Response
        {
            /// <summary>
            /// Both entries start with defaults, so the getters return an empty name and 0.0 until
            /// the entries are changed.
            /// </summary>
            public GetProtocolVariableValueResponse()
            {
                AddData("VariableName", string.Empty);
                AddData("VariableValue", 0.0);
            }

            public string VariableName
            {
                get { return Convert.ToString(GetDataValue("VariableName", true)); }
            }

            public double VariableValue
            {
                get { return Convert.ToDouble(GetDataValue("VariableValue", true)); }
            }
        }
    }
}
