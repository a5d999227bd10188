/*
 * Builds a Viewbox icon from its XAML markup and exposes a ChannelColor brush as a dependency
 * property. Each change to that brush goes through the static StyleChanged callback to the
 * instance that owns it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Zenlelio.Micro.Resources.Icons
{
    public partial class Channel : Viewbox
    {
        #region constructor

        public Channel()
        {
            InitializeComponent();
        }
     
        #endregion

        #region public properties

        public static readonly DependencyProperty ChannelColorProperty = DependencyProperty.Register("ChannelColor", typeof (Brush), typeof (Channel), new UIPropertyMetadata(StyleChanged));

        public Brush ChannelColor
        {
            get { return (Brush) GetValue(ChannelColorProperty); }
            set { SetValue(ChannelColorProperty, value); }
        }

        #endregion

        #region private methods

        /// <summary>
        /// The cast always holds because the callback is registered only in ChannelColorProperty's
        /// metadata, and that property's owner is Channel. The name passed on is the one given at
        /// registration.
        /// </summary>
        private static void StyleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((Channel) d).UpdateStyle(e.Property.Name);
        }

        private void UpdateStyle(string Name)
        {
        }

        #endregion
    }
}
