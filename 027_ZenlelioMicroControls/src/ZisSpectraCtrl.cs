/*
 * Draws a horizontal wavelength bar for a WPF grid, with a colour gradient fill, a tick scale with
 * numeric labels and rotated labels for laser wavelengths, and lets the user shift the visible
 * window. Min and Max bound that window; CenterWaveLength and BandWidth recompute them, and
 * buttons with repeat timers, thumb drags and arrow keys move them inside LowerLimit and
 * UpperLimit. Property changes arrive through StyleChanged or the CLR setters, which set three
 * dirty flags (spectra brush, scale, curve) and call UpdateStyle. UpdateStyle lays out the grid
 * rows and buttons, then DrawSpectra rebuilds only the flagged parts and clears their flags.
 * DrawScale sets scaleDirty again when it cannot draw yet, and the size-change handlers set flags
 * so a later pass redraws with the real widths.
 */
using System;
using System.Collections;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Media;
using System.Collections.Generic;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;
using System.Windows.Input;
using System.Windows.Shapes;
using System.Collections.ObjectModel;
using Zenlelio.Micro.Controls.Util;

namespace Zenlelio.Micro.Controls
{
    /// <summary>
    /// Defines the SpectraCtrl
    /// </summary>
    public partial class ZisSpectraCtrl
    {
        #region Properties

        /// <summary>
        /// StyleChanged has no branch for this name, so a change only reruns UpdateStyle and sets
        /// no dirty flag.
        /// </summary>
        public static readonly DependencyProperty CurveItemsSourceProperty =
                DependencyProperty.Register("CurveItemsSource", typeof(IEnumerable), typeof(ZisSpectraCtrl),
                                            new UIPropertyMetadata(StyleChanged));

        /// <summary>
        /// StyleChanged matches on the registered name "CurveItemsTemplate", not on the CLR
        /// wrapper's name, and has no branch for it, so a change only reruns UpdateStyle.
        /// </summary>
        public static readonly DependencyProperty CurveItemTemplateProperty =
                DependencyProperty.Register("CurveItemsTemplate", typeof(DataTemplate), typeof(ZisSpectraCtrl),
                                            new UIPropertyMetadata(StyleChanged));

        /// <summary>
        /// Defaults to CurveInSpectra, where UpdateStyle overlays the curve area on the spectra
        /// rectangle in row 0; a change sets curveDirty.
        /// </summary>
        public static readonly DependencyProperty CurveDisplayModeProperty =
                DependencyProperty.Register("CurveDisplayMode", typeof(CurveDisplayModeEnum), typeof(ZisSpectraCtrl), new UIPropertyMetadata(CurveDisplayModeEnum.CurveInSpectra, new PropertyChangedCallback(StyleChanged)));

        /// <summary>
        /// A change only sets curveDirty; the drawing code shown never reads this value.
        /// </summary>
        public static readonly DependencyProperty CurveDrawModeProperty =
                       DependencyProperty.Register("CurveDrawMode", typeof(CurveDrawModeEnum), typeof(ZisSpectraCtrl), new UIPropertyMetadata(CurveDrawModeEnum.Spline, new PropertyChangedCallback(StyleChanged)));

        /// <summary>
        /// The distance in nanometres that Min and Max move on each button tick or key press, and
        /// the grid that Round snaps drag results to; a value of 0 makes Round return 0.
        /// </summary>
        public static readonly DependencyProperty StepSizeProperty =
                       DependencyProperty.Register("StepSize", typeof(double), typeof(ZisSpectraCtrl),
                                                   new UIPropertyMetadata(10.0, new PropertyChangedCallback(StyleChanged))); // default 10

        /// <summary>
        /// No default is given, so it starts at 0.0; it is the left edge of the visible window in
        /// nanometres, and a change marks the brush, scale and curve dirty.
        /// </summary>
        public static readonly DependencyProperty MinProperty =
                       DependencyProperty.Register("Min", typeof(double), typeof(ZisSpectraCtrl),
                                                   new UIPropertyMetadata(new PropertyChangedCallback(StyleChanged)));

        /// <summary>
        /// The right edge of the visible window, 0.0 until set. CreateSpectraBrush and the position
        /// mapping divide by Max - Min.
        /// </summary>
        public static readonly DependencyProperty MaxProperty =
                       DependencyProperty.Register("Max", typeof(double), typeof(ZisSpectraCtrl),
                                                   new UIPropertyMetadata(new PropertyChangedCallback(StyleChanged)));

        /// <summary>
        /// Moves never push Min below this value, and DrawScale skips any tick whose own wavelength
        /// is below it.
        /// </summary>
        public static readonly DependencyProperty LowerLimitProperty =
                       DependencyProperty.Register("LowerLimit", typeof(double), typeof(ZisSpectraCtrl),
                                                   new UIPropertyMetadata(200.0, new PropertyChangedCallback(StyleChanged))); // default 200

        /// <summary>
        /// Moves and the End key never push Max above this value.
        /// </summary>
        public static readonly DependencyProperty UpperLimitProperty =
                       DependencyProperty.Register("UpperLimit", typeof(double), typeof(ZisSpectraCtrl),
                                                   new UIPropertyMetadata(1200.0, new PropertyChangedCallback(StyleChanged))); // default 1200

        /// <summary>
        /// defines the center wave length, when changed calculates Min and Max
        /// </summary>
        public static readonly DependencyProperty CenterWaveLengthProperty =
                       DependencyProperty.Register("CenterWaveLength", typeof(double), typeof(ZisSpectraCtrl),
                                                   new UIPropertyMetadata(800.0, new PropertyChangedCallback(StyleChanged)));

        /// <summary>
        /// Defines Bandwidth in nm, when changed calculates Min and Max
        /// </summary>
        public static readonly DependencyProperty BandWidthProperty =
                       DependencyProperty.Register("BandWidth", typeof(double), typeof(ZisSpectraCtrl),
                                                    new UIPropertyMetadata(500.0, new PropertyChangedCallback(StyleChanged)));

        /// <summary>
        /// Used as the spectra rectangle's fixed height only in the above and below modes; in
        /// CurveInSpectra the height is NaN and the rectangle stretches.
        /// </summary>
        public static readonly DependencyProperty RainbowHeightProperty =
                       DependencyProperty.Register("RainbowHeight", typeof(double), typeof(ZisSpectraCtrl),
                                                   new UIPropertyMetadata(50.0, new PropertyChangedCallback(StyleChanged)));



