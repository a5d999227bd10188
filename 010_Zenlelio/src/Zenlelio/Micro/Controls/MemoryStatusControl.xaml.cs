/*
 * Code-behind for the memory status diagnostic panel: it only loads its XAML layout, so what it
 * shows comes from the markup and the ExtendedUserControl base class.
 */
namespace Zenlelio.Micro.Controls
{
    using System.Windows;
    using Zenlelio.Micro.CoreControls;
    using Zenlelio.Micro.Diagnostics;

    /// <summary>
    /// Interaction logic for MemoryStatusControl.xaml
    /// </summary>
    public partial class MemoryStatusControl : ExtendedUserControl
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the MemoryStatusControl class
        /// </summary>
        public MemoryStatusControl()
        {
            this.InitializeComponent();
        }

        #endregion Constructors
    }
}
