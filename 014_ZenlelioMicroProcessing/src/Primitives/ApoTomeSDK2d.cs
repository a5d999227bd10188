/*
 * Reconstructs one sectioned image from phase-shifted raw frames by configuring and calling a
 * native library through P/Invoke. ExecuteImage2d first lets the library detect the grating period
 * itself and combines the frames. It then checks the measured period against the calibrated one,
 * and when GetGratingPeriod falls back to the calibration it turns detection off and combines
 * again into the same output. The nested ApoTomeSDK holds the native state: its constructor
 * initializes the library, Initialize pushes format and parameters only when they change, and
 * Execute2d hands over the frame pointers. Every native call returns an ErrorCodes value, and
 * anything but OK is thrown as an exception.
 */
using System;
using System.Runtime.InteropServices;
using Zenlelio.Micro.Processing;
using CyriTix;
using CyriTix.Primitives;
using System.Windows;
using System.Runtime.CompilerServices;


namespace Zenlelio.Micro.Processing.Primitives
{
  public class ApoTomeSDK2d
  {
    /// <summary>
    /// Created with the object, so constructing ApoTomeSDK2d initializes the native library and
    /// throws if that fails; the same instance keeps its cached configuration across calls to
    /// ExecuteImage2d.
    /// </summary>
    ApoTomeSDK sdk = new ApoTomeSDK();

    /// <summary>
    /// Preconditions: inputImages2d is non-empty and every frame shares the pixel type and size of
    /// the first, because Initialize reads the format from element 0 only; phases is handed to the
    /// library together with the frame count.
    /// </summary>
    public void ExecuteImage2d(Image2d[] inputImages2d, Image2d outputImage2d, int validBits, double[] phases, ApoTomeProcessingMode processingMode, double epsilon,
      double gratingPeriod, FourierFilterComponents filterComponents, double filterSize, NormalizeMode normalizeMode, SimCorrectionMode correctionMode = SimCorrectionMode.LocalIntensity, 
      double gratingRotation = 0, int sectionedOrder = 1, int saturationThreshold = 1)
    {
      // Accepted settings are first-order sectioning, a saturation threshold of 1, zero rotation
      // and the global or local intensity correction modes; anything else throws before the
      // library is touched.
      if ((sectionedOrder > 1) || (saturationThreshold != 1) || (gratingRotation != 0) || ((correctionMode != SimCorrectionMode.GlobalIntensity) && (correctionMode != SimCorrectionMode.LocalIntensity)))
      {
        throw new Exception("Sorry, these features are not available in the ApoTome SDK 1.2.");
      }

      // Global intensity correction reaches the library as an epsilon of 0, while local correction
      // passes the caller's epsilon unchanged.
      if (correctionMode == SimCorrectionMode.GlobalIntensity)
      {
        epsilon = 0;
      }

      // First pass with automatic grating detection on; the calibrated period is still passed
      // along with it.
      sdk.Initialize(inputImages2d, phases, validBits, true, processingMode, normalizeMode, filterComponents, filterSize, gratingPeriod, epsilon);

      double actualPeriod = double.NaN;
      sdk.Execute2d(inputImages2d, outputImage2d, out actualPeriod);

      // Example with a calibrated period of 20: a measured 20.5 is off by 2.5 percent, so it is
      // kept and the first result stands; a measured 21 is off by 5 percent, so GetGratingPeriod
      // returns 20 and the frames are combined again with the fixed period, overwriting the
      // output. A measurement exactly equal to 20 also leads to the second pass, and a NaN
      // measurement fails the comparison and keeps the first result.
      if (GetGratingPeriod(actualPeriod, gratingPeriod) == gratingPeriod)
      {
        // useAutoGrating is now false, which differs from the values cached by the first pass, so
        // Initialize reconfigures the library before the second combine.
        sdk.Initialize(inputImages2d, phases, validBits, false, processingMode, normalizeMode, filterComponents, filterSize, gratingPeriod, epsilon);
        sdk.Execute2d(inputImages2d, outputImage2d, out actualPeriod);
      }
    }

    /// <summary>
    /// Returns the calibrated period when the measured one is off by 3 percent of the calibrated
    /// value or more, otherwise the measured one; 19.5 against 20 gives 0.025 and is kept.
    /// </summary>
    private static double GetGratingPeriod(double determined, double calibrated)
    {
      if (Math.Abs(determined - calibrated) / Math.Abs(calibrated) >= 0.03)
        return calibrated;

      return determined;
    }

