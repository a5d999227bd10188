/*
 * Holds the output, input and isotropic scales used to combine transforms made at different
 * resolutions. It rescales view points by the input scale measured against the isotropic scale. It
 * persists the three values as children of a Resolution XML node: SaveToXml writes that node under
 * the parent it is given, while LoadFromXml expects to receive the node itself.
 */
using System;
using Zenlelio.Micro;
using Zenlelio.Micro.Processing;
using Zenlelio.Micro.Processing.Numerics;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Processing
{
    public class Resolution : IXPersistable
    {
        private Vector outputScale;
        private Vector inputScale;
        private double isoScale;

        /// <summary>
        /// Leaves both vectors null and isoScale zero until LoadFromXml fills them.
        /// </summary>
        public Resolution() { }

        public Resolution(Vector outputScale, Vector inputScale, double isoScale)
        {
            this.outputScale = outputScale;
            this.inputScale = inputScale;
            this.isoScale = isoScale;
        }

        public Vector OutputScale
        {
            get { return outputScale; }
        }

        public Vector InputScale
        {
            get { return inputScale; }
        }

        public double IsoScale
        {
            get { return isoScale; }
        }

        /// <summary>
        /// Divides the input scale by isoScale, then multiplies every point by the result, or by 1
        /// divided by it when inverse is true. For example, input scale (1, 1, 4) with isoScale 2
        /// gives (0.5, 0.5, 2).
        /// </summary>
        public Vector[] ScaleViewPoints(Vector[] points, bool inverse)
        {
            Vector scaledInputScale = inputScale / isoScale;
            if (!scaledInputScale.IsUnitVector())
            {
                // Points come back unchanged when the ratio is a unit vector or its length differs
                // from the first point's; a mismatch is not reported.
                if (points.Length > 0 && scaledInputScale.Length != points[0].Length) return points;

                scaledInputScale = inverse ? 1d / scaledInputScale : scaledInputScale;
                return points * scaledInputScale;
            }
            return points;
        }

        public void LoadFromXml(IXStorage st)
        {
            foreach (IXStorage element in st.GetElements())
            {
                switch (element.Name)
                {
                    case "IsoScale":
                        this.isoScale = element.Value.ObjectToDouble();
                        break;
                    case "OutputScale":
                        this.outputScale = new Vector();
                        this.outputScale.LoadFromXml(element);
                        break;
                    case "InputScale":
                        this.inputScale = new Vector();
                        this.inputScale.LoadFromXml(element);
                        break;
                    default:
                        // Any unrecognised child element fails the whole load.
                        throw new ArgumentException("Incompatible version");
                }
            }
        }

        public void SaveToXml(IXStorage st)
        {
            IXStorage node = st.OpenElement("Resolution");

            node.OpenElement("IsoScale").SetValue(isoScale.ToString());
            // Null scales are left out of the file, and a later load then leaves them null.
            if (outputScale != null) outputScale.SaveToXml(node.OpenElement("OutputScale"));
            if (inputScale != null) inputScale.SaveToXml(node.OpenElement("InputScale"));
        }
    }
}
