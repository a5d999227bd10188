// Stand-in for DualCameraDecoderParameters of the raw image decoder assembly (absent): a frame's decoder parameters wrapped with the dual camera calibration to apply and the encoded frame's size, pixel type and valid bits.
using System.Drawing;
using CyriTix;
using CyriTix.Codecs;
using Zenlelio.Micro.Cameras.Primitives;

namespace Zenlelio.Micro.RawImageDecoders
{
    public class DualCameraDecoderParameters : IDecoderParameters
    {
        public DualCameraCalibration DualCameraCalibration { get; set; }

        /// <summary>
        /// The frame's own decoder parameters (null: its data are the image).
        /// </summary>
        public IDecoderParameters Parameters { get; set; }

        public int EncodedImageWidth { get; set; }

        public int EncodedImageHeight { get; set; }

        public PixelType EncodedImagePixelType { get; set; }

        public int EncodedImageValidBits { get; set; }

        public ZisRawCompression GetDecoderId()
        {
            return ZisRawCompression.DualCameraProcessing;
        }

        public PixelType GetTargetPixelType()
        {
            return this.Parameters != null ? this.Parameters.GetTargetPixelType() : this.EncodedImagePixelType;
        }

        public Size GetTargetImageSize()
        {
            return this.Parameters != null ? this.Parameters.GetTargetImageSize() : new Size(this.EncodedImageWidth, this.EncodedImageHeight);
        }

        public int GetTargetImageStride()
        {
            return this.Parameters != null ? this.Parameters.GetTargetImageStride() : this.EncodedImageWidth * PixelHelper.GetBytesPerPixel(this.EncodedImagePixelType);
        }

        public int GetTargetValidBits()
        {
            return this.Parameters != null ? this.Parameters.GetTargetValidBits() : this.EncodedImageValidBits;
        }

        public void LoadFromXml(IXStorage storage)
        {
            this.EncodedImageWidth = storage.GetAttributeValue("EncodedImageWidth", this.EncodedImageWidth);
            this.EncodedImageHeight = storage.GetAttributeValue("EncodedImageHeight", this.EncodedImageHeight);
            this.EncodedImageValidBits = storage.GetAttributeValue("EncodedImageValidBits", this.EncodedImageValidBits);
            this.EncodedImagePixelType = (PixelType)storage.GetAttributeValue("EncodedImagePixelType", (int)this.EncodedImagePixelType);
            IXStorage inner = storage.GetElement("Parameters");
            if (inner != null && this.Parameters != null)
            {
                this.Parameters.LoadFromXml(inner);
            }
        }

        public void SaveToXml(IXStorage storage)
        {
            storage.SetAttributeValue("EncodedImageWidth", this.EncodedImageWidth);
            storage.SetAttributeValue("EncodedImageHeight", this.EncodedImageHeight);
            storage.SetAttributeValue("EncodedImageValidBits", this.EncodedImageValidBits);
            storage.SetAttributeValue("EncodedImagePixelType", (int)this.EncodedImagePixelType);
            if (this.Parameters != null)
            {
                this.Parameters.SaveToXml(storage.AddElement("Parameters"));
            }
        }
    }
}
