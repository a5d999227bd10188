/*
 * Backs the experiment feedback tool: it exposes the feedback switch stored in the hardware
 * experiment's ExperimentFeedbackSetting and tells the view when the tool may be shown.
 * Availability combines the advanced-processing license with the owner's AreManualToolsShown.
 * Owner, experiment and licensor notifications become PropertyChanged events for the dependent
 * properties. DefineFeedbackScript opens the feedback window on a grouped list of analysis
 * settings: the setting stored in the experiment comes first and is preselected, then the saved
 * setting files, each opening its document only when enumerated.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Security;
using System.Windows;
using System.Windows.Data;
using Zenlelio.Micro.Acquisition.Windows;
using Zenlelio.Micro.Analyzing.Regions;
using Zenlelio.Micro.Application;
using Zenlelio.Micro.Devices.Cameras;
using Zenlelio.Micro.Metadata;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Scripting;

namespace Zenlelio.Micro.Acquisition.ViewModels
{
    public class ExperimentAutomationViewModel : SetupViewModelBase
    {
        #region Private Fields and Constructor

        /// <summary>
        /// Backing field of IsFeatureAvailable; it stays false until an owner with manual tools
        /// shown sets it.
        /// </summary>
        private bool isFeatureAvailable;

        /// <param name="owner">The owner view model (<see cref="OwnerViewModel"/>).</param>
        public ExperimentAutomationViewModel(TransactedExperimentViewModel owner)
        {
            // Assigned first; with a null owner the feature stays unavailable here.
            this.OwnerViewModel = owner;

            if (owner != null)
            {
                this.IsFeatureAvailable = owner.AreManualToolsShown;
            }

            // From here on, license changes reach this instance through Licensor_PropertyChanged.
            ZENLicensor.Instance.PropertyChanged += this.Licensor_PropertyChanged;
        }

        #endregion Private Fields and Constructor

        #region Public Members

        /// <summary><i>Read / write</i> Bindable property!</summary>
        public bool UseExperimentFeedback
        {
            get
            {
                // Reading creates the setting when the experiment has none, so HardwareExperiment
                // must be set before the view binds to this property.
                ExperimentFeedbackSetting setting = this.HardwareExperiment.GetOrCreateAdditionalSetting<ExperimentFeedbackSetting>();

                // A stored true still reads as false without the advanced-processing license; the
                // stored value is kept and shows again once the license is enabled.
                return setting.UseExperimentFeedback && this.IsLicenseAvailable;
            }
            set
            {
                ExperimentFeedbackSetting setting = this.HardwareExperiment.GetOrCreateAdditionalSetting<ExperimentFeedbackSetting>();

                // The value is stored even without a license, so the getter can still report false
                // right after it is set to true.
                setting.UseExperimentFeedback = value;

                this.OnPropertyChanged("UseExperimentFeedback");
            }
        }

        /// <summary>
        /// Read directly from the licensor; Licensor_PropertyChanged raises its change event.
        /// </summary>
        public override bool IsLicenseAvailable
        {
            get
            {
                return ZENLicensor.Instance.IsEnabledAdvancedProcessing;
            }
        }

        /// <summary>
        /// <i>Read-only</i> Gets whether this tool window is available.
        /// </summary>
        /// <remarks>
        /// When <see cref="OwnerViewModel"/> is <see cref="TransactedExperimentViewModel"/>, then
        /// <see cref="IsFeatureAvailable"/> derives from <see cref="TransactedExperimentViewModel.AreManualToolsShown"/>.
        /// </remarks>
        /// <seealso cref="OwnerViewModel"/>
        public bool IsFeatureAvailable
        {
            get
            {
                return this.isFeatureAvailable;
            }
            private set
            {
                // Events fire only on a real change; IsToolWindowAvailable is raised as well
                // because it depends on this value.
                if (this.isFeatureAvailable != value)
                {
                    this.isFeatureAvailable = value;
                    this.OnPropertyChanged("IsFeatureAvailable");
                    this.OnPropertyChanged("IsToolWindowAvailable");
                }
            }
        }

        /// <summary>
        /// <i>Read-only</i> Gets whether this tool window is available.
        /// </summary>
        /// <seealso cref="OwnerViewModel"/>
        /// <seealso cref="IsFeatureAvailable"/>
        public bool IsToolWindowAvailable
        {
            get
            {
                // True only when both the license and the owner's manual tools allow it.
                return this.IsLicenseAvailable && this.IsFeatureAvailable;
            }
        }

        /// <summary>
        /// Filled by DefineFeedbackScript and cleared when the window closes; the auto setter
        /// raises no change event.
        /// </summary>
        public ICollectionView ImageAnalysisSettingCollection { get; private set; }

        public void DefineFeedbackScript()
        {
            // Returns without doing anything when the window manager has no window of that name or
            // it is of another type.
            Window window = WindowManager.GetWindow("ExperimentFeedbackWindow") as ExperimentFeedbackWindow;
            if (window == null) return;

            ExperimentFeedbackSetting feedbackSetting = this.HardwareExperiment.GetOrCreateAdditionalSetting<ExperimentFeedbackSetting>();

            // Built before DataContext is set, so the value is already in place when the window's
            // bindings attach, since this property raises no change event.
            this.ImageAnalysisSettingCollection = ImageAnalysisSettingCollectionBuilder.BuildCollection(feedbackSetting.AnalysisScript);

            window.DataContext = this;
            // The path resolves against this view model, so the window's experiment follows
            // HardwareExperiment.
            window.SetBinding(ExperimentFeedbackWindow.ExperimentProperty, new Binding("HardwareExperiment"));
            // Removed again in OnExperimentFeedbackWindowClosed.
            window.Closed += this.OnExperimentFeedbackWindowClosed;
            window.Show();
        }

        #endregion

        #region Base Class Override

        protected override void OnOwnerViewModelChanged()
        {
            base.OnOwnerViewModelChanged();

            // track change of AreManualToolsShown
            var ownerVM = this.OwnerViewModel as TransactedExperimentViewModel;
            if (ownerVM != null)
            {
                this.IsFeatureAvailable = ownerVM.AreManualToolsShown;
            }
        }

        protected override void OwnerViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OwnerViewModel_PropertyChanged(sender, e);

            // Tracks later changes of the same owner property.
            if (e.PropertyName == "AreManualToolsShown")
            {
                TransactedExperimentViewModel ownerVM = this.OwnerViewModel as TransactedExperimentViewModel;
                if (ownerVM != null)
                {
                    this.IsFeatureAvailable = ownerVM.AreManualToolsShown;
                }
            }
        }

        protected override void OnHardwareExperimentChanged()
        {
            // A null experiment raises nothing, because the getter needs an experiment to read the
            // setting.
            if (this.HardwareExperiment != null)
            {
                this.OnPropertyChanged("UseExperimentFeedback");
            }
        }

        protected override void HardwareExperiment_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // A direct change and a freshly loaded experiment can both alter the stored setting,
            // so both refresh the bound value.
            if (e.PropertyName.Equals("UseExperimentFeedback", StringComparison.Ordinal))
            {
                this.OnPropertyChanged("UseExperimentFeedback");
            }
            else if (e.PropertyName.Equals("ExperimentLoaded", StringComparison.Ordinal))
            {
                this.OnPropertyChanged("UseExperimentFeedback");
            }
        }

        #endregion Base Class Override

        #region Miscellaneous

        private void OnExperimentFeedbackWindowClosed(object sender, EventArgs e)
        {
            // Dropping the list means the next DefineFeedbackScript call rebuilds it with a fresh
            // scan of files.
            this.ImageAnalysisSettingCollection = null;

            var window = (Window) sender;
            window.Closed -= this.OnExperimentFeedbackWindowClosed;
        }

        private void Licensor_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // All three properties depend on the license flag.
            if (e.PropertyName == "IsEnabledAdvancedProcessing")
            {
                this.OnPropertyChanged("IsLicenseAvailable");
                this.OnPropertyChanged("IsToolWindowAvailable");
                this.OnPropertyChanged("UseExperimentFeedback");
            }
        }

        #endregion

        private static class ImageAnalysisSettingCollectionBuilder
        {
            /// <summary>
            /// Builds the list for the feedback window. The experiment's own setting, when present,
            /// comes first and becomes the current item, followed by one entry per data file that
            /// ImageAnalysisSettingCollection finds. With a null experimentScript, toSelect stays
            /// null and no item is current.
            /// </summary>
            public static ICollectionView BuildCollection(ImageAnalysisSetting experimentScript)
            {
                var result = new ObservableCollection<AnalysisSettingListItemBase>();

                object toSelect = null;
                var settingCollection = new ImageAnalysisSettingCollection();
                var infos = settingCollection.FindDataFiles();

                if (experimentScript != null)
                {
                    toSelect = new AnalysisSettingInExperiment(experimentScript);
                    result.Add((AnalysisSettingListItemBase) toSelect);
                }

                foreach (var info in infos)
                {
                    result.Add(new AnalysisSettingDocInfo(info, settingCollection));
                }

                var view = CollectionViewSource.GetDefaultView(result);
                // Groups entries by their Group property: the in-experiment entry under its
                // localized experiment group, and file entries under their special folder.
                view.GroupDescriptions.Add(new PropertyGroupDescription("Group"));
                view.MoveCurrentTo(toSelect);
                return view;
            }

            /// <summary>
            /// A list entry that is also an enumerable of exactly one analysis setting, produced by
            /// GetDocument, so enumerating an entry can open its document while Document reports
            /// only what is already loaded.
            /// </summary>
            private abstract class AnalysisSettingListItemBase : IEnumerable<ImageAnalysisSetting>, INotifyPropertyChanged
            {
                [PublicAPI]
                public abstract string Group { get; }
                public abstract string Name { get; }

                public abstract ImageAnalysisSetting Document { get; }
                protected abstract ImageAnalysisSetting GetDocument();

                public event PropertyChangedEventHandler PropertyChanged;

                public IEnumerator<ImageAnalysisSetting> GetEnumerator()
                {
                    yield return GetDocument();
                }

                System.Collections.IEnumerator
                    System.Collections.IEnumerable.GetEnumerator()
                {
                    return this.GetEnumerator();
                }

                public override string ToString()
                {
                    // Uses Document rather than GetDocument, so formatting an entry never opens a
                    // file.
                    return string.Format("{0} / {1} ({2})", Group, Name, Document);
                }

                protected void OnPropertyChanged(string name)
                {
                    var eh = this.PropertyChanged;
                    if (eh != null)
                    {
                        eh(this, new PropertyChangedEventArgs(name));
                    }
                }
            }

            private sealed class AnalysisSettingInExperiment : AnalysisSettingListItemBase
            {
                private readonly ImageAnalysisSetting setting;

                public AnalysisSettingInExperiment(ImageAnalysisSetting setting)
                {
                    this.setting = setting;
                }

                public override string Group
                {
                    get { return Localizer.Instance.GetString("ExperimentFeedbackWindow_InMemoryAnalysisSettings", "Experiment"); }
                }

                public override string Name
                {
                    get
                    {
                        // A blank name shows the localized unnamed text; otherwise only the file
                        // name without folder or extension is shown, so a name of Cells.ext shows
                        // as Cells.
                        if (!string.IsNullOrWhiteSpace(this.setting.Name))
                            return Path.GetFileNameWithoutExtension(this.setting.Name);
                        return Localizer.Instance.GetString("ExperimentFeedbackWindow_UnnamedAnalysisSettingName", "(unnamed)");
                    }
                }

                public override ImageAnalysisSetting Document
                {
                    get { return this.setting; }
                }

                /// <summary>
                /// The setting is already in memory, so nothing is opened.
                /// </summary>
                protected override ImageAnalysisSetting GetDocument()
                {
                    return this.Document;
                }
            }

            private sealed class AnalysisSettingDocInfo : AnalysisSettingListItemBase
            {
                private readonly DocumentInfo info;
                private readonly ImageAnalysisSettingCollection collection;

                public AnalysisSettingDocInfo(DocumentInfo info, ImageAnalysisSettingCollection collection)
                {
                    this.info = info;
                    this.collection = collection;
                }

                [PublicAPI]
                public override string Group
                {
                    get { return info.SpecialFolder.ToLocalizedString(); }
                }

                public override string Name
                {
                    // Taken from the file's full path without folder or extension.
                    get { return Path.GetFileNameWithoutExtension(this.info.FileInfo.FullName); }
                }

                public override ImageAnalysisSetting Document
                {
                    // Null when the document is not loaded or is not an ImageAnalysisSetting.
                    get { return this.info.DocumentReference as ImageAnalysisSetting; }
                }

                protected override ImageAnalysisSetting GetDocument()
                {
                    // Opens the file through the shared collection when nothing is loaded or the
                    // loaded document was closed, stores it on the info for later calls and
                    // announces the new Document; otherwise it returns the loaded one.
                    if (this.Document == null || this.Document.IsClosed)
                    {
                        this.info.DocumentReference = this.collection.Open(this.info.FileInfo.FullName);
                        this.OnPropertyChanged("Document");
                    }
                    return this.Document;
                }
            }
        }
    }
}