        /// <summary>
        /// With Buttons, left and right
        /// </summary>
        public static readonly DependencyProperty WithButtonsProperty =
                       DependencyProperty.Register("WithButtons", typeof(bool), typeof(ZisSpectraCtrl),
                                                   new UIPropertyMetadata(true, new PropertyChangedCallback(StyleChanged)));

        /// <summary>
        /// DefinesGet or Set Is a CU-rve inside the Spectra, or below the Spectra, if Rainow is visible and Curvedisplay is Below Spectra
        /// </summary>
        public static readonly DependencyProperty ShowCurveProperty =
                       DependencyProperty.Register("ShowCurve", typeof(bool), typeof(ZisSpectraCtrl),
                                                   new UIPropertyMetadata(true, new PropertyChangedCallback(StyleChanged)));

        /// <summary>
        /// Read only as the divisor of the small-tick skip count in DrawSpectra; the small ticks
        /// themselves are always drawn every 10 nm.
        /// </summary>
        public static readonly DependencyProperty ScaleSmallProperty =
                       DependencyProperty.Register("ScaleSmall", typeof(double), typeof(ZisSpectraCtrl), new UIPropertyMetadata(10.0, new PropertyChangedCallback(StyleChanged)));

        /// <summary>
        /// Read only in the skip counts: ScaleLarge / ScaleMiddle for the middle ticks and
        /// ScaleMiddle / ScaleSmall for the small ticks. The middle ticks are always 50 nm apart.
        /// </summary>
        public static readonly DependencyProperty ScaleMiddleProperty =
                       DependencyProperty.Register("ScaleMiddle", typeof(double), typeof(ZisSpectraCtrl), new UIPropertyMetadata(50.0, new PropertyChangedCallback(StyleChanged)));


        /// <summary>
        /// Spacing in nanometres of the tallest, labelled ticks, truncated to int when passed to
        /// DrawScale; a value below 1 truncates to 0, and DrawScale then draws nothing for that
        /// pass.
        /// </summary>
        public static readonly DependencyProperty ScaleLargeProperty =
                       DependencyProperty.Register("ScaleLarge", typeof(double), typeof(ZisSpectraCtrl), new UIPropertyMetadata(100.0, new PropertyChangedCallback(StyleChanged)));

        /// <summary>
        /// Stroke brush of every tick line drawn by ScaleLine.
        /// </summary>
        public static readonly DependencyProperty ScaleColorProperty =
                       DependencyProperty.Register("ScaleColor", typeof(Brush), typeof(ZisSpectraCtrl), new UIPropertyMetadata(new SolidColorBrush(Colors.Yellow), new PropertyChangedCallback(StyleChanged)));

        /// <summary>
        /// The field names are lower camel case, but StyleChanged sees the registered name
        /// "ScaleFontSize". The value is in points, and the layout converts it to pixels with * 96
        /// / 72, so the default 10 gives about 13.33 px.
        /// </summary>
        public static readonly DependencyProperty scaleFontSizeProperty = DependencyProperty.Register("ScaleFontSize", typeof(Double), typeof(ZisSpectraCtrl), new PropertyMetadata(10.0, new PropertyChangedCallback(StyleChanged)));

        /// <summary>
        /// Applied to every scale label and laser label TextBlock.
        /// </summary>
        public static readonly DependencyProperty scaleFontWeightProperty = DependencyProperty.Register("ScaleFontWeight", typeof(FontWeight), typeof(ZisSpectraCtrl), new PropertyMetadata(FontWeights.Normal, new PropertyChangedCallback(StyleChanged)));

        /// <summary>
        /// Applied to every scale label and laser label TextBlock.
        /// </summary>
        public static readonly DependencyProperty scaleFontFamilyProperty = DependencyProperty.Register("ScaleFontFamily", typeof(FontFamily), typeof(ZisSpectraCtrl), new PropertyMetadata(new FontFamily("LTFrutiger Next Regular"), new PropertyChangedCallback(StyleChanged)));

        /// <summary>
        /// Applied to every scale label and laser label TextBlock.
        /// </summary>
        public static readonly DependencyProperty scaleFontStyleProperty = DependencyProperty.Register("ScaleFontStyle", typeof(FontStyle), typeof(ZisSpectraCtrl), new PropertyMetadata(FontStyles.Normal, new PropertyChangedCallback(StyleChanged)));

        /// <summary>
        /// Applied to every scale label and laser label TextBlock.
        /// </summary>
        public static readonly DependencyProperty scaleFontStretchProperty = DependencyProperty.Register("ScaleFontStretch", typeof(FontStretch), typeof(ZisSpectraCtrl), new PropertyMetadata(FontStretches.Normal, new PropertyChangedCallback(StyleChanged)));

        /// <summary>
        /// Foreground of the scale labels and the laser labels, whereas ScaleColor paints the tick
        /// lines.
        /// </summary>
        public static readonly DependencyProperty scaleTextColorProperty = DependencyProperty.Register("ScaleTextColor", typeof(Brush), typeof(ZisSpectraCtrl), new PropertyMetadata(new SolidColorBrush(Colors.White), new PropertyChangedCallback(StyleChanged)));

        /// <summary>
        /// This sequence is only null-checked and counted by GetLaserLineCount; the wavelengths
        /// that are drawn come from LaserLinesAsDoubleArray.
        /// </summary>
        public static readonly DependencyProperty LaserLinesProperty = DependencyProperty.Register("LaserLines", typeof(IEnumerable), typeof(ZisSpectraCtrl), new PropertyMetadata( new PropertyChangedCallback(StyleChanged)));

        /// <summary>
        /// Holds the laser wavelengths that DrawLaserLines places and labels. StyleChanged skips
        /// the redraw when an empty collection replaces null, or when anything non-null replaces an
        /// empty collection.
        /// </summary>
        public static readonly DependencyProperty LaserLinesAsDoubleArrayProperty = DependencyProperty.Register("LaserLinesAsDoubleArray", typeof(ObservableCollection<double>), typeof( ZisSpectraCtrl ), new PropertyMetadata( new PropertyChangedCallback( StyleChanged ) ) );

