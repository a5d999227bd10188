/*
 * Runs an image import as a processing function. ExecuteCore picks an importer for the mode in
 * Settings, forwards its progress to the function, and imports into the Output document. Automatic
 * and sequential modes create an importer; interactive mode creates none, so executing in that
 * mode imports nothing. Settings are stored in a nested Settings element, read from the Controller
 * at save time when one is attached, and always loaded back as ImageImporterSettings.
 * ImportFunctionBase makes such functions output-only, with a single output image.
 */
using System;
using System.ComponentModel;
using CyriTix;
using CyriTix.Codecs;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Processing.Import
{
	/// <summary>
	/// An imageprocessingfunction alternative to the image import command in the import wizard
	/// </summary>
	[Function("ImageImport", "Imports images into a MD image")]
	public class ImageImport : ImportFunctionBase
	{
		/// <summary>
		/// Interface to import settings, the recomended class is ImageImporterSettings, but you can override it
		/// </summary>
		[FunctionProperty(FunctionPropertyCategories.Parameter)]
		public IImageImporterSettings Settings { get; set; }

		/// <summary>
		/// Interface to interactive import controller
		/// </summary>
		public IImageImportController Controller { get; set; }

		protected override void ExecuteCore()
		{
			IImageImporter importer = null;

			// An unknown mode throws ArgumentOutOfRangeException before any import starts.
			switch (Settings.ImportMode)
			{
				case ImageImportMode.Automatic:
					importer = new AutomaticImageImporter(Settings as ImageImporterSettings);
					break;
				case ImageImportMode.Sequential:
					importer = new SequentialImageImporter(Settings as ImageImporterSettings);
					break;
				case ImageImportMode.Interactive:
					break;
				default:
					throw new ArgumentOutOfRangeException("Settings.ImportMode");
			}

			if (importer != null)
			{
				// The handler is attached only for the duration of this import, so it reacts only
				// to this importer's progress.
				importer.ProgressChanged += new EventHandler<ProgressChangedEventArgs>(Importer_ProgressChanged);
				importer.CheckConsistency(3);
				importer.Import(Output as ImageDocument, 3);
				importer.ProgressChanged -= new EventHandler<ProgressChangedEventArgs>(Importer_ProgressChanged);
			}
		}

		protected override void SaveToXmlCore(IXStorage storage)
		{
			// A controller's current settings replace Settings before saving, so the saved
			// settings are the controller's rather than the last assigned ones.
			if (this.Controller != null)
				this.Settings = this.Controller.GetCurrentSettings();
			if (this.Settings != null)
			{
				IXStorage settingsContainer = storage.AddElement("Settings");
				this.Settings.SaveToXml(settingsContainer);
			}
		}

		protected override void LoadFromXmlCore(IXStorage storage)
		{
			IXStorage settingsContainer = storage.GetElement("Settings");
			if (settingsContainer != null)
			{
				// Always creates ImageImporterSettings, whatever type was saved. With no Settings
				// element, the existing Settings stay as they are.
				Settings = new ImageImporterSettings();
				settingsContainer.LoadElementData(Settings);
			}
		}

		private void Importer_ProgressChanged(object sender, ProgressChangedEventArgs e)
		{
			this.ProgressPercentage = e.ProgressPercentage;
			IImageImporter importer = sender as IImageImporter;
			// Cancellation is passed on only inside a progress report, so the importer sees a
			// cancellation request only at its next report.
			if (importer != null && this.ExecuteSite != null)
				importer.CancellationPending = this.ExecuteSite.CancellationPending;
		}
	}


	/// <summary>
	/// Common base class for image import functions
	/// </summary>
	public abstract class ImportFunctionBase : ImageProcessingFunction
	{
		/// <summary>
		/// Creates a new instance of the ImportFunctionBase class
		/// </summary>
		protected ImportFunctionBase()
		{
			// Import functions take no input images, produce a new output rather than modifying in
			// place, and do not process ROIs.
			CanProcessInplace = false;
			HasInput = false;
			CanRoiProcessing = false;
			WriteBackModifiedParameters = false;
		}

		/// <summary>
		/// Getter/setter for a single output image
		/// </summary>
		[FunctionProperty(FunctionPropertyCategories.PrimaryOutputTable)]
		public IImage Output
		{
			get
			{
				return OutputImages.Count > 0 ? OutputImages[0] : null;
			}
			set
			{
				// Output maps to OutputImages[0]. Setting null clears every output, the first set
				// adds the image, and a different image replaces only the first entry.
				if (value == null)
					OutputImages.Clear();
				else if (OutputImages.Count == 0)
					OutputImages.Add(value);
				else if (OutputImages[0] != value)
					OutputImages[0] = value;
			}
		}

		protected override void Execute2d(Imaging.Primitives.Image2d[] inputs2d, Imaging.Primitives.Image2d[] outputs2d, TileContext tileContext)
		{
			// The tile and block entry points always throw, so import work happens in ExecuteCore,
			// as in ImageImport.
			throw new InvalidProgramException("Execute2d should have been overridden for 2d processing functions");
		}

		protected override void Execute2d(ImageAccessor[] inputs2d, ImageAccessor[] outputs2d, TileContext tileContext)
		{
			throw new InvalidProgramException("Execute2d should have been overridden for 2d processing functions");
		}

		protected override void Execute3d(Imaging.Primitives.Image3d[] inputs3d, Imaging.Primitives.Image3d[] outputs3d, BlockContext blockContext)
		{
			throw new InvalidProgramException("Execute2d should have been overridden for 2d processing functions");
		}
	}
}
