/*
 * Passes selection changes in the region-class tree to the ImageAnalysisSetting of the
 * ImageAnalysis2dView found in DataContext. Clearing the selection records the previously selected
 * class name and raises the old-selection event. Selecting an item raises the selection event.
 */
using System;
using System.Windows;
using System.Windows.Controls;


using Zenlelio.Micro.Analyzing;

using Zenlelio.Micro.CoreControls;



namespace Zenlelio.Micro.Analyzing.Controls
{
    public partial class ImageAnalysisSetting1Control : ExtendedUserControl
    {
        /// <summary>
        /// Set while the handler raises events, so a selection change caused by a listener returns
        /// at once instead of recursing.
        /// </summary>
        private bool preventReentry;

        #region Construction

        public ImageAnalysisSetting1Control()
        {
            // Required to initialize variables
            InitializeComponent();
        }

        #endregion

        private void regionClassTreeView1_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            ImageAnalysis2dView image1 = this.DataContext as ImageAnalysis2dView;
            if (image1 == null)
            {
                return;
            }

            if (image1.ImageAnalysisSetting == null)
            {
                return;
            }


            // Checked after the context checks, so those early returns never touch the flag.
            if (this.preventReentry)
            {
                return;
            }

            this.preventReentry = true;

         
            
            if (e.NewValue == null)
            {

                // The name is stored before the event is raised so listeners can read
                // OldSelectedRegionClassName; if the old item is not a RegionClass, nothing is
                // raised.
                Zenlelio.Micro.Analyzing.Regions.RegionClass regionClassOld = e.OldValue as Zenlelio.Micro.Analyzing.Regions.RegionClass;
                if (regionClassOld != null)
                {
                    image1.ImageAnalysisSetting.OldSelectedRegionClassName = regionClassOld.Name;
                    image1.ImageAnalysisSetting.RaiseOldSelectedRegionClassChanged();
                }

                this.preventReentry = false;
                return;
            }
       
            // The event carries no item; only the notification is raised.
            image1.ImageAnalysisSetting.RaiseSelectedRegionClassChanged();

            this.preventReentry = false;
            return;
        }

        /// <summary>
        /// Left empty; the XAML names this handler, so it must exist.
        /// </summary>
        private void regionClassTreeView1_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
        }

        /// <summary>
        /// Left empty; the popup in the item template names this handler, so it must exist.
        /// </summary>
        private void colorPopup_Opened(object sender, EventArgs e)
        {
        }

        

    }
}
