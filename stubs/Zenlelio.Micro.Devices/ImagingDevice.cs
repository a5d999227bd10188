// Stand-in for the device host's ImagingDevice: a light path device that takes images (camera, scanner); the stand-in computes its image geometry from frame, pixel distances and magnification.
using System.Windows;
using CyriTix;

namespace Zenlelio.Micro.Devices
{
    public class ImagingDevice : LightPathDevice
    {
        public ImagingDevice()
        {
        }

        public ImagingDevice(ComponentId componentId)
            : base(componentId)
        {
        }

        /// <summary>
        /// A new instance of the same device type and component id, with its parameters at their
        /// defaults (not the device's actual ones).
        /// </summary>
        public virtual ImagingDevice CreateNewInstance()
        {
            return (ImagingDevice)System.Activator.CreateInstance(GetType(), new object[] { ComponentId });
        }

        /// <summary>
        /// The device gets light on the observation path: each changer before it with more than
        /// one successor sends the light toward the device's branch.
        /// </summary>
        public bool IsInLightpath
        {
            get
            {
                LightPathDevice device = this;
                for (LightPathDevice predecessor = ObservationPath.Predecessor; predecessor != null; predecessor = predecessor.ObservationPath.Predecessor)
                {
                    if (device.ComponentId != null && predecessor.GetBandSpectrum(device.ComponentId.Id, LightPathType.Observation).IsEqual(LM.BandSpectrum.Zero))
                    {
                        return false;
                    }

                    device = predecessor;
                }

                return true;
            }
        }

        public virtual double TotalMagnification
        {
            get { return 1.0; }
        }

        public virtual double TheoreticalTotalMagnification
        {
            get { return TotalMagnification; }
        }

        private Rect frameRectangle = Rect.Empty;

        /// <summary>
        /// The frame that the device is set to; the whole sensor while none is set.
        /// </summary>
        public virtual Rect FrameRectangle
        {
            get { return frameRectangle.IsEmpty ? MaxFrameRect : frameRectangle; }
            set { frameRectangle = value; }
        }

        public virtual Size MaxFrameSize
        {
            get { return Size.Empty; }
        }

        public virtual Rect MaxFrameRect
        {
            get { return MaxFrameSize.IsEmpty ? Rect.Empty : new Rect(MaxFrameSize); }
        }

        public virtual Rect ImageRectangle
        {
            get { return FrameRectangle; }
        }

        /// <summary>
        /// Size of one sensor pixel in micrometers.
        /// </summary>
        public virtual Size PhysicalPixelDistances
        {
            get { return new Size(1.0, 1.0); }
        }

        /// <summary>
        /// Size of one image pixel in the specimen plane: the sensor pixel divided by the total
        /// magnification.
        /// </summary>
        public virtual Size ImagePixelDistances
        {
            get
            {
                Size physical = PhysicalPixelDistances;
                double magnification = TotalMagnification;
                return magnification > 0 ? new Size(physical.Width / magnification, physical.Height / magnification) : physical;
            }
        }

        public virtual PixelType ImagePixelType
        {
            get { return PixelType.Gray16; }
        }

        /// <summary>
        /// The image rectangle in the specimen plane.
        /// </summary>
        public virtual Rect ScaledImageRectangle
        {
            get
            {
                Rect rect = ImageRectangle;
                Size pixel = ImagePixelDistances;
                return rect.IsEmpty ? rect : new Rect(rect.X * pixel.Width, rect.Y * pixel.Height, rect.Width * pixel.Width, rect.Height * pixel.Height);
            }
        }

        /// <summary>
        /// The largest image in the specimen plane.
        /// </summary>
        public virtual Size ScaledMaxImageSize
        {
            get
            {
                Size max = MaxFrameSize;
                Size pixel = ImagePixelDistances;
                return max.IsEmpty ? max : new Size(max.Width * pixel.Width, max.Height * pixel.Height);
            }
        }
    }
}
