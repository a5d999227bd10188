/*
 * Shows an XML string as a tree in the hosted viewer control, with the window title set
 * separately. The string is parsed into an XmlDocument inside the SetXML setter. The result goes
 * to the control only when parsing succeeds, so a bad string shows a message and leaves the
 * earlier display in place. Both constructors end up with the same parsing rule, since the string
 * constructor goes through that setter.
 */
using System;
using System.Xml;
using Zenlelio.Micro.Controls;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Acquisition.Windows
{
    /// <summary> 
    /// A self contained window to view xml documents in a tree structure. 
    /// </summary> 
    /// <remarks>It is possible to set a new xml document for viewing after initialization of viewer window. 
    /// The expanded nodes of the tree viewer will be reset to root node</remarks>
    [Window("XMLViewer", false)]
    public partial class XMLViewerWindow
    {
        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        public XMLViewerWindow()
        {
            InitializeComponent();
            // Starts the viewer with no document, so nothing is shown until SetXML is assigned.
            ctrlXMLViewer.xmlDocument = null;
        }

        /// <summary> 
        /// This constructor can be used to create a new instance of the window and also assign the value of setXML property in 
        /// the same instruction. 
        /// </summary> 
        /// <param name="xmlString">a well formed xml string</param> 
        public XMLViewerWindow(String xmlString)
        {
            InitializeComponent();
            // InitializeComponent must run first, because the setter writes to ctrlXMLViewer,
            // which exists only once the markup has been loaded.
            SetXML = xmlString;
        }

        #endregion Constructor

        #region Public Properties
        /// <summary> 
        /// This write-only property is meant for assigning the xml string to be viewed on the viewer. 
        /// </summary> 
        public String SetXML
        {
            set
            {
                // A null string is ignored, and the current document stays on screen.
                if (value != null)
                {
                    XmlDocument xmldoc = new XmlDocument();
                    // With no resolver, external references in the text, such as a DTD or external
                    // entities, are not fetched while loading.
                    xmldoc.XmlResolver = null;
                    try
                    {
                        xmldoc.LoadXml(value);
                    }
                    catch (System.Xml.XmlException)
                    {
                        ExtendedMessageBox.Show("The XML is invalid");
                        // Returning here keeps the earlier document in the control instead of
                        // clearing it.
                        return;
                    }

                    ctrlXMLViewer.xmlDocument = xmldoc;
                }
            }
        }

        /// <summary> 
        /// This write-only property is meant for displaying the title of the xmlviewer window. 
        /// </summary> 
        public String SetWindowTitle
        {
            set
            {
                if (value != null)
                {
                    // Example: "scan.xml" gives the title "XML Viewer:   scan.xml"; null leaves
                    // the title unchanged.
                    this.Title = "XML Viewer:   " + value;
                }
            }
        }

        #endregion Public Properties
    }
}
