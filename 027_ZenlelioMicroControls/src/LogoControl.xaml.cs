/*
 * Content control whose only behavior is loading its XAML-defined look through
 * InitializeComponent.
 */
namespace Zenlelio.Micro.Controls
{
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for LogoControl.xaml
    /// </summary>
    public partial class LogoControl : ContentControl
    {
        public LogoControl()
        {
            InitializeComponent();
        }

    }
}
