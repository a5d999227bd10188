/*
 * Bundles two WPF points into one mutable struct so a line segment travels as one value; passing
 * or assigning it copies both endpoints.
 */
namespace Zenlelio.Micro.Data.Controls {
    using System.Windows;

    /// <summary>
    /// Holder for start and end points of a line.
    /// </summary>
    public struct LinePointsPair {
        /// <summary>
        /// Start point field
        /// </summary>
        public Point StartPoint;

        /// <summary>
        /// End point field.
        /// </summary>
        public Point EndPoint;

        /// <summary>
        /// Initializes a new instance of the <see cref="LinePointsPair" /> class.
        /// </summary>
        /// <param name="startPoint">The start point.</param>
        /// <param name="endPoint">The end point.</param>
        public LinePointsPair(Point startPoint, Point endPoint) {
            // A struct constructor must assign every field before it returns, so both endpoints
            // are set here.
            this.StartPoint = startPoint;
            this.EndPoint = endPoint;
        }

    }

}
