/*
 * Holds where and how the scale bar is drawn in the 3D viewport: whether it is shown, pixel
 * margins, canvas offsets from the bottom and right, alignment, and whether to use the default
 * style or a named one. Although the class derives from BindableObject, every setter only assigns
 * its field and raises no change notification. A view bound to these properties is therefore not
 * told about changes made through them.
 */
using Zenlelio.Micro;
using System.Windows;

namespace CyriTix.ViewModels
{
    public class ViewportScalebarParameterViewModel 
        : BindableObject
    {
        #region Fields

        private bool isEnabled;

        /// <summary>
        /// Both margins and both canvas offsets start at 20.
        /// </summary>
        private int marginX = 20;
        private int marginY = 20;
        private double canvasBottom = 20;
        private double canvasRight = 20;
        /// <summary>
        /// With no initializer the alignments start at the enum defaults, VerticalAlignment.Top and
        /// HorizontalAlignment.Left.
        /// </summary>
        private VerticalAlignment verticalAlign;
        private HorizontalAlignment horizontalAlign;
        /// <summary>
        /// The default style is on at start and styleName is null until set.
        /// </summary>
        private bool useDefaultStyle = true;
        private string styleName;

        #endregion // Fields


        #region Properties

        /// <summary>
        /// Disabled by default, since the field has no initializer.
        /// </summary>
        public bool IsEnabled
        {
            get { return this.isEnabled; }
            set { this.isEnabled = value; }
        }

        public int MarginX
        {
            get { return this.marginX; }
            set { this.marginX = value; }
        }

        public int MarginY
        {
            get { return this.marginY; }
            set { this.marginY = value; }
        }

        public double CanvasBottom
        {
            get { return this.canvasBottom; }
            set { this.canvasBottom = value; }
        }

        public double CanvasRight
        {
            get { return this.canvasRight; }
            set { this.canvasRight = value; }
        }

        public VerticalAlignment VerticalAlign
        {
            get { return this.verticalAlign; }
            set { this.verticalAlign = value; }
        }

        public HorizontalAlignment HorizontalAlign
        {
            get { return this.horizontalAlign; }
            set { this.horizontalAlign = value; }
        }

        public bool UseDefaultStyle
        {
            get { return this.useDefaultStyle; }
            set { this.useDefaultStyle = value; }
        }

        public string StyleName
        {
            get { return this.styleName; }
            set { this.styleName = value; }
        }

        #endregion // Properties
    }
}
