/*
 * Groups image transformation helpers for scripts, creating the settings object and the geometric
 * transformation object on first property read and returning that same instance on later reads.
 */
using System.Runtime.InteropServices;
using CyriTix;
using Zenlelio.Micro.Scripting.ProcessingSettings;

namespace Zenlelio.Micro.Scripting.Core
{
	/// <summary>
	/// Image transformation functions
	/// </summary>
	public class Transformation : StandardOleMarshalObject
	{
		private TransformationGeometric		geometric;

		private TransformationSettings				settings = null;

		/// <summary>
		/// for Processing settings
		/// </summary>
		public TransformationSettings Settings
		{
			get
			{
				// The first read creates the settings; later reads return the same object, so
				// changes made through it persist.
				if (settings == null)
				{
					settings = new Zenlelio.Micro.Scripting.ProcessingSettings.TransformationSettings();
				}
				return settings;
			}
		}

		public TransformationGeometric Geometric
		{
			get
			{
				if (geometric == null)
				{
					geometric = new TransformationGeometric();
				}
				return geometric;
			}
		}
	}
}
