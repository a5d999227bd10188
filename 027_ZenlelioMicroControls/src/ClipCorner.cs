using System.Windows;
using System.Windows.Controls;

namespace Zenlelio.Micro.Controls
{
   /// <summary>
   /// Names the corner that gets clipped, or none.
   /// </summary>
   public enum ClipCorner
    {
        ClipNothing,
        ClipTopLeft,		// top, left clipped
        ClipBottomLeft,		// bottom, left clipped
    }
}
