/*
 * Code-behind for a sample holder template panel whose data context is a
 * TilesSampleHolderTemplateViewModel. On load it seeds the model's support point column and row
 * counts from the "TilesAcquisition" section of the InitializationSettings singleton, using 2 for
 * each when nothing is stored. On unload it writes the current counts back, so the last values
 * carry over to the next time the panel appears. Changing the category sets TemplateName to the
 * text of the matching category entry.
 */
using System.Windows;
using Zenlelio.Micro.Interfaces;
using Zenlelio.Micro.Acquisition.ViewModels;
using Zenlelio.Micro.CoreControls;

namespace Zenlelio.Micro.Acquisition.Controls
{
    /// <summary>
    /// Provides a control which displayes the information of a regular <see cref="TilesSampleHolderTemplateViewModel.Category"/>.
    /// </summary>
    public partial class RegularSampleHolderTemplateControl : ExtendedUserControl
    {
        /// <summary>
        /// Dependency property behind TemplateName so it can take part in bindings; it defaults to
        /// an empty string.
        /// </summary>
        public static readonly DependencyProperty TemplateNameProperty =
            DependencyProperty.Register(
            "TemplateName",
            typeof(string),
            typeof(RegularSampleHolderTemplateControl),
            new UIPropertyMetadata(string.Empty));

        #region Members
        /// <summary>
        /// The model captured at load; unload writes back to this same instance even if DataContext
        /// has changed since.
        /// </summary>
        private TilesSampleHolderTemplateViewModel templateViewModel = null;
        #endregion Members

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="RegularSampleHolderTemplateControl"/> class.
        /// </summary>
        public RegularSampleHolderTemplateControl()
        {
            InitializeComponent();
        }
        #endregion Constructors

        #region Properties
        /// <summary>
        /// Gets or sets the name which is used by the <see cref="Zenlelio.Micro.Acquisition.ViewModels.TilesViewModel"/> to name templates.
        /// </summary>
        public string TemplateName
        {
            get { return (string)this.GetValue(TemplateNameProperty); }
            set { this.SetValue(TemplateNameProperty, value); }
        }
        #endregion Properties

        #region Methods
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // If DataContext is not a template model, the field stays null and both load and
            // unload leave the settings untouched.
            this.templateViewModel = this.DataContext as TilesSampleHolderTemplateViewModel;
            if (this.templateViewModel != null)
            {
                var initSettings = InitializationSettings.Instance;
                this.templateViewModel.SupportPointColumns = initSettings.GetValue("TilesAcquisition", "TemplateSupportPointColumns", 2);
                this.templateViewModel.SupportPointRows = initSettings.GetValue("TilesAcquisition", "TemplateSupportPointRows", 2);
            }
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            if (this.templateViewModel != null)
            {
                var initSettings = InitializationSettings.Instance;
                initSettings.SetValue("TilesAcquisition", "TemplateSupportPointColumns", this.templateViewModel.SupportPointColumns);
                initSettings.SetValue("TilesAcquisition", "TemplateSupportPointRows", this.templateViewModel.SupportPointRows);
            }
        }

        /// <summary>
        /// Selection changes raised before the control is loaded, or without a template model,
        /// leave TemplateName unchanged.
        /// </summary>
        private void CategoryComboBox_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // If the Category ComboBox selection has changed, set the templates name to the value of the selected item
            TilesSampleHolderTemplateViewModel viewModel = this.DataContext as TilesSampleHolderTemplateViewModel;
            if (viewModel != null && this.IsLoaded)
            {
                // Looks up the category entry by the model's Category value; when nothing matches,
                // TemplateName keeps its previous value.
                MetadataListItem templateSettings = TilesSampleHolderTemplateViewModel.Categories.GetAtValue(viewModel.Category);
                if (templateSettings != null)
                {
                    this.TemplateName = templateSettings.Text;
                }
            }
        }
        #endregion Methods
    }
}