        /// <summary>
        /// When false, the scale rebuild leaves ScaleArea empty with height 0, and DrawLaserLines
        /// adds no labels.
        /// </summary>
        public static readonly DependencyProperty ShowScaleProperty =
                       DependencyProperty.Register("ShowScale", typeof(bool), typeof(ZisSpectraCtrl),
                                                   new PropertyMetadata(true, new PropertyChangedCallback(StyleChanged)));

        public IEnumerable LaserLines
        {
            get { return (IEnumerable)GetValue(LaserLinesProperty); }
            // SetValue already runs StyleChanged when the value differs, which calls UpdateStyle,
            // so setting from code redraws twice. Bindings and styles bypass this wrapper and
            // redraw only through StyleChanged. The same pattern holds for the other wrappers.
            set
            {
                SetValue(LaserLinesProperty, value);
                UpdateStyle();
            }
        }

        public ObservableCollection<double> LaserLinesAsDoubleArray
        {
            get { return (ObservableCollection<double>)GetValue( LaserLinesAsDoubleArrayProperty ); }
            set
            {
                SetValue( LaserLinesAsDoubleArrayProperty , value );
                 UpdateStyle();
            }
        }

        public FontWeight ScaleFontWeight
        {
            get { return (FontWeight)GetValue(scaleFontWeightProperty); }
            set
            {
                SetValue(scaleFontWeightProperty, value);
                UpdateStyle();
            }
        }

        public FontFamily ScaleFontFamily
        {
            get { return (FontFamily)GetValue(scaleFontFamilyProperty); }
            set
            {
                SetValue(scaleFontFamilyProperty, value);
                UpdateStyle();
            }
        }

        public FontStyle ScaleFontStyle
        {
            get { return (FontStyle)GetValue(scaleFontStyleProperty); }
            set
            {
                SetValue(scaleFontStyleProperty, value);
                UpdateStyle();
            }
        }

        public FontStretch ScaleFontStretch
        {
            get { return (FontStretch)GetValue(scaleFontStretchProperty); }
            set
            {
                SetValue(scaleFontStretchProperty, value);
                UpdateStyle();
            }
        }

        public Brush ScaleTextColor
        {
            get { return (Brush)GetValue(scaleTextColorProperty); }
            set
            {
                SetValue(scaleTextColorProperty, value);
                UpdateStyle();
            }
        }

        public bool WithButtons
        {
            get { return (bool)GetValue(WithButtonsProperty); }
            set
            {
                SetValue(WithButtonsProperty, value);
                UpdateStyle();
            }
        }

        /// <summary>
        /// Get or Set Is a CU-rve inside the Spectra, or below the Spectra, if Rainow is visible and Curvedisplay is Below Spectra
        /// </summary>
        public bool ShowCurve
        {
            get { return (bool)GetValue(ShowCurveProperty); }
            set
            {
                SetValue(ShowCurveProperty, value);
                UpdateStyle();
            }
        }

        /// <summary>
        /// source of the child elements
        /// </summary>
        public IEnumerable CurveItemsSource
        {
            get { return (IEnumerable)GetValue(CurveItemsSourceProperty); }
            set
            {
                SetValue(CurveItemsSourceProperty, value);
                UpdateStyle();
            }
        }

        /// <summary>
        /// child element's datatemplate
        /// </summary>
        public DataTemplate CurveItemTemplate
        {
            get { return (DataTemplate)GetValue(CurveItemTemplateProperty); }
            set
            {
                SetValue(CurveItemTemplateProperty, value);
                UpdateStyle();
            }
        }

        /// <summary>
        /// Defines the Scale Color
        /// </summary>
        public Brush ScaleColor
        {
            get { return (Brush)GetValue(ScaleColorProperty); }
            set
            {
                SetValue(ScaleColorProperty, value);
                UpdateStyle();
            }
        }

        public double ScaleFontSize
        {
            get { return (double)GetValue(scaleFontSizeProperty); }
            set
            {
                SetValue(scaleFontSizeProperty, value);
                UpdateStyle();
            }
        }

        public double ScaleSmall
        {
            get { return (double)GetValue(ScaleSmallProperty); }
            set
            {
                SetValue(ScaleSmallProperty, value);
                // Setting the flag here, as well as in StyleChanged, forces a scale rebuild even
                // when the value is unchanged and SetValue raises no callback.
                scaleDirty = true;
                UpdateStyle();
            }
        }

        public double ScaleMiddle
        {
            get { return (double)GetValue(ScaleMiddleProperty); }
            set
            {
                SetValue(ScaleMiddleProperty, value);
                scaleDirty = true;
                UpdateStyle();
            }
        }

        public double ScaleLarge
        {
            get { return (double)GetValue(ScaleLargeProperty); }
            set
            {
                SetValue(ScaleLargeProperty, value);
                scaleDirty = true;
                UpdateStyle();
            }
        }

        public double RainbowHeight
        {
            get { return (double)GetValue(RainbowHeightProperty); }
            set
            {
                SetValue(RainbowHeightProperty, value);
                UpdateStyle();
            }
        }

        /// <summary>
        /// Defines the DisplayMode, Chart inside (top) Spectra, below the Spectra or without the Spectra
        /// </summary>
        public CurveDisplayModeEnum CurveDisplayMode
        {
            get { return (CurveDisplayModeEnum)GetValue(CurveDisplayModeProperty); }
            set
            {
                SetValue(CurveDisplayModeProperty, value);
                UpdateStyle();
            }
        }


        public CurveDrawModeEnum CurveDrawMode
        {
            get { return (CurveDrawModeEnum)GetValue(CurveDrawModeProperty); }
            set
            {
                SetValue(CurveDrawModeProperty, value);
                UpdateStyle();
            }
        }

        public double StepSize
        {
            get { return (double)GetValue(StepSizeProperty); }
            set
            {
                SetValue(StepSizeProperty, value);
                UpdateStyle();
            }
        }

        public double Min
        {
            get { return (double)GetValue(MinProperty); }
            set
            {
                // The equality guard skips SetValue and the full redraw when a move or drag
                // assigns the value Min already has.
                if (this.Min != value)
                {
                    SetValue(MinProperty, value);
                    spectraBrushDirty = true;
                    scaleDirty = true;
                    curveDirty = true;
                    UpdateStyle();
                }
            }
        }

