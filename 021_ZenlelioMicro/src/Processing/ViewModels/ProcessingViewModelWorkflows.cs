/*
 * Runs the selected image processing function in single-image mode on a standalone copy of that
 * function, asynchronously, and handles its completion. ApplyProcessingFunctionWorker checks the
 * required inputs and creates documents for enabled outputs. It then reuses or clones the function
 * instance, hooks the completion handlers, sets or clears the ROI, and starts execution. When the
 * run completes, ActiveFunction_Completed copies the instance's parameters back into
 * SelectedFunction through an XML storage, marks the output images as changed, optionally brings
 * the primary output into view, reports errors and records the instance in
 * lastRunFunctionInstance. Changing SelectedFunction clears that recorded instance.
 */
using System;
using System.Linq;
using System.Xml;
using Zenlelio.Micro.Application;
using Zenlelio.Micro.Diagnostics;
using CyriTix;
using CyriTix.ViewModels;

namespace Zenlelio.Micro.Processing.ViewModels
{
    /// <summary>
    /// A class for viewmodel for processing and workflows which reflect processing functions.
    /// </summary>
    public class ProcessingViewModelWorkflows : ProcessingViewModel
    {
        /// <summary>
        /// The instance that actually executes; it is reassigned on every run.
        /// </summary>
        private ImageProcessingFunction standaloneFunction;
        /// <summary>
        /// The instance that later runs may reuse instead of cloning again; it is cleared when
        /// SelectedFunction changes.
        /// </summary>
        private ImageProcessingFunction lastRunFunctionInstance;

        /// <summary>
        /// A caller-supplied Completed handler; it is reattached to each new standaloneFunction
        /// during ApplyProcessingFunctionWorker.
        /// </summary>
        private EventHandler<FunctionCompletedEventArgs> standaloneFunctionCompletedEventHandler;
        private bool isLastInstanceRunning;

        /// <summary>
        ///     Applies the processing of the selected processing function, using the value of the
        ///     Inputs collection as the function inputs and the values of the Outputs collection as
        ///     the function outputs. The processing function is applied asynchronously. Invoke this method
        ///     for example when the user pressed the 'OK' button in the viewmodels GUI.
        /// </summary>
        public override void ApplyProcessingFunction()
        {
            // AddRecentlyUsed is called even when the worker returns early because no function is
            // selected or a required input is missing.
            ApplyProcessingFunctionWorker();
            AddRecentlyUsed();
        }

        /// <summary>
        ///     Gets the function instance referenced by SelectedFunction
        ///     which is actually used in the 'OK' Button Command.
        /// </summary>
        public ImageProcessingFunction StandaloneFunction
        {
            get { return standaloneFunction; }
        }

        /// <summary>
        /// Removing the handler before adding it keeps it subscribed at most once, however often
        /// this is called. Nothing happens when either the instance or the handler is null.
        /// </summary>
        private void ApplyStandaloneFunctionCompletedEventHandler()
        {
            if (standaloneFunction != null && standaloneFunctionCompletedEventHandler != null)
            {
                standaloneFunction.Completed -= standaloneFunctionCompletedEventHandler;
                standaloneFunction.Completed += standaloneFunctionCompletedEventHandler;
            }
        }

        /// <summary>
        /// The handler is stored so that each later run attaches it to the new instance, and it is
        /// attached at once to the current instance.
        /// </summary>
        public void SetStandaloneFunctionCompletedEventHandler(
            EventHandler<FunctionCompletedEventArgs> eventHandler)
        {
            standaloneFunctionCompletedEventHandler = eventHandler;
            ApplyStandaloneFunctionCompletedEventHandler();
        }

        /// <summary>
        /// Detaches the handler from the current instance only. The stored handler is kept, so the
        /// next ApplyProcessingFunctionWorker attaches it again.
        /// </summary>
        public void ResetStandaloneFunctionCompletedEventHandler()
        {
            if (standaloneFunction != null && standaloneFunctionCompletedEventHandler != null)
            {
                standaloneFunction.Completed -= standaloneFunctionCompletedEventHandler;
            }
        }

