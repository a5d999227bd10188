namespace Zenlelio.Micro.Analyzing.Graphics
{
	/// <summary>
	/// The interface for region 2d decorator options
	/// </summary>
	public interface IRegion2dDecoratorOptions
	{
		/// <summary>
		/// Gets or sets a value indicating whether to draw regions filled.
		/// </summary>
		/// <value>
		///   <c>true</c> if [draw regions filled]; otherwise, <c>false</c>.
		/// </value>
		bool DrawRegionsFilled { get; set; }
	}
}
