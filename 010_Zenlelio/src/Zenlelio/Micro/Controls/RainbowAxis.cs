/*
 * Keeps a RainbowBar from the axis template spanning exactly the axis's current value range, so
 * the bar's colors line up with the axis values. The bar is synced when the template is applied
 * and again whenever the axis's actual range changes.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.DataVisualization.Charting;
using Zenlelio.Micro.CoreControls;

namespace Zenlelio.Micro.Controls
{
    /// <summary>
    /// An axis for <see cref="Zenlelio.Micro.CoreControls.Charting.ScatterChart{T}"/> with a <see cref="RainbowBar"/> that shows
    /// to correct visible spectrum color at every <see cref="Axis.Value"/>.
    /// </summary>
    [TemplatePart(Name = RainbowPartName, Type = typeof(RainbowBar))]
    public class RainbowAxis : LinearAxis
    {
        /// <summary>
        /// Must match the name of the RainbowBar in the control template; if nothing matches,
        /// UpdateRainbow changes nothing.
        /// </summary>
        private const string RainbowPartName = "PART_Rainbow";

        /// <summary>
        /// Initializes the <see cref="RainbowAxis"/> type.
        /// </summary>
        static RainbowAxis()
        {
            DefaultStyleKeyProperty.OverrideMetadata(
                typeof(RainbowAxis),
                new FrameworkPropertyMetadata(typeof(RainbowAxis)));
        }
        /// <summary>
        /// Invoked whenever application code or internal processes (such as a rebuilding layout pass) call
        /// <see cref="M:System.Windows.Controls.Control.ApplyTemplate"/>. In simplest terms, this means the method is called
        /// just before a UI element displays in an application. For more information, see Remarks.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // The part only exists once a template is applied, so the first sync has to happen
            // here.
            UpdateRainbow();
        }
        /// <summary>
        /// This API supports the .NET Framework infrastructure and is not intended to be used directly from user.
        /// </summary>
        /// <param name="range">New actual range.</param>
        protected override void OnActualRangeChanged(System.Windows.Controls.DataVisualization.Range<System.IComparable> range)
        {
            base.OnActualRangeChanged(range);
            // Re-aligns the bar after every change of the axis range.
            UpdateRainbow();
        }

        private void UpdateRainbow()
        {
            // Before a template is applied there is no part to update.
            if (Template != null)
            {
            RainbowBar rainbow = Template.FindName(RainbowPartName, this) as RainbowBar;
                if (rainbow != null)
                {
                    double bw = 0.5 * rainbow.BandWidth; // left overshoot

                    // A missing bound keeps the bar's current edge: center 550 and width 300 give
                    // edges 700 and 400, so with neither bound known the bar stays unchanged,
                    // while a range of 400..700 makes it center 550, width 300.
                    double max = ActualMaximum.HasValue ? ActualMaximum.GetValueOrDefault() : rainbow.CenterWaveLength + bw;
                    double min = ActualMinimum.HasValue ? ActualMinimum.GetValueOrDefault() : rainbow.CenterWaveLength - bw;
                    // Get the overshooted range, as we did not use the values delivered by ActualMinimum and ActualMaximum directly.
                    // (0.5 * (a + b)) - (b - a) * 0.5 = a; (0.5 * (a + b)) + (b - a) * 0.5 = b;
                    rainbow.CenterWaveLength = 0.5 * (max + min);
                    rainbow.BandWidth = max - min;
                }
            }
        }
    }
}
