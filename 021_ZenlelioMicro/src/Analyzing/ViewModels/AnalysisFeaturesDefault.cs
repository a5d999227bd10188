/*
 * Drives the feature page for the selected region class. Activate rebuilds the measurement
 * expression and calls RegionClassChanged, which sets seven flags that enable or disable editing
 * by class type. The add methods open the shared "FeatureSelectorAnalysis" window modally and bind
 * it to a fresh selection view model seeded with a clone of the class's features; the result is
 * written back only when the dialog returns true. The copy methods push the selected class's
 * feature or draw lists to every other class of the same type. Each edit path ends by rebuilding
 * the expression, and accepted changes also mark the setting modified.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Data;
using Zenlelio.Micro.Analyzing.Controls;
using Zenlelio.Micro.Analyzing.Parameters;
using Zenlelio.Micro.Analyzing.Regions;
using Zenlelio.Micro.Application;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Analyzing.ViewModels
{
    /// <summary>
    /// The attribute receives the same Key constant as the class, so the registered name and Key
    /// cannot drift apart.
    /// </summary>
    [AnalysisFeatures(Key, typeof(AnalysisFeaturesDefault))]
    public class AnalysisFeaturesDefault : AnalysisFeaturesBase
    {
        public const string Key = "AnalysisFeaturesDefault";

        /// <summary>
        /// Holds the dialog only while it is open; FeatureSelectorWindow_Closed clears it, so it is
        /// null between dialogs.
        /// </summary>
        private Zenlelio.Micro.Analyzing.Controls.FeatureSelectorWindowAnalysis featureSelectorWindow = null;

        /// <summary>
        /// Editing flags bound by the view; RegionClassChanged sets all of them together, so they
        /// match the selected class's type.
        /// </summary>
        bool isFeaturesEditingEnabled = false;
        bool isFeatureEditingEnabled = false;
        bool isDrawFeatureEditingEnabled = false;

        /// <summary>
        /// RegionClassChanged turns on IsRegionFeaturesEnabled and IsDrawRegionFeaturesEnabled for
        /// General classes and IsRegionsFeaturesEnabled for ClassL classes;
        /// IsDrawRegionsFeaturesEnabled is set false in every branch.
        /// </summary>
        bool isRegionFeaturesEnabled = false;
        bool isRegionsFeaturesEnabled = false;
        bool isDrawRegionFeaturesEnabled = false;
        bool isDrawRegionsFeaturesEnabled = false;

        /// <summary>
        /// Initializes a new instance of the <see cref="AnalysisFeaturesDefault"/> class.
        /// </summary>
        public AnalysisFeaturesDefault()
            : base()
        {
        }
        
        /// <summary>
        /// Each setter raises PropertyChanged even when the value is unchanged, so reassigning the
        /// same value in RegionClassChanged still notifies bindings.
        /// </summary>
        public bool IsFeaturesEditingEnabled
        {
            get { return this.isFeaturesEditingEnabled; }
            set
            {
                this.isFeaturesEditingEnabled = value;
                this.OnPropertyChanged("IsFeaturesEditingEnabled");
            }
        }
        public bool IsFeatureEditingEnabled
        {
            get { return this.isFeatureEditingEnabled; }
            set
            {
                this.isFeatureEditingEnabled = value;
                this.OnPropertyChanged("IsFeatureEditingEnabled");
            }
        }
        public bool IsDrawFeatureEditingEnabled
        {
            get { return this.isDrawFeatureEditingEnabled; }
            set
            {
                this.isDrawFeatureEditingEnabled = value;
                this.OnPropertyChanged("IsDrawFeatureEditingEnabled");
            }
        }

        public bool IsRegionFeaturesEnabled
        {
            get { return this.isRegionFeaturesEnabled; }
            set
            {
                this.isRegionFeaturesEnabled = value;
                this.OnPropertyChanged("IsRegionFeaturesEnabled");
            }
        }
        public bool IsRegionsFeaturesEnabled
        {
            get { return this.isRegionsFeaturesEnabled; }
            set
            {
                this.isRegionsFeaturesEnabled = value;
                this.OnPropertyChanged("IsRegionsFeaturesEnabled");
            }
        }

        public bool IsDrawRegionFeaturesEnabled
        {
            get { return this.isDrawRegionFeaturesEnabled; }
            set
            {
                this.isDrawRegionFeaturesEnabled = value;
                this.OnPropertyChanged("IsDrawRegionFeaturesEnabled");
            }
        }
        public bool IsDrawRegionsFeaturesEnabled
        {
            get { return this.isDrawRegionsFeaturesEnabled; }
            set
            {
                this.isDrawRegionsFeaturesEnabled = value;
                this.OnPropertyChanged("IsDrawRegionsFeaturesEnabled");
            }
        }
            
        #region Methods
        /// <summary>
        /// The expression is rebuilt before the flags are refreshed. A missing setting skips only
        /// the rebuild: RegionClassChanged still runs, and it returns early when no class is
        /// selected.
        /// </summary>
        public override void Activate()
        {
            ImageAnalysisSetting ias = this.ImageAnalysisSetting;
            if (ias != null)
                ias.GenerateExpressionFromFeatures();
            this.RegionClassChanged();
        }
        
        public override void Deactivate()
        {
        }

        /// <summary>
        /// ClassL classes go to the multi-region selector. Every other type, including types whose
        /// flags are all off, goes to the single-region selector, which also inserts an ID feature.
        /// </summary>
        public void AddFeatures()
        {
            RegionClass curClassInfo = this.SelectedRegionClass;
            if (curClassInfo == null)
                return;

            if (curClassInfo.RegionClassType == RegionClassType.Collection)
                this.AddRegionsFeatures();
            else
                this.AddRegionFeatures();
        }

        public void AddDrawFeatures()
        {
            this.AddDrawFeatures1();
        }

        /// <summary>
        /// Both copy commands share CopyFeatures1, and the flag picks DrawFeatures over Features.
        /// </summary>
        public void CopyFeatures()
        {
            this.CopyFeatures1(false);
        }

        public void CopyDrawFeatures()
        {
            this.CopyFeatures1(true);
        }
        #endregion

        #region Base methods

        /// <summary>
        /// With no selection the flags keep their previous values. Example: switching from a
        /// General class to a ClassL class turns IsDrawFeatureEditingEnabled and
        /// IsDrawRegionFeaturesEnabled off and IsRegionsFeaturesEnabled on, while both editing
        /// flags stay true.
        /// </summary>
        public override void RegionClassChanged()
        {
            RegionClass selectedRegionClass = this.SelectedRegionClass;
            if (selectedRegionClass == null)
                return;
            switch (selectedRegionClass.RegionClassType)
            {
                case RegionClassType.Single:
                    this.IsFeaturesEditingEnabled = true;
                    this.IsFeatureEditingEnabled = true;
                    this.IsDrawFeatureEditingEnabled = true;
                    this.IsRegionFeaturesEnabled = true;
                    this.IsRegionsFeaturesEnabled = false;
                    this.IsDrawRegionFeaturesEnabled = true;
                    this.IsDrawRegionsFeaturesEnabled = false;
                    break;
                
                case RegionClassType.Collection:
                    this.IsFeaturesEditingEnabled = true;
                    this.IsFeatureEditingEnabled = true;
                    this.IsDrawFeatureEditingEnabled = false;
                    this.IsRegionFeaturesEnabled = false;
                    this.IsRegionsFeaturesEnabled = true;
                    this.IsDrawRegionFeaturesEnabled = false;
                    this.IsDrawRegionsFeaturesEnabled = false;
                    break;

                // Any other class type disables every action.
                default:
                    this.IsFeaturesEditingEnabled = false;
                    this.IsFeatureEditingEnabled = false;
                    this.IsDrawFeatureEditingEnabled = false;
                    this.IsRegionFeaturesEnabled = false;
                    this.IsRegionsFeaturesEnabled = false;
                    this.IsDrawRegionFeaturesEnabled = false;
                    this.IsDrawRegionsFeaturesEnabled = false;
                    break;
            }
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Adds the features.
        /// </summary>
        private void AddRegionFeatures()
        {
            RegionClass curClassInfo = this.SelectedRegionClass;
            if (curClassInfo == null)
                return;

            // invoke the FeatureSelectorWindowAnalysis window to do the execution
            this.featureSelectorWindow = Zenlelio.Micro.Application.WindowManager.GetWindow("FeatureSelectorAnalysis") as FeatureSelectorWindowAnalysis;
            // GetWindow may give null or a window of another type; the as-cast turns both into
            // null, and the command then fails with an exception instead of doing nothing.
            if (this.featureSelectorWindow == null)
                throw new InvalidOperationException("Can not find feature selection window");

            // Dropping any entry left from an earlier opening before the lookup keeps the previous
            // view model and its selection from being reused.
            ObjectNamespaceDictionary.Instance.Remove("RegionFeaturesSelectionViewModel");

            ObjectDataProvider obp = ObjectNamespaceDictionary.Instance["RegionFeaturesSelectionViewModel"] as ObjectDataProvider;
            // If no provider, or no view model of the expected type, comes back, no dialog is
            // shown, but the expression is still rebuilt at the end.
            if (obp != null)
            {
                RegionFeaturesSelectionViewModel viewModel = obp.Data as RegionFeaturesSelectionViewModel;
                if (viewModel != null)
                {

                    this.featureSelectorWindow.DataContext = viewModel;

                    // The dialog edits a clone, so cancelling leaves the class's own features
                    // untouched.
                    viewModel.SelectedFeatures = curClassInfo.Features.Clone() as SelectedFeatures;
                    viewModel.ImageChannelInformations = this.ImageChannelInformation;
                    viewModel.SelectedFeatureHierarchy = FeatureHierarchy.IntensityMorphology;

                    this.featureSelectorWindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    // The handler is attached on every opening and detaches itself on close, so
                    // handlers do not pile up across openings.
                    this.featureSelectorWindow.Closed += this.FeatureSelectorWindow_Closed;

                    Window mainWindow = System.Windows.Application.Current.MainWindow;
                    // The main window is disabled for the length of the modal dialog and enabled
                    // again as soon as ShowDialog returns, whatever the result.
                    mainWindow.IsEnabled = false; 
                    bool? dialogReturn = this.featureSelectorWindow.ShowDialog();
                    mainWindow.IsEnabled = true;
                    // Only an explicit OK (true) is applied; false and null both count as cancel.
                    if (dialogReturn != null && dialogReturn == true)
                    {
                        // The accepted selection replaces the class's features and the setting is
                        // marked modified; the expression rebuild that follows runs on every path,
                        // accepted or not.
                        this.CopyAndAddRegionIdFeature(viewModel.SelectedFeatures);
                        this.ImageAnalysisSetting.SetModified();
                    }
                }
            }

            //Generate the expression
            this.ImageAnalysisSetting.GenerateExpressionFromFeatures();
        }

        /// <summary>
        /// Replaces the selected class's feature list with clones of selectedFeatures. When a
        /// non-empty selection lacks "ID", AddFeature("ID") is called after the Clear, so whatever
        /// it adds is not wiped. Example: two chosen features without ID lead to the AddFeature
        /// call plus two clones, while an empty selection leaves the list empty with no ID added.
        /// </summary>
        private void CopyAndAddRegionIdFeature(SelectedFeatures selectedFeatures)
        {
            RegionClass curClassInfo = this.SelectedRegionClass;
            if (curClassInfo == null)
                return;

            curClassInfo.Features.Features.Clear();

            if (selectedFeatures.Features.Count > 0)
            {
                if (!selectedFeatures.Features.Contains("ID"))
                    curClassInfo.AddFeature("ID");
            }
            foreach (MeasurementFeatureInfo mfeature in selectedFeatures.Features)
            {
                // Each entry is cloned so the class does not share these objects with the dialog's
                // view model.
                MeasurementFeatureInfo mfInfo = mfeature.Clone() as MeasurementFeatureInfo;
                curClassInfo.Features.Features.Add(mfInfo);
            }
        }

        /// <summary>
        /// Same dialog flow as AddRegionFeatures, here with RegionsFeaturesSelectionViewModel for
        /// ClassL classes; an accepted result is taken in with Copy, and no ID feature is inserted.
        /// </summary>
        private void AddRegionsFeatures()
        {
            RegionClass curClassInfo = this.SelectedRegionClass;
            if (curClassInfo == null)
                return;

            // invoke the FeatureSelectorWindowAnalysis window to do the execution
            this.featureSelectorWindow = Zenlelio.Micro.Application.WindowManager.GetWindow("FeatureSelectorAnalysis") as FeatureSelectorWindowAnalysis;
            if (this.featureSelectorWindow == null)
                throw new InvalidOperationException("Can not find feature selection window");

            ObjectNamespaceDictionary.Instance.Remove("RegionsFeaturesSelectionViewModel");

            ObjectDataProvider obp = ObjectNamespaceDictionary.Instance["RegionsFeaturesSelectionViewModel"] as ObjectDataProvider;
            if (obp != null)
            {
                RegionsFeaturesSelectionViewModel viewModel = obp.Data as RegionsFeaturesSelectionViewModel;
                if (viewModel != null)
                {

                    this.featureSelectorWindow.DataContext = viewModel;

                    viewModel.SelectedFeatures = curClassInfo.Features.Clone() as SelectedFeatures;
                    viewModel.ImageChannelInformations = this.ImageChannelInformation;
                    viewModel.SelectedFeatureHierarchy = FeatureHierarchy.IntensityMorphology;

                    this.featureSelectorWindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    this.featureSelectorWindow.Closed += this.FeatureSelectorWindow_Closed;


                    Window mainWindow = System.Windows.Application.Current.MainWindow;
                    mainWindow.IsEnabled = false;
                    bool? dialogReturn = this.featureSelectorWindow.ShowDialog();
                    mainWindow.IsEnabled = true;
                    if (dialogReturn != null && dialogReturn == true)
                    {
                        curClassInfo.Features.Copy(viewModel.SelectedFeatures);
                        this.ImageAnalysisSetting.SetModified();
                    }
                }
            }

            //Generate the expression
            this.ImageAnalysisSetting.GenerateExpressionFromFeatures();
        }

        /// <summary>
        /// Same dialog flow for draw features of any class type, seeded from a clone of
        /// DrawFeatures and written back with Copy.
        /// </summary>
        private void AddDrawFeatures1()
        {
            RegionClass curClassInfo = this.SelectedRegionClass;
            if (curClassInfo == null)
                return;

            // invoke the FeatureSelectorWindowAnalysis window to do the execution
            this.featureSelectorWindow = Zenlelio.Micro.Application.WindowManager.GetWindow("FeatureSelectorAnalysis") as FeatureSelectorWindowAnalysis;
            if (this.featureSelectorWindow == null)
                throw new InvalidOperationException("Can not find feature selection window");

            ObjectNamespaceDictionary.Instance.Remove("DrawFeaturesSelectionViewModel");

            ObjectDataProvider obp = ObjectNamespaceDictionary.Instance["DrawFeaturesSelectionViewModel"] as ObjectDataProvider;
            if (obp != null)
            {
                DrawFeaturesSelectionViewModel viewModel = obp.Data as DrawFeaturesSelectionViewModel;
                if (viewModel != null)
                {
                    // IsRegionsDraw is true only for ClassL classes.
                    if (curClassInfo.RegionClassType == RegionClassType.Collection)
                        viewModel.IsRegionsDraw = true;
                    else
                        viewModel.IsRegionsDraw = false;

                    this.featureSelectorWindow.DataContext = viewModel;

                    viewModel.SelectedFeatures = curClassInfo.DrawFeatures.Clone() as SelectedFeatures;
                    viewModel.ImageChannelInformations = this.ImageChannelInformation;
                    viewModel.SelectedFeatureHierarchy = FeatureHierarchy.IntensityMorphology;

                    this.featureSelectorWindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    this.featureSelectorWindow.Closed += this.FeatureSelectorWindow_Closed;


                    Window mainWindow = System.Windows.Application.Current.MainWindow;
                    mainWindow.IsEnabled = false;
                    bool? dialogReturn = this.featureSelectorWindow.ShowDialog();
                    mainWindow.IsEnabled = true;
                    if (dialogReturn != null && dialogReturn == true)
                    {
                        curClassInfo.DrawFeatures.Copy(viewModel.SelectedFeatures); 
                        this.ImageAnalysisSetting.SetModified();
                    }
                }
            }

            //Generate the expression
            this.ImageAnalysisSetting.GenerateExpressionFromFeatures();
        }

        /// <summary>
        /// Copies the selected class's Features, or its DrawFeatures when copyDrawFeatures is true,
        /// onto every other class of the same type in the list from GetRegionClassList(true, true).
        /// Example: with General classes 1, 2 and 3 and ClassL class 4, copying from 2 overwrites 1
        /// and 3 and leaves 4 alone.
        /// </summary>
        private void CopyFeatures1(bool copyDrawFeatures)
        {
            RegionClass curClassInfo = this.SelectedRegionClass;
            if (curClassInfo == null)
                return;
            int curClassId = curClassInfo.ID;
                
            ImageAnalysisSetting ias = this.ImageAnalysisSetting;
            if (ias == null)
                return;
            IList<Zenlelio.Micro.Analyzing.Regions.RegionClass> regionClassList =  ias.GetRegionClassList(true, true);

            foreach (Zenlelio.Micro.Analyzing.Regions.RegionClass curRegionClass in regionClassList)
            {
                // The ID check keeps the source from being copied onto itself.
                if (curRegionClass.RegionClassType == curClassInfo.RegionClassType && curRegionClass.ID != curClassId)
                {
                    if (copyDrawFeatures)
                        curRegionClass.DrawFeatures.Copy(curClassInfo.DrawFeatures);
                    else
                        curRegionClass.Features.Copy(curClassInfo.Features);
                }
            }
            // The setting is marked modified and the expression rebuilt even when no other class
            // matched.
            this.ImageAnalysisSetting.SetModified();
            this.ImageAnalysisSetting.GenerateExpressionFromFeatures();
        }

        /// <summary>
        /// Unhooking and clearing the field lets the next opening attach the handler afresh, so it
        /// never runs twice for one window.
        /// </summary>
        private void FeatureSelectorWindow_Closed(object sender, System.EventArgs e)
        {
            this.featureSelectorWindow.Closed -= this.FeatureSelectorWindow_Closed;
            this.featureSelectorWindow = null;
        }
        #endregion

    }
}
