/*
 * Diagnostic panel that labels every UserControl in every open application window with its type
 * name, shows a popup of a control's data bindings when its label is clicked, and removes the
 * labels again. Labels are TextBlocks named infotext, added to the first Grid found inside each
 * control. The name lets the add path reuse an existing label and lets the remove path find it.
 * Each label holds only a WeakReference to its control in Tag, so the labels do not keep controls
 * alive. FindVisualChildren provides the depth-first walk of the visual tree that both add and
 * remove use.
 */
namespace Zenlelio.Micro.Controls
{
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;
    using System.Text;
    using System.Windows.Input;
    using System.Windows.Media;
    using Zenlelio.Micro.Diagnostics;

    /// <summary>
    /// Interaction logic for TraceSettingsControl.xaml
    /// </summary>
    public partial class TraceSettingsControl : UserControl
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the TraceSettingsControl class
        /// </summary>
        public TraceSettingsControl()
        {
            this.InitializeComponent();
        }

        #endregion

        private void OnAddGUIInfo(object sender, RoutedEventArgs e)
        {
            // Application.Current.Windows includes every open window of the application, not only
            // the one hosting this panel.
            foreach (Window window in Application.Current.Windows)
            {
                foreach (UserControl control in FindVisualChildren<UserControl>(window))
                {
                    string text = string.Empty;
                    object c = control.Content;

                    // The label text is the control's short type name without its namespace, for
                    // example ImageGeneralDisplayOptionsControl. The same text also becomes the
                    // control's tooltip.
                    string u = string.Format("{0}", control.GetType().Name);

                    control.ToolTip = u;

                    // Only the first Grid found depth-first is labelled, because the break at the
                    // end of this loop stops after it.
                    foreach (Grid grid in FindVisualChildren<Grid>(control))
                    {
                        TextBlock tb = null;
                        // Looks for an existing infotext label. The break keeps tb set to the
                        // match, while every other child resets tb to null, so after the loop tb
                        // is either the label or null.
                        foreach (UIElement element in grid.Children)
                        {
                            tb = null;
                            if (element is TextBlock)
                            {
                                tb = element as TextBlock;
                                if (tb.Name == "infotext")
                                {
                                    break;
                                }
                            }

                            tb = null;
                        }
                        // A label is created only when none exists, so running the add again
                        // updates the text instead of stacking labels.
                        if (tb == null)
                        {
                            tb = new TextBlock();

                            tb.Name = "infotext";
                            tb.Foreground = Brushes.Yellow;
                            tb.Background = Brushes.Gray;
                            tb.Opacity = 0.6d;
                            tb.VerticalAlignment = VerticalAlignment.Top;
                            tb.HorizontalAlignment = HorizontalAlignment.Left;
                            tb.ClipToBounds = false;
                            tb.MouseDown += TextBlock_MouseDown;

                            // A weak reference lets the control be collected even while its label
                            // stays in the grid.
                            tb.Tag = new WeakReference(control);

                            // Spanning 20 rows and columns and aligning top-left puts the label
                            // over the grid's top-left corner in layouts with up to that many rows
                            // and columns. With ClipToBounds off on both the label and the grid,
                            // the label can extend past the grid.
                            Grid.SetColumnSpan(tb, 20);
                            Grid.SetRowSpan(tb, 20);

                            grid.ClipToBounds = false;

                            grid.Children.Add(tb);
                        }
                        tb.Text = u;
                        break;
                    }
                }
            }
        }

        private void TextBlock_MouseDown(object sender, MouseButtonEventArgs e)
        {
            var textBlock = sender as TextBlock;
            if (textBlock != null)
            {
                // Clicks are ignored when the Tag is not a WeakReference or when its control has
                // already been collected.
                var weakReference = textBlock.Tag as WeakReference;

                if (weakReference != null)
                {
                    if (weakReference.IsAlive == true)
                    {
                        var control = weakReference.Target as Control;

                        if (control != null)
                        {

                            var results = BindingInfoHelper.GetBindingInfosRecursive(control, 0, 20);

                            // When no bindings are found, no popup is shown.
                            if (results != null && results.Count > 0)
                            {
                                var sb = new StringBuilder();
                                sb.AppendFormat("**** Bindings: {0} ***** \r\n", control.GetType());

                                foreach (var item in results)
                                {
                                    // Each Level adds one space of indent. For example, an item at
                                    // level 2 with a name gives a line like "  TextBox: Text -
                                    // Value [nameBox]"; the bracketed part appears only when
                                    // ControlName is non-empty.
                                    var prefix = new string(' ', item.Level);

                                    var controlNameText = string.IsNullOrEmpty(item.ControlName) ? string.Empty : string.Format(" [{0}]", item.ControlName);

                                    sb.AppendFormat("{0}{1}: {2} - {3}{4}\r\n", prefix, item.ControlType.Name,
                                                    item.PropertyName, item.BindingPath.Path, controlNameText);
                                }

                                var tb = new TextBox();
                                tb.Text = sb.ToString();
                                tb.HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
                                tb.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;

                                // The popup opens at the mouse pointer immediately. Because
                                // StaysOpen is false, it closes once the user clicks elsewhere.
                                var popup = new System.Windows.Controls.Primitives.Popup
                                {
                                    Placement = System.Windows.Controls.Primitives.PlacementMode.MousePoint,
                                    Child = tb,
                                    StaysOpen = false,
                                    IsOpen = true
                                };
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Unlike the add path, removal checks every Grid inside each control and deletes the
        /// infotext label from each Grid that has one.
        /// </summary>
        private void OnRemoveGUIInfo(object sender, RoutedEventArgs e)
        {
            foreach (Window window in Application.Current.Windows)
            {
                foreach (UserControl control in FindVisualChildren<UserControl>(window))
                {
                    foreach (Grid grid in FindVisualChildren<Grid>(control))
                    {
                        TextBlock tb = null;
                        foreach (UIElement element in grid.Children)
                        {
                            tb = null;
                            if (element is TextBlock)
                            {
                                tb = element as TextBlock;
                                if (tb.Name == "infotext")
                                {
                                    break;
                                }
                            }

                            tb = null;
                        }
                        if (tb != null)
                        {
                            grid.Children.Remove(tb);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Recursive, lazy depth-first walk. It keeps descending into children that match, so
        /// nested matches are returned too, each parent before its descendants. A null start yields
        /// an empty sequence.
        /// </summary>
        private static IEnumerable<T> FindVisualChildren<T>(DependencyObject depObj) where T : DependencyObject
        {
            if (depObj != null)
            {
                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); i++)
                {
                    DependencyObject child = VisualTreeHelper.GetChild(depObj, i);
                    if (child != null && child is T)
                    {
                        yield return (T)child;
                    }

                    foreach (T childOfChild in FindVisualChildren<T>(child))
                    {
                        yield return childOfChild;
                    }
                }
            }
        }
    }
}
