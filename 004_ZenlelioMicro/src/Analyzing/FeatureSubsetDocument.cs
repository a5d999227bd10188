/*
 * Stores the valid-feature and available-feature strings of a measurement feature subset and saves
 * them as two attributes of an XML file with the .czmss extension. When empty, both strings fall
 * back to the FeatureManager singleton. Setting the valid string pushes it back into that
 * singleton, so opening a document changes the manager's valid features.
 */
using Zenlelio.Micro.Document;
using System;
using System.IO;

namespace Zenlelio.Micro.Analyzing
{
	public class FeatureSubsetDocument : DocumentBase, IXPersistable
	{
		public static readonly string Extension = ".czmss"; // CZMss = Micro Zenlelio Measure Subset

		public FeatureSubsetDocument() : base("FeatureSubsetDocument") { }

		// Properties

		string validFeaturesString = null;
		public string ValidFeaturesString
		{
			get
			{
				if (string.IsNullOrEmpty(this.validFeaturesString))
				{
					// The manager's string is cached on first read. A null or empty field is
					// refilled on every read, so after an empty string is assigned, the next read
					// takes the manager's value again.
					this.validFeaturesString = FeatureManager.Instance.ValidFeaturesString;
				}

				return this.validFeaturesString;
			}

			set
			{
				if (this.validFeaturesString != value)
				{
					this.validFeaturesString = value;
					// Only the valid string goes to FeatureManager; the available string below
					// stays local to this document.
					FeatureManager.Instance.UpdateValidFeaturesFromString(value);
				}
			}
		}

		string availableFeaturesString = null;
		public string AvailableFeturesString
		{
			get
			{
				if (string.IsNullOrEmpty(this.availableFeaturesString))
				{
					this.availableFeaturesString = FeatureManager.Instance.AvailableFeaturesString;
				}

				return this.availableFeaturesString;
			}

			set
			{
				if (this.availableFeaturesString != value)
				{
					this.availableFeaturesString = value;
				}
			}
		}



		// Methdods

		public void LoadFromXml(IXStorage st)
		{
			// Each default is the current getter value, so a missing attribute leaves the string
			// as it is, and the setter's equality check then skips the manager update.
			this.ValidFeaturesString = st.GetAttributeValue("ValidFeaturesString", this.ValidFeaturesString);
			this.AvailableFeturesString = st.GetAttributeValue("AvailableFeturesString", this.AvailableFeturesString);
		}


		public void SaveToXml(IXStorage st)
		{
			st.SetAttributeValue("ValidFeaturesString", this.ValidFeaturesString);
			st.SetAttributeValue("AvailableFeturesString", this.AvailableFeturesString);
		}

		protected override void SaveCore(string fileName, bool saveCopy)
		{
			this.SaveToXmlFile("FeatureSubsetDocument", fileName);
		}

		protected override void OpenCore(string fileName, bool readOnly, bool loadOnDemand)
		{
			this.LoadFromXmlFile(fileName);
		}

		protected override bool CanSaveAsCore(string fileName)
		{
			if (string.Compare(Path.GetExtension(fileName), FeatureSubsetDocument.Extension, StringComparison.OrdinalIgnoreCase) != 0)
			{
				return false;
			}

			return true;
		}
	}
}
