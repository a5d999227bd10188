/*
 * The groups of the measurement features, as the Feature attributes of the measurement classes,
 * the feature infos and the feature filters name them. None is 0, so an unset group reads as None.
 */
namespace Zenlelio.Micro.Analyzing
{
	/// <summary>
	/// The groups of the measurement features.
	/// </summary>
	public enum FeatureGroup
	{
		None = 0,
		User,
		Standard,
		Image,
		Region,
		Measure,
		Morphology,
		Shape,
		Size,
		Feret,
		Features2d,
		ResultDefinition,
		Geometric,
		Geometric1,
		PointGeometric,
		RegionsGeometric,
		RegionsMeasurements,
		Measurement,
		Coorfeature,
		Coordinatefeature,
		Distancefeature,
		Distancesfeature,
		Anglefeature,
		Interactive,
		Draw,
		Unknown,
		// The categories of the graphic elements (Zenlelio.Micro.Graphics.FeatureGroup), which the
		// element infos take over by name
		Region1d,
		Region2d,
		Region3d,
		Line,
		Lines,
		Point,
		Points,
		Angle,
		Regions2d,
	}
}
