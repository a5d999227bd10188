/*
 * Builds WPF controls from a UI configuration's collections: menus, expander and tool-window
 * groups, tab pages, tool bars and a status bar. Each method walks one collection, creates a
 * control per entry and resolves views named by source strings through
 * Helpers.UIElementFromSource. An entry's CommandRef is looked up first in the configuration's
 * Commands and then in the application's RoutedCommands. Bindings get a path but no source, so
 * they resolve against the control's data context; for commands with a parameter binding, that
 * context is set to service instance 0. The tab-page methods call the group methods, which call
 * the tool methods, so one call fills a whole tab tree.
 */
using System;
using System.Linq;
using System.Windows.Controls;
using System.Windows;
using Zenlelio.Micro.Utilities;
using System.Windows.Input;
using System.Reflection;
using Zenlelio.Micro.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Zenlelio.Micro.App;
using Zenlelio.Micro.Resources;

namespace Zenlelio.Micro.UI.Configuration
{
    public class UIPopulator
    {
        #region GetRoutedUICommandFromType

        /// <summary>
        /// Scans the type's public properties for a static getter declared to return
        /// RoutedUICommand. It invokes each such getter and returns the first command whose Name
        /// equals commandName ignoring case, for example "open" matching a command named "Open". It
        /// returns null for a null type, a type without public properties, or no match.
        /// </summary>
        internal static RoutedUICommand GetRoutedUICommandFromType(string commandName, Type type)
        {
            if (type == null) return null;

            PropertyInfo[] infos = type.GetProperties();
            if (infos == null || infos.Length < 1) return null;

            foreach (PropertyInfo info in infos)
            {
                MethodInfo getMethod = info.GetGetMethod();
                if (getMethod != null)
                {
                    if (getMethod.IsStatic)
                    {
                        // Only the declared return type is compared, so a property typed as a
                        // subclass or as ICommand is skipped even if it holds a RoutedUICommand.
                        if (getMethod.ReturnParameter.ParameterType == typeof(RoutedUICommand))
                        {
                            // A null target works because the getter is static; every candidate
                            // property is read again on each lookup.
                            RoutedUICommand objectValue = getMethod.Invoke(null, null) as RoutedUICommand;
                            if (objectValue != null && String.Compare(objectValue.Name, commandName, true) == 0)
                                return objectValue;
                        }
                    }
                }
            }

            return null;
        }

        #endregion

        #region AddItemsToMenu

        /// <summary>
        /// Each entry becomes a Separator or a MenuItem appended to itemCollection. An entry's
        /// children are added recursively into that MenuItem's own Items, so the menu nests as deep
        /// as the configuration.
        /// </summary>
        public static void AddItemsToMenu(UIConfiguration uiConfiguration, ItemCollection itemCollection, UIMenuItemCollection uiMenuItemCollection)
        {
            foreach (var uiMenuItem in uiMenuItemCollection)
            {
                // Only the first nine characters are compared, ignoring case, so "Separator" and
                // "separator2" both yield a separator; separator entries never recurse into child
                // items.
                if (String.Compare(uiMenuItem.Key, 0, "Separator", 0, 9, true) == 0)
                {
                    itemCollection.Add(new System.Windows.Controls.Separator());
                }
                else
                {
                    MenuItem item = new MenuItem()
                    {
                        Header = uiMenuItem.Header
                    };
                
                    // An entry whose CommandRef is not among the configured commands still becomes
                    // a MenuItem, with its header but no command.
                    if (uiConfiguration.Commands.Contains(uiMenuItem.CommandRef))
                    {
                        item.Command = ObbevikApplication.Current.RoutedCommands[uiMenuItem.CommandRef];
                        var command = uiConfiguration.Commands[uiMenuItem.CommandRef];

                        if (uiMenuItem.Icon != null)
                        {
                            var image = new Image()
                            {
                                Height = 16.0
                            };

                            item.Icon = image;
                        }

                        // The data context, and with it the visibility and menu-text bindings, are
                        // applied only when a parameter binding is configured. A command with just
                        // a VisibilityBinding leaves the item always visible.
                        if (!string.IsNullOrEmpty(command.ParameterBinding))
                        {
                            // The parameter, visibility and header bindings below all resolve
                            // against this service instance, since they carry a path but no
                            // source.
                            item.DataContext = ObbevikApplication.Current.ServiceDistributor.GetServiceInstance(0);
                            var binding = new Binding()
                            {
                                Path = new PropertyPath(command.ParameterBinding)
                            };

                            BindingOperations.SetBinding(item, MenuItem.CommandParameterProperty, binding);

                            if (!string.IsNullOrEmpty(command.VisibilityBinding))
                            {
                                var bindingVis = new Binding()
                                {
                                    Path = new PropertyPath(command.VisibilityBinding)
                                };

                                BindingOperations.SetBinding(item, MenuItem.VisibilityProperty, bindingVis);
                            }

                            if (!string.IsNullOrEmpty(command.MenuTextBinding))
                            {
                                var menuTextBinding = new Binding()
                                {
                                    Path = new PropertyPath(command.MenuTextBinding)
                                };

                                // The header binding replaces the static header taken from the
                                // configuration entry.
                                BindingOperations.SetBinding(item, MenuItem.HeaderProperty, menuTextBinding);
                            }
                        }
                    }
                    itemCollection.Add(item);
                    if (uiMenuItem.Items != null)
                    {
                        AddItemsToMenu(uiConfiguration, item.Items, uiMenuItem.Items);
                    }
                }
            }
        }
        #endregion