        /// <summary>
        ///     Applies the processing of the selected processing function, using the value of the
        ///     Inputs collection as the function inputs and the values of the Outputs collection as
        ///     the function outputs. The processing function is applied asynchronously. Invoke this method
        ///     for example when the user pressed the 'OK' button in the viewmodels GUI.
        /// </summary>
        public void ApplyProcessingFunctionWorker()
        {
            // With no selected function, nothing is created and nothing runs.
            if (SelectedFunction == null)
            {
                return;
            }

            // Any enabled input that has no document stops the run before output documents are
            // created.
            foreach (var documentDependencyContainer in Inputs.Select(vm => vm.DocumentDependencyContainer))
            {
                if (documentDependencyContainer.Visibility == System.Windows.Visibility.Visible &&
                    documentDependencyContainer.Document == null)
                {
                    // if only one document dependency container was set to ContainerVisibility.Enabled but has no assigned document
                    // we should stop here since the function needs this input.
                    // In the other case, the input is optional and the function should run without it. e.g. like a mask input
                    return;
                }
            }

            foreach (OutputPropertyViewModel outviewmodel in Outputs)
            {
                // An output keeps its document only when it already has one and the user may set
                // it. A document on an output the user cannot set is replaced below.
                if (outviewmodel.Document != null && outviewmodel.IsUserSettable)
                {
                    continue;
                }

                // Each enabled output without a kept document receives a new ImageDocument, which
                // is registered in DocumentContainerArea first. Outputs that are not enabled are
                // left as they are.
                if (outviewmodel.Visibility == System.Windows.Visibility.Visible)
                {
                    var imageDocument = new ImageDocument();
                    {
                        DocumentContainerArea.Instance.Add(imageDocument, true);
                        outviewmodel.Document = imageDocument;
                    }
                }
            }

            // Clone the standalone function to a new instance
            if (!isLastInstanceRunning && lastRunFunctionInstance != null)
            {
                // Reuse path: the current parameters of SelectedFunction are copied into the
                // recorded instance instead of creating a new clone.
                standaloneFunction = lastRunFunctionInstance;
                isLastInstanceRunning = true;
                ((ImageProcessingFunction)SelectedFunction).CloneParameters(standaloneFunction, true, true);
            }
            else
            {
                // Otherwise a new clone is made. It is recorded only when no instance was recorded
                // yet.
                standaloneFunction = ((ImageProcessingFunction)SelectedFunction).CloneParameters(true, true);
                if (lastRunFunctionInstance == null)
                {
                    lastRunFunctionInstance = standaloneFunction;
                    isLastInstanceRunning = true;
                }
            }

            // ActiveFunction_Completed detaches itself after every run, so it must be hooked again
            // here. Removing before adding prevents a double subscription on a reused instance.
            SetCompletedEventHandler(standaloneFunction);

            // Cloned function is standalone, no need for PropertyChanged event

            ApplyStandaloneFunctionCompletedEventHandler();

            var srcRoiBounds = Preview.PreviewBounds;

            var functionInputViewModel = FunctionViewModel.InputViewModel as FunctionInputViewModel;

            // The ROI is used only when the input view model asks for ROI-only processing, the
            // function supports it and the preview has bounds. The bounds are copied into a new
            // SubsetBounds, and the area outside the ROI is black.
            if (functionInputViewModel != null && functionInputViewModel.ProcessROIOnly &&
                ((ImageProcessingFunction)SelectedFunction).CanRoiProcessing && srcRoiBounds != null)
            {
                var roi = new SubsetBounds(srcRoiBounds.StartX, srcRoiBounds.StartY, srcRoiBounds.SizeX,
                    srcRoiBounds.SizeY);

                standaloneFunction.RoiBounds = roi;
                standaloneFunction.RoiExterior = RoiExterior.Zero;
            }
            else
            {
                // The ROI must be cleared explicitly, because a reused instance may still carry
                // the ROI from its previous run.
                standaloneFunction.RoiBounds = null;
            }

            // Returns immediately; results are handled in the Completed handlers.
            standaloneFunction.ExecuteAsync();
        }

        /// <summary>
        /// Gets called when selectedFunction is changed.
        /// </summary>
        protected override void OnSelectedFunctionChanged(
            FunctionBase oldValue, FunctionBase newValue)
        {
            // Forgets the reused instance, so the next run clones from the newly selected
            // function.
            lastRunFunctionInstance = null;
            isLastInstanceRunning = false;
        }

        private void SetCompletedEventHandler(FunctionBase function)
        {
            if (function != null)
            {
                function.Completed -= ActiveFunction_Completed;
                function.Completed += ActiveFunction_Completed;
            }
        }

        /// <summary>
        /// Removing before adding keeps ActiveFunction_PropertyChanged subscribed at most once.
        /// </summary>
        private void SetPropertyChangedEventHandler(FunctionBase functionBase)
        {
            if (functionBase != null)
            {
                functionBase.PropertyChanged -= ActiveFunction_PropertyChanged;
                functionBase.PropertyChanged += ActiveFunction_PropertyChanged;
            }
        }

