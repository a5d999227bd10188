/*
 * Hosts the 2.5D surface view and connects its toolbar to the view model. On construction it
 * checks the crossing toggle; each assigned view model and its series setting are subscribed to,
 * and the replaced one is left. A
 * "CreateImage2_5dViewImage" notification then opens a save dialog and exports View3dRuler as a
 * bitmap or an XPS page. A "Zoom" notification rescrolls the scroll viewer around an anchor point,
 * and an applied series setting passes View3dRuler to GetSeriesBitmapSources. Each of these
 * captures zeroes the element's margin, re-runs layout and restores the 5,0,0,5 margin afterwards,
 * while loading, visibility changes and viewer swaps activate or deactivate the view model.
 */
using Zenlelio.Micro;
using System;
using System.ComponentModel;
using System.IO;
using System.IO.Packaging;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Zenlelio.Micro.CoreControls;
using CyriTix.View;
using Zenlelio.Micro.Utilities;
using Microsoft.Win32;

namespace CyriTix.Controls
{   
    using CyriTix.ViewModels;
    using Zenlelio.Micro.Reflection;
    using System.Windows.Xps;
    using System.Windows.Xps.Packaging;
    

    /// <summary>
    /// Interaction logic for Image2_5dViewControl.xaml
    /// </summary>
    [ViewControl("Image2_5dViewModel", typeof(Image2_5dViewModel))]
    public partial class Image2_5dViewControl : ViewControl
    {
        /// <summary>
        /// Mode codes are shared with View3dRuler.IsSelectedMode, which receives the same integer.
        /// Cancel (0) unchecks every toggle, and neither OnSelectModeClicked nor the constructor
        /// selects it.
        /// </summary>
        private const int SelectModeCancel = 0;
        private const int SelectModeCrossing = 1;
        private const int SelectModeZoom = 2;
        private const int SelectModePan = 3;

        /// <summary>
        /// Assigned once at construction and only read through PixelPositionInfo.
        /// </summary>
        private PixelPositionInfo pixelPositionInfo = new PixelPositionInfo();
        /// <summary>
        /// Zoom factor applied at the last "Zoom" notification, starting at 1. The rescroll math
        /// needs the old factor to recover the anchor point before it switches to the new one.
        /// </summary>
        private double previousZoom = 1; 

        /// <summary>
        /// Default constructur
        /// </summary> 
        public Image2_5dViewControl() : this(null)
        {
        }

        /// <summary>
        /// Constructur
        /// </summary>
        /// <param name="viewer">The Image2_5dViewModel</param>
        public Image2_5dViewControl(Image2_5dViewModel viewer) : base(viewer)
        {
            // InitializeComponent must run first, because SetSelectMode and the handlers use the
            // Cross, Zoom, Pan and View3dRuler elements it creates.
            this.InitializeComponent();
            // The control starts in crossing mode with only the Cross toggle checked.
            this.SetSelectMode(SelectModeCrossing);
            
            // The base constructor's viewer reaches OnViewerChanged, which subscribes to it.
        }

        /// <summary>
        /// Gets the pixel position info
        /// </summary>
        public PixelPositionInfo PixelPositionInfo
        {
            get
            {
                return this.pixelPositionInfo;
            }
        }

        private Image2_5dViewModel InternalViewer
        {
            // Null whenever the assigned viewer is not an Image2_5dViewModel.
            get { return this.Viewer as Image2_5dViewModel; }
        }

        /// <summary>
        /// Called when [viewer changed].
        /// </summary>
        /// <param name="oldViewer">The old viewer.</param>
        /// <param name="newViewer">The new viewer.</param>
        protected override void OnViewerChanged(ViewerBase oldViewer, ViewerBase newViewer)
        {
            base.OnViewerChanged(oldViewer, newViewer);

            // Series-setting changes drive the capture in Image2_5dSeriesSetting_PropertyChanged.
            // View-model changes carry both the export request and zoom updates.
            Image2_5dViewModel oldModel = oldViewer as Image2_5dViewModel;
            if (oldModel != null)
            {
                oldModel.Image2_5dSeriesSetting.PropertyChanged -= this.Image2_5dSeriesSetting_PropertyChanged;
                oldModel.PropertyChanged -= this.Image2_5dView_PropertyChanged;
            }

            Image2_5dViewModel newModel = newViewer as Image2_5dViewModel;
            if (newModel != null)
            {
                newModel.Image2_5dSeriesSetting.PropertyChanged -= this.Image2_5dSeriesSetting_PropertyChanged;
                newModel.PropertyChanged -= this.Image2_5dView_PropertyChanged;
                newModel.Image2_5dSeriesSetting.PropertyChanged += this.Image2_5dSeriesSetting_PropertyChanged;
                newModel.PropertyChanged += this.Image2_5dView_PropertyChanged;
            }

            // The newly assigned viewer takes over the control's current visibility, so a viewer
            // swapped in while the control is hidden stays deactivated.
            if (this.IsVisible)
                this.InternalViewer.Activate();
            else
                this.InternalViewer.Deactivate();
        }