        #region AddToolsToToolsGroup

        /// <summary>
        /// Each tool gets its own Expander titled with the tool's header; its content is the
        /// resolved view, or null when Source is empty.
        /// </summary>
        public static void AddToolsToToolsGroup(UIConfiguration conf, StackPanel stackPanel, UIToolItemCollection toolItemCollection)
        {
            Expander expander;
            foreach (var toolItem in toolItemCollection)
            {
                expander = new Expander() { Header = toolItem.Header };
                expander.Content = Helpers.UIElementFromSource(toolItem.Source);
                stackPanel.Children.Add(expander);
            }
        }

        #endregion

        #region AddPanesToDocument

        /// <summary>
        /// An unknown document type leaves the tab control unchanged. Otherwise one tab per pane is
        /// appended, without clearing existing tabs.
        /// </summary>
        public static void AddPanesToDocument(UIConfiguration conf, string documentType, TabControl tabControl, UIDocumentWindowTemplateCollection uiDocumentWindowTempl)
        {
            if (!uiDocumentWindowTempl.Contains(documentType))
                return;

            foreach (var toolItem in uiDocumentWindowTempl[documentType].Panes)
            {
                var item = new ZisTabItem()
                {
                    Header = toolItem.Header
                };

                // A null header falls back to the pane key, which is also stored in Tag.
                if (item.Header == null) item.Header = toolItem.Key;

                item.Tag = toolItem.Key;
                item.Content = Helpers.UIElementFromSource(toolItem.Source);

                if (toolItem.VisibilityBinding != null)
                {
                    var visibilityBinding = new Binding()
                    {
                        Path = new PropertyPath(toolItem.VisibilityBinding)
                    };

                    BindingOperations.SetBinding(item, TabItem.VisibilityProperty, visibilityBinding);
                }

                if (toolItem.SelectedBinding != null)
                {
                    var selectedBinding = new Binding()
                    {
                        Path = new PropertyPath(toolItem.SelectedBinding)
                    };

                    BindingOperations.SetBinding(item, TabItem.IsSelectedProperty, selectedBinding);
                }

                tabControl.Items.Add(item);
            }
        }

        #endregion

        #region AddGroupToTooItem

        /// <summary>
        /// All groups share one panel, and each group's header and expanders are appended to it in
        /// order. Because each visibility binding targets the panel itself, a later group's binding
        /// replaces an earlier one.
        /// </summary>
        public static void AddGroupsToTabItem(UIConfiguration conf, StackPanel panel, UIToolGroupCollection toolItemCollection)
        {
            foreach (var uiToolGroup in toolItemCollection)
            {
                if (!String.IsNullOrEmpty(uiToolGroup.Header))
                {
                    var header = new ZisToolGroupHeader()
                    {
                        Text = uiToolGroup.Header
                    };

                    panel.Children.Add(header);
                }

                if (!string.IsNullOrEmpty(uiToolGroup.VisibilityBinding))
                {
                    var visibilityBinding = new Binding()
                    {
                        Path = new PropertyPath(uiToolGroup.VisibilityBinding)
                    };

                    BindingOperations.SetBinding(panel, StackPanel.VisibilityProperty, visibilityBinding);
                }

                AddToolsToToolsGroup(conf, panel, uiToolGroup.Items);
            }
        }

