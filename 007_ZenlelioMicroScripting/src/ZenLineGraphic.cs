/*
 * Exposes the two endpoints (X1, Y1) and (X2, Y2) of a line or arrow graphic by casting the
 * wrapped element to LineGraphics on every access.
 */
using Zenlelio.Micro.Scripting.Enumerations;
using Zenlelio.Micro.Graphics;

namespace Zenlelio.Micro.Scripting
{
    public class ZenLineGraphic : ZenGraphic
    {
        internal ZenLineGraphic(ZenGraphicCategory category)
            : base(category)
        {
        }

        /// <summary>
        /// Reads and writes go straight to the element; the cast throws InvalidCastException if the
        /// element is not a LineGraphics.
        /// </summary>
        public double X1
        {
            get { return ((LineGraphics)Core).X1; }
            set { ((LineGraphics)Core).X1 = value; }
        }

        public double X2
        {
            get { return ((LineGraphics)Core).X2; }
            set { ((LineGraphics)Core).X2 = value; }
        }

        public double Y1
        {
            get { return ((LineGraphics)Core).Y1; }
            set { ((LineGraphics)Core).Y1 = value; }
        }

        public double Y2
        {
            get { return ((LineGraphics)Core).Y2; }
            set { ((LineGraphics)Core).Y2 = value; }
        }
    }
}
