/*
 * Registers handlers for the application's extended commands and routes each one to the processing
 * view models. It reaches those view models through the "ProcessingViewModelsAccessor"
 * ObjectDataProvider held in ObjectNamespaceDictionary. Batch commands go to the accessor's
 * BatchProcessingViewModel and apply goes to its ProcessingViewModel. The import and export
 * commands switch the left tool area to the Processing tab, set single mode and select a function
 * tree item by name. Quick export and time stitching work on an ImageDocument instead: the current
 * document for quick export, or the document of the view the command came from for time stitching.
 * No command here responds until Initialize has registered its binding.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using Zenlelio.Micro.Application;
using Zenlelio.Micro.Document;
using CyriTix;
using DocumentContainerArea = Zenlelio.Micro.Application.DocumentContainerArea;

namespace Zenlelio.Micro.Processing.ViewModels
{
    // it's a bit ugly I know, but its here the central handling of all command in the GUI is placed.
    // also it is very helpful to separate the GUI from the logic behind.
    internal class ProcessingCommandHandlers
    {
        #region Public Methods

        /// <summary>
        /// Only RunBatchProcessing, AddDocumentsToBatchProcessing, QuickExport and TimeStitch get a
        /// CanExecute handler; the other commands are registered with an Executed handler alone.
        /// </summary>
        internal void Initialize()
        {
            // wire up own command handler
            #region ApplyProcessingFunction
            // we can register command bindings globally for a command this way:
            ApplicationCommandManager.RegisterClassCommandBinding(
                ExtendedCommands.ApplyProcessingFunction,
                new ExecutedRoutedEventHandler(ApplyProcessingFunction));
            #endregion

            #region RunBatchProcessing
            ApplicationCommandManager.RegisterClassCommandBinding(
                ExtendedCommands.RunBatchProcessing,
                new ExecutedRoutedEventHandler(RunBatchProcessing),
                new CanExecuteRoutedEventHandler(RunBatchProcessingCanExecute));
            #endregion

            #region AddDocumentsToBatchProcessing
            ApplicationCommandManager.RegisterClassCommandBinding(
                ExtendedCommands.AddDocumentsToBatchProcessing,
                new ExecutedRoutedEventHandler(AddDocumentsToBatchProcessing),
                new CanExecuteRoutedEventHandler(AddDocumentsToBatchProcessingCanExecute));
            #endregion

            #region OpenImport
            ApplicationCommandManager.RegisterClassCommandBinding(
                ExtendedCommands.OpenImport,
                new ExecutedRoutedEventHandler(OpenImport));
            #endregion

            #region OpenExport
            ApplicationCommandManager.RegisterClassCommandBinding(
                ExtendedCommands.OpenExport,
                new ExecutedRoutedEventHandler(OpenExport));
            #endregion

            #region OpenMovieExport
            ApplicationCommandManager.RegisterClassCommandBinding(
                ExtendedCommands.OpenMovieExport,
                new ExecutedRoutedEventHandler(OpenMovieExport));
            #endregion

            #region OpenOmeTiffExport
            ApplicationCommandManager.RegisterClassCommandBinding(
                ExtendedCommands.OpenOmeTiffExport,
                new ExecutedRoutedEventHandler(OpenOmeTiffExport));

            #endregion

            #region OpenZviExport
            ApplicationCommandManager.RegisterClassCommandBinding(
                ExtendedCommands.OpenZviExport,
                new ExecutedRoutedEventHandler(OpenZviExport));

            #endregion

            #region QuickExport
            ApplicationCommandManager.RegisterClassCommandBinding(ExtendedCommands.QuickExport,
                                                                  new ExecutedRoutedEventHandler(QuickExport),
                                                                  new CanExecuteRoutedEventHandler(
                                                                      QuickExportCanExecute));
            #endregion

            #region TimeStitching
            ApplicationCommandManager.RegisterClassCommandBinding(ExtendedCommands.TimeStitch,
                                                                  new ExecutedRoutedEventHandler(TimeStitchingExecuted),
                                                                  new CanExecuteRoutedEventHandler(
                                                                      TimeStitchingCanExecute));

            #endregion
        }

        /// <summary>
        /// Looks up the batch view model through the shared accessor on every call rather than
        /// caching it. It returns null when the entry is missing, is not an ObjectDataProvider, or
        /// its Data is not a ProcessingViewModelsAccessor, and every caller checks for that null.
        /// </summary>
        private static BatchProcessingViewModel GetBatchProcessingViewModel()
        {
            var accessorProvider = ObjectNamespaceDictionary.Instance["ProcessingViewModelsAccessor"] as ObjectDataProvider;

            var accessor = accessorProvider != null ? accessorProvider.Data as ProcessingViewModelsAccessor : null;
            return accessor != null ? accessor.BatchProcessingViewModel : null;
        }

        private static void RunBatchProcessingCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Starts disabled, so a missing view model leaves the command off; with a view model,
            // the command is enabled only while the queue holds at least one item.
            e.CanExecute = false;
            var viewModel = GetBatchProcessingViewModel();
            if (viewModel != null)
            {
                e.CanExecute = viewModel.Items.Count > 0;
            }
        }

        private static void RunBatchProcessing(object sender, ExecutedRoutedEventArgs e)
        {
            var viewModel = GetBatchProcessingViewModel();
            // IsFunctionAvailable is checked here because the CanExecute handler looks only at the
            // item count, so a non-empty queue with no available function does nothing.
            if (viewModel != null && viewModel.IsFunctionAvailable)
            {
                // The result of ApplyBatchAsync is neither awaited nor inspected here.
                viewModel.ApplyBatchAsync();
            }
        }

        private static void AddDocumentsToBatchProcessingCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Disabled unless a batch view model exists, in which case its IsBatchControlEnabled
            // flag decides.
            e.CanExecute = false;
            var viewModel = GetBatchProcessingViewModel();
            if (viewModel != null)
            {
                e.CanExecute = viewModel.IsBatchControlEnabled;
            }
        }

        private static void AddDocumentsToBatchProcessing(object sender, ExecutedRoutedEventArgs e)
        {
            if (e.Parameter == null)
            {
                return;
            }

            // The paths must be the first element of an object array parameter; any other
            // parameter shape, or an empty array, is ignored without notice.
            var parameters = e.Parameter as object[];
            if (parameters == null || parameters.Length < 1)
            {
                return;
            }

            var documentPaths = parameters[0];

            var viewModel = GetBatchProcessingViewModel();
            if (viewModel == null)
            {
                return;
            }

            // A typed IEnumerable<string> is used as it is. Otherwise a non-generic collection is
            // filtered to its string elements, so "a.tif", 3, "b.tif" becomes "a.tif", "b.tif". A
            // single path passed as a plain string is enumerated as chars, yields no strings, and
            // adds nothing.
            var enumerableDocumentPaths = documentPaths as IEnumerable<string>;
            if (enumerableDocumentPaths == null)
            {
                var untypedDocumentPaths = documentPaths as IEnumerable;
                if (untypedDocumentPaths != null)
                {
                    // ToList enumerates the source once, so the count check and the later add see
                    // the same elements.
                    var stringDocumentPaths = untypedDocumentPaths.OfType<string>().ToList();
                    if (stringDocumentPaths.Count > 0)
                    {
                        enumerableDocumentPaths = stringDocumentPaths;
                    }
                }
            }

            if (enumerableDocumentPaths != null)
            {
                viewModel.AddBatchProcessingItems(enumerableDocumentPaths);
            }
        }
        #endregion

        #region Private Methods

        private static void ApplyProcessingFunction(object sender, ExecutedRoutedEventArgs e)
        {
            var dataProvider = ObjectNamespaceDictionary.Instance["ProcessingViewModelsAccessor"] as ObjectDataProvider;
            if (dataProvider != null)
            {
                var accessor = dataProvider.Data as ProcessingViewModelsAccessor;
                // This command has no CanExecute handler, so function availability is tested only
                // here at execution.
                if (accessor != null && accessor.ProcessingViewModel.IsFunctionAvailable)
                {
                    accessor.ProcessingViewModel.ApplyProcessingFunction();
                }
            }
        }

        /// <summary>
        /// Brings the Processing tab of the left tool area to the front, switches the accessor into
        /// single mode, and selects the tree item that FindFunctionTreeItem returns for the name.
        /// If the tab is absent, nothing changes. If no item is found, the tab and single mode are
        /// still switched but the previous selection stays.
        /// </summary>
        private static void SwitchToProcessingFunction(string functionName)
        {
            if (ConfigurationManager.Instance.UIConfiguration.LeftToolArea.Items.Contains("Processing"))
            {
                var processingTab = ConfigurationManager.Instance.UIConfiguration.LeftToolArea.Items["Processing"];
                if (processingTab != null)
                {
                    ConfigurationManager.Instance.UIConfiguration.LeftToolArea.CurrentItem = processingTab;

                    var dataProvider = ObjectNamespaceDictionary.Instance["ProcessingViewModelsAccessor"] as ObjectDataProvider;
                    if (dataProvider != null)
                    {
                        var accessor = dataProvider.Data as ProcessingViewModelsAccessor;
                        if (accessor != null)
                        {
                            accessor.IsInSingleMode = true;

                            var item = accessor.ProcessingViewModel.FindFunctionTreeItem(functionName);
                            if (item != null)
                            {
                                accessor.ProcessingViewModel.SelectedFunctionTreeItem = item;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The export and import handlers differ only in the function name they pass to
        /// SwitchToProcessingFunction.
        /// </summary>
        private static void OpenExport(object sender, ExecutedRoutedEventArgs e)
        {
            SwitchToProcessingFunction("SingleFileExport");
        }

        private static void OpenMovieExport(object sender, ExecutedRoutedEventArgs e)
        {
            SwitchToProcessingFunction("MovieExport");
        }

        private static void OpenOmeTiffExport(object sender, ExecutedRoutedEventArgs e)
        {
            SwitchToProcessingFunction("OmeTiffExport");
        }

        private static void OpenZviExport(object sender, ExecutedRoutedEventArgs e)
        {
            SwitchToProcessingFunction("ZviExport");
        }

        private static void OpenImport(object sender, ExecutedRoutedEventArgs e)
        {
            SwitchToProcessingFunction("ImageImport");
        }

        /// <summary>
        /// Quick export always uses the active document of the container area and does not consult
        /// the event arguments; the result is null when that document is not an ImageDocument.
        /// </summary>
        private static ImageDocument GetImageDocumentForQuickExport(RoutedEventArgs e)
        {
            return DocumentContainerArea.Instance.CurrentDocument as ImageDocument;
        }

        private static void QuickExport(object sender, ExecutedRoutedEventArgs e)
        {
            var imageDocument = GetImageDocumentForQuickExport(e);
            QuickExportCommand.DoQuickExport(imageDocument);
        }

        private static void QuickExportCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Only the first handler that sees the query decides; marking it handled stops the
            // routed event from reaching other bindings for this command.
            if (!e.Handled)
            {
                var imageDocument = GetImageDocumentForQuickExport(e);
                e.CanExecute = QuickExportCommand.QuickExportCommandCanExecute(imageDocument);
                e.Handled = true;
            }
        }

        // Commands for TimeStitching. TimeStitching behaves like QuickExport.

        private static void TimeStitchingExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // The event is marked handled even when CanProcess rejects the document, so no later
            // handler runs for the same execution.
            if (!e.Handled)
            {
                var newImageDocument = TimeStitchingGetImageDocument(e);
                // CanProcess is checked again at execution, so a document it rejects skips the
                // stitch entirely.
                if (TimeStitching.CanProcess(newImageDocument))
                {
                    // execute TimeStitching with default settings
                    var timeStitching = new TimeStitching();

                    timeStitching.Input = newImageDocument;

                    // recommended since TimeStitching is an ImageProcessinFunction with an ImageDocument
                    // as an input, use the PyramidHandler.AttachTo() method to connect it
                    // to the viewing pyramid
                    PyramidHandler.DefaultInstance.AttachTo(timeStitching);

                    // create the new image document with a custom file name
                    var resultDocument = new ImageDocument();
                    // The new document is named under the "Function" category from the function's
                    // Key and the source document's name.
                    resultDocument.SetDefaultNameForCategory("Function", timeStitching.Key, newImageDocument.Name);

                    // The result is added to the document area before it becomes the Output.
                    // ExecuteAsync is started only after Input, pyramid attachment and Output are
                    // all in place.
                    DocumentContainerArea.Instance.Add(resultDocument, true);

                    timeStitching.Output = resultDocument;

                    timeStitching.ExecuteAsync();
                }

                e.Handled = true;
            }
        }

        private static void TimeStitchingCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (!e.Handled)
            {
                // Uses the same document lookup as execution, so enablement follows whichever view
                // raised the query.
                e.CanExecute = TimeStitching.CanProcess(TimeStitchingGetImageDocument(e));
                e.Handled = true;
            }
        }

        /// <summary>
        /// Time stitching works on the document of the view that raised the command. The
        /// DataContext of e.OriginalSource must be a ViewInfo whose Document is an ImageDocument;
        /// any break in that chain returns null.
        /// </summary>
        private static ImageDocument TimeStitchingGetImageDocument(RoutedEventArgs e)
        {
            var visual = e.OriginalSource as FrameworkElement;
            var viewInfo = visual != null ? visual.DataContext as ViewInfo : null;
            return viewInfo != null ? viewInfo.Document as ImageDocument : null;
        }

        #endregion
    }
}
