/*
 * Reports what the generated high-level protocol holds to a log, after the service has handed on
 * the messages it queued while generating it, so that the log reads in order: at info level each
 * named protocol with its number of entries and the settings and components used, at warning
 * level each named protocol that holds no entries.
 */
using Zenlelio.Micro.Diagnostics;

namespace Zenlelio.Micro.LM.AcquisitionEngine
{
    public partial class HighLevelProtocolDescription
    {
        /// <summary>
        /// Writes the protocol information of the levels asked for (Info, Warning) to the log.
        /// </summary>
        public void AddInformation(ILog2 log, UserInformationType levels)
        {
            if (log == null || this.Protocols == null)
            {
                return;
            }

            bool info = (levels & UserInformationType.Info) == UserInformationType.Info;
            bool warning = (levels & UserInformationType.Warning) == UserInformationType.Warning;
            foreach (var protocol in this.Protocols)
            {
                int count = protocol.Value == null ? 0 : protocol.Value.Entries.Count;
                if (count == 0 && warning)
                {
                    log.WarnFormat("High level protocol '{0}' holds no entries.", protocol.Key);
                }
                else if (count > 0 && info)
                {
                    log.InfoFormat("High level protocol '{0}': {1} entries.", protocol.Key, count);
                }
            }

            if (info)
            {
                log.InfoFormat("High level protocol uses {0} settings of {1} components.", this.Parameters.Count, this.HardwareComponentIds.Count);
            }
        }
    }
}
