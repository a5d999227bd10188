/*
 * A Grid that draws one SpectraChannel row per entry in Channels and a vertical coloured line per
 * laser wavelength. Property changes go to StyleChanged, which rebuilds everything through
 * UpdateStyle. UpdateStyle copies Min, Max and the laser lines into each row and fills each row's
 * ChannelAreas from the ChannelArea* properties. It then passes Min, Max and SpectraHeight to
 * SpectraCtrl and ends with DrawLaserLines. OnLaserLinePanelSizeChanged also rebuilds, so the
 * lines are placed again for a new width.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

using Zenlelio.Micro.Controls.Util;

namespace Zenlelio.Micro.Controls
{
    /// <summary>
    /// Interaction logic for ZisSpectraDisplay.xaml
    /// </summary>
    public partial class ZisSpectraDisplay : Grid
    {
        /// <summary>
        /// CurrentChannel and CurrentChannelArea are skipped because UpdateStyle writes them while
        /// looping. Reacting to them would start a new rebuild in the middle of the current one and
        /// clear the list it is filling.
        /// </summary>
        static void StyleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (e.Property.Name != "CurrentChannel" && e.Property.Name != "CurrentChannelArea")
                ((ZisSpectraDisplay)d).UpdateStyle();
        }

        #region IsEditableComponent
        /// <summary>
        /// Each entry becomes the Text of one row; null means no rows are built.
        /// </summary>
        public string[] Channels
        {
            get { return (string[])GetValue(ChannelsProperty); }
            set { SetValue(ChannelsProperty, value); }
        }

        public static readonly DependencyProperty ChannelsProperty =
            DependencyProperty.Register("Channels", typeof(string[]),
            typeof(ZisSpectraDisplay), new PropertyMetadata(StyleChanged));

        /// <summary>
        /// Only the length is used: each row gets that many ChannelArea objects, all filled from
        /// the ChannelArea* properties.
        /// </summary>
        public string[] ChannelAreas
        {
            get { return (string[])GetValue(ChannelAreasProperty); }
            set { SetValue(ChannelAreasProperty, value); }
        }

        public static readonly DependencyProperty ChannelAreasProperty =
            DependencyProperty.Register("ChannelAreas", typeof(string[]),
            typeof(ZisSpectraDisplay), new PropertyMetadata(StyleChanged));

        /// <summary>
        /// During a rebuild this is set to the index of the row being built and put back
        /// afterwards.
        /// </summary>
        public int CurrentChannel
        {
            get { return (int)GetValue(CurrentChannelProperty); }
            set { SetValue(CurrentChannelProperty, value); }
        }


        public static readonly DependencyProperty CurrentChannelProperty =
            DependencyProperty.Register("CurrentChannel", typeof(int),
            typeof(ZisSpectraDisplay), new PropertyMetadata(StyleChanged));

        /// <summary>
        /// During a rebuild this is set to the index of the channel area being filled and put back
        /// afterwards.
        /// </summary>
        public int CurrentChannelArea
        {
            get { return (int)GetValue(CurrentChannelAreaProperty); }
            set { SetValue(CurrentChannelAreaProperty, value); }
        }

        public static readonly DependencyProperty CurrentChannelAreaProperty =
            DependencyProperty.Register("CurrentChannelArea", typeof(int),
            typeof(ZisSpectraDisplay), new PropertyMetadata(StyleChanged));

        /// <summary>
        /// The CLR setter also pushes the value to SpectraCtrl, but bindings and styles call
        /// SetValue without this setter. Those changes still reach SpectraCtrl through StyleChanged
        /// and UpdateStyle.
        /// </summary>
        public double Min
        {
            get { return (double)GetValue(MinProperty); }
            set
            {
                SetValue(MinProperty, value);
                SpectraCtrl.Min = Min;
            }
        }

        public static readonly DependencyProperty MinProperty =
            DependencyProperty.Register("Min", typeof(double),
            typeof(ZisSpectraDisplay), new PropertyMetadata(StyleChanged));

        public double Max
        {
            get { return (double)GetValue(MaxProperty); }
            set
            {
                SetValue(MaxProperty, value);
                SpectraCtrl.Max = Max;
            }
        }

        public static readonly DependencyProperty MaxProperty =
            DependencyProperty.Register("Max", typeof(double),
            typeof(ZisSpectraDisplay), new PropertyMetadata(StyleChanged));


        /// <summary>
        /// The setter calls UpdateStyle directly, in addition to the rebuild that StyleChanged
        /// starts when the value changes.
        /// </summary>
        public double[] LaserLines
        {
            get { return (double[])GetValue(LaserLinesProperty); }
            set
            {
                SetValue(LaserLinesProperty, value);
                UpdateStyle();
            }
        }

        public static readonly DependencyProperty LaserLinesProperty =
            DependencyProperty.Register("LaserLines", typeof(double[]),
            typeof(ZisSpectraDisplay), new PropertyMetadata(StyleChanged));

        public double SpectraHeight
        {
            get { return (double)GetValue(SpectraHeightProperty); }
            set
            {
                SetValue(SpectraHeightProperty, value);
                SpectraCtrl.Height = SpectraHeight;
            }
        }

        public static readonly DependencyProperty SpectraHeightProperty =
            DependencyProperty.Register("SpectraHeight", typeof(double),
            typeof(ZisSpectraDisplay), new PropertyMetadata(StyleChanged));

        public Brush ChannelAreaFrameColor
        {
            get { return (Brush)GetValue(ChannelAreaFrameColorProperty); }
            set { SetValue(ChannelAreaFrameColorProperty, value); }
        }

        public static readonly DependencyProperty ChannelAreaFrameColorProperty =
            DependencyProperty.Register("ChannelAreaFrameColor", typeof(Brush),
            typeof(ZisSpectraDisplay), new PropertyMetadata(StyleChanged));

        /// <summary>
        /// Read once per channel area during a rebuild, after CurrentChannel and CurrentChannelArea
        /// have been set for that area.
        /// </summary>
        public double ChannelAreaWavelengthBegin
        {
            get { return (double)GetValue(ChannelAreaWavelengthBeginProperty); }
            set { SetValue(ChannelAreaWavelengthBeginProperty, value); }

        }

        public static readonly DependencyProperty ChannelAreaWavelengthBeginProperty =
            DependencyProperty.Register("ChannelAreaWavelengthBegin", typeof(double),
            typeof(ZisSpectraDisplay), new PropertyMetadata(StyleChanged));

        public double ChannelAreaWavelengthEnd
        {
            get { return (double)GetValue(ChannelAreaWavelengthEndProperty); }
            set { SetValue(ChannelAreaWavelengthEndProperty, value); }
        }

        public static readonly DependencyProperty ChannelAreaWavelengthEndProperty =
            DependencyProperty.Register("ChannelAreaWavelengthEnd", typeof(double),
            typeof(ZisSpectraDisplay), new PropertyMetadata(StyleChanged));

        public bool ChannelAreaShowAsSpectra
        {
            get { return (bool)GetValue(ChannelAreaShowAsSpectraProperty); }
            set { SetValue(ChannelAreaShowAsSpectraProperty, value); }
        }

        public static readonly DependencyProperty ChannelAreaShowAsSpectraProperty =
            DependencyProperty.Register("ChannelAreaShowAsSpectra", typeof(bool),
            typeof(ZisSpectraDisplay), new PropertyMetadata(StyleChanged));
        #endregion IsEditableComponent

        /// <summary>
        /// Initializes a new instance of the ZisSpectraDisplay class. 
        /// </summary>
        public ZisSpectraDisplay()
        {
            InitializeComponent();
        }
        #region private functions
        /// <summary>
        /// Rebuilds the channel rows from scratch, then refreshes SpectraCtrl and the laser lines.
        /// Because of the exclusions in StyleChanged, writing CurrentChannel and CurrentChannelArea
        /// here does not start another rebuild.
        /// </summary>
        private void UpdateStyle()
        {
            ChannelList.Children.Clear();

            // Saved so the loops can use both properties as counters and they can be restored at
            // the end.
            int savedChannelArea = CurrentChannel;
            int savedLaserLine = CurrentChannelArea;

            if (Channels != null)
            {
                for (int i = 0; i < Channels.Length; i++)
                {
                    CurrentChannel = i;

                    SpectraChannel element = new SpectraChannel();
                    element.Text = Channels[i];
                    element.Min = Min;
                    element.Max = Max;

                    if (ChannelAreas != null)
                    {
                        // The ChannelArea* values are read after CurrentChannel = i and
                        // CurrentChannelArea = j, so each area receives whatever those properties
                        // hold for that pair of indices.
                        element.ChannelAreas = new ChannelArea[ChannelAreas.Length];
                        for (int j = 0; j < ChannelAreas.Length; j++)
                        {
                            CurrentChannelArea = j;
                            element.ChannelAreas[j] = new ChannelArea();
                            element.ChannelAreas[j].FrameColor = ChannelAreaFrameColor;
                            element.ChannelAreas[j].Begin = ChannelAreaWavelengthBegin;
                            element.ChannelAreas[j].End = ChannelAreaWavelengthEnd;
                            element.ChannelAreas[j].ShowAsSpectra = ChannelAreaShowAsSpectra;

                        }
                    }

                    if (LaserLines != null)
                    {
                        // Each row gets its own copy of the laser lines rather than a shared
                        // array.
                        double[] ll = new double[LaserLines.Length];
                        int index = 0;
                        foreach (double line in LaserLines)
                        {
                            double d = (double)line;
                            ll[index++] = d;
                        }
                        element.LaserLines = ll;
                    }

                    ChannelList.Children.Add(element);
                }
            }

            // Puts back the values saved before the loops; with no Channels the loops never ran
            // and these writes restore what was already there.
            CurrentChannel = savedChannelArea;
            CurrentChannelArea = savedLaserLine;
            // draw the laser lines
            SpectraCtrl.Min = Min;
            SpectraCtrl.Max = Max;
            SpectraCtrl.Height = SpectraHeight;

            DrawLaserLines();
        }
        private void DrawLaserLines()
        {
            Rect xyRect = new Rect();

            LaserLinePanel.Children.Clear();

            xyRect.X = 0;
            xyRect.Y = 0;
            xyRect.Width = this.ActualWidth;
            // The line height covers one text row per channel plus one more; with no Channels it
            // stays 0.
            if (Channels != null)
                xyRect.Height = (Channels.Length + 1) * LaserText.ActualHeight;

            int minX = 0;
            int maxX = (int)(this.ActualWidth - 1);

            int x1;

            int x2;
            int width = (int)this.ActualWidth;
            double difference = Max - Min;

            if (LaserLines != null)
            {
                foreach (double line in LaserLines)
                {
                    double d = (double)line;
                    // Adding 0.5 before truncating rounds to the nearest pixel for non-negative
                    // positions.
                    x1 = x2 = (int)((d - Min) * width / difference + 0.5);

                    if ((x1 >= minX) && (x1 <= maxX) && LaserLinePanel != null)
                    {
                        // get the color for a laser line from rgb_table[wavelength-100]
                        rgb_t rgb = SpectraTableTool.rgb_table[(int)(d - 100)];

                        ScaleLine(x1, 0, x2, xyRect.Height, new SolidColorBrush(Color.FromRgb(rgb.r, rgb.g, rgb.b)), LaserLinePanel, 2);
                    }
                }
            }
        }
        /// <summary>
        /// Top-left alignment keeps the line coordinates relative to the panel's top-left corner,
        /// so the panel does not centre or stretch the shape.
        /// </summary>
        private void ScaleLine(double X1, double Y1, double X2, double Y2, Brush Color, Panel parent, double StrokeThickness)
        {
            Line line = new Line();

            line.Stroke = Color;
            line.StrokeThickness = StrokeThickness;

            line.X1 = X1;
            line.X2 = X2;

            line.Y1 = Y1;
            line.Y2 = Y2;

            line.VerticalAlignment = VerticalAlignment.Top;
            line.HorizontalAlignment = HorizontalAlignment.Left;

            parent.Children.Add(line);
        }

        /// <summary>
        /// Rebuilds everything, not only the lines, each time the size changes, so the lines
        /// skipped at width 0 are drawn once the panel has a real size.
        /// </summary>
        private void OnLaserLinePanelSizeChanged(object sender, SizeChangedEventArgs e)
        {
            UpdateStyle();
        }
        #endregion private functions
    }
}
