/*
 * Edits the three Python scripts (pre, loop and post) of an experiment's feedback setting and
 * writes them back on accept. Setting Experiment loads the stored scripts into three editors, each
 * with its own view model. The measurement names listed in a shared ListBox resource come from the
 * selected image analysis setting and from the ROI settings of the current experiment document. A
 * name can be dragged into an editor or double-clicked to insert it at the caret of the editor
 * that last had focus. Each script is compiled with IronPython only to check syntax, and Accept
 * saves nothing while any of them fails.
 */
using Zenlelio.Micro.Analyzing.Controls;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using Microsoft.Scripting;
using Microsoft.Scripting.Hosting;
using Zenlelio.Micro.Acquisition.Processing.Analysis;
using Zenlelio.Micro.Acquisition.ViewModels;
using Zenlelio.Micro.Analyzing.Regions;
using Zenlelio.Micro.Application;
using Zenlelio.Micro.Controls;
using Zenlelio.Micro.CoreControls;
using Zenlelio.Micro.Reflection;
using ScriptRuntime = Microsoft.Scripting.Hosting.ScriptRuntime;

namespace Zenlelio.Micro.Acquisition.Windows
{
    [Window("ExperimentFeedbackWindow", true)]
    public partial class ExperimentFeedbackWindow : Window, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Pre, loop and post editors in that order; validation walks them in this order, so error
        /// lines come out in the same order.
        /// </summary>
        private readonly ScriptEditControl[] scripts;
        /// <summary>
        /// Created on the first non-empty validation and then reused for every later compile.
        /// </summary>
        private ScriptEngine pythonEngine;
        /// <summary>
        /// Its change callback reloads the editors and the observable list from the new experiment.
        /// </summary>
        public static readonly DependencyProperty ExperimentProperty = DependencyProperty.Register(
            "Experiment", typeof (HardwareExperiment), typeof (ExperimentFeedbackWindow),
            new FrameworkPropertyMetadata(OnExperimentChanged));

        /// <summary>
        /// The editor that a double-clicked observable is inserted into; it starts as the loop
        /// editor and then follows the editor that last lost keyboard focus.
        /// </summary>
        private ScriptEditControl lastScriptEditControl;
        /// <summary>
        /// The popup opened last, kept so that a drop, insertion or example choice can close it.
        /// </summary>
        private ElementPopup lastElementPopup;

        private FeedbackScriptEditViewModel preScriptEditViewModel;
        private FeedbackScriptEditViewModel loopScriptEditViewModel;
        private FeedbackScriptEditViewModel postScriptEditViewModel;
        private string scriptErrorMessage = string.Empty;
        /// <summary>
        /// Turned off during a double-click so the same mouse input cannot also start a drag;
        /// turned back on from the dispatcher.
        /// </summary>
        private bool allowDrag = true;

        public ExperimentFeedbackWindow()
        {
            InitializeComponent();

            // A tunneling PreviewDrop handler on the window, so it sees drops onto any child
            // before the target does; it does not mark them handled.
            DragDrop.AddPreviewDropHandler(this, OnDrop);
            // A new analysis selection rebuilds the list of insertable observables.
            analysisSettingSelector.SelectionChanged += (param0, param1) => { UpdateAnalysisObservables(); };

            this.lastScriptEditControl = this.loopScriptEditControl;
            scripts = new[] { preScriptEditControl, loopScriptEditControl, postScriptEditControl };
            foreach (var scriptEditControl in scripts)
            {
                // Clicking a label in a popup takes focus away from the editor, so the editor is
                // remembered at the moment it loses focus.
                scriptEditControl.LostKeyboardFocus += OnScriptLostFocus;
            }

            this.PreScriptEditViewModel = new FeedbackScriptEditViewModel(preScriptEditControl, new FeedbackPythonRuntime());
            this.LoopScriptEditViewModel = new FeedbackScriptEditViewModel(loopScriptEditControl, new FeedbackPythonRuntime());
            this.PostScriptEditViewModel = new FeedbackScriptEditViewModel(postScriptEditControl, new FeedbackPythonRuntime());

            // Sets ScriptErrorMessage for the editors' starting content; the result is not used
            // here.
            AreAllScriptEditorsValid(); // validate for example or empty content

            // The three view models share this ListBox's Items collection, so later clearing and
            // refilling of it in UpdateAnalysisObservables reaches all of them without
            // reassigning.
            var analysisObservables = this.TryFindResource("analysisObservables") as ListBox;
            if (analysisObservables != null)
            {
                foreach (FeedbackScriptEditViewModel viewModel in ScriptViewModels)
                {
                    viewModel.AnalysisObservables = analysisObservables.Items;
                }
            }
        }

