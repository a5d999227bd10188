/*
 * Writes measurement values by column index for the current RegionInstance, with NextRow advancing
 * to a new row and Close ending output.
 */
using Zenlelio.Micro.Analyzing.Regions;

namespace Zenlelio.Micro.Analyzing.Measurement
{
  /// <summary>
	/// Defines required capabilities for saving measurement results.
	/// </summary>
	public interface IFeatureWriter
  {
    /// <summary>
    /// Gets or sets the Region2DInstance, for which quantitative data should be written.
    /// </summary>
    Region2dInstance RegionInstance
    {
      get;
      set;
    }

    /// <summary>
    /// Writes a value into the given column.
    /// </summary>
    void Write(int icolumn, object val);

    /// <summary>
    /// Adds a new row to the file, but it is not important writing the row number.
    /// </summary>
    void NextRow();

    /// <summary>
    /// Close returns nothing, so a failure to finish writing can only surface as an exception.
    /// </summary>
    void Close();
  }
}
