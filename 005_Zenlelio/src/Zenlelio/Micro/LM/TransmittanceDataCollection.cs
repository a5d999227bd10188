using System.Collections.Generic;
using System.Windows;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;
using Purl.Net.Exeml;

namespace Zenlelio.Micro.LM
{
    /// <summary>
    /// A data set defined by λ values between 200 nm and 1000 nm and the respective photon percentage in the range from 0 to 1.
    /// </summary>
    [XmlRoot("data", Namespace = "http://purl.org/NET/exeml/1.0", IsNullable = false)]
    public class TransmittanceDataCollection : SpectrumDataCollection, IXPersistable
    {
        /// <summary>
        /// Gets a zero-valued data set with λ values from 200 nm to 1000 nm.
        /// </summary>
        public static readonly TransmittanceDataCollection Zero;

        /// <summary>
        /// Gets a full-valued data set with λ values from 200 nm to 1000 nm.
        /// </summary>
        public static readonly TransmittanceDataCollection One;

        /// <summary>
        /// Each set is cleared before the two end points are added, so it holds exactly the 200 nm
        /// and 1000 nm points. These are shared static instances.
        /// </summary>
        static TransmittanceDataCollection()
        {
            var zero = new TransmittanceDataCollection();
            zero.Clear();
            zero.Add(200.0, 0.0);
            zero.Add(1000.0, 0.0);
            zero.Freeze();

            Zero = zero;

            var one = new TransmittanceDataCollection();
            one.Clear();
            one.Add(200.0, 1.0);
            one.Add(1000.0, 1.0);
            one.Freeze();

            One = one;
        }

        /// <summary>
        /// Constructs a new collection.
        /// </summary>
        public TransmittanceDataCollection()
        {
        }

        /// <summary>
        /// Copy constructor.
        /// </summary>
        /// <param name="other">Provides the instance to make a copy of.</param>
        protected TransmittanceDataCollection(TransmittanceDataCollection other)
            : base(other)
        {
        }

        /// <summary>
        /// Returns a deep copy of this instance.
        /// </summary>
        /// <returns>The copied clone.</returns>
        public override ExemlFreezable Clone()
        {
            // This copies through the protected copy constructor, so the clone keeps its derived
            // type.
            return new TransmittanceDataCollection(this);
        }

        /// <summary>
        /// Inverts all percentage values in this data set by calculating 1.0 - PercentageValue for all data points.
        /// </summary>
        /// <returns>A new inverted clone of this instance.</returns>
        public TransmittanceDataCollection Invert()
        {
            // Each Y becomes 1 − Y, so 0.25 becomes 0.75. The 1.0f literal converts to exactly
            // 1.0, so no precision is lost.
            int count = this.Count;
            var result = new List<Point>(count);

            foreach (Point p in this)
            {
                result.Add(new Point(p.X, 1.0f - p.Y));
            }

            var inverted = new TransmittanceDataCollection();
            // The result is a new collection; this instance is left unchanged.
            inverted.Reset(result.ToArray());
            return inverted;
        }

        public void LoadFromXml(IXStorage st)
        {
            // The storage element must be an XElement with a "data" child in the exeml namespace.
            XElement storage = st.StorageElement as XElement;

            XElement data = storage.Element(XName.Get("data", "http://purl.org/NET/exeml/1.0"));
            using (XmlReader reader = data.CreateReader())
            {
                this.ReadXml(reader);
            }
        }

        public void SaveToXml(IXStorage st)
        {
            XElement storage = st.StorageElement as XElement;

            var data = new XElement(XName.Get("data", "http://purl.org/NET/exeml/1.0"));
            using (XmlWriter writer = data.CreateWriter())
            {
                this.WriteXml(writer);
            }

            // Each call appends another "data" child, so saving twice into the same storage adds
            // two.
            storage.Add(data);
        }
    }
}
