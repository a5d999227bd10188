/*
 * Carries the two image viewers involved when the shown viewer switches; both references are
 * stored exactly as passed and both properties stay settable, so a handler can read or replace
 * either one.
 */
using System;

namespace Zenlelio.Micro.Processing.ViewModels
{
    /// <summary>
    /// This arg class is used in the ViewerChanged event.
    /// </summary>
    public class ViewerChangedArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Zenlelio.Micro.Processing.ViewModels.ViewerChangedArgs" /> class.
        /// </summary>
        /// <param name="oldViewer">The old viewer.</param>
        /// <param name="newViewer">The new viewer.</param>
        public ViewerChangedArgs(CyriTix.ViewModels.ImageViewModel oldViewer, CyriTix.ViewModels.ImageViewModel newViewer)
        {
            // Neither argument is checked, so either property may hold null and readers must allow
            // for that.
            OldViewer = oldViewer;
            NewViewer = newViewer;
        }

        /// <summary>
        /// Gets or sets the old viewer.
        /// </summary>
        /// <value>The old viewer.</value>
        public CyriTix.ViewModels.ImageViewModel OldViewer { get; set; }
        
        /// <summary>
        /// Gets or sets the new viewer.
        /// </summary>
        /// <value>The new viewer.</value>
        public CyriTix.ViewModels.ImageViewModel NewViewer { get; set; }
    }
}
