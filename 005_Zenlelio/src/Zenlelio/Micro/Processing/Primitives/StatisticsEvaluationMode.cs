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
		Absolute,
		// Names that callers of another version use: they act as the default
		AllOneChannel,
		Auto,
		ConsiderAllCoordinates,
		Intensity,
		MagnitudePhase,
		Serial,
		// A camera frame's statistics, per colour component (as ComponentWise).
		Camera,
	}
}
