// Stand-in for InfoRibbon of the absent control library Zenlelio.Micro.CoreControls: a hint band that shows its Text (wrapped) on a light background.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Zenlelio.Micro.CoreControls
{
    public class InfoRibbon : Border
    {
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(InfoRibbon), new PropertyMetadata(null, OnTextChanged));

        private readonly TextBlock textBlock = new TextBlock { TextWrapping = TextWrapping.Wrap, Margin = new Thickness(8, 4, 8, 4) };

        public InfoRibbon()
        {
            this.Background = Brushes.LightYellow;
            this.Child = this.textBlock;
        }

        public string Text
        {
            get { return (string)this.GetValue(TextProperty); }
            set { this.SetValue(TextProperty, value); }
        }

        private static void OnTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((InfoRibbon)d).textBlock.Text = (string)e.NewValue;
        }
    }
}
