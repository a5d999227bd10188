/*
 * Shows a modal WPF dialog for editing one string: the caller sets Text before showing it, the
 * Loaded handler copies it into the text box, and OK or Cancel writes the result back to Text and
 * sets DialogResult.
 */
using System.Windows;

namespace Zenlelio.Micro.Controls
{
    public partial class GetTextWindow : Window
    {
        private string text;
        public string Text
        {
            get
            {
                return this.text;
            }

            set
            {
                this.text = value;
            }
        }

        public GetTextWindow()
        {
            this.InitializeComponent();
            // The text box is filled on Loaded, not here, so a Text value set after construction
            // still appears.
            this.Loaded += this.GetTextWindow_Loaded;
        }

        private void GetTextWindow_Loaded(object sender, RoutedEventArgs e)
        {
            this.textTextBox.Text = this.Text;
        }

        private void OnOK(object sender, RoutedEventArgs e)
        {
            this.Text = this.textTextBox.Text;

            this.DialogResult = true;
            this.Close();
        }

        private void OnCancel(object sender, RoutedEventArgs e)
        {
            // On cancel, Text becomes null, so callers reading it see null along with a false
            // DialogResult.
            this.Text = null;

            this.DialogResult = false;
            this.Close();
        }
    }
}
