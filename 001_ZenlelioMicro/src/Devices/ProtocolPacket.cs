/*
 * Common part of the packets that pass between the clients and the service: the id that names
 * what is asked or answered, the ids of the request, its sender and its client, and a payload.
 * A packet is sent as XML. A packet read from XML keeps the payload as stored XML until a
 * receiver asks for it as a type with GetPayload, which loads it once and keeps the loaded object.
 */
using System;

namespace Zenlelio.Micro.Devices
{
    /// <summary>
    /// Base of <see cref="ServiceRequest"/> and <see cref="ServiceResponse"/>.
    /// </summary>
    public abstract class ProtocolPacket : IXPersistable
    {
        /// <summary>
        /// The state name put in the storage's UserState while a payload is written or read, so
        /// that payload classes can tell a transfer from a file save.
        /// </summary>
        public const string UserStateName = "ProtocolPacket";

        private IXStorage payloadStorage;

        protected ProtocolPacket()
        {
            this.Id = string.Empty;
            this.RequestId = Guid.NewGuid().ToString();
            this.SenderId = string.Empty;
            this.ClientId = string.Empty;
        }

        /// <summary>
        /// What the packet asks for or answers, e.g. "ExecuteExperiment" or "ExperimentState".
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// Unique id of the request; a response carries the id of the request it answers.
        /// </summary>
        public string RequestId { get; set; }

        public string SenderId { get; set; }

        public string ClientId { get; set; }

        /// <summary>
        /// The payload object. For a packet read from XML this is null until GetPayload has
        /// loaded it.
        /// </summary>
        public IXPersistable Payload { get; set; }

        /// <summary>
        /// The storage this packet was last read from or written to.
        /// </summary>
        public IXStorage Storage { get; private set; }

        /// <summary>
        /// Returns the payload as <typeparamref name="T"/>. A payload object of that type is
        /// returned as it is; a payload that was read from XML is loaded into a new T, which is
        /// kept as the payload. Without a payload the result is null.
        /// </summary>
        public T GetPayload<T>() where T : IXPersistable, new()
        {
            if (this.Payload is T)
            {
                return (T)this.Payload;
            }

            IXStorage st = this.payloadStorage;
            if ((st == null) && (this.Payload != null))
            {
                // A payload of another type is passed on through its XML.
                st = new XStorage("Payload", new UserState());
                AddUserState(st);
                this.Payload.SaveToXml(st);
            }

            if (st == null)
            {
                return default(T);
            }

            AddUserState(st);
            T payload = new T();
            payload.LoadFromXml(st);
            this.Payload = payload;
            this.payloadStorage = null;
            return payload;
        }

        public void LoadFromXml(IXStorage st)
        {
            this.Storage = st;
            this.Id = st.GetAttributeValue("Id", string.Empty);
            this.RequestId = st.GetAttributeValue("RequestId", string.Empty);
            this.SenderId = st.GetAttributeValue("SenderId", string.Empty);
            this.ClientId = st.GetAttributeValue("ClientId", string.Empty);
            this.Payload = null;
            this.payloadStorage = st.GetElement("Payload");
        }

        public void SaveToXml(IXStorage st)
        {
            this.Storage = st;
            st.SetAttributeValue("Id", this.Id ?? string.Empty);
            st.SetAttributeValue("RequestId", this.RequestId ?? string.Empty);
            st.SetAttributeValue("SenderId", this.SenderId ?? string.Empty);
            st.SetAttributeValue("ClientId", this.ClientId ?? string.Empty);

            if (this.Payload != null)
            {
                AddUserState(st);
                st.SaveElementData("Payload", this.Payload);
            }
            else if (this.payloadStorage != null)
            {
                st.AddElement(this.payloadStorage.Clone());
            }
        }

        public override string ToString()
        {
            return string.Format("{0} '{1}' (RequestId: {2}, SenderId: {3})", this.GetType().Name, this.Id, this.RequestId, this.SenderId);
        }

        private static void AddUserState(IXStorage st)
        {
            UserState state = st.UserState as UserState;
            if (state == null)
            {
                state = new UserState();
                st.UserState = state;
            }

            if (!state.ContainsState(UserStateName))
            {
                state.AddState(UserStateName);
            }
        }
    }
}