        public double Max
        {
            get { return (double)GetValue(MaxProperty); }
            set
            {
                // Same guard as Min: an unchanged Max costs no redraw.
                if (this.Max != value)
                {
                    SetValue(MaxProperty, value);
                    spectraBrushDirty = true;
                    scaleDirty = true;
                    curveDirty = true;
                    UpdateStyle();
                }
            }
        }

        /// <summary>
        /// Gets or Sets the CenterWaveLength, used to calculate Min/Max Value, should be 1/2 BandWidth 
        /// </summary>
        public double CenterWaveLength
        {
            get { return (double)GetValue(CenterWaveLengthProperty); }
            set
            {
                // StyleChanged reacts by calling CalcMinMaxFromCenterWaveLength, so assigning this
                // replaces any Min and Max set earlier.
                SetValue(CenterWaveLengthProperty, value);
                UpdateStyle();
            }
        }

        public double BandWidth
        {
            get { return (double)GetValue(BandWidthProperty); }
            set
            {
                SetValue(BandWidthProperty, value);
                UpdateStyle();
            }
        }

        /// <summary>
        /// Lowest wavelength the visible range can be moved to
        /// </summary>
        public double LowerLimit
        {
            get { return (double)GetValue(LowerLimitProperty); }
            set
            {
                SetValue(LowerLimitProperty, value);
                UpdateStyle();
            }
        }

        /// <summary>
        /// Highest wavelength the visible range can be moved to
        /// </summary>
        public double UpperLimit
        {
            get { return (double)GetValue(UpperLimitProperty); }
            set
            {
                SetValue(UpperLimitProperty, value);
                UpdateStyle();
            }
        }

        public bool ShowScale
        {
            get { return (bool)GetValue(ShowScaleProperty); }
            set
            {
                SetValue(ShowScaleProperty, value);
                scaleDirty = true;
                UpdateStyle();
            }
        }

        #endregion

        #region Implementation / Prortected/ Private

        /// <summary>
        /// A shared callback for every registered property, which tells them apart by the
        /// registered name string, so renaming a registration means editing these comparisons. d is
        /// always this control, because each property is registered with ZisSpectraCtrl as owner.
        /// The method ends with UpdateStyle, except on the two early returns.
        /// </summary>
        private static void StyleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Recomputes Min and Max through their CLR setters, and each of those redraws if its
            // value changes. With the defaults 800 and 500, the window becomes 550..1050.
            if (e.Property.Name == "CenterWaveLength" || e.Property.Name == "BandWidth")
            {
                (d as ZisSpectraCtrl).CalcMinMaxFromCenterWaveLength();
                (d as ZisSpectraCtrl).spectraBrushDirty = true;
                (d as ZisSpectraCtrl).scaleDirty = true;
                (d as ZisSpectraCtrl).curveDirty = true;
            }

            // Reached when Min or Max changes through a binding rather than the wrapper; all three
            // parts depend on the window.
            if (e.Property.Name == "Min" || e.Property.Name == "Max")
            {
                (d as ZisSpectraCtrl).spectraBrushDirty = true;
                (d as ZisSpectraCtrl).scaleDirty = true;
                (d as ZisSpectraCtrl).curveDirty = true;
            }

            if (e.Property.Name == "CurveDrawMode")
            {
                (d as ZisSpectraCtrl).curveDirty = true;
            }

            if( e.Property.Name == "CurveDisplayMode" )
            {
                (d as ZisSpectraCtrl).curveDirty = true;
            }

           // Both the scale and the curve depend on the laser lines, because DrawScale sizes
           // ScaleArea and places its labels by the laser count.
           if( e.Property.Name == "LaserLines" || e.Property.Name == "LaserLinesAsDoubleArray")
           {
               // When an empty collection replaces null, the method returns before UpdateStyle, so
               // nothing is marked or redrawn.
               if( e.Property.Name == "LaserLinesAsDoubleArray" && e.OldValue == null && e.NewValue != null && ((ObservableCollection < double>)e.NewValue).Count == 0)
               {
                   return ;
               }
               // When the old collection was empty and the new one is non-null, whatever it holds,
               // the method also returns without a redraw.
               if( e.Property.Name == "LaserLinesAsDoubleArray" && e.OldValue != null && ((ObservableCollection<double>)e.OldValue).Count == 0 && e.NewValue != null )
               {
                   return;
               }
               (d as ZisSpectraCtrl).curveDirty = true;
               (d as ZisSpectraCtrl).scaleDirty = true;
           }

           // The tick spacing values feed only the scale.
           if (e.Property.Name == "ScaleSmall" || e.Property.Name == "ScaleLarge" || e.Property.Name == "ScaleMiddle")
            {
                (d as ZisSpectraCtrl).scaleDirty = true;
            }
            (d as ZisSpectraCtrl).UpdateStyle();
        }

