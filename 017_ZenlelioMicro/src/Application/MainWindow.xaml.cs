/*
 * The main window of the ZEN program: at the left the tool area with the tabs that the enabled
 * edition brings and shows (each with its tool groups and their tools from the UI configuration),
 * at the right the application's document container area, one tab a document (the tab is the
 * container's Content, its Tag the document). Choosing a tab makes its container the current one.
 */
using System.Collections.Specialized;
using System.Windows.Controls;
using Zenlelio.Micro.UI.Configuration;

namespace Zenlelio.Micro.Application
{
    public partial class MainWindow
    {
        /// <summary>
        /// Builds the left tool area once, then adds a tab for each container that already exists
        /// and follows later changes of the container collection. The handler is removed on Closed
        /// because the document container area is a single instance that outlives this window and
        /// would otherwise keep raising events into it.
        /// </summary>
        public MainWindow()
        {
            this.PrecedeInitializeComponent();
            this.InitializeComponent();
            this.SucceedInitializeComponent();

            this.FillLeftToolArea();
            foreach (DocumentContainer container in DocumentContainerArea.Instance.AllDocumentContainer)
            {
                this.AddDocumentTab(container);
            }

            DocumentContainerArea.Instance.CollectionChanged += this.OnDocumentContainersChanged;
            this.Closed += (sender, e) => DocumentContainerArea.Instance.CollectionChanged -= this.OnDocumentContainersChanged;
        }

        partial void PrecedeInitializeComponent();

        partial void SucceedInitializeComponent();

        private void FillLeftToolArea()
        {
            // Without an enabled edition no tabs are offered, so the left tool area stays empty.
            ApplicationType edition = ApplicationTypeManager.Instance.EnabledApplication;
            if (edition == null)
            {
                return;
            }

            UIToolArea toolArea = ConfigurationManager.Instance.UIConfiguration.LeftToolArea;
            foreach (string tabName in edition.AvailableLeftToolAreaTabs)
            {
                // A tab is shown only when the edition makes it visible and the configuration
                // holds it, so the lookup below only meets configured tabs.
                if (!edition.IsLeftToolAreaTabVisible(tabName) || !toolArea.Items.Contains(tabName))
                {
                    continue;
                }

                UIToolAreaTabItem tab = toolArea.Items[tabName];
                StackPanel groups = new StackPanel();
                foreach (UIToolGroup group in tab.Items)
                {
                    StackPanel tools = new StackPanel();
                    foreach (UIToolItem tool in group.Items)
                    {
                        // A tool without a header shows its key; its data context is the tool's
                        // own instance.
                        tools.Children.Add(new TextBlock { Text = tool.Header ?? tool.Key, DataContext = tool.DataContextInstance });
                    }

                    groups.Children.Add(new Expander { Header = group.Header ?? group.Name, Content = tools, IsExpanded = true });
                }

                // Each configured tab becomes one scrollable tab holding an expanded Expander per
                // tool group; a missing tab header falls back to the tab name.
                this.leftToolArea.Items.Add(new TabItem { Header = tab.Header ?? tabName, Content = new ScrollViewer { Content = groups } });
            }
        }

        private void AddDocumentTab(DocumentContainer container)
        {
            // A container without a document gets a tab with no header and no Tag.
            TabItem tab = new TabItem { Header = container.Document == null ? null : container.Document.Name, Tag = container.Document };
            ViewInfo view = container.ViewInfos.CurrentItem;
            tab.Content = view == null ? null : view.Viewer;
            // The tab stored as the container's Content is the link that removal and selection use
            // to find the container again by reference.
            container.Content = tab;
            this.documentContainerArea.Items.Add(tab);
        }

        /// <summary>
        /// A Replace event carries both lists, so its old tabs go before the new ones come in; a
        /// Reset event carries neither, so no tab changes.
        /// </summary>
        private void OnDocumentContainersChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
            {
                foreach (DocumentContainer container in e.OldItems)
                {
                    this.documentContainerArea.Items.Remove(container.Content);
                }
            }

            if (e.NewItems != null)
            {
                foreach (DocumentContainer container in e.NewItems)
                {
                    this.AddDocumentTab(container);
                }
            }
        }

        private void OnDocumentTabSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectionChanged bubbles up from selectors inside the tab contents, so only changes
            // raised by the document tab control itself count.
            if (e.Source != this.documentContainerArea)
            {
                return;
            }

            TabItem selected = this.documentContainerArea.SelectedItem as TabItem;
            // When no container owns the selected tab, the current container stays as it was.
            foreach (DocumentContainer container in DocumentContainerArea.Instance.AllDocumentContainer)
            {
                if (container.Content == selected)
                {
                    DocumentContainerArea.Instance.CurrentDocumentContainer = container;
                    return;
                }
            }
        }
    }
}
