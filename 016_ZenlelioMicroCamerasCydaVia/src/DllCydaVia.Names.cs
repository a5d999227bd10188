/*
 * The names of the native camera library's values that the drivers of the other camera models
 * use: the monochrome colour mode under each model's name (all the BW value of ColorMode), the
 * hardware trigger edges (rising is the camera's default, non-inverted polarity: TriggerMode 0),
 * the colour matrix optimization modes (in the order of ColorMatrixOptimizationMode), the live
 * mode, the resolution modes and the predefined white balance colour temperatures (low 3200 K,
 * high 5500 K, as ColorTemperature).
 */
namespace Zenlelio.Micro.Cameras.CydaVia
{
   public partial class DllCydaVia
   {
      public static class CAMDRVCOLOR
      {
         public const ColorMode MONO = ColorMode.BW;
      }

      public static class ColorModeType
      {
         public const ColorMode CM_MONO = ColorMode.BW;
      }

      public static class CamColorModes
      {
         public const ColorMode MONO = ColorMode.BW;
      }

      public partial struct SMCAMINFO
      {
         public const ColorMode ZCM_CYDAVIA_HR_MONO = ColorMode.BW;
      }

      public enum HardwareTriggerMode
      {
         EdgeRising = 0,
         EdgeFalling = 1
      }

      public enum ColorMatrixOptimization
      {
         CMO_DISABLED = ColorMatrixOptimizationMode.NoOptimization,
         CMO_NORMAL = ColorMatrixOptimizationMode.PipelineStageExceptMatrix,
         CMO_ENHANCENORMAL = ColorMatrixOptimizationMode.AllPipelineStage
      }

      /// <summary>
      /// auto is the normal live mode (the camera's LiveMode parameter 0).
      /// </summary>
      public enum LiveMode
      {
         auto = 0
      }

      public enum ResolutionModes
      {
         Full,
         Fast,
         High
      }

      public enum MCammWhiteBalanceColorTemperature
      {
         MCAMM_WB_TEMP_LOW = ColorTemperature.mcamm3200k,
         MCAMM_WB_TEMP_HIGH = ColorTemperature.mcamm5500k
      }
   }
}
