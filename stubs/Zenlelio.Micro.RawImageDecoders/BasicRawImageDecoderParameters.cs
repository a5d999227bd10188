// Stand-in for BasicRawImageDecoderParameters of the raw image decoder assembly (absent): how a raw camera frame is to be decoded (target size, pixel type, geometry) and which corrections the decoder applies, kept in the frame and in the image file as XML.
using System;
using System.Drawing;
using CyriTix;
using CyriTix.Codecs;
using Zenlelio.Micro.Cameras.Primitives;
using Zenlelio.Micro.Devices;

namespace Zenlelio.Micro.RawImageDecoders
{
    public class BasicRawImageDecoderParameters : IDecoderParameters
    {
        private readonly ZisRawCompression decoderId;

        public BasicRawImageDecoderParameters()
            : this(ZisRawCompression.Uncompressed, "BasicRawImageDecoder")
        {
        }

        public BasicRawImageDecoderParameters(ZisRawCompression decoderId, string decoderName)
        {
            this.decoderId = decoderId;
            this.DecoderName = decoderName;
            this.Geometry = new CameraGeometry(0, 0);
        }

        public string DecoderName { get; private set; }

        public int Width { get; set; }

        public int Height { get; set; }

        public PixelType PixelType { get; set; }

        public int ValidBits { get; set; }

        public CameraGeometry Geometry { get; set; }

        public double ExposureTime { get; set; }

        public System.Windows.Size Binning { get; set; }

        public ushort CameraBias { get; set; }

        /// <summary>
        /// Size in bytes of each black reference correction buffer, and the buffers (bias, dark, gain at the
        /// reference gain) that SaveBinaryData ships with the frames.
        /// </summary>
        public int BlackCorrectionSize { get; set; }

        public IntPtr BlackCorrectionBias { get; set; }

        public IntPtr BlackCorrectionDark { get; set; }

        public IntPtr BlackCorrectionGain { get; set; }

        public bool ColorProfileEnabled { get; set; }

        public string ColorProfile { get; set; }

        public bool BlackReferenceEnabled { get; set; }

        public string BlackReferenceState { get; set; }

        public bool LinearGainEnabled { get; set; }

        public double LinearGain { get; set; }

        public bool ShadingReferenceEnabled { get; set; }

        /// <summary>
        /// The shading reference whose settings the decoder applies (its data comes with the frame's decoder context).
        /// </summary>
        public CameraShadingReference ShadingReference { get; set; }

        public bool NoiseFilterEnabled { get; set; }

        public double NoiseThreshold { get; set; }

        public bool LutEnabled { get; set; }

        public string LutState { get; set; }

        public bool UnsharpMaskEnabled { get; set; }

        public string UnsharpMaskState { get; set; }

        /// <summary>
        /// Adds the correction data that the decoder needs to the frames' side data: the black reference buffers
        /// (dark, bias, gain) and the shading reference's correction image, where enabled.
        /// </summary>
        public void SaveBinaryData(SegmentedBinaryData data)
        {
            if (this.BlackReferenceEnabled && this.BlackCorrectionSize > 0 && this.BlackCorrectionDark != IntPtr.Zero && this.BlackCorrectionBias != IntPtr.Zero)
            {
                data.AddSegment(new SegmentedBinaryData.SegmentEntry((int)ZisDataSegmentType.BlackReferenceDarkImage, this.BlackCorrectionDark, this.BlackCorrectionSize));
                data.AddSegment(new SegmentedBinaryData.SegmentEntry((int)ZisDataSegmentType.BlackReferenceGainImage, this.BlackCorrectionBias, this.BlackCorrectionSize));
                if (this.LinearGainEnabled && this.BlackCorrectionGain != IntPtr.Zero)
                {
                    data.AddSegment(new SegmentedBinaryData.SegmentEntry((int)ZisDataSegmentType.BlackReferenceOffsetImage, this.BlackCorrectionGain, this.BlackCorrectionSize));
                }
            }

            if (this.ShadingReferenceEnabled && this.ShadingReference != null && this.ShadingReference.ShadingCorrectionImage != null)
            {
                CyriTix.Primitives.Image2d image = this.ShadingReference.ShadingCorrectionImage;
                image.BeginAccess();
                try
                {
                    data.AddSegment(new SegmentedBinaryData.SegmentEntry((int)ZisDataSegmentType.ShadingReferenceImage, image.GetDataBuffer(), image.BufferSize));
                }
                finally
                {
                    image.EndAccess();
                }
            }
        }