        #region Dependency Properties

        public HardwareExperiment Experiment
        {
            get { return (HardwareExperiment) GetValue(ExperimentProperty); }
            set { SetValue(ExperimentProperty, value); }
        }

        #endregion // Dependency Properties

        #region INotifyPropertyChanged

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        public FeedbackScriptEditViewModel PreScriptEditViewModel
        {
            get { return this.preScriptEditViewModel; }
            private set
            {
                this.preScriptEditViewModel = value;
                OnPropertyChanged("PreScriptEditViewModel");
            }
        }

        public FeedbackScriptEditViewModel LoopScriptEditViewModel
        {
            get { return this.loopScriptEditViewModel; }
            private set
            {
                this.loopScriptEditViewModel = value;
                OnPropertyChanged("LoopScriptEditViewModel");
            }
        }

        public FeedbackScriptEditViewModel PostScriptEditViewModel
        {
            get { return this.postScriptEditViewModel; }
            private set
            {
                this.postScriptEditViewModel = value;
                OnPropertyChanged("PostScriptEditViewModel");
            }
        }

        /// <summary>
        /// Empty when every script compiles; otherwise one line per failing script, set by
        /// AreAllScriptEditorsValid.
        /// </summary>
        public string ScriptErrorMessage
        {
            get { return this.scriptErrorMessage; }
            private set
            {
                this.scriptErrorMessage = value;
                OnPropertyChanged("ScriptErrorMessage");
            }
        }

        #endregion // INotifyPropertyChanged

        #region Private

        /// <summary>
        /// Builds a new array on each read, in pre, loop, post order.
        /// </summary>
        private IEnumerable<FeedbackScriptEditViewModel> ScriptViewModels
        {
            get { return new[] {this.PreScriptEditViewModel, this.LoopScriptEditViewModel, this.PostScriptEditViewModel}; }
        }

        /// <summary>
        /// Loads the scripts, then fills the observables from the analysis setting stored with the
        /// experiment rather than from the selector. When Experiment becomes null, the editors and
        /// the list keep their content.
        /// </summary>
        private static void OnExperimentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var window = (ExperimentFeedbackWindow)d;

            window.SetScriptEditTextDocuments();

