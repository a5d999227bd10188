/*
 * A WPF user control that shows a scan area as a cross (spot), a turned segment (line) or a turned
 * rectangle (frame), and keeps two descriptions of it in step. The first is the public dependency
 * properties in value units: offsets, area size, angle and offset limits. The second is the
 * private pixel values: centre, width and height. UpdateStyle goes from values to pixels: it
 * derives the displayed value range, fits the control's Height to it, converts the offsets and
 * size to pixels and places the marker for the current Mode. The Set methods go the other way with
 * pixel input, and CalcReturnValues turns that input back into values while lockUpdateStyle holds
 * off redraws. On left-button release, bound properties are re-read from their binding sources.
 */
namespace Zenlelio.Micro.Controls
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Resources;
    using System.Windows.Shapes;
    using System.Windows.Threading;
    using System.Xml.Schema;
    using System.Xml.Serialization;
    using Zenlelio.Micro.Interface;
    using Zenlelio.Micro.Resources;

    public partial class ZisScanArea : UserControl, IPosition
    {
        /// <summary>
        /// UpdateStyle copies this brush onto border1. Like every property here, a change from any
        /// source, bindings included, runs StyleChanged and so redraws.
        /// </summary>
        public static readonly DependencyProperty BorderBrushProperty = DependencyProperty.Register(
            "BorderBrush",
            typeof(Brush),
            typeof(ZisScanArea),
            new UIPropertyMetadata(new PropertyChangedCallback(ZisScanArea.StyleChanged)));

        /// <summary>
        /// Default 8; used both for border1's corners and for the rounded clip in UpdateClip, so
        /// the content is cut to the same rounding as the border.
        /// </summary>
        public static readonly DependencyProperty CornerRadiusProperty = DependencyProperty.Register(
            "CornerRadius",
            typeof(double),
            typeof(ZisScanArea),
            new UIPropertyMetadata(8.0, new PropertyChangedCallback(ZisScanArea.StyleChanged)));

        public static readonly DependencyProperty ImageMarginProperty = DependencyProperty.Register(
            "ImageMargin",
            typeof(Thickness),
            typeof(ZisScanArea),
            new UIPropertyMetadata(new Thickness(5.0), new PropertyChangedCallback(ZisScanArea.StyleChanged)));

        public static readonly DependencyProperty ImageSourceProperty = DependencyProperty.Register(
            "ImageSource",
            typeof(ImageSource),
            typeof(ZisScanArea),
            new UIPropertyMetadata(new PropertyChangedCallback(ZisScanArea.StyleChanged)));

        /// <summary>
        /// Chooses the marker UpdateStyle shows and the shape it measures: a full AreaWidth by
        /// AreaHeight rectangle for frame, a horizontal segment of AreaWidth for line, a point for
        /// spot; default spot.
        /// </summary>
        public static readonly DependencyProperty ModeProperty = DependencyProperty.Register(
            "Mode",
            typeof(ZisScanAreaMode),
            typeof(ZisScanArea),
            new UIPropertyMetadata(ZisScanAreaMode.spot, new PropertyChangedCallback(ZisScanArea.StyleChanged)));

        /// <summary>
        /// Stored in degrees. UpdateStyle, CalcFramePosition and CalcLinePosition all use its
        /// negation, while SetScanFieldAngle stores the negation of its argument, so a raw angle
        /// passed there reaches the markers with its own sign.
        /// </summary>
        public static readonly DependencyProperty ScanFieldAngleProperty = DependencyProperty.Register(
            "ScanFieldAngle",
            typeof(double),
            typeof(ZisScanArea),
            new UIPropertyMetadata(0.0, new PropertyChangedCallback(ZisScanArea.StyleChanged)));

        /// <summary>
        /// Registered under the name OffsetXMin: the lower limit CalcReturnValues clamps OffsetX
        /// to, and together with OffsetXMax the travel UpdateStyle adds to the displayed X range;
        /// the defaults give 0 to 100.
        /// </summary>
        public static readonly DependencyProperty XMinProperty = DependencyProperty.Register(
            "OffsetXMin",
            typeof(double),
            typeof(ZisScanArea),
            new UIPropertyMetadata(0.0, new PropertyChangedCallback(ZisScanArea.StyleChanged)));

        public static readonly DependencyProperty XMaxProperty = DependencyProperty.Register(
            "OffsetXMax",
            typeof(double),
            typeof(ZisScanArea),
            new UIPropertyMetadata(100.0, new PropertyChangedCallback(ZisScanArea.StyleChanged)));

        /// <summary>
        /// The Y counterpart, registered as OffsetYMin; with the default 0 to 100 it matches X.
        /// </summary>
        public static readonly DependencyProperty YMinProperty = DependencyProperty.Register(
            "OffsetYMin",
            typeof(double),
            typeof(ZisScanArea),
            new UIPropertyMetadata(0.0, new PropertyChangedCallback(ZisScanArea.StyleChanged)));

        public static readonly DependencyProperty YMaxProperty = DependencyProperty.Register(
            "OffsetYMax",
            typeof(double),
            typeof(ZisScanArea),
            new UIPropertyMetadata(100.0, new PropertyChangedCallback(ZisScanArea.StyleChanged)));

        /// <summary>
        /// Centre of the area in value units; 0 maps to the horizontal pixel centre of the control
        /// in both UpdateStyle and CalcReturnValues.
        /// </summary>
        public static readonly DependencyProperty OffsetXProperty = DependencyProperty.Register(
            "OffsetX",
            typeof(double),
            typeof(ZisScanArea),
            new UIPropertyMetadata(0.0, new PropertyChangedCallback(ZisScanArea.StyleChanged)));

        public static readonly DependencyProperty OffsetYProperty = DependencyProperty.Register(
            "OffsetY",
            typeof(double),
            typeof(ZisScanArea),
            new UIPropertyMetadata(0.0, new PropertyChangedCallback(ZisScanArea.StyleChanged)));

        /// <summary>
        /// Width of the area in value units, default 50; UpdateStyle turns it into ScanFieldWidth
        /// by the ratio ActualWidth / (XMax - XMin).
        /// </summary>
        public static readonly DependencyProperty AreaWidthProperty = DependencyProperty.Register(
            "AreaWidth",
            typeof(double),
            typeof(ZisScanArea),
            new UIPropertyMetadata(50.0, new PropertyChangedCallback(ZisScanArea.StyleChanged)));

        public static readonly DependencyProperty AreaHeightProperty = DependencyProperty.Register(
            "AreaHeight",
            typeof(double),
            typeof(ZisScanArea),
            new UIPropertyMetadata(50.0, new PropertyChangedCallback(ZisScanArea.StyleChanged)));

        /// <summary>
        /// UpdateStyle writes this onto IsEnabled of the frame's bottom-right size grip; default
        /// true.
        /// </summary>
        public static readonly DependencyProperty RotationEnabledProperty = DependencyProperty.Register(
            "RotationEnabled",
            typeof(bool),
            typeof(ZisScanArea),
            new UIPropertyMetadata(true, new PropertyChangedCallback(ZisScanArea.StyleChanged)));

        /// <summary>
        /// Held while a redraw runs or while a Set method writes pixel values back, so UpdateStyle
        /// calls raised by property changes during that time return at once instead of recursing or
        /// overwriting the pixel values.
        /// </summary>
        private bool lockUpdateStyle;
        /// <summary>
        /// Displayed value range derived in each redraw: the control's pixel width spans XMax -
        /// XMin units and its height spans YMax - YMin. CalcReturnValues uses the range from the
        /// last redraw.
        /// </summary>
        private double XMin;
        private double XMax;
        private double YMin;
        private double YMax;
        /// <summary>
        /// Pixel centre of the marker inside the control; with the two sizes below it is the pixel
        /// copy of the offsets and area size.
        /// </summary>
        private Point scanFieldPosition;

        /// <summary>
        /// Marker width in pixels, written by UpdateStyle from AreaWidth or by SetScanFieldWidth.
        /// </summary>
        private double scanFieldWidth;

        private double scanFieldHeight;

        public bool RotationEnabled
        {
            get
            {
                return (bool)this.GetValue(RotationEnabledProperty);
            }

            set
            {
                this.SetValue(RotationEnabledProperty, value);
            }
        }

        public double CornerRadius
        {
            get
            {
                return (double)this.GetValue(CornerRadiusProperty);
            }

            set
            {
                this.SetValue(CornerRadiusProperty, value);
            }
        }

        public Brush BorderBrush
        {
            get
            {
                return (Brush)this.GetValue(BorderBrushProperty);
            }

            set
            {
                this.SetValue(BorderBrushProperty, value);
            }
        }

        public Thickness ImageMargin
        {
            get
            {
                return (Thickness)this.GetValue(ImageMarginProperty);
            }

            set
            {
                this.SetValue(ImageMarginProperty, value);
            }
        }

        public ImageSource ImageSource
        {
            get
            {
                return (ImageSource)this.GetValue(ImageSourceProperty);
            }

            set
            {
                this.SetValue(ImageSourceProperty, value);
            }
        }

        public ZisScanAreaMode Mode
        {
            get
            {
                return (ZisScanAreaMode)this.GetValue(ModeProperty);
            }

            set
            {
                this.SetValue(ModeProperty, value);
            }
        }

        private Point ScanFieldPosition
        {
            get
            {
                return this.scanFieldPosition;
            }

            set
            {
                this.scanFieldPosition = value;
            }
        }

        private double ScanFieldWidth
        {
            get
            {
                return this.scanFieldWidth;
            }

            set
            {
                this.scanFieldWidth = value;
            }
        }

        private double ScanFieldHeight
        {
            get
            {
                return this.scanFieldHeight;
            }

            set
            {
                this.scanFieldHeight = value;
            }
        }

        public double ScanFieldAngle
        {
            get
            {
                return (double)this.GetValue(ScanFieldAngleProperty);
            }

            set
            {
                // Angles below -180 are moved up one turn, so -190 becomes 170; other values are
                // kept as given, including those above 180. Only sets through this CLR property
                // are adjusted, since bindings and SetValue go straight to the dependency
                // property.
                double value_ = value;
                value_ = value;
                if (value_ < -180)
                {
                    value_ = value_ + 360;
                }

                this.SetValue(ScanFieldAngleProperty, value_);
                // Runs even when SetValue found an equal value and raised no change callback;
                // returns at once while the lock is held.
                this.UpdateStyle(string.Empty);
            }
        }

        public double OffsetXMin
        {
            get
            {
                return (double)this.GetValue(XMinProperty);
            }

            set
            {
                this.SetValue(XMinProperty, value);
                this.UpdateStyle(string.Empty);
            }
        }

        public double OffsetXMax
        {
            get
            {
                return (double)this.GetValue(XMaxProperty);
            }

            set
            {
                this.SetValue(XMaxProperty, value);
                this.UpdateStyle(string.Empty);
            }
        }

        public double OffsetYMin
        {
            get
            {
                return (double)this.GetValue(YMinProperty);
            }

            set
            {
                this.SetValue(YMinProperty, value);
                this.UpdateStyle(string.Empty);
            }
        }

        public double OffsetYMax
        {
            get
            {
                return (double)this.GetValue(YMaxProperty);
            }

            set
            {
                this.SetValue(YMaxProperty, value);
                this.UpdateStyle(string.Empty);
            }
        }

        public double OffsetX
        {
            get
            {
                return (double)this.GetValue(OffsetXProperty);
            }

            set
            {
                this.SetValue(OffsetXProperty, value);

                // if you have the ability to compute you need to set one value over binding to the property
                // else it is better to set the computed value this way, so the UpdateStyle method does not have to read and compute values again
                this.InvalidateProperty(OffsetXProperty);
                this.UpdateStyle(string.Empty);
            }
        }

        public double OffsetY
        {
            get
            {
                return (double)this.GetValue(OffsetYProperty);
            }

            set
            {
                this.SetValue(OffsetYProperty, value);
                this.UpdateStyle(string.Empty);
            }
        }

        public double AreaWidth
        {
            get
            {
                return (double)this.GetValue(AreaWidthProperty);
            }

            set
            {
                this.SetValue(AreaWidthProperty, value);
                this.UpdateStyle(string.Empty);
            }
        }

        public double AreaHeight
        {
            get
            {
                return (double)this.GetValue(AreaHeightProperty);
            }

            set
            {
                this.SetValue(AreaHeightProperty, value);
                this.UpdateStyle(string.Empty);
            }
        }

        public ZisScanArea()
        {
            // InitializeComponent must come first, because it creates SelectCross1, Rect1 and
            // ResizeLine1 from the markup; each marker is then given a reference to this control.
            this.InitializeComponent();
            this.SelectCross1.PosObject = this;
            this.Rect1.PosObject = this;
            this.ResizeLine1.PosObject = this;
        }

        /// <summary>
        /// Converts a pixel centre into OffsetX and OffsetY and leaves AreaWidth and AreaHeight as
        /// they are. The lock stops the UpdateStyle calls from the offset setters and the one at
        /// the end of CalcReturnValues, so nothing is redrawn inside this call.
        /// </summary>
        public void SetScanFieldPosition(Point value)
        {
            Point value_ = new Point(value.X, value.Y);
            this.lockUpdateStyle = true;
            this.ScanFieldPosition = value_;
            this.CalcReturnValues(false, false);
            this.lockUpdateStyle = false;
        }

        /// <summary>
        /// Re-evaluates OffsetX and OffsetY, so bound offsets are read back from their sources and
        /// the offsets set by a drag are kept, then redraws.
        /// </summary>
        public void ReadBackAll()
        {
            this.InvalidateProperty(ZisScanArea.OffsetXProperty);
            this.InvalidateProperty(ZisScanArea.OffsetYProperty);
            this.UpdateStyle(string.Empty);
        }

        /// <summary>
        /// Changes of 1e-10 pixels or less are ignored. Otherwise the pixel width is stored and
        /// AreaWidth and the offsets are recomputed, but AreaHeight is not, with redraws held off
        /// by the lock.
        /// </summary>
        public void SetScanFieldWidth(double value)
        {
            if (Math.Abs(value - this.ScanFieldWidth) > 1e-10d)
            {
                this.lockUpdateStyle = true;
                this.ScanFieldWidth = value;
                this.CalcReturnValues(false, true);
                this.lockUpdateStyle = false;
            }
        }

        /// <summary>
        /// Same as SetScanFieldWidth for the height: only AreaHeight and the offsets are
        /// recomputed.
        /// </summary>
        public void SetScanFieldHeight(double value)
        {
            if (Math.Abs(value - this.ScanFieldHeight) > 1e-10)
            {
                this.lockUpdateStyle = true;
                this.ScanFieldHeight = value;
                this.CalcReturnValues(true, false);
                this.lockUpdateStyle = false;
            }
        }

        public void SetScanFieldAngle(double value)
        {
            // Compares the raw value with the stored angle, which has the opposite sign, so the
            // stored angle is reversed before the comparison.
            if (Math.Abs(value + this.ScanFieldAngle) > 1e-10)
            {
                // Recomputes both area sizes and the offsets from the current pixel values; the
                // ScanFieldAngle setter's redraw returns early under the lock.
                this.lockUpdateStyle = true;
                this.ScanFieldAngle = -value;
                this.CalcReturnValues(true, true);
                this.lockUpdateStyle = false;
            }
        }

        /// <summary>
        /// Shared change callback of every dependency property here. UpdateStyle redraws everything
        /// whatever name it receives.
        /// </summary>
        private static void StyleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as ZisScanArea).UpdateStyle(e.Property.Name);
        }

        /// <summary>
        /// Pixel-to-value pass using the XMin..YMax range of the last redraw. withWidth and
        /// withHeight choose whether AreaWidth and AreaHeight are recomputed; the offsets are
        /// recomputed on every call that gets past the size check.
        /// </summary>
        public void CalcReturnValues(bool withHeight, bool withWidth)
        {
            double scanFieldValue = 0.0;
            double oldAreaHeight = this.AreaHeight;
            double oldAreaWidth = this.AreaWidth;
            double oldOffsetX = this.OffsetX;
            double oldOffsetY = this.OffsetY;
            // scanFieldValue is still 0.0 here, so this returns when either dimension is zero,
            // before any division by the control's size.
            if (this.ActualHeight == 0.0 || this.ActualWidth == scanFieldValue)
            {
                return;
            }

            if (this.ActualWidth > scanFieldValue)
            {
                if (withWidth)
                {
                    // Example: ScanFieldWidth 100 px on a 300 px control with a 150 unit range
                    // gives AreaWidth 50. Differences of 1e-05 units or less are not written.
                    scanFieldValue = this.ScanFieldWidth / this.ActualWidth * (XMax - XMin);
                    if (Math.Abs(scanFieldValue - this.AreaWidth) > 1e-05)
                    {
                        this.AreaWidth = scanFieldValue;
                    }
                }
            }

            if (this.ActualHeight > 0.0)
            {
                if (withHeight)
                {
                    scanFieldValue = this.ScanFieldHeight / this.ActualHeight * (YMax - YMin);
                    if (Math.Abs(scanFieldValue - this.AreaHeight) > 1e-05)
                    {
                        this.AreaHeight = scanFieldValue;
                    }
                }
            }

            bool oldLock = this.lockUpdateStyle;
            // Inverse of the xPos formula in UpdateStyle: pixels right of centre divided by pixels
            // per unit. Example: X 200 px, ActualWidth 300 px, range 150 gives (200 - 150) / 2 =
            // 25.
            scanFieldValue =
                ((this.ScanFieldPosition.X - (this.ActualWidth / 2)) /
                 (this.ActualWidth / (XMax - XMin)));
            // A result above OffsetXMax is set half a unit inside it, so 120 with a maximum of 100
            // becomes 99.5; a result below OffsetXMin becomes OffsetXMin + 0.5. The lower check
            // runs second, so when the limits are less than one unit apart the lower clamp wins.
            if (scanFieldValue > this.OffsetXMax)
            {
                lockUpdateStyle = false;
                scanFieldValue = this.OffsetXMax - 0.5;
                lockUpdateStyle = oldLock;
            }

            if (scanFieldValue < this.OffsetXMin)
            {
                lockUpdateStyle = false;
                scanFieldValue = this.OffsetXMin + 0.5;
                lockUpdateStyle = oldLock;
            }

            if (Math.Abs(this.OffsetX - scanFieldValue) > 1e-10)
            {
                // Goes through the OffsetX setter, whose redraw returns early when a Set method
                // holds the lock.
                this.OffsetX = scanFieldValue;
            }

            // Same conversion and half-unit clamping for Y, measured from the vertical centre;
            // pixel Y grows downward, so a positive OffsetY lies below the centre.
            scanFieldValue =
                ((this.ScanFieldPosition.Y - (this.ActualHeight / 2)) /
                 (this.ActualHeight / (YMax - YMin)));
            if (scanFieldValue > this.OffsetYMax)
            {
                lockUpdateStyle = false;
                scanFieldValue = this.OffsetYMax - 0.5;
                lockUpdateStyle = oldLock;
            }

            if (scanFieldValue < this.OffsetYMin)
            {
                lockUpdateStyle = false;
                scanFieldValue = this.OffsetYMin + 0.5;
                lockUpdateStyle = oldLock;
            }

            if (Math.Abs(this.OffsetY - scanFieldValue) > 1e-10)
            {
                this.OffsetY = scanFieldValue;
            }

            // A NaN produced above, for instance from a NaN pixel position, is replaced by the
            // value captured on entry.
            if (double.IsNaN(this.AreaHeight))
            {
                this.AreaHeight = oldAreaHeight;
            }

            if (double.IsNaN(this.AreaWidth))
            {
                this.AreaWidth = oldAreaWidth;
            }

            if (double.IsNaN(this.OffsetX))
            {
                this.OffsetX = oldOffsetX;
            }

            if (double.IsNaN(this.OffsetY))
            {
                this.OffsetY = oldOffsetY;
            }

            // Redraws from the new values, unless a Set method holds the lock, in which case
            // nothing is redrawn here.
            this.UpdateStyle(string.Empty);
        }

        /// <summary>
        /// Value-to-pixel pass. It derives XMin..YMax, fits Height, converts the offsets and area
        /// size into pixel values and positions the marker for Mode; the argument is not read.
        /// </summary>
        private void UpdateStyle(string PropertyName)
        {
            // if update style is locked, then we don't have to calculate set new values, so abort
            if (this.lockUpdateStyle)
            {
                return;
            }

            // lock styleupdate until we finish the job here
            lockUpdateStyle = true;

            // let's color some things
            if ((this.Rect1 != null) && (this.Rect1.SizeGripBottomRight != null))
            {
                this.Rect1.SizeGripBottomRight.IsEnabled = this.RotationEnabled;
            }

            this.border1.BorderBrush = this.BorderBrush;
            this.border1.CornerRadius = new CornerRadius(this.CornerRadius);
            double val = 0.0;
            double xPos = 0.0;
            double yPos = 0.0;

            // Coordinates
            double[] x = new double[4];
            double[] y = new double[4];
            // Corners of the area around the origin in value units. Frame uses the full rectangle,
            // while line and spot use a horizontal segment of AreaWidth with its end points
            // repeated, so the same four-point loops serve both.
            if (this.Mode == ZisScanAreaMode.frame)
            {
                // Points
                x[0] = -this.AreaWidth * 0.5;
                y[0] = -this.AreaHeight * 0.5;
                x[1] = this.AreaWidth * 0.5;
                y[1] = -this.AreaHeight * 0.5;
                x[2] = this.AreaWidth * 0.5;
                y[2] = this.AreaHeight * 0.5;
                x[3] = -this.AreaWidth * 0.5;
                y[3] = this.AreaHeight * 0.5;
            }
            else
            {
                // points
                x[0] = -this.AreaWidth * 0.5;
                y[0] = 0.0;
                x[1] = this.AreaWidth * 0.5;
                y[1] = 0.0;
                x[2] = this.AreaWidth * 0.5;
                y[2] = 0.0;
                x[3] = -this.AreaWidth * 0.5;
                y[3] = 0.0;
            }

            if ((this.Mode == ZisScanAreaMode.frame) || (this.Mode == ZisScanAreaMode.line))
            {
                double[] xp = new double[4];
                double[] yp = new double[4];
                // Math.Acos(0) is pi/2, so this converts the negated angle from degrees to
                // radians: 90 degrees gives -pi/2.
                double da = -this.ScanFieldAngle * Math.Acos(0.0) / 90.0;
                for (long i = 0; i < 4; i++)
                {
                    // Turns each corner by da and moves it to the offset centre.
                    xp[i] = Math.Cos(da) * x[i] + (Math.Sin(da) * y[i]) + this.OffsetX;
                    yp[i] = -1.0 * Math.Sin(da) * x[i] + (Math.Cos(da) * y[i]) + this.OffsetY;
                }

                // The bounding box of the turned corners starts at the centre and grows to cover
                // all four points.
                this.XMin = this.OffsetX;
                this.XMax = this.OffsetX;
                this.YMin = this.OffsetY;
                this.YMax = this.OffsetY;
                for (long i = 0; i < 4; i++)
                {
                    if (this.XMin > xp[i])
                    {
                        this.XMin = xp[i];
                    }

                    if (this.XMax < xp[i])
                    {
                        this.XMax = xp[i];
                    }

                    if (this.YMin > yp[i])
                    {
                        this.YMin = yp[i];
                    }

                    if (this.YMax < yp[i])
                    {
                        this.YMax = yp[i];
                    }
                }

                // Widens the box by the distance the centre may still travel to each limit.
                // Example in line mode: AreaWidth 50, angle 0, OffsetX 0 and limits 0 to 100 give
                // a box of -25 to 25, widened to -25 to 125. The control then spans 150 units, a
                // span that does not change as OffsetX moves.
                this.XMax = this.XMax + (this.OffsetXMax - this.OffsetX);
                this.XMin = this.XMin + (this.OffsetXMin - this.OffsetX);
                this.YMax = this.YMax + (this.OffsetYMax - this.OffsetY);
                this.YMin = this.YMin + (this.OffsetYMin - this.OffsetY);
            }
            else
            {
                // A spot has no extent, so the displayed range is just the offset limits.
                this.XMin = this.OffsetXMin;
                this.XMax = this.OffsetXMax;
                this.YMin = this.OffsetYMin;
                this.YMax = this.OffsetYMax;
            }

            // Must follow the range computation above, since Height is derived from it.
            this.CheckHeight();
            try
            {
                this.UpdateClip();

                // scale only when the control has a size
                if ((this.ActualWidth > 0.0) && (this.ActualHeight > 0.0))
                {
                    // Scale control from control width and area width
                    if (this.ActualWidth > 0.0)
                    {
                        this.lockUpdateStyle = true;
                        // Pixels per unit times AreaWidth; example: 300 px over 150 units times 50
                        // gives 100 px.
                        val = this.ActualWidth / (this.XMax - this.XMin) * this.AreaWidth;
                        if (val != this.ScanFieldWidth)
                        {
                            this.ScanFieldWidth = val;
                        }

                        this.lockUpdateStyle = false;
                    }

                    // scale control from control height and area height
                    if (this.ActualHeight > 0.0)
                    {
                        this.lockUpdateStyle = true;
                        val = this.ActualHeight / (this.YMax - this.YMin) * this.AreaHeight;
                        if (val != this.ScanFieldHeight)
                        {
                            this.ScanFieldHeight = val;
                        }

                        this.lockUpdateStyle = false;
                    }

                    // Inverse of CalcReturnValues: OffsetX 25 at 2 px per unit on a 300 px control
                    // gives 150 + 50 = 200 px.
                    xPos = (this.ActualWidth / 2.0) + (this.ActualWidth / (this.XMax - this.XMin) * this.OffsetX);
                    yPos = (this.ActualHeight / 2.0) + (this.ActualHeight / (this.YMax - this.YMin) * this.OffsetY);
                    if ((this.ScanFieldPosition.X != xPos) || (this.ScanFieldPosition.Y != yPos))
                    {
                        this.ScanFieldPosition = new Point(xPos, yPos);
                    }
                }

                switch (this.Mode)
                {
                    case ZisScanAreaMode.spot:

                        // display one spot
                        this.Rect1.Visibility = Visibility.Collapsed;
                        this.ResizeLine1.Visibility = Visibility.Collapsed;
                        this.SelectCross1.Visibility = Visibility.Visible;
                        // A NaN pixel position is not passed to the cross, and the cross is only
                        // moved when its position differs.
                        if (!double.IsNaN(this.ScanFieldPosition.X) && !double.IsNaN(this.ScanFieldPosition.Y) && (this.ScanFieldPosition.X != this.SelectCross1.Position.X || (this.ScanFieldPosition.Y != this.SelectCross1.Position.Y)))
                        {
                            this.SelectCross1.Position = new Point(this.ScanFieldPosition.X, this.ScanFieldPosition.Y);
                        }
                        break;

                    // display a line
                    case ZisScanAreaMode.line:
                        this.Rect1.Visibility = Visibility.Collapsed;
                        this.ResizeLine1.Visibility = Visibility.Visible;
                        this.SelectCross1.Visibility = Visibility.Collapsed;

                        // Calc Position of Line
                        this.CalcLinePosition();
                        break;

                    // display a frame
                    case ZisScanAreaMode.frame:
                        this.Rect1.Visibility = Visibility.Visible;
                        this.ResizeLine1.Visibility = Visibility.Collapsed;
                        this.SelectCross1.Visibility = Visibility.Collapsed;

                        // Calc Position of frame
                        this.CalcFramePosition();
                        break;
                }
            }
            catch
            {
            }

            // Unlock Update
            this.lockUpdateStyle = false;
        }

        /// <summary>
        /// Places Rect1 as a ScanFieldWidth by ScanFieldHeight rectangle centred on the pixel
        /// position, turned by the negated ScanFieldAngle. When the height read back from the frame
        /// is below 1 px, the rectangle is rebuilt 1 px high. The Rect constructor throws on a
        /// negative width or height.
        /// </summary>
        private void CalcFramePosition()
        {
            Point position = this.ScanFieldPosition;

            this.Rect1.Position = new Rect(
                position.X - (this.ScanFieldWidth / 2),
                position.Y - (this.ScanFieldHeight / 2),
                this.ScanFieldWidth,
                this.ScanFieldHeight);

            if (this.Rect1.Position.Height < 1)
            {
                this.Rect1.Position = new Rect(
                    position.X - (this.ScanFieldWidth / 2),
                    position.Y - (this.ScanFieldHeight / 2),
                    this.ScanFieldWidth,
                    1);
            }

            this.Rect1.Angle = -this.ScanFieldAngle;
        }

        private void CalcLinePosition()
        {
            Point position = this.ScanFieldPosition;

            // Math.Acos(0) * 4 is 2 pi, so this converts the negated angle from degrees to
            // radians.
            double angl = -Math.Acos(0) * 4 * this.ScanFieldAngle / 360.0;
            Point pt1 = default(Point);
            Point pt2 = default(Point);
            // pt2 lies half the pixel width from the centre along the angle, and pt1 is its mirror
            // through the centre. Example: centre (150, 150), width 100 and angle 90 give -pi/2,
            // so pt2 = (150, 100) and pt1 = (150, 200).
            pt2.X = (Math.Cos(angl) * this.ScanFieldWidth / 2) + position.X;
            pt2.Y = (Math.Sin(angl) * this.ScanFieldWidth / 2) + position.Y;
            pt1.X = position.X - (pt2.X - position.X);
            pt1.Y = position.Y - (pt2.Y - position.Y);
            this.ResizeLine1.Position1 = pt1;
            this.ResizeLine1.Position2 = pt2;
        }

        /// <summary>
        /// Clips the content to a rounded rectangle of the control's size with CornerRadius on both
        /// axes; skipped while either dimension is zero.
        /// </summary>
        private void UpdateClip()
        {
            if (this.ActualWidth == 0)
            {
                return;
            }

            if (this.ActualHeight == 0)
            {
                return;
            }

            this.Clip = new RectangleGeometry(
                new Rect(
                    0,
                    0,
                    this.ActualWidth,
                    this.ActualHeight),
                this.CornerRadius,
                this.CornerRadius);
        }

        /// <summary>
        /// Sets Height so one unit spans the same number of pixels on both axes: ActualWidth times
        /// the Y range over the X range, capped at five times the width. Example: width 300 px with
        /// ranges 150 by 75 gives Height 150. A zero Y range leaves Height unchanged.
        /// </summary>
        private void CheckHeight()
        {
            if ((this.YMax - this.YMin) == 0.0)
            {
                return;
            }

            double newval = this.ActualWidth * (this.YMax - this.YMin) / (this.XMax - this.XMin);
            if (newval > (5 * this.ActualWidth))
            {
                newval = 5 * this.ActualWidth;
            }

            this.Height = newval;
        }

        /// <summary>
        /// Only a width change refits Height, so the resize caused by setting Height does not refit
        /// it again. The border thickness is then set to 2, and the clip and the marker are redone
        /// for the new size.
        /// </summary>
        private void OnControlSizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (e.WidthChanged)
            {
                this.CheckHeight();
            }

            this.border1.BorderThickness = new Thickness(2);
            this.UpdateClip();
            this.UpdateStyle(string.Empty);
        }

        /// <summary>
        /// For a bound property ReadLocalValue returns its BindingExpression, and UpdateTarget
        /// pulls the source's current value into the property. Properties without a binding are
        /// left as they are.
        /// </summary>
        private void ReadOneLocalValue(DependencyProperty p)
        {
            object obj = this.ReadLocalValue(p);
            if (obj is BindingExpression)
            {
                (obj as BindingExpression).UpdateTarget();
            }
        }

        /// <summary>
        /// Runs in the preview pass, so releasing the left button over a child marker triggers it
        /// too. The bound offsets, area sizes and offset limits are re-read from their sources.
        /// </summary>
        protected override void OnPreviewMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            this.ReadOneLocalValue(ZisScanArea.OffsetXProperty);
            this.ReadOneLocalValue(ZisScanArea.OffsetYProperty);
            this.ReadOneLocalValue(ZisScanArea.AreaWidthProperty);
            this.ReadOneLocalValue(ZisScanArea.AreaHeightProperty);
            this.ReadOneLocalValue(ZisScanArea.XMinProperty);
            this.ReadOneLocalValue(ZisScanArea.XMaxProperty);
            this.ReadOneLocalValue(ZisScanArea.YMinProperty);
            this.ReadOneLocalValue(ZisScanArea.YMaxProperty);
        }

        /// <summary>
        /// Matches the three cases of the switch in UpdateStyle; spot is the default of Mode.
        /// </summary>
        public enum ZisScanAreaMode
        {
            spot,
            line,
            frame
        }
    }
}
