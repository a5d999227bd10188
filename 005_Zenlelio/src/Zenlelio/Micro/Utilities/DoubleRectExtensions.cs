using System.Diagnostics.CodeAnalysis;
using System.Windows;

namespace Zenlelio.Micro.Utilities;

/// <summary>
/// Provides functionality for the <see cref="Rect"/> class.
/// </summary>
[ExcludeFromCodeCoverage]
public static class DoubleRectExtensions
{
    /// <summary>
    /// Gets the center of this <paramref name="rect"/> instance.
    /// </summary>
    /// <param name="rect">The rectangle.</param>
    /// <returns><see cref="Rect.X"/> and <see cref="Rect.Y"/> of the rectangles center.</returns>
    public static Point Center(this Rect rect)
    {
        // The center is the left and top edges plus half the size. For example, (10,20,30,40)
        // gives (25,40).
        return new Point(rect.Left + (rect.Width / 2), rect.Top + (rect.Height / 2));
    }
}
