/*
 * Wraps one ViewInfo of a document and classifies it as a ZenDocumentView from the view's name;
 * the viewer and viewer type are read from the ViewInfo on demand.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using Zenlelio.Micro.Application;
using Zenlelio.Micro.Scripting.Enumerations;

namespace Zenlelio.Micro.Scripting.Core
{
    /// <summary>
    /// Represents one view of a document.
    /// </summary>
    public class ZenViewBase : StandardOleMarshalObject
    {
        #region Members

        internal const string TableViewInfoName = "Table Chart Display";
        internal const string ImageViewInfoNamePrefix = "Image";

        private ZenDocumentView viewType;
        private ViewInfo info;

        #endregion

        /// <summary>
        /// Leaves info null, so Type and Core cannot be read until Info is set.
        /// </summary>
        internal ZenViewBase()
        {
        }

        internal ZenViewBase(ViewInfo info)
        {
            this.info = info;
            this.viewType = ZenDocumentView.Unknown;

            // A view named N maps to the enum member named ImageN when one exists; otherwise only
            // the exact table chart name maps to Table, and everything else stays Unknown.
            if (Enum.IsDefined(typeof(ZenDocumentView), ImageViewInfoNamePrefix + info.Name))
            {
                this.viewType = (ZenDocumentView)Enum.Parse(typeof(ZenDocumentView), ImageViewInfoNamePrefix + info.Name);
            }
            else if (info.Name == TableViewInfoName)
            {
                this.viewType = ZenDocumentView.Table;
            }
        }

        /// <summary>
        /// Get the view type.
        /// </summary>
        public ZenDocumentView ViewType
        {
            get { return this.viewType; }
            internal set { this.viewType = value; }
        }

        internal Type Type
        {
            get { return this.info.ViewerType; }
        }

        /// <summary>
        /// Info is what ZenViews and ZenDocumentViews assign to ViewInfos.CurrentItem to make this
        /// view current.
        /// </summary>
        internal ViewInfo Info
        {
            get { return this.info; }
            set { this.info = value; }
        }

        /// <summary>
        /// Get the underlying viewer.
        /// </summary>
        [ComVisible(false)]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public ViewerBase Core
        {
            get { return this.info.Viewer; }
        }
    }
}
