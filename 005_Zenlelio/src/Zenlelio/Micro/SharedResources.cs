using System.Windows.Media;
using Zenlelio.Micro.Graphics;

namespace Zenlelio.Micro
{
    /// <summary>
    /// The brushes and dash styles that overlay elements, charts and axes share.
    /// </summary>
    public static class SharedResources
    {
        private static readonly Brush handleBrush = CreateHandleBrush();

        /// <summary>
        /// Gets the brush the handles of a selected element are filled with.
        /// </summary>
        public static Brush HandleBrush
        {
            get { return handleBrush; }
        }

        /// <summary>
        /// Gets the dash style of a line draw style.
        /// </summary>
        /// <param name="lineDrawStyle">The line draw style.</param>
        /// <returns>The dash style; solid for None and Solid.</returns>
        public static DashStyle GetDashStyle(LineDrawStyle lineDrawStyle)
        {
            switch (lineDrawStyle)
            {
                case LineDrawStyle.Dash:
                    return DashStyles.Dash;
                case LineDrawStyle.Dot:
                    return DashStyles.Dot;
                case LineDrawStyle.DashDot:
                    return DashStyles.DashDot;
                case LineDrawStyle.DashDotDot:
                    return DashStyles.DashDotDot;
                default:
                    return DashStyles.Solid;
            }
        }

        private static Brush CreateHandleBrush()
        {
            Brush brush = new SolidColorBrush(Colors.White);
            brush.Freeze();
            return brush;
        }
    }
}
