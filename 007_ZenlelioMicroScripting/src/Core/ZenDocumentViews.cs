/*
 * Gives scripts access to views, working either on the application's current document container or
 * on a given or named document. The active view is read from the container's current ViewInfo and
 * passed through a CreateView request so the scripting provider can supply the wrapper. Setting
 * the active view writes its ViewInfo back as the current item, and the Find methods build a fresh
 * ZenViews on each call.
 */
using System;
using System.Runtime.InteropServices;
using Zenlelio.Micro.Scripting.Enumerations;
using Zenlelio.Micro.Scripting.Core;
using Zenlelio.Micro.Application;

namespace Zenlelio.Micro.Scripting.Core
{
    /// <summary>
    /// Gives access to the views of documents.
    /// </summary>
    public class ZenDocumentViews : StandardOleMarshalObject
    {
        /// <summary>
        /// Get or set the active view.
        /// </summary>
        public ZenViewBase ActiveView
        {
            get
            {
                ViewInfo viewInfo = DocumentContainerArea.Instance.CurrentDocumentContainer.ViewInfos.CurrentItem;
                // A default wrapper is built first and passed in the request. The provider may
                // replace it in AdditionalData slot 1, which is read back with as, so anything
                // other than a ZenViewBase in that slot gives null.
                ZenViewBase resultViewBase = new ZenViewBase(viewInfo);
                InteractiveScriptingRequest request = new InteractiveScriptingRequest(String.Empty, "CreateView", new object[] { viewInfo, resultViewBase });
                InteractiveScriptingProvider.Instance.ProcessRequest(request);
                resultViewBase = request.AdditionalData[1] as ZenViewBase;
                return resultViewBase;
            }
            set
            {
                DocumentContainer container = DocumentContainerArea.Instance.CurrentDocumentContainer;
                if (null != container)
                {
                    // Making a view active means making its ViewInfo the container's current item.
                    container.ViewInfos.CurrentItem = value.Info;
                }
            }
        }

        /// <summary>
        /// Get or set the active view.
        /// </summary>
        public ZenDocumentView ActiveViewType
        {
            get { return this.ActiveView.ViewType; }
            set
            {
                DocumentContainer container = DocumentContainerArea.Instance.CurrentDocumentContainer;
                if (null != container)
                {
                    foreach (ViewInfo viewInfo in container.ViewInfos)
                    {
                        // Uses the same Image prefix mapping as ZenViewBase but only that mapping,
                        // so the table view is never matched here; when several ViewInfos map to
                        // value, the last one becomes current.
                        if (Enum.IsDefined(typeof(ZenDocumentView), "Image" + viewInfo.Name))
                        {
                            ZenDocumentView viewType = (ZenDocumentView)Enum.Parse(typeof(ZenDocumentView), "Image" + viewInfo.Name);
                            if (value == viewType)
                            {
                                container.ViewInfos.CurrentItem = viewInfo;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Finds the views of the specified document.
        /// </summary>
        /// <param name="document"></param>
        /// <returns></returns>
        public ZenViews Find(ZenDocument document)
        {
            // Each call creates a new ZenViews that subscribes to the container's view changes.
            return new ZenViews(document);
        }

        /// <summary>
        /// Finds the active view of the specified document.
        /// </summary>
        /// <param name="document"></param>
        /// <returns></returns>
        public ZenViewBase FindActiveView(ZenDocument document)
        {
            ZenViews views = new ZenViews(document);
            return views.ActiveView;
        }

        /// <summary>
        /// Finds the views of the document with the specified name.
        /// </summary>
        /// <param name="documentName"></param>
        /// <returns></returns>
        public ZenViews Find(string documentName)
        {
            // The document is looked up by name through the application's document list and passed
            // to the ZenViews constructor.
            return new ZenViews(ZenWrapperCore.Instance.Application.Documents.GetByName(documentName));
        }
    }
}
