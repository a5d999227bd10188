/*
 * Hosts the topography view layout and keeps its ImageTopoViewModel's activation in step with the
 * control. The viewer is activated when the control loads or becomes visible, and deactivated when
 * it is hidden. A newly assigned viewer is set to match the current visibility.
 */
using System.Windows;
using System.Windows.Controls;

using Zenlelio.Micro;
using Zenlelio.Micro.CoreControls;
using CyriTix.ViewModels;
using Zenlelio.Micro.Reflection;


namespace CyriTix.Controls
{
  /// <summary>
  /// Interaction logic for ImageTopoViewControl.xaml
  /// </summary>

    [ViewControl(nameof(ImageTopoViewModel), typeof(ImageTopoViewModel))]
    public partial class ImageTopoViewControl : ViewControl
    {
        public ImageTopoViewControl() : this(null)
        {}
        
        public ImageTopoViewControl(ImageTopoViewModel viewer) : base(viewer)
        {
            InitializeComponent();
        }
    
        private ImageTopoViewModel InternalViewer
        {
            get { return Viewer as ImageTopoViewModel; }
        }
    
    
       /// <summary>
       /// Acts only on the new viewer, matching its active state to IsVisible at the moment of the
       /// change.
       /// </summary>
       protected override void OnViewerChanged(ViewerBase oldViewer, ViewerBase newViewer)
       {
           base.OnViewerChanged(oldViewer, newViewer);
    
            if(IsVisible)
            {
                InternalViewer.Activate();
            }
            else
            { 
                InternalViewer.Deactivate();
            }
       } // OnViewerChanged()
    
       private void OnLoaded(object sender, RoutedEventArgs eventArgs)
       {
            // Activates on Loaded without checking IsVisible; OnIsVisibleChanged brings it back in
            // line once visibility changes. Without a viewer there is nothing to do.
            if (InternalViewer == null) return;

            InternalViewer.Activate();
       }
       // OnLoaded()
    
     
       private void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs eventArgs)
       { 
            if (InternalViewer == null) return;

            if(IsVisible)
            {
                InternalViewer.Activate();
            }
            else
            { 
                InternalViewer.Deactivate();
            }
       } // OnIsVisibleChanged()
   }
}
