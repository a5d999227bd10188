// Stand-in for the real-time server's feedback record: one message that the server sends back about a protocol run; its levels are the user information levels (FeedbackLevel names the two thresholds that callers compare against).
using Zenlelio.Micro.Diagnostics;

namespace Zenlelio.Micro.Components.RTServer
{
    public class LowLevelProtocolFeedback : LowLevelProtocolInformation
    {
        public LowLevelProtocolFeedback()
        {
        }

        public LowLevelProtocolFeedback(UserInformationType level, string description)
            : base(level, description)
        {
        }

        /// <summary>
        /// The levels up to which a run counts as successful (OK) or as successful with warnings (Warning).
        /// </summary>
        public static class FeedbackLevel
        {
            public const UserInformationType OK = UserInformationType.Info;

            public const UserInformationType Warning = UserInformationType.Warning;
        }
    }
}
