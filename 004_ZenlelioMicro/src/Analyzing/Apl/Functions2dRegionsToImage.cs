/*
 * Exposes region-to-image operations to scripts. Each public method draws, copies or combines
 * pixels inside a Regions2d into an image, then returns the result of EndFunction on the written
 * image. Fixed-value, colour and mode variants go to LabelRegions2d. Lambda and condition-string
 * variants go to Measure2dOperations. String-expression variants first compile the expression into
 * an IExpressionProcessorIpReg, then run it through the private LabelRegionsCombine. Shorter
 * overloads fill in a null condition or reuse the first input image as the output, so those calls
 * overwrite their input.
 */
namespace Zenlelio.Micro.Analyzing.Apl
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using Zenlelio.Micro.Analyzing.Measurement;
	using Zenlelio.Micro.Analyzing.Regions;
	using Zenlelio.Micro.Graphics;
	using CyriTix;
	using CyriTix.Primitives;
	using System.Windows.Media;
	using System.Windows;
	using Zenlelio.Micro.Analyzing.Expression;


	/// <summary>
	/// Operation wth images based on the region information;
	/// </summary>
	public class Functions2dRegionsToImage : Functions2dBase
	{

		/// <summary>
		/// Create new object.
		/// </summary>
		/// <param name="analyzer"></param>
		public Functions2dRegionsToImage(Analyzer2dData analyzer)
			: base(analyzer)
		{ }

		/// <summary>
		/// Returns the graphic layer that Regions2dOperations builds for the regions; no image is
		/// read or written here.
		/// </summary>
		public GraphicLayer CreateGraphicsFromRegions(Regions2d regions)
		{
			return Zenlelio.Micro.Analyzing.Regions.Regions2dOperations.CreateGraphicsFromRegions(regions);			
		}
		
		/// <summary>
		/// Appends graphics for the regions into the caller's existing collection instead of
		/// creating a new layer.
		/// </summary>
		public void AddGraphicsFromRegions(GraphicElementCollection ges, Regions2d regions)
		{
			Zenlelio.Micro.Analyzing.Regions.Regions2dOperations.AddGraphicsFromRegions(ges, regions);
		}


		/// <summary>
		/// Every contour overload draws into imgOut itself and hands that same object to
		/// EndFunction, so the result is based on the caller's modified image, not on a new one.
		/// </summary>
		public Image2d LabelInnerContours(Regions2d regsIn, Image2d imgOut, double label)
		{
			LabelRegions2d.LabelInnerContoursParallel(imgOut, regsIn, label);
			return EndFunction(imgOut);
		}


		/// <summary>
		/// Takes the three channel values as separate numbers rather than as a Color.
		/// </summary>
		public Image2d LabelInnerContours(Regions2d regsIn, Image2d imgOut, double labelR, double labelG, double labelB)
		{
			LabelRegions2d.LabelInnerContoursParallel(imgOut, regsIn, labelR, labelG, labelB);
			return EndFunction(imgOut);
		}


		public Image2d LabelInnerContours(Regions2d regsIn, Image2d imgOut, Color color)
		{
			LabelRegions2d.LabelInnerContoursParallel(imgOut, regsIn, color);
			return EndFunction(imgOut);
		}


		public Image2d LabelInnerContours(Regions2d regsIn, Image2d imgOut, LabelContoursMode mode)
		{
			LabelRegions2d.LabelInnerContoursParallel(imgOut, regsIn, mode);
			return EndFunction(imgOut);
		}


		/// <summary>
		/// The text-condition variant passes the analyzer's Measure along, because a condition
		/// written as a string is evaluated with that measurement context; the lambda variants
		/// below do without it.
		/// </summary>
		public Image2d LabelInnerContours(Regions2d regsIn, Image2d imgOut, double label, string condition)
		{
			Measure2dOperations.LabelInnerContours(Measure, imgOut, regsIn, label, condition);
			return EndFunction(imgOut);
		}


		public Image2d LabelInnerContours(Regions2d regsIn, Image2d imgOut, double label, Func<Region2d, bool> condition)
		{
			Measure2dOperations.LabelInnerContours(imgOut, regsIn, label, condition);
			return EndFunction(imgOut);
		}


		/// <summary>
		/// Both the written value and the filter are per-region callbacks, so each region can
		/// receive its own value, for example one computed from its own measurements.
		/// </summary>
		public Image2d LabelInnerContours(Regions2d regsIn, Image2d imgOut, Func<Region2d, double> action, Func<Region2d, bool> condition)
		{
			Measure2dOperations.LabelInnerContours(imgOut, regsIn, action, condition);
			return EndFunction(imgOut);
		}


		public Image2d LabelInnerContours(Regions2d regsIn, Image2d imgOut, Func<Region2d, Color> action, Func<Region2d, bool> condition)
		{
			Measure2dOperations.LabelInnerContours(imgOut, regsIn, action, condition);
			return EndFunction(imgOut);
		}


		/// <summary>
		/// The outer-contour overloads mirror the inner ones one for one, with the same argument
		/// order and the same split between LabelRegions2d and Measure2dOperations.
		/// </summary>
		public Image2d LabelOuterContours(Regions2d regsIn, Image2d imgOut, double label)
		{
			LabelRegions2d.LabelOuterContoursParallel(imgOut, regsIn, label);
			return EndFunction(imgOut);
		}


		public Image2d LabelOuterContours(Regions2d regsIn, Image2d imgOut, double labelR, double labelG, double labelB)
		{
			LabelRegions2d.LabelOuterContoursParallel(imgOut, regsIn, labelR, labelG, labelB);
			return EndFunction(imgOut);
		}


		public Image2d LabelOuterContours(Regions2d regsIn, Image2d imgOut, Color color)
		{
			LabelRegions2d.LabelOuterContoursParallel(imgOut, regsIn, color);
			return EndFunction(imgOut);
		}


		public Image2d LabelOuterContours(Regions2d regsIn, Image2d imgOut, LabelContoursMode mode)
		{
			LabelRegions2d.LabelOuterContoursParallel(imgOut, regsIn, mode);
			return EndFunction(imgOut);
		}


		public Image2d LabelOuterContours(Regions2d regsIn, Image2d imgOut, double label, string condition)
		{
			Measure2dOperations.LabelOuterContours(Measure, imgOut, regsIn, label, condition);
			return EndFunction(imgOut);
		}


		public Image2d LabelOuterContours(Regions2d regsIn, Image2d imgOut, double label, Func<Region2d, bool> condition)
		{
			Measure2dOperations.LabelOuterContours(imgOut, regsIn, label, condition);
			return EndFunction(imgOut);
		}


		public Image2d LabelOuterContours(Regions2d regsIn, Image2d imgOut, Func<Region2d, double> action, Func<Region2d, bool> condition)
		{
			Measure2dOperations.LabelOuterContours(imgOut, regsIn, action, condition);
			return EndFunction(imgOut);
		}


		public Image2d LabelOuterContours(Regions2d regsIn, Image2d imgOut, Func<Region2d, Color> action, Func<Region2d, bool> condition)
		{
			Measure2dOperations.LabelOuterContours(imgOut, regsIn, action, condition);
			return EndFunction(imgOut);
		}

		/// <summary>
		/// Fills whole regions rather than their contours, with the same set of value, colour,
		/// mode, condition and callback variants.
		/// </summary>
		public Image2d LabelRegions(Regions2d regsIn, Image2d imgOut, double label)
		{
			LabelRegions2d.LabelRegions(imgOut, regsIn, label);
			return EndFunction(imgOut);
		}


		public Image2d LabelRegions(Regions2d regsIn, Image2d imgOut, double labelR, double labelG, double labelB)
		{
			LabelRegions2d.LabelRegions(imgOut, regsIn, labelR, labelG, labelB);
			return EndFunction(imgOut);
		}


		public Image2d LabelRegions(Regions2d regsIn, Image2d imgOut, Color color)
		{
			LabelRegions2d.LabelRegions(imgOut, regsIn, color);
			return EndFunction(imgOut);
		}


		public Image2d LabelRegions(Regions2d regsIn, Image2d imgOut, LabelRegionsMode mode)
		{
			LabelRegions2d.LabelRegions(imgOut, regsIn, mode);
			return EndFunction(imgOut);
		}


		public Image2d LabelRegions(Regions2d regsIn, Image2d imgOut, double label, string condition)
		{
			Measure2dOperations.LabelRegions(Measure, imgOut, regsIn, label, condition);
			return EndFunction(imgOut);
		}


		public Image2d LabelRegions(Regions2d regsIn, Image2d imgOut, double label, Func<Region2d, bool> condition)
		{
			Measure2dOperations.LabelRegions(imgOut, regsIn, label, condition);
			return EndFunction(imgOut);
		}


		public Image2d LabelRegions(Regions2d regsIn, Image2d imgOut, Func<Region2d, double> action, Func<Region2d, bool> condition)
		{
			Measure2dOperations.LabelRegions(imgOut, regsIn, action, condition);
			return EndFunction(imgOut);
		}


		public Image2d LabelRegions(Regions2d regsIn, Image2d imgOut, Func<Region2d, Color> action, Func<Region2d, bool> condition)
		{
			Measure2dOperations.LabelRegions(imgOut, regsIn, action, condition);
			return EndFunction(imgOut);
		}

		/// <summary>
		/// Forwards with a null condition, so no condition text is compiled and every region takes
		/// part.
		/// </summary>
		public Image2d LabelRegions(Regions2d regsIn, Image2d imgOut, string expression)
		{
			return LabelRegions(regsIn, imgOut, expression, null);
		}

		/// <summary>
		/// The expression is compiled with an empty input list and only imgOut as output, so it can
		/// refer to the output image alone. Because LabelRegionsCombine then receives no input
		/// image, imgOut also supplies the processed width and height.
		/// </summary>
		public Image2d LabelRegions(Regions2d regsIn, Image2d imgOut, string expression, string condition)
		{
			string generatedProgram;
			IExpressionProcessorIpReg procExpressionI;
			// Program text must be generated before GetInstance turns it into the processor that
			// LabelRegionsCombine later initializes and runs; the same input and output lists must
			// describe the images given to that run.
			generatedProgram = ExpressionIpReg.GenerateProgram(expression, GetImageArray(null, null, null, null), GetImageArray(imgOut, null, null, null), false, GenerateProgramIpMode.ClassicalSwitch);
			procExpressionI = ExpressionIpReg.GetInstance(generatedProgram);
			LabelRegionsCombine(regsIn, null, null, null, null, imgOut, null, null, procExpressionI, condition);
			return EndFunction(imgOut);
		}
		
		public Image2d CopyRegions(Regions2d regsIn, Image2d imgIn, Image2d imgOut)
		{
			return CopyRegions(regsIn, imgIn, imgOut, null);
		}
		
		/// <summary>
		/// Copies by running the pixel transform with an identity map, so a copied pixel keeps
		/// exactly its input value; a null condition is passed through unchanged.
		/// </summary>
		public Image2d CopyRegions(Regions2d regsIn, Image2d imgIn, Image2d imgOut, Func<Region2d, bool> condition)
		{
			CheckImages(imgIn, imgOut);

			Func<int, int> mapInt = value1 => value1;
            Func<float, float> mapFloat = value1 => value1;

			// Only the pixel type of imgIn picks the branch: integer types use the int identity,
			// all other types the float one, and imgOut's type is not consulted here.
			if (PixelHelper.GetIsInteger(imgIn.PixelType))
			{
				Measure2dOperations.LabelRegionsPixelTransform(regsIn, imgIn, imgOut, mapInt, condition);
			}
			else
			{
				Measure2dOperations.LabelRegionsPixelTransform(regsIn, imgIn, imgOut, mapFloat, condition);
			}

			return EndFunction(imgOut);
		}

		public Image2d LabelRegionsPixelTransform(Regions2d regsIn, Image2d imgIn, Image2d imgOut, Func<int, int> expression, Func<Region2d, bool> condition)
		{
			Measure2dOperations.LabelRegionsPixelTransform(regsIn, imgIn, imgOut, expression, condition);
			return EndFunction(imgOut);
		}


		public Image2d LabelRegionsPixelTransform(Regions2d regsIn, Image2d imgIn, Image2d imgOut, Func<float, float> expression, Func<Region2d, bool> condition)
		{
			Measure2dOperations.LabelRegionsPixelTransform(regsIn, imgIn, imgOut, expression, condition);
			return EndFunction(imgOut);
		}


		/// <summary>
		/// Follows the same compile-then-run sequence as LabelRegions with an expression, but imgIn
		/// is the single input, so the expression can read it and write imgOut; the processed size
		/// comes from imgIn.
		/// </summary>
		public Image2d LabelRegionsPixelTransform(Regions2d regsIn, Image2d imgIn, Image2d imgOut, string expression, string condition)
		{
			string generatedProgram;
			IExpressionProcessorIpReg procExpressionI;
			generatedProgram = ExpressionIpReg.GenerateProgram(expression, GetImageArray(imgIn, null, null, null), GetImageArray(imgOut, null, null, null), false, GenerateProgramIpMode.ClassicalSwitch);
			procExpressionI = ExpressionIpReg.GetInstance(generatedProgram);
			LabelRegionsCombine(regsIn, imgIn, null, null, null, imgOut, null, null, procExpressionI, condition);
			return EndFunction(imgOut);
		}


		public Image2d LabelRegionsPixelTransform(Regions2d regsIn, Image2d imgIn, Image2d imgOut, string expression)
		{
			return LabelRegionsPixelTransform(regsIn, imgIn, imgOut, expression, null);
		}

		/// <summary>
		/// Without an output argument the transform writes back into imgIn.
		/// </summary>
		public Image2d LabelRegionsPixelTransform(Regions2d regsIn, Image2d imgIn, string expression, string condition)
		{
			return LabelRegionsPixelTransform(regsIn, imgIn, imgIn, expression, condition);
		}


		/// <summary>
		/// The compiler chooses between the int and float forms from the lambda's parameter types,
		/// not from the pixel types of the images.
		/// </summary>
		public Image2d LabelRegionsCombine2(Regions2d regsIn, Image2d imgIn1, Image2d imgIn2,
            Image2d imgOut, Func<int, int, int> expression, Func<Region2d, bool> condition)
		{
			Measure2dOperations.LabelRegionsCombine2(regsIn, imgIn1, imgIn2, imgOut, expression, condition);
			return EndFunction(imgOut);
		}


		public Image2d LabelRegionsCombine2(Regions2d regsIn, Image2d imgIn1, Image2d imgIn2,
            Image2d imgOut, Func<float, float, float> expression, Func<Region2d, bool> condition)
		{
			Measure2dOperations.LabelRegionsCombine2(regsIn, imgIn1, imgIn2, imgOut, expression, condition);
			return EndFunction(imgOut);
		}


		public Image2d LabelRegionsCombine3(Regions2d regsIn, Image2d imgIn1, Image2d imgIn2,
            Image2d imgIn3, Image2d imgOut, Func<int, int, int, int> expression, Func<Region2d, bool> condition)
		{
			Measure2dOperations.LabelRegionsCombine3(regsIn, imgIn1, imgIn2, imgIn3, imgOut, expression, condition);
			return EndFunction(imgOut);
		}


		public Image2d LabelRegionsCombine3(Regions2d regsIn, Image2d imgIn1, Image2d imgIn2,
            Image2d imgIn3, Image2d imgOut, Func<float, float, float, float> expression, Func<Region2d, bool> condition)
		{
			Measure2dOperations.LabelRegionsCombine3(regsIn, imgIn1, imgIn2, imgIn3, imgOut, expression, condition);
			return EndFunction(imgOut);
		}
		
		/// <summary>
		/// Despite the name, this is the one-input string transform done in place with no
		/// condition, identical to calling LabelRegionsPixelTransform with imgIn twice.
		/// </summary>
		public Image2d LabelRegionsCombine1(Regions2d regsIn, Image2d imgIn, string expression)
		{
			return LabelRegionsPixelTransform(regsIn, imgIn, imgIn, expression, null);
		}


		/// <summary>
		/// The two inputs take positions one and two both in the generated program and in the
		/// processor, because both lists are built by the same ordered rule that stops at the first
		/// null.
		/// </summary>
		public Image2d LabelRegionsCombine2(Regions2d regsIn, Image2d imgIn1, Image2d imgIn2, Image2d imgOut, string expression, string condition)
		{
			string generatedProgram;
			IExpressionProcessorIpReg procExpressionI;
			generatedProgram = ExpressionIpReg.GenerateProgram(
				expression, GetImageArray(imgIn1, imgIn2, null, null),
				GetImageArray(imgOut, null, null, null), false, GenerateProgramIpMode.ClassicalSwitch);
			procExpressionI = ExpressionIpReg.GetInstance(generatedProgram);
			LabelRegionsCombine(regsIn, imgIn1, imgIn2, null, null, imgOut, null, null, procExpressionI, condition);
			return EndFunction(imgOut);
		}


		public Image2d LabelRegionsCombine2(Regions2d regsIn, Image2d imgIn1, Image2d imgIn2, Image2d imgOut, string expression)
		{
			return LabelRegionsCombine2(regsIn, imgIn1, imgIn2, imgOut, expression, null);
		}

		/// <summary>
		/// With no output argument the result is written into imgIn1, which is also the first
		/// operand.
		/// </summary>
		public Image2d LabelRegionsCombine2(Regions2d regsIn, Image2d imgIn1, Image2d imgIn2, String expression, string condition)
		{
			return LabelRegionsCombine2(regsIn, imgIn1, imgIn2, imgIn1, expression, condition);
		}

		public Image2d LabelRegionsCombine2(Regions2d regsIn, Image2d imgIn1, Image2d imgIn2, String expression)
		{
			return LabelRegionsCombine2(regsIn, imgIn1, imgIn2, imgIn1, expression, null);
		}

		/// <summary>
		/// Three inputs feed one output; the fourth input slot stays null in both the program lists
		/// and the runner call.
		/// </summary>
		public Image2d LabelRegionsCombine3(Regions2d regsIn, Image2d imgIn1, Image2d imgIn2,
            Image2d imgIn3, Image2d imgOut, string expression, string condition)
		{
			string generatedProgram;
			IExpressionProcessorIpReg procExpressionI;
			generatedProgram = ExpressionIpReg.GenerateProgram(
				expression, GetImageArray(imgIn1, imgIn2, imgIn3, null),
				GetImageArray(imgOut, null, null, null), false, GenerateProgramIpMode.ClassicalSwitch);
			procExpressionI = ExpressionIpReg.GetInstance(generatedProgram);
			LabelRegionsCombine(regsIn, imgIn1, imgIn2, imgIn3, null, imgOut, null, null, procExpressionI, condition);
			return EndFunction(imgOut);
		}


		public Image2d LabelRegionsCombine3(Regions2d regsIn, Image2d imgIn1, Image2d imgIn2,
            Image2d imgIn3, Image2d imgOut, string expression)
		{
			return LabelRegionsCombine3(regsIn, imgIn1, imgIn2, imgIn3, imgOut, expression, null);
		}
		public Image2d LabelRegionsCombine3(
            Regions2d regsIn, Image2d imgIn1, Image2d imgIn2, Image2d imgIn3, string expression, string condition)
		{
			return LabelRegionsCombine3(regsIn, imgIn1, imgIn2, imgIn3, imgIn1, expression, condition);
		}

		public Image2d LabelRegionsCombine3(
			Regions2d regsIn, Image2d imgIn1, Image2d imgIn2, Image2d imgIn3, string expression)
		{
			return LabelRegionsCombine3(regsIn, imgIn1, imgIn2, imgIn3, imgIn1, expression, null);
		}


		/// <summary>
		/// Four inputs is the most the combine path accepts; the single output still comes from
		/// imgOut.
		/// </summary>
		public Image2d LabelRegionsCombine4(Regions2d regsIn, Image2d imgIn1, Image2d imgIn2,
            Image2d imgIn3, Image2d imgIn4, Image2d imgOut, string expression, string condition)
		{
			string generatedProgram;
			IExpressionProcessorIpReg procExpressionI;
			generatedProgram = ExpressionIpReg.GenerateProgram(
				expression, GetImageArray(imgIn1, imgIn2, imgIn3, imgIn4),
				GetImageArray(imgOut, null, null, null), false, GenerateProgramIpMode.ClassicalSwitch);
			procExpressionI = ExpressionIpReg.GetInstance(generatedProgram);
			LabelRegionsCombine(regsIn, imgIn1, imgIn2, imgIn3, imgIn4, imgOut, null, null, procExpressionI, condition);
			return EndFunction(imgOut);
		}


		public Image2d LabelRegionsCombine4(Regions2d regsIn, Image2d imgIn1, Image2d imgIn2,
            Image2d imgIn3, Image2d imgIn4, Image2d imgOut, string expression)
		{
			return LabelRegionsCombine4(regsIn, imgIn1, imgIn2, imgIn3, imgIn4, imgOut, expression, null);
		}
		/// <summary>
		/// In-place form: imgIn1 serves as both the first input and the output.
		/// </summary>
		public Image2d LabelRegionsCombine4(
            Regions2d regsIn, Image2d imgIn1, Image2d imgIn2, Image2d imgIn3, Image2d imgIn4, string expression, string condition)
		{
			return LabelRegionsCombine4(regsIn, imgIn1, imgIn2, imgIn3, imgIn4, imgIn1, expression, condition);
		}
		/// <summary>
		/// Forwards to the in-place overload with a null condition, so the result lands in imgIn1.
		/// </summary>
		public Image2d LabelRegionsCombine4(
			Regions2d regsIn, Image2d imgIn1, Image2d imgIn2, Image2d imgIn3, Image2d imgIn4, string expression)
		{
			return LabelRegionsCombine4(regsIn, imgIn1, imgIn2, imgIn3, imgIn4, expression, null);
		}
		/// <summary>
		/// Runs three inputs and three outputs in one pass. All three outputs are written, but only
		/// imgOut1 goes through EndFunction and is returned.
		/// </summary>
		public Image2d LabelRegionsCombine33(Regions2d regsIn, Image2d imgIn1, Image2d imgIn2,
            Image2d imgIn3, Image2d imgOut1, Image2d imgOut2, Image2d imgOut3, string expression, string condition)
		{
			string generatedProgram;
			IExpressionProcessorIpReg procExpressionI;
			generatedProgram = ExpressionIpReg.GenerateProgram(
				expression, GetImageArray(imgIn1, imgIn2, imgIn3, null),
				GetImageArray(imgOut1, imgOut2, imgOut3, null), false, GenerateProgramIpMode.ClassicalSwitch);
			procExpressionI = ExpressionIpReg.GetInstance(generatedProgram);
			LabelRegionsCombine(regsIn, imgIn1, imgIn2, imgIn3, null, imgOut1, imgOut2, imgOut3, procExpressionI, condition);
			return EndFunction(imgOut1);
		}
		public Image2d LabelRegionsCombine33(
			Regions2d regsIn, Image2d imgIn1, Image2d imgIn2, Image2d imgIn3,
            Image2d imgOut1, Image2d imgOut2, Image2d imgOut3, string expression)
		{
			return LabelRegionsCombine33(regsIn, imgIn1, imgIn2, imgIn3, imgOut1, imgOut2, imgOut3, expression, null);
		}
		/// <summary>
		/// Each input image is also its own output, so all three images are overwritten.
		/// </summary>
		public Image2d LabelRegionsCombine33(Regions2d regsIn, Image2d imgIn1, Image2d imgIn2, Image2d imgIn3, string expression, string condition)
		{
			return LabelRegionsCombine33(regsIn, imgIn1, imgIn2, imgIn3, imgIn1, imgIn2, imgIn3, expression, condition);
		}


		public Image2d LabelRegionsCombine33(Regions2d regsIn, Image2d imgIn1, Image2d imgIn2, Image2d imgIn3, string expression)
		{
			return LabelRegionsCombine33(regsIn, imgIn1, imgIn2, imgIn3, imgIn1, imgIn2, imgIn3, expression, null);
		}

		/// <summary>
		/// Shared runner for every string-expression path. It collects the non-null images, takes
		/// the size of the work from the first input or the first output, initializes the processor
		/// and calculates once over the whole image.
		/// </summary>
		private void LabelRegionsCombine(
			Regions2d regsIn, Image2d imageIn1, Image2d imageIn2, Image2d imageIn3, Image2d imageIn4,
			Image2d imageOut1, Image2d imageOut2, Image2d imageOut3,
			IExpressionProcessorIpReg procExpressionI, string condition)
		{
			List<Image2d> ins;
			List<Image2d> outs;
			Image2d[] usedInImages;
			Image2d[] usedOutImages;
			Image2d sizeImage;
			ins = new List<Image2d>();
			outs = new List<Image2d>();
			// Images are taken in order, and collection stops at the first null. For example, in1,
			// null, in3 gives one input, not two. This matches GetImageArray, so the positions the
			// program was generated for line up with those passed to Initialize.
			if (imageIn1 != null)
			{
				ins.Add(imageIn1);
				if (imageIn2 != null)
				{
					ins.Add(imageIn2);
					if (imageIn3 != null)
					{
						ins.Add(imageIn3);
						if (imageIn4 != null)
						{
							ins.Add(imageIn4);
						}
					}
				}
			}
			if (imageOut1 != null)
			{
				outs.Add(imageOut1);
				if (imageOut2 != null)
				{
					outs.Add(imageOut2);
					if (imageOut3 != null)
					{
						outs.Add(imageOut3);
					}
				}
			}
			// A non-empty condition text is compiled against the measurement context Measure before
			// the processor is initialized, and only the regions it accepts are handed on.
			if (!string.IsNullOrEmpty(condition))
			{
				Regions2d regsCondition = new Regions2d(string.Empty, 0);
				Measure2dOperations.FilterAppend(Measure, regsIn, regsCondition, condition);
				regsIn = regsCondition;
			}
			usedInImages = ins.ToArray();
			usedOutImages = outs.ToArray();
			// The processed area comes from imageIn1, or from imageOut1 when there is no input, as
			// in LabelRegions with an expression. If both are null, reading Width throws a
			// NullReferenceException.
			sizeImage = imageIn1 ?? imageOut1;
			// When Initialize returns false, the call ends with nothing calculated and no error
			// raised, and the public caller still returns EndFunction of its output.
			if (!procExpressionI.Initialize(regsIn, usedInImages, usedOutImages, sizeImage.Width, sizeImage.Height))
			{
				return;
			}
			// A single calculation covers the full rectangle from (0,0) with the source width and
			// height, for example 512 by 512 for a 512x512 image, with both offsets zero.
			procExpressionI.Calculate(new Int32Rect(0, 0, sizeImage.Width, sizeImage.Height), 0, 0);
		}

		/// <summary>
		/// Unlike the other labelling methods, this one takes no value or condition; mean and var
		/// are handed to LabelRegions2d unchanged.
		/// </summary>
		public Image2d LabelRegionsRandom(Regions2d regsIn, Image2d imgOut1, double mean, double var)
		{
			LabelRegions2d.LabelRegionsRandomParallel(imgOut1, regsIn, mean, var);
			return EndFunction(imgOut1);
		}


		/// <summary>
		/// Builds the image arrays given to GenerateProgram. All parameters are optional, and the
		/// stop-at-first-null rule of LabelRegionsCombine applies, so (a, null, c) yields only [a]
		/// and all-null arguments give an empty array.
		/// </summary>
		private Image2d[] GetImageArray(Image2d image1 = null, Image2d image2 = null, Image2d image3 = null, Image2d image4 = null)
		{
			var images = new List<Image2d>();
			if (image1 != null)
			{
				images.Add(image1);
				if (image2 != null)
				{
					images.Add(image2);
					if (image3 != null)
					{
						images.Add(image3);
						if (image4 != null)
						{
							images.Add(image4);
						}
					}
				}
			}
			return images.ToArray();
		}
	}
}
