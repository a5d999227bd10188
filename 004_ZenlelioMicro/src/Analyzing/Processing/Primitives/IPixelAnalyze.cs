/*
 * Mode enumerations that select an image operation. They cover arithmetic between two images or
 * between an image and a constant, and functional and logical operations, each in a normal and an
 * in-place form. They also cover morphology, distance transform norms and sizes, and rank filter
 * sizes. Most members count from 0 in declaration order, and parallel enums do not always line up:
 * Arithmetic2dIppMode has AbsDiff at 5 but ArithmeticConstant2dIppMode has it at 4, so casting
 * AddProduct (4) yields AbsDiff. In DistanceTransformMode, NormL2 is 2 and NormEuclidean is 3,
 * against declaration order, so Enum.GetValues, which sorts by value, lists NormL2 first.
 */
using Zenlelio.Micro.Analyzing.Processing;
using Zenlelio.Micro.Analyzing.Parameters;
using CyriTix;
using Zenlelio.Micro.Analyzing.Regions;
using Zenlelio.Micro.Analyzing.Apl;
using System.Windows;
using CyriTix.Primitives;

namespace Zenlelio.Micro.Analyzing.Processing.Primitives
{
  /// <summary>
	/// The IPPIMProgram class for Arithmetic 2D functions.
	/// </summary>
	public enum Arithmetic2dIppMode
	{
		/// <summary>
		/// Sum of two images.
		/// </summary>
		Add,
		/// <summary>
		/// Difference of two images.
		/// </summary>
		Sub,
		/// <summary>
		/// Muliplition of two images.
		/// </summary>
		Mul,
		/// <summary>
		/// Dividion of two images.
		/// </summary>
		Div,
		/// <summary>
		/// A_Img * B_Img + B_Img
		/// </summary>
		AddProduct,
		/// <summary>
		/// Absolute differnce of tqo images.
		/// </summary>
		AbsDiff,
  }

	/// <summary>
	/// The IPPIMProgram class for Arithmetic 2D with constant functions.
	/// </summary>
	public enum ArithmeticConstant2dIppMode
  {
    /// <summary>
    /// Sum of image and constant.
    /// </summary>
    Add,
    /// <summary>
    /// Difference of image and constant, Image - Constant
    /// </summary>
    Sub,
    /// <summary>
    /// Muliplition of image and constant.
    /// </summary>
    Mul,
    /// <summary>
    /// Dividion of image by constant.
    /// </summary>
    Div,
    /// <summary>
    /// Absolute difference Image - Constant
    /// </summary>
    AbsDiff,
  }
	/// <summary>
	/// The IPPIMProgram class for ArithmeticInplace 2D with constant functions.
	/// </summary>
	public enum ArithmeticConstantInplace2dIppMode
  {
    /// <summary>
    /// Sum of image and constant.
    /// </summary>
    Add,
    /// <summary>
    /// Difference of image and constant, Image - Constant
    /// </summary>
    Sub,
    /// <summary>
    /// Muliplition of image and constant.
    /// </summary>
    Mul,
    /// <summary>
    /// Dividion of image by constant.
    /// </summary>
    Div,
  }
	/// <summary>
	/// The IPPIMProgram class for ArithmeticInplace 2D functions.
	/// </summary>
	public enum ArithmeticInplace2dIppMode
	{
		// A_Img = B_Img + A_Img
		/// <summary>
		/// A_Img = B_Img + A_Img
		/// </summary>
		Add,
		// A_Img = B_Img - A_Img
		/// <summary>
		/// A_Img = B_Img - A_Img
		/// </summary>
		Sub,
		// A_Img = B_Img * A_Img
		/// <summary>
		/// A_Img = B_Img * A_Img
		/// </summary>
		Mul,
		// A_Img  = B_Img / A_Img
		/// <summary>
		/// ( A_Img  = B_Img / A_Img )
		/// </summary>
		Div,
		// A_Img = B_Img * B_Img + A_Img
		/// <summary>
		/// A_Img = B_Img * B_Img + A_Img
		/// </summary>
		AddSquare,
	}
	/// <summary>
	/// The IPPIMProgram class for Functional 2D functions.
	/// </summary>
	public enum Functional2dIppMode
  {
    /// <summary>
    /// Absolute calculation.
    /// </summary>
    Abs,
    /// <summary>
    /// Square calculation.
    /// </summary>
    Sqr,
    /// <summary>
    /// Square root calculation.
    /// </summary>
    Sqrt,
    /// <summary>
    /// Ln (natural logarithm) calculation.
    /// </summary>
    Ln,
    /// <summary>
    /// Exp (natural exponential function) calculation.
    /// </summary>
    Exp,
    /// <summary>
    /// Signed left or right bit shift within each pixel.
    /// </summary>
    Shift,
    // with support for variable scale factor.
    /// <summary>
    /// Transpose calculation.
    /// </summary>
    Transpose,
  }
	/// <summary>
	/// The IPPIMProgram class for Functional 2D inplace functions.
	/// </summary>
	public enum FunctionalInplace2dIppMode
  {
    /// <summary>
    /// Absolute calculation.
    /// </summary>
    Abs,
    /// <summary>
    /// Square calculation.
    /// </summary>
    Sqr,
    /// <summary>
    /// Square root calculation.
    /// </summary>
    Sqrt,
    /// <summary>
    /// Ln (natural logarithm) calculation.
    /// </summary>
    Ln,
    /// <summary>
    /// Exp (natural exponential function) calculation.
    /// </summary>
    Exp,
    /// <summary>
    /// Signed left or right bit shift within each pixel.
    /// </summary>
    Shift,
    // with support for variable scale factor.
    /// <summary>
    /// Transpose calculation.
    /// </summary>
    Transpose,
  }
	/// <summary>
	/// The IPPIMProgram class for Lgical 2D functions.
	/// </summary>
	public enum Logical2dIppMode
  {
    /// <summary>
    /// And operation.
    /// </summary>
    And,
    /// <summary>
    /// Or operation.
    /// </summary>
    Or,
    /// <summary>
    /// Xor operation.
    /// </summary>
    Xor,
  }
	/// <summary>
	/// The IPPIMProgram class for LgicalConstant 2D functions.
	/// </summary>
	public enum LogicalConstant2dIppMode
  {
    /// <summary>
    /// And operation.
    /// </summary>
    And,
    /// <summary>
    /// Or operation.
    /// </summary>
    Or,
    /// <summary>
    /// Xor operation.
    /// </summary>
    Xor,
  }
	/// <summary>
	/// The IPPIMPrgram fro LogicalConstantInplace 2D functions .
	/// </summary>
	public enum LogicalConstantInplace2dIppMode
  {
    /// <summary>
    /// And operation.
    /// </summary>
    And,
    /// <summary>
    /// Or operation.
    /// </summary>
    Or,
    /// <summary>
    /// Xor operation.
    /// </summary>
    Xor,
    /// <summary>
    /// Inverts each bit within each pixel.
    /// </summary>
    Not,
  }
	/// <summary>
	/// The IPPIMProgram class for LgicalInplace 2D functions.
	/// </summary>
	public enum LogicalInplace2dIppMode
  {
    /// <summary>
    /// And operation.
    /// </summary>
    And,
    /// <summary>
    /// Or operation.
    /// </summary>
    Or,
    /// <summary>
    /// Xor operation.
    /// </summary>
    Xor,
    /// <summary>
    /// Inverts each bit within each pixel.
    /// </summary>
    Not,
  }
	/// <summary>
	/// The IPPIMProgram class for MorphologicalOperation 2D functions.
	/// </summary>
	public enum MorphologicalOperationMode
  {
    /// <summary>
    /// Perform erode with a 3 x 3 mask.
    /// </summary>
    Erode3x3 = 1,
    /// <summary>
    /// Perform dilate with a 3 x 3 mask.
    /// </summary>
    Dilate3x3 = 2,
    /// <summary>
    /// Perform one time erode.
    /// </summary>
    Erode = 3,
    /// <summary>
    /// Perform one time dilate.
    /// </summary>
    Dilate = 4,