    /// <summary>
    /// Managed wrapper over the native library. The pinvoke region declares each export twice, once
    /// per DLL. Each public static wrapper picks the 32-bit or 64-bit import from IntPtr.Size (4 in
    /// a 32-bit process, 8 in a 64-bit one) and casts the native int result to ErrorCodes.
    /// </summary>
    internal class ApoTomeSDK
    {
      #region pinvoke

      [DllImport(DllName32, EntryPoint = "?AIC_Init@@YAHH@Z",
             CallingConvention = CallingConvention.Cdecl)]
      private static extern int AIC_Init32(int iMode);
      [DllImport(DllName64, EntryPoint = "?AIC_Init@@YAHH@Z",
             CallingConvention = CallingConvention.Cdecl)]
      private static extern int AIC_Init64(int iMode);

      [DllImport(DllName32, EntryPoint = "?AIC_SetImageFormat@@YAHHHHH@Z",
           CallingConvention = CallingConvention.Cdecl)]
      private static extern int AIC_SetImageFormat32(
        int iPixel, int iValidBitsPerPixel, int iWidth, int iHeight);
      [DllImport(DllName64, EntryPoint = "?AIC_SetImageFormat@@YAHHHHH@Z",
           CallingConvention = CallingConvention.Cdecl)]
      private static extern int AIC_SetImageFormat64(
        int iPixel, int iValidBitsPerPixel, int iWidth, int iHeight);

      /// <summary>
      /// The bool parameters use the default P/Invoke marshalling as 4-byte Win32 BOOL values.
      /// </summary>
      [DllImport(DllName32, EntryPoint = "?AIC_SetCombineParameters@@YAHHHHHNHN@Z",
       CallingConvention = CallingConvention.Cdecl)]
      private static extern int AIC_SetCombineParameters32(
        bool bIsAutoPeriod, bool bIdWidefield, bool bUseNormalization, bool bUseFilter,
        double dGratingPeriod, int iRemoveHarmonics, double dFilterSize);
      [DllImport(DllName64, EntryPoint = "?AIC_SetCombineParameters@@YAHHHHHNHN@Z",
       CallingConvention = CallingConvention.Cdecl)]
      private static extern int AIC_SetCombineParameters64(
        bool bIsAutoPeriod, bool bIdWidefield, bool bUseNormalization, bool bUseFilter,
        double dGratingPeriod, int iRemoveHarmonics, double dFilterSize);

      [DllImport(DllName32, EntryPoint = "?AIC_Combine@@YAHPAX00PAN0@Z",
       CallingConvention = CallingConvention.Cdecl)]
      private static unsafe extern int AIC_Combine32(
        void* pImage1, void* pImage2, void* pImage3, out double dGratingPeriod, void* pImageResult);
      [DllImport(DllName64, EntryPoint = "?AIC_Combine@@YAHPEAX00PEAN0@Z",
       CallingConvention = CallingConvention.Cdecl)]
      private static unsafe extern int AIC_Combine64(
        void* pImage1, void* pImage2, void* pImage3, out double dGratingPeriod, void* pImageResult);

      [DllImport(DllName32, EntryPoint = "?AIC_Filter@@YAHPAX0@Z",
       CallingConvention = CallingConvention.Cdecl)]
      private static unsafe extern int AIC_Filter32(
        void* pImageInput, void* pImageResult);
      [DllImport(DllName64, EntryPoint = "?AIC_Filter@@YAHPEAX0@Z",
       CallingConvention = CallingConvention.Cdecl)]
      private static unsafe extern int AIC_Filter64(
        void* pImageInput, void* pImageResult);

      [DllImport(DllName32, EntryPoint = "?AIC_CalculatePeriod@@YAHPAXPAN@Z",
       CallingConvention = CallingConvention.Cdecl)]
      private static unsafe extern int AIC_CalculatePeriod32(
        void* pImageInput, out double dGratingPeriod);
      [DllImport(DllName64, EntryPoint = "?AIC_CalculatePeriod@@YAHPEAXPEAN@Z",
       CallingConvention = CallingConvention.Cdecl)]
      private static unsafe extern int AIC_CalculatePeriod64(
        void* pImageInput, out double dGratingPeriod);

