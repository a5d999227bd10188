using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;

namespace Zenlelio.Micro.Controls
{
    /// <summary>
    /// Logic behind an info button
    /// </summary>
    public partial class InfoButton : Grid
    {
        // Constants 
        /// <summary>
        /// The FontWeight property.
        /// </summary>
        public static readonly DependencyProperty fontWeightProperty =
            DependencyProperty.Register ("FontWeight", typeof (FontWeight), typeof (InfoButton),
                new PropertyMetadata (FontWeights.Normal, StyleChanged));

        /// <summary>
        /// The FontFamily property.
        /// </summary>
        public static readonly DependencyProperty fontFamilyProperty =
            DependencyProperty.Register ("FontFamily", typeof (FontFamily), typeof (InfoButton),
                new PropertyMetadata (new FontFamily ("Segoeui"), StyleChanged));

        /// <summary>
        /// The FontStyle property.
        /// </summary>
        public static readonly DependencyProperty fontStyleProperty =
            DependencyProperty.Register ("FontStyle", typeof (FontStyle), typeof (InfoButton),
                new PropertyMetadata (StyleChanged));

        /// <summary>
        /// The FontStretch property.
        /// </summary>
        public static readonly DependencyProperty fontStretchProperty =
            DependencyProperty.Register ("FontStretch", typeof (FontStretch), typeof (InfoButton),
                new PropertyMetadata (StyleChanged));

        /// <summary>
        /// The TextColor property.
        /// </summary>
        public static readonly DependencyProperty textColorProperty =
            DependencyProperty.Register ("TextColor", typeof (Brush), typeof (InfoButton),
                new PropertyMetadata (new SolidColorBrush (Colors.Black), StyleChanged));

        /// <summary>
        /// The BackBrush property.
        /// </summary>
        public static readonly DependencyProperty backBrushProperty =
            DependencyProperty.Register ("BackBrush", typeof (Brush), typeof (InfoButton),
                new PropertyMetadata (new SolidColorBrush (Colors.White), StyleChanged));

        /// <summary>
        /// The Text property.
        /// </summary>
        public static readonly DependencyProperty textProperty =
            DependencyProperty.Register ("Text", typeof (string), typeof (InfoButton), new PropertyMetadata (StyleChanged));

        /// <summary>
        /// The MouseOverStroke property.
        /// </summary>
        public static readonly DependencyProperty mouseOverStrokeProperty =
            DependencyProperty.Register ("MouseOverStroke", typeof (Brush), typeof (InfoButton),
                new PropertyMetadata (new SolidColorBrush (Colors.Red), StyleChanged));


        /// <summary>
        /// The Enabled property.
        /// </summary>
        public static readonly DependencyProperty enabledProperty =
            DependencyProperty.Register ("Enabled", typeof (bool), typeof (InfoButton), new PropertyMetadata (StyleChanged));


        // Member variables.
        private bool lockStyleChanged;

        /// <summary>
        /// Cached copy of MouseOverStroke; the setter and UpdateStyle keep it in step with the
        /// dependency property.
        /// </summary>
        private Brush mouseOverStroke;


        /// <summary>
        /// Initializes a new instance of the <see cref="InfoButton"/> class.
        /// </summary>
        public InfoButton ()
        {
            InitializeComponent();
            // Setting Enabled here runs StyleChanged once after InitializeComponent, so the named
            // parts exist before UpdateStyle touches them and the default brushes are applied to
            // them.
            this.Enabled = true;
        }


        #region Eigenschaften

        /// <summary>
        /// Gets or sets the font weight of the text.
        /// </summary>
        /// <value>The font weight of the text.</value>
        public FontWeight FontWeight
        {
            get { return (FontWeight) GetValue (fontWeightProperty); }
            // Writing the TextBlock directly as well as through SetValue keeps the text styled
            // even while UpdateStyle is locked out by lockStyleChanged.
            set { SetValue (fontWeightProperty, value); ForegroundText.FontWeight = value; }
        }


        /// <summary>
        /// Gets or sets the font family of the text.
        /// </summary>
        /// <value>The font family of the text.</value>
        public FontFamily FontFamily
        {
            get { return (FontFamily) GetValue (fontFamilyProperty); }
            set { SetValue (fontFamilyProperty, value); ForegroundText.FontFamily = value; }
        }


        /// <summary>
        /// Gets or sets the font style of the text.
        /// </summary>
        /// <value>The font style of the text.</value>
        public FontStyle FontStyle
        {
            get { return (FontStyle) GetValue (fontStyleProperty); }
            set { SetValue (fontStyleProperty, value); ForegroundText.FontStyle = value; }
        }


        /// <summary>
        /// Gets or sets the font stretch of the text.
        /// </summary>
        /// <value>The font stretch of the text.</value>
        public FontStretch FontStretch
        {
            get { return (FontStretch) GetValue (fontStretchProperty); }
            set { SetValue (fontStretchProperty, value); ForegroundText.FontStretch = value; }
        }


        /// <summary>
        /// Gets or sets the text color of the text (the foreground color).
        /// </summary>
        /// <value>The text color of the text (the foreground color).</value>
        public Brush TextColor
        {
            get { return (Brush) GetValue (textColorProperty); }
            set { SetValue (textColorProperty, value); if (Enabled) ForegroundText.Foreground = value; }
        }


        /// <summary>
        /// Gets or sets the background brush of the button.
        /// </summary>
        /// <value>The back brush of the button.</value>
        public Brush BackBrush
        {
            get { return (Brush) GetValue (backBrushProperty); }
            // The background is written directly only while Enabled; UpdateStyle shows dark gray whenever Enabled is false.
            set { SetValue (backBrushProperty, value); if (Enabled) BackgroundGrid.Background = value; }
        }

