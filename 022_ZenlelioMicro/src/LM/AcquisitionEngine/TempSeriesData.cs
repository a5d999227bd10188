/*
 * Declares TempSeriesData, a sealed TempSeriesSetup subclass that adds nothing but an empty public
 * constructor, tagged with HelperSetup under the name TempSeriesSetup and ContextMode.Begin.
 */
using Zenlelio.Micro.Acquisition;
using Zenlelio.Micro.AcquisitionEngine;
using Zenlelio.Micro.Hardware;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Components.RTServer;

namespace Zenlelio.Micro.LM.AcquisitionEngine
{
	[HelperSetup("TempSeriesSetup", ExperimentBlockAttribute.ContextMode.Begin)]
	public sealed class TempSeriesData : TempSeriesSetup
	{
		public TempSeriesData()
		{
		}

	}

}
