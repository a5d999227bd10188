// Stand-in for the real-time server's feedback container: the feedback records of one protocol run; its level is the highest of theirs (Info when empty) and its description joins their texts.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Zenlelio.Micro.Diagnostics;

namespace Zenlelio.Micro.Components.RTServer
{
    public class LowLevelProtocolFeedbackContainer : IEnumerable<LowLevelProtocolFeedback>, IXPersistable
    {
        private readonly List<LowLevelProtocolFeedback> feedbacks = new List<LowLevelProtocolFeedback>();

        public UserInformationType Level
        {
            get { return feedbacks.Count == 0 ? UserInformationType.Info : feedbacks.Max(f => f.Level); }
        }

        public string Description
        {
            get { return string.Join("\n", feedbacks.Select(f => f.Description)); }
        }

        public int Count
        {
            get { return feedbacks.Count; }
        }

        public void Clear()
        {
            feedbacks.Clear();
        }

        public void AddFeedback(LowLevelProtocolFeedback feedback)
        {
            feedbacks.Add(feedback);
        }

        public void AddFeedback(UserInformationType level, string description)
        {
            AddFeedback(new LowLevelProtocolFeedback(level, description));
        }

        public IEnumerator<LowLevelProtocolFeedback> GetEnumerator()
        {
            return feedbacks.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public void SaveToXml(IXStorage st)
        {
            foreach (LowLevelProtocolFeedback feedback in feedbacks)
            {
                st.SaveAddElementData("Feedback", feedback);
            }
        }

        public void LoadFromXml(IXStorage st)
        {
            feedbacks.Clear();
            foreach (IXStorage feedbackStorage in st.GetElements("Feedback"))
            {
                LowLevelProtocolFeedback feedback = new LowLevelProtocolFeedback();
                feedback.LoadFromXml(feedbackStorage);
                feedbacks.Add(feedback);
            }
        }
    }
}
