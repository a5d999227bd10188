using System;

namespace Zenlelio.Micro.Analyzing.Expression
{
	/// <summary>
	/// The processor Ip variable flags enumeration.
	/// </summary>
	[Flags]
	public enum ProcessorIpVariableFlags
	{
		/// <summary>
		/// The variable long 1
		/// </summary>
		VariableLong1 = 1,

		/// <summary>
		/// The variable long 2
		/// </summary>
		VariableLong2 = 2,
		/// <summary>
		/// The variable long 3
		/// </summary>
		VariableLong3 = 4,

		/// <summary>
		/// The variable double 1
		/// </summary>
		VariableDouble1 = 8,

		/// <summary>
		/// The variable double 2
		/// </summary>
		VariableDouble2 = 16,

		/// <summary>
		/// The variable double 3
		/// </summary>
		VariableDouble3 = 32,
		/// <summary>
		/// The histogram long 1
		/// </summary>
		HistogramLong1 = 64,

		/// <summary>
		/// The histogram long 2
		/// </summary>
		HistogramLong2 = 128,
		/// <summary>
		/// The histogram long 3
		/// </summary>
		HistogramLong3 = 256,
	}

	/// <summary>
	/// Generate program ip modes.
	/// </summary>
	internal enum GenerateProgramIpMode
	{
		/// <summary>
		/// Classical switch, e.g. switch((ip.Double)opc.Operand) ...
		/// </summary>
		ClassicalSwitch = 0,

		/// <summary>
		/// Automatic conversion to the higher type.
		/// </summary>
		ImplizitConversion = 1,
	}
}
