using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Processing.Primitives
{
	[ScriptingAPI]
	public enum StatisticsEvaluationMode {
		/// <summary>
		/// ComponentWise evaluates each channel separately, while Absolute evaluates a single
		/// combined value.
		/// </summary>
		ComponentWise,
		Absolute
	}
}
