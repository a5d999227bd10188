using Zenlelio.Micro.Analyzing.Regions;

namespace Zenlelio.Micro.Analyzing.Measurement
{
	/// <summary>
	/// Interface for generic measurement writer.
	/// </summary>
	interface IFeaturesWriter
	{
    /// <summary>
    /// Adds a table writer, result in one result for RegionClass
    /// </summary>
    IFeatureWriter AddTableWriter(RegionClass rc);
	}
}