        private void UpdateStyle()
        {
            // Reset first so the curve area takes its size from its grid row in every mode.
            CurveArea.Height = double.NaN;

            // Curve on top: row 0 takes the remaining space (star), and row 1 sizes to the
            // rectangle, fixed at RainbowHeight.
            if (CurveDisplayMode == CurveDisplayModeEnum.CurveAboveSpectra)
            {
                SpectraRect.Height = RainbowHeight;

                Grid.SetRow(CurveArea, 0);
                Grid.SetRow(SpectraRect, 1);
                this.SubGrid.RowDefinitions[0].Height = new GridLength(1, GridUnitType.Star);
                this.SubGrid.RowDefinitions[1].Height = new GridLength(1, GridUnitType.Auto);
            }
            else if (CurveDisplayMode == CurveDisplayModeEnum.CurveInSpectra)
            {
                // Curve inside: both elements share row 0 with NaN heights so they overlay and
                // stretch, and row 1 is collapsed to zero height.
                this.SpectraRect.Height = double.NaN;
                this.CurveArea.Height = double.NaN;
                Grid.SetRow(this.SpectraRect, 0);
                Grid.SetRow(this.CurveArea, 0);
                this.SubGrid.RowDefinitions[0].Height = new GridLength(1, GridUnitType.Star);
                this.SubGrid.RowDefinitions[1].Height = new GridLength(0);
            }
            else if (CurveDisplayMode == CurveDisplayModeEnum.CurveBelowSpectra) // CurveBelow
            {
                // Curve below: the rectangle sits in the auto-sized top row at RainbowHeight, and
                // the curve fills the star row under it. A mode matching none of the three
                // branches leaves the rows as they were.
                SpectraRect.Height = RainbowHeight;

                Grid.SetRow(SpectraRect, 0);
                Grid.SetRow(CurveArea, 1);
                this.SubGrid.RowDefinitions[0].Height = new GridLength(1, GridUnitType.Auto);
                this.SubGrid.RowDefinitions[1].Height = new GridLength(1, GridUnitType.Star);
            }

            // The visibility checks before each assignment avoid setting properties that already
            // hold the target value.
            if (WithButtons)
            {
                if (LeftButton.Visibility != Visibility.Visible)
                {
                    LeftButton.Visibility = Visibility.Visible;
                }
                if (RightButton.Visibility != Visibility.Visible)
                {
                    RightButton.Visibility = Visibility.Visible;
                }

                // OldButtonWidth is 0 until the buttons have been hidden once, so the XAML width
                // is kept until then.
                if (OldButtonWidth != 0)
                {
                    LeftButton.Width = OldButtonWidth;
                    RightButton.Width = OldButtonWidth;
                }

                // The SizeWE cursor marks the rectangle as draggable; the drag handlers ignore
                // input when WithButtons is false.
                if (SpectraRect.Cursor != Cursors.SizeWE)
                {
                    SpectraRect.Cursor = Cursors.SizeWE;
                }
            }
            else
            {
                // Hidden still reserves layout space, so the widths are also set to 0 below to
                // give that space back.
                if (LeftButton.Visibility != Visibility.Hidden)
                {
                    LeftButton.Visibility = Visibility.Hidden;
                }
                if (RightButton.Visibility != Visibility.Hidden)
                {
                    RightButton.Visibility = Visibility.Hidden;
                }

                // The width is saved only while it is nonzero, so hiding twice in a row does not
                // overwrite the saved width with 0.
                if (LeftButton.Width != 0)
                {
                    OldButtonWidth = LeftButton.Width;
                }
                LeftButton.Width = 0;
                RightButton.Width = 0;

                if (SpectraRect.Cursor != null)
                {
                    SpectraRect.Cursor = null;
                }
            }

            // Drawing runs after the layout changes so it sees the current button visibility and
            // width.
            DrawSpectra();
        }
        
        /// <summary>
        /// Calculates Min/Max from center wavelength if band width = max-min
        /// </summary>
        public void CalcMinMaxFromCenterWaveLength()
        {
            // The window is symmetric about the centre: centre 800 and bandwidth 500 give Min 550
            // and Max 1050. Each assignment goes through a guarded setter, so an unchanged edge
            // causes no redraw.
            Min = CenterWaveLength - BandWidth / 2;
            Max = CenterWaveLength + BandWidth / 2;
            // if band width changes must recalc the spectrabar, and the scale
        }

        /// <summary>
        /// Creates/Recreate the SpectrBrush if dirty flag is set
        /// </summary>
        private void CreateSpectraBrush()
        {
            // The brush is built only when flagged, and the flag is cleared first.
            if (spectraBrushDirty)
            {
                spectraBrushDirty = false;

                SpectraBrush = new LinearGradientBrush();
                // Relative coordinates from the left edge to the right edge, so the gradient spans
                // the element's full width at any size.
                SpectraBrush.StartPoint = new Point(0, 0);
                SpectraBrush.EndPoint = new Point(1, 0);

                GradientStopCollection TmpCollection = new GradientStopCollection();

                // One stop per nanometre, from Min up to but not including Max, at offset (i -
                // Min) / (Max - Min). With 550..1050 that gives 500 stops, and 800 lands at 0.5.
                // When Max <= Min the loop adds no stops, and a fractional Min is truncated by the
                // int cast in CalcColor.
                for (double i = Min; i < Max; i += 1)
                {
                    TmpCollection.Add(new GradientStop(CalcColor((int)i), (i - Min) / (Max - Min)));
                }
                SpectraBrush.GradientStops = TmpCollection;
            }
        }

        /// <summary>
        /// Draws the Spectra 
        /// </summary>
        private void DrawSpectra()
        {
            CreateSpectraBrush();

            // Compares references, so the background is only reassigned after CreateSpectraBrush
            // has built a new brush object.
            if (SpectraRect.Background != SpectraBrush)
            {
                SpectraRect.Background = SpectraBrush;
            }

            // Clearing ScaleArea also removes any laser labels, which is why the laser lines are
            // redrawn after the scale. Height 0 lets DrawScale choose the height on the first tick
            // it draws.
            if (scaleDirty)
            {
                scaleDirty = false;
                ScaleArea.Children.Clear();
                ScaleArea.Height = 0;

                if (ShowScale)
                {
                    // Large ticks are 8 px high and labelled, with no skipping. Each finer pass
                    // skips indices that coincide with the coarser ticks: with the defaults, the
                    // middle pass skips every 2nd index (0, 100, 200 nm...) and the small pass
                    // every 5th (0, 50, 100 nm...).
                    DrawScale((int)ScaleLarge, MaxScaleHeight, 0, true);
                    DrawScale( 50, 5, (int)(ScaleLarge / ScaleMiddle), false);
                    DrawScale(10, 3, (int)(ScaleMiddle / ScaleSmall), false);
                }

                OrigScaleWidth = ScaleArea.ActualWidth;
            }

            // Runs after the scale block because the laser labels are added into ScaleArea, which
            // the scale rebuild empties.
            if (curveDirty)
            {
                DrawLaserLines();
                curveDirty = false;
            }
        }

        /// <summary>
        /// returns the panel, inside the Thumb control's ControlTemplate
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private Panel GetThumbPanel(Visual value)
        {
             // At each level only the first child is examined: a Panel is returned, anything else
             // is searched recursively, and later siblings are never reached. A child with no
             // children of its own ends the search with null.
             int childrenCount = VisualTreeHelper.GetChildrenCount(value);
             for (int i = 0; i < childrenCount; i++)
             {
                 Visual v = (Visual)VisualTreeHelper.GetChild(value, i);

                 if (v is Panel)
                 {
                     return v as Panel;
                 }
                 else
                     return GetThumbPanel(v);
             }
             return null;
        }

