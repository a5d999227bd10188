/*
 * Holds a color as three byte channels, red, green and blue, which the constructor sets together.
 */
using System.Windows.Controls;

namespace Zenlelio.Micro.Controls.Util
{
    public struct rgb_t
    {
        public byte r;
        public byte g;
        public byte b;
        public rgb_t(byte red, byte green, byte blue)
        {
            r = red;
            g = green;
            b = blue;
        }
    }
    
}
