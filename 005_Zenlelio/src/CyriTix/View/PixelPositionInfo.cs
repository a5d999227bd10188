/*
 * Holds a position in an image as X and Y relative to an origin and direction taken from a
 * Scaling, plus the pixel shown there, and raises change notifications so bound views refresh.
 * SetX and SetY convert raw pixel positions using the origin and direction fields that the Scaling
 * setter derives, so Bounds should be set before Scaling and Scaling before SetX or SetY. ScaledX
 * and ScaledY turn X and Y into unit text. Clone and the XML methods copy or restore the fields
 * directly, without notifications.
 */
using Zenlelio.Micro;

namespace CyriTix.View
{
    using System;
    using System.Text;
    using Zenlelio.Micro.Document;

    public class PixelPositionInfo : BindableBase, ICloneable, IXPersistable
    {
        private double x;
        private double y;

        // pixel can hold a string or a PixelGroupInfo instance
        private object pixel;

        /// <summary>
        /// Direction defaults to 1, so without scaling SetX and SetY only subtract the origin.
        /// </summary>
        private double directionX = 1;
        private double directionY = 1;
        private Scaling scaling;
        private string infoText;
        private double originX;
        private double originY;
        private SubsetBounds bounds;
        private string documentKey;

        public string InfoText
        {
            get
            {
                return infoText;
            }

            set
            {
                if (infoText != value)
                {
                    infoText = value;
                    OnPropertyChanged("InfoText");
                }
            }
        }

        public double X
        {
            get
            {
                return x;
            }

            set
            {
                if (x != value)
                {
                    x = value;

                    OnPropertyChanged("X");
                    // ScaledX is derived from X, so its binding is notified too, but only when a
                    // Scaling exists.
                    if (scaling != null)
                    {
                        OnPropertyChanged("ScaledX");
                    }
                }
            }
        }

        /// <summary>
        /// raw x position to position relative to the orgin, Xraw pixel unit. 
        /// </summary>
        /// <param name="rawX">x position in Xraw pixel unit</param>
        public void SetX(double rawX)
        {
            // Raw to relative: rawX 110, originX 100 and directionX -1 give X = -10.
            var x = (rawX - originX) * directionX;
            X = x;
        }

        // in pixels
        public double Y
        {
            get
            {
                return y;
            }

            set
            {
                var val = value;
                if (y != val)
                {
                    y = val;

                    OnPropertyChanged("Y");
                    if (scaling != null)
                    {
                        OnPropertyChanged("ScaledY");
                    }
                }
            }
        }

        /// <summary>
        /// raw y position to position relative to the orgin, Yraw pixel unit. 
        /// </summary>
        /// <param name="rawY">y position in Yraw pixel unit</param>
        public void SetY(double rawY)
        {
            // Same conversion as SetX, using the Y origin, which may carry the bounds adjustment.
            var y = (rawY - originY) * directionY;
            Y = y;
        }

        // pixel can be a string, or PixelInfoGrop
        public object Pixel
        {
            get
            {
                return pixel;
            }

            set
            {
                // Raises Pixel on every assignment, even when the value is unchanged.
                pixel = value;
                OnPropertyChanged("Pixel");
            }
        }

        public bool IsScaled
        {
            get
            {
                // Scaled means a Scaling exists whose X item is not a PixelUnitItem.
                return (scaling != null) && !(scaling["X"] is PixelUnitItem);
            }
        }

        public string ScaledX
        {
            get
            {
                string ret = string.Empty;
                if (scaling != null)
                {
                    // Works on a clone so that multiplying Value by X leaves the shared Scaling
                    // item unchanged.
                    var thePixelUnit = scaling[ImageDimension.X].Clone();
                    thePixelUnit.Value = thePixelUnit.Value * X;
                    ret = thePixelUnit.Text;
                }
                return ret;
            }
        }

        public string ScaledY
        {
            get
            {
                string ret = string.Empty;
                if (scaling != null)
                {
                    var thePixelUnit = scaling[ImageDimension.Y].Clone();
                    thePixelUnit.Value = thePixelUnit.Value * Y;
                    ret = thePixelUnit.Text;
                }
                return ret;
            }
        }