        /// <summary>
        /// Same layout as the StackPanel overload, but tools are placed as tool windows instead of
        /// expanders.
        /// </summary>
        public static void AddGroupsToTabItem(UIConfiguration conf, ObbevikToolGroup panel, UIToolGroupCollection toolItemCollection)
        {
            foreach (var uiToolGroup in toolItemCollection)
            {
                if (!String.IsNullOrEmpty(uiToolGroup.Header))
                {
                    var header = new ZisToolGroupHeader()
                    {
                        Text = uiToolGroup.Header
                    };

                    panel.Children.Add(header);
                }

                if (!string.IsNullOrEmpty(uiToolGroup.VisibilityBinding))
                {
                    var visibilityBinding = new Binding()
                    {
                        Path = new PropertyPath(uiToolGroup.VisibilityBinding)
                    };

                    BindingOperations.SetBinding(panel, StackPanel.VisibilityProperty, visibilityBinding);
                }

                AddToolsToToolsGroup_ToolWindowStyle(conf, panel, uiToolGroup.Items);
            }
        }
        #endregion


        #region Fill TabItems

        /// <summary>
        /// Appends one tab per entry without clearing the control first. Each tab holds a new
        /// StackPanel filled with the entry's groups, and its header falls back to the key when
        /// null.
        /// </summary>
        public static void AddTabItems(UIConfiguration conf, TabControl tabControl, UIToolAreaTabItemCollection toolItemCollection)
        {
            foreach (var uiToolItem in toolItemCollection)
            {
               var tabItem = new ZisTabItem()
                {
                    Header = uiToolItem.Header
                };

                if (tabItem.Header == null) tabItem.Header = uiToolItem.Key;

                StackPanel panel = new StackPanel();
                AddGroupsToTabItem(conf, panel, uiToolItem.Groups);

                tabItem.Content = panel;

                tabControl.Items.Add(tabItem);
            }

        }


        #endregion

        #region AddToolsToToolBars


