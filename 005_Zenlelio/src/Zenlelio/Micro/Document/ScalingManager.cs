using System;
using Zenlelio.Micro.Diagnostics;
using CyriTix;
using System.IO;

namespace Zenlelio.Micro.Document
{
	/// <summary>
	/// Provides scaling features and inherited classes add device specific features.
	/// </summary>
	public class ScalingManager : BindableObject
	{
		private static readonly ILog2 log = Log4NetWrapper.GetLogger(typeof(ScalingManager));
		/// <summary>
		/// Gets or sets the instance.
		/// </summary>
		/// <remarks>
		/// The instance is protected because inherited classes like the OpticalScalingManager may have their own attributes.
		/// </remarks>
		protected static ScalingManager instance;
		/// <summary>
		/// This stays Micrometers until Initialize finds a stored unit.
		/// </summary>
		private ScalingMeasuredUnit defaultMeasuredUnit = ScalingMeasuredUnit.Micrometers;
		private Scaling activeScaling;
		private ScalingType activeScalingType;
		private bool automaticScaling = true;
		private bool isRequiredHardwareConfigured;
		private string scalingPath;

		/// <summary>
		/// Gets the ScalingManager.Instance to work with.
		/// </summary>
		/// <value>
		/// The instance.
		/// </value>
		public static ScalingManager Instance
		{
			// The instance is created lazily and without a lock. A derived manager can assign the
			// protected field before first use, and Instance then returns it.
			get
			{
				if (instance == null)
				{
					instance = new ScalingManager();
				}

				return instance;
			}
		}

		/// <summary>
		/// Gets or sets the default measured unit.
		/// </summary>
		/// <value>
		/// The default measured unit.
		/// </value>
		public ScalingMeasuredUnit DefaultMeasuredUnit
		{
			get
			{
				return this.defaultMeasuredUnit;
			}

			set
			{
				if (this.defaultMeasuredUnit != value)
				{
					this.defaultMeasuredUnit = value;
					// The new unit is stored in the settings before listeners are notified.
					// Setting the same unit again neither stores nor notifies.
					InitializationSettings.Instance.SetValue("Scaling", "DefaultScalingMeasuredUnit", value.ToString());
					OnPropertyChanged(nameof(DefaultMeasuredUnit));
				}
			}
		}

