/*
 * The intensity measurement modules of a Measure2d, one for each image (channel) the regions are
 * measured on, found by index or by image name. The region, offsets, scale and setting are handed
 * on to every module, and a module added takes them over; all modules share one geometric
 * measurement.
 */
using System.Collections.ObjectModel;
using System.Text;
using System.Windows;
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Analyzing.Regions;

namespace Zenlelio.Micro.Analyzing.Measurement
{
    /// <summary>
    /// List of intensity measurement modules.
    /// </summary>
    public class Measure2dIntensityCollection : Collection<Measure2dIntensity>
    {
        Measure2dGeometric geometric;
        Region2d region;
        Region2dInstance regionInstance;
        Point imageOffset1;
        Point imageOffsetW1;
        ImageAnalysisSetting imageAnalysisSetting;
        double scaleX = 1.0;
        double scaleY = 1.0;

        /// <summary>
        /// The module measuring the image of the given name; null if there is none.
        /// </summary>
        public Measure2dIntensity this[string name]
        {
            get
            {
                foreach (Measure2dIntensity m in this)
                {
                    if (m.Name == name)
                        return m;
                }
                return null;
            }
        }

        /// <summary>
        /// The geometric measurement shared by the modules; created on first read.
        /// </summary>
        public Measure2dGeometric Geometric
        {
            get
            {
                if (geometric == null)
                {
                    geometric = new Measure2dGeometric();
                    geometric.Region = region;
                }
                return geometric;
            }
            internal set
            {
                geometric = value;
                foreach (Measure2dIntensity m in this)
                    m.Geometric = value;
            }
        }

        public Region2d Region
        {
            get { return region; }
            set
            {
                region = value;
                if (geometric != null)
                    geometric.Region = value;
                foreach (Measure2dIntensity m in this)
                    m.Region = value;
            }
        }

        public Region2dInstance RegionInstance
        {
            get { return regionInstance; }
            set
            {
                regionInstance = value;
                foreach (Measure2dIntensity m in this)
                    m.RegionInstance = value;
            }
        }

        internal Point ImageOffset1
        {
            get { return imageOffset1; }
            set
            {
                imageOffset1 = value;
                foreach (Measure2dIntensity m in this)
                    m.ImageOffset1 = value;
            }
        }

        internal Point ImageOffsetW1
        {
            get { return imageOffsetW1; }
            set
            {
                imageOffsetW1 = value;
                foreach (Measure2dIntensity m in this)
                    m.ImageOffsetW1 = value;
            }
        }

        internal ImageAnalysisSetting ImageAnalysisSetting
        {
            get { return imageAnalysisSetting; }
            set
            {
                imageAnalysisSetting = value;
                foreach (Measure2dIntensity m in this)
                    m.ImageAnalysisSetting = value;
            }
        }

        public double ScaleX
        {
            get { return scaleX; }
            set
            {
                scaleX = value;
                foreach (Measure2dIntensity m in this)
                    m.ScaleX = value;
            }
        }

        public double ScaleY
        {
            get { return scaleY; }
            set
            {
                scaleY = value;
                foreach (Measure2dIntensity m in this)
                    m.ScaleY = value;
            }
        }

        /// <summary>
        /// Key of the collection: the names of its images in order.
        /// </summary>
        public string CollectionKey
        {
            get
            {
                var sb = new StringBuilder();
                foreach (Measure2dIntensity m in this)
                {
                    sb.Append(m.Name);
                    sb.Append(';');
                }
                return sb.ToString();
            }
        }

        public void SetScale(double scalex, double scaley)
        {
            scaleX = scalex;
            scaleY = scaley;
            foreach (Measure2dIntensity m in this)
                m.SetScale(scalex, scaley);
        }

        /// <summary>
        /// Adds a module measuring the given image under the given name, or points the module of
        /// that name at the image; the module takes over the collection's state.
        /// </summary>
        public Measure2dIntensity AddIntensityModule(string name, Image2d image)
        {
            Measure2dIntensity m = this[name];
            if (m == null)
            {
                m = new Measure2dIntensity();
                Add(m);
            }
            m.Image = image;
            m.Name = name;
            return m;
        }

        /// <summary>
        /// Makes this collection a copy of src: the same settings and a copy of each module.
        /// </summary>
        public void Copy(Measure2dIntensityCollection src)
        {
            Clear();
            region = src.region;
            regionInstance = src.regionInstance;
            imageOffset1 = src.imageOffset1;
            imageOffsetW1 = src.imageOffsetW1;
            imageAnalysisSetting = src.imageAnalysisSetting;
            scaleX = src.scaleX;
            scaleY = src.scaleY;
            foreach (Measure2dIntensity s in src)
            {
                var m = new Measure2dIntensity();
                m.Copy(s);
                m.Name = s.Name;
                Add(m);
            }
        }

        /// <summary>
        /// A module added takes over the collection's geometric measurement, region, offsets,
        /// setting and scale.
        /// </summary>
        protected override void InsertItem(int index, Measure2dIntensity m)
        {
            base.InsertItem(index, m);
            m.Geometric = this.Geometric;
            m.Region = region;
            m.RegionInstance = regionInstance;
            m.ImageOffset1 = imageOffset1;
            m.ImageOffsetW1 = imageOffsetW1;
            m.ImageAnalysisSetting = imageAnalysisSetting;
            m.SetScale(scaleX, scaleY);
        }
    }
}
