/*
 * Code-behind for a Viewbox icon; its constructor only loads the XAML markup through
 * InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;

namespace Zenlelio.Micro.Resources.Icons
{
    public partial class MicroscopeOptovar : Viewbox
    {
        #region « constructors and destructor »

        public MicroscopeOptovar()
        {
            InitializeComponent();
        }

        #endregion
    }
}