      [DllImport(DllName32, EntryPoint = "?AIC_FocusParameters@@YAHHHHHN@Z",
       CallingConvention = CallingConvention.Cdecl)]
      private static extern int AIC_FocusParameters32(
        int iROI_X, int iROI_Y, int iROI_Width, int iROI_Height, double dGratingPeriod);
      [DllImport(DllName64, EntryPoint = "?AIC_FocusParameters@@YAHHHHHN@Z",
       CallingConvention = CallingConvention.Cdecl)]
      private static extern int AIC_FocusParameters64(
        int iROI_X, int iROI_Y, int iROI_Width, int iROI_Height, double dGratingPeriod);

      [DllImport(DllName32, EntryPoint = "?AIC_FocusHelp@@YAHPAXPAN@Z",
       CallingConvention = CallingConvention.Cdecl)]
      private static unsafe extern int AIC_FocusHelp32(
        void* pImageInput, out double dResult);
      [DllImport(DllName64, EntryPoint = "?AIC_FocusHelp@@YAHPEAXPEAN@Z",
       CallingConvention = CallingConvention.Cdecl)]
      private static unsafe extern int AIC_FocusHelp64(
        void* pImageInput, out double dResult);

      /// <summary>
      /// The angle array is marshalled as a pointer to its first element for the duration of the
      /// call, and iNImages tells the library how many values to read.
      /// </summary>
      [DllImport(DllName32, EntryPoint = "?AIC_SetExtendedParameters@@YAHPANHN@Z",
       CallingConvention = CallingConvention.Cdecl)]
      private static extern int AIC_SetExtendedParameters32(
        double[] dAngles, int iNImages, double epsilon);
      [DllImport(DllName64, EntryPoint = "?AIC_SetExtendedParameters@@YAHPEANHN@Z",
       CallingConvention = CallingConvention.Cdecl)]
      private static extern int AIC_SetExtendedParameters64(
        double[] dAngles, int iNImages, double epsilon);

      /// <summary>
      /// ppImages points to an array of iNImages buffer pointers, which Execute2d pins with fixed
      /// for the length of the call.
      /// </summary>
      [DllImport(DllName32, EntryPoint = "?AIC_CombineEx@@YAHPAPAXHPANPAX@Z",
       CallingConvention = CallingConvention.Cdecl)]
      private static unsafe extern int AIC_CombineEx32(
        void** ppImages, int iNImages, out double gratingPeriod, void* pImageResult);
      [DllImport(DllName64, EntryPoint = "?AIC_CombineEx@@YAHPEAPEAXHPEANPEAX@Z",
       CallingConvention = CallingConvention.Cdecl)]
      private static unsafe extern int AIC_CombineEx64(
        void** ppImages, int iNImages, out double gratingPeriod, void* pImageResult);

      /// <summary>
      /// Both DLLs are found by name through the normal DLL search, and only the one matching the
      /// process bitness has to load, at its first call.
      /// </summary>
      private const string DllName32 = "ZiAICx86.dll";
      private const string DllName64 = "ZiAICx64.dll";

      public static ErrorCodes AIC_Init(AIC_InitModes initMode)
      {
        if (IntPtr.Size <= 4)
          return (ErrorCodes)AIC_Init32((int)initMode);
        else
          return (ErrorCodes)AIC_Init64((int)initMode);
      }

      public static ErrorCodes AIC_SetImageFormat(int bytesPerPixel, int validBitsPerPixel, int width, int height)
      {
        if (IntPtr.Size <= 4)
          return (ErrorCodes)AIC_SetImageFormat32(
            bytesPerPixel, validBitsPerPixel, width, height);
        else
          return (ErrorCodes)AIC_SetImageFormat64(
            bytesPerPixel, validBitsPerPixel, width, height);
      }

      public static ErrorCodes AIC_SetCombineParameters(bool bIsAutoPeriod, bool bIdWidefield, 
        bool bUseNormalization, bool bUseFilter, double dGratingPeriod, int iRemoveHarmonics, double dFilterSize)
      {
        if (IntPtr.Size <= 4)
          return (ErrorCodes)AIC_SetCombineParameters32(
            bIsAutoPeriod, bIdWidefield, bUseNormalization, bUseFilter, dGratingPeriod, iRemoveHarmonics, dFilterSize);
        else
          return (ErrorCodes)AIC_SetCombineParameters64(
            bIsAutoPeriod, bIdWidefield, bUseNormalization, bUseFilter, dGratingPeriod, iRemoveHarmonics, dFilterSize);
      }
      
