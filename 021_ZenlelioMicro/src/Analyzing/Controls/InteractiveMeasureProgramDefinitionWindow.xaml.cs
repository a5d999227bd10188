/*
 * Hosts the program definition editor in a dialog centred on its owner, and turns the OK and
 * Cancel buttons of the shared button strip into a true or false dialog result.
 */
using System.Windows;
using Zenlelio.Micro.Reflection;


namespace Zenlelio.Micro.Analyzing.Controls
{
    /// <summary>
    /// Interaction logic for InteractiveMeasureProgramDefinitionWindow.xaml
    /// </summary>
    [WindowAttribute("InteractiveMeasureProgramDefinitionWindow", true)]
    public partial class InteractiveMeasureProgramDefinitionWindow : Window
    {
        public InteractiveMeasureProgramDefinitionWindow()
        {
            this.InitializeComponent();
        }

        private void OnOkButtonClick(object sender, RoutedEventArgs e)
        {
            // Assigning DialogResult ends a ShowDialog call, which then returns this value.
            this.DialogResult = true;
            this.Hide();
        }

        private void OnCancelButtonClick(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Hide();
        }
    }
}