        /// <summary>
        /// Called when [is visible changed].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The instance containing the event data.</param>
        private void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Hiding the control deactivates the viewer, and showing it activates the viewer
            // again. Without a viewer there is nothing to do.
            if (this.InternalViewer == null)
                return;

            if (this.IsVisible)
                this.InternalViewer.Activate();
            else
                this.InternalViewer.Deactivate();
        }

        /// <summary>
        /// Called when [select mode clicked].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The instance containing the event data.</param>
        private void OnSelectModeClicked(object sender, RoutedEventArgs e)
        {
            // The sender is matched against the three toggles by reference. Any other sender
            // leaves the mode unchanged.
            if(sender.Equals(this.Cross))
            {
                this.SetSelectMode(SelectModeCrossing);
            }
            else if(sender.Equals(this.Zoom))
            {
                this.SetSelectMode(SelectModeZoom);
            }
            else if(sender.Equals(this.Pan))
            {
                this.SetSelectMode(SelectModePan);
            }
        }

        /// <summary>
        /// Sets the select mode.
        /// </summary>
        /// <param name="mode">The mode.</param>
        private void SetSelectMode(int mode)
        {
            // Each case checks exactly one toggle (or none for cancel) and forwards the same code
            // to the ruler. An unknown code changes nothing.
            switch(mode)
            {
               case SelectModeCancel:
                    {
                       this.Cross.IsChecked = false;
                       this.Zoom.IsChecked = false;
                       this.Pan.IsChecked = false;
                       this.View3dRuler.IsSelectedMode = SelectModeCancel;
                    }
                     break;
               case SelectModeCrossing:
                    {
                       this.Cross.IsChecked = true;
                       this.Zoom.IsChecked = false;
                       this.Pan.IsChecked = false;
                       this.View3dRuler.IsSelectedMode = SelectModeCrossing;
                    }
                     break;
               case SelectModeZoom:
                    {
                       this.Cross.IsChecked = false;
                       this.Zoom.IsChecked = true;
                       this.Pan.IsChecked = false;
                       this.View3dRuler.IsSelectedMode = SelectModeZoom;
                    }
                     break;
               case SelectModePan:
                    {
                       this.Cross.IsChecked = false;
                       this.Zoom.IsChecked = false;
                       this.Pan.IsChecked = true;
                       this.View3dRuler.IsSelectedMode = SelectModePan;
                }
                     break;
                default:
                     break;

            }
        }

