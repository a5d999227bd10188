/*
 * Maps feature names to value collections and saves each feature as its own "FeatureMeasurements"
 * XML element, with the name in a "FeatureName" attribute. Loading reads those elements back into
 * the same dictionary entries.
 */
using System.Collections.Generic;
using System.Linq;

namespace Zenlelio.Micro.Processing
{
	/// <summary>
	/// FeatureMeasurements
	/// </summary>
	public class FeatureMeasurements : Dictionary<string, ValuesCollection>, IXPersistable
	{
		#region IXPersistable Members
		/// <summary>
		/// Loads from XML.
		/// </summary>
		/// <param name="st">The st.</param>
		public void LoadFromXml(IXStorage st)
		{
			IXStorage[] featureStorages = st.GetElements("FeatureMeasurements");
			if (featureStorages != null)
			{
				foreach (IXStorage featureStorage in featureStorages)
				{
					// Elements with no name or an empty name are skipped, because an empty key
					// could not be saved back in a useful form.
					string name = featureStorage.GetAttributeValue("FeatureName", null);
					if (!string.IsNullOrEmpty(name))
					{
						// An existing entry is reused rather than replaced. Two elements with the
						// same name therefore both load into one collection.
						if (!this.ContainsKey(name))
						{
							this[name] = new ValuesCollection();
						}
						this[name].LoadFromXml(featureStorage);
					}
				}
			}
		}

		/// <summary>
		/// Saves to XML.
		/// </summary>
		/// <param name="st">The st.</param>
		public void SaveToXml(IXStorage st)
		{
			foreach (var featureName in this.Keys)
			{
				// One child element is added per key, in dictionary enumeration order. An empty
				// dictionary writes nothing.
				IXStorage featureStorage = st.AddElement("FeatureMeasurements");
				featureStorage.SetAttributeValue("FeatureName", featureName);
				this[featureName].SaveToXml(featureStorage);
			}
		}
		#endregion
	}
}
