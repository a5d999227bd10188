/*
 * Keeps a WPF status bar in step with a UIStatusBar description: assigning the UIStatusBar
 * property rebuilds the bar's items through UIPopulator.
 */
using System.Windows;
using System.Windows.Controls;

using Zenlelio.Micro.Interface;
using Zenlelio.Micro.UI.Configuration;

namespace Zenlelio.Micro.Controls
{
    /// <summary>
    /// Interaction logic for StatusBarControl.xaml
    /// </summary>
    public partial class StatusBarControl : ContentControl
    {
        private UIStatusBar uiStatusBar;
        
        public StatusBarControl()
        {
            InitializeComponent();
        }

        public UIStatusBar UIStatusBar
        {
            get
            {
                return uiStatusBar;
            }
            set
            {
                uiStatusBar = value;
                Refresh();
            }
        }

        internal void Refresh()
        {
            // Clearing first means a null UIStatusBar leaves an empty bar, and a repeated Refresh
            // adds no duplicate items.
            statusBar.Items.Clear();

            if (uiStatusBar == null)
                return;

            UIPopulator.AddItemsToStatusBar(statusBar, uiStatusBar.Items);
        }
    }
}
