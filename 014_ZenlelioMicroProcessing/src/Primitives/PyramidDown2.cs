/*
 * Reduces an image by one pyramid step with IPP's PyrDown2. Gray8 and Bgr24 data go straight to
 * IPP. Gray16 and Bgr48 are copied into a float image, reduced there and copied back into Output.
 * The output's width and height are passed to IPP exactly as the caller set them. Execute brackets
 * both images with BeginAccess and EndAccess.
 */
using System;
using CyriTix.Primitives;
using CyriTix;
using Zenlelio.Micro.Analyzing.Processing.Primitives;
using Zenlelio.Micro.Processing.Ipp;

namespace Zenlelio.Micro.Processing.Primitives
{
	public partial class PyramidDown2 : ImageProcessingPrimitive2d1In1Out
	{
		#region public Methods

		#region Execute
		public override void Execute()
		{
			Input.BeginAccess();
			Output.BeginAccess();
			try
			{
				ExecuteOnData(Input, Output);
			}
			finally
			{
				Input.EndAccess();
				Output.EndAccess();
			}
		}
		#endregion

		#region SupportsInputPixelType

		public override bool SupportsInputPixelType(CyriTix.PixelType pixelType)
		{
			switch (pixelType)
			{
				case CyriTix.PixelType.Gray8:
				case CyriTix.PixelType.Gray16:
				case CyriTix.PixelType.Bgr24:
				case CyriTix.PixelType.Bgr48:
					return true;
				default:
					return false;
			}
		}
		#endregion


		#endregion

		#region private Methods
		/// <summary>
		/// Uses two float temporaries, one at input size and one at output size. A single Copy2dIpp
		/// instance does both copies: first input into tempImageA, then, after swapping its Input
		/// and Output, tempImageB into the real output.
		/// </summary>
		private static void ExecuteWithConversionToFloat(Image2d inputData, Image2d outputData, PixelType tempPixelType)
		{
			var tempImageA = new Image2d(inputData.Width, inputData.Height, tempPixelType);
			var copyIPP = new Copy2dIpp()
			{
				Input = inputData,
				Output = tempImageA
			};
			copyIPP.Execute();
			var tempImageB = new Image2d(outputData.Width, outputData.Height, tempPixelType);
			tempImageA.BeginAccess();
			tempImageB.BeginAccess();

			try
			{

				// Runs on the float copies, so the reduced data lands in tempImageB's pixel type
				// and is only converted back by the copy below.
				IppPrimitives.PyrDown2(tempImageA.PixelType, 0, tempImageA.GetDataBufferAtOffset(), tempImageA.Stride,
															 tempImageA.Width, tempImageA.Height,
															 tempImageB.GetDataBufferAtOffset(), tempImageB.Stride,
															 tempImageB.Width, tempImageB.Height);
			}
			finally
			{
				tempImageA.EndAccess();
				tempImageB.EndAccess();
			}
			// Dispose tempImageA
			GC.KeepAlive(tempImageA);
			// Not needed once the reduction has written tempImageB.
			tempImageA.Dispose();
			copyIPP.Input = tempImageB;
			copyIPP.Output = outputData;
			copyIPP.Execute();
			GC.KeepAlive(tempImageB);
			tempImageB.Dispose();
		}

		private void ExecuteOnData(Image2d inputData, Image2d outputData)
		{
			// Pixel types not listed leave the output untouched; SupportsInputPixelType already
			// rejects them.
			switch (inputData.PixelType)
			{
				case PixelType.Gray8:
				case PixelType.Bgr24:
					{
						IppPrimitives.PyrDown2(inputData.PixelType, 0, inputData.GetDataBufferAtOffset(), inputData.Stride,
										 inputData.Width, inputData.Height,
										 outputData.GetDataBufferAtOffset(), outputData.Stride,
										 outputData.Width, outputData.Height);
						break;
					}
				case PixelType.Gray16:
					{
						ExecuteWithConversionToFloat(inputData, outputData, PixelType.Gray32Float);
						break;
					}
				case PixelType.Bgr48:
					{
						ExecuteWithConversionToFloat(inputData, outputData, PixelType.Bgr96Float);
						break;
					}

			}
		}
		#endregion
	}
}
