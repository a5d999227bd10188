/*
 * Hosts one ListView named list inside an ExtendedUserControl. The constructor only loads that
 * markup, and nothing in this class fills or changes the list.
 */
using System.Windows;
using System.Windows.Controls;
using Zenlelio.Micro.Controls;
using Zenlelio.Micro.CoreControls;
using Zenlelio.Micro.Processing;

namespace Zenlelio.Micro.Controls
{
    /// <summary>
    /// Interaction logic for ObjectObserverControl.xaml
    /// </summary>
    public partial class ObjectObserverControl : ExtendedUserControl
    {
        #region Public Methods
        public ObjectObserverControl()
        {
            InitializeComponent();
        }
        #endregion Public Methods
    }
}
