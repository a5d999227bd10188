/*
 * Toolbar button that carries an Icon element as a dependency property; its look comes from XAML
 * loaded by the constructor.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;


namespace Zenlelio.Micro.Controls
{
    /// <summary>
    /// Interaction logic for ObbevikToolBarButton.xaml
    /// </summary>
    public partial class ObbevikToolBarButton : Button
    {
        /// <summary>
        /// Registered with RegisterAttached, but read and written through the instance wrapper
        /// below; the default is null.
        /// </summary>
        public static readonly DependencyProperty IconProperty =
        DependencyProperty.RegisterAttached("Icon",
        typeof(FrameworkElement), typeof(ObbevikToolBarButton),
        new UIPropertyMetadata(null));

        public FrameworkElement Icon
        {
            get { return (FrameworkElement)GetValue(IconProperty); }
            set { SetValue(IconProperty, value); }
        }

        public ObbevikToolBarButton()
          : base()
        {
           InitializeComponent();
        }
    }
}
