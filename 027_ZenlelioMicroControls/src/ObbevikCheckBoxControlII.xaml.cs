/*
 * A CheckBox subclass whose content and look are loaded from its paired XAML by
 * InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;

namespace Zenlelio.Micro.Controls
{
    /// <summary>
    /// Interaction logic for ObbevikCheckBoxControlII.xaml
    /// </summary>
    public partial class ObbevikCheckBoxControlII : CheckBox
    {
        public ObbevikCheckBoxControlII()
        {
            InitializeComponent();
        }
    }
}