        public ZisRawCompression GetDecoderId()
        {
            return this.decoderId;
        }

        public PixelType GetTargetPixelType()
        {
            return this.PixelType;
        }

        public Size GetTargetImageSize()
        {
            return new Size(this.Width, this.Height);
        }

        public int GetTargetImageStride()
        {
            return this.Width * PixelHelper.GetBytesPerPixel(this.PixelType);
        }

        public int GetTargetValidBits()
        {
            return this.ValidBits;
        }

        public virtual void LoadFromXml(IXStorage storage)
        {
            this.Width = storage.GetAttributeValue("Width", this.Width);
            this.Height = storage.GetAttributeValue("Height", this.Height);
            this.PixelType = (PixelType)Enum.Parse(typeof(PixelType), storage.GetAttributeValue("PixelType", this.PixelType.ToString()));
            this.ValidBits = storage.GetAttributeValue("ValidBits", this.ValidBits);
            this.ExposureTime = storage.GetAttributeValue("ExposureTime", this.ExposureTime);
            IXStorage geometry = storage.GetElement("Geometry");
            if (geometry != null)
            {
                this.Geometry.LoadFromXml(geometry);
            }

            this.ColorProfileEnabled = storage.GetAttributeValue("ColorProfileEnabled", this.ColorProfileEnabled);
            this.ColorProfile = storage.GetAttributeValue("ColorProfile", this.ColorProfile);
            this.BlackReferenceEnabled = storage.GetAttributeValue("BlackReferenceEnabled", this.BlackReferenceEnabled);
            this.BlackReferenceState = storage.GetAttributeValue("BlackReferenceState", this.BlackReferenceState);
            this.LinearGainEnabled = storage.GetAttributeValue("LinearGainEnabled", this.LinearGainEnabled);
            this.LinearGain = storage.GetAttributeValue("LinearGain", this.LinearGain);
            this.ShadingReferenceEnabled = storage.GetAttributeValue("ShadingReferenceEnabled", this.ShadingReferenceEnabled);
            this.NoiseFilterEnabled = storage.GetAttributeValue("NoiseFilterEnabled", this.NoiseFilterEnabled);
            this.NoiseThreshold = storage.GetAttributeValue("NoiseThreshold", this.NoiseThreshold);
            this.LutEnabled = storage.GetAttributeValue("LutEnabled", this.LutEnabled);
            this.LutState = storage.GetAttributeValue("LutState", this.LutState);
            this.UnsharpMaskEnabled = storage.GetAttributeValue("UnsharpMaskEnabled", this.UnsharpMaskEnabled);
            this.UnsharpMaskState = storage.GetAttributeValue("UnsharpMaskState", this.UnsharpMaskState);
        }

        public virtual void SaveToXml(IXStorage storage)
        {
            storage.SetAttributeValue("Decoder", this.DecoderName);
            storage.SetAttributeValue("Width", this.Width);
            storage.SetAttributeValue("Height", this.Height);
            storage.SetAttributeValue("PixelType", this.PixelType.ToString());
            storage.SetAttributeValue("ValidBits", this.ValidBits);
            storage.SetAttributeValue("ExposureTime", this.ExposureTime);
            this.Geometry.SaveToXml(storage.AddElement("Geometry"));
            storage.SetAttributeValue("ColorProfileEnabled", this.ColorProfileEnabled);
            storage.SetAttributeValue("ColorProfile", this.ColorProfile ?? string.Empty);
            storage.SetAttributeValue("BlackReferenceEnabled", this.BlackReferenceEnabled);
            storage.SetAttributeValue("BlackReferenceState", this.BlackReferenceState ?? string.Empty);
            storage.SetAttributeValue("LinearGainEnabled", this.LinearGainEnabled);
            storage.SetAttributeValue("LinearGain", this.LinearGain);
            storage.SetAttributeValue("ShadingReferenceEnabled", this.ShadingReferenceEnabled);
            storage.SetAttributeValue("NoiseFilterEnabled", this.NoiseFilterEnabled);
            storage.SetAttributeValue("NoiseThreshold", this.NoiseThreshold);
            storage.SetAttributeValue("LutEnabled", this.LutEnabled);
            storage.SetAttributeValue("LutState", this.LutState ?? string.Empty);
            storage.SetAttributeValue("UnsharpMaskEnabled", this.UnsharpMaskEnabled);
            storage.SetAttributeValue("UnsharpMaskState", this.UnsharpMaskState ?? string.Empty);
        }
    }
}