    /// <summary>
    /// Each in-place member is a base number plus 256, the IsInplace value. Erode3x3Inplace is 100
    /// + 256 = 356, and 356 &amp; 256 = 256 marks it as in-place, while Erode3x3 is 1 and 1 &amp;
    /// 256 = 0. Removing the bit leaves 100, not Erode3x3's 1. The two forms differ by 355 (356 -
    /// 1), and this holds for all four pairs.
    /// </summary>
    Erode3x3Inplace = 100 + 256,
    /// <summary>
    /// Dilate3x3Inplace is 101 + 256 = 357; the in-place base numbers 100 to 103 follow the same
    /// order as the normal members 1 to 4.
    /// </summary>
    Dilate3x3Inplace = 101 + 256,
    /// <summary>
    /// ErodeInplace is 102 + 256 = 358, the in-place counterpart of Erode at 3.
    /// </summary>
    ErodeInplace = 102 + 256,
    /// <summary>
    /// DilateInplace is 103 + 256 = 359, the in-place counterpart of Dilate at 4.
    /// </summary>
    DilateInplace = 103 + 256,

    /// <summary>
    /// IsInplace is the 256 bit itself, kept as a member so a mode can be tested with &amp;
    /// IsInplace; as a mode on its own it names no operation. No member is 0, so a default
    /// MorphologicalOperationMode names none of the operations.
    /// </summary>
    IsInplace = 256,
  }
  /// <summary>
  /// The IPPIMProgram class for DistanceTransformSize 2D functions for border internal type only.
  /// </summary>
  public enum DistanceTransformMode
  {
    /// <summary>
    /// Distances are calculated using "NORM_INF" norm.
    /// </summary>
    NormInf,
    /// <summary>
    /// Distances are calculated using "NORM_L1" norm.
    /// </summary>
    NormL1,
    /// <summary>
    /// Distances are calculated using Euclidian norm.
    /// </summary>
    NormEuclidean = 3,
    /// <summary>
    /// Distances are calculated using true Euclidean norm.
    /// </summary>
    NormL2 = 2,
  }

  /// <summary>
	/// The IPPIMProgram class for DistanceTransformSize 2D functions.
	/// </summary>
	public enum DistanceTransformSize
  {
    /// <summary>
    /// 3 * 3 matrix.
    /// </summary>
    Size3x3,
    /// <summary>
    /// 5 * 5 matrix.
    /// </summary>
    Size5x5
  }

  /// <summary>
	/// Defines SpecialFilterSizes for rank filter functions.
	/// </summary>
	public enum SpecialFilterSize
  {
    /// <summary>
    /// 3 x 3 matrix with center mask.
    /// </summary>
    Size3x3,
    /// <summary>
    /// 5 x 5 matrix with center mask - removes the corner points.
    /// </summary>
    Size5x5,
  }
}
