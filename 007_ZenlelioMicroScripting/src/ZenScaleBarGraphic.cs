/*
 * Wraps a scale bar graphic for scripts. The constructors build a ScaleBar-category graphic, cast
 * Core to ScaleBarGraphics, and seed its length and start point, giving Y2 the same value as Y1.
 * Length and IsHorizontal read and write through Core. When Core is null, the getters return
 * defaults and the setters do nothing.
 */
namespace Zenlelio.Micro.Scripting
{
    using Zenlelio.Micro.Scripting.Enumerations;

    /// <summary>
    /// Helper class to construct scaleBar graphics
    /// The class owns an internal ScaleBarGraphics in the core domain
    /// </summary>
    public class ZenScaleBarGraphic : ZenGraphic
    {
        public ZenScaleBarGraphic() : base(ZenGraphicCategory.ScaleBar) { }
        public ZenScaleBarGraphic(double length) : base(ZenGraphicCategory.ScaleBar)
        {
            var scaleBar = this.Core as Graphics.ScaleBarGraphics;
            scaleBar.Length = length;
            // With no position given, the start point defaults to (10, 10).
            scaleBar.X1= 10;
            scaleBar.Y1 = 10;
            scaleBar.Y2 = 10;
        }
        public ZenScaleBarGraphic(double length, double left, double top) : base(ZenGraphicCategory.ScaleBar)
        {
            var scaleBar = this.Core as Graphics.ScaleBarGraphics;
            scaleBar.Length = length;
            scaleBar.X1 = left;
            scaleBar.Y1 = top;
            scaleBar.Y2 = top;
        }
        internal ZenScaleBarGraphic(Graphics.ScaleBarGraphics scaleBar) : base(scaleBar) { }

        public double Length
        {
            get
            {
                if (Core != null)
                    return (Core as Graphics.ScaleBarGraphics).Length;

                // No core graphic means there is no bar, so it reports a length of 0.
                return 0;
            }
            set
            {
                if (Core != null)
                {
                    (Core as Graphics.ScaleBarGraphics).ComputeScaleBarLength(value);
                    // Notifies on "IsAnnotationVisible" rather than on Length, then marks the
                    // graphic modified.
                    Core.RaisePropertyChanged("IsAnnotationVisible");
                    Core.SetModified();
                }
            }
        }
        /// <summary>
        /// True: Horizontal / False: Vertical scale bar
        /// </summary>
        public bool IsHorizontal
        {
            // Reports horizontal when Core is null.
            get { return (Core == null || (Core as Zenlelio.Micro.Graphics.ScaleBarGraphics).Orientation == System.Windows.Controls.Orientation.Horizontal); }
            set
            {
                // Unlike Length, changing the orientation raises no notification and does not call
                // SetModified.
                if (Core != null)
                {
                    if (value)
                        (Core as Graphics.ScaleBarGraphics).Orientation = System.Windows.Controls.Orientation.Horizontal;
                    else
                        (Core as Graphics.ScaleBarGraphics).Orientation = System.Windows.Controls.Orientation.Vertical;
                }
            }
        }
    }
}
