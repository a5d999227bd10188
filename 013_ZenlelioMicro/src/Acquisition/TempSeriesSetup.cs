/*
 * Holds one setting, the temperature step of a temperature series, in a helper setup that can be
 * cloned and stored under the element name TemperatureStep. The setter calls
 * OnRoutedPropertyChanged only on a real change, and both Clone and LoadFromXmlCore assign through
 * it.
 */
using System.Windows;

using Zenlelio.Micro;
using Zenlelio.Micro.Controls;
using Zenlelio.Micro.Devices;
using CyriTix;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Acquisition
{
	/// <summary>
	/// Represents the helper setup for a temperature series.
	/// </summary>
	[HelperSetup(SetupName = "TempSeriesSetup", Context = ExperimentBlockAttribute.ContextMode.General)]
	public class TempSeriesSetup : HelperSetup
	{
		double temperatureStep;

		#region Properties

		/// <summary>
		/// Gets/sets the temperature step.
		/// </summary>
		public double TemperatureStep
		{
			get { return this.temperatureStep; }
			set
			{
					// Assigning an equal value raises no notification, for example loading 0.5
					// into a setup that already holds 0.5.
					if (value != temperatureStep)
					{
						this.temperatureStep = value;
						OnRoutedPropertyChanged("TemperatureStep", this);
					}
			}
		}
		#endregion

		
		
		/// <summary>
		/// Clones the current instance without id.
		/// </summary>
		/// <returns></returns>
		public override object Clone()
		{
			TempSeriesSetup setup = new TempSeriesSetup();
			SetClone(setup, this);

			setup.TemperatureStep = this.temperatureStep;
			return setup;
		}

		/// <summary>
		/// Loads the experiment from xml stream.
		/// </summary>
		/// <param name="st">The storage.</param>
		protected override void LoadFromXmlCore(IXStorage st)
		{
			base.LoadFromXmlCore(st);

			// The current step is passed as the default, so a document without this element keeps
			// the existing value.
			TemperatureStep = st.GetElementValue("TemperatureStep", this.temperatureStep);
		}

		/// <summary>
		/// Saves the experiment to xml stream.
		/// </summary>
		/// <param name="st">The storage.</param>
		protected override void SaveToXmlCore(IXStorage st)
		{
			base.SaveToXmlCore(st);

			st.SetElementValue("TemperatureStep", this.temperatureStep);
		}
	}
}
