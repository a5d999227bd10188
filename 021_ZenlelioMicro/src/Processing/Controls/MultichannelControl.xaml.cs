/*
 * Shows per-channel import settings in a list whose grid columns keep fixed widths, opens a colour
 * popup for a channel's settings, and selects a row when an element inside it takes focus. Column
 * widths are pinned by recording each column's width at the first header drag and restoring it on
 * every later drag. Each colour-button click builds a new popup bound to that row's channel
 * setting, and the popup's Closed handler detaches itself.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Zenlelio.Micro.CoreControls;
using CyriTix;
using CyriTix.Controls;
using CyriTix.View;
using Zenlelio.Micro.Processing.ViewModels;
using Zenlelio.Micro.Resources;

namespace Zenlelio.Micro.Processing.Controls
{
    public partial class MultichannelControl : ExtendedUserControl
    {
        /// <summary>
        /// Maps header text to width in whole pixels and is filled once, on the first drag.
        /// Duplicate header texts would make Add throw.
        /// </summary>
        private IDictionary<string, int> headerDict;

        public MultichannelControl()
        {
            this.InitializeComponent();
            // Registered for handled events too, so drags that the column headers have already
            // handled still arrive here.
            channelListView.AddHandler(Thumb.DragDeltaEvent, new DragDeltaEventHandler(Thumb_DragDelta), true);
        }

        private void Thumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            if (headerDict == null)
            {
                headerDict = new Dictionary<string, int>();
                if (channelListView.View is GridView gridView)
                {
                    foreach (var item in gridView.Columns)
                    {
                        // Widths are truncated to int, so a column at 120.6 is later restored to
                        // 120.
                        headerDict.Add(item.Header.ToString(), (int)item.ActualWidth);
                    }
                }
            }
            if (e.OriginalSource is Thumb thumb && thumb.TemplatedParent is GridViewColumnHeader header)
            {
                if (headerDict.ContainsKey(header.Column.Header.ToString()))
                {
                    // Any width that differs from the recorded one is put back, so dragging a
                    // divider cannot resize the column.
                    if (header.Column.ActualWidth < headerDict[header.Column.Header.ToString()] || header.Column.ActualWidth > headerDict[header.Column.Header.ToString()])
                    {
                        header.Column.Width = headerDict[header.Column.Header.ToString()];
                    }
                }
            }
        }

        private void TracksListView_KeyDown(object sender, KeyEventArgs e)
        {
        }

        private void ColorButton_Click(object sender, RoutedEventArgs e)
        {
            var button = sender as Button;
            if (button == null) return;

            var channelImportSettings = button.DataContext as ImportChannelViewModel;
            if (channelImportSettings == null) return;


            // StaysOpen set to false lets a click outside close the popup. The popup works on the
            // channel's ChannelSetting rather than on the row view model itself.
            var popup = new ChannelColorPopup
            {
                PlacementTarget = button,
                Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom,
                StaysOpen = false,
                ChannelColorModes = ChannelColorModes.Custom |
                                    ChannelColorModes.Palette |
                                    ChannelColorModes.Limit,
                DataContext = channelImportSettings.ChannelSetting
            };
            popup.Closed += popup_Closed;
            popup.IsOpen = true;
            popup.Focus();
        }

        private void popup_Closed(object sender, EventArgs e)
        {
            var popup = sender as ChannelColorPopup;
            if (popup == null) return;
            // Each click creates a new popup, so its handler is removed once it closes.
            popup.Closed -= this.popup_Closed;
        }

        /// <summary>
        /// Focusing a control inside a row does not select that row by itself, so this marks the
        /// row selected and makes its data the list's selected item.
        /// </summary>
        private void ItemTemplateElementGotFocus(object sender, RoutedEventArgs e)
        {
            var senderElement = sender as DependencyObject;
            ListViewItem listViewItem = senderElement.FindAncestor<ListViewItem>();
            if (listViewItem != null)
            {
                if (!listViewItem.IsSelected)
                {
                    listViewItem.IsSelected = true;
                    channelListView.SelectedItem = listViewItem.DataContext;
                }
            }
        }
    }
}
