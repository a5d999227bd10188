// Stand-in for TextField of the absent control library Zenlelio.Micro.CoreControls: a field that shows a text (its Content), aligned as TextAlignment says.
using System.Windows;
using System.Windows.Controls;

namespace Zenlelio.Micro.CoreControls
{
    public class TextField : ContentControl
    {
        public static readonly DependencyProperty TextAlignmentProperty = DependencyProperty.Register(
            "TextAlignment", typeof(TextAlignment), typeof(TextField), new FrameworkPropertyMetadata(TextAlignment.Left, OnTextAlignmentChanged));

        /// <summary>
        /// The alignment of the text within the field.
        /// </summary>
        public TextAlignment TextAlignment
        {
            get { return (TextAlignment)GetValue(TextAlignmentProperty); }
            set { SetValue(TextAlignmentProperty, value); }
        }

        private static void OnTextAlignmentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            TextField field = (TextField)d;
            TextAlignment alignment = (TextAlignment)e.NewValue;
            field.HorizontalContentAlignment = alignment == TextAlignment.Right ? HorizontalAlignment.Right
                : alignment == TextAlignment.Center ? HorizontalAlignment.Center
                : alignment == TextAlignment.Justify ? HorizontalAlignment.Stretch
                : HorizontalAlignment.Left;
        }
    }
}
