/*
 * A RadioButton subclass whose content and look are loaded from its paired XAML by
 * InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;

namespace Zenlelio.Micro.Controls
{
    /// <summary>
    /// Interaction logic for ObbevikRadioButton.xaml
    /// </summary>
    public partial class ObbevikRadioButton : RadioButton
    {
        public ObbevikRadioButton()
        {
            InitializeComponent();
        }
    }
}
