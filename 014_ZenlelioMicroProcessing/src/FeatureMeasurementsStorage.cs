/*
 * Holds a FeatureMeasurements dictionary as a named custom storage item and saves it to XML and
 * loads it back by handing both directions to that dictionary. The dictionary is created on first
 * access, so loading into a new instance works without any setup.
 */
using System;
using System.Linq;
using CyriTix;
using Zenlelio.Micro;

namespace Zenlelio.Micro.Processing
{
	/// <summary>
	/// FeatureMeasurementsStorage
	/// </summary>
	public class FeatureMeasurementsStorage : CustomStorageItem, IXPersistable
	{
		/// <summary>
		/// Stays null until the FeatureMeasurements getter first runs. Code in this class reaches
		/// it only through that getter.
		/// </summary>
		private FeatureMeasurements featureMeasurements;
		#region constructor
		/// <summary>
		/// Initializes a new instance of the <see cref="FeatureMeasurementsStorage"/> class.
		/// </summary>
		/// <seealso cref="CustomStorageItem(String)"/>
		public FeatureMeasurementsStorage()
			: base("FeatureMeasurementsStorage")
		{ }

		/// <summary>
		/// Initializes a new instance of the <see cref="FeatureMeasurementsStorage"/> class.
		/// </summary>
		/// <param name="name">Name of this custom storage instance.</param>
		/// <see cref="CustomStorageItem(String)"/>
		public FeatureMeasurementsStorage(string name)
			: base(name)
		{ }
		#endregion

		/// <summary>
		/// Gets or sets the FeatureMeasurement.
		/// </summary>
		public FeatureMeasurements FeatureMeasurements
		{
			get
			{
				// The getter creates the dictionary lazily and never returns null, so callers can
				// add features without checking first.
				if (this.featureMeasurements == null)
				{
					this.featureMeasurements = new FeatureMeasurements();
				}
				return this.featureMeasurements;
			}
		}

		#region IXPersistable Members

		/// <summary>
		/// Loads from XML.
		/// </summary>
		/// <param name="st">The st.</param>
		public void LoadFromXml(IXStorage st)
		{
			// Loads through the property so there is a dictionary to fill. Entries it already
			// holds receive the loaded values; they are not cleared first.
			this.FeatureMeasurements.LoadFromXml(st);
		}

		/// <summary>
		/// Saves to XML.
		/// </summary>
		/// <param name="st">The st.</param>
		public void SaveToXml(IXStorage st)
		{
			// Saving also goes through the property, so an instance that was never filled writes
			// an empty dictionary, which adds no elements.
			this.FeatureMeasurements.SaveToXml(st);
		}

		#endregion
	}
}
