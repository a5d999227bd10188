/*
 * Holds three numeric settings for a temperature ramp, Rate, Limit and HoldTime, in a helper setup
 * that can be cloned and written to or read from IXStorage. Each setter calls
 * OnRoutedPropertyChanged only when the value really changes. Clone, LoadFromXmlCore and
 * SaveToXmlCore all use the same three element names, so a saved setup loads back with equal
 * values.
 */
#region Using directives

using System.Windows;

using Zenlelio.Micro;
using Zenlelio.Micro.Controls;
using Zenlelio.Micro.Devices;
using CyriTix;
using Zenlelio.Micro.Reflection;

#endregion

namespace Zenlelio.Micro.Acquisition
{
	/// <summary>
	/// Represents the helper setup for a temperature ramp.
	/// </summary>
	[HelperSetup(SetupName = "LinkamRampSetup", Context = ExperimentBlockAttribute.ContextMode.General)]
	public class LinkamRampSetup : HelperSetup
	{
		#region Properties

		double rate;
		/// <summary>
		/// Gets/sets the ramp rate.
		/// </summary>
		public double Rate
		{
			get { return rate; }
			set
			{
				// The test uses double inequality, so assigning the same value again raises no
				// notification. NaN always counts as changed, because NaN != NaN.
				if (value != rate)
				{
					rate = value;
					OnRoutedPropertyChanged("Rate", this);
				}
			}
		}
		
		double limit;
		/// <summary>
		/// Gets/sets the ramp limit.
		/// </summary>
		public double Limit
		{
			get { return limit; }
			set
			{
				if (value != limit)
				{
					limit = value;
					OnRoutedPropertyChanged("Limit", this);
				}
			}
		}

		double holdTime;
		/// <summary>
		/// Gets/sets the hold time at high temperature.
		/// </summary>
		public double HoldTime
		{
			get { return this.holdTime; }
			set
			{
					if (value != holdTime)
					{
						this.holdTime = value;
						OnRoutedPropertyChanged("HoldTime", this);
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
			LinkamRampSetup setup = new LinkamRampSetup();
			// The values are copied through the public setters after SetClone, so the new instance
			// raises a notification for each value that differs from its initial 0.
			SetClone(setup, this);

			setup.Rate = this.rate;
			setup.Limit = this.limit;
			setup.HoldTime = this.holdTime;
			return setup;
		}

		/// <summary>
		/// Loads the experiment from xml stream.
		/// </summary>
		/// <param name="st">The storage.</param>
		protected override void LoadFromXmlCore(IXStorage st)
		{
			base.LoadFromXmlCore(st);

			// Each read passes the current value as the default, and the setter notifies only for
			// values that differ.
			Rate = st.GetElementValue("Rate", this.rate);
			Limit = st.GetElementValue("Limit", this.limit);
			HoldTime = st.GetElementValue("HoldTime", this.holdTime);
		}

		/// <summary>
		/// Saves the experiment to xml stream.
		/// </summary>
		/// <param name="st">The storage.</param>
		protected override void SaveToXmlCore(IXStorage st)
		{
			base.SaveToXmlCore(st);

			st.SetElementValue("Rate", this.rate);
			st.SetElementValue("Limit", this.limit);
			st.SetElementValue("HoldTime", this.holdTime);
		}

	}
}