      public static unsafe ErrorCodes AIC_Combine(void* pImage1, void* pImage2, void* pImage3, out double dGratingPeriod, void* pImageResult)
      {
        if (IntPtr.Size <= 4)
          return (ErrorCodes)AIC_Combine32(pImage1, pImage2, pImage3, out dGratingPeriod, pImageResult);
        else
          return (ErrorCodes)AIC_Combine64(pImage1, pImage2, pImage3, out dGratingPeriod, pImageResult);
      }

      public static unsafe ErrorCodes AIC_Filter(void* pImageInput, void* pImageResult)
      {
        if (IntPtr.Size <= 4)
          return (ErrorCodes)AIC_Filter32(pImageInput, pImageResult);
        else
          return (ErrorCodes)AIC_Filter64(pImageInput, pImageResult);
      }

      public static unsafe ErrorCodes AIC_CalculatePeriod(void* pImageInput, out double dGratingPeriod)
      {
        if (IntPtr.Size <= 4)
          return (ErrorCodes)AIC_CalculatePeriod32(pImageInput, out dGratingPeriod);
        else
          return (ErrorCodes)AIC_CalculatePeriod64(pImageInput, out dGratingPeriod);
      }

      public static ErrorCodes AIC_FocusParameters(int iROI_X, int iROI_Y, int iROI_Width, int iROI_Height, 
        double dGratingPeriod)
      {
        if (IntPtr.Size <= 4)
          return (ErrorCodes)AIC_FocusParameters32(iROI_X, iROI_Y, iROI_Width, iROI_Height, dGratingPeriod);
        else
          return (ErrorCodes)AIC_FocusParameters64(iROI_X, iROI_Y, iROI_Width, iROI_Height, dGratingPeriod);
      }

      public static unsafe ErrorCodes AIC_FocusHelp(void* pImageInput, out double dResult)
      {
        if (IntPtr.Size <= 4)
          return (ErrorCodes)AIC_FocusHelp32(pImageInput, out dResult);
        else
          return (ErrorCodes)AIC_FocusHelp64(pImageInput, out dResult);
      }

      public static ErrorCodes AIC_SetExtendedParameters(double[] dAngles, int iNImages, double epsilon)
      {
        if (IntPtr.Size <= 4)
          return (ErrorCodes)AIC_SetExtendedParameters32(dAngles, iNImages, epsilon);
        else
          return (ErrorCodes)AIC_SetExtendedParameters64(dAngles, iNImages, epsilon);
      }

      public static unsafe ErrorCodes AIC_CombineEx(void** ppImages, int iNImages, out double gratingPeriod, void* pImageResult)
      {
        if (IntPtr.Size <= 4)
          return (ErrorCodes)AIC_CombineEx32(ppImages, iNImages, out gratingPeriod, pImageResult);
        else
          return (ErrorCodes)AIC_CombineEx64(ppImages, iNImages, out gratingPeriod, pImageResult);
      }

      #endregion

      
      /// <summary>
      /// Holds the configuration last pushed to the library, so Initialize can skip the native
      /// setup calls when it has not changed.
      /// </summary>
      ValueComparer valueComparer;

      /// <summary>
      /// Initializes a new instance of the <see cref="ApoTomeSDK"/> class.
      /// </summary>
      public ApoTomeSDK()
      {
        valueComparer = new ValueComparer();

        // Runs once per ApoTomeSDK instance; a non-OK result aborts construction with the error
        // name as the message.
        ErrorCodes eInit = AIC_Init(Zenlelio.Micro.Processing.Primitives.ApoTomeSDK2d.ApoTomeSDK.AIC_InitModes.AutoValidate);
        if (eInit != Zenlelio.Micro.Processing.Primitives.ApoTomeSDK2d.ApoTomeSDK.ErrorCodes.OK)
        {
          throw new Exception(eInit.ToString());
        }
      }

