/*
 * Builds and shows the option groups of the DocumentViewConnector set as DataContext. On each
 * DataContext change it walks every options pane's groups, reuses the group control cached under
 * the group's Key or creates one with an item control per item that has a Source, and then shows
 * only the groups of the current connector while collapsing all others. Group controls are never
 * removed from the area, so switching connectors only toggles their visibility. StatusString
 * passes straight through to the options area control.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using Zenlelio.Micro.Document;
using Zenlelio.Micro.UI.Configuration;

namespace Zenlelio.Micro.Controls
{
    /// <summary>
    /// Interaction logic for DocumentOptionsControl.xaml
    /// </summary>
    public partial class DocumentOptionsControl : ContentControl
    {
        /// <summary>
        /// The cache lives as long as this control, so a group's header and items are fixed when
        /// its control is first built and are not rebuilt for later connectors.
        /// </summary>
        private Dictionary<string, ViewOptionsGroupControl> viewOptionsGroupControls =
            new Dictionary<string, ViewOptionsGroupControl>();

        public DocumentOptionsControl()
        {
            InitializeComponent();

            // The groups are rebuilt only when DataContext changes, not when a connector's panes
            // change later.
            this.DataContextChanged += new DependencyPropertyChangedEventHandler(DocumentOptionsControl_DataContextChanged);
        }

        public string StatusString
        {
            get
            {
                return this.viewOptionsAreaControl.StatusString;
            }
            set
            {
                this.viewOptionsAreaControl.StatusString = value;
            }
        }

        private void DocumentOptionsControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // If DataContext is null or not a connector, the list stays empty and the loop below
            // collapses every group.
            DocumentViewConnector viewConnector = this.DataContext as DocumentViewConnector;
            List<ViewOptionsGroupControl> visibleViewOptionsGroupControls =
                new List<ViewOptionsGroupControl>();
            if (viewConnector != null)
            {
                foreach (PaneInfo paneInfo in viewConnector.OptionsPaneInfos)
                {
                    foreach (UIViewOptionsGroup group in paneInfo.ViewOptionsArea.Groups)
                    {
                        ViewOptionsGroupControl groupControl;
                        // Groups that share a Key, in one pane or in different ones, map to a
                        // single control bound to the first group seen with that Key.
                        if (this.viewOptionsGroupControls.ContainsKey(group.Key))
                        {
                            groupControl = this.viewOptionsGroupControls[group.Key];
                        }
                        else
                        {
                            groupControl = new ViewOptionsGroupControl();
                            groupControl.DataContext = group;
                            this.viewOptionsGroupControls.Add(group.Key, groupControl);

                            groupControl.Header = group.Header;
                            foreach (UIViewOptionsItem item in group.Items)
                            {
                                // Items without a Source get no control, so a group can end up
                                // with no items.
                                if (item.Source != null)
                                {
                                    ViewOptionsItemControl itemControl = new ViewOptionsItemControl();
                                    itemControl.DataContext = item;
                                    groupControl.Items.Add(itemControl);
                                    itemControl.Header = item.Header;
                                    itemControl.Content = new DelayLoadControl(item.Source);
                                }
                            }
                            // Only newly built controls reach this point; cached ones were added
                            // to the area when they were first built.
                            if (!this.viewOptionsAreaControl.Items.Contains(groupControl))
                            {
                                this.viewOptionsAreaControl.Items.Add(groupControl);
                            }
                        }
                        // Reused and new controls are both recorded, and the Contains check below
                        // compares by reference.
                        visibleViewOptionsGroupControls.Add(groupControl);
                    }
                }
            }

            // Items that are not group controls are left as they are; Collapsed, unlike Hidden,
            // frees the group's layout space.
            for (int i = 0; i < this.viewOptionsAreaControl.Items.Count; i++)
            {
                ViewOptionsGroupControl groupControl = this.viewOptionsAreaControl.Items[i] as ViewOptionsGroupControl;
                if (groupControl != null)
                {
                    if (visibleViewOptionsGroupControls.Contains(groupControl))
                    {
                        groupControl.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        groupControl.Visibility = Visibility.Collapsed;
                    }
                }
            }
        }
    }
}
