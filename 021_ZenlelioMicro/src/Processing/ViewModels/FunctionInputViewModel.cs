/*
 * Manages the input side of a processing function. It exposes the FunctionViewModel's input
 * properties and remembers three options in the "Processing" section of InitializationSettings:
 * use the current image as primary input, activate the output image, and process ROI only. It also
 * keeps the first input in step with the document open in the document area. Changes of function,
 * loaded function properties, current document container and left tool area item all lead to
 * UpdatePrimaryInputImage, which acts only for the instance that is the function's InputViewModel.
 * ChildViewModelUpdateRequested leads to Update, which picks the primary input again. Choosing a
 * document by hand on the primary input turns the automatic option off.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Threading;

using JetBrains.Annotations;

using Zenlelio.Micro.Application;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Document;
using CyriTix.ViewModels;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Utilities;
using Zenlelio.Micro.UI.Configuration;
using DocumentContainerArea = Zenlelio.Micro.Application.DocumentContainerArea;
using Zenlelio.Micro.Interfaces;

namespace Zenlelio.Micro.Processing.ViewModels
{
    /// <summary>
    ///     Auskapselungsklasse der Input-Verwaltung für IPC60
    /// </summary>
    internal class FunctionInputViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Serves both as the settings section name and as the name of the left tool area item that
        /// counts as the processing panel.
        /// </summary>
        private const string SettingsId = "Processing";

        private readonly FunctionViewModel functionViewModel;

        /// <summary>
        /// Null unless the constructor was asked to load settings; SaveSetting then writes nothing.
        /// </summary>
        private readonly IInitializationSettingsService initializationSettings;

        private bool activateOutputImage;

        private bool processRoiOnly;

        private bool useCurrentImageAsPrimaryInput;

        /// <summary>
        /// A WeakReference does not keep the input view model alive; the PrimaryInput getter
        /// returns null once it has been collected.
        /// </summary>
        private WeakReference primaryInput;

        /// <summary>
        /// Initializes a new instance of the <see cref="FunctionInputViewModel"/> class.
        /// </summary>
        /// <param name="functionViewModel">
        /// The function view model.
        /// </param>
        /// <param name="loadSettings">
        /// The load settings.
        /// </param>
        /// <exception cref="ArgumentNullException">
        /// Thrown when an argument was not expected to be <see langword="null" />.
        /// </exception>
        public FunctionInputViewModel([Zenlelio.Micro.Reflection.NotNull] FunctionViewModel functionViewModel, bool loadSettings = false)
        {
            if (functionViewModel == null)
            {
                throw new ArgumentNullException("functionViewModel");
            }

            this.functionViewModel = functionViewModel;
            // Settings are read only on request. Loading goes through the property setters, which
            // save and notify only when the loaded value differs from the current one, false for
            // each field at this point.
            if (loadSettings)
            {
                initializationSettings = InitializationSettings.Instance;
                LoadInitializationSettings(initializationSettings);
            }

            // Each subscription is wrapped by WeakEventHandler.Wrap with a callback that removes
            // it again. Child updates go to Update; function changes and loaded function
            // properties go to UpdatePrimaryInputImage.
            functionViewModel.ChildViewModelUpdateRequested += WeakEventHandler.Wrap(Update, h => functionViewModel.ChildViewModelUpdateRequested -= h);
            functionViewModel.FunctionChanged += WeakEventHandler.Wrap(UpdatePrimaryInputImage, h => functionViewModel.FunctionChanged -= h);
            functionViewModel.FunctionPropertiesLoaded += WeakEventHandler.Wrap(UpdatePrimaryInputImage, h => functionViewModel.FunctionPropertiesLoaded -= h);

            var app = ApplicationContext.Current;
            var area = DocumentContainerArea.Instance;

            // Document and tool area events are watched only when both an application context and
            // a document area exist.
            if (app != null && area != null)
            {
                area.CurrentDocumentContainerChanged += WeakEventHandler.Wrap(UpdatePrimaryInputImage, h => area.CurrentDocumentContainerChanged -= h);
                var lta = ConfigurationManager.Instance.UIConfiguration.LeftToolArea;
                lta.CurrentItemChanged += WeakEventHandler.Wrap<ToolAreaCurrentItemChangedArgs>(OnLtaCurrentItemChanged, h => lta.CurrentItemChanged -= h);
            }

            if (ObjectObserver.Instance.TrackUIElements)
            {
                ObjectObserver.Instance.Register(this);
            }

            // On a WPF dispatcher thread, the first sync is queued at Normal priority, so it runs
            // after the constructor and the caller's current synchronous work have returned. On
            // other threads no initial sync is made.
            if (SynchronizationContext.Current is DispatcherSynchronizationContext)
            {
                Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)UpdatePrimaryInputImage);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether activate output image.
        /// </summary>
        public bool ActivateOutputImage
        {
            get
            {
                return activateOutputImage;
            }

            set
            {
                if (value != activateOutputImage)
                {
                    activateOutputImage = value;
                    // Written to settings before notifying, and only when the value actually
                    // changes.
                    SaveSetting("ActivateOutputImage", ActivateOutputImage);
                    OnPropertyChanged("ActivateOutputImage");
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether information about visibility after processing options.
        /// </summary>
        public Visibility AfterProcessingOptionsVisibility
        {
            get
            {
                // Hidden rather than Collapsed keeps the layout space of the options when the
                // function has no outputs.
                return functionViewModel.Outputs.Any() ? Visibility.Visible : Visibility.Hidden;
            }
        }

        /// <summary>
        /// Gets a value indicating whether enable settings.
        /// </summary>
        public virtual bool EnableSettings 
        { 
            get
            {
                return true;
            }
        }

        /// <summary>
        ///     Gets or sets Inputs.
        /// </summary>
        public IEnumerable<InputPropertyViewModel> Inputs
        {
            get
            {
                return functionViewModel.Inputs;
            }
        }

        /// <summary>
        /// Gets a value indicating whether is use current image as primary input available.
        /// </summary>
        public virtual bool IsUseCurrentImageAsPrimaryInputAvailable
        {
            get
            {
                // Counts all inputs, visible or not, unlike HasInputs.
                return this.Inputs.Any();
            }
        }

        /// <summary>
        ///     Gets PreviewImage.
        /// </summary>
        [Zenlelio.Micro.Reflection.NotNull]
        public PreviewViewModel Preview
        {
            get
            {
                return functionViewModel.Preview;
            }
        }

        /// <summary>
        /// Gets a value indicating whether process roi only.
        /// </summary>
        public bool ProcessROIOnly
        {
            get
            {
                return processRoiOnly;
            }

            set
            {
                if (value != processRoiOnly)
                {
                    processRoiOnly = value;

                    // Unlike the other two options, this writes straight to
                    // InitializationSettings.Instance, so it is stored even when the view model
                    // was created without loadSettings.
                    var valueToSet = PropertyConverter.GetInvariantStringFromBoolean(processRoiOnly);
                    InitializationSettings.Instance.SetValue(SettingsId, "ProcessROIOnly", valueToSet);
                    OnPropertyChanged("ProcessROIOnly");
                }
            }
        }

        /// <summary>
        ///     Gets or sets a value indicating whether UseCurrentImageAsPrimaryInput.
        /// </summary>
        public bool UseCurrentImageAsPrimaryInput
        {
            get
            {
                return useCurrentImageAsPrimaryInput;
            }

            set
            {
                if (useCurrentImageAsPrimaryInput != value)
                {
                    useCurrentImageAsPrimaryInput = value;
                    // The order is store, notify, then sync. Turning the option on pulls in the
                    // current document at once. Turning it off leaves the input as it is, because
                    // UpdatePrimaryInputImage returns early.
                    SaveSetting("UseCurrentImageAsPrimaryInput", value);

                    OnPropertyChanged("UseCurrentImageAsPrimaryInput");

                    // immediately update the input image
                    this.UpdatePrimaryInputImage();
                }
            }
        }

        /// <summary>
        /// Gets the function view model.
        /// </summary>
        public FunctionViewModel FunctionViewModel
        {
            get
            {
                return functionViewModel;
            }
        }

        /// <summary>
        /// Gets a value indicating whether has visible inputs.
        /// </summary>
        public bool HasInputs
        {
            get
            {
                // Only inputs whose Visibility is Visible count, so Hidden or Collapsed inputs
                // alone make this false.
                return Inputs.Any(i => i.Visibility == Visibility.Visible);
            }
        }

        [Zenlelio.Micro.Reflection.CanBeNull]
        private static FunctionViewModel LeftToolAreaFunctionViewModel
        {
            get
            {
                // Follows the accessor to the processing view model's function view model,
                // returning null as soon as a link in that chain is missing.
                var accessor = ProcessingViewModelsAccessor.GetCurrent();
                if (accessor == null)
                {
                    return null;
                }

                var viewModel = accessor.ProcessingViewModel;
                if (viewModel == null)
                {
                    return null;
                }

                return viewModel.FunctionViewModel;
            }
        }

        private InputPropertyViewModel PrimaryInput
        {
            get
            {
                // Null both when nothing was assigned and when the referenced input has been
                // collected.
                return primaryInput == null ? null : primaryInput.Target as InputPropertyViewModel;
            }

            set
            {
                var input = PrimaryInput;
                // The ManualDocumentSelected subscription moves with the primary input, so only
                // the current one can switch off the automatic option.
                if (input != value)
                {
                    if (input != null)
                    {
                        input.ManualDocumentSelected -= OnManualPrimaryInputDocumentSelected;
                    }

                    primaryInput = value == null ? null : new WeakReference(value);

                    if (value != null)
                    {
                        value.ManualDocumentSelected += OnManualPrimaryInputDocumentSelected;
                    }
                }
            }
        }

        private bool IsActive
        {
            get
            {
                // Reference comparison. Only the instance the function view model currently uses
                // as its InputViewModel reacts to events; other instances receive them but do
                // nothing.
                return this == FunctionViewModel.InputViewModel;
            }
        }

        /// <summary>
        /// The to string.
        /// </summary>
        /// <returns>
        /// The <see cref="string"/>.
        /// </returns>
        public override string ToString()
        {
            var builder = new StringBuilder();
            // With no function and two inputs, this gives FunctionInputViewModel { Function =
            // null, 2 Inputs }.
            builder
                .Append(GetType().Name)
                .Append(" { ")
                .Append("Function = ")
                .Append((object)FunctionViewModel.Function ?? "null")
                .Append(", ")
                .Append(Inputs.Count())
                .Append(" Inputs")
                .Append(" }");
            return builder.ToString();
        }

        /// <summary>
        /// The update.
        /// </summary>
        public void Update()
        {
            // The first input, or null when there is none, becomes the primary input. The three
            // properties notified next are all computed from Inputs or Outputs and have no
            // setters.
            PrimaryInput = Inputs.FirstOrDefault();
            OnPropertyChanged("HasInputs");
            OnPropertyChanged("AfterProcessingOptionsVisibility");
            OnPropertyChanged("IsUseCurrentImageAsPrimaryInputAvailable");
        }

        /// <summary>
        /// The update primary input image.
        /// </summary>
        internal void UpdatePrimaryInputImage()
        {
            // Each of the first guards leaves the input untouched: an inactive instance, the
            // option switched off, or no application context.
            if (!IsActive)
            {
                return;
            }

            if (!UseCurrentImageAsPrimaryInput)
            {
                return;
            }

            var application = ApplicationContext.Current;
            if (application == null)
            {
                return;
            }

            // When this function is the one shown in the left tool area, the sync waits until the
            // processing item is that area's current item; OnLtaCurrentItemChanged triggers it
            // once the item becomes current.
            if (this.FunctionViewModel == LeftToolAreaFunctionViewModel && !IsProcessingActive(application))
            {
                return;
            }

            var inputViewModel = Inputs.FirstOrDefault();
            if (inputViewModel == null)
            {
                return;
            }

            // The preview is deactivated before the input document changes, including when the
            // input is cleared below.
            Preview.DeactivatePreview();

            DocumentBase document = DocumentContainerArea.Instance.CurrentDocument;

            if (document == null)
            {
                // With no open document, the input document is cleared.
                inputViewModel.MultiBlockDocument = null;
                return;
            }

            // A document type the input does not accept leaves the previous input document in
            // place rather than clearing it.
            if (inputViewModel.AcceptedDocTypeFilter.Contains(document.DocumentType))
            {
                inputViewModel.MultiBlockDocument = document;

                var container = DocumentContainerArea.Instance.ContainerFromDocument(document);
                // The viewer comes from the current view of the document's container. If that
                // view's viewer is not an ImageViewModel, the as-cast sets the viewer to null. If
                // no container or current view is found, the previous viewer stays.
                var viewInfo = container == null ? null : container.ViewInfos.CurrentItem;
                if (viewInfo != null)
                {
                    inputViewModel.DocumentDependencyContainer.Viewer = viewInfo.Viewer as ImageViewModel;
                }
            }
        }

        protected void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }

        private static bool IsProcessingActive([Zenlelio.Micro.Reflection.NotNull] ApplicationContext applicationContext)
        {
            var activeToolAreaItem = ConfigurationManager.Instance.UIConfiguration.LeftToolArea.CurrentItem;
            // True only when the left tool area's current item is named "Processing"; having no
            // current item gives false.
            return activeToolAreaItem != null && activeToolAreaItem.Name == SettingsId;
        }

        private void LoadInitializationSettings(IInitializationSettingsService settings)
        {
            // The defaults are true for use current image, true for activate output image and
            // false for ROI only. The first two go through their setters; ROI only is set on the
            // field, so loading it neither writes back nor raises PropertyChanged.
            UseCurrentImageAsPrimaryInput = settings.GetValue(SettingsId, "UseCurrentImageAsPrimaryInput", true);
            ActivateOutputImage = settings.GetValue(SettingsId, "ActivateOutputImage", true);
            this.processRoiOnly = settings.GetValue(SettingsId, "ProcessROIOnly", false);
        }

        private void SaveSetting(string key, bool value)
        {
            if (initializationSettings != null)
            {
                var valueToSet = PropertyConverter.GetInvariantStringFromBoolean(value);
                initializationSettings.SetValue(SettingsId, key, valueToSet);
            }
        }

        #region PropertyChanged

        /// <summary>
        /// The property changed.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region Event handlers

        /// <summary>
        /// The on lta current item changed.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The ToolAreaCurrentItemChangedArgs.
        /// </param>
        private void OnLtaCurrentItemChanged(object sender, ToolAreaCurrentItemChangedArgs e)
        {
            // Only the processing item becoming current triggers a sync; switching to any other
            // item does nothing.
            if (e.NewItem != null && e.NewItem.Name.Equals(SettingsId))
            {
                this.UpdatePrimaryInputImage();
            }
        }

        /// <summary>
        /// The update.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The EventArgs.
        /// </param>
        private void Update(object sender, EventArgs e)
        {
            this.Update();
        }

        /// <summary>
        /// The update primary input image.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The EventArgs.
        /// </param>
        private void UpdatePrimaryInputImage(object sender, EventArgs e)
        {
            this.UpdatePrimaryInputImage();
        }

        private void OnManualPrimaryInputDocumentSelected(object sender, EventArgs e)
        {
            // Picking a document by hand turns the automatic option off through the setter. The
            // choice is therefore saved, and the picked document is not replaced on the next
            // document change.
            this.UseCurrentImageAsPrimaryInput = false;
        }

        #endregion
    }
}
