/*
 * The payload of the service's "ImageAcquisition" responses: which camera component reports, what
 * happened (the acquisition mode: an image acquired or delivered, a sequence step, progress, the
 * format of a live image, ...), the image it concerns (its shared memory name, pixel type and
 * size, and its index in a dimension), when it was taken and the image metadata to store with it.
 */
using System;
using CyriTix;
using Zenlelio.Micro.Metadata;

namespace Zenlelio.Micro.Devices
{
    public class ImageAcquisitionData : IXPersistable
    {
        public enum AcquisitionMode
        {
            None,
            Undetermined,
            AcquireImage,
            DeliverImage,
            Sequence,
            SequenceReady,
            AcquisitionProgress,
            LiveInput,
            LiveFrame,
            ExternalInput,
            ManualPreview,
            ExperimentDuringSetup
        }

        public ImageAcquisitionData()
            : this(string.Empty)
        {
        }

        public ImageAcquisitionData(string componentId)
        {
            this.ComponentId = componentId ?? string.Empty;
            this.ImageName = string.Empty;
            this.Mode = AcquisitionMode.None;
            this.PixelType = PixelType.Gray16;
            this.IndexDimension = ImageDimension.T;
        }

        public string ComponentId { get; set; }

        public AcquisitionMode Mode { get; set; }

        /// <summary>
        /// Name under which the image data can be opened (e.g. a shared memory name).
        /// </summary>
        public string ImageName { get; set; }

        public PixelType PixelType { get; set; }

        public int SizeX { get; set; }

        public int SizeY { get; set; }

        /// <summary>
        /// The dimension the image is counted in, and its index (or the progress) there.
        /// </summary>
        public ImageDimension IndexDimension { get; set; }

        public int IndexValue { get; set; }

        public DateTime AcquisitionTime { get; set; }

        public ImageMetadataStore Metadata { get; set; }

        public void LoadFromXml(IXStorage st)
        {
            this.ComponentId = st.GetAttributeValue("ComponentId", string.Empty);
            AcquisitionMode mode;
            this.Mode = Enum.TryParse(st.GetAttributeValue("Mode", string.Empty), out mode) ? mode : AcquisitionMode.None;
            this.ImageName = st.GetElementValue("ImageName", string.Empty);
            PixelType pixelType;
            this.PixelType = Enum.TryParse(st.GetElementValue("PixelType", string.Empty), out pixelType) ? pixelType : PixelType.Gray16;
            this.SizeX = st.GetElementValue("SizeX", 0);
            this.SizeY = st.GetElementValue("SizeY", 0);
            ImageDimension dimension;
            this.IndexDimension = Enum.TryParse(st.GetElementValue("IndexDimension", string.Empty), out dimension) ? dimension : ImageDimension.T;
            this.IndexValue = st.GetElementValue("IndexValue", 0);
            this.AcquisitionTime = st.GetElementValue("AcquisitionTime", DateTime.MinValue);
            IXStorage metadata = st.GetElement("Metadata");
            if (metadata != null)
            {
                this.Metadata = new ImageMetadataStore();
                this.Metadata.LoadFromXml(metadata);
            }
            else
            {
                this.Metadata = null;
            }
        }

        public void SaveToXml(IXStorage st)
        {
            st.SetAttributeValue("ComponentId", this.ComponentId);
            st.SetAttributeValue("Mode", this.Mode.ToString());
            st.SetElementValue("ImageName", this.ImageName);
            st.SetElementValue("PixelType", this.PixelType.ToString());
            st.SetElementValue("SizeX", this.SizeX);
            st.SetElementValue("SizeY", this.SizeY);
            st.SetElementValue("IndexDimension", this.IndexDimension.ToString());
            st.SetElementValue("IndexValue", this.IndexValue);
            st.SetElementValue("AcquisitionTime", this.AcquisitionTime);
            if (this.Metadata != null)
            {
                st.SaveElementData("Metadata", this.Metadata);
            }
        }
    }
}
