/*
 * Script editor view model for feedback scripts that adds code completion for analysis
 * observables. When the typed code ends with a dot, the text after the ZenService mapping is
 * checked for the Analysis prefix and completed from AnalysisObservables. Otherwise, or when that
 * yields no entries, the base completion is used.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ICSharpCode.AvalonEdit.CodeCompletion;
using ICSharpCode.AvalonEdit.Document;
using Zenlelio.Micro.Acquisition.ViewModels;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Acquisition.Windows {
    public class FeedbackScriptEditViewModel : IntellisenseScriptEditViewModel {
        /// <summary>
        /// Constructor used by the TLE.
        /// </summary>
        /// <param name="view"></param>
        /// <param name="runtime"></param>
        public FeedbackScriptEditViewModel(IScriptEditView view, IRuntime runtime)
            : base(view, runtime) {
            TextDocument = new TextDocument();
            ForceFocusChange();
        }

        /// <summary>
        /// Constructor used to create parent and child.
        /// </summary>
        /// <param name="view"></param>
        /// <param name="isChild"></param>
        public FeedbackScriptEditViewModel(IScriptEditView view, bool isChild)
            : base(view, isChild) {
        }

        /// <summary>
        /// Must be assigned before completion is requested on analysis members, because LINQ OfType
        /// throws on a null source. Only the AnalysisObservableViewModel items in it are used.
        /// </summary>
        internal ICollection AnalysisObservables { get; set; }

        /// <summary>
        /// Returns memberinfos depending of the entered command.
        /// </summary>
        /// <param name="currentCode">entered code</param>
        /// <param name="pythonRuntime">current python runtime</param>
        /// <param name="offset">caret position</param>
        protected override ICollection<ICompletionData> CreateMemberInfos(string currentCode, PythonRuntime pythonRuntime, int offset) {
            if (currentCode != null && currentCode.EndsWith(".", StringComparison.InvariantCulture)) {
                var command = SubstringAfter(currentCode, ObservableMapping.ZenService);
                var result = GetAnalysisCompletionData(command);
                if (result.Any()) {
                    return result;
                }
            }

            return base.CreateMemberInfos(currentCode, pythonRuntime, offset);
        }

        /// <summary>
        /// Returns the text after the first occurrence of prefix, or the whole value when prefix is
        /// absent. Example: value abXYcd with prefix XY gives cd.
        /// </summary>
        private static string SubstringAfter(string value, string prefix) {
            var ndx = value.IndexOf(prefix, StringComparison.InvariantCulture);
            if (ndx < 0) {
                return value;
            }
            return value.Substring(ndx + prefix.Length);
        }

        [NotNull]
        private ICollection<ICompletionData> GetAnalysisCompletionData([NotNull] string currentCode) {
            // An empty result makes CreateMemberInfos fall back to the base completion.
            if (!currentCode.StartsWith(ObservableMapping.Analysis, StringComparison.InvariantCulture)) {
                return AnalysisObservableViewModel.EmptyCompletionData;
            }

            return AnalysisObservableViewModel.GetCompletionData(currentCode, AnalysisObservables.OfType<AnalysisObservableViewModel>());
        }
    }
}
