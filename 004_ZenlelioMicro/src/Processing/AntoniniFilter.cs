/*
 * Supplies fixed wavelet filter coefficients as one flat float array, chosen by wavelet kind and
 * by whether analysis or reconstruction is wanted. The constructor fills the array and its two
 * section lengths once, the read-only properties then expose them, and a caller splits the array
 * at KSizeL to get its two parts.
 */
namespace Zenlelio.Micro.Processing
{
    public class AntoniniFilter
   {
        /// <summary>
        /// Holds KSizeL coefficients followed by KSizeH coefficients, each part symmetric about its
        /// middle entry; it stays null when the constructor's switch matches no case.
        /// </summary>
        float[] kernel;
        int kSizeL;
        int kSizeH;

        #region ctor
        public AntoniniFilter(Wavelet wavelet, bool reconstruction)
        {
           // Any wavelet outside the four listed cases leaves both sizes at 0 and kernel null. The
           // analysis set uses lengths 9 and 7 and the reconstruction set swaps them to 7 and 9,
           // so a matched case always yields 16 entries.
           kSizeL = kSizeH = 0;
           if (!reconstruction)
           {
              switch (wavelet)
              {
                  case Wavelet.DualTreeComplex10:
                  case Wavelet.DualTreeComplex14:
                  case Wavelet.DualTreeComplex16:
                  case Wavelet.DualTreeComplex18:
                      kSizeL = 9;
                      kSizeH = 7;
                      kernel = new float[kSizeL + kSizeH];
                      kernel[0] = 0.026748758f; kernel[1] = -0.01686412f; kernel[2] = -0.078223266f; kernel[3] = 0.26686412f; kernel[4] = 0.602949f;
                      kernel[5] = 0.26686412f; kernel[6] = -0.078223266f; kernel[7] = -0.01686412f; kernel[8] = 0.026748758f;
                      kernel[9] = 0.045635883f; kernel[10] = -0.028771764f; kernel[11] = -0.29563588f; kernel[12] = 0.5575435f; kernel[13] = -0.29563588f;
                      kernel[14] = -0.028771764f; kernel[15] = 0.045635883f;
                      break;
              }
           }
           else
           {
              switch (wavelet)
              {
                  case Wavelet.DualTreeComplex10:
                  case Wavelet.DualTreeComplex14:
                  case Wavelet.DualTreeComplex16:
                  case Wavelet.DualTreeComplex18:
                      kSizeL = 7;
                      kSizeH = 9;
                      kernel = new float[kSizeL + kSizeH];
                      kernel[0] = -0.045635883f; kernel[1] = -0.028771764f; kernel[2] = 0.29563588f; kernel[3] = 0.5575435f; kernel[4] = 0.29563588f;
                      kernel[5] = -0.028771764f; kernel[6] = -0.045635883f;
                      kernel[7] = 0.026748758f; kernel[8] = 0.01686412f; kernel[9] = -0.078223266f; kernel[10] = -0.26686412f; kernel[11] = 0.602949f; kernel[12] = -0.26686412f;
                      kernel[13] = -0.078223266f; kernel[14] = 0.01686412f; kernel[15] = 0.026748758f;
                      break;
              }
           }
        }
        #endregion

        #region public properties

        /// <summary>
        /// Returns the internal array itself, not a copy, so writes through it change this filter
        /// for every holder.
        /// </summary>
        public float[] Kernel { get { return kernel; } }
        public int KSizeL { get { return kSizeL; } }
        public int KSizeH { get { return kSizeH; } }

        #endregion
    }
}
