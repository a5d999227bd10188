// Added (absent from the first commit): one entry of the script editor's code completion list: the text to insert,
// the kind of member it names (the list shows it by kind) and its description.
using System.Reflection;
using ICSharpCode.AvalonEdit.CodeCompletion;

namespace Zenlelio.Micro.Acquisition.ViewModels
{
    public class CompletionData : ICompletionData
    {
        public CompletionData(string text, MemberTypes memberType, string description)
        {
            this.Text = text;
            this.MemberType = memberType;
            this.Description = description;
        }

        public string Text { get; private set; }

        public MemberTypes MemberType { get; private set; }

        public object Content
        {
            get { return this.Text; }
        }

        public object Description { get; private set; }
    }
}
