/*
 * Plain mutable holder pairing a rectangle with an X and a Y value; the constructor stores all
 * three, and each property reads or replaces its field with no checks or change notification.
 */
using System.Windows;

namespace Zenlelio.Micro.Data
{
    public class BinItem
    {
        private Rect rect;
        private double valueY;
        private double valueX;

        public BinItem(Rect rect, double valueX, double valueY)
        {
            this.rect = rect;
            this.valueX = valueX;
            this.valueY = valueY;
        }
        public Rect BinRect
        {
            get { return rect; }
            set { rect = value; }
        }
        public double ValueY
        {
            get { return valueY; }
            set { valueY = value; }
        }
        public double ValueX
        {
            get { return valueX; }
            set { valueX = value; }
        }
    }
}
