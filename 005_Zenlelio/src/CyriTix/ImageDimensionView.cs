/*
 * Two event-argument types carry a key, an ImageDimension and a parameter string from the code
 * that raises an event to its handlers. The constructor sets all three values, and they stay
 * writable afterwards. The second type adds a CanExecute flag that handlers can set.
 */
using System;

namespace  CyriTix
{
    public class ImageDimensionViewEventArgs : EventArgs
    {
        private String key;
        private ImageDimension dimension;
        private String parameter;

        public ImageDimensionViewEventArgs(String key, ImageDimension dimension, String parameter)
        {
            this.key = key;
            this.dimension = dimension;
            this.parameter = parameter;
        }

        public String Parameter
        {
            set { parameter = value; }
            get { return parameter; }
        }

        public String Key
        {
            get { return key; }
            set { key = value; }
        }

        public ImageDimension ImageDimension
        {
            get { return dimension; }
            set { dimension = value; }
        }
    }

    public class ImageDimensionViewCanExecuteEventArgs : EventArgs
    {
        private String key;
        private ImageDimension dimension;
        private String parameter;

        public ImageDimensionViewCanExecuteEventArgs(String key, ImageDimension dimension, String parameter)
        {
            this.key = key;
            this.dimension = dimension;
            this.parameter = parameter;
        }

        public String Parameter
        {
            set { parameter = value; }
            get { return parameter; }
        }

        public String Key
        {
            get { return key; }
            set { key = value; }
        }

        public ImageDimension ImageDimension
        {
            get { return dimension; }
            set { dimension = value; }
        }
        /// <summary>
        /// The constructor does not set this auto-property, so it starts false until a handler
        /// assigns it.
        /// </summary>
        public bool CanExecute { get; set; }
    }
}
