/*
 * Holds the settings and results of one iterative float image update, whose kind is chosen by
 * Operation. Only the two total-variation update kinds change the required border, which they take
 * from Divergence3d; every other kind keeps the base border.
 */
using CyriTix;
using Zenlelio.Micro.Processing;
using CyriTix.Primitives;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Processing.Primitives;
using Zenlelio.Micro.Processing.Ipp;

namespace Zenlelio.Micro.Processing
{
    public class FastIterative3d : ImageProcessingPrimitive3d
    {
        #region Constructors

        /// <summary>
        /// Defaults are three sub-iterations and a step of 0.02; Weight, Factor and Offset start at
        /// zero.
        /// </summary>
        public FastIterative3d()
        {
            TvSubIterations = 3;
            Dt = 0.02;
        }

        #endregion

        #region Properties

        FastIterativeOperation operation;
        public FastIterativeOperation Operation
        {
            get
            {
                return (operation);
            }
            set
            {
                operation = value;
            }
        }
        public double Weight
        {
            get;
            set;
        }

        public double Dt
        {
            get;
            set;
        }

        /// <summary>
        /// MeritValue, MinimumValue and MaximumValue can only be read from outside this class.
        /// </summary>
        double meritValue;
        public double MeritValue
        {
            get
            {
                return (meritValue);
            }
        }

        float minimumValue;
        public float MinimumValue
        {
            get
            {
                return (minimumValue);
            }
        }

        float maximumValue;
        public float MaximumValue
        {
            get
            {
                return (maximumValue);
            }
        }

        public int TvSubIterations
        {
            get;
            set;
        }

        public float Factor
        {
            get;
            set;
        }

        public float Offset
        {
            get;
            set;
        }

        #endregion

        public override bool SupportsInputPixelType(PixelType pixelType)
        {
            // Accepts one float channel or three float channels per pixel.
            return (pixelType == PixelType.Gray32Float || pixelType == PixelType.Bgr96Float);
        }

        public override Image3dBorder GetBorder3d()
        {
            // The border depends on Operation, so Operation must be set before the border is
            // queried.
            if (operation == FastIterativeOperation.RlTvUpdate || operation == FastIterativeOperation.MeinelTvUpdate)
            {
                // A fresh Divergence3d is built only to ask for its border, so these updates get
                // the same padding that a divergence step needs.
                return ((new Divergence3d()).GetBorder3d());
            }
            else
            {
                return (base.GetBorder3d());
            }
        }
    }
}
