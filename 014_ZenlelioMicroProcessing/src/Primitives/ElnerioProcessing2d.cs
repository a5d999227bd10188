/*
 * Runs one of four whole-image operations, chosen by Operation: scaling by the calibration scale
 * factors, computing normalization info, estimating the compensation factor, or reconstructing a
 * sectioned image. Execute locks all input and output data and bundles the mode, calibration,
 * normalization info, compensation factor, tile context and execute site into a
 * ProcessingParameters value. It then dispatches on Operation and on whether two or four inputs
 * are given. Normalization and AutoCFactor produce no output images; they write their results by
 * ref into the normInfo, compensationFactor and sectMinimumValue fields, which callers read
 * afterwards through the properties.
 */
using System;
using System.Windows;

using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Metadata;
using Zenlelio.Micro.Processing;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Processing.Primitives
{
    public partial class ElnerioProcessing2d : ImageProcessingPrimitive2d
    {
        /// <summary>
        /// Selects which branch Execute runs; each branch expects its own count of inputs and its
        /// own output setup.
        /// </summary>
        public enum ElnerioOperation
        {
            Reconstruction,
            Normalization,
            AutoCFactor,
            Scaling,
        }

        /// <summary>
        /// Captures the property values as they are when Execute runs, so the data-level routines
        /// receive every setting in one argument.
        /// </summary>
        public struct ProcessingParameters
        {
          public ElnerioProcessingMode ProcessingMode;
          public ElnerioCalibrationInfo CalibInfo;
          public SimNormalizationInfo NormInfo;
          public double CFactor;
          public TileContext TileContext;
          public IFunctionExecuteSite Site;

          public ProcessingParameters(ElnerioProcessingMode processingMode,
            ElnerioCalibrationInfo calibInfo, SimNormalizationInfo normInfo, double cFactor, TileContext tileContext,
            IFunctionExecuteSite site)
          {
            this.ProcessingMode = processingMode;
            this.CalibInfo = calibInfo;
            this.NormInfo = normInfo;
            this.CFactor = cFactor;
            this.TileContext = tileContext;
            this.Site = site;
          }
        }

        public TileContext TileContext { get; set; }

        private ElnerioCalibrationInfo calibInfo;
        public ElnerioCalibrationInfo CalibrationInfo
        {
            get { return calibInfo; }
            set { calibInfo = value; }
        }
        private SimNormalizationInfo normInfo;
        public SimNormalizationInfo NormalizationInfo
        {
            get { return normInfo; }
            set { normInfo = value; }
        }

        public ElnerioProcessingMode ProcessingMode { get; set; }
        public ElnerioOperation Operation { get; set; }

        /// <summary>
        /// Written by the AutoCFactor branch through ref; the Normalization and Reconstruction
        /// branches read it, so it must be set before those run.
        /// </summary>
        private double compensationFactor;
        public double CompensationFactor
        {
          get { return compensationFactor; }
          set { compensationFactor = value; }
        }
        /// <summary>
        /// Only the AutoCFactor branch assigns this, through ref on the field, which is why the
        /// setter is private.
        /// </summary>
        private double sectMinimumValue;
        public double SectionedMinimumPixelValue
        {
            get { return sectMinimumValue; }
            private set { sectMinimumValue = value; }
        }


        #region ImageProcessingPrimitive Members
        /// <summary>
        /// Scaling accepts 8-bit gray or float; every other operation takes 16-bit or 32-bit gray.
        /// </summary>
        public override bool SupportsInputPixelType(Imaging.PixelType pixelType)
        {
          if (Operation == ElnerioOperation.Scaling)
          {
            return pixelType == PixelType.Gray8 || pixelType == PixelType.Gray32Float;
          }
          return pixelType == PixelType.Gray16 || pixelType == PixelType.Gray32Float;
        }

        /// <summary>
        /// The output size comes from the calibration's intersected coverage region for the
        /// reference height, not from the input width. SideBySide doubles the width so two images
        /// sit next to each other; for example, a 500 by 400 region gives 1000 by 400.
        /// </summary>
        public override Imaging.SubsetBounds GetBounds(Imaging.SubsetBounds referenceBounds)
        {
            Imaging.SubsetBounds clone = referenceBounds.Clone();
            Int32Rect rect = calibInfo.GetIntersectedCoverageRegion(clone.SizeY);
            clone.SizeX = rect.Width;
            clone.SizeY = rect.Height;
            if (ProcessingMode == ElnerioProcessingMode.SideBySide)
            {
                clone.SizeX *= 2;
            }
            return clone;
        }

        public override void Execute()
        {
            // The routines work on whole images, so any tile smaller than the full bounding
            // rectangle is refused.
            if (TileContext.InputRect != TileContext.InputBoundingRect)
            {
                throw new NotImplementedException("This primitive is not intended for tiling.");
            }
            if (this.Operation == ElnerioOperation.Scaling)
            {
              // Scaling allocates its own output and rounds each scaled dimension by adding 0.5
              // before truncating. For example, 1000 pixels at ScaleX 1.0235 gives 1023.5 + 0.5 =
              // 1024.
              this.OutputArray[0].Initialize((int)(this.InputArray[0].Width * calibInfo.ScaleX + 0.5), (int)(this.InputArray[0].Height * calibInfo.ScaleY + 0.5), this.InputArray[0].PixelType);
            }
            // Both locks stay held for the whole dispatch and are released when the using blocks
            // end.
            using (Imaging.Primitives.ImageDataLock inData = new Imaging.Primitives.ImageDataLock(this.InputArray))
            using (Imaging.Primitives.ImageDataLock outData = new Imaging.Primitives.ImageDataLock(this.OutputArray))
            {
              var paras = new ProcessingParameters(this.ProcessingMode, this.calibInfo, this.NormalizationInfo, this.CompensationFactor, TileContext, ExecuteSite);
              switch (Operation)
              {
                case ElnerioOperation.Scaling:
                  // Float input goes to the disparity scaling routine; any other pixel type goes
                  // to the image scaling routine.
                  if (InputArray[0].PixelType == PixelType.Gray32Float)
                  {
                    DisparityScaling2d.ExecuteOnData(InputArray[0].Data, OutputArray[0].Data, (float)calibInfo.ScaleX, (float)calibInfo.ScaleY);
                  }
                  else
                  {
                    GetScaledImagesOnData(InputArray[0].Data, OutputArray[0].Data, (float)calibInfo.ScaleX, (float)calibInfo.ScaleY);
                  }
                  break;
                case ElnerioOperation.Normalization:
                  // Normalization expects no output array, and two or four inputs select the
                  // matching overload; any other combination leaves normInfo unchanged.
                  if (InputArray.Length == 2 && OutputArray == null)
                  {
                    GetNormInfoOnData(InputArray[0].Data, InputArray[1].Data, calibInfo, ref normInfo, CompensationFactor);
                  }
                  else if (InputArray.Length == 4 && OutputArray == null)
                  {
                    GetNormInfoOnData(InputArray[0].Data, InputArray[1].Data, InputArray[2].Data, InputArray[3].Data, calibInfo, ref normInfo, CompensationFactor);
                  }
                  break;
                case ElnerioOperation.Reconstruction:
                  // Reconstruction writes exactly one output; the first input comes before the
                  // output argument and the remaining inputs follow it.
                  if (InputArray.Length == 2 && OutputArray.Length == 1)
                  {
                    ExecuteOnData(InputArray[0].Data, OutputArray[0].Data, InputArray[1].Data, paras);
                  }
                  else if (InputArray.Length == 4 && OutputArray.Length == 1)
                  {
                    ExecuteOnData(InputArray[0].Data, OutputArray[0].Data, InputArray[1].Data, InputArray[2].Data, InputArray[3].Data, paras);
                  }
                  break;
                case ElnerioOperation.AutoCFactor:
                  // As with normalization, no output array is expected, and the results go back
                  // into the compensationFactor and sectMinimumValue fields.
                  if (InputArray.Length == 2 && OutputArray == null)
                  {
                    AutoCFactorOnData(InputArray[0].Data, InputArray[1].Data, paras, ref compensationFactor, ref sectMinimumValue);
                  }
                  else if (InputArray.Length == 4 && OutputArray == null)
                  {
                    AutoCFactorOnData(InputArray[0].Data, InputArray[1].Data, InputArray[2].Data, InputArray[3].Data, paras, ref compensationFactor, ref sectMinimumValue);
                  }
                  break;
                // Any operation value outside the four handled here is rejected.
                default:
                  throw new NotImplementedException();
              }
              paras.Site = null;//to prevent the compilation warnnig.
            }
        }
        #endregion Methods
    }
}
