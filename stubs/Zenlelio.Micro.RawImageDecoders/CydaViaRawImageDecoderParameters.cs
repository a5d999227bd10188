// Stand-in for CydaViaRawImageDecoderParameters of the raw image decoder assembly (absent): how a CydaVia camera's raw frame is to be decoded: the decoder parameters of every camera, with the frame's orientations and the size of its raw data.
using System;
using CyriTix;
using CyriTix.Codecs;

namespace Zenlelio.Micro.RawImageDecoders
{
    public class CydaViaRawImageDecoderParameters : BasicRawImageDecoderParameters
    {
        public CydaViaRawImageDecoderParameters(ZisRawCompression decoderId, string decoderType)
            : base(decoderId, decoderType)
        {
        }

        /// <summary>
        /// The orientation of the decoded image and the one the camera's data lie in.
        /// </summary>
        public ImageOrientation ImageOrientation { get; set; }

        public ImageOrientation CameraOrientation { get; set; }

        /// <summary>
        /// Size in bytes of a raw frame.
        /// </summary>
        public int ImageDataSize { get; set; }

        public override void LoadFromXml(IXStorage storage)
        {
            base.LoadFromXml(storage);
            this.ImageOrientation = (ImageOrientation)Enum.Parse(typeof(ImageOrientation), storage.GetAttributeValue("ImageOrientation", this.ImageOrientation.ToString()));
            this.CameraOrientation = (ImageOrientation)Enum.Parse(typeof(ImageOrientation), storage.GetAttributeValue("CameraOrientation", this.CameraOrientation.ToString()));
            this.ImageDataSize = storage.GetAttributeValue("ImageDataSize", this.ImageDataSize);
        }

        public override void SaveToXml(IXStorage storage)
        {
            base.SaveToXml(storage);
            storage.SetAttributeValue("ImageOrientation", this.ImageOrientation.ToString());
            storage.SetAttributeValue("CameraOrientation", this.CameraOrientation.ToString());
            storage.SetAttributeValue("ImageDataSize", this.ImageDataSize);
        }
    }
}
