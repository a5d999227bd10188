/*
 * Carries a rectangle, given as left, top, width and height doubles, as event data. The
 * constructor sets all four, and any handler can replace each one later through its public setter.
 */
using System;

namespace Zenlelio.Micro.Utilities
{
    public class PreviewUpdateEventArgs : EventArgs
    {
        private double left;

        private double top;

        private double width;

        private double height;

        /// <summary>
        /// No value is checked here, so zero, negative or NaN width and height pass through
        /// unchanged.
        /// </summary>
        public PreviewUpdateEventArgs(double left, double top, double width, double height)
        {
            this.left = left;
            this.top = top;
            this.width = width;
            this.height = height;
        }

        /// <summary>
        /// Each property reads and writes only the field of the same name.
        /// </summary>
        public double Top
        {
            get
            {
                return this.top;
            }

            set
            {
                this.top = value;
            }
        }

        public double Width
        {
            get
            {
                return this.width;
            }

            set
            {
                this.width = value;
            }
        }

        public double Height
        {
            get
            {
                return this.height;
            }

            set
            {
                this.height = value;
            }
        }

        public double Left
        {
            get
            {
                return this.left;
            }

            set
            {
                this.left = value;
            }
        }
    }
}
