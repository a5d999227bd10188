/*
 * Collection of rendering series documents kept in the "2_5d render series" subfolder and
 * registered as a document collection plug-in. A single shared instance is available through
 * Instance. The filtering properties give views of the loaded documents by concrete series type.
 */
using System.Collections.Generic;
using System.Linq;
using Zenlelio.Micro.Reflection;

namespace CyriTix.ViewModels
{
    /// <summary>
    /// 	Implements a collection containing <see
    /// 	cref = "Image2_5dSeriesDocument" /> instances.
    /// </summary>
    [PlugIn(typeof(Zenlelio.Micro.Document.IDocumentCollection))]
    public class Image2_5dSeriesDocumentCollection : Image2_5dDocumentCollection<Image2_5dSeriesDocument>
    {
        /// <summary>
        /// 	Name of the sub folder that contains 
        /// 	render tasks.
        /// </summary>
        public static readonly string SubFolder = "2_5d render series";

        /// <summary>
        /// 	the singleton instance
        /// </summary>
        private static Image2_5dSeriesDocumentCollection instance;

        /// <summary>
        /// 	Creates a new instance of 
        /// 	<see 
        /// 		cref = "Image2_5dSeriesDocumentCollection" />
        /// 	.
        /// </summary>
        public Image2_5dSeriesDocumentCollection()
            : base("Render series 2_5D", SubFolder)
        {
        }

        /// <summary>
        /// 	Gets and sets the singleton instance
        /// 	of the collection.
        /// </summary>
        public static Image2_5dSeriesDocumentCollection Instance
        {
            get
            {
                // Created on first access and kept from then on; the public constructor still
                // allows other instances to be created.
                if (instance == null)
                {
                    instance = new Image2_5dSeriesDocumentCollection();
                }
                return instance;
            }
        }

        /// <summary>
        /// 	Gets a list of all render series
        /// 	series that are for creating multi-image sequences
        /// 	of objects that have been over time in the field of view.
        /// </summary>
        public IEnumerable<Image2_5dSeriesDocument> OverTime
        {
            get
            {
                // The query is deferred: it filters the collection each time it is enumerated, so
                // it reflects documents added or removed later. Documents whose Series is null are
                // never included, because the is test fails on null.
                return from doc in this
                       where doc.Series is Image2_5dOverTimeSeries
                       select doc;
            }
        }

        /// <summary>
        /// 	Gets a list of all render series
        /// 	series that are for creating multi-image sequences
        /// 	of objects that have been rotated around the x-axis.
        /// </summary>
        public IEnumerable<Image2_5dSeriesDocument> TurnAroundX
        {
            get
            {
                // Selects every document holding an Image2_5dRotationSeries around the x-axis, with
                // the same deferred filtering as OverTime.
                return from doc in this
                       where doc.Series is Image2_5dRotationSeries && ((Image2_5dRotationSeries)doc.Series).Axis == ImageDimension.X
                       select doc;
            }
        }

        /// <summary>
        /// 	Gets a list of all render series
        /// 	series that are for creating multi-image sequences
        /// 	of objects that have been rotated around the z-axis.
        /// </summary>
        public IEnumerable<Image2_5dSeriesDocument> TurnAroundZ
        {
            get
            {
                return from doc in this
                       where doc.Series is Image2_5dRotationSeries && ((Image2_5dRotationSeries)doc.Series).Axis == ImageDimension.Z
                       select doc;
            }
        }

        /// <summary>
        /// 	Gets a list of all render series
        /// 	series that are based on a position list.
        /// </summary>
        public IEnumerable<Image2_5dSeriesDocument> PositionList
        {
            get
            {
                // A document matches by the runtime type of its series, so subclasses of
                // Image2_5dPositionListSeries are included as well.
                return from doc in this
                       where doc.Series is Image2_5dPositionListSeries
                       select doc;
            }
        }

        /// <summary>
        /// 	Gets a list of all render series
        /// 	series that are for creating multi-image sequences
        /// 	of objects defined by a start and a stop position.
        /// </summary>
        public IEnumerable<Image2_5dSeriesDocument> StartStop
        {
            get
            {
                // Start/stop series, selected by runtime type like the other views and evaluated
                // again on each enumeration.
                return from doc in this
                       where doc.Series is Image2_5dStartStopSeries
                       select doc;
            }
        }
    }
}
