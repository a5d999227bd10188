/*
 * Hosts one ExtendedListView named list inside an ExtendedUserControl. The constructor only loads
 * that markup.
 */
using System.Windows;
using Zenlelio.Micro.CoreControls;

namespace Zenlelio.Micro.Controls
{
    /// <summary>
    /// Interaction logic for TimingLogControl.xaml
    /// </summary>
    public partial class TimingLogControl : ExtendedUserControl
    {
        #region Public Methods
        public TimingLogControl()
        {
            InitializeComponent();
        }
        #endregion Public Methods
    }
}