        /// <summary>
        /// Gets or sets the text of the button.
        /// </summary>
        /// <value>The text of the button.</value>
        public string Text
        {
            get { return (string) GetValue (textProperty); }
            set { SetValue (textProperty, value); ForegroundText.Text = value; }
        }

        /// <summary>
        /// Gets or sets the stroke brush used if the mouse is hovered over the button.
        /// </summary>
        /// <value>The mouse over stroke.</value>
        public Brush MouseOverStroke
        {
            get { return (Brush) GetValue (mouseOverStrokeProperty); }
            set { SetValue (mouseOverStrokeProperty, value); mouseOverStroke = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="InfoButton"/> is enabled.
        /// </summary>
        /// <value><c>true</c> if enabled; otherwise, <c>false</c>.</value>
        public bool Enabled
        {
            get { return (bool) GetValue (enabledProperty); }
            // Mirrors the dependency property into the framework IsEnabled, so a disabled button
            // also stops taking input.
            set { SetValue (enabledProperty, value); IsEnabled = Enabled; }
        }
        #endregion Eigenschaften


        #region Aktionen

        /// <summary>
        /// Keeps the button a circle whose diameter is the current height, then sizes the text to
        /// fit inside it.
        /// </summary>
        private void OnSizeChanged (object sender, SizeChangedEventArgs e)
        {
            // Setting Width raises SizeChanged again; the inequality check stops that from looping
            // once width equals height.
            if (Width !=ActualHeight)
                Width = ActualHeight;

            // Clips to a circle of radius ActualHeight / 2 centred in the square; a height of 40
            // gives centre (20, 20) and radius 20.
            Clip = new EllipseGeometry (new Point (ActualHeight / 2, ActualHeight / 2), ActualHeight / 2, ActualHeight / 2);

            // A zero height would give font size 0, which TextBlock does not accept, so the size
            // falls back to 1.
            if (e.NewSize.Height > 0)
            {
                // Starts at three quarters of the height, e.g. 40 gives 30, before shrinking to
                // fit the width.
                if (ForegroundText.FontSize != e.NewSize.Height - (e.NewSize.Height / 4))
                    ForegroundText.FontSize = e.NewSize.Height - (e.NewSize.Height / 4);
            }
            else
                if (ForegroundText.FontSize != 1)
                    ForegroundText.FontSize = 1;

            // Shrink the font until the text fits into the button
            while (ForegroundText.RenderSize.Width >Width - 2D && ForegroundText.FontSize > 1)
            {
                // Steps down one unit at a time and stops at 1, so overlong text is left at size 1
                // instead of looping.
                ForegroundText.FontSize -= 1;
                // RenderSize only reflects the new font size after a layout pass, so the loop
                // condition needs it.
                ForegroundText.UpdateLayout();
            }
        }


        private void InfoMouseEnter (object sender, MouseEventArgs e)
        {
            // A disabled button shows no hover outline.
            if (this.Enabled)
            {
                infoEllipse.Stroke = MouseOverStroke;
                infoEllipse.StrokeThickness = 2D;
            }
        }


        private void InfoMouseLeave (object sender, MouseEventArgs e)
        {
            // The stroke is cleared whether or not the button is enabled, so a leave after
            // disabling still removes the outline.
            infoEllipse.Stroke = new SolidColorBrush (Colors.Transparent);
        }


        /// <summary>
        /// Shared callback for every InfoButton dependency property; each change reapplies the
        /// whole style.
        /// </summary>
        private static void StyleChanged (DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((InfoButton) d).UpdateStyle();
        }

        /// <summary>
        /// Copies all style properties onto the child elements, then overrides colours for the
        /// disabled state.
        /// </summary>
        private void UpdateStyle()
        {
            // Assignments made here can raise StyleChanged again; the flag turns those nested
            // calls into no-ops.
            if (lockStyleChanged)
                return;
            lockStyleChanged = true;

            try
            {
                FontWeight temp = FontWeight;
                ForegroundText.FontWeight = FontWeight;
                // Null brushes, family or text are skipped so the child keeps its previous value.
                if (FontFamily != null)
                    ForegroundText.FontFamily = FontFamily;
                FontStyle temp2 = FontStyle;
                ForegroundText.FontStyle = FontStyle;
                FontStretch temp3 = FontStretch;
                ForegroundText.FontStretch = FontStretch;

                if (TextColor != null)
                    ForegroundText.Foreground = TextColor;
                if (BackBrush != null)
                    BackgroundGrid.Background = BackBrush;
                if (Text != null)
                    ForegroundText.Text = Text;
                if (MouseOverStroke != null)
                    mouseOverStroke = MouseOverStroke;

                // The disabled look always wins over TextColor and BackBrush; the enabled branch
                // restores them.
                if (!Enabled)
                {
                    BackgroundGrid.Background = new SolidColorBrush (Colors.DarkGray);
                    ForegroundText.Foreground = new SolidColorBrush (Colors.White);
                    infoEllipse.Stroke = new SolidColorBrush(Colors.Transparent);
                }
                else
                {
                    BackgroundGrid.Background = BackBrush;
                    ForegroundText.Foreground = TextColor;
                }
            }
            catch
            {
            }

            // Reached even when the body throws, because the empty catch swallows the exception,
            // so the lock is never left set.
            lockStyleChanged = false;
        }
        #endregion Aktionen
    }
}
