// Stand-in for the real-time server's information record: one message of a low-level protocol run or check, with its level, text and code (-1 without one), stored as XML attributes.
using Zenlelio.Micro.Diagnostics;

namespace Zenlelio.Micro.Components.RTServer
{
    public class LowLevelProtocolInformation : ILowLevelProtocolInformation, IXPersistable
    {
        public LowLevelProtocolInformation()
            : this(UserInformationType.Info, "Full success")
        {
        }

        public LowLevelProtocolInformation(UserInformationType level, string description, long code = -1)
        {
            Level = level;
            Description = description;
            Code = code;
        }

        public UserInformationType Level { get; set; }

        public string Description { get; set; }

        public long Code { get; set; }

        /// <summary>
        /// The code of this record when it has the given level; -1 otherwise.
        /// </summary>
        public long GetCode(UserInformationType level)
        {
            return Level == level ? Code : -1;
        }

        /// <summary>
        /// The text of this record when its level reaches the given level; empty otherwise.
        /// </summary>
        public string GetDescription(UserInformationType level)
        {
            return Level >= level ? Description : string.Empty;
        }

        public override string ToString()
        {
            return Level + ": " + Description;
        }

        public void SaveToXml(IXStorage st)
        {
            st.SetAttributeValue("Level", Level.ToString());
            st.SetAttributeValue("Description", Description);
            st.SetAttributeValue("Code", Code);
        }

        public void LoadFromXml(IXStorage st)
        {
            UserInformationType level;
            if (System.Enum.TryParse(st.GetAttributeValue("Level", string.Empty), out level))
            {
                Level = level;
            }

            Description = st.GetAttributeValue("Description", string.Empty);
            Code = st.GetAttributeValue("Code", -1L);
        }
    }
}
