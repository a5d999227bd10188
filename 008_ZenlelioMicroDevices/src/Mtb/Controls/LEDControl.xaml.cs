/*
 * LED panel code-behind that loads its XAML layout and mirrors its DataContext into a typed
 * LEDViewModel field, updated on every DataContext change.
 */
namespace Zenlelio.Micro.Devices.Mtb.Controls
{
    using System.Windows;

    using Zenlelio.Micro.Devices.Mtb.ViewModels;

    /// <summary>
    /// Interaktionslogik für LEDControl.xaml
    /// </summary>
    public partial class LEDControl
    {
        private LEDViewModel ledViewModel;

        #region Constructor

        /// <summary>
        /// Initialisiert eine neue Instanz der <see cref="LEDControl"/> Klasse.
        /// </summary>
        public LEDControl()
        {
            // Hooked before InitializeComponent so a DataContext assigned while the XAML loads is
            // still captured.
            this.DataContextChanged += this.LEDControl_DataContextChanged;
            this.InitializeComponent();
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Handles the DataContextChanged event of the LEDControl control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="DependencyPropertyChangedEventArgs"/> instance containing the event data.</param>
        private void LEDControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Uses as, so a DataContext of any other type, or none, leaves the field null instead
            // of throwing.
            this.ledViewModel = this.DataContext as LEDViewModel;

        }

        #endregion
    }
}
