/*
 * Wraps one mutable WPF Color that stays transparent until the internal constructor, FromRgb or
 * SetRgb sets it, and exposes that Color as Core. Two internal helpers turn a ZenColor into a new
 * SolidColorBrush and read a brush back into a new ZenColor. The read-back falls back to red for
 * any brush that is not solid.
 */
using System.Linq;

namespace Zenlelio.Micro.Scripting
{
    /// <summary>
    /// Represents a color.
    /// </summary>
    public class ZenColor : System.Runtime.InteropServices.StandardOleMarshalObject
    {
        /// <summary>
        /// This is the starting value for the parameterless constructor. Its alpha is 0, so an
        /// unset color draws nothing.
        /// </summary>
        System.Windows.Media.Color mediaColor = System.Windows.Media.Colors.Transparent;
        public ZenColor()
        {
        }
        internal ZenColor(System.Windows.Media.Color mediaColor)
        {
            this.mediaColor = mediaColor;
        }
        /// <summary>
        /// Gets the media core color
        /// </summary>
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
        [System.Runtime.InteropServices.ComVisible(false)]
        public System.Windows.Media.Color Core
        {
            get { return this.mediaColor; }
        }
        /// <summary>
        /// Creates a color from RGB values.
        /// </summary>
        /// <param name="r">The r.</param>
        /// <param name="g">The g.</param>
        /// <param name="b">The b.</param>
        public static ZenColor FromRgb(byte r, byte g, byte b)
        {
            return new ZenColor(System.Windows.Media.Color.FromRgb(r,g,b));
        }
         /// <summary>
        /// Creates a color from RGB values.
        /// </summary>
        /// <param name="r">The r.</param>
        /// <param name="g">The g.</param>
        /// <param name="b">The b.</param>
        public static ZenColor FromRgb( int r, int g, int b )
        {
            // Each int is turned into decimal text and passed to byte.Parse. Values from 0 to 255
            // pass through unchanged, while 256 or -1 throw instead of wrapping.
            return new ZenColor( System.Windows.Media.Color.FromRgb( byte.Parse( r.ToString() ), byte.Parse( g.ToString() ), byte.Parse(b.ToString() ) ) );
        }
       

        /// <summary>
        /// Sets the RGB of the color.
        /// </summary>
        /// <param name="r">The r.</param>
        /// <param name="g">The g.</param>
        /// <param name="b">The b.</param>
        public void SetRgb(byte r, byte g, byte b)
        {
             // Color.FromRgb fixes alpha at 255, so calling this on a transparent color makes it
             // opaque.
             this.mediaColor = System.Windows.Media.Color.FromRgb(r, g, b);
        }

        internal static System.Windows.Media.SolidColorBrush FromZenColorToBrush(ZenColor value)
        {
            // The brush receives a copy of the Color struct, so later SetRgb calls on value do not
            // change it.
            System.Windows.Media.SolidColorBrush resultColor = new System.Windows.Media.SolidColorBrush(value.Core);
            return resultColor; 
            
        }

        internal static ZenColor FromBrushToZenColor(System.Windows.Media.Brush value)
        {
            System.Windows.Media.Color backToColor;

            System.Windows.Media.SolidColorBrush resultColor = value as System.Windows.Media.SolidColorBrush;
            if (resultColor != null)
            {
                // All four channels are copied, so a partly transparent solid brush keeps its
                // alpha.
                backToColor = System.Windows.Media.Color.FromArgb(resultColor.Color.A, resultColor.Color.R, resultColor.Color.G, resultColor.Color.B);
            }
            else
            { 
                // A gradient or image brush ends here, and so does a null brush, because the as
                // cast also yields null for it.
                backToColor=System.Windows.Media.Colors.Red;
            }
            return new ZenColor(backToColor);

        }
    }

   
}