        FunctionInputViewModel InputViewModel
        {
            get { return FunctionViewModel.InputViewModel as FunctionInputViewModel; }
        }

        /// <summary>
        /// Gets a value indicating whether this viewmodel activates an output image.
        /// </summary>
        protected bool ActivateOutputImage
        {
            // False when the input view model is missing or is not a FunctionInputViewModel.
            get
            {
                {
                    var fivm = InputViewModel;
                    return fivm != null && fivm.ActivateOutputImage;
                }
            }
        }

        private void ActiveFunction_Completed(object sender, FunctionCompletedEventArgs e)
        {
            var function = sender as ImageProcessingFunction;

            if (function == null)
            {
                return;
            }

            // The handler detaches itself, so every run must hook it again.
            function.Completed -= ActiveFunction_Completed;

            // Spaces are removed, and XmlConvert.EncodeName escapes any remaining characters that
            // are not valid in an XML name. For example, the key "Gauss Filter" becomes
            // "GaussFilter".
            string key = XmlConvert.EncodeName(function.Key.Replace(" ", string.Empty));
            var storage = new XStorage(key);

            // Saving to the storage and loading from it copies the parameters used by the run back
            // into SelectedFunction, but only when SelectedFunction implements IXPersistable and
            // is still the function that ran.
            function.SaveToXml(storage);

            var selectedFunction = SelectedFunction as ImageProcessingFunction;
            bool isFromSelectedFunction = selectedFunction != null && selectedFunction.Key == function.Key;

            var ipf = SelectedFunction as IXPersistable;

            if (ipf != null && isFromSelectedFunction)
            {
                ipf.LoadFromXml(storage);
            }

            // Each output ImageDocument raises a data change and is marked modified, so its views
            // refresh and it counts as changed.
            foreach (object output in function.GetOutputImages())
            {
                var imageDocument = output as ImageDocument;

                if (imageDocument != null)
                {
                    imageDocument.RaiseDataChanged();

                    imageDocument.SetModified();
                }
            }

            // Only the first primary output is considered. The loop stops at that output even when
            // it is not enabled or has no document.
            if(ActivateOutputImage)
            {
                foreach (OutputPropertyViewModel outputProperyVm in Outputs)
                {
                    if (outputProperyVm.IsPrimary)
                    {
                        if (outputProperyVm.Visibility == System.Windows.Visibility.Visible &&
                            outputProperyVm.Document != null)
                        {
                            DocumentContainerArea.Instance.CurrentDocumentContainer =
                                DocumentContainerArea.Instance.ContainerFromDocument(
                                    outputProperyVm.Document);
                        }

                        break;
                    }
                }
            }

            // Check for exception
            if (e.Error != null)
            {
                // The dialog shows the sender's string form and the error message, with the stack
                // trace as detail. The completion steps above have already run by this point.
                ErrorMessageBox.ShowDialog(sender + "\n" + e.Error.Message, e.Error.StackTrace);
            }

            // Remember last instance function
            if (function == lastRunFunctionInstance)
            {
                // When the completed instance is the recorded one, only the flag is reset.
                // Otherwise a run of the still selected function becomes the recorded one.
                isLastInstanceRunning = false;
                return;
            }

            if (!isFromSelectedFunction)
            {
                return;
            }

            lastRunFunctionInstance = function;
            isLastInstanceRunning = false;
        }

        private void ActiveFunction_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // The preview is refreshed only while it is running and only for property names that
            // do not start with "@", "Input" or "Output".
            if (Preview.IsPreviewRunning &&
                !e.PropertyName.StartsWith("@", StringComparison.Ordinal) &&
                !e.PropertyName.StartsWith("Input", StringComparison.Ordinal) &&
                !e.PropertyName.StartsWith("Output", StringComparison.Ordinal))
            {
                var function = sender as ImageProcessingFunction;

                // Only the first input container is used for the preview.
                DocumentDependencyContainer inputDocumentContainer =
                    Inputs.Select(vm => vm.DocumentDependencyContainer).FirstOrDefault();

                // The preview is not refreshed when no parameter is modified, when the property
                // name is empty or when the first input has no viewer.
                if (function != null && function.AreAnyParametersModified() &&
                    inputDocumentContainer != null &&
                    !e.PropertyName.Equals(string.Empty) && inputDocumentContainer.Viewer != null)
                {
                    var viewModel = inputDocumentContainer.Viewer as Image2dViewModel;

                    if (viewModel != null)
                    {
                        // Recomputes the preview for the rectangle currently shown by the first
                        // input's 2D viewer.
                        Preview.UpdatePreview(viewModel.PreviewRect);
                    }
                }
            }
        }
    }
}
