/*
 * Repairs one plane of a topography image: Execute locks both input and both output images, takes
 * slice 0 of each and passes them with the thresholds to ExecuteOnData, which reports progress
 * through a helper sized at four times the second input's height. RepairRow and RepairRowCopy fill
 * runs of NaN in a float row by linear interpolation between the valid values on either side.
 */
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Processing;

namespace Zenlelio.Micro.Processing.Primitives {
  public partial class RepairHeightMap3d : ImageProcessingPrimitive3d {
    public double LowThreshold { get; set; }
    public double HighThreshold { get; set; }
    override public bool SupportsInputPixelType(PixelType pixelType) {
      return
        (pixelType == PixelType.Gray16) ||
        (pixelType == PixelType.Gray8 ) ||
        (pixelType == PixelType.Bgr24 )
      ;
    }
    override public void Execute() {
      // The locks are held for the whole call and released in reverse order when the using blocks
      // end.
      using (var inputLock = new ImageDataLock(InputArray)) {
        using (var outputLock = new ImageDataLock(OutputArray)) {
          // progress helper
          var executionSite = new ExecutionSiteHelper(
            ExecuteSite,
            "Repair topography ...",
            (int)(4 * InputArray[1].Height)
          );
          // image 2d-data of slices
          var inputSlice0 = InputArray[0].Data.GetImage2dDataSlice(0);
          var inputSlice1 = InputArray[1].Data.GetImage2dDataSlice(0);
          var outputSlice0 = OutputArray[0].Data.GetImage2dDataSlice(0);
          var outputSlice1 = OutputArray[1].Data.GetImage2dDataSlice(0);
          // data execution
          ExecuteOnData(
            inputSlice0, inputSlice1, 
            outputSlice0, outputSlice1, 
            LowThreshold, HighThreshold,
            executionSite
          );
        }
      }
    }
    /// <summary>
    /// Writes only the filled gaps into pOut; positions that are valid in the input are never
    /// written.
    /// </summary>
    unsafe static private void RepairRow(float* pInp, float* pOut, int size) {
      for (int x = 0; x < size; x++) {
        if (!float.IsNaN(pInp[x])) {
          continue;
        } else {
          // find next non-nan
          for (int x2 = x; x2 < size; x2++) {
            if (!float.IsNaN(pInp[x2])) {
              // fill up data between [x1, x2-1]
              int x1 = x, xn = x2 - 1;
              // A run starting at x 0 has no left neighbour, so yn is NaN and the whole run is
              // written as NaN; a run reaching the row end finds no x2 and is not written.
              float yn = ((x > 0) && (x <= size)) ? (pInp[x - 1]) : float.NaN;
              float yp = ((x2 >= 0) && (x2 < size)) ? (pInp[x2]) : float.NaN;
              // Example: input 2, NaN, NaN, 8 gives x1 1, xn 2, dy (8 - 2) / 3 = 2, so pOut[1] is
              // 4 and pOut[2] is 6.
              float dy = (yp - yn) / (xn - x1 + 2);
              float y = yn + dy;
              for (int i = x1; i <= xn; i++, y += dy) {
                pOut[i] = y;
              }
              // Setting x to the last filled index lets the outer x++ resume at x2, which is known
              // to be valid.
              x = xn; // since x++
              break;
            }
          }
        }
      }
    }
    /// <summary>
    /// Same interpolation as RepairRow, but valid input values are also copied, so every position
    /// before the last valid value is written.
    /// </summary>
    unsafe static private void RepairRowCopy(float* pInp, float* pOut, int size) {
      for (int x = 0; x < size; x++) {
        var yi = pInp[x];
        if (!float.IsNaN(yi)) {
          pOut[x] = yi;
          continue;
        } else {
          // find next non-nan
          for (int x2 = x; x2 < size; x2++) {
            if (!float.IsNaN(pInp[x2])) {
              // fill up data between [x1, x2-1]
              int x1 = x, xn = x2 - 1;
              float yn = ((x > 0) && (x <= size)) ? (pInp[x - 1]) : float.NaN;
              float yp = ((x2 >= 0) && (x2 < size)) ? (pInp[x2]) : float.NaN;
              float dy = (yp - yn) / (xn - x1 + 2);
              float y = yn + dy;
              for (int i = x1; i <= xn; i++, y += dy) {
                pOut[i] = y;
              }
              x = xn; // since x++
              break;
            }
          }
        }
      }
    }
  }
}
