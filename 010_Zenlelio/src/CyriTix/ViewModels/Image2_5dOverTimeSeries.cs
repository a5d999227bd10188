/*
 * Keeps a first and last frame number for a time series and expands them into one time point per
 * output frame. The StartFrame and EndFrame setters keep TotalFramesMin equal to the inclusive
 * frame count. StartFrame also pushes EndFrame forward when EndFrame would no longer lie after it.
 * ActualTimePoints combines those bounds with the inherited NumberOfFrames each time it is read.
 * Only the two bounds go to and come from XML, and Clone copies by writing them to an element and
 * reading that element into a new instance.
 */
namespace CyriTix.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Xml;
    using System.Xml.Linq;

    /// <summary>
    /// This class describes frames of images (over time) within a 2.5D series.
    /// </summary>
    public class Image2_5dOverTimeSeries : Image2_5dSeries
    {
        #region Members

        /// <summary>
        /// Local name of the series element; WriteElement and Clone pair it with the same namespace
        /// URI.
        /// </summary>
        internal const string XmlElementName = "OverTimeSeries";
        private int totalTimePoints;
        private int startFrame = 1;
        private int endFrame = 2;
        private int totalFramesMin = 1;

        #endregion

        #region C'tors

        /// <summary>
        /// Public expicit constructor; 
        /// creates an instance of an Image2_5dOverTimeSeries with the given name

        /// </summary>
        /// <param name="name">Name of the series</param>
        public Image2_5dOverTimeSeries(string name)
        {
            Name = name;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the start frame number (first frame).
        /// </summary>
        public int StartFrame
        {
            get
            {
                return startFrame;
            }
            set
            {
                if (startFrame != value)
                {
                    startFrame = value;

                    // Keeps EndFrame after StartFrame by going through the EndFrame setter, which
                    // raises its own change event. For example, with frames 1 to 2, setting
                    // StartFrame to 5 gives EndFrame 6 and TotalFramesMin 2.
                    if (endFrame <= startFrame)
                    {
                        EndFrame = startFrame + 1;
                    }

                    TotalFramesMin = endFrame - startFrame + 1;
                    OnPropertyChanged("StartFrame");
                }
            }
        }

        /// <summary>
        /// Gets or sets the end frame number (last frame).
        /// </summary>
        public int EndFrame
        {
            get
            {
                return endFrame;
            }
            set
            {
                if (endFrame != value)
                {
                    endFrame = value;
                    // Inclusive count, so frames 3 to 7 give 5. Unlike StartFrame, this setter
                    // leaves the other bound alone, so an EndFrame at or below StartFrame yields a
                    // count of 1 or less.
                    TotalFramesMin = endFrame - startFrame + 1;
                    OnPropertyChanged("EndFrame");
                }
            }
        }

        /// <summary>
        /// Returns the difference between the start- and end timepoint.
        /// </summary>
        public int TotalFramesMin
        {
            get
            {
                return totalFramesMin;
            }
            set
            {
                if (totalFramesMin != value)
                {
                    totalFramesMin = value;
                    OnPropertyChanged("TotalFramesMin");
                }
            }
        }

        /// <summary>
        /// Gets or sets the total number of time points.
        /// </summary>
        public int TotalTimePoints
        {
            get
            {
                return totalTimePoints;
            }
            set
            {
                // Raises PropertyChanged on every assignment, even when the value is unchanged.
                // TotalTimePoints is not among the attributes WriteXmlCore writes.
                totalTimePoints = value;
                OnPropertyChanged("TotalTimePoints");
            }
        }

        /// <summary>
        /// The actual (unreduced) time point values.
        /// </summary>
        public List<int> ActualTimePoints
        {
            get
            {
                // A new list is built on every read from StartFrame, EndFrame and NumberOfFrames.
                // A negative NumberOfFrames is clamped to zero and gives an empty list.
                List<int> times = new List<int>();

                switch (Math.Max(NumberOfFrames, 0))
                {
                    case 0:
                        break;
                    case 1:
                        {
                            times.Insert(0, StartFrame);
                            break;
                        }
                    default:
                        {
                            // step is how many output frames each time point gets, rounded: for
                            // frames 1 to 3 and 7 output frames, 7 / 3 rounds to 2.
                            int step = Math.Max(1, (int)Math.Round((double)NumberOfFrames / (EndFrame - StartFrame + 1)));
                            // Integer division, so it is 1 only when frames and output frames line
                            // up closely; for frames 3 to 6 with 4 output frames, 3 / 3 gives 1.
                            int StepSize = (EndFrame - StartFrame) / (NumberOfFrames - 1);
                            int index = 0;

                            if (StepSize == 1)
                            {
                                // With frames 3 to 6 and 4 output frames this fills 3, 4, 5, 6,
                                // one time point per frame.
                                while (times.Count < (EndFrame - StartFrame) + 1)
                                {
                                    times.Insert(index, StartFrame + index);
                                    index++;
                                }

                                index = 0;
                                while (times.Count < NumberOfFrames)
                                {
                                    times.Insert(index * 2, StartFrame + index);
                                    index++;
                                }
                            }
                            else
                            {
                                // Repeats each time point step times while a whole block still
                                // fits below NumberOfFrames. For frames 1 to 3, step 2 and 7
                                // output frames this gives 1,1,2,2,3,3 and stops at 6 entries.
                                while (times.Count + step < NumberOfFrames && StartFrame + index <= EndFrame)
                                {
                                    times.InsertRange(times.Count, Enumerable.Repeat(StartFrame + index, step));
                                    index++;
                                }

                                // Frames left after the last whole block are filled with EndFrame;
                                // in the example above one frame remains, giving 1,1,2,2,3,3,3.
                                int restFrames = NumberOfFrames - times.Count;

                                if (restFrames > 0)
                                {
                                    times.InsertRange(times.Count, Enumerable.Repeat(EndFrame, restFrames));
                                }
                                else if (restFrames < 0)
                                {
                                    times.RemoveRange(times.Count - 1 - Math.Abs(restFrames), Math.Abs(restFrames));
                                }
                            }

                            break;
                        }
                }
                
                return times;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Clones the element.
        /// </summary>
        /// <returns>A clone of the element.</returns>
        public override Image2_5dSeries Clone()
        {
            // Cloning round-trips through XML, so the new instance gets whatever the element
            // carries; from this class that is StartFrame and EndFrame.
            XElement element = new XElement(XName.Get(XmlElementName, "http://www.zenlelio.de/micro/imaging/view/2_5d/2011"));
            this.WriteToElement(element);

            Image2_5dOverTimeSeries series = new Image2_5dOverTimeSeries(Name);
            series.ReadFromElement(element);

            return series;
        }

        /// <summary>
        /// Writes a single xml-element information from a <see cref="Image2_5dOverTimeSeries"/> item.
        /// </summary>
        /// <param name="writer">XMLWriter for creating the rendering settings document</param>
        /// <exception cref="System.ArgumentNullException">if <paramref name="writer"/> is null</exception>
        public override void WriteElement(XmlWriter writer)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }

            // The attributes and content of the element come from the inherited WriteXml.
            writer.WriteStartElement(XmlElementName, "http://www.zenlelio.de/micro/imaging/view/2_5d/2011");
            WriteXml(writer);
            writer.WriteEndElement();
        }

        #endregion

        #region Core Methods

        /// <summary>
        /// Reads the start and end frame of an <see cref="Image2_5dOverTimeSeries"/> from the xml reader.
        /// </summary>
        /// <param name="reader">XML Reader to read the rendering settings</param>
        protected override void ReadXmlCore(XmlReader reader)
        {
            if (reader == null)
            {
                throw new ArgumentNullException("reader");
            }

            // Unknown attributes are skipped; a value that is not a valid integer makes
            // XmlConvert.ToInt32 throw.
            while (reader.MoveToNextAttribute())
            {
                switch (reader.LocalName)
                {
                    case "StartFrame":
                        // Assigns the fields directly, bypassing the setters, so EndFrame is not
                        // pushed past StartFrame; TotalFramesMin is recomputed after the loop.
                        startFrame = XmlConvert.ToInt32(reader.Value);
                        break;
                    case "EndFrame":
                        endFrame = XmlConvert.ToInt32(reader.Value);
                        break;
                    default:
                        break;
                }
            }

            TotalFramesMin = endFrame - startFrame + 1;

            reader.LeaveElement();
            // An empty property name tells WPF bindings that all properties of the object may have
            // changed, covering both bounds at once.
            OnPropertyChanged(string.Empty);
        }

        /// <summary>
        /// Appends a <see cref="Image2_5dOverTimeSeries"/> item to a <see cref="XmlDocument"/> object.
        /// </summary>
        /// <param name="writer">XMLWriter for creating the rendering settings document</param>
        protected override void WriteXmlCore(XmlWriter writer)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }

            // XmlConvert writes culture-independent integers, matching the XmlConvert.ToInt32
            // calls in ReadXmlCore.
            writer.WriteAttributeString("StartFrame", XmlConvert.ToString(StartFrame));
            writer.WriteAttributeString("EndFrame", XmlConvert.ToString(EndFrame));
        }

        #endregion
    }
}
