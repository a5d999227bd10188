/*
 * Holds one animation series as an XML document and recognises the three series kinds by the root
 * element name in the 3D view namespace. CanOpenCore tests the root element, and OpenCore builds
 * the matching series and reads it. Series exposes Data typed as a series and accepts only the
 * three concrete kinds. It raises its own change notification whenever Data changes.
 */
namespace CyriTix.ViewModels
{
    using System;
    using System.Windows;
    using System.Xml;

    using Zenlelio.Micro.Reflection;

    public class Render3dSeriesDocument : XmlSerializableDocument<Render3dSeries>
    {
        public const string DocumentTypeName = "Render series";
        public const string DefaultFileExtension = ".cz3drs";

        public Render3dSeriesDocument()
            : base(DocumentTypeName)
        {
        }

        public Render3dSeriesDocument(Render3dSeries series)
            : base(DocumentTypeName, series)
        {
        }

        [CanBeNull]
        public Render3dSeries Series
        {
            get
            {
                return this.Data;
            }
            set
            {
                // Null is allowed and clears the document's data; any other series type is
                // rejected.
                if (value != null && !(value is Render3dRotationSeries) && !(value is Render3dPositionListSeries) && !(value is Render3dStartStopSeries))
                {
                    throw new System.ArgumentException("value must be a Render3dRotationSeries, Render3dStartSopSeries or a Render3dPositionListSeries.", "value");
                }
                this.Data = value;
            }
        }

        public override string FileExtension
        {
            get
            {
                return DefaultFileExtension;
            }
        }

        [CanBeNull]
        public static Render3dSeriesDocument Import([NotNull] string targetPath)
        {
            // The document is disposed when import fails, whether ImportCore returns false or
            // throws. The caller therefore gets a usable document, null, or the original
            // exception.
            var doc = new Render3dSeriesDocument();
            try
            {
                if (!doc.ImportCore(targetPath))
                {
                    doc.Dispose();
                    doc = null;
                }

                return doc;
            }
            catch
            {
                if(doc!=null)
                    doc.Dispose();

                throw;
            }
        }

        protected override bool CanOpenCore(XmlReader reader)
        {
            var ret = reader.IsStartElement("RotationSeries", "http://www.zenlelio.de/micro/imaging/view/3D/2011") ||
                      reader.IsStartElement("PositionListSeries", "http://www.zenlelio.de/micro/imaging/view/3D/2011") ||
                      reader.IsStartElement("StartStopSeries", "http://www.zenlelio.de/micro/imaging/view/3D/2011");
            return ret;
        }

        [NotNull]
        protected override Render3dSeries OpenCore([NotNull] XmlReader reader)
        {
            Render3dSeries series;

            if (reader.IsStartElement("RotationSeries", "http://www.zenlelio.de/micro/imaging/view/3D/2011")) {
                // Rotation series build themselves through a static reader. The other two kinds
                // start with a default name, which ReadXml replaces when the element carries a
                // Name attribute.
                series = Render3dRotationSeries.ReadFromXml(reader);
            } else if (reader.IsStartElement("PositionListSeries", "http://www.zenlelio.de/micro/imaging/view/3D/2011")) {
                series = new Render3dPositionListSeries("PositionList");
                series.ReadXml(reader);
            } else if (reader.IsStartElement("StartStopSeries", "http://www.zenlelio.de/micro/imaging/view/3D/2011")) {
                series = new Render3dStartStopSeries("Start/Stop");
                series.ReadXml(reader);
            } else {
                // This method and CanOpenCore test the same three root elements, so input that
                // passes CanOpenCore never reaches this throw.
                throw new ArgumentException("Not a render series: " + reader.BaseURI);
            }

            return series;
        }

        protected override void OnDataChanged(Render3dSeries oldValue, Render3dSeries newValue)
        {
            base.OnDataChanged(oldValue, newValue);
            // Series is a view of Data, so bindings to Series are notified here.
            this.OnPropertyChanged("Series");
        }
    }
}