        /// <summary>
        /// Called when [loaded].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The instance containing the event data.</param>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Activates on load regardless of IsVisible. Later visibility changes adjust it
            // through OnIsVisibleChanged.
            this.InternalViewer.Activate();
        }

        private void Image2_5dView_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // This property name acts as an export request rather than a value change. The
            // dialog's filters list the five formats that the switch below accepts.
            if (e.PropertyName == "CreateImage2_5dViewImage")
            {
                SaveFileDialog myDialog = new SaveFileDialog();
                CommonFileDialogFilterCollection filters = new CommonFileDialogFilterCollection();
                filters.Add(new CommonFileDialogFilter("Windows Bitmap", "*.bmp"));
                filters.Add(new CommonFileDialogFilter("JPEG files", "*.jpg"));
                filters.Add(new CommonFileDialogFilter("Tagged Image Files", "*.tif"));
                filters.Add(new CommonFileDialogFilter("Portable Network Graphics", "*.png"));
                filters.Add(new CommonFileDialogFilter("XML Paper Specification", "*.xps"));
                myDialog.Filter = filters.ToString();
                myDialog.FilterIndex = 0;

                // The save runs only when the dialog returns true, so cancelling writes no file.
                if (myDialog.ShowDialog(System.Windows.Application.Current.MainWindow, "ImagePath") == true)
                {
                    string fileName = myDialog.FileName;
                    // DirectoryInfo is used only to read the extension, with its dot, from the
                    // chosen path; for example "view.png" gives ".png".
                    DirectoryInfo di = new DirectoryInfo(fileName);
                    string extension = di.Extension;

                    bool isXPS = false;

                    // Extensions are compared ignoring case, so ".PNG" is exported as well; any
                    // other extension returns without writing a file.
                    switch (extension.ToLowerInvariant())
                    {
                        case ".bmp":
                        case ".jpg":
                        case ".tif":
                        case ".png":
                            break;
                        case ".xps":
                            isXPS = true;
                            break;
                        default:
                            return;
                    }

                    if (!isXPS)
                    {
                        SaveImage2_5dViewImage(fileName);
                    }
                    else
                    {
                        SaveImage2_5dViewToXPS(fileName);
                    }
                }
            }
            else if (e.PropertyName.Equals("Zoom"))
            {
                // Negative factors are clamped to 0.01 before use.
                double zoom = this.InternalViewer.Zoom;
                zoom = zoom < 0 ? 0.01 : zoom;
                // Example: with ruler width 800 and previousZoom 2, this gives 800 / 2 / 2 / 2 =
                // 100.
                double viewPortWidth = this.View3dRuler.Width / previousZoom / 2 / previousZoom;
                double viewPortHeight = this.View3dRuler.Height / previousZoom / 2 / previousZoom;

                // Anchor in unscaled coordinates, taken from the old offset: horizontal offset 400
                // at previousZoom 2 gives 400 / 2 + 100 = 300.
                double left = (scrollViewer.HorizontalOffset / previousZoom) + viewPortWidth;
                double top = (scrollViewer.VerticalOffset / previousZoom) + viewPortHeight;

                // The half-extent shrinks as zoom grows: 100 * 2 / 4 = 50 for a new zoom of 4.
                double newViewPortWidth = viewPortWidth * previousZoom / zoom;
                double newViewPortHeight = viewPortHeight * previousZoom / zoom;
                
                // Places the anchor at the new half-extent from the edge, in scaled coordinates:
                // (300 - 50) * 4 = 1000.
                double horizontalOffset = (left - newViewPortWidth) * zoom;
                double verticalOffset = (top - newViewPortHeight) * zoom;

                this.scrollViewer.ScrollToHorizontalOffset(horizontalOffset);
                this.scrollViewer.ScrollToVerticalOffset(verticalOffset);

                // Updated only after both offsets are computed, because every formula above needs
                // the old factor.
                previousZoom = zoom;
            }
        }

        private void Image2_5dSeriesSetting_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {

            // Reacts only when Apply is reported and is currently true, so resetting Apply to
            // false does not capture again.
            if (e.PropertyName == "Apply" && this.InternalViewer.Image2_5dSeriesSetting.Apply)
            {
                // A zero margin and a fresh layout pass at the current render size place the
                // element at its origin for GetSeriesBitmapSources. The 5,0,0,5 margin is restored
                // only after that call returns.
                View3dRuler.Margin = new Thickness(0);
                View3dRuler.Measure(View3dRuler.RenderSize);
                View3dRuler.Arrange(new Rect(View3dRuler.RenderSize)); 
                this.InternalViewer.GetSeriesBitmapSources(View3dRuler);
                View3dRuler.Margin = new Thickness(5, 0, 0, 5);
            }
        }

        private void SaveImage2_5dViewImage(string fileName)
        {
            View3dRuler.Margin = new Thickness(0);
            View3dRuler.Measure(View3dRuler.RenderSize);
            View3dRuler.Arrange(new Rect(View3dRuler.RenderSize)); 
            // The pixel size comes from ActualWidth and ActualHeight truncated to integers; for
            // example, 640.7 becomes 640.
            RenderTargetBitmap rtb = new RenderTargetBitmap((int)View3dRuler.ActualWidth, (int)View3dRuler.ActualHeight, 0, 0, System.Windows.Media.PixelFormats.Default);
            rtb.Render(View3dRuler);
            ImageDocument document = new ImageDocument();
            document.InitializeFromBitmapSource(rtb);
            // The switch in Image2_5dView_PropertyChanged has already limited the path to .bmp,
            // .jpg, .tif or .png.
            document.SaveAs(fileName);
            // Releases the rendered content once the document has been saved.
            rtb.Clear();

            View3dRuler.Margin = new Thickness(5, 0, 0, 5);

        }

        private void SaveImage2_5dViewToXPS(string fileName)
        {
            // Uses the same margin and layout preparation as the bitmap export, so both formats
            // capture the element at its origin.
            View3dRuler.Margin = new Thickness(0);
            View3dRuler.Measure(View3dRuler.RenderSize);
            View3dRuler.Arrange(new Rect(View3dRuler.RenderSize)); 

            // FileMode.Create overwrites any existing file at the path.
            Package package = System.IO.Packaging.Package.Open(fileName, System.IO.FileMode.Create);

            XpsDocument doc = new XpsDocument(package);
            XpsDocumentWriter writer = XpsDocument.CreateXpsDocumentWriter(doc);

            // The ruler element is written as a single fixed page.
            writer.Write(View3dRuler);

            // The XPS document is closed before its package, so its parts are flushed into the
            // package before the file is finalized.
            doc.Close();
            package.Close();
            
            View3dRuler.Margin = new Thickness(5, 0, 0, 5);
        }
    }
}
