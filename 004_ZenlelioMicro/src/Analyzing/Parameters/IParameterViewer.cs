/*
 * Parameter view contract: pixel type, histogram updates, automatic threshold, an external maximum
 * value, activation and pixel-click handling.
 */
using Zenlelio.Micro.Analyzing.Regions;
using CyriTix;
using CyriTix.Primitives;


namespace Zenlelio.Micro.Analyzing.Parameters
{
	public interface IParameterViewer
	{
		PixelType PixelType { get; set; }

		void UpdateHistogram(ChannelHistogram histo);

		void ApplyAutoThreshold();
		void SetMaxValueExt(double value);

		void Activate();
		void Deactivate();
		void PixelClicked();
	}
}
