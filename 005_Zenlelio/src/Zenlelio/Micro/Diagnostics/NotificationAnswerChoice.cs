using System;

namespace Zenlelio.Micro.Diagnostics
{
    /// <summary>
    /// A button of a choice notification: the text the user sees and the id that the answer returns.
    /// </summary>
    public class NotificationAnswerChoice
    {
        public NotificationAnswerChoice(Guid id, string displayText)
        {
            Id = id;
            DisplayText = displayText;
        }

        public Guid Id { get; }

        public string DisplayText { get; }
    }
}
