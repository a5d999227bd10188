/*
 * Wraps a single 2.5D rendering series as a document saved with the ".czsht" extension. Opening a
 * file first checks its root element against four element names in the series namespace, then
 * builds the matching concrete series from it. The Series property is a typed view of the
 * inherited Data and accepts only those four types or null. Import lets the user pick a file
 * through the shared dialog and returns the loaded document or null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using Zenlelio.Micro.Document;
using Zenlelio.Micro.Resources;

namespace CyriTix.ViewModels
{
    /// <summary>
    /// 	Implements a document that contains a <see cref = "Image2_5dSeries" />.
    /// </summary>
    public class Image2_5dSeriesDocument : XmlSerializableDocument<Image2_5dSeries>
    {
        /// <summary>
        /// 	The name of the render series document type.
        /// </summary>
        public const string DocumentTypeName = "Render series 2_5D";

        /// <summary>
        /// 	The default file extension used by <see cref = "Image2_5dSeriesDocument" /> instances.
        /// </summary>
        public const string DefaultFileExtension = ".czsht";

        /// <summary>
        /// 	Initializes a new instance of the <see cref = "Image2_5dSeriesDocument" /> class.
        /// </summary>
        public Image2_5dSeriesDocument()
            : base(DocumentTypeName)
        {
        }

        /// <summary>
        /// The series is stored directly by the base constructor, so it skips the type check in the
        /// Series setter and raises no change notifications.
        /// </summary>
        public Image2_5dSeriesDocument(Image2_5dSeries series)
            : base(DocumentTypeName, series)
        {
        }

        /// <summary>
        /// 	Gets or sets the series object containing the user settings.
        /// </summary>
        /// <value>
        /// 	The series.
        /// </value>
        /// <exception cref = "ArgumentException">
        /// 	<para><paramref name = "value" /> is not <c>null</c> and not a Turn Around Series(<see cref = "Image2_5dRotationSeries" />).</para><para>-or-</para>
        /// 	<para><paramref name = "value" /> is not <c>null</c> and not a Position List Series(<see cref = "Image2_5dPositionListSeries" />).</para>
        /// 	<para>-or-</para>
        /// 	<para><paramref name = "value" /> is not <c>null</c> and not a Start/Stop Series(<see cref = "Image2_5dStartStopSeries" />).</para>
        /// 	<para>-or-</para>
        /// 	<para><paramref name = "value" /> is not <c>null</c> and not a Over Time Series(<see cref = "Image2_5dOverTimeSeries" />).</para>
        /// </exception>
        public Image2_5dSeries Series
        {
            get { return Data; }
            set
            {
                // Null passes so a document can be cleared. Any type other than the four listed
                // throws before Data changes.
                if (value != null &&
                    !(value is Image2_5dRotationSeries ||
                      value is Image2_5dPositionListSeries ||
                      value is Image2_5dOverTimeSeries ||
                      value is Image2_5dStartStopSeries))
                {
                    throw new ArgumentException("value must be a " +
                                                "Image2_5dRotationSeries or a Image2_5dPositionListSeries " +
                                                " or a Image2_5dOverTimeSeries " +
                                                " or a Image2_5dStartStopSeries.",
                                                       "value");
                }
                // Assigning Data raises "Data" and then OnDataChanged, which in this class also
                // raises "Series".
                Data = value;
            }
        }

        /// <summary>
        /// 	Gets the default file extension.
        /// </summary>
        /// <value>
        /// 	The default file extension.
        /// </value>
        public override string FileExtension
        {
            get { return DefaultFileExtension; }
        }

        /// <summary>
        /// 	Imports a render series from the specified path.
        /// </summary>
        /// <param name = "targetPath">
        /// 	The target path to save the  series of object.
        /// </param>
        /// <returns>
        /// 	The render series if import has been successful, otherwise <c>null</c>.
        /// </returns>
        public static Image2_5dSeriesDocument Import(string targetPath)
        {
            var doc = new Image2_5dSeriesDocument();
            // ImportCore shows the open dialog and copies the picked file into targetPath. A
            // cancelled dialog or a failed copy makes the result null.
            if (!doc.ImportCore(targetPath))
            {
                return null;
            }
            return doc;
        }
        protected override bool CanOpenCore(XmlReader reader)
        {
            // This override replaces the base check on the type's XmlRoot attribute. A file is
            // accepted when its root is one of the four series elements in the series namespace.
            bool st =
              reader.IsStartElement("RotationSeries", "http://www.vendor.example/micro/imaging/view/2_5d/2011") ||
              reader.IsStartElement("PositionListSeries", "http://www.vendor.example/micro/imaging/view/2_5d/2011") ||
              reader.IsStartElement("StartStopSeries", "http://www.vendor.example/micro/imaging/view/2_5d/2011") ||
              reader.IsStartElement("OverTimeSeries", "http://www.vendor.example/micro/imaging/view/2_5d/2011");
            return st;
        }

        protected override Image2_5dSeries OpenCore(XmlReader reader)
        {
            if (reader.IsStartElement("RotationSeries", "http://www.vendor.example/micro/imaging/view/2_5d/2011"))
            {
                // Rotation series come from a static ReadFromXml factory. The other three kinds
                // are constructed with a fixed string argument and then filled by ReadXml, which
                // overwrites Name and NumberOfFrames with any attributes present in the file.
                return Image2_5dRotationSeries.ReadFromXml(reader);
            }
            if (reader.IsStartElement("PositionListSeries", "http://www.vendor.example/micro/imaging/view/2_5d/2011"))
            {
                Image2_5dSeries Image2_5dSeries = new Image2_5dPositionListSeries("PositionList");
                Image2_5dSeries.ReadXml(reader);
                return Image2_5dSeries;
            }
            if (reader.IsStartElement("StartStopSeries", "http://www.vendor.example/micro/imaging/view/2_5d/2011"))
            {
                Image2_5dSeries Image2_5dSeries = new Image2_5dStartStopSeries("Start/Stop");
                Image2_5dSeries.ReadXml(reader);
                return Image2_5dSeries;
            }
            if (reader.IsStartElement("OverTimeSeries", "http://www.vendor.example/micro/imaging/view/2_5d/2011"))
            {
                Image2_5dSeries Image2_5dSeries = new Image2_5dOverTimeSeries("OverTime");
                Image2_5dSeries.ReadXml(reader);
                return Image2_5dSeries;
            }
            // Reached only when the root matches none of the four elements; BaseURI names the
            // source, so the error points to the file.
            throw new ArgumentException("Not a render series: " + reader.BaseURI);
        }

        protected override void OnDataChanged(Image2_5dSeries oldValue, Image2_5dSeries newValue)
        {
            // The base call keeps the inherited reaction, and the extra notification lets bindings
            // on Series update whenever Data changes.
            base.OnDataChanged(oldValue, newValue);
            OnPropertyChanged("Series");
        }
    }
}