        /// <summary>
        /// Requires the dock's first two children to be the top and bottom ToolBarTray. Both trays
        /// are emptied first, so a repeated call rebuilds the tool bars instead of adding to them.
        /// </summary>
        public static void AddToolbarToToolBars(UIConfiguration conf, DockPanel toolBarDock, UIToolBarCollection toolItemCollection)
        {
            var toolBarTrayTop = toolBarDock.Children[0] as ToolBarTray;
            var toolBarTrayBottom = toolBarDock.Children[1] as ToolBarTray;
            toolBarTrayTop.ToolBars.Clear();
            toolBarTrayBottom.ToolBars.Clear();
            foreach (var uiToolBar in toolItemCollection)
            {
                var toolBar = new ToolBar();
                toolBar.VerticalAlignment = VerticalAlignment.Center;
                foreach (var uiToolBarItem in uiToolBar.Items)
                {
                    // Entries without a Source become command buttons. Entries with one are
                    // replaced by the resolved view, which is left out if it resolves to null.
                    if (uiToolBarItem.Source == null)
                    {
                        var button = new ObbevikToolBarButton();
                        // The key stays as the button content when CommandRef is not among the
                        // configured commands.
                        button.Content = uiToolBarItem.Key;
                        if (conf.Commands.Contains(uiToolBarItem.CommandRef))
                        {
                            button.Command = ObbevikApplication.Current.RoutedCommands[uiToolBarItem.CommandRef];
                            var uiCommand = conf.Commands[uiToolBarItem.CommandRef];

                            // As in the menu, the data context and the visibility binding are set
                            // only when the command has a parameter binding.
                            if (uiCommand != null && !string.IsNullOrEmpty(uiCommand.ParameterBinding))
                            {
                                button.DataContext = ObbevikApplication.Current.ServiceDistributor.GetServiceInstance(0);
                                var binding = new Binding();
                                
                                binding.Path = new PropertyPath(uiCommand.ParameterBinding);
                                BindingOperations.SetBinding(button, System.Windows.Controls.Primitives.ButtonBase.CommandParameterProperty, binding);

                                if (!string.IsNullOrEmpty(uiCommand.VisibilityBinding))
                                {
                                    var bindingVisibility = new Binding();
                                    bindingVisibility.Path = new PropertyPath(uiCommand.VisibilityBinding);
                                    BindingOperations.SetBinding(button, ObbevikToolBarButton.VisibilityProperty, bindingVisibility);
                                }

                            }

                            // The header replaces the key as content, and a found icon replaces
                            // the header in turn.
                            button.Content = uiCommand.Header;
                            if (uiCommand.Icon != null && uiCommand.Icon.Length > 0)
                            {
                                BitmapSource bmp = null;
                                FrameworkElement vectorIcon = null;

                                // An icon string containing a semicolon is first tried as a vector
                                // graphic at size 16. If that gives nothing, or there is no
                                // semicolon, the same string is looked up as a bitmap in
                                // IconsPool.
                                if (uiCommand.Icon.Contains(";"))
                                {
                                    vectorIcon = Zenlelio.Micro.Resources.ResourceHelper.GetGraphic(uiCommand.Icon, 16);
                                }
                                if (vectorIcon == null)
                                {
                                    bmp = IconsPool.GetIcon(uiCommand.Icon);
                                }

                                if (bmp != null || vectorIcon!=null)
                                {
                                    StackPanel panel = new StackPanel();
                                    panel.Orientation = Orientation.Horizontal;
                                    panel.HorizontalAlignment = HorizontalAlignment.Center;

                                    // A bitmap is wrapped in a 16-wide Image, so either icon kind
                                    // ends up as one element.
                                    if (vectorIcon == null)
                                        vectorIcon = new Image() { Width = 16, Source = bmp };

                                    var text = new TextBlock() { Height = 16, Margin = new Thickness(2, 2, 2, 0) };
                                    text.Text = uiCommand.Header;
                                    panel.Children.Add(text);

                                    button.Content = vectorIcon;
                                }
                            }
                        }
                        toolBar.Items.Add(button);
                    }
                    else
                    {
                        var element = Helpers.UIElementFromSource(uiToolBarItem.Source);
                        if (element != null) toolBar.Items.Add(element);
                    }
                }
                // Dock.Top goes to the top tray; every other Dock value goes to the bottom tray.
                if (uiToolBar.Dock == Dock.Top)
                {
                    // From the second top tool bar on, a one-item separator tool bar is inserted
                    // before it, and its Visibility is bound to the tool bar just before it.
                    // Example: with bars A and B the tray holds A, separator, B, and the separator
                    // hides whenever A hides.
                    if (toolBarTrayTop.ToolBars.Count > 0)
                    {
                        var sep = new ToolBar();
                        sep.Items.Add(new System.Windows.Controls.Separator());
                        var visibilityBinding = new Binding()
                        {
                            Source = toolBarTrayTop.ToolBars[toolBarTrayTop.ToolBars.Count - 1],
                            Path = new PropertyPath("Visibility")
                        };
                        toolBarTrayTop.ToolBars.Add(sep);
                        BindingOperations.SetBinding(sep, System.Windows.UIElement.VisibilityProperty, visibilityBinding);
                    }
                    toolBarTrayTop.ToolBars.Add(toolBar);
                }
                else
                {
                    // Bottom separators get no visibility binding, so they stay visible even when
                    // a neighbouring tool bar is hidden.
                    if (toolBarTrayBottom.ToolBars.Count > 0)
                    {
                        var sep = new ToolBar();
                        sep.Items.Add(new System.Windows.Controls.Separator());
                        toolBarTrayBottom.ToolBars.Add(sep);
                    }
                    toolBarTrayBottom.ToolBars.Add(toolBar);
                }

                // Set after the tool bar is placed in a tray; with no source, the path resolves
                // against the data context the tool bar inherits there.
                if (!string.IsNullOrEmpty(uiToolBar.VisibilityBinding))
                {
                    var visibilityBinding = new Binding()
                    {
                        Path = new PropertyPath(uiToolBar.VisibilityBinding)
                    };

                    BindingOperations.SetBinding(toolBar, ToolBar.VisibilityProperty, visibilityBinding);
                }
            }
        }
        #endregion

