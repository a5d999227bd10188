using System.Collections.Generic;

namespace Zenlelio.Micro
{
    /// <summary>
    /// Travels with an <see cref="IXStorage"/> while objects are saved or loaded: the names of the states that
    /// tell them how (e.g. "Service", "ProtocolPacket", "activeOnly") and the version of the stored data.
    /// </summary>
    public class UserState
    {
        private readonly List<string> states = new List<string>();

        /// <summary>
        /// The version of the stored data; 1.0, the first version, until a loader sets the one it reads.
        /// </summary>
        public double Version { get; set; } = 1.0;

        public void AddState(string state)
        {
            if (!states.Contains(state))
            {
                states.Add(state);
            }
        }

        public bool ContainsState(string state)
        {
            return states.Contains(state);
        }

        /// <summary>
        /// The state names, separated by ';': savers that only hold an object look for a state in this text.
        /// </summary>
        public override string ToString()
        {
            return string.Join(";", states);
        }
    }
}
