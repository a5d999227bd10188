// Stand-in for the script-editor library's view model with code completion (absent assembly): the text, caret and focus of one editor.
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using ICSharpCode.AvalonEdit.CodeCompletion;
using ICSharpCode.AvalonEdit.Document;
using Zenlelio.Micro.Acquisition.ViewModels;

namespace Zenlelio.Micro
{
    public class IntellisenseScriptEditViewModel : INotifyPropertyChanged
    {
        private readonly IScriptEditView view;
        private readonly IRuntime runtime;
        private readonly bool isChild;
        private TextDocument textDocument;
        private int caretOffset;
        private bool isFocused;

        public IntellisenseScriptEditViewModel(IScriptEditView view, IRuntime runtime)
        {
            this.view = view;
            this.runtime = runtime;
        }

        public IntellisenseScriptEditViewModel(IScriptEditView view, bool isChild)
        {
            this.view = view;
            this.isChild = isChild;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public TextDocument TextDocument
        {
            get { return textDocument; }
            set { textDocument = value; OnPropertyChanged("TextDocument"); }
        }

        /// <summary>The caret position in the text, kept inside the text's bounds.</summary>
        public int CaretOffset
        {
            get { return caretOffset; }
            set
            {
                int length = textDocument == null ? 0 : textDocument.Text.Length;
                caretOffset = value < 0 ? 0 : (value > length ? length : value);
                OnPropertyChanged("CaretOffset");
            }
        }

        /// <summary>Bound to the editor's focus: each change to true makes the editor take the keyboard focus.</summary>
        public bool IsFocused
        {
            get { return isFocused; }
            set { isFocused = value; OnPropertyChanged("IsFocused"); }
        }

        /// <summary>Raises a focus change even when the editor has the focus already.</summary>
        public void ForceFocusChange()
        {
            IsFocused = false;
            IsFocused = true;
        }

        /// <summary>
        /// The completion list for the code typed so far: the members of the object that the code before the
        /// last dot names in the runtime's scope (empty when it names nothing there).
        /// </summary>
        protected virtual ICollection<ICompletionData> CreateMemberInfos(string currentCode, PythonRuntime pythonRuntime, int offset)
        {
            var result = new List<ICompletionData>();
            if (pythonRuntime == null || string.IsNullOrEmpty(currentCode) || !currentCode.EndsWith("."))
                return result;

            string expression = currentCode.Substring(0, currentCode.Length - 1).Split(' ', '\t', '\n', '\r', '(', ',', '=').Last();
            // Only a dotted name is looked up, so completing never runs a call the user is still typing.
            if (!System.Text.RegularExpressions.Regex.IsMatch(expression, @"^[A-Za-z_][A-Za-z0-9_]*(\.[A-Za-z_][A-Za-z0-9_]*)*$"))
                return result;

            object value;
            try
            {
                value = pythonRuntime.Engine.Execute(expression, pythonRuntime.Scope);
            }
            catch (System.Exception)
            {
                return result;
            }

            if (value == null)
                return result;

            foreach (var member in value.GetType().GetMembers().Where(m => !m.Name.StartsWith("get_") && !m.Name.StartsWith("set_")).GroupBy(m => m.Name))
                result.Add(new CompletionData(member.Key, member.First().MemberType, member.First().ToString()));
            return result;
        }

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
