/*
 * Option enumerations for image operations: value-range normalization, structure element shapes,
 * IIR filter kinds, Marr contour output and thinning algorithms. Only NormalizeModes carries
 * LocalizedDescription resource keys, and the other enums give explicit values that match their
 * declaration order.
 */
using Zenlelio.Micro.Reflection;
namespace Zenlelio.Micro.Analyzing.Apl
{
	/// <summary>
	/// The members have no explicit values, so the // 0 to // 4 comments record the implicit
	/// numbers: Clip 0, Auto 1, Wrap 2, ShiftClip 3 and Absolute 4. Reordering the members changes
	/// these numbers and leaves those comments out of step. Clip and ShiftClip clamp values outside
	/// the range to the limits, while Wrap wraps them around.
	/// </summary>
	public enum NormalizeModes
	{
		// 0
		/// <summary>
		/// Linearly transform the value range into the given range, values outside will be set to minimum or maximum.
		/// </summary>
		///
		[LocalizedDescription("EnumAplNormalizeModesClip", typeof(ProcessingResources))]
		Clip,

		// 1
		/// <summary>
		/// Automatic linearly transform the value range into the given range, values outside will be set to minimum or maximum.
		/// </summary>
		///
		[LocalizedDescription("EnumAplNormalizeModesAuto", typeof(ProcessingResources))]
		Auto,

		// 2
		/// <summary>
		/// Linearly transform the value range into the given range, values outside will be wrapped around.
		/// </summary>
		///
		[LocalizedDescription("EnumAplNormalizeModesWrap", typeof(ProcessingResources))]
		Wrap,

		// 3
		/// <summary>
		/// Shifts and linearly transform the value range into the given range, values outside will be set to minimum or maximum.
		/// </summary>
		///
		[LocalizedDescription("EnumAplNormalizeModesShiftClip", typeof(ProcessingResources))]
		ShiftClip,

		// 4
		/// <summary>
		/// Take absolute values of input and then linearly transform the value range into the given range.
		/// </summary>
		///
		[LocalizedDescription("EnumAplNormalizeModesAbsolute", typeof(ProcessingResources))]
		Absolute,
		// Named by the slide scanner's tissue detection (another version); acts as Clip
		Logarithmic,
	}

	/// <summary>
	/// The structure element types enumeration.
	/// </summary>
	public enum StructureElementTypes
	{
		/// <summary>
		/// The structure element is horizontal
		/// </summary>
		Horizontal = 0,

		/// <summary>
		/// The structure element is diagonal 45
		/// </summary>
		Diagonal45 = 1,

		/// <summary>
		/// The structure element is vertical
		/// </summary>
		Vertical = 2,

		/// <summary>
		/// The structure element is diagonal 135
		/// </summary>
		Diagonal135 = 3,

		/// <summary>
		/// The structure element is cross
		/// </summary>
		Cross = 4,

		/// <summary>
		/// The structure element is square
		/// </summary>
		Square = 5,

		/// <summary>
		/// The structure element is octagon
		/// </summary>
		Octagon = 6
	}

	/// <summary>
	/// The iir filter types enumeration.
	/// </summary>
	public enum IirFilterTypes
	{
		/// <summary>
		/// Smooth order 1
		/// </summary>
		SmoothOrder1 = 0,

		/// <summary>
		/// Smooth order 2
		/// </summary>
		SmoothOrder2 = 1,

		/// <summary>
		/// Laplace of gauss
		/// </summary>
		LaplaceOfGauss = 2
	}

	/// <summary>
	/// The marr contour modes enumeration.
	/// </summary>
	public enum MarrContourModes
	{
		/// <summary>
		/// Edges
		/// </summary>
		Edges = 0,

		/// <summary>
		/// Regions
		/// </summary>
		Regions = 1
	}

	/// <summary>
	/// The thinning types enumeration.
	/// </summary>
	public enum ThinningTypes
	{
		/// <summary>
		/// Arcelli
		/// </summary>
		Arcelli = 0,

		/// <summary>
		/// Levialdi
		/// </summary>
		Levialdi = 1,
		// Named by the slide scanner's tissue detection (another version); thins as Arcelli
		ThinningShort = 2
	}
}