            var experiment = window.Experiment;
            if (experiment != null)
            {
                var feedbackSetting = experiment.GetOrCreateAdditionalSetting<ExperimentFeedbackSetting>();
                window.UpdateAnalysisObservables(feedbackSetting.AnalysisScript);
            }
        }

        /// <summary>
        /// Overwrites whatever is in the three editors with the scripts stored in the experiment's
        /// feedback setting.
        /// </summary>
        private void SetScriptEditTextDocuments()
        {
            if (Experiment == null)
            {
                return;
            }

            var feedback = Experiment.GetOrCreateAdditionalSetting<ExperimentFeedbackSetting>();
            this.preScriptEditViewModel.TextDocument.Text = feedback.PreScript;
            this.loopScriptEditViewModel.TextDocument.Text = feedback.LoopScript;
            this.postScriptEditViewModel.TextDocument.Text = feedback.PostScript;
        }

        /// <summary>
        /// Uses the selector's current item; with nothing usable selected, only the ROI observables
        /// are listed.
        /// </summary>
        private void UpdateAnalysisObservables()
        {
            ImageAnalysisSetting script = GetSelectedImageAnalysisSetting();
            UpdateAnalysisObservables(script);
        }

        /// <summary>
        /// The selected item must be an enumerable of ImageAnalysisSetting holding exactly one
        /// element, since Single throws on zero or several. Any other item, or no selection, gives
        /// null.
        /// </summary>
        private ImageAnalysisSetting GetSelectedImageAnalysisSetting()
        {
            IEnumerable<ImageAnalysisSetting> imageAnalysisSettingEnumerable = analysisSettingSelector.SelectedItem as IEnumerable<ImageAnalysisSetting>;
            return imageAnalysisSettingEnumerable == null ? null : imageAnalysisSettingEnumerable.Single();
        }

        /// <summary>
        /// Clears the shared list first, so it only ever shows names for the given script. Image
        /// analysis names come first and only for a non-null script, then ROI names are always
        /// appended.
        /// </summary>
        private void UpdateAnalysisObservables(ImageAnalysisSetting script)
        {
            var analysisObservables = this.TryFindResource("analysisObservables") as ListBox;
            if (analysisObservables != null)
            {
                ItemCollection items = analysisObservables.Items;
                items.Clear();

                if (script != null)
                {
                    IEnumerable<AnalysisObservableName> availableObservableNames = AnalysisObservableName.GetAvailableObservableNames(script);
                    foreach (AnalysisObservableName observable in availableObservableNames)
                    {
                        items.Add(new AnalysisObservableViewModel(observable));
                    }
                }

                // ROI names come from the application's current experiment document, which need
                // not be the same object as this window's Experiment.
                var currentExperiment = ApplicationDocumentManager.Instance.Categories[DocumentCategories.Experiments].CurrentItem as HardwareExperiment;

                var setting = InteractiveMeasurementSetting.GetSettingFrom(currentExperiment);
                IEnumerable<AnalysisObservableName> roisObservableNames = AnalysisObservableName.GetAvailableRoisObservableNames(setting);
                foreach (AnalysisObservableName observableName in roisObservableNames)
                {
                    items.Add(new AnalysisRoisObservableViewModel(observableName));
                }
            }
        }

        /// <summary>
        /// Only compiles, never runs, the script. A null or empty script returns a listener with an
        /// empty ErrorMessage, so it counts as valid without creating the engine.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        ScriptErrorListener ValidateScript(string script)
        {
            var listener = new ScriptErrorListener();
            if (string.IsNullOrEmpty(script))
            {
                return listener;
            }

            if (this.pythonEngine == null)
            {
                this.pythonEngine = IronPython.Hosting.Python.CreateEngine();
            }

            // AutoDetect lets the engine decide whether the text is an expression, a statement or
            // a whole file.
            var src = this.pythonEngine.CreateScriptSourceFromString(script, SourceCodeKind.AutoDetect);
            src.Compile(listener);
            return listener;
        }

        /// <summary>
        /// Compiles each editor's text and collects one line per script that reported an error,
        /// combining the message with its SourceSpan. For example, with errors in the pre and post
        /// scripts, ScriptErrorMessage gets two lines, pre first. Returns true only when no script
        /// produced a message.
        /// </summary>
        bool AreAllScriptEditorsValid()
        {
            var errorStringBuilder = new StringBuilder();
            foreach (ScriptEditControl scriptEditControl in scripts)
            {
                var vm = scriptEditControl.DataContext as FeedbackScriptEditViewModel;
                var scriptErrorListener = ValidateScript(vm.TextDocument.Text);
                if (scriptErrorListener != null && !String.IsNullOrEmpty(scriptErrorListener.ErrorMessage))
                {
                    errorStringBuilder.AppendLine(scriptErrorListener.ErrorMessage + " at position " + scriptErrorListener.SourceSpan);
                }
            }
            this.ScriptErrorMessage = errorStringBuilder.ToString();
            
            return string.IsNullOrEmpty(this.scriptErrorMessage);
        }

        #endregion // Private

        #region Event handlers

        #region Icommands
        /// <summary>
        /// Only refreshes ScriptErrorMessage; nothing is saved.
        /// </summary>
        private void ValidateScriptButton_Click(object sender, RoutedEventArgs e)
        {
            AreAllScriptEditorsValid();
        }

        /// <summary>
        /// On failure the window stays open with the messages shown. Experiment must be set here,
        /// since its setting is written without a null check.
        /// </summary>
        private void AcceptButton_Click(object sender, RoutedEventArgs e)
        {
            if (!AreAllScriptEditorsValid())
            {
                return;
            }

            var feedback = Experiment.GetOrCreateAdditionalSetting<ExperimentFeedbackSetting>();
            feedback.PreScript = preScriptEditViewModel.TextDocument.Text;
            feedback.LoopScript = loopScriptEditViewModel.TextDocument.Text;
            feedback.PostScript = postScriptEditViewModel.TextDocument.Text;
            // Stores the currently selected analysis setting, which is null when no usable item is
            // selected.
            feedback.AnalysisScript = GetSelectedImageAnalysisSetting();

            Close();
        }

        /// <summary>
        /// Closes without writing anything, so all edits are discarded.
        /// </summary>
        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
        #endregion // Icommands

        #region Drag events

        /// <summary>
        /// Starts a copy drag of the label's text while the left button is down, unless a
        /// double-click has just turned dragging off. The text gets the
        /// ObservableMapping.ZenService prefix when it lacks it, the same rule the double-click
        /// insertion uses.
        /// </summary>
        private void OnObservableDragStarted(object sender, MouseEventArgs e)
        {
            if (allowDrag && e.LeftButton == MouseButtonState.Pressed)
            {
                var observable = (Label)sender;
                string drag = observable.Content.ToString();
                if (!drag.StartsWith(ObservableMapping.ZenService))
                {
                    // add missing service part of log name again
                    drag = drag.Insert(0, ObservableMapping.ZenService);
                }

                DragDrop.DoDragDrop(observable, drag, DragDropEffects.Copy);
            }
        }

        /// <summary>
        /// Only drops onto a ScriptEditControl are handled here; other targets are ignored.
        /// </summary>
        private void OnDrop(object sender, DragEventArgs e)
        {
            var scriptEditControl = e.Source as ScriptEditControl;
            if (scriptEditControl == null)
            {
                return;
            }
            var scriptEditVM = scriptEditControl.DataContext as FeedbackScriptEditViewModel;

            // Going false then true makes the flag change even when it was already true, so the
            // editor takes focus again after the drop.
            scriptEditVM.IsFocused = false;
            scriptEditVM.IsFocused = true;

            // close any open popup
            if (lastElementPopup != null)
            {
                lastElementPopup.IsOpen = false;
                lastElementPopup = null;
            }
        }

        #endregion // Drag events

        /// <summary>
        /// Inserts the clicked observable's name at the caret of the remembered editor, so the
        /// user's cursor position in that script decides where it lands.
        /// </summary>
        private void OnObservableMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            this.allowDrag = false;;

            var lbl = (Label) sender;
            string observableKey = lbl.Content.ToString();
            if (!observableKey.StartsWith(ObservableMapping.ZenService))
            {
                // add missing service part of log name again
                observableKey = observableKey.Insert(0, ObservableMapping.ZenService);
            }

            ScriptEditControl scriptEditControl = this.lastScriptEditControl;
            var editVM = scriptEditControl.DataContext as FeedbackScriptEditViewModel;
            // The caret offset comes from the view model; the name is inserted at that position
            // and nothing is replaced.
            int startOffset = editVM.CaretOffset;
            editVM.TextDocument.Insert(startOffset, observableKey);
            editVM.IsFocused = false;
            editVM.IsFocused = true;

            // close any open popup
            if (lastElementPopup != null)
            {
                lastElementPopup.IsOpen = false;
                lastElementPopup = null;
            }

            e.Handled = true; // until now seen popup double click event to trigger window to close

            // Background priority runs after the pending input of the double-click has been
            // processed, and only then are drags allowed again.
            this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                {
                    allowDrag = true;
                }));
        }

        /// <summary>
        /// Records only editors; other senders leave the remembered editor unchanged.
        /// </summary>
        private void OnScriptLostFocus(object sender, EventArgs e)
        {
            var scriptEditControl = sender as ScriptEditControl;
            if (scriptEditControl != null)
            {
                this.lastScriptEditControl = scriptEditControl;
            }
        }

        /// <summary>
        /// The popup to open is taken from the button's Tag; buttons without an ElementPopup there
        /// do nothing.
        /// </summary>
        private void OpenPopup_Click(object sender, RoutedEventArgs e)
        {
            var button = sender as Button;
            if (button == null)
            {
                return;
            }

            var popup = button.Tag as ElementPopup;
            if (popup == null)
            {
                return;
            }

            popup.StaysOpen = false;    // enable close on losing focus
            popup.PlacementTarget = button; // this property gets reset when leaving with content present, thus needs resetting each time

            // store it to close it
            this.lastElementPopup = popup;

            // Opened only after being remembered, so the drop and double-click handlers can close
            // it.
            popup.IsOpen = true;
        }

        /// <summary>
        /// Asks for confirmation only if any of the three scripts has text; OK or no prompt
        /// replaces all three with the example's scripts, Cancel keeps them.
        /// </summary>
        private void OnExampleMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (!string.IsNullOrEmpty(this.preScriptEditViewModel.TextDocument.Text) || !string.IsNullOrEmpty(this.loopScriptEditViewModel.TextDocument.Text) || !string.IsNullOrEmpty(postScriptEditViewModel.TextDocument.Text))
            {
                MessageBoxResult result = ExtendedMessageBox.Show("Overwrite current script?", "Script is not empty", MessageBoxButton.OKCancel);
                if (result == MessageBoxResult.Cancel)
                {
                    return;
                }
            }

            var observable = (FrameworkElement) sender;
            // The clicked element's DataContext must be a FeedbackExample; the cast throws
            // otherwise.
            var example = (FeedbackExample) observable.DataContext;
            preScriptEditViewModel.TextDocument.Text = example.PreScript;
            loopScriptEditViewModel.TextDocument.Text = example.LoopScript;
            postScriptEditViewModel.TextDocument.Text = example.PostScript;

            // close any open popup
            if (lastElementPopup != null)
            {
                lastElementPopup.IsOpen = false;
                lastElementPopup = null;
            }

            e.Handled = true;
        }

        #endregion // Event handlers

        #region PropertyChanged
        /// <summary>
        /// Copies the handler to a local first, so an unsubscribe between the null check and the
        /// call cannot leave it null.
        /// </summary>
        private void OnPropertyChanged(string propertyName)
        {
            System.ComponentModel.PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null)
            {
                handler(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion // PropertyChanged

        #region Script error listener class

        /// <summary>
        /// Collects compile errors for ValidateScript and keeps only the last one reported.
        /// </summary>
        class ScriptErrorListener : ErrorListener
        {
            public string ErrorMessage
            {
                get { return this.errorMessage; }
            }

            public SourceSpan SourceSpan
            {
                get { return this.sourceSpan; }
            }

            public int ErrorCode
            {
                get { return this.errorCode; }
            }

            /// <summary>
            /// Each report, whatever its severity, replaces the stored message, span and code, so a
            /// warning alone also makes ErrorMessage non-empty.
            /// </summary>
            public override void ErrorReported(ScriptSource source, string message, SourceSpan span, int errorCode, Severity severity)
            {
                this.errorMessage = message;
                this.sourceSpan = span;
                this.errorCode = errorCode;
            }

            /// <summary>
            /// Starts empty, which AreAllScriptEditorsValid reads as no error.
            /// </summary>
            private string errorMessage = string.Empty;
            private SourceSpan sourceSpan;
            private int errorCode;
        }

        #endregion Script error listener class
    }
}
