/*
 * Event data carrying which of four run states a protocol has entered: started, paused, resumed or
 * ended.
 */
using System;

namespace Zenlelio.Micro.LM.AcquisitionEngine.LowLevelProtocol
{
    public class ProtocolRunStateChangedEventArgs : EventArgs
    {
        public enum ProtocolRunState
        {
            Started,
            Paused,
            Resumed,
            Ended
        }

        public ProtocolRunStateChangedEventArgs(ProtocolRunState protocolState)
        {
            ProtocolState = protocolState;
        }

        /// <summary>
        /// Set only by the constructor.
        /// </summary>
        public ProtocolRunState ProtocolState { get; private set; }
    }
}