        /// <summary>
        /// Rebuilds the status bar from scratch. Each entry's view is wrapped in a zero-padding
        /// StatusBarItem, with a separator before every entry after the first.
        /// </summary>
        public static void AddItemsToStatusBar(System.Windows.Controls.Primitives.StatusBar statusBar, UIStatusBarItemCollection uiStatusBarItemCollection)
        {
            statusBar.Items.Clear();
            foreach (var uiStatusBarItem in uiStatusBarItemCollection)
            {
                // The separator is added before the entry's view is resolved, so it is added even
                // when that view turns out null.
                if (statusBar.Items.Count > 0)
                {
                    var separator = new System.Windows.Controls.Separator();
                    separator.Margin = new Thickness(5);
                    // Looks up the brush resource "B16" from the status bar upward; if it is
                    // missing or not a Brush, the background is left null.
                    separator.Background = statusBar.TryFindResource("B16") as Brush;
                    statusBar.Items.Add(separator);
                }

                var element = Helpers.UIElementFromSource(uiStatusBarItem.Source);
                if (element != null)
                {
                    var uiElement = new System.Windows.Controls.Primitives.StatusBarItem() { Padding = new Thickness(0) };
                    uiElement.Content = element;
                    statusBar.Items.Add(uiElement);
                }
            }
        }

        /// <summary>
        /// This overload uses the tool-window layout; the tab layout is in
        /// AddToolsToToolsGroup_TabStyle.
        /// </summary>
        public static void AddToolsToToolsGroup(UIConfiguration conf, ObbevikToolGroup stackPanel,UIToolItemCollection toolItemCollection)
        {
            AddToolsToToolsGroup_ToolWindowStyle(conf, stackPanel, toolItemCollection);
        }

        /// <summary>
        /// Entries whose container source resolves to a ContentControl have their view added to the
        /// group directly, without the container. All others become tabs of one shared TabControl,
        /// which is added after them and only if it got at least one tab. Entries whose Source
        /// resolves to null are skipped.
        /// </summary>
        public static void AddToolsToToolsGroup_TabStyle(UIConfiguration conf, ObbevikToolGroup stackPanel, UIToolItemCollection toolItemCollection)
        {
            TabControl conZS1 = new TabControl();

            foreach (var uiToolItem in toolItemCollection)
            {
                var element = Helpers.UIElementFromSource(uiToolItem.Source);
                if (element != null)
                {
                    var containerElement = Helpers.UIElementFromSource(uiToolItem.ContainerSource);
                    if (containerElement is ContentControl)
                        stackPanel.Children.Add(element);
                    else
                    {
                        var windowTabItem = new TabItem() {Header = uiToolItem.Header, Content = element };
                        conZS1.Items.Add(windowTabItem);
                    }
                    
                }
            }
            if (conZS1.Items.Count > 0)
                stackPanel.Children.Add(conZS1);
        }

        /// <summary>
        /// Each entry gets a container: the view named by ContainerSource if it is a
        /// ContentControl, otherwise a new ObbevikToolWindow. The container stretches across the
        /// group, aligns to the top and is shifted up 2 units, so adjacent containers overlap
        /// slightly.
        /// </summary>
        public static void AddToolsToToolsGroup_ToolWindowStyle(UIConfiguration conf, ObbevikToolGroup stackPanel, UIToolItemCollection toolItemCollection)
        {

            foreach (var uiToolItem in toolItemCollection)
            {

                var containerElement = Helpers.UIElementFromSource(uiToolItem.ContainerSource);

                if (!(containerElement is ContentControl) || containerElement == null)
                    containerElement = new ObbevikToolWindow();

                ((ContentControl)containerElement).HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
                ((ContentControl)containerElement).HorizontalContentAlignment = System.Windows.HorizontalAlignment.Stretch;
                ((ContentControl)containerElement).VerticalAlignment = System.Windows.VerticalAlignment.Top;
                ((ContentControl)containerElement).Margin = new Thickness(0,-2,0,0);

                stackPanel.Children.Add(containerElement);
                // A tool window gets the Source string as ViewSource instead of a resolved view
                // and starts collapsed. Visibility bindings are applied only to tool windows.
                if (containerElement is ObbevikToolWindow)
                {
                    var toolWindow = containerElement as ObbevikToolWindow;
                    toolWindow.TitleText = uiToolItem.Header;
                    toolWindow.Key = uiToolItem.Key;
                    toolWindow.ViewSource = uiToolItem.Source;
                    toolWindow.IsCollapsed = true;

                    if (!string.IsNullOrEmpty(uiToolItem.VisibilityBinding))
                    {
                        var visibilityBinding = new Binding()
                        {
                            Path = new PropertyPath(uiToolItem.VisibilityBinding)
                        };

                        BindingOperations.SetBinding(toolWindow, ObbevikToolWindow.VisibilityProperty, visibilityBinding);
                    }
                }
                else
                {
                    ((ContentControl)containerElement).Content = Helpers.UIElementFromSource(uiToolItem.Source);
                }
            }
        }