		/// <summary>
		/// Gets or sets the scaling path.
		/// </summary>
		/// <value>
		/// The scaling path.
		/// </value>
		public string ScalingPath
		{
			get
			{
				if (this.scalingPath == null)
				{
					// This is built only when no path is set. Initialize always overwrites it,
					// which discards any path set earlier through this property.
					this.scalingPath = Path.Combine(ApplicationEnvironment.Instance.GetFolderPath(SpecialFolder.UserDocuments), ScalingCollection.SubFolder);
				}

				return this.scalingPath;
			}

			set
			{
				this.scalingPath = value;
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether [automatic scaling].
		/// </summary>
		/// <value>
		/// <c>true</c> if [automatic scaling]; otherwise, <c>false</c>.
		/// </value>
		public bool AutomaticScaling
		{
			get
			{
				return this.automaticScaling;
			}

			set
			{
				if (this.automaticScaling != value)
				{
					this.automaticScaling = value;
					OnPropertyChanged(nameof(AutomaticScaling));
				}
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether [is required hardware configured].
		/// </summary>
		/// <value>
		/// <c>true</c> if [is required hardware configured]; otherwise, <c>false</c>.
		/// </value>
		public bool IsRequiredHardwareConfigured
		{
			get
			{
				return this.isRequiredHardwareConfigured;
			}

			set
			{
				this.isRequiredHardwareConfigured = value;
			}
		}

		/// <summary>
		/// Gets or sets the active scaling.
		/// </summary>
		/// <returns>The active scaling.</returns>
		public Scaling ActiveScaling
		{
			get
			{
				if (this.activeScaling == null)
				{
					// The first read picks a scaling and may also change ActiveScalingType.
					SetActiveScaling();
				}

				return this.activeScaling;
			}

			set
			{
				if (this.activeScaling != value)
				{
					this.activeScaling = value;
					OnPropertyChanged(nameof(ActiveScaling));
				}
			}
		}

		/// <summary>
		/// Gets or sets the type of the active scaling.
		/// </summary>
		/// <value>
		/// The type of the active scaling.
		/// </value>
		public ScalingType ActiveScalingType
		{
			get
			{
				return this.activeScalingType;
			}

			set
			{
				this.activeScalingType = value;
			}
		}

		/// <summary>
		/// Gets the scalings.
		/// </summary>
		public static ScalingCollection Scalings
		{
			get
			{
				// This returns null when the category holds something other than a
				// ScalingCollection.
				return ApplicationDocumentManager.Instance.Categories["Scaling"] as ScalingCollection;
			}
		}

		/// <summary>
		/// Sets the default measured unit to passed scaling. Does not save the scaling.
		/// </summary>
		/// <param name="scaling">The scaling.</param>
		public static void SetDefaultMeasuredUnitToScaling(Scaling scaling)
		{
			// Each axis that holds a DistanceUnitItem is replaced by a new item of the same length
			// in the default unit. For example, 0.5 µm becomes FromMillimeters(0.0005) with the
			// format "mm". Axes of other item types are left as they are, and the scaling is not
			// saved.
			switch (Instance.defaultMeasuredUnit)
			{
				case ScalingMeasuredUnit.Meters:
					if (scaling["X"] is DistanceUnitItem)
					{
						scaling["X"] = DistanceUnitItem.FromMeters(((DistanceUnitItem)scaling["X"]).TotalMeters);
						scaling["X"].DefaultUnitFormat = "m";
					}
					if (scaling["Y"] is DistanceUnitItem)
					{
						scaling["Y"] = DistanceUnitItem.FromMeters(((DistanceUnitItem)scaling["Y"]).TotalMeters);
						scaling["Y"].DefaultUnitFormat = "m";
					}
					if (scaling["Z"] is DistanceUnitItem)
					{
						scaling["Z"] = DistanceUnitItem.FromMeters(((DistanceUnitItem)scaling["Z"]).TotalMeters);
						scaling["Z"].DefaultUnitFormat = "m";
					}

					break;
				case ScalingMeasuredUnit.Centimeters:
					if (scaling["X"] is DistanceUnitItem)
					{
						scaling["X"] = DistanceUnitItem.FromCentimeters(((DistanceUnitItem)scaling["X"]).TotalCentimeters);
						scaling["X"].DefaultUnitFormat = "cm";
					}
					if (scaling["Y"] is DistanceUnitItem)
					{
						scaling["Y"] = DistanceUnitItem.FromCentimeters(((DistanceUnitItem)scaling["Y"]).TotalCentimeters);
						scaling["Y"].DefaultUnitFormat = "cm";
					}
					if (scaling["Z"] is DistanceUnitItem)
					{
						scaling["Z"] = DistanceUnitItem.FromCentimeters(((DistanceUnitItem)scaling["Z"]).TotalCentimeters);
						scaling["Z"].DefaultUnitFormat = "cm";
					}

					break;
				case ScalingMeasuredUnit.Millimeters: if (scaling["X"] is DistanceUnitItem)
					{
						scaling["X"] = DistanceUnitItem.FromMillimeters(((DistanceUnitItem)scaling["X"]).TotalMillimeters);
						scaling["X"].DefaultUnitFormat = "mm";
					}
					if (scaling["Y"] is DistanceUnitItem)
					{
						scaling["Y"] = DistanceUnitItem.FromMillimeters(((DistanceUnitItem)scaling["Y"]).TotalMillimeters);
						scaling["Y"].DefaultUnitFormat = "mm";
					}
					if (scaling["Z"] is DistanceUnitItem)
					{
						scaling["Z"] = DistanceUnitItem.FromMillimeters(((DistanceUnitItem)scaling["Z"]).TotalMillimeters);
						scaling["Z"].DefaultUnitFormat = "mm";
					}

					break;
				case ScalingMeasuredUnit.Micrometers:
					if (scaling["X"] is DistanceUnitItem)
					{
						scaling["X"] = DistanceUnitItem.FromMicrometers(((DistanceUnitItem)scaling["X"]).TotalMicrometers);
						scaling["X"].DefaultUnitFormat = "µm";
					}
					if (scaling["Y"] is DistanceUnitItem)
					{
						scaling["Y"] = DistanceUnitItem.FromMicrometers(((DistanceUnitItem)scaling["Y"]).TotalMicrometers);
						scaling["Y"].DefaultUnitFormat = "µm";
					}
					if (scaling["Z"] is DistanceUnitItem)
					{
						scaling["Z"] = DistanceUnitItem.FromMicrometers(((DistanceUnitItem)scaling["Z"]).TotalMicrometers);
						scaling["Z"].DefaultUnitFormat = "µm";
					}

					break;
				case ScalingMeasuredUnit.Nanometers:
					if (scaling["X"] is DistanceUnitItem)
					{
						scaling["X"] = DistanceUnitItem.FromNanometers(((DistanceUnitItem)scaling["X"]).TotalNanometers);
						scaling["X"].DefaultUnitFormat = "nm";
					}
					if (scaling["Y"] is DistanceUnitItem)
					{
						scaling["Y"] = DistanceUnitItem.FromNanometers(((DistanceUnitItem)scaling["Y"]).TotalNanometers);
						scaling["Y"].DefaultUnitFormat = "nm";
					}
					if (scaling["Z"] is DistanceUnitItem)
					{
						scaling["Z"] = DistanceUnitItem.FromNanometers(((DistanceUnitItem)scaling["Z"]).TotalNanometers);
						scaling["Z"].DefaultUnitFormat = "nm";
					}

					break;
				case ScalingMeasuredUnit.Inches:
					if (scaling["X"] is DistanceUnitItem)
					{
						scaling["X"] = DistanceUnitItem.FromInches(((DistanceUnitItem)scaling["X"]).TotalInches);
						scaling["X"].DefaultUnitFormat = "i";
					}
					if (scaling["Y"] is DistanceUnitItem)
					{
						scaling["Y"] = DistanceUnitItem.FromInches(((DistanceUnitItem)scaling["Y"]).TotalInches);
						scaling["Y"].DefaultUnitFormat = "i";
					}
					if (scaling["Z"] is DistanceUnitItem)
					{
						scaling["Z"] = DistanceUnitItem.FromInches(((DistanceUnitItem)scaling["Z"]).TotalInches);
						scaling["Z"].DefaultUnitFormat = "i";
					}

					break;
				case ScalingMeasuredUnit.Mils:
					if (scaling["X"] is DistanceUnitItem)
					{
						scaling["X"] = DistanceUnitItem.FromMils(((DistanceUnitItem)scaling["X"]).TotalMils);
						scaling["X"].DefaultUnitFormat = "mil";
					}
					if (scaling["Y"] is DistanceUnitItem)
					{
						scaling["Y"] = DistanceUnitItem.FromMils(((DistanceUnitItem)scaling["Y"]).TotalMils);
						scaling["Y"].DefaultUnitFormat = "mil";
					}
					if (scaling["Z"] is DistanceUnitItem)
					{
						scaling["Z"] = DistanceUnitItem.FromMils(((DistanceUnitItem)scaling["Z"]).TotalMils);
						scaling["Z"].DefaultUnitFormat = "mil";
					}

					break;
			}
		}

		/// <summary>
		/// Exports the scaling.
		/// </summary>
		/// <param name="scaling">The scaling.</param>
		/// <param name="fileName">Name of the file.</param>
		public static void ExportScaling(Scaling scaling, string fileName)
		{
			if (scaling != null)
			{
				// SaveAs is called on the clone, so anything SaveAs changes stays off the passed
				// scaling.
				Scaling scalingClone = scaling.Clone();
				scalingClone.SaveAs(fileName);
			}
		}

		/// <summary>
		/// Assigns the scaling to current document.
		/// </summary>
		/// <param name="scaling">The scaling.</param>
		public static void AssignScalingToCurrentDocument(Scaling scaling)
		{
			if (scaling != null)
			{
				var document = OpenDocumentsManager.Instance.CurrentDocument as ImageDocument;
				if (document != null)
				{
					document.Metadata.Scaling = scaling;
					document.RaisePropertyChanged("Scaling");
					document.SetModified();
				}
			}
		}

		/// <summary>
		/// Turns the passed scaling into a pixel based scaling.
		/// Process:
		/// 1. Scaling with zero items -> Pixel
		/// </summary>
		/// <param name="scaling">The scaling.</param>
		public static void SetPixelScaling(Scaling scaling)
		{
			if (scaling != null)
			{
				// A scaling with no items is what counts as a pixel scaling.
				scaling.Items.Clear();
			}
		}

		/// <summary>
		/// Called when the application is initializing.
		/// </summary>
		public void Initialize()
		{
			scalingPath = Path.Combine(ApplicationEnvironment.Instance.GetFolderPath(SpecialFolder.UserDocuments), ScalingCollection.SubFolder);
			string value = InitializationSettings.Instance.GetValue("Scaling", "DefaultScalingMeasuredUnit", string.Empty);
			if (!string.IsNullOrEmpty(value))
			{
				// Case is ignored. Text that names no unit makes Enum.Parse throw an
				// ArgumentException.
				DefaultMeasuredUnit = (ScalingMeasuredUnit)Enum.Parse(typeof(ScalingMeasuredUnit), value, true);
			}
		}

		/// <summary>
		/// Called when the active scaling should be found and set based on the scaling type enum (Measured, Theoretic).
		/// </summary>
		public void SetActiveScaling()
		{
			// The first scaling in the collection wins. If there is none, a pixel scaling in the
			// default unit is marked Theoretic.
			if (ScalingManager.Scalings != null && ScalingManager.Scalings.Count > 0)
			{
				// The property is set, so an ActiveScaling change is raised when the scaling
				// differs.
				this.ActiveScalingType = ScalingType.Measured;
				this.ActiveScaling = ScalingManager.Scalings[0];
			}
			else
			{
				Scaling scaling = new Scaling();
				SetPixelScaling(scaling);
				// The items must be cleared before the unit is applied, so only axes that remain
				// afterwards are converted.
				SetDefaultMeasuredUnitToScaling(scaling);
				this.ActiveScalingType = ScalingType.Theoretic;
				this.ActiveScaling = scaling;
			}
		}

		/// <summary>
		/// Called when an active scaling should be set based on a scaling identifier.
		/// </summary>
		/// <param name="fileName">The name of the scaling.</param>
		public void SetActiveScaling(string fileName)
		{
			// The name must match exactly, and the first match wins. With no match, the active
			// scaling and the unit stay unchanged.
			foreach (Scaling scaling in ScalingManager.Scalings)
			{
				if (scaling.Name == fileName)
				{
					this.ActiveScalingType = scaling.Type;
					this.ActiveScaling = scaling;
					// The default unit follows the X axis. An X format of "mm" sets Millimeters
					// and stores that in the settings.
					var item = this.ActiveScaling[ImageDimension.X];
					if (item != null)
					{
						Instance.DefaultMeasuredUnit = DistanceUnitItem.GetScalingMeasuredUnit(item.DefaultUnitFormat);
					}
					else
					{
						SetDefaultMeasuredUnitToScaling(this.ActiveScaling);
					}

					return;
				}
			}
		}

		/// <summary>
		/// Calculates the theoretical scaling value.
		/// </summary>
		/// <param name="scaling">The scaling.</param>
		public virtual void CalculateTheoreticalScalingValue(Scaling scaling)
		{
		}

		/// <summary>
		/// Saves the scaling.
		/// </summary>
		/// <param name="scaling">The scaling.</param>
		/// <param name="name">The name.</param>
		/// <param name="fileName">Name of the file.</param>
		/// <param name="overwriteFile">if set to <c>true</c> [overwrite file].</param>
		public void SaveScaling(Scaling scaling, string name, string fileName, bool overwriteFile)
		{

			if (scaling != null)
			{
				// The hook receives the raw arguments before the file name is worked out, and it
				// runs even when both name and file name are empty.
				SaveScalingCore(scaling, name, fileName, overwriteFile);

				if (string.IsNullOrEmpty(fileName) && string.IsNullOrEmpty(name))
				{
					return;
				}

				if (string.IsNullOrEmpty(fileName) && !string.IsNullOrEmpty(name))
				{
					// For example, the name "Cal" gives ScalingPath combined with "Cal" plus
					// Scaling.Extension.
					fileName = System.IO.Path.Combine(this.ScalingPath, name + Scaling.Extension);
				}

				// The scaling is added to the collection only when no entry has this file name;
				// otherwise only the file is written.
				if (ScalingManager.Scalings.TryFindItemByFileName(fileName) == null)
				{
					scaling.SaveAs(fileName);
					ScalingManager.Scalings.Add(scaling);
				}
				else
				{
					scaling.SaveAs(fileName);
				}

				// With automatic scaling on, the first scaling in the collection becomes active,
				// which is not necessarily the one just saved.
				if (AutomaticScaling)
				{
					SetActiveScaling();
				}
			}
		}
		/// <summary>
		/// Saves the scaling core.
		/// </summary>
		/// <param name="scaling">The scaling.</param>
		/// <param name="name">The name.</param>
		/// <param name="fileName">Name of the file.</param>
		/// <param name="overwriteFile">if set to <c>true</c> [overwrite file].</param>
		protected virtual void SaveScalingCore(Scaling scaling, string name, string fileName, bool overwriteFile)
		{
		}
		/// <summary>
		/// Deletes the scaling.
		/// </summary>
		/// <param name="scaling">The scaling.</param>
		public void DeleteScaling(DocumentBase scaling)
		{
			if (scaling != null)
			{
				// If FileName is already a rooted path, Path.Combine returns it unchanged.
				var fileName = Path.Combine(this.ScalingPath, scaling.FileName);
				this.DeleteScaling(fileName);
			}
		}

		/// <summary>
		/// Deletes the scaling.
		/// </summary>
		/// <param name="fileName">Name of the file.</param>
		public void DeleteScaling(string fileName)
		{
			// The entry is removed before the file is deleted. A file that is already missing is
			// not an error.
			var scaling = ScalingManager.Scalings.TryFindItemByFileName(fileName);
			ScalingManager.Scalings.Remove(scaling);

			if (File.Exists(fileName))
			{
				File.Delete(fileName);
			}

			if (this.AutomaticScaling)
			{
				this.SetActiveScaling();
			}
		}

		/// <summary>
		/// Renames the scaling. This method does not update the active scaling.
		/// </summary>
		/// <param name="scaling">The scaling.</param>
		/// <param name="newFileName">New name of the file.</param>
		public void RenameScaling(Scaling scaling, string newFileName)
		{
			if (scaling != null)
			{
				// The old file is deleted before the scaling is saved under the new name. With
				// automatic scaling on, SetActiveScaling runs once for each step.
				this.DeleteScaling(scaling.FileName);
				this.SaveScaling(scaling, string.Empty, newFileName, false);
			}
		}
	}
}
