/*
 * Represents a drawable rectangular marker with a hover tool tip. Through BindableBase it raises
 * change notifications for its brush, pen, positions, height and description. The constructor
 * builds a translucent vertical gradient fill, an outline pen, and a ToolTip that opens at the
 * mouse pointer and shows Description. DrawMarker and HitTest compute the same rectangle: it
 * starts at the start position, is as wide as the start-to-end X distance but at least 10, and is
 * MarkerHeight tall. What is drawn is therefore exactly what responds to the pointer.
 * SetDrawingBrushPenFromColor swaps the fill and outline for a single colour.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Zenlelio.Micro.Data
{
    public class ChartPhysiologyMarker : BindableBase
    {
        #region properties

        private Brush markerBrush = Brushes.Red;
        private Pen  markerPen;

        private Point markerPositionValue = new Point();
        /// <summary>
        /// Reports the tool tip's current IsOpen state, and false when no tool tip exists.
        /// </summary>
        public bool  IsMarkersToolTipOpen => (this.markersToolTip == null) ? false : this.markersToolTip.IsOpen;

        private ToolTip markersToolTip;
        private bool isMarkersToolTipOpen;
        private String description = String.Empty;         

        /// <summary>
        /// The start point sets the rectangle's left and top edges. Only the end point's X is used,
        /// to work out the width.
        /// </summary>
        private Point markerStartPosition = new Point();
        private Point markerEndPosition = new Point();

        public Brush MarkerBrush
        {
            get
            {
                return markerBrush;
            }
            set
            {
                if (markerBrush != value)
                {
                    markerBrush = value;
                    OnPropertyChanged("MarkerBrush");
                }
            }
        }
        
        public Pen MarkerPen
        {
            get
            {
                return markerPen;
            }
            set
            {
                if (markerPen != value)
                {
                    markerPen = value;
                    OnPropertyChanged("MarkerPen");
                }
            }
        }

        public Point MarkerPositionValue
        {
            get
            {
                return markerPositionValue;
            }
            set
            {
                if (markerPositionValue != value)
                {
                    markerPositionValue = value;
                    OnPropertyChanged("MarkerPositionValue");
                }
            }
        }
        public Point MarkerStartPosition
        {
            get
            {
                return markerStartPosition;
            }
            set
            {
                if (markerStartPosition != value)
                {
                    markerStartPosition = value;
                    OnPropertyChanged("MarkerStartPosition");
                }
            }
        }

        public Point MarkerEndPosition
        {
            get
            {
                return markerEndPosition;
            }
            set
            {
                if (markerEndPosition != value)
                {
                    markerEndPosition = value;
                    OnPropertyChanged("MarkerEndPosition");
                }
            }
        }

        private double markerHeight = 20;
        public double MarkerHeight
        {
            get
            {
                return markerHeight;
            }
            set
            {
                if (markerHeight != value)
                {
                    markerHeight = value;
                    OnPropertyChanged("MarkerHeight");
                }
            }
        }

        public String Description
        {
            get
            {
                return this.description;
            }
            set
            {
                if(this.description != value)
                {
                    this.description = value;
                    // Keeps the tool tip's content in step with Description. The tool tip is
                    // created in the constructor, before any assignment through this setter.
                    this.markersToolTip.Content = this.description;
                    OnPropertyChanged("Description");
                }
            }
        }

        private double markerWidth = 10;
        /// <summary>
        /// Opacity applied to each fill brush built here. In the constructor the outline pen has
        /// its own opaque brush, so only the fill is translucent.
        /// </summary>
        private double markerBrushOpacity = 0.4;
        private double strokeThickness = 1;
        #endregion

        #region Methods
        public ChartPhysiologyMarker()
        {
            this.description = "something something";
            this.markersToolTip = new ToolTip();            
            this.markersToolTip.Content = this.description;
            this.markersToolTip.StaysOpen = true;
            // Opens at the mouse pointer, offset 10 right and 10 down.
            this.markersToolTip.Placement = System.Windows.Controls.Primitives.PlacementMode.MousePoint;
            this.markersToolTip.HorizontalOffset = 10;
            this.markersToolTip.VerticalOffset = 10;
           
            markerBrush = new LinearGradientBrush(new GradientStopCollection(new GradientStop[] {
                new GradientStop(Color.FromArgb(255,173,178,189),0),
                new GradientStop(Color.FromArgb(255,133,140,157),0.1),
                new GradientStop(Color.FromArgb(255,107,115,136),0.49),
                new GradientStop(Color.FromArgb(255,94,102,123),0.50),
                new GradientStop(Color.FromArgb(255,94,102,123),1),
                
            }), new Point(0d, 0d), new Point(0d, 1d));
            markerBrush.Opacity = markerBrushOpacity;
            // Opacity is set before freezing, because a frozen brush can no longer be changed.
            markerBrush.Freeze();
            markerPen = new Pen(new SolidColorBrush(Color.FromArgb(255, 133, 140, 157)), strokeThickness);
            markerPen.Freeze();
        }

        /// <summary>
        /// 增加绘制
        /// </summary>
        /// <param name="dc"></param>
        public void DrawMarker(DrawingContext dc)
        {
            // Width is the start-to-end X span, raised to at least markerWidth. For example, start
            // 100 and end 104 give 10, and an end to the left of the start also gives 10.
            double width = markerEndPosition.X - markerStartPosition.X;
            width = width <= markerWidth ? markerWidth : width;
            Rect rect = new Rect(markerStartPosition.X, markerStartPosition.Y, width, markerHeight);
            dc.DrawRectangle(markerBrush, markerPen, rect);
        }

        /// <summary>
        /// 打开Marker提示
        /// </summary>
        public void OpenToolTip()
        {
            if(!this.isMarkersToolTipOpen)
                this.markersToolTip.IsOpen = true;
        }

        /// <summary>
        /// 关闭Makrer提示
        /// </summary>
        public void CloseToolTip()
        {
            markersToolTip.IsOpen = false;
        }

	    /// <summary>
        /// 鼠标悬停提示的测试
        /// </summary>
        /// <param name="pt"></param>
        /// <returns></returns>
        public bool HitTest(Point pt)
        {
            // Uses the same rectangle as DrawMarker; Rect.Contains counts points on the edges as
            // inside.
            bool status = false;

            double width = markerEndPosition.X - markerStartPosition.X;
            width = width <= markerWidth ? markerWidth : width;
            Rect rect = new Rect(markerStartPosition.X, markerStartPosition.Y, width, markerHeight);
            if (rect.Contains(pt))
            {
                status = true;
            }
            
            return status;            
        }
        /// <summary>
        /// Replaces the fill and outline with one colour. Exactly white, and fully transparent
        /// black, are ignored and leave the current brush and pen in place. The pen reuses the 40%
        /// opaque fill brush, so the outline is translucent too. Only the fields are set, so no
        /// MarkerBrush or MarkerPen change is announced.
        /// </summary>
        public void SetDrawingBrushPenFromColor(Color color)
        {
            //为了去除白色色块
            if (color == Colors.White ||
                (color.A == 0 && color.B == 0 && color.G == 0 && color.R == 0))
            {
                return;
            }

            markerBrush = new SolidColorBrush(color);
            markerBrush.Opacity = markerBrushOpacity;
            markerBrush.Freeze();
            markerPen = new Pen(markerBrush, strokeThickness);
            markerPen.Freeze();
        }
    #endregion
}
}