        /// <summary>
        /// Adds one ObbevikToolArea to the container, then one ObbevikToolGroup per configured
        /// group, each filled through the tool-window layout.
        /// </summary>
        public static void AddGroupsToTabItem(UIConfiguration conf, ZisToolAreaContainer panel, UIToolGroupCollection toolItemCollection, int tabIndex)
        {
            ObbevikToolArea toolArea = new ObbevikToolArea();
            panel.Children.Add(toolArea);

            foreach (var uiToolGroup in toolItemCollection)
            {
                var toolPanel = new ObbevikToolGroup();

                if (!string.IsNullOrEmpty(uiToolGroup.VisibilityBinding))
                {
                    var visibilityBinding = new Binding()
                    {
                        Path = new PropertyPath(uiToolGroup.VisibilityBinding)
                    };

                    BindingOperations.SetBinding(toolPanel, ObbevikToolGroup.VisibilityProperty, visibilityBinding);
                }

                // The match is exact and case-sensitive. A group keyed "ActionButton" becomes the
                // area's fixed content instead of a regular item, and with several such groups the
                // last one wins.
                if (uiToolGroup.Key == "ActionButton")
                {
                    toolArea.FixedContent = toolPanel;
                }
                else
                {
                    toolArea.Items.Add(toolPanel);
                }

                if (!String.IsNullOrEmpty(uiToolGroup.Header))
                {
                    var header = new ZisToolGroupHeader()
                    {
                        Key = uiToolGroup.Key,
                        Text = uiToolGroup.Header
                    };

                    // The header is added before the tools, so it sits above them in the group.
                    toolPanel.Children.Add(header);
                }

                AddToolsToToolsGroup(conf, toolPanel, uiToolGroup.Items);
            }
        }

        /// <summary>
        /// Unlike the TabControl overload, this one clears existing tabs, names each tab after its
        /// key and fills it with a ZisToolAreaContainer built by AddGroupsToTabItem.
        /// </summary>
        public static void AddTabItems(UIConfiguration conf, ZisTabControl tabControl, UIToolAreaTabItemCollection toolItemCollection)
        {
            tabControl.Items.Clear();
            int index = 0;

            foreach (var uiToolItem in toolItemCollection)
            {
                var tabItem = new ZisTabItem()
                {
                    Header = uiToolItem.Header
                };

                if (tabItem.Header == null) tabItem.Header = uiToolItem.Key;

                // The key becomes the element name, so it must be a valid WPF name; a key like
                // "Tab 1" makes the setter throw.
                tabItem.Name = uiToolItem.Key;

                if (!string.IsNullOrEmpty(uiToolItem.IconSource))
                {
                    // Only a FrameworkElement is used, with its height forced to 20; any other
                    // resolved element, or null, leaves the tab without an icon.
                    var iconElement = Helpers.UIElementFromSource(uiToolItem.IconSource) as FrameworkElement;

                    if (iconElement != null)
                    {
                        iconElement.Height = 20;
                        tabItem.Icon = iconElement;
                    }
                }



                if (!string.IsNullOrEmpty(uiToolItem.VisibilityBinding))
                {
                    var visibilityBinding = new Binding()
                    {
                        Path = new PropertyPath(uiToolItem.VisibilityBinding)
                    };

                    BindingOperations.SetBinding(tabItem, ZisTabItem.VisibilityProperty, visibilityBinding);
                }

                if (!string.IsNullOrEmpty(uiToolItem.SelectedBinding))
                {
                    var selectedBinding = new Binding()
                    {
                        Path = new PropertyPath(uiToolItem.SelectedBinding)
                    };

                    BindingOperations.SetBinding(tabItem, TabItem.IsSelectedProperty, selectedBinding);
                }



                tabControl.Items.Add(tabItem);

                var panel = new ZisToolAreaContainer();
                
                if (panel != null)
                {
                    // The container takes the tab control's layout scale, and null is passed when
                    // LayoutTransform is not a ScaleTransform.
                    panel.SetToolWindowLayoutZoom(tabControl.LayoutTransform as ScaleTransform);
                }

                // The container is attached to the tab before its groups are added.
                tabItem.Content = panel;
                // The index counts tabs from 0 in collection order: 0 for the first entry, 1 for
                // the second, and so on.
                AddGroupsToTabItem(conf, panel, uiToolItem.Groups, index++);
            }
        }
    }
}
