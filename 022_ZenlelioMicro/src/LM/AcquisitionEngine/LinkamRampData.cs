/*
 * Declares LinkamRampData, a sealed LinkamRampSetup subclass with only an empty public
 * constructor, tagged with HelperSetup under the name LinkamRampSetup and ContextMode.Begin.
 */
using Zenlelio.Micro.Acquisition;
using Zenlelio.Micro.AcquisitionEngine;
using Zenlelio.Micro.Hardware;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.LM.AcquisitionEngine
{
	[HelperSetup("LinkamRampSetup", ExperimentBlockAttribute.ContextMode.Begin)]
	public sealed class LinkamRampData : LinkamRampSetup
	{
		public LinkamRampData()
		{
		}
	}
}
