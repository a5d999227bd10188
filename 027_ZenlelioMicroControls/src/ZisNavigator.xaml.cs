/*
 * Shows a bitmap with a movable, resizable frame rectangle on top and links that rectangle to a
 * FrameRect given in FrameSize coordinates. The bitmap comes from Data, which is bound to the
 * DataContext. Changes to Data, ImageSource or FrameSize run Refresh, while FrameRect changes and
 * control resizes run RefreshVisuals, which fits the canvas into the control and places the
 * rectangle from FrameRect. When the adorners move or resize the rectangle, UpdateFrameRect
 * converts its canvas position back to FrameSize units and writes FrameRect, which in turn
 * repositions the rectangle.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using static Zenlelio.Micro.Controls.Util.Adorners;

namespace Zenlelio.Micro.Controls
{
    /// <summary>
    /// Interaction logic for ZisNavigator.xaml
    /// </summary>
    public partial class ZisNavigator : ContentControl
    {
        public static readonly DependencyProperty DataProperty = DependencyProperty.Register("Data", typeof(object), typeof(ZisNavigator), new UIPropertyMetadata(null, new PropertyChangedCallback(Data_Changed)));
        public static readonly DependencyProperty FrameRectProperty = DependencyProperty.Register("FrameRect", typeof(Rect), typeof(ZisNavigator), new UIPropertyMetadata(new Rect(0,0,0,0), new PropertyChangedCallback(FrameRect_Changed)));
        public static readonly DependencyProperty FrameSizeProperty = DependencyProperty.Register("FrameSize", typeof(Size), typeof(ZisNavigator), new UIPropertyMetadata(new Size(0, 0), new PropertyChangedCallback(FrameSize_Changed)));
        /// <summary>
        /// Shares Data_Changed, so a new ImageSource triggers Refresh, which loads the image from
        /// Data rather than from this property.
        /// </summary>
        public static readonly DependencyProperty ImageSourceProperty = DependencyProperty.Register("ImageSource", typeof(ImageSource), typeof(ZisNavigator), new UIPropertyMetadata(null, new PropertyChangedCallback(Data_Changed)));       

        /// <summary>
        /// The adorner fields are filled in OnLoaded; until then adornerLayer is null and each
        /// visibility update skips it.
        /// </summary>
        private BitmapSource bitmapSource;
        private AdornerLayer adornerLayer;
        private MovingAdorner movingAdorner;
        private ResizingAdorner resizingAdorner;
        
        /// <summary>
        /// Konstruktor
        /// </summary>
        public ZisNavigator()
        {
            InitializeComponent();

            // A Binding with no path binds Data to the DataContext itself, so a new DataContext
            // reaches Data_Changed.
            BindingOperations.SetBinding(this, DataProperty, new Binding());
            // Resizing refits the canvas and frame without reloading the image.
            this.SizeChanged += new SizeChangedEventHandler(ZisNavigator_SizeChanged);
            this.IsVisibleChanged += new DependencyPropertyChangedEventHandler(ZisNavigator_IsVisibleChanged);
        }
        
        void ZisNavigator_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (adornerLayer != null)
            {
                // The adorners draw in a separate layer and do not follow this control's
                // visibility on their own, so it is applied to the layer as well.
                adornerLayer.Visibility = (IsVisible && FrameSize.Width > 0 && FrameSize.Height > 0) ? System.Windows.Visibility.Visible : System.Windows.Visibility.Hidden;
            }
        }

        void ZisNavigator_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            RefreshVisuals();
        }

        public object Data
        {
            get
            {
                return GetValue(DataProperty);
            }
            set
            {
                SetValue(DataProperty, value);
            }
        }
        static void Data_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ZisNavigator cmp = d as ZisNavigator;
            cmp.Refresh(); // full refresh
        }
        public Rect FrameRect
        {
            get
            {
                return (Rect)GetValue(FrameRectProperty);
            }
            set
            {
                SetValue(FrameRectProperty, value);
            }
        }
        static void FrameRect_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ZisNavigator cmp = d as ZisNavigator;
            cmp.RefreshVisuals();
        }
        public Size FrameSize
        {
            get
            {
                return (Size)GetValue(FrameSizeProperty);
            }
            set
            {
                SetValue(FrameSizeProperty, value);
            }
        }
        static void FrameSize_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ZisNavigator cmp = d as ZisNavigator;
            cmp.Refresh(); // full refresh
        }
        public ImageSource ImageSource
        {
            get
            {
                return (ImageSource)GetValue(ImageSourceProperty);
            }
            set
            {
                SetValue(ImageSourceProperty, value);
            }
        }
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // On a repeated load, the old adorners and their handlers are removed first, so a
            // second set is not stacked on the layer.
            if (adornerLayer != null && movingAdorner != null)
            {
                adornerLayer.Remove(movingAdorner);
                adornerLayer.Remove(resizingAdorner);
                movingAdorner.PositionChanged -= movingAdorner_PositionChanged;
                resizingAdorner.SizeChanged -= resizingAdorner_SizeChanged;
            }
            // GetAdornerLayer returns null when no adorner layer is above the image, and then no
            // adorners are created.
            adornerLayer = AdornerLayer.GetAdornerLayer(image);
            if (adornerLayer != null)
            {
                movingAdorner = new MovingAdorner(rectangleMain);
                resizingAdorner = new ResizingAdorner(rectangleMain);
                adornerLayer.Add(movingAdorner);
                adornerLayer.Add(resizingAdorner);

                movingAdorner.PositionChanged += new EventHandler(movingAdorner_PositionChanged);
                resizingAdorner.SizeChanged += new EventHandler(resizingAdorner_SizeChanged);
            }
            RefreshVisuals();
        }
        private void resizingAdorner_SizeChanged(object sender, EventArgs e)
        {
            UpdateFrameRect();
        }
        private void movingAdorner_PositionChanged(object sender, EventArgs e)
        {
            UpdateFrameRect();
        }
        private void Refresh()
        {
            // Hides the rectangle and adorners first; the RefreshVisuals call at the end shows
            // them again only for a positive FrameSize. When Data is not a BitmapSource, the image
            // keeps its previous source.
            bitmapSource = null;
            rectangleMain.Visibility = System.Windows.Visibility.Hidden;
            if (adornerLayer != null)
            {
                adornerLayer.Visibility = System.Windows.Visibility.Hidden;
            }
            bitmapSource = Data as BitmapSource;
            if (bitmapSource != null)
            {
               image.Source = bitmapSource;
            }           
            RefreshVisuals();
        }
        private void UpdateFrameRect()
        {
            // Double.Equals treats NaN as equal to NaN, unlike ==, so this detects a canvas whose
            // Width or Height has not been set.
            if (imageCanvas.Width.Equals(double.NaN) || imageCanvas.Height.Equals(double.NaN))
            {
                // not ready
                return;
            }
            Rect rect = new Rect();
            double x = Canvas.GetLeft(rectangleMain);
            double y = Canvas.GetTop(rectangleMain);
            // Canvas.GetLeft and GetTop return NaN for an unset position, which is taken here as
            // 0.
            if (x.Equals(double.NaN))
            {
                x = 0;
            }
            if (y.Equals(double.NaN))
            {
                y = 0;
            }
            // Scales canvas units to frame units. A 200 by 100 canvas for a 1000 by 500 frame
            // gives 5, so a rectangle at left 20 with width 40 becomes X 100 and width 200. A 0 /
            // 0 division yields NaN, which is reset to 0.
            double scalex = FrameSize.Width / imageCanvas.Width;
            double scaley = FrameSize.Height / imageCanvas.Height;
            if (scalex.Equals(double.NaN))
            {
                scalex = 0;
            }
            if (scaley.Equals(double.NaN))
            {
                scaley = 0;
            }
            rect.X =  x * scalex;
            rect.Y = y * scaley;
            rect.Width = rectangleMain.ActualWidth * scalex;
            rect.Height = rectangleMain.ActualHeight * scaley;
            // Setting FrameRect runs FrameRect_Changed and then RefreshVisuals, which repositions
            // the rectangle from the value just computed.
            FrameRect = rect;
        }
        private void RefreshVisuals()
        {
            // The rectangle and adorners are shown only when FrameSize has a positive width and
            // height. The scaling at the end divides by FrameSize and runs only in that case.
            Visibility vis = System.Windows.Visibility.Hidden;
            if (FrameSize.Height > 0 && FrameSize.Width > 0)
            {
                vis = System.Windows.Visibility.Visible;
            }
            rectangleMain.Visibility = vis;
            if (adornerLayer != null)
            {
                adornerLayer.Visibility = vis;
            }
            // Before the first layout the control has no size, so the image and canvas are left
            // unsized.
            if (ActualWidth == 0 || ActualHeight == 0)
            {
                return;
            }
            image.Width = ActualWidth;
            image.Height = ActualHeight;
            double w = 0.0;
            double h = 0.0;
            // Fits the frame area into the control along the side that limits it. For example FrameSize
            // 1000 by 500 in a 200 by 200 control gives a 200 by 100 canvas.
            if (FrameSize.Width * ActualHeight > FrameSize.Height * ActualWidth)
            {
                w = ActualWidth;
                h = FrameSize.Height * (ActualWidth / FrameSize.Width);                
            }
            else
            {
                w = FrameSize.Width * (ActualHeight / FrameSize.Height);                
                h = ActualHeight;
            }
            imageCanvas.Width = w;
            imageCanvas.Height = h;
            // Centres the canvas in the control: a 200 by 100 canvas in a 200 by 200 control sits
            // at top 50.
            Canvas.SetLeft(imageCanvas, (ActualWidth - imageCanvas.Width) / 2);
            Canvas.SetTop(imageCanvas, (ActualHeight - imageCanvas.Height) / 2);

            if (vis == System.Windows.Visibility.Visible)
            {
                // Inverse of UpdateFrameRect's scaling: frame units times canvas size over
                // FrameSize give canvas units, so X 100 on a scale of 5 puts the rectangle at left
                // 20.
                Canvas.SetLeft(rectangleMain, FrameRect.Left * (imageCanvas.Width / FrameSize.Width));
                Canvas.SetTop(rectangleMain, FrameRect.Top * (imageCanvas.Height / FrameSize.Height));
                rectangleMain.Width = FrameRect.Width * (imageCanvas.Width / FrameSize.Width);
                rectangleMain.Height = FrameRect.Height * (imageCanvas.Height / FrameSize.Height);
            }
        }
    }
}
