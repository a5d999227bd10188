/*
 * Keeps a transparent window holding the scale bar at one of nine spots in the canvas, and saves
 * and restores that spot through the shared initialization settings. Initialize reads the
 * alignment and margins from the GraphicElementManager/ViewportScalebar entry into fields. Each
 * canvas resize turns those fields into Canvas.Right and Canvas.Bottom offsets for the window. On
 * unload the offsets are turned back into margins and written to the same entry. The property
 * setters only change fields, so new values take effect at the next resize.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Zenlelio.Micro;
using Zenlelio.Micro.Interfaces;
using Zenlelio.Micro.Utilities;

namespace CyriTix.Controls
{
    public partial class ViewportScalebarControl : Canvas
    {

        /// <summary>
        /// Default gap between the window and the canvas edges it is aligned to, used until the
        /// stored settings replace it.
        /// </summary>
        private const int DefaultCanvasMarginX = 20;
        private const int DefaultCanvasMarginY = 20;

        /// <summary>
        /// With no stored setting these keep the enums' zero values, Left and Top, so the window
        /// starts in the top-left corner.
        /// </summary>
        private VerticalAlignment viewportVerticalAlign;
        private HorizontalAlignment viewportHorizontalAlign;


        private int marginX = DefaultCanvasMarginX;
        private int marginY = DefaultCanvasMarginY;



        public ViewportScalebarControl()
        {
            InitializeComponent();
        }

        public VerticalAlignment ViewportVerticalAlign
        {
            get { return viewportVerticalAlign; }
            set { viewportVerticalAlign = value; }
        }

        public HorizontalAlignment ViewportHorizontalAlign
        {
            get { return viewportHorizontalAlign; }
            set { viewportHorizontalAlign = value; }
        }

        public int MarginX
        {
            get
            {
                return this.marginX;
            }
            set
            {
                this.marginX = value;
            }
        }

        public int MarginY
        {
            get
            {
                return this.marginY;
            }
            set
            {
                this.marginY = value;
            }
        }

        /// <summary>
        /// Returns null when the window's content is not a Control.
        /// </summary>
        public Control InnerContent
        {
            get
            {
                return this.viewportScalebarWindow.Content as Control;
            }
            set
            {
                this.viewportScalebarWindow.Content = value;
            }
        }

        /// <summary>
        /// Only Canvas.Right and Canvas.Bottom are set, so a left or top placement is given as a
        /// distance from the opposite edge. For example, with Left alignment, an 800-wide canvas, a
        /// 200-wide window and marginX 20, right = 800 - 200 - 20 = 580, which leaves the window 20
        /// from the left edge.
        /// </summary>
        private void OnCanvasSizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (this.viewportHorizontalAlign == HorizontalAlignment.Left)
            {
                double right = this.ActualWidth - this.viewportScalebarWindow.ActualWidth - this.marginX;
                Canvas.SetRight(this.viewportScalebarWindow, right);
            }
            else if (this.viewportHorizontalAlign == HorizontalAlignment.Right)
            {
                double right = this.marginX;
                Canvas.SetRight(this.viewportScalebarWindow, right);
            }
            else
            {
                // Center and Stretch both land here: the free space is split evenly and marginX is
                // ignored.
                double right = (this.ActualWidth - this.viewportScalebarWindow.ActualWidth) / 2;
                Canvas.SetRight(this.viewportScalebarWindow, right);
            }


            // The vertical axis follows the same scheme: Top becomes a bottom offset, and anything
            // other than Top or Bottom is centered.
            if (this.viewportVerticalAlign == VerticalAlignment.Top)
            {
                double bottom = this.ActualHeight - this.viewportScalebarWindow.ActualHeight - this.marginY;
                Canvas.SetBottom(this.viewportScalebarWindow, bottom);
            }
            else if (this.viewportVerticalAlign == VerticalAlignment.Bottom)
            {
                double bottom = this.marginY;
                Canvas.SetBottom(this.viewportScalebarWindow, bottom);
            }
            else
            {
                double bottom = (this.ActualHeight - this.viewportScalebarWindow.ActualHeight) / 2;
                Canvas.SetBottom(this.viewportScalebarWindow, bottom);
            }
        }

        /// <summary>
        /// Reverses the conversion in OnCanvasSizeChanged, so the stored margin is measured from
        /// the aligned edge. For a centered axis the centered offset itself is stored.
        /// </summary>
        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            double right = Canvas.GetRight(this.viewportScalebarWindow);
            if (this.viewportHorizontalAlign == HorizontalAlignment.Left)
            {
                right = this.ActualWidth - this.viewportScalebarWindow.ActualWidth - right;
            }

            double bottom = Canvas.GetBottom(this.viewportScalebarWindow);
            if (this.viewportVerticalAlign == VerticalAlignment.Top)
            {
                bottom = this.ActualHeight - this.viewportScalebarWindow.ActualHeight - bottom;
            }

            // Written as one pipe-separated string, such as
            // HorizontalAlign=Left|VerticalAlign=Bottom|MarginX=20|MarginY=20. The margins are
            // rounded to whole numbers here because Initialize reads them back as Int32.
            InitializationSettings.Instance.SetValue("GraphicElementManager",
                @"ViewportScalebar",
                @"HorizontalAlign=" + this.viewportHorizontalAlign.ToString() + "|" +
                @"VerticalAlign=" + this.viewportVerticalAlign.ToString() + "|" +
                @"MarginX=" + Math.Round(right) + "|" +
                @"MarginY=" + Math.Round(bottom));
        }

        /// <summary>
        /// Must run before the first size change for stored values to affect placement. It does
        /// nothing when the control is disabled, and a null list or unknown keys leave the current
        /// values unchanged.
        /// </summary>
        public void Initialize()
        {
            if (this.IsEnabled == true)
            {
                var keyValues = InitializationSettings.Instance.GetKeyValuePairList("GraphicElementManager",
                    @"ViewportScalebar");
                if (keyValues != null)
                {
                    foreach (var keyValuePair in keyValues)
                    {
                        switch (keyValuePair.Key)
                        {
                            case (@"HorizontalAlign"):
                                // Each parse is given the field's present value, and entries are
                                // applied in list order, so a later duplicate key overrides an
                                // earlier one.
                                viewportHorizontalAlign = PropertyConverter.GetEnumFromString<HorizontalAlignment>(keyValuePair.Value, viewportHorizontalAlign);
                                break;
                            case (@"VerticalAlign"):
                                viewportVerticalAlign = PropertyConverter.GetEnumFromString<VerticalAlignment>(keyValuePair.Value, viewportVerticalAlign);
                                break;
                            case (@"MarginX"):
                                marginX = PropertyConverter.GetInt32FromString(keyValuePair.Value, marginX);
                                break;
                            case (@"MarginY"):
                                marginY = PropertyConverter.GetInt32FromString(keyValuePair.Value, marginY);
                                break;
                        }
                    }
                }
            }
        }
    }
}