      public void Initialize(Image2d[] rawImages, double[] phases, int validBitsPerPixel, bool useAutoGrating, ApoTomeProcessingMode processingMode,
        NormalizeMode normalizeMode, FourierFilterComponents filterComponents, double filterSize, double gratingPeriod, double epsilon)
      {
        // Pixel format and size come from the first frame only, so an empty array throws here.
        int bytesPerPixel = PixelHelper.GetBytesPerPixel(rawImages[0].PixelType);
        int numberOfImages = rawImages.Length;
        int width = rawImages[0].Width;
        int height = rawImages[0].Height;

        // Only widefield mode and intensity normalization set these flags; every other processing
        // or normalize mode sends false.
        bool widefield = (processingMode == ApoTomeProcessingMode.Widefield);

        bool normalization = (normalizeMode == NormalizeMode.Inten);

        // Any selected filter component turns the library filter on, and the component flags
        // themselves are sent below as their int value.
        bool useFilter = filterComponents != FourierFilterComponents.None;

        object[] dataValues = new object[] { bytesPerPixel, validBitsPerPixel, width, height,
          useAutoGrating, phases, numberOfImages, epsilon, widefield, normalization, useFilter,
          gratingPeriod, filterComponents, filterSize };
        // The native setup runs only when this set differs from the one stored after the last
        // successful configuration.
        if (!valueComparer.Equals(dataValues))
        {
          // The three setup calls run in order, each only if the one before returned OK. The first
          // failure is thrown below before SetValues, so the cache is left unchanged and the next
          // call tries again.
          ErrorCodes eInit = AIC_SetImageFormat(bytesPerPixel, validBitsPerPixel, width, height);
          if (eInit == ErrorCodes.OK)
          {
            eInit = AIC_SetCombineParameters(useAutoGrating, widefield, normalization, useFilter,
              gratingPeriod, (int)filterComponents, filterSize);


            if (eInit == ErrorCodes.OK)
            {
              eInit = AIC_SetExtendedParameters(phases, numberOfImages, epsilon);
            }
          }

          if (eInit != ErrorCodes.OK)
          {
            throw new Exception(eInit.ToString());
          }
          valueComparer.SetValues(dataValues);
        }
      }

      public unsafe void Execute2d(Image2d[] rawImages, Image2d output, out double gratingPeriod)
      {
        // Collects each frame's data buffer as a raw pointer, in the order of rawImages.
        int n = rawImages.Length;
        void*[] images = new void*[n];
        for (int i = 0; i < n; i++)
        {
          images[i] = (void*)rawImages[i].GetDataBuffer();
        }
        
        // fixed pins the managed pointer array so the library gets a stable address to it for the
        // whole combine.
        fixed (void** addrImages = images)
        {
          // The library writes the combined image through the output pointer and reports the
          // period in gratingPeriod; a non-OK code is thrown as its enum name.
          ErrorCodes error = AIC_CombineEx(addrImages, n, out gratingPeriod, (void*)output.GetDataBuffer());

          if (error != ErrorCodes.OK)
          {
            throw new Exception(error.ToString());
          }
        }
      }

      /// <summary>
      /// Averages the periods the library reports for each frame; an empty array yields 0 / 0,
      /// which is NaN. Example: 19.8, 20.0 and 20.2 average to 20.0.
      /// </summary>
      public unsafe double DetermineGratingPeriod(Image2d[] rawImages)
      {
        double result = 0.0;
        double period;

        foreach (Image2d rawImage in rawImages)
        {
          period = double.NaN;

          ErrorCodes error = AIC_CalculatePeriod((void*)rawImage.GetDataBuffer(), out period);
          if (error != ErrorCodes.OK)
          {
            throw new Exception(error.ToString());
          }

          result = result + period;
        }

        return result / rawImages.Length;
      }

      /// <summary>
      /// Native results are cast straight to this enum by number: OK is 0 and each later member
      /// counts up by one, ending with TooManyImages at 11. A code outside that range still
      /// converts and prints as its number.
      /// </summary>
      public enum ErrorCodes
      {
        OK = 0,
        InitializationFailed,
        FailedToInitialize,  // AIC_Init didn't succeed

        InvalidInputImage,
        InvalidOutputImage,

        ReconstructionFailed,
        FilterFailed,
        FocusHelpFailed,

        CalculationFailed,

        ImageAccessFailed,
        WrongNumberOfImages,
        TooManyImages
      };

      // Wrapped enum
      public enum AIC_InitModes
      {
        AutoValidate = 0,	        // Do not copy and validate the raw images
        Pointer1D = 1,				    // Use pointer to raw images in 1D
        Pointer2D = 2,				    // Use pointer to raw images in 2D
      };
    }
  }
  
}