        /// <summary>
        /// Draws the LaserLines, if LaserLines are null, no lines 
        /// </summary>
        private void DrawLaserLines()
        {
            // The count comes from LaserLines, while the positions come from
            // LaserLinesAsDoubleArray, so both must be non-null for anything to be drawn.
            if (this.LaserLines == null)
            {
                return;
            }

            long Count = GetLaserLineCount();

            if (Count == 0)
            {
                return;
            }

            Rect r = new Rect();
            Panel p = GetThumbPanel( SpectraRect );

            r.X = 0;
            r.Y = 0;
            r.Width = SpectraRect.ActualWidth;
            r.Height = SpectraRect.ActualHeight;

            // Positions on the rectangle's first and last pixel columns are excluded.
            int start = 1 ; 
            int end = (int)( SpectraRect.ActualWidth  - 1 );

            int x1;
            int w = (int)SpectraRect.ActualWidth;
            double valDiff = Max - Min;
            
            if( LaserLines != null  && LaserLinesAsDoubleArray  != null )
            {
                foreach (double dx in LaserLinesAsDoubleArray)
                {
                    double d = (double)(dx);
                    // Maps the wavelength linearly onto the rectangle's width and rounds half up.
                    // With Min 550, Max 1050 and width 500, the value 800 maps to (250 * 500 / 500
                    // + 0.5), truncated to 250.
                    x1 = (int)((d - Min) * w / valDiff + 0.5);
                    if (x1 >= start && x1 <= end)
                    {
                        double LeftHeight = this.ActualHeight;

                        if (LeftHeight == 0)
                            LeftHeight = 100;

                        if (ShowScale)
                        {
                            // ScaleArea spans the left button too, so the x position is shifted
                            // right by that button's width to line up with the bar.
                            x1 += (int)LeftButton.ActualWidth;

                            // The text is a dash followed by the truncated wavelength, so 532.7
                            // prints as "-532".
                            string DrawString = String.Format( "-{0:D}", (int)d );

                            TextBlock t = new TextBlock();

                            t.Text = DrawString;
                            t.Foreground = this.ScaleTextColor;
                            t.FontStretch = ScaleFontStretch;
                            t.FontFamily = ScaleFontFamily;
                            t.FontStyle = ScaleFontStyle;
                            t.FontWeight = ScaleFontWeight;
                            t.FontSize = ScaleFontSize;

                            ScaleArea.Children.Add( t );

                            Size s = new Size(ScaleArea.ActualWidth, ScaleArea.ActualHeight);
                            // Measuring before layout gives DesiredSize, which is needed now to
                            // centre the label and fix its width.
                            t.Measure( s );
                            t.Width = t.DesiredSize.Width;

                            t.HorizontalAlignment = HorizontalAlignment.Left;
                            Canvas.SetLeft( t, x1 - t.DesiredSize.Width / 2 );
                            // Places the label above the tick band: 8 px plus the font height in
                            // pixels, about 21.33 px with font size 10.
                            Canvas.SetBottom( t, MaxScaleHeight + ScaleFontSize * 96 / 72 );
                            
                            // Rotating -90 degrees about the label's own centre makes it read
                            // bottom to top while keeping it centred on x1.
                            t.RenderTransform = new RotateTransform(-90f, t.DesiredSize.Width/2, t.DesiredSize.Height/2);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// calculate the Pixelcolor for the Spectrabar, color i defined with wavelength
        /// </summary>
        /// <param name="Wavelength">wavelength 0..2000 </param>
        /// <returns>color value</returns>
        private System.Windows.Media.Color CalcColor(long Wavelength)
        {
            // Wavelengths at or below 100 and at or above 1200 are black. The others index the
            // table at Wavelength - 100, so only indices 1 through 1099 are ever read.
            if (Wavelength <= 100 || Wavelength >= 1200)
                return System.Windows.Media.Color.FromRgb(0, 0, 0);

            return Util. SpectraTableTool.color_table[Wavelength - 100];
        }

        /// <summary>
        /// the sizechanged event, if size changed redraw canvas
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnSpectraRectSizeChanged(object sender, System.Windows.SizeChangedEventArgs e)
        {
            // The gradient brush uses relative coordinates and needs no rebuild, but the pixel
            // positions of the laser lines change with the width.
            curveDirty = true;
            UpdateStyle();
        }

        /// <summary>
        /// Sizeevent of the ScaleWindows, Redraw Scale
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnScaleSizeChanged(object sender, System.Windows.SizeChangedEventArgs e)
        {
            // Tick positions depend on ScaleArea.ActualWidth, and the rebuild also repeats a draw
            // that DrawScale deferred while the width was 0.
            scaleDirty = true;
            curveDirty = true;
            UpdateStyle();
        }

        /// <summary>
        /// Sizeevent of the Buttons, marks Scale and Curve for redraw
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnButtonSizeChanged(object sender, System.Windows.SizeChangedEventArgs e)
        {
            // Only marks the parts dirty; they are redrawn at the next UpdateStyle or DrawSpectra,
            // since the button width offsets both scale and labels.
            scaleDirty = true;
            curveDirty = true;
        }

        private void MoveLeft()
        {
            // Raises Min and Max by StepSize while Max stays within UpperLimit. Otherwise it pins
            // Max to UpperLimit and keeps the width: 550..1050 with step 10 gives 560..1060, while
            // Max 1195 with width 500 gives 700..1200.
            if (Max + StepSize <= this.UpperLimit && Min + StepSize <= UpperLimit)
            {
                Min += StepSize;
                Max += StepSize;
            }
            else
            {
                double range = Max - Min;
                Max = this.UpperLimit;
                Min = Max - range;
            }
            DrawSpectra();
        }

        private void MoveRight()
        {
            // Lowers both edges by StepSize while Min stays at or above LowerLimit, otherwise pins
            // Min to LowerLimit and keeps the width. Each setter redraws on its own when its value
            // changes.
            if (Min - StepSize >= LowerLimit && Max - StepSize >= LowerLimit)
            {
                Min -= StepSize;
                Max -= StepSize;
            }
            else
            {
                double range = Max - Min;
                Min = LowerLimit;
                Max = Min + range;
            }
        }

        private void OnLeftTimedEvent(Object source, EventArgs e)
        {
            // DispatcherTimer ticks run on the UI thread, so each tick performs one move while the
            // button is held.
            lock (new object())
            {
                MoveLeft();
            }
        }

        private void OnRightTimedEvent(Object source, EventArgs e)
        {
            lock (new object())
            {
                MoveRight();
            }

        }

        protected void RightButtonClick(object sender, MouseButtonEventArgs e)
        {
            // Focus lets the arrow keys reach OnKeyDown afterwards, and mouse capture ensures the
            // release event arrives even if the pointer leaves the button, which stops the repeat
            // timer.
            this.Focus();
            ((UIElement)sender).CaptureMouse();
            MouseRightTimer.Start();
        }

        protected void LeftButtonClick(object sender, MouseButtonEventArgs e)
        {
            this.Focus();
            ((UIElement)sender).CaptureMouse();
            MouseLeftTimer.Start();
            // The left button moves once right away on press; the right button instead moves once
            // on release, in RightButtonLoose.
            MoveLeft();
        }

        protected void RightButtonLoose(object sender, MouseButtonEventArgs e)
        {
            ((UIElement)sender).ReleaseMouseCapture();
            MouseRightTimer.Stop();
            // Stops the repeat, then makes one final step down.
            MoveRight();
        }

        protected void LeftButtonLoose(object sender, MouseButtonEventArgs e)
        {
            ((UIElement)sender).ReleaseMouseCapture();
            MouseLeftTimer.Stop();
        }

        private void DragStarted(object sender, DragStartedEventArgs e)
        {
            this.Focus();
            if (!WithButtons)
            {
                return;
            }
            // Saves the window at the start of the drag, because the delta handler subtracts
            // HorizontalChange from these saved values, treating it as the total offset since the
            // drag began.
            StartMin = Min;
            StartMax = Max;
        }


        private void OnDragDeltaMiddle(object sender, DragDeltaEventArgs e)
        {
            if (!WithButtons)
            {
                return;
            }

            // cf is nanometres per pixel: 500 nm over 500 px gives 1. A drag of +30 px then moves
            // both edges down by 30 nm, so the bar follows the pointer.
            double cf = (Max - Min) / SpectraRect.ActualWidth;
            double move = cf * e.HorizontalChange;

            // Dragging left raises the window; past UpperLimit it is pinned there with its width
            // kept. Only the unclamped branches snap to StepSize through Round.
            if (move < 0)
            {
                if (StartMax - move < UpperLimit)
                {
                    Max = Round(StartMax - move);
                    Min = Round(StartMin - move);
                }
                else
                {
                    double magnitude = StartMax - StartMin;
                    Max = this.UpperLimit;
                    Min = Max - magnitude;
                }
            }
            else
            {
                // Dragging right lowers the window, and it is pinned at LowerLimit once StartMin -
                // move would reach it.
                if (StartMin - move > LowerLimit)
                {
                    Max = Round(StartMax - move);
                    Min = Round(StartMin - move);
                }
                else
                {
                    double magnitude = StartMax - StartMin;
                    Min = LowerLimit;
                    Max = Min + magnitude;
                }
            }
        }

        private double Round(double dValue)
        {
            if (StepSize == 0)
            {
                return 0;
            }
            if (StepSize < 1e-50)
            {
                return dValue;
            }
            // Rounds half up to the nearest multiple of StepSize: with step 10, 574.9 gives 570
            // and 575 gives 580. A step of exactly 0 returns 0, and any step below 1e-50,
            // including negatives, returns the value unchanged.
            return Math.Floor(dValue / StepSize + 0.5) * StepSize;
        }

        private long GetLaserLineCount()
        {
            long Count = 0;

            if (LaserLines != null)
            {
                // IEnumerable has no Count, so the items are counted by walking the sequence.
                System.Collections.IEnumerator enumerator = LaserLines.GetEnumerator();
                if (enumerator != null)
                {
                    // Reset is called before counting; an enumerator from an iterator method
                    // (yield return) throws NotSupportedException on Reset.
                    enumerator.Reset();                    
                    while (enumerator.MoveNext())
                    {
                        Count = Count + 1;
                    }
                }
            }
            return Count;
        }

        /// <summary>
        /// Draws the Scale, if nStep=0, no draw sets the dirty flag, only draw if >0
        /// </summary>
        /// <param name="nStep">wavelength difference between the lines (10, 50, 100) nm</param>
        /// <param name="dSize">Heigth of the lines</param>
        /// <param name="nLeak">every line whose index % nLeak = 0 is skipped, 0 -> all lines drawn</param>
        /// <param name="bText">set or not to text</param>
        protected void DrawScale(int nStep, double dSize, int nLeak, bool bText)
        {
            // The laser count decides the scale height and the label rows below.
            long nLaserCount = GetLaserLineCount();

            // Setting scaleDirty again makes the next DrawSpectra retry. A zero width happens
            // before the first layout, and OnScaleSizeChanged triggers that retry once a size
            // arrives.
            if (nStep == 0)
            {
                scaleDirty = true;
                return;
            }

            if (ScaleArea.ActualWidth == 0)
            {
                scaleDirty = true;
                return;
            }

            int x1, x2;
            Rect r = new Rect();
            r.X = 0;
            r.Y = 0;
            r.Width = ScaleArea.ActualWidth;
            r.Height = ScaleArea.ActualHeight;
            
            // Ticks are kept between the two buttons, one pixel in from each side.
            int startX =(int)LeftButton.ActualWidth + 1;
            int endX = (int)(r.Width -1);
            int lineTop;

            // The pixel width between the buttons that Max - Min maps onto.
            int  w = (int)(r.Right - r.Left - 2 * LeftButton.ActualWidth);

            double valDiff = Max - Min;
            int intSize = (int)dSize;

            for (int j = 0; j < 2; j++)
            {
                int nLeakTmp = -1;
                double lastTextLeft = 0;
                double lastTextWidth = 0;

                // Wavelengths run from 0 in nStep increments up to Max. The position and text are
                // taken before the increment, so wavelength - nStep below is the current tick's
                // value. nLeakTmp starts at -1, so the first index is 0 and is skipped whenever
                // nLeak is nonzero.
                for (double wavelength = 0; wavelength < Max; )
                {
                    x1 = x2 = (int)((wavelength - Min) * w / valDiff + 0.5 + LeftButton.ActualWidth);

                    string DrawString = String.Format("{0:D}", (int)wavelength);
                    wavelength += nStep;
                    nLeakTmp++;
                    if (nLeak != 0 && nLeakTmp % nLeak == 0)
                        continue;

                    // Drops ticks outside the pixel band and ticks below LowerLimit; both checks
                    // run after the skip counter has advanced.
                    if (x1 < startX || x1 > endX || wavelength - nStep < LowerLimit)
                        continue;
                    
                    // The height is chosen once per rebuild, on the first tick that is drawn.
                    // Without laser lines it is the tick band plus one text line (8 + 13.33 px at
                    // size 10); with laser lines it is two thirds of the control height, leaving
                    // room for the rotated labels.
                    if (ScaleArea.Height == 0)
                    {
                        if (nLaserCount == 0)
                        {
                            ScaleArea.Height = MaxScaleHeight + ScaleFontSize * 96 / 72;
                        }
                        else
                        {
                            ScaleArea.Height = 2 * this.ActualHeight / 3;
                        }
                    }

                    // Ticks hang upward from the bottom edge of the area, from lineTop - size down
                    // to lineTop.
                    lineTop = (int)ScaleArea.Height;

                    // The tick line is drawn only on the first of the two passes.
                    if (j == 0)
                    {
                        ScaleLine(x1, (lineTop - intSize), x2, lineTop, ScaleColor, ScaleArea, 1);
                    }

                    if (bText)
                    {
                        TextBlock t = new TextBlock();
                        t.Text = DrawString;
                        t.Foreground = this.ScaleTextColor;
                        t.FontStretch = ScaleFontStretch;
                        t.FontFamily = ScaleFontFamily;
                        t.FontStyle = ScaleFontStyle;
                        t.FontWeight = ScaleFontWeight;
                        t.FontSize = ScaleFontSize;
                        

                        Size s = new Size(ScaleArea.ActualWidth, ScaleArea.ActualHeight);
                        t.Measure( s );

                        Canvas.SetLeft(t, x1 - t.DesiredSize.Width / 2);
                        // With no laser lines the labels sit at the top; otherwise they sit just
                        // under the laser label band. Canvas gives Top precedence when Bottom is
                        // also set.
                        Canvas.SetTop(t, LaserLines == null || nLaserCount == 0 ? 0 : MaxScaleHeight + ScaleFontSize * 96 / 72);
                        Canvas.SetBottom(t, MaxScaleHeight);
                        
                        t.Width = t.DesiredSize.Width;
                        
                        t.HorizontalAlignment = HorizontalAlignment.Left;

                        // A label is kept only if it lies fully between the buttons and starts
                        // right of the previous label's right edge. If the previous label started
                        // at 100 and was 24 px wide, the next one must start beyond 124, which
                        // keeps dense labels from overlapping.
                        if (Canvas.GetLeft(t) + t.Width <= (this.ActualWidth - LeftButton.ActualWidth )
                            && Canvas.GetLeft(t) > LeftButton.ActualWidth
                            && Canvas.GetLeft(t) > lastTextLeft + lastTextWidth )
                        {
                            ScaleArea.Children.Add(t);

                            lastTextLeft = Canvas.GetLeft(t);

                            lastTextWidth = t.DesiredSize.Width;
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Overrides method to redraw the control if the style has changed
        /// </summary>
        /// <param name="oldStyle"></param>
        /// <param name="newStyle"></param>
        protected override void OnStyleChanged( Style oldStyle , Style newStyle )
        {
            // A new style can change templates and sizes, so the curve is redrawn; the scale and
            // brush are rebuilt only if already flagged.
            curveDirty = true;
            
            UpdateStyle();
        }

        private void ScaleLine( double X1 , double Y1 , double X2 , double Y2 , Brush Color , Panel parent , double StrokeThickness)
        {
            Line shape = new Line();
            shape.Stroke =Color;
            shape.StrokeThickness = StrokeThickness;
            shape.X1 = X1;
            shape.X2 = X2;
            shape.Y1 = Y1;
            shape.Y2 = Y2;
            // Pinning the line at the canvas origin makes its X and Y values act as canvas
            // coordinates.
            Canvas.SetLeft( shape , 0 );
            Canvas.SetTop( shape , 0 );
            parent.Children.Add( shape );
        }

        public void OnKeyDown ( object sender , KeyEventArgs e )
        {
            if ( e.Key == Key.Home )
            {
                // The width is snapped to StepSize before jumping, so 503 nm with step 10 becomes
                // 500; the window then starts exactly at LowerLimit.
                double diff = Round( Max - Min );

                Min = LowerLimit;
                Max = Min + diff;
                e.Handled = true;
            }

            if ( e.Key == Key.End )
            {
                double diff = Round( Max - Min );
                Max = UpperLimit ;
                Min = Max - diff;
                e.Handled = true;
            }

            // Prior and Next are Page Up and Page Down. These keys lower the window by one step,
            // clamp Min at LowerLimit, and rebuild Max from the rounded width.
            if ( e.Key == Key.Right || e.Key == Key.Prior || e.Key == Key.Up )
            {
                double magnitude = Round( Max - Min );
                
                Min -= StepSize ;
                
                if ( Min < LowerLimit )
                {
                    Min = LowerLimit;
                }

                Max = Min + magnitude;
                
                e.Handled = true;
            }

            // Raises the window by one step, clamps Max at UpperLimit, then derives Min from the
            // rounded width. Every key test is separate, and each setter redraws on its own.
            if ( e.Key == Key.Left || e.Key == Key.Down || e.Key == Key.Next )
            {
                double magnitude = Round( Max - Min );
           
                Max += StepSize  ;

                if ( Max > UpperLimit  )
                {
                    Max = UpperLimit;
                }

                Min = Max - magnitude;
                e.Handled = true;
            }
        }

        private void ControlMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Takes focus on click so the keyboard handler receives the following key presses.
            this.Focus();
        }
        #endregion
    }
}
