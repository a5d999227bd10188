/*
 * A test primitive that runs one grayscale morphology operation chosen by the Operation string on
 * 2D data. Execute opens access to the first input and output, plus an optional second input used
 * as a mask and an optional second output used as a marker. It passes the raw data to
 * ImplMorphOperator along with the current ReturnState. Named copy, subtract and reconstruction
 * tests are matched first. Any other string becomes a basic morphology operation, run on one image
 * or across tiles depending on TileContext.
 */
#region Using directives

using System;

using CyriTix;
using CyriTix.Primitives;

using Zenlelio.Micro.Processing;
using Microsoft.SqlServer.Server;
using Zenlelio.Micro.Processing.Ipp;

#endregion

namespace Zenlelio.Micro.Processing.Primitives
{
	/// <summary>
	///  MBUtestA2d	
	/// </summary>
	internal class MBUtestA2d : ImageProcessingPrimitive
	{
		#region Construction and Destruction

		/// <summary>
		/// Creates a new instance of type <see cref="MBUtestA2d"/>.
		/// </summary>
		public MBUtestA2d()
		{
		}

		#endregion Construction and Destruction

		#region Public methods

		public Image2d[] Inputs2d { get; set; }

		public Image2d[] Outputs2d { get; set; }

		public StructureElement StructureElement { get; set; }

		public string Operation { get; set; }

		public bool Binary { get; set; }

		public int Count { get; set; }

		public TileContext TileContext { get; set; }

		internal MorphologyReturnState ReturnState { get; set; }

		/// <summary>
		/// Executes this primitive.
		/// </summary>
		public override void Execute()
		{
			bool input0Open = false, output0Open = false, input1Open = false, output1Open = false;
			try
			{
				// Empty data stands in for the mask and marker when the arrays hold only one
				// image, so callers may pass one input and one output.
				Image2dData mmask = Image2dData.Empty;
				Image2dData mmarker = Image2dData.Empty;
				Inputs2d[0].BeginAccess();
				input0Open = true;
				Outputs2d[0].BeginAccess();
				output0Open = true;

				if (Inputs2d.Length > 1)
				{
					Inputs2d[1].BeginAccess();
					input1Open = true;
					mmask = Inputs2d[1].Data;
				}
				if (Outputs2d.Length > 1)
				{
					Outputs2d[1].BeginAccess();
					output1Open = true;
					mmarker = Outputs2d[1].Data;
				}

				ExecuteOnData(Inputs2d[0].Data, mmask, Outputs2d[0].Data, mmarker);
			}
			catch (Exception)
			{
				// Any failure is logged to the console and rethrown unchanged, so the caller still
				// receives the original exception and stack trace.
				Console.WriteLine("MBUtestA Exception");
				throw;
			}
			finally
			{
				if (output1Open)
					Outputs2d[1].EndAccess();
				if (input1Open)
					Inputs2d[1].EndAccess();
				if (output0Open)
					Outputs2d[0].EndAccess();
				if (input0Open)
					Inputs2d[0].EndAccess();
			}
		}

		private void ExecuteOnData(Image2dData inpData1, Image2dData inpData2, Image2dData outData1, Image2dData outData2)
		{
			ImplMorphOperator impl = new ImplMorphOperator();
			// ReturnState is handed to the operator before dispatch, so every branch below runs
			// with the same state.
			impl.ReturnState = ReturnState;
			// String comparisons are exact and case-sensitive. A string that matches none of the
			// named tests is treated as a basic morphology operation name and passed through as
			// is.
			if (Operation == "Copy")
			{
				impl.Copy(inpData1, outData1);
			}
			else
			if (Operation == "Subtract")
			{
				impl.Subtract(inpData1, inpData2, outData1);
			}
			else
			if (Operation == "TestHorizontal")
			{
				// The three reconstruction tests use the second input as the mask and Count as the
				// iteration count, and they ignore StructureElement and Binary.
				impl.GrayReconstructionHorizontalTest(inpData1, inpData2, outData1, Count);
			}
			else
			if (Operation == "TestCross")
			{
				impl.GrayReconstructionCrossTest(inpData1, inpData2, outData1, Count);
			}
			else
			if (Operation == "TestOctagon")
			{
				impl.GrayReconstructionOctagonTest(inpData1, inpData2, outData1, Count);
			}
			else
			if (Operation == "TestDilateOctagon")
			{
				impl.GrayDilateOctagonTest(inpData1, outData1, Count);
			}
			else
			if (ImplMorphOperator.IsSingleImage(TileContext))
			{
				impl.MorphBasicOperationSingleImage(Operation, inpData1, inpData2, outData1, TileContext, Binary, StructureElement, Count, 0);
			}
			else
			{
				impl.MorphBasicOperationTileLeap(Operation, inpData1, inpData2, outData1, outData2, TileContext, Binary, StructureElement, Count, 0);
			}
			
		}

		/// <summary>
		/// Determines whether the implementation supports the specified pixel type
		/// for source image processing.
		/// </summary>
		/// <param name="pixelType">Supplied pixel type.</param>
		/// <returns>true, if the implementation suuports the pixel type, false otherwise.</returns>
		public override bool SupportsInputPixelType(PixelType pixelType)
		{
			// Only 8-bit, 16-bit and 32-bit float gray inputs are accepted, and complex and colour
			// types are rejected.
			return (pixelType == PixelType.Gray8 ||
				pixelType == PixelType.Gray16 ||
				pixelType == PixelType.Gray32Float);
		}

		#endregion Public methods
	}
}