        public Scaling Scaling
        {
            get
            {
                return scaling;
            }

            set
            {
                scaling = value;
                // Origin and direction are reset first, so an axis without an item falls back to
                // origin 0 and direction 1.
                originX = originY = 0.0;
                directionX = directionY = 1.0;
                UnitItem xItem = scaling["X"];
                if (xItem != null)
                {
                    originX = xItem.Origin;
                    // A Direction of 0 is ignored, keeping 1, so coordinates are never all
                    // multiplied to zero.
                    if (xItem.Direction != 0)
                    {
                        directionX = xItem.Direction;
                    }
                }
                UnitItem yItem = scaling["Y"];
                if (yItem != null)
                {
                    originY = yItem.Origin;
                    // Reads bounds as they are now; setting Bounds later does not redo this
                    // adjustment.
                    if (bounds != null && originY != 0.0)
                    {
                        // The resolution might have changed in the middle of the image,
                        // in case of black&white images. In this case the origin is the middle of the original image.
                        // To adjust the middle, we have to consider the image height of the current section.
                        originY += ((bounds.SizeY + 1) % 2);
                    }

                    if (yItem.Direction != 0)
                    {
                        directionY = yItem.Direction;
                    }
                }
                // Scaled text and IsScaled depend on the new scaling, so their bindings are told
                // as well.
                OnPropertyChanged("Scaling");
                OnPropertyChanged("ScaledX");
                OnPropertyChanged("ScaledY");
                OnPropertyChanged("IsScaled");
            }
        }

        public SubsetBounds Bounds
        {
            get
            {
                return bounds;
            }

            set
            {
                bounds = value;
            }
        }

        public string DocumentKey
        {
            get
            {
                return documentKey;
            }

            set
            {
                // The key can be set once through the property; later assignments are ignored,
                // while Clone and LoadFromXml write the field directly.
                if (documentKey == null)
                {
                    documentKey = value;
                }
            }
        }

        /// <summary>
        /// Fields are copied directly, not through setters, so the derived origin and direction
        /// keep their values and no notifications fire.
        /// </summary>
        public object Clone()
        {
            var clone = new PixelPositionInfo();
            clone.x = x;
            clone.y = y;
            if (pixel is string)
            {
                // Strings are immutable, so the clone can share the same instance.
                clone.pixel = Pixel;
            }
            else if (pixel is PixelInfoGroup)
            {
                // Pixel values that are neither a string nor a PixelInfoGroup are not copied and
                // stay null in the clone.
                clone.pixel = (pixel as PixelInfoGroup).Clone();
            }

            // Scaling and Bounds are cloned so changes to the copy don't reach this instance.
            if(scaling != null)
            {
                clone.scaling = scaling.Clone();
            }

            clone.infoText = infoText;

            clone.originX = originX;
            clone.originY = originY;

            clone.directionX = directionX;
            clone.directionY = directionY;

            if (bounds != null)
            {
                clone.bounds = bounds.Clone();
            }

            clone.documentKey = documentKey;

            return clone;
        }
        #region IXPersistable 

        public void LoadFromXml(IXStorage st)
        {
            // Origin and direction come from the stored attributes instead of being recomputed
            // from the loaded Scaling, so the bounds adjustment is not applied twice.
            x = st.GetAttributeValue("x", 0.0);
            y = st.GetAttributeValue("y", 0.0);
            directionX = st.GetAttributeValue("directionX", 1.0);
            directionY = st.GetAttributeValue("directionY", 1.0);
            documentKey = st.GetAttributeValue("documentKey", string.Empty);
            infoText = st.GetAttributeValue("infoText", string.Empty);
            originX = st.GetAttributeValue("originX", 0.0);
            originY = st.GetAttributeValue("originY", 0.0);
            // New Bounds and Scaling objects are always created, even if their elements hold no
            // data.
            bounds = new SubsetBounds();
            bounds.LoadFromXml(st.GetElement("Bounds"));
            scaling = new Scaling();
            scaling.LoadFromXml(st.GetElement("Scaling"));
            // Only a string pixel is restored, matching SaveToXml, which writes Pixel only when it
            // is a string.
            pixel = st.GetElementValue<string>("Pixel", string.Empty);
        }

        public void SaveToXml(IXStorage st)
        {
            st.SetAttributeValue("x", x);
            st.SetAttributeValue("y", y);
            st.SetAttributeValue("directionX", directionX);
            st.SetAttributeValue("directionY", directionY);
            st.SetAttributeValue("documentKey", documentKey);
            st.SetAttributeValue("infoText", infoText);
            st.SetAttributeValue("originX", originX);
            st.SetAttributeValue("originY", originY);
            // Both Bounds and Scaling must be non-null here, as they are dereferenced without a
            // check.
            bounds.SaveToXml(st.AddElement("Bounds"));
            scaling.SaveToXml(st.AddElement("Scaling"));
            if (pixel is string)
            {
                st.SetElementValue("Pixel", pixel);
            }
        }
        #endregion

        public override string ToString()
        {
            StringBuilder b = new StringBuilder();
            b.Append(GetType().Name);
            b.Append(" { ");
            b.Append("X = ").Append(X);
            b.Append(", Y = ").Append(Y);
            b.Append(", Pixel = ");
            b.Append(Pixel);
            b.Append(" }");
            return b.ToString();

        }
    }
}
