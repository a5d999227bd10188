/*
 * A simpler feature page that lets a General region class hold exactly one measurement feature.
 * Activate rebuilds the expression, and RegionClassChanged enables the two editing flags only for
 * General classes. AddFeatures opens the "RegionFeatureSelectionWindow" dialog modally with a
 * fresh view model. On OK, the chosen feature replaces the class's whole list and its name goes to
 * Text.
 */
using System;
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
    /// stay in step.
    /// </summary>
    [AnalysisFeatures(Key, typeof(AnalysisFeaturesSimple))]
    public class AnalysisFeaturesSimple : AnalysisFeaturesBase
    {
        public const string Key = "AnalysisFeaturesSimple";
        /// <summary>
        /// Set while the dialog is open and cleared by SelectionWindow_Closed.
        /// </summary>
        private Zenlelio.Micro.Analyzing.Controls.RegionFeatureSelectionWindow selectionWindow = null;

        private bool isFeatureEditingEnabled = false;
        private bool isFeaturesEditingEnabled = false;

        /// <summary>
        /// Public backing field for Text; assigning it directly raises no PropertyChanged.
        /// </summary>
        public string text;

        /// <summary>
        /// Initializes a new instance of the <see cref="AnalysisFeaturesSimple"/> class.
        /// </summary>
        public AnalysisFeaturesSimple()
            : base()
        {
        }

        public string Text
        {
            get { return text; }
            set
            {
                this.text = value;
                this.OnPropertyChanged("Text");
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
        public bool IsFeaturesEditingEnabled
        {
            get { return this.isFeaturesEditingEnabled; }
            set
            {
                this.isFeaturesEditingEnabled = value;
                this.OnPropertyChanged("IsFeaturesEditingEnabled");
            }
        }

        #region Methods

        /// <summary>
        /// Rebuilds the expression when a setting exists, then refreshes the flags for the selected
        /// class.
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
        /// ClassL and every other non-General type get the same all-off result, and no selection
        /// leaves the flags as they were.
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
                    break;

                case RegionClassType.Collection:
                    this.IsFeaturesEditingEnabled = false;
                    this.IsFeatureEditingEnabled = false;
                    break;

                default:
                    this.IsFeaturesEditingEnabled = false;
                    this.IsFeatureEditingEnabled = false;
                    break;
            }
        }

        /// <summary>
        /// Only General classes open the dialog; for any other type the call does nothing.
        /// </summary>
        public void AddFeatures()
        {
            RegionClass curClassInfo = this.SelectedRegionClass;
            if (curClassInfo == null)
                return;

            if (curClassInfo.RegionClassType == RegionClassType.Single)
                this.AddRegionFeatures();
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

            // A missing or wrongly typed window becomes null here and is reported with an
            // exception.
            this.selectionWindow = Zenlelio.Micro.Application.WindowManager.GetWindow("RegionFeatureSelectionWindow") as RegionFeatureSelectionWindow;
            if (this.selectionWindow == null)
                throw new InvalidOperationException("Can not find RegionFeatureSelectionWindow");

            // The old entry is dropped first, so a previous view model and its chosen feature are
            // not reused.
            ObjectNamespaceDictionary.Instance.Remove("RegionFeatureSelectionViewModel");

            ObjectDataProvider obp = ObjectNamespaceDictionary.Instance["RegionFeatureSelectionViewModel"] as ObjectDataProvider;
            if (obp != null)
            {
                RegionFeatureSelectionViewModel viewModel = obp.Data as RegionFeatureSelectionViewModel;
                if (viewModel != null)
                {
                    this.selectionWindow.DataContext = viewModel;

                    // The view model is not seeded with the class's current features, so the
                    // dialog starts from its own state.
                    viewModel.ImageChannelInformations = this.ImageChannelInformation;
                    viewModel.SelectedFeatureHierarchy = FeatureHierarchy.IntensityMorphology;

                    this.selectionWindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    this.selectionWindow.Closed += this.SelectionWindow_Closed;

                    Window mainWindow = System.Windows.Application.Current.MainWindow;
                    mainWindow.IsEnabled = false;
                    bool? dialogReturn = this.selectionWindow.ShowDialog();
                    mainWindow.IsEnabled = true;
                    // Only a true result from ShowDialog applies the choice, and an OK with no
                    // feature chosen changes nothing.
                    if (dialogReturn != null && dialogReturn == true)
                    {
                        MeasurementFeatureInfo mfi = viewModel.MeasurementFeatureInfo;
                        if (mfi != null)
                        {
                            this.Text = mfi.Name;
                            // Clearing before adding keeps the list at exactly one entry, a clone,
                            // so the class does not share the object with the view model.
                            curClassInfo.Features.Features.Clear();
                            curClassInfo.Features.Features.Add(mfi.Clone() as MeasurementFeatureInfo);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Detaches itself and clears the field so the next opening starts with no leftover
        /// handler.
        /// </summary>
        private void SelectionWindow_Closed(object sender, System.EventArgs e)
        {
            this.selectionWindow.Closed -= this.SelectionWindow_Closed;
            this.selectionWindow = null;
        }

        #endregion
    }
}
