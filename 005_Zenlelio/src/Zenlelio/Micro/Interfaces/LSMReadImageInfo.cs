using System;
using CyriTix;

namespace Zenlelio.Micro.Interfaces
{
    /// <summary>
    /// Structure for getting image from LSM file
    /// </summary>
    public struct LSMReadImageInfo
    {
        /// <summary>
        /// Read image data pointer
        /// </summary>
        public IntPtr PtrBuffer;

        /// <summary>
        /// Read image data buffer size
        /// </summary>
        public long SizeBuffer;

        /// <summary>
        /// Image width
        /// </summary>
        public int Width;

        /// <summary>
        /// Image height
        /// </summary>
        public int Height;

        /// <summary>
        /// Image line pitch
        /// </summary>
        public int LinePitch;

        /// <summary>
        /// Pixel type for image
        /// </summary>
        public PixelType PixelType;

        public int T;

        public int Z;

        public int C;

        public int S;

        public int R;

        public int I;

        public int H;

        public int M;

        /// <summary>
        /// Starts every index at -1, which the Is...Valid checks treat as "not set", and the size
        /// at zero.
        /// </summary>
        public LSMReadImageInfo(IntPtr ptrBuffer, long sizeBuffer)
        {
            Width = Height = 0;
            LinePitch = 0;
            // -1 marks an index as unset; any value of zero or more counts as valid.
            T = Z = C = M = R = H = I = S = -1;
            this.PtrBuffer = ptrBuffer;
            this.SizeBuffer = sizeBuffer;
            // This pixel type is only the starting value; the reader is expected to overwrite it.
            this.PixelType = PixelType.Bgr192ComplexFloat;
        }

        /// <summary>
        /// Is Z correct
        /// </summary>
        public bool IsZValid()
        {
            // Only negative values count as invalid; no upper bound is checked here.
            if(Z < 0)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Is T correct
        /// </summary>
        public bool IsTValid()
        {
            if (T < 0)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Is C correct
        /// </summary>
        public bool IsCValid()
        {
            if (C < 0)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Is M correct
        /// </summary>
        public bool IsMValid()
        {
            if (M < 0)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Is R correct
        /// </summary>
        public bool IsRValid()
        {
            if (R < 0)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Is I correct
        /// </summary>
        public bool IsIValid()
        {
            if (I < 0)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Is H correct
        /// </summary>
        public bool IsHValid()
        {
            if (H < 0)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Is S correct
        /// </summary>
        public bool IsSValid()
        {
            if (S < 0)
            {
                return false;
            }

            return true;
        }

    }
}
