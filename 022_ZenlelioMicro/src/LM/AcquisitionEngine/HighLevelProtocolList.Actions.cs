/*
 * Takes the action protocol that the action manager builds in protocol mode into a high-level
 * protocol list: a serial or parallel action list becomes a serial or parallel high-level list of
 * its entries, and each parameter collection becomes an application of those parameters to its
 * component. A missing protocol (the action manager builds none outside protocol mode) adds nothing.
 */
using Zenlelio.Micro.Hardware;

namespace Zenlelio.Micro.LM.AcquisitionEngine
{
    public abstract partial class HighLevelProtocolList
    {
        /// <summary>
        /// Adds the action protocol to this list.
        /// </summary>
        /// <param name="actionProtocol">The protocol built by the action manager; null adds nothing.</param>
        public void Add(ActionManager.ActionProtocolEntry actionProtocol)
        {
            HighLevelProtocolBase entry = this.Convert(actionProtocol);
            if (entry != null)
            {
                this.Entries.Add(entry);
            }
        }

        /// <summary>
        /// The high-level protocol of one action protocol entry; null when it holds nothing to do.
        /// </summary>
        private HighLevelProtocolBase Convert(ActionManager.ActionProtocolEntry actionProtocol)
        {
            if (actionProtocol == null)
            {
                return null;
            }

            ActionManager.ActionProtocolList actionList = actionProtocol as ActionManager.ActionProtocolList;
            if (actionList != null)
            {
                HighLevelProtocolList list = actionList is ActionManager.ActionProtocolParallel
                    ? new HighLevelProtocolParallel(this.Context)
                    : new HighLevelProtocolSerial(this.Context);
                foreach (ActionManager.ActionProtocolEntry child in actionList.Entries)
                {
                    list.Add(child);
                }

                return list.Entries.Count == 0 ? null : list;
            }

            ParameterCollection parameters = actionProtocol.Parameters;
            if (parameters == null)
            {
                return null;
            }

            IHardwareComponent component = HardwareManager.Instance.HardwareComponentById(parameters.Id.Id);
            return component == null ? null : new HighLevelProtocolApplyParameters(this.Context, component, parameters);
        }
    }
}
