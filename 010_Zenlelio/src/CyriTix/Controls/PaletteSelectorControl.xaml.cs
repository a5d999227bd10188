/*
 * Code-behind for a palette picker whose list comes from the shared PaletteViewModel.Instance. The
 * palette list is exposed directly from that singleton's AllItems, and the selected palette name
 * is a string dependency property. A change of this dependency property and the singleton's
 * "PaletteName" notification both lead into a branch guarded by lockUpdate.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Zenlelio.Micro.ViewModels;

namespace CyriTix.Controls
{
    /// <summary>
    /// Interaction logic for PaletteSelectorControl.xaml
    /// </summary>
    public partial class PaletteSelectorControl : UserControl
    {
        #region Private Fields

        /// <summary>
        /// Every instance shares the same singleton view model, so all selectors see one palette
        /// list.
        /// </summary>
        private PaletteViewModel viewModel = PaletteViewModel.Instance;
        /// <summary>
        /// The "PaletteName" branches in both handlers are entered only while this is false.
        /// </summary>
        private bool lockUpdate;

        #endregion Private Fields

        /// <summary>
        /// Constructor
        /// </summary>
        public PaletteSelectorControl()
        {
            // The handler is attached before InitializeComponent, so it is already subscribed
            // while the XAML loads.
            this.viewModel.PropertyChanged += this.ViewModelPropertyChanged;
            this.Loaded += (s, e) =>
            {
                this.viewModel.PropertyChanged -= this.ViewModelPropertyChanged;
                this.viewModel.PropertyChanged += this.ViewModelPropertyChanged;
            };
            this.Unloaded += (s, e) => this.viewModel.PropertyChanged -= this.ViewModelPropertyChanged;
            this.InitializeComponent();
        }

        #region Public Fields

        /// <summary>
        /// Identifies the Dependency Property <see cref="PaletteNameProperty"/>.
        /// </summary>
        public static readonly DependencyProperty PaletteNameProperty = DependencyProperty.Register(
            "PaletteName",
            typeof(string),
            typeof(PaletteSelectorControl),
            new UIPropertyMetadata(""));

        #endregion Public Fields

        #region Public Properties

        /// <summary>
        /// Gets or sets the palette property. This is a dependency property. 
        /// </summary>
        public string PaletteName
        {
            get
            {
                // Defaults to an empty string until it is set or bound.
                return (string)this.GetValue(PaletteNameProperty);
            }

            set
            {
                this.SetValue(PaletteNameProperty, value);
            }
        }

        public System.Collections.ObjectModel.ObservableCollection<ImagePalette> PaletteListItems
        {
            get
            {
                // Returns the singleton's collection itself, so changes to it show up in every
                // selector bound to this property.
                return this.viewModel.AllItems;
            }
        }


        #endregion Public Properties

        #region Protected Methods

        /// <summary>
        /// Called when a <see cref="DependencyProperty"/> has changed.
        /// </summary>
        /// <param name="e">Contains information about the dependency property 
        /// that has changed, i.e. the property's identifier, the 
        /// property's old and new value.</param>
        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            // Base handling runs first, so normal dependency-property processing happens before
            // the name switch.
            base.OnPropertyChanged(e);

            // Only PaletteName is handled; every other property falls through to the default case.
            switch (e.Property.Name)
            {
                case "PaletteName":
                    if (!this.lockUpdate)
                    {
                        this.lockUpdate = true;
                        this.lockUpdate = false;
                    }

                    break;
                default:
                    break;
            }
        }

        #endregion Protected Methods

        #region Private Methods

        /// <summary>
        /// Called when [view model property changed].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="PropertyChangedEventArgs"/> instance containing the event data.</param>
        private void ViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Matches the singleton's "PaletteName" notification and ignores other property names.
            switch (e.PropertyName)
            {
                case "PaletteName":
                    if (!this.lockUpdate)
                    {
                        this.lockUpdate = true;
                        this.lockUpdate = false;
                    }

                    break;
                default:
                    break;
            }
        }

        #endregion Private Methods
    }
}
