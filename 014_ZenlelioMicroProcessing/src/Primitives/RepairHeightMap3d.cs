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
            4 * InputArray[1].Height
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
    /// Copies the texture (input 0) to output 0 and writes the repaired height map of input 1 to
    /// output 1 (Gray16). Heights below lowThreshold or above highThreshold are gaps. Each gap
    /// is filled by linear interpolation between the valid heights on either side, once along
    /// its row and once along its column; where both fill it, the mean is taken, else the one
    /// that does. A gap that neither fills (no valid height on both sides in its row or column)
    /// keeps its input value. Four passes over the rows report progress; a cancelled run stops
    /// between rows and leaves the rest of the output unwritten.
    /// </summary>
    unsafe static private void ExecuteOnData(
      Image2dData textureIn, Image2dData heightIn,
      Image2dData textureOut, Image2dData heightOut,
      double lowThreshold, double highThreshold,
      ExecutionSiteHelper executionSite
    ) {
      int width = heightIn.Width;
      int height = heightIn.Height;
      int bytesPerPixel = textureIn.GetBytesPerPixel();
      int textureBytes = System.Math.Min(textureIn.Width, textureOut.Width) * bytesPerPixel;
      int textureRows = System.Math.Min(textureIn.Height, textureOut.Height);
      byte* texIn = (byte*)textureIn.GetDataBuffer();
      byte* texOut = (byte*)textureOut.GetDataBuffer();
      for (int y = 0; y < textureRows; y++) {
        byte* source = texIn + (long)y * textureIn.Stride;
        byte* target = texOut + (long)y * textureOut.Stride;
        for (int i = 0; i < textureBytes; i++) {
          target[i] = source[i];
        }
      }

      // pass 1: heights as float, gaps as NaN
      var original = new float[width * height];
      var marked = new float[width * height];
      byte* hIn = (byte*)heightIn.GetDataBuffer();
      for (int y = 0; y < height; y++) {
        byte* row = hIn + (long)y * heightIn.Stride;
        for (int x = 0; x < width; x++) {
          float value;
          switch (heightIn.PixelType) {
            case PixelType.Gray8: value = row[x]; break;
            case PixelType.Gray16: value = ((ushort*)row)[x]; break;
            default: value = ((float*)row)[x]; break;
          }
          original[y * width + x] = value;
          marked[y * width + x] = (value < lowThreshold || value > highThreshold) ? float.NaN : value;
        }
        if (executionSite.SetProgress_CheckCancel()) return;
      }

      // pass 2: along the rows
      var horizontal = new float[width * height];
      for (int i = 0; i < horizontal.Length; i++) horizontal[i] = float.NaN;
      fixed (float* pMarked = marked, pHorizontal = horizontal) {
        for (int y = 0; y < height; y++) {
          RepairRowCopy(pMarked + y * width, pHorizontal + y * width, width);
          if (executionSite.SetProgress_CheckCancel()) return;
        }
      }

      // pass 3: along the columns
      var vertical = new float[width * height];
      var column = new float[height];
      var repaired = new float[height];
      fixed (float* pColumn = column, pRepaired = repaired) {
        for (int x = 0; x < width; x++) {
          for (int y = 0; y < height; y++) {
            column[y] = marked[y * width + x];
            repaired[y] = float.NaN;
          }
          RepairRowCopy(pColumn, pRepaired, height);
          for (int y = 0; y < height; y++) {
            vertical[y * width + x] = repaired[y];
          }
        }
      }
      executionSite.IncreaseProgress(height);
      if (executionSite.CancellationPending) return;

      // pass 4: merge and write
      byte* hOut = (byte*)heightOut.GetDataBuffer();
      int outWidth = System.Math.Min(width, heightOut.Width);
      int outHeight = System.Math.Min(height, heightOut.Height);
      for (int y = 0; y < outHeight; y++) {
        ushort* row = (ushort*)(hOut + (long)y * heightOut.Stride);
        for (int x = 0; x < outWidth; x++) {
          int i = y * width + x;
          float h = horizontal[i], v = vertical[i];
          float value = !float.IsNaN(h) && !float.IsNaN(v) ? (h + v) * 0.5f
            : !float.IsNaN(h) ? h
            : !float.IsNaN(v) ? v
            : original[i];
          value = value < 0 ? 0 : (value > 65535 ? 65535 : value);
          row[x] = (ushort)(value + 0.5f);
        }
        if (executionSite.SetProgress_CheckCancel()) return;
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
