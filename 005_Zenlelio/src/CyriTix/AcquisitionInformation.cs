using System;
using System.Linq;
using Zenlelio.Micro.Metadata;
using CyriTix;
using Zenlelio.Micro;

namespace CyriTix
{
    /// <summary>
    /// Holds one acquisition status message; which fields are meaningful depends on State, and only
    /// those are written or read.
    /// </summary>
    public class AcquisitionInformation : IXPersistable
    {
        /// <summary>
        /// Acquisition state.
        /// </summary>
        public enum AcquisitionState
        {
            /// <summary>
            /// State is not defined.
            /// </summary>
            Undefined,

            /// <summary>
            /// Started.
            /// Parameter:
            /// Mode
            /// Filename
            /// PixelType
            /// ValidBitsPerPixel
            /// SizeX
            /// SizeY
            /// </summary>
            Started,
            ///<summary>
            /// Acknowledge the start of the acquisition.
            /// </summary>
            StartedAck,

            /// <summary>
            /// Acquisition Format:
            /// PixelType
            /// ValidBitsPerPixel
            /// SizeX
            /// SizeY
            /// </summary>
            Format,

            /// <summary>
            /// Format acknowledgement.
            /// </summary>
            FormatAck,

            /// <summary>
            /// Information about subblock which has changed:
            /// Default all subblocks changed.
            /// </summary>
            Update,

            /// <summary>
            /// Acknowledgement of update.
            /// </summary>
            UpdateAck,

            /// <summary>
            /// Stopped.
            /// </summary>
            Stopped,
            
            /// <summary>
            /// Acknowledgement of stopping.
            /// </summary>
            StoppedAck,
        }

        /// <summary>
        /// Mode of acquisition.
        /// Snap = Snap.
        /// Live = Live.
        /// Experiment = Experiment.
        /// </summary>
        public enum AcquisitionMode
        {
            /// <summary>
            /// Mode is not defined.
            /// </summary>
            Undefined,

            /// <summary>
            /// Snapping.
            /// </summary>
            Snap,

            /// <summary>
            /// Live.
            /// </summary>
            Live,

            /// <summary>
            /// Experiment.
            /// </summary>
            Experiment,
        }

        /// <summary>
        /// Acquisition file name.
        /// </summary>
        public string Filename { get; set; }

        /// <summary>
        /// Mode of acquisition.
        /// </summary>
        public AcquisitionMode Mode { get; set; }

        /// <summary>
        /// State of acquisition.
        /// </summary>
        public AcquisitionState State { get; set; }

        /// <summary>
        /// Pixel type.
        /// </summary>
        public PixelType PixelType { get; set; }

        /// <summary>
        /// Valid bits per pixel.
        /// </summary>
        public int ValidBitsPerPixel { get; set; }

        /// <summary>
        /// Size in x.
        /// </summary>
        public int SizeX { get; set; }

        /// <summary>
        /// Size in y.
        /// </summary>
        public int SizeY { get; set; }

        /// <summary>
        /// Meta data.
        /// </summary>
        public ImageMetadataStore Metadata { get; set; }

        /// <summary>
        /// Acquisition time.
        /// </summary>
        public DateTime AcquisitionTime { get; set; }

        /// <summary>
        /// Bounds of acquisition.
        /// </summary>
        public SubsetBounds Bounds { get; set; }

        /// <summary>
        /// Persist the data into the given XML storage.
        /// </summary>
        /// <param name="st">Persistent data.</param>
        public void SaveToXml(IXStorage st)
        {
            // Clears earlier child elements so a reused storage does not keep Metadata or Bounds
            // from a message in a different state.
            st.RemoveNodes();

            // States without a case below, such as the acknowledgements and Stopped, persist only
            // this attribute.
            st.SetAttributeValue("State", State);

            // give more details based on state.
            switch (State)
            {
                // Started
                case AcquisitionState.Started:
                    st.SetAttributeValue("Mode", Mode);
                    st.SetAttributeValue("Filename", Filename);
                    st.SetAttributeValue("PixelType", PixelType);
                    st.SetAttributeValue("ValidBitsPerPixel", ValidBitsPerPixel);
                    st.SetAttributeValue("SizeX", SizeX);
                    st.SetAttributeValue("SizeY", SizeY);
                    if (Metadata != null)
                    {
                        st.SaveAddElementData("Metadata", Metadata);
                    }

                    break;

                // Format
                case AcquisitionState.Format:
                    st.SetAttributeValue("PixelType", PixelType);
                    st.SetAttributeValue("ValidBitsPerPixel", ValidBitsPerPixel);
                    st.SetAttributeValue("SizeX", SizeX);
                    st.SetAttributeValue("SizeY", SizeY);
                    break;

                // Update
                case AcquisitionState.Update:
                    st.SetAttributeValue("AcquisitionTime", AcquisitionTime);
                    if (Bounds != null)
                    {
                        st.SaveAddElementData("Bounds", Bounds);
                    }

                    break;
            }
        }

        /// <summary>
        /// Load info from the given XML storage.
        /// </summary>
        /// <param name="st">Persistent data.</param>
        public void LoadFromXml(IXStorage st)
        {
            State = st.GetConvertedAttributeValue("State", AcquisitionState.Undefined);
            switch (State)
            {
                // Started
                case AcquisitionState.Started:
                    Mode = st.GetConvertedAttributeValue("Mode", AcquisitionMode.Undefined);
                    Filename = st.GetAttributeValue("Filename", string.Empty);
                    // Enum.Parse throws when the attribute is absent, because the fallback empty
                    // string names no member; PixelType is therefore required for Started and
                    // Format.
                    PixelType = (PixelType)Enum.Parse(typeof(PixelType), st.GetAttributeValue("PixelType", string.Empty));
                    ValidBitsPerPixel = st.GetAttributeValue("ValidBitsPerPixel", 0);
                    SizeX = st.GetAttributeValue("SizeX", 0);
                    SizeY = st.GetAttributeValue("SizeY", 0);

                    var storage = st.GetElement("Metadata");
                    if (storage != null)
                    {
                        Metadata = new ImageMetadataStore();
                        Metadata.LoadFromXml(storage);
                    }
                    else
                    {
                        // Explicitly reset so an instance reused for loading does not keep
                        // metadata from a previous message.
                        Metadata = null;
                    }

                    break;

                // Format
                case AcquisitionState.Format:
                    PixelType = (PixelType)Enum.Parse(typeof(PixelType), st.GetAttributeValue("PixelType", string.Empty));
                    ValidBitsPerPixel = st.GetAttributeValue("ValidBitsPerPixel", 0);
                    SizeX = st.GetAttributeValue("SizeX", 0);
                    SizeY = st.GetAttributeValue("SizeY", 0);
                    break;

                // Update
                case AcquisitionState.Update:
                    // A missing time falls back to the current local time at load, not the time of
                    // the update.
                    AcquisitionTime = st.GetAttributeValue("AcquisitionTime", DateTime.Now);

                    var boundsData = st.GetElement("Bounds");
                    if (boundsData != null)
                    {
                        Bounds = new SubsetBounds();
                        Bounds.LoadFromXml(boundsData);
                    }
                    else
                    {
                        // Null bounds stands for all sub-blocks changed, per the Update state
                        // description.
                        Bounds = null;
                    }

                    break;
            }
        }
    }
}
