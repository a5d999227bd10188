/*
 * Describes one image file taken into an import: its file, pixel size, optional channel settings,
 * consistency state and the index it holds in each image dimension. Importers and dimension
 * counters write the per-dimension indices through AddDimensionIndex, and those indices are read
 * back with GetDimensionIndex when the image is placed. The consistency check sets IsConsistent
 * and ConsistencyInfo, and the change notification on IsConsistent lets a bound view refresh.
 * LoadFromXml and SaveToXml round-trip all of this, with the dimensions stored as child elements
 * named after the enum values.
 */
namespace Zenlelio.Micro.Processing.Import
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.IO;
    using System.Windows;
    using CyriTix;
    using CyriTix.View;
    using Zenlelio.Micro.Utilities;

    public class ImageFileInfo : INotifyPropertyChanged, IImageFileInfo, IComparable<ImageFileInfo>, IXPersistable
    {
        /// <summary>
        /// Three states: true, false, or null. LoadFromXml restores null from an empty element and
        /// keeps it apart from false.
        /// </summary>
        private bool? isConsistent;
        /// <summary>
        /// Maps each dimension to this image's index in it, with at most one index per dimension.
        /// </summary>
        private readonly IDictionary<ImageDimension, int> dict;
        private ImportChannelSettings channel;

        public ImageFileInfo(FileInfo file)
        {
            this.File = file;
            this.dict = new Dictionary<ImageDimension, int>();
        }

        public FileInfo File { get; set; }

        public bool HasChannel
        {
            get
            {
                return this.channel != null;
            }
        }

        public ImportChannelSettings Channel
        {
            get { return this.channel; }

            set { this.channel = value; }
        }

        public bool? IsConsistent
        {
            get { return this.isConsistent; }

            set
            {
                // PropertyChanged is raised only when the value really changes, so setting the
                // same value twice notifies once.
                if (value != this.isConsistent)
                {
                    this.isConsistent = value;
                    this.OnPropertyChanged("IsConsistent");
                }
            }
        }

        public string ConsistencyInfo { get; set; }

        public bool HasConsistencyInfo
        {
            get 
            {
                // Reading this getter has a side effect: once the file is consistent, the stored
                // message is cleared, so a message left from an earlier failed check no longer
                // shows.
                if (this.IsConsistent.GetValueOrDefault())
                {
                    this.ConsistencyInfo = string.Empty;
                }

                return !string.IsNullOrEmpty(this.ConsistencyInfo); 
            }
        }

        public Size ImageSize { get; set; }

        public int CompareTo(ImageFileInfo other)
        {
            // Orders by file name with a culture-aware string comparison, not by numeric value:
            // "img10" sorts before "img2" because '1' comes before '2'.
            return this.File.Name.CompareTo(other.File.Name);
        }

        public override string ToString()
        {
            return this.File.Name;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string property)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(property));
            }
        }

        public bool HasDimension(ImageDimension dimension)
        {
            return this.dict.ContainsKey(dimension);
        }

        /// <summary>
        /// Adds or overwrites, so a second call for the same dimension replaces the earlier index
        /// instead of throwing.
        /// </summary>
        public void AddDimensionIndex(ImageDimension dimension, int index)
        {
            if (!this.dict.ContainsKey(dimension))
            {
                this.dict.Add(dimension, index);
            }
            else
            {
                this.dict[dimension] = index;
            }
        }

        /// <summary>
        /// Returns null rather than zero for a missing dimension, because the counters hand out 0
        /// as a real index.
        /// </summary>
        public int? GetDimensionIndex(ImageDimension dimension)
        {
            if (this.dict.ContainsKey(dimension))
            {
                return this.dict[dimension];
            }

            return null;
        }

        /// <summary>
        /// Reads Filename, ImageWidth, ImageHeight, Channel, IsConsistent, ConsistencyInfo and
        /// Dimensions directly from st, which are the names SaveToXml writes inside its File child
        /// element.
        /// </summary>
        public void LoadFromXml(IXStorage st)
        {
            string filename = st.GetElementValue("Filename", string.Empty);
            if (!string.IsNullOrEmpty(filename))
            {
                // A path that no longer exists is ignored, and File keeps the value given to the
                // constructor.
                if (System.IO.File.Exists(filename))
                this.File = new FileInfo(filename);
            }

            int imagewidth = st.GetElementValue("ImageWidth", 0);
            int imageheight = st.GetElementValue("ImageHeight", 0);
            // Both sides must be positive; a missing or zero value leaves ImageSize unchanged.
            if (imagewidth > 0 && imageheight > 0)
            {
                this.ImageSize = new Size(imagewidth, imageheight);
            }

            IXStorage channelStorage = st.GetElement("Channel");
            if (channelStorage != null && channelStorage.HasElements)
            {
                var channelSettings = new ImportChannelSettings(new ChannelSetting());
                channelStorage.LoadElementData(channelSettings);
                this.Channel = channelSettings;
            }

            IXStorage consistencyStorage = st.GetElement("IsConsistent");
            if (consistencyStorage != null)
            {
                // An empty element stands for a saved null, which must stay distinct from false.
                if (string.IsNullOrEmpty(consistencyStorage.Value))
                {
                    this.IsConsistent = null;
                }
                else
                {
                    this.IsConsistent = st.GetElementValue("IsConsistent", false);
                }
            }

            this.ConsistencyInfo = st.GetElementValue("ConsistencyInfo", string.Empty);

            IXStorage dimensions = st.GetElement("Dimensions");
            if (dimensions != null && dimensions.HasElements)
            {
                var elements = dimensions.GetElements(null);
                foreach (var element in elements)
                {
                    var name = element.Name;
                    var value = dimensions.GetElementValue(name, 0);
                    // Names that do not parse fall back to ImageDimension.Unused. Several such
                    // names all land on that one key, and the last value read wins.
                    this.AddDimensionIndex(PropertyConverter.GetEnumFromString<ImageDimension>(name, ImageDimension.None), value);
                }
            }
        }

        public void SaveToXml(IXStorage st)
        {
            IXStorage file = st.AddElement("File");
            file.AddElementValue("Filename", this.File.FullName);
            // An empty size is not written, which matches the load side skipping sizes that are
            // not positive.
            if (!this.ImageSize.IsEmpty)
            {
                file.AddElementValue("ImageWidth", this.ImageSize.Width);
                file.AddElementValue("ImageHeight", this.ImageSize.Height);
            }

            if (this.HasChannel && this.Channel != null)
            {
                this.Channel.SaveToXml(file);
            }

            file.AddElementValue("IsConsistent", this.IsConsistent);
            file.AddElementValue("ConsistencyInfo", this.ConsistencyInfo);

            IXStorage dimensions = file.AddElement("Dimensions");
            foreach (var element in this.dict)
            {
                // Concatenating with an empty string turns the enum key into its name, the form
                // that LoadFromXml parses back.
                dimensions.AddElementValue(element.Key + string.Empty, element.Value);
            }
        }
    }
}
