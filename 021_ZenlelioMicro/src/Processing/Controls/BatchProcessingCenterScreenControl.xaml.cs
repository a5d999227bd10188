/*
 * Lets the batch processing list accept drags from two sources: documents dragged out of open
 * document views, which arrive as a DragInfo in the DocumentControl data format, and files dragged
 * from the shell, which arrive as FileDrop paths. DragOver decides whether the cursor shows that a
 * drop is allowed. Drop turns every dropped item into a file name and passes each one, in its own
 * call, to the BatchProcessingViewModel, which must be the DataContext or the casts throw. All
 * four drag handlers mark their events as handled.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Zenlelio.Micro.Application;
using Zenlelio.Micro.CoreControls;
using CyriTix;
using Zenlelio.Micro.Processing.Reflection;
using Zenlelio.Micro.Processing.ViewModels;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.GUI.Controls;
using Zenlelio.Micro.Document;
using DocumentContainer = Zenlelio.Micro.Application.DocumentContainer;

namespace Zenlelio.Micro.Processing.Controls
{
    /// <summary>
    /// The CenterScreenControl for the batch processing mode
    /// </summary>
    public partial class BatchProcessingCenterScreenControl : ExtendedUserControl
    {
        #region State Management


        /// <summary>
        /// Initializes a new instance of the <see cref="BatchProcessingCenterScreenControl"/> class.
        /// </summary>
        public BatchProcessingCenterScreenControl()
        {
            InitializeComponent();
        }
        #endregion

        #region Events
        /// <summary>
        /// Handles the Drop event of the BatchItemListView control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.DragEventArgs"/> instance containing the event data.</param>
        private void BatchItemListViewDrop(object sender, DragEventArgs e)
        {
            // If Items were dropped in the list. Handle this here;
            DragInfo draginfo;
            string[] sfileNames;
            // Documents from the application's own views arrive as containers in
            // DragInfo.DropItem, and each container adds its document's FileName.
            if ((draginfo = e.Data.GetData(DocumentControl.DataFormat.Name) as DragInfo) != null)
                foreach (DocumentContainer container in (IEnumerable)draginfo.DropItem)
                    ((BatchProcessingViewModel)this.DataContext).AddBatchProcessingItems(new string[] { container.Document.FileName });

            // The two formats are checked independently, so a drop that carries both adds the
            // document file names first and then the shell paths.
            if ((sfileNames = e.Data.GetData(DataFormats.FileDrop) as string[]) != null)
                foreach (string sFileName in sfileNames)
                    ((BatchProcessingViewModel)this.DataContext).AddBatchProcessingItems(new string[] { sFileName });

            // Marking the event handled stops handlers further along the routed event's path from
            // processing the same drop again.
            e.Handled = true;
        }

        /// <summary>
        /// Handles the DragOver event of the BatchItemListView control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.DragEventArgs"/> instance containing the event data.</param>
        private void BatchItemListViewDragOver(object sender, DragEventArgs e)
        {
            string[] dataTypes = e.Data.GetFormats();
            // Shell file drops are accepted outright, and the document format is inspected only
            // when no FileDrop is present.
            bool bOk = dataTypes.Contains(DataFormats.FileDrop);
            if (!bOk && dataTypes.Contains(DocumentControl.DataFormat.Name))
            {
                // if one of the dragged document is loaded -> accept
                bool containerOk = false;
                DragInfo draginfo;
                if ((draginfo = e.Data.GetData(DocumentControl.DataFormat.Name) as DragInfo) != null)
                    foreach (DocumentContainer container in (IEnumerable)draginfo.DropItem)
                        containerOk = containerOk || !container.Document.IsNotLoaded && !container.Document.IsJobInProgress;

                bOk = containerOk;
            }

            // When nothing acceptable is dragged and the list view does not allow internal drops,
            // the effect is forced to None. If internal drops are allowed, Effects keeps the value
            // it already had. The sender must be an ExtendedListView or the cast throws.
            if (bOk)
                e.Effects = DragDropEffects.Move | DragDropEffects.Scroll;

            else if (!((ExtendedListView)sender).AllowInternalDrop)
                e.Effects = DragDropEffects.None;

            e.Handled = true;
        }


        /// <summary>
        /// Handles the DragEnter event of the BatchItemListView control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.DragEventArgs"/> instance containing the event data.</param>
        private void BatchItemListViewDragEnter(object sender, DragEventArgs e) { e.Handled = true; }


        /// <summary>
        /// Handles the DragLeave event of the BatchItemListView control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.DragEventArgs"/> instance containing the event data.</param>
        private void BatchItemListViewDragLeave(object sender, DragEventArgs e) { e.Handled = true; }
        #endregion
    }
}
