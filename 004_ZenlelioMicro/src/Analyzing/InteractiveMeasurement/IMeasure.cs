/*
 * Contracts for interactive measurement. IMeasure measures through an image accessor, either
 * alone, under a display setting, or for a selected feature set whose results go into a list the
 * caller supplies. IMeasurementTextUpdate puts a list of results as text onto a graphic element.
 */
using CyriTix;
using System.Collections.Generic;
using CyriTix.View;
using System.ComponentModel;
using Zenlelio.Micro.Graphics;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Analyzing.InteractiveMeasurement
{
  /// <summary>
  /// The Measure interface provides the basic capabilities needed by the measure object.
  /// </summary>
	[EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
	public interface IMeasure
	{
    /// <summary>
    /// Measure the pixel accessor by interactive measurements.
    /// </summary>
    void Measure(ImageAccessor imageAccessor);
    /// <summary>
    /// Measure the pixel accessor by interactive measurements, based on the given display setting.
    /// </summary>
    void Measure(ImageAccessor imageAccessor, DisplaySetting displaySetting);

    /// <summary>
    /// Measure the pixel accessor by interactive measurements, based on the given features and than add an result object to the given list.
    /// </summary>
    void Measure(ImageAccessor imageAccessor, MeasurementFeatureInfoCollection selectedFeatureInfos, IList<MeasureResult> measurements);

		/// <summary>
		/// Measure interface without the StateChanged notification for graphic proper. <br/>
		/// Suppose that the MeasureResult uses this interface will notify the change.
		/// </summary>
		/// <param name="imageAccessor"></param>
		/// <param name="displaySetting"></param>
		void MeasureWithoutNotification(ImageAccessor imageAccessor, DisplaySetting displaySetting);
	}

	public interface IMeasurementTextUpdate
	{
		/// <summary>
		/// Takes the target element, the results to show and an isChangeNotified flag. The
		/// MeasureResult list is the same type that the feature-based Measure overload fills, so
		/// that output can be passed straight here.
		/// </summary>
		void SetMeasurementsText(GraphicElement element, IList<MeasureResult> measurements, bool isChangeNotified);
	}
}
