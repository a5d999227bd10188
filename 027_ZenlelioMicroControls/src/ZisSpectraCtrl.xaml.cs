/*
 * Builds the control: creates the two button repeat timers, sets all three dirty flags and runs
 * the first layout and draw.
 */
using System;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

namespace Zenlelio.Micro.Controls
{
    /// <summary>
    /// Defines the SpectraCtrl 
    /// </summary>
    public partial class ZisSpectraCtrl: Grid
    {
        /// <summary>
        /// Tallest tick height in pixels, also used as the offset when placing labels.
        /// </summary>
        private const int MaxScaleHeight = 8;
        private double CurveAreaSavHeight;
        private DispatcherTimer MouseLeftTimer;
        private DispatcherTimer MouseRightTimer;
        private LinearGradientBrush SpectraBrush;
        private bool spectraBrushDirty;
        private bool scaleDirty;
        private bool curveDirty;
        private double StartMax;
        private double StartMin;
        private double OldButtonWidth;
        private double OrigScaleWidth;

        public ZisSpectraCtrl()
        {
            InitializeComponent();
            CreateSpectraBrush();

            MouseLeftTimer = new DispatcherTimer();
            // 1,000,000 ticks of 100 ns each make a 0.1 s repeat interval while a button is held.
            MouseLeftTimer.Interval = new TimeSpan(1000000);
            MouseLeftTimer.Tick += new EventHandler(OnLeftTimedEvent);

            MouseRightTimer = new DispatcherTimer();
            MouseRightTimer.Interval = new TimeSpan(1000000);
            MouseRightTimer.Tick += new EventHandler(OnRightTimedEvent);

            CurveAreaSavHeight = this.CurveArea.Height;
            // All three flags are set so the first UpdateStyle builds the brush, the scale and the
            // curve.
            spectraBrushDirty = true;
            scaleDirty = true;
            curveDirty = true;

            UpdateStyle();
        }
    }
}
