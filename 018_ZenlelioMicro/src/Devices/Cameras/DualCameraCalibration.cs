// Added (absent from the first commit): the dual camera calibration document: the registration (an affine matrix, image pixels of the slave camera onto the master camera's) made for a camera's frame, binning and orientation, which a camera applies to its frames.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Media;
using CyriTix;
using Zenlelio.Micro.Devices.Cameras;

namespace Zenlelio.Micro.Cameras.Primitives
{
    [Zenlelio.Micro.Reflection.CalibrationDocumentAttribute("DualCameraCalibration", "Dual Camera Calibrations", "czdc")]
    public class DualCameraCalibration : CameraCalibrationBase
    {
        private Matrix registration = Matrix.Identity;
        private Zenlelio.Micro.Processing.TransformableItemsCollection transformableItemsCollection;

        /// <summary>
        /// A calibration of the given camera (component id), depending on its frame, binning and orientation.
        /// </summary>
        public DualCameraCalibration(string componentId, string deviceName)
            : base("DualCameraCalibration", GetComponentIdAndProperties(componentId), componentId, deviceName)
        {
        }

        public DualCameraCalibration()
            : base("DualCameraCalibration")
        {
        }

        /// <summary>
        /// Maps pixel positions of the uncorrected frame onto the corrected frame (identity: nothing to correct).
        /// </summary>
        public Matrix Registration
        {
            get { return this.registration; }
            set { this.registration = value; }
        }

        /// <summary>
        /// The registration as the dual camera wizard measured it (the slave camera's view of its first subset);
        /// setting it sets <see cref="Registration"/> from that view's matrix (the 2D part of its affine matrix).
        /// </summary>
        public Zenlelio.Micro.Processing.TransformableItemsCollection TransformableItemsCollection
        {
            get { return this.transformableItemsCollection; }
            set
            {
                this.transformableItemsCollection = value;
                if (value != null && value.Count > 0 && value[0].Count > 0)
                {
                    Zenlelio.Micro.Processing.Numerics.Matrix m = value[0][0].Matrix;
                    int offset = m.Width - 1;
                    this.registration = new Matrix(m[0, 0], m[1, 0], m[0, 1], m[1, 1], m[0, offset], m[1, offset]);
                }
            }
        }

        /// <summary>
        /// The displacement field the calibration was measured as, if any (kept with the document).
        /// </summary>
        public ImageDocument CalibrationImage { get; set; }

        /// <summary>
        /// Whether the decoder needs the calibration's data with every frame: the calibration is applied when
        /// the frame is post-processed (PerformCalibration), so it does not.
        /// </summary>
        public bool IsSaveBinaryDataRequired
        {
            get { return false; }
        }

        /// <summary>
        /// Writes the registration for a decoder: the six matrix elements M11 M12 M21 M22 OffsetX OffsetY (invariant text).
        /// </summary>
        public void SaveBinaryDataForDecoder(BinaryData data)
        {
            data.SetData(this.registration.ToString(CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Writes into target the source frame moved by the registration (nearest pixel; pixels that come from
        /// outside the source are 0).
        /// </summary>
        public void PerformCalibration(CameraImageStream source, CameraImageStream target)
        {
            int width = source.Width, height = source.Height;
            int count = PixelHelper.GetComponentCount(source.PixelType);
            double[] values = CameraPixels.Read(source.Image2d);
            double[] result = new double[values.Length];
            Matrix inverse = this.registration;
            if (!inverse.HasInverse)
            {
                throw new InvalidOperationException("The dual camera registration cannot be inverted.");
            }

            inverse.Invert();
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    System.Windows.Point p = inverse.Transform(new System.Windows.Point(x, y));
                    int sx = (int)Math.Round(p.X), sy = (int)Math.Round(p.Y);
                    if (sx >= 0 && sy >= 0 && sx < width && sy < height)
                    {
                        Array.Copy(values, (sy * width + sx) * count, result, (y * width + x) * count, count);
                    }
                }
            }

            target.Initialize(width, height, source.PixelType);
            target.ValidBits = source.ValidBits;
            CameraPixels.Write(target.Image2d, result);
        }

        protected override void SaveToXml(IXStorage storage)
        {
            base.SaveToXml(storage);
            storage.SetAttributeValue("Registration", this.registration.ToString(CultureInfo.InvariantCulture));
        }

        protected override void LoadFromXml(IXStorage storage)
        {
            base.LoadFromXml(storage);
            string text = storage.GetAttributeValue("Registration", null);
            if (!string.IsNullOrEmpty(text))
            {
                string[] parts = text.Split(',');
                if (parts.Length == 6)
                {
                    double[] m = Array.ConvertAll(parts, part => double.Parse(part, CultureInfo.InvariantCulture));
                    this.registration = new Matrix(m[0], m[1], m[2], m[3], m[4], m[5]);
                }
                else
                {
                    this.registration = Matrix.Identity;
                }
            }
        }

        private static IList<string> GetComponentIdAndProperties(string componentId)
        {
            return new List<string>
            {
                componentId + ':' + "Binning",
                componentId + ':' + "Frame",
                componentId + ':' + "ImageOrientation",
            };
        }
    }
}
