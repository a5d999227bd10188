/*
 * Adds fluent extension methods to GeneralizedFunctionBuilder. Each one either wraps the built
 * function in a decorator or attaches an error handler. The decorators hook the start and
 * completion of the wrapped function. At start, empty image or table documents are created for the
 * outputs and bound to them, and are then placed in the document container area, either at once or
 * after the function finishes initializing. At completion, one decorator closes still-empty
 * auto-created images after an error, one brings the first result document to the front, and one
 * makes sure every output document has a container and refreshes its display. Because every
 * decorator calls the base completion handler, the decorators can be stacked on one builder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using Zenlelio.Micro.Application;
using DocumentContainer = Zenlelio.Micro.Application.DocumentContainer;
using DocumentContainerArea = Zenlelio.Micro.Application.DocumentContainerArea;
using Zenlelio.Micro.Data;
using Zenlelio.Micro.Data.Views;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Document;
using CyriTix;
using Zenlelio.Micro.Processing.Reflection;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Processing.ViewModels
{
    public static class GeneralizedFunctionBuilderExtensions
    {
        /// <summary>
        /// Builds the function from the builder and wraps it in a FunctionViewModel.
        /// </summary>
        public static FunctionViewModel CreateViewModel(this GeneralizedFunctionBuilder functionBuilder)
        {
            if (functionBuilder == null)
            {
                throw new ArgumentNullException("functionBuilder");
            }

            return new FunctionViewModel(functionBuilder.GetFunction(), false);
        }

        /// <summary>
        /// When isActive is null, the output is always activated. Otherwise the delegate is asked
        /// at completion time, so a caller can suppress activation if processing is no longer the
        /// active task.
        /// </summary>
        public static GeneralizedFunctionBuilder WithActivateOutputDocumentWhenDone(this GeneralizedFunctionBuilder functionBuilder, Func<bool> isActive = null)
        {
            if (functionBuilder == null)
            {
                throw new ArgumentNullException("functionBuilder");
            }

            functionBuilder.Decorate(function => new FunctionWithActivateOutputDocumentWhenDone(function, isActive));

            return functionBuilder;
        }

        private sealed class FunctionWithActivateOutputDocumentWhenDone : GeneralizedFunction
        {
            private readonly Func<bool> isActive;

            public FunctionWithActivateOutputDocumentWhenDone(GeneralizedFunction generalizedFunction, Func<bool> isActive)
                : base(generalizedFunction)
            {
                this.isActive = isActive;
            }

            /// <summary>
            /// The document is activated before the base completion runs, so any completion
            /// listeners further out see the result already in front.
            /// </summary>
            protected override void OnWrappedFunctionCompleted(FunctionCompletedEventArgs e)
            {
                this.ActivateFirstModifiedDocument();
                base.OnWrappedFunctionCompleted(e);
            }

            /// <summary>
            /// Only works when the core function is a FunctionBase. Modified images come before
            /// other non-null document outputs, and the first of them wins. The function does
            /// nothing when there is no such document, no container area, or no container for the
            /// document.
            /// </summary>
            private void ActivateFirstModifiedDocument()
            {
                var function = this.CoreFunction as FunctionBase;
                if (function != null)
                {
                    var firstDocument = function.GetModifiedImages().Concat(function.GetNonNullOutputs<DocumentBase>()).FirstOrDefault();
                    var dca = DocumentContainerArea.Instance;
                    bool processingIsActive = this.isActive == null || this.isActive();

                    if (firstDocument != null && dca != null)
                    {
                        if (processingIsActive)
                        {
                            DocumentContainer container = dca.ContainerFromDocument(firstDocument);
                            if (container != null)
                            {
                                dca.CurrentDocumentContainer = container;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// With view models, the derived decorator also names documents from the view models and
        /// updates them. Without view models, outputs are taken straight from the function
        /// properties. Both variants create their documents when the function starts.
        /// </summary>
        public static GeneralizedFunctionBuilder WithAutoOutputs([NotNull] this GeneralizedFunctionBuilder functionBuilder,
            [CanBeNull] IEnumerable<OutputPropertyViewModel> outputViewModels = null, bool addToDocumentContainerArea = true, bool forceNewOutputs = false)
        {
            if (functionBuilder == null)
            {
                throw new ArgumentNullException("functionBuilder");
            }

            if (outputViewModels != null)
            {
                functionBuilder.Decorate(function => new FunctionWithAutoOutputsViaViewModels(function, outputViewModels, addToDocumentContainerArea, forceNewOutputs));
            }
            else
            {
                functionBuilder.Decorate(function => new FunctionWithAutoOutputs(function, addToDocumentContainerArea, forceNewOutputs));
            }

            return functionBuilder;
        }

        /// <summary>
        /// Creates missing output documents when the function starts. If the run fails, it closes
        /// the images it created that are still empty.
        /// </summary>
        private class FunctionWithAutoOutputs : GeneralizedFunction
        {
            private static readonly ILog2 logger = Log4NetWrapper.GetLogger(typeof(FunctionWithAutoOutputs));

            /// <summary>
            /// Strips a leading "Output" and any digits after it from a property name, so
            /// "Output2Mask" becomes "Mask".
            /// </summary>
            private static readonly Regex outputNameRe = new Regex("^Output\\d*");
            private readonly bool addToDocumentContainerArea;

            private readonly bool forceNewOutputs;

            /// <summary>
            /// Holds weak references to the documents this decorator placed in the area during the
            /// current run. It stays null when nothing was added, and it is reset on every
            /// completion.
            /// </summary>
            private List<WeakReference> autoOutputs;

            public FunctionWithAutoOutputs(GeneralizedFunction generalizedFunction, bool addToDocumentContainerArea, bool forceNewOutputs)
                : base(generalizedFunction)
            {
                this.forceNewOutputs = forceNewOutputs;
                // Adding to the area needs an application context. Without one, nothing is added,
                // autoOutputs stays null and no closing happens after an error.
                this.addToDocumentContainerArea = addToDocumentContainerArea && ApplicationContext.Current != null;
            }

            [PublicAPI]
            public bool ForceNewOutputs => this.forceNewOutputs;

            protected List<WeakReference> AutoOutputs => this.autoOutputs;

            /// <summary>
            /// Every document added here is recorded, so CloseEmptyAutoOutputImages can find it
            /// later.
            /// </summary>
            protected void AddToDocumentContainerArea(DocumentBase document)
            {
                if (this.addToDocumentContainerArea)
                {
                    DocumentContainerArea.Instance.Add(document, true);
                    if (this.autoOutputs == null)
                    {
                        this.autoOutputs = new List<WeakReference>();
                    }

                    this.autoOutputs.Add(new WeakReference(document));
                }
            }

            /// <summary>
            /// Only visible output properties are filled, and only when they have no value, unless
            /// ForceNewOutputs replaces existing values. Image properties get an ImageDocument and
            /// all other properties get a TableDocument.
            /// </summary>
            protected virtual void CreateOutputs()
            {
                var properties = this.FunctionProperties.Where(fp => fp.IsOutput() && fp.IsVisible()).Where(fp => this.ForceNewOutputs || fp.Value == null);

                foreach (var property in properties)
                {
                    var name = GenerateName(this.CoreFunction.ToString(), property);
                    // The ternary casts to DocumentBase so both branches share one type. The
                    // dynamic variable binds SetDefaultNameForCategory at run time.
                    dynamic document = property.IsImage() ? new ImageDocument() : (DocumentBase)new TableDocument();
                    document.SetDefaultNameForCategory("Function", name, string.Empty);
                    property.Value = document;

                    logger.DebugFormat("Created auto-output document {0}:{1}", property, property.Value);

                    this.AddToDocumentContainerArea((DocumentBase)document);
                }
            }

            /// <summary>
            /// Example: for function "Smooth" and property "Output2Mask", the regex leaves "Mask".
            /// The lookup then tries FunctionProperty_Mask and S_Mask, and finally
            /// FunctionProperty_Output2Mask with "Mask" as the second argument. The result is
            /// "Smooth " plus the first value found. Names such as "Output" or "Output1" strip to
            /// empty and yield just the function name.
            /// </summary>
            protected static string GenerateName(string activeFunctionName, IFunctionProperty fp)
            {
                string name = outputNameRe.Replace(fp.Name, string.Empty);
                if (string.IsNullOrEmpty(name))
                {
                    return activeFunctionName;
                }

                // The localization store assigns each localization entry either a key with prefix
                // FunctionProperty (for the property name) or S (for a localization resource that is reused).
                // Both prefixes are therefore asked for before falling back to the name of the output.
                var localizedOutputName =
                    Localizer.Instance.GetString("FunctionProperty_" + name)
                    ?? Localizer.Instance.GetString("S_" + name)
                    ?? Localizer.Instance.GetString("FunctionProperty_" + fp.Name, name)
                    ;
                return activeFunctionName + " " + localizedOutputName;
            }

            /// <summary>
            /// Outputs must exist before the wrapped function runs so that it writes into these
            /// documents.
            /// </summary>
            protected override void OnStarting()
            {
                this.CreateOutputs();
            }

            /// <summary>
            /// The finally block clears autoOutputs and calls the base completion even if closing a
            /// container throws. This keeps the next run from seeing this run's documents.
            /// </summary>
            protected override void OnWrappedFunctionCompleted(FunctionCompletedEventArgs e)
            {
                try
                {
                    if (e.Error != null && this.autoOutputs != null)
                    {
                        this.CloseEmptyAutoOutputImages();
                    }
                }
                finally
                {
                    this.autoOutputs = null;
                    base.OnWrappedFunctionCompleted(e);
                }
            }

            /// <summary>
            /// An auto-created image with no sub-blocks is treated as empty, since the failed run
            /// never wrote to it. Weak references whose document has already been collected have a
            /// null Target and are skipped.
            /// </summary>
            private void CloseEmptyAutoOutputImages()
            {
                var area = DocumentContainerArea.Instance;

                var itemsForClose =
                    from item in this.autoOutputs
                    select new
                    {
                        item,
                        img = item.Target as ImageDocument
                    } into a
                    where a.img != null && a.img.SubBlocks.Count == 0
                    select new
                    {
                        a,
                        container = area.ContainerFromDocument(a.img)
                    } into a
                    where a.container != null
                    select a.container;

                foreach (var item in itemsForClose)
                {
                    // Reset IsModified so that the container does not ask what to do with the image
                    item.Document.IsModified = false;
                    area.CloseItem(item);
                }
            }
        }

        /// <summary>
        /// Drives output creation from OutputPropertyViewModel items instead of raw properties. It
        /// draws documents from a pool built at construction and can defer placing them in the area
        /// until an ImageProcessingFunction signals that initialization has completed.
        /// </summary>
        private sealed class FunctionWithAutoOutputsViaViewModels : FunctionWithAutoOutputs
        {
            private static readonly ILog2 logger = Log4NetWrapper.GetLogger(typeof(FunctionWithAutoOutputsViaViewModels));
            /// <summary>
            /// The constructor copies the outputs into an array, so later enumeration sees a fixed
            /// set.
            /// </summary>
            private readonly IEnumerable<OutputPropertyViewModel> outputs;
            /// <summary>
            /// One pre-built document per output that needed creating at construction time, in the
            /// same order. GetDocumentFromPool empties each slot as it hands the document out.
            /// </summary>
            private readonly DocumentBase[] outputDocumentPool;

            /// <summary>
            /// Non-null only while document additions are being deferred. It doubles as the flag
            /// read by IsDelayedAdd.
            /// </summary>
            private List<Action> delayedAdds;

            public FunctionWithAutoOutputsViaViewModels([NotNull] GeneralizedFunction generalizedFunction, [NotNull] IEnumerable<OutputPropertyViewModel> outputs, bool addToDocumentContainerArea, bool forceNewOutputs)
                : base(generalizedFunction, addToDocumentContainerArea, forceNewOutputs)
            {
                this.outputs = outputs.ToArray();
                this.outputDocumentPool = OutputsToCreate.
                    Select(fp => fp.IsImage() ? (DocumentBase)new ImageDocument() : new TableDocument()).
                    ToArray();
            }

            private IEnumerable<OutputPropertyViewModel> OutputsToCreate
            {
                get
                {
                    var outputs = this.Outputs.Where(output => output.Visibility == Visibility.Visible);
                    // An output needs a document when it is visible and either ForceNewOutputs is
                    // set, the view model asks for a new document, or it has none yet. ToArray
                    // fixes the result for each read of the property.
                    outputs = outputs.Where(output => this.ForceNewOutputs || output.CreateNewDocument || output.Document == null).ToArray();

                    return outputs;
                }
            }

            private IEnumerable<OutputPropertyViewModel> Outputs => this.outputs;

            private bool IsDelayedAdd => this.delayedAdds != null;

            /// <summary>
            /// Deferral applies only when the core function is an ImageProcessingFunction, a WPF
            /// application with a dispatcher exists, and outputs are being created off the
            /// dispatcher thread. Only in that case must the area additions be marshalled back
            /// later.
            /// </summary>
            private bool ShouldAddDocumentWhenInitializationCompleted
            {
                get
                {
                    if (!(this.CoreFunction is ImageProcessingFunction))
                    {
                        return false;
                    }

                    if (System.Windows.Application.Current == null)
                    {
                        return false;
                    }

                    if (System.Windows.Application.Current.Dispatcher == null)
                    {
                        return false;
                    }

                    if (System.Windows.Application.Current.Dispatcher.Thread == Thread.CurrentThread)
                    {
                        return false;
                    }

                    if (!(this.CoreFunction is ImageProcessingFunction))
                    {
                        return false;
                    }

                    return true;
                }
            }

            /// <summary>
            /// The property lookup is built with ToDictionary, so two function properties with the
            /// same name throw an exception here.
            /// </summary>
            protected override void CreateOutputs()
            {
                var fpsByName = this.FunctionProperties.ToDictionary(fp => fp.Name);
                var outputsToCreate = this.OutputsToCreate.ToArray();

                // The deferral list is set up before the loop, so AddNowOrDelayed queues every
                // document of this run. Subscribing before the function runs means the
                // initialization event cannot be missed.
                if (outputsToCreate.Any() && this.ShouldAddDocumentWhenInitializationCompleted)
                {
                    this.delayedAdds = new List<Action>();
                    ((ImageProcessingFunction)this.CoreFunction).InitializationCompleted += this.OnInitializationCompleted;
                }
                else
                {
                    this.delayedAdds = null;
                }

                foreach (var output in outputsToCreate)
                {
                    // The view model's ShortName, when set, becomes the document name directly.
                    // The generated name and the first input's file name are used only for default
                    // naming.
                    var doc = this.GetNamedDocument(output, output.ShortName, this.GenerateName(output), this.GetInputName());

                    logger.DebugFormat("Created auto-output document {0}:{1}", output, doc);

                    this.AddNowOrDelayed(output, doc);

                    var fpName = output.Name;
                    // A view model may have no matching function property, or a read-only one. In
                    // that case only the view model and the area receive the document.
                    if (fpsByName.ContainsKey(fpName))
                    {
                        if (fpsByName[fpName].CanWrite)
                        {
                            logger.DebugFormat("Updated property {0} with document {1}.", fpsByName[fpName], doc);
                            fpsByName[fpName].Value = doc;
                        }
                    }
                }
            }

            /// <summary>
            /// Flushes any still-deferred additions first. This matters when the initialization
            /// event never fired, and it must happen before the base completion so that a failed
            /// run can still close these documents as empty.
            /// </summary>
            protected override void OnWrappedFunctionCompleted(FunctionCompletedEventArgs e)
            {
                this.OnInitializationCompleted(e.Function as ImageProcessingFunction);

                base.OnWrappedFunctionCompleted(e);
            }

            private void AddNowOrDelayed(OutputPropertyViewModel output, DocumentBase doc)
            {
                if (this.IsDelayedAdd)
                {
                    this.delayedAdds.Add(() => this.AddNow(output, doc));
                }
                else
                {
                    this.AddNow(output, doc);
                }
            }

            /// <summary>
            /// Adding goes through the base method, so the document is tracked for closing after an
            /// error. The view model shows the document only if the user may set it.
            /// </summary>
            private void AddNow(OutputPropertyViewModel myOutput, DocumentBase doc)
            {
                logger.DebugFormat("Adding auto-output document {0}:{1} to document container area.", myOutput, doc);

                this.AddToDocumentContainerArea(doc);

                if (myOutput.IsUserSettable)
                {
                    logger.DebugFormat("Updated auto view model {0} with document {1}.", myOutput, doc);
                    myOutput.Document = doc;
                }
            }

            /// <summary>
            /// Takes the first input property whose value is a document and strips its path and
            /// extension, so "cells.tif" gives "cells". Returns an empty string when there is no
            /// such input.
            /// </summary>
            private string GetInputName()
            {
                DocumentBase firstInput = this.FunctionProperties.Where(p => p.IsInput()).
                    Select(p => p.Value).OfType<DocumentBase>().
                    FirstOrDefault();

                string inputDocumentName = firstInput == null ? string.Empty : Path.GetFileNameWithoutExtension(firstInput.Name);
                return inputDocumentName;
            }

            private string GenerateName(IFunctionProperty output)
            {
                return FunctionWithAutoOutputs.GenerateName(GeneralizedFunctionBuilderExtensions.GetName(this), output);
            }

            /// <summary>
            /// Images and tables come from the pool. Any other output kind is created by its own
            /// dependency container, using the short name, the generated name and the input name.
            /// </summary>
            private DocumentBase GetNamedDocument(DocumentPropertyViewModelBase output, string externalName, string name, string originalName)
            {
                DocumentBase doc = null;
                if (output.IsImage())
                {
                    var imgDoc = this.GetDocumentFromPool<ImageDocument>() ?? new ImageDocument();
                    if (string.IsNullOrEmpty(externalName))
                    {
                        imgDoc.SetDefaultNameForCategory("Function", name, originalName);
                    }
                    else
                    {
                        imgDoc.Name = externalName;
                    }

                    doc = imgDoc;
                }
                else if (output.IsTable())
                {
                    var tableDoc = this.GetDocumentFromPool<TableDocument>() ?? new TableDocument();
                    if (string.IsNullOrEmpty(externalName))
                    {
                        tableDoc.SetDefaultNameForCategory("Function", name, originalName);
                    }
                    else
                    {
                        tableDoc.Name = externalName;
                    }

                    doc = tableDoc;
                }

                if (doc == null)
                {
                    doc = output.DocumentDependencyContainer.CreateNamedDefaultDocument(output.ShortName, name, originalName);
                }

                return doc;
            }

            /// <summary>
            /// Takes the last pooled entry of type T and clears its slot, so each pre-built
            /// document is handed out once. Example: with a pool of [Image, Table, Image], the
            /// first image request gets index 2 and the next gets index 0. Returns null when no
            /// entry matches.
            /// </summary>
            private T GetDocumentFromPool<T>()
                where T : DocumentBase
            {
                DocumentBase docT = null;
                int index = Array.FindLastIndex<DocumentBase>(this.outputDocumentPool, d => d is T);
                if (index >= 0)
                {
                    docT = this.outputDocumentPool[index];
                    this.outputDocumentPool[index] = null;
                }

                return (T)docT;
            }

            /// <summary>
            /// The event may be raised on a worker thread, so the additions are run synchronously
            /// on the WPF dispatcher thread, where the document area is updated.
            /// </summary>
            private void OnInitializationCompleted(object sender, EventArgs e)
            {
                System.Windows.Application.Current.Dispatcher.Invoke(() => this.OnInitializationCompleted(sender as ImageProcessingFunction));
            }

            /// <summary>
            /// The IsDelayedAdd guard makes this run once per deferral, whether it is reached from
            /// the event or from completion. Later calls return at once. The handler is detached
            /// only when a function instance is passed.
            /// </summary>
            private void OnInitializationCompleted(ImageProcessingFunction function)
            {
                if (!this.IsDelayedAdd)
                {
                    return;
                }

                foreach (var add in this.delayedAdds)
                {
                    add();
                }

                this.delayedAdds = null;

                if (function != null)
                {
                    function.InitializationCompleted -= this.OnInitializationCompleted;
                }
            }
        }

        public static GeneralizedFunctionBuilder WithDefaultErrorHandler(this GeneralizedFunctionBuilder functionBuilder)
        {
            if (functionBuilder == null)
            {
                throw new ArgumentNullException("functionBuilder");
            }

            // The core function is read once when the handler is attached. It is passed to the
            // exception handler as a FunctionBase, or null if it is another type.
            var func = functionBuilder.GetFunction().CoreFunction;
            return functionBuilder.WithErrorHandler(
                ex =>
                {
                    ProcessingExceptionHandler.HandleException(ex, func as FunctionBase);
                    return;
                });
        }

        public static GeneralizedFunctionBuilder WithEnsureOutputsVisibleWhenNoError(this GeneralizedFunctionBuilder functionBuilder)
        {
            if (functionBuilder == null)
            {
                throw new ArgumentNullException("functionBuilder");
            }

            functionBuilder.Decorate(dc => new FunctionWithEnsureOutputsVisibleWhenNoError(dc));

            return functionBuilder;
        }

        /// <summary>
        /// Prefers FunctionBase.Name and falls back to the core function's ToString.
        /// </summary>
        [NotNull]
        internal static string GetName(this GeneralizedFunction function)
        {
            var coreFn = function.CoreFunction as FunctionBase;
            return coreFn != null ? coreFn.Name : function.CoreFunction.ToString();
        }

        private sealed class FunctionWithEnsureOutputsVisibleWhenNoError : GeneralizedFunction
        {
            public FunctionWithEnsureOutputsVisibleWhenNoError([NotNull] GeneralizedFunction generalizedFunction)
                : base(generalizedFunction)
            {
                if (generalizedFunction == null)
                {
                    throw new ArgumentNullException("generalizedFunction");
                }
            }

            /// <summary>
            /// Only successful runs with an existing container area are made visible. The base
            /// completion is called in every case.
            /// </summary>
            protected override void OnWrappedFunctionCompleted(FunctionCompletedEventArgs e)
            {
                var dca = DocumentContainerArea.Instance;
                if (e.Error == null && dca != null)
                {
                    this.EnsureOutputsVisible(dca);
                }

                base.OnWrappedFunctionCompleted(e);
            }

            private IEnumerable<DocumentBase> GetOutputDocuments()
            {
                var outputs =
                    from fp in this.FunctionProperties
                    where fp.IsOutput()
                    select fp.Value;

                var results = outputs.OfType<DocumentBase>();

                return results;
            }

            /// <summary>
            /// Only acts when the container's current view is shown by a DataDisplayViewModel.
            /// Otherwise it returns without change.
            /// </summary>
            private static void SetIsCalculateHistorgramChart(DocumentContainer documentContainer)
            {
                if (documentContainer == null)
                {
                    return;
                }

                var viewModel = documentContainer.ViewInfos.CurrentItem.Viewer as DataDisplayViewModel;
                if (viewModel == null)
                {
                    return;
                }

                viewModel.IsCalculateHistogramChart = true;
            }

            /// <summary>
            /// Reuses an open container for each output document or adds one. It then raises a data
            /// change and marks the document modified, so its views refresh even though the same
            /// document instance was written in place.
            /// </summary>
            private void EnsureOutputsVisible(DocumentContainerArea documentContainerArea)
            {
                var documents = this.GetOutputDocuments();

                foreach (var document in documents)
                {
                    var documentContainer = documentContainerArea.ContainerFromDocument(document);
                    documentContainer = documentContainer ?? documentContainerArea.Add(document);

                    SetIsCalculateHistorgramChart(documentContainer);

                    document.RaiseDataChanged(); // we have to force the update here because the implementation only raises
                                                 // the event when the output's contents has been changed but here the
                                                 // contents is identical as the instance is the same.
                    document.IsModified = true;
                }
            }
        }
    }
}
