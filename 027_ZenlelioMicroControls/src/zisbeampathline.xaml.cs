using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Zenlelio.Micro.Controls
{
    /// <summary>
    /// Logic behind a laser line control
    /// </summary>
    public partial class ObbevikBeamPathLine : ContentControl
    {
        #region properties

        // Constants 
        /// <summary>
        /// The StrokeProperty property.
        /// </summary>
        public static readonly DependencyProperty StrokeProperty =
           DependencyProperty.Register ("Stroke", typeof (Brush), typeof (ObbevikBeamPathLine), new UIPropertyMetadata (StyleChanged));

        /// <summary>
        /// The StrokeThicknessProperty property.
        /// </summary>
        public static readonly DependencyProperty StrokeThicknessProperty =
           DependencyProperty.Register ("StrokeThickness", typeof (double), typeof (ObbevikBeamPathLine), new UIPropertyMetadata (2.0D, StyleChanged));


        /// <summary>
        /// The ArrowsVisibilityltProperty property.
        /// </summary>
        public static readonly DependencyProperty ArrowsVisibilityProperty =
           DependencyProperty.Register ("ArrowsVisibility", typeof (Visibility), typeof (ObbevikBeamPathLine), new UIPropertyMetadata (Visibility.Hidden, StyleChanged));


        /// <summary>
        /// The CornerRadiusProperty property.
        /// </summary>
        public static readonly DependencyProperty CornerRadiusProperty =
           DependencyProperty.Register ("CornerRadius", typeof (CornerRadius), typeof (ObbevikBeamPathLine), new UIPropertyMetadata (StyleChanged));


        /// <summary>
        /// The ClipConnectorProperty property.
        /// </summary>
        public static readonly DependencyProperty ClipConnectorProperty =
           DependencyProperty.Register ("ClipConnector", typeof (ClipCorner), typeof (ObbevikBeamPathLine), new UIPropertyMetadata (ClipCorner.ClipNothing, StyleChanged));


        /// <summary>
        /// Gets or sets the color of the line itself.
        /// </summary>
        /// <value>The color of the line itself.</value>
        public Brush Stroke
        {
            get { return (Brush) GetValue (StrokeProperty); }
            set { SetValue (StrokeProperty, value); }
        }

        /// <summary>
        /// Gets or sets the thickness of the line itself in pixel.
        /// </summary>
        /// <value>The thickness of the line itself.</value>
        public double StrokeThickness
        {
            get { return (double) GetValue (StrokeThicknessProperty); }
            set { SetValue (StrokeThicknessProperty, value); }
        }

        /// <summary>
        /// Gets or sets the visibility the arrows at the ends of the linie it self.
        /// </summary>
        /// <value>The visibility the arrows at the ends of the linie it self.</value>
        public Visibility ArrowsVisibility
        {
            get { return (Visibility) GetValue (ArrowsVisibilityProperty); }
            set { SetValue (ArrowsVisibilityProperty, value); }
        }

        /// <summary>
        /// Gets or sets the corner radius of the line it self.
        /// </summary>
        /// <value>The corner radius of the line it self.</value>
        public CornerRadius  CornerRadius
        {
            get { return (CornerRadius) GetValue (CornerRadiusProperty); }
            set { SetValue (CornerRadiusProperty, value); }
        }

        /// <summary>
        /// Gets or sets the clip connector of the line it self.
        /// </summary>
        /// <value>The clip connector of the line it self.</value>
        public ClipCorner ClipConnector
        {
            get { return (ClipCorner) GetValue (ClipConnectorProperty); }
            set { SetValue (ClipConnectorProperty, value); }
        }
        #endregion properties

        /// <summary>
        /// Initializes a new instance of the <see cref="ObbevikBeamPathLine"/> class.
        /// </summary>
        public ObbevikBeamPathLine()
            : base()
        {
            this.InitializeComponent();
        }


        #region Aktionen
        /// <summary>
        /// Shared callback for every line property; each change reapplies the whole style.
        /// </summary>
        private static void StyleChanged (DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ObbevikBeamPathLine) d).UpdateStyle();
        }

        /// <summary>
        /// Runs after every change to Stroke, StrokeThickness, ArrowsVisibility, CornerRadius or
        /// ClipConnector.
        /// </summary>
        private void UpdateStyle()
        {
            
        }
        #endregion Aktionen
    }
}
