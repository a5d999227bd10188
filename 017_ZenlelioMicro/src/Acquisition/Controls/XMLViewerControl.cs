/*
 * Shows an XML document as a tree: one tree item per element, headed by the element's name and
 * attributes, with its text content as a leaf. Assigning a new document rebuilds the tree, with
 * only the root item expanded; null shows an empty tree.
 */
using System.Text;
using System.Windows.Controls;
using System.Xml;

namespace Zenlelio.Micro.Acquisition.Controls
{
    public class XMLViewerControl : UserControl
    {
        private readonly TreeView treeView = new TreeView();
        private XmlDocument document;

        public XMLViewerControl()
        {
            this.Content = this.treeView;
        }

        /// <summary>
        /// Gets or sets the document shown; setting it rebuilds the tree.
        /// </summary>
        public XmlDocument xmlDocument
        {
            get
            {
                return this.document;
            }

            set
            {
                this.document = value;
                this.treeView.Items.Clear();
                if (value != null && value.DocumentElement != null)
                {
                    TreeViewItem root = CreateItem(value.DocumentElement);
                    root.IsExpanded = true;
                    this.treeView.Items.Add(root);
                }
            }
        }

        private static TreeViewItem CreateItem(XmlElement element)
        {
            StringBuilder header = new StringBuilder(element.Name);
            foreach (XmlAttribute attribute in element.Attributes)
            {
                header.AppendFormat(" {0}=\"{1}\"", attribute.Name, attribute.Value);
            }

            TreeViewItem item = new TreeViewItem { Header = header.ToString() };
            foreach (XmlNode child in element.ChildNodes)
            {
                XmlElement childElement = child as XmlElement;
                if (childElement != null)
                {
                    item.Items.Add(CreateItem(childElement));
                }
                else if (child.NodeType == XmlNodeType.Text || child.NodeType == XmlNodeType.CDATA)
                {
                    item.Items.Add(new TreeViewItem { Header = child.Value });
                }
            }

            return item;
        }
    }
}
