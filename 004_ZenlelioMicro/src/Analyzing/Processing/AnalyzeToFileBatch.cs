/*
 * Runs one analysis setting over every image file at the top level of a folder and writes the
 * measurement results as CSV files into a data folder. ExecuteCore filters files by extension,
 * opens each one, skips those that fail the setting's channel check, and passes the rest to an
 * Analyzer that writes its own result files. With AppendData on, each image's output carries a
 * temporary tag and is merged afterwards into one CSV per region class, keeping only the first
 * file's header lines. The folders, base name, append flag and setting are kept in XML through
 * LoadFromXmlCore and SaveToXmlCore.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Zenlelio.Micro;
using Zenlelio.Micro.Analyzing;
using Zenlelio.Micro.Analyzing.Regions;
using Zenlelio.Micro.Document;
using CyriTix;
using Zenlelio.Micro.Processing;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Analyzing.Processing
{
	/// <summary>
	/// Defines a function that analyzes all images in a folder and saves the results to files.
	/// </summary>
	public class AnalyzeToFileBatch : ImageProcessingFunction
	{
		#region Constants
		/// <summary>
		/// Defines the element name of ImageAnalysisSetting entry in xml file.
		/// </summary>
		private const string ImageAnalysisSettingXmlElementName = "ImageAnalysisSetting";
		#endregion

		#region Fields
		/// <summary>
		/// indicates if append data to analyzer.
		/// </summary>
		private bool appendData;

		/// <summary>
		/// file base name.
		/// </summary>
		private string baseName;

		/// <summary>
		/// image analysis setting.
		/// </summary>
		private ImageAnalysisSetting imageAnalysisSetting;

		/// <summary>
		/// image folder path.
		/// </summary>
		private string imageFolder = string.Empty;

		/// <summary>
		/// data folder path.
		/// </summary>
		private string dataFolder = string.Empty;

		/// <summary>
		/// Tag for the internal file of all regions.
		/// </summary>
		private string FilePrefix = "XAnalyzeTempX";

		/// <summary>
		/// anylyzer mode.
		/// </summary>
		public AnalyzerModes analyzerMode;
		#endregion

		#region Properties
		/// <summary>
		/// Store Processing function serialization state.
		/// </summary>
		private static bool InstanceLock { get; set; }
		#endregion

		#region ctor/dtor
		/// <summary>
		///  Initializes a new instance of AnalyzeToFileBatch
		/// </summary>
		public AnalyzeToFileBatch()
		{
			this.UseDirtyHandling = false;
			this.AnalyzerMode = AnalyzerModes.SegmentAndMeasure;
			// Both folders default to the Documents folder until they are set or loaded from
			// storage.
			imageFolder = ApplicationEnvironment.Instance.GetFolderPath(SpecialFolder.Documents);
			dataFolder = ApplicationEnvironment.Instance.GetFolderPath(SpecialFolder.Documents);
		}
		#endregion

		#region AssemblyBrowsable(Always) Functions
		/// <summary>
		/// Get or set image analysis setting.
		/// </summary>
		public ImageAnalysisSetting ImageAnalysisSetting
		{
			get
			{
				return imageAnalysisSetting;
			}
			set
			{
				imageAnalysisSetting = value;
			}
		}
		#endregion

		#region AssemblyBrowsable(Always) Properties
		/// <summary>
		/// Get or set image folder.
		/// </summary>
		[FunctionProperty]
		public string ImageFolder
		{
			get
			{
				return imageFolder;
			}
			set
			{
				imageFolder = value;
			}
		}

		/// <summary>
		/// Get or set data folder.
		/// </summary>
		[FunctionProperty]
		public string DataFolder
		{
			get
			{
				return dataFolder;
			}
			set
			{
				dataFolder = value;
			}
		}

		/// <summary>
		/// Gets or sets the base name of file name where to save the analyzer data.
		/// </summary>
		[FunctionProperty]
		public string BaseName
		{
			get
			{
				return baseName;
			}
			set
			{
				baseName = value;
			}
		}

		/// <summary>
		/// Gets or sets if append data to analyzer.
		/// </summary>
		[FunctionProperty]
		public bool AppendData
		{
			get
			{
				return appendData;
			}
			set
			{
				appendData = value;
			}
		}

		/// <summary>
		/// Gets or sets ananlyzer mode.
		/// </summary>
		[FunctionProperty]
		public AnalyzerModes AnalyzerMode
		{
			get
			{
				return analyzerMode;
			}
			set
			{
				analyzerMode = value;
			}
		}
		#endregion

		#region AssemblyBrowsable(Always) Methods
		/// <summary>
		/// Load image analysis setting from Xml storage.
		/// </summary>
		/// <param name="st">The xml archive storage.</param>
		protected override void LoadFromXmlCore(IXStorage st)
		{
			if (st == null)
			{
				throw new ArgumentNullException("st");
			}

			// An empty storage leaves every property as it is; otherwise a missing element below
			// resets the folders and base name to empty strings and AppendData to false.
			if (st.IsEmpty)
			{
				return;
			}

			ImageAnalysisSetting imageAnalysisSetting = st.LoadElementData<ImageAnalysisSetting>(ImageAnalysisSettingXmlElementName);
			// When no setting element loads, the current setting is kept; when one loads, its Name
			// is then overwritten from the separate Name element.
			if (imageAnalysisSetting != null)
			{
				this.ImageAnalysisSetting = imageAnalysisSetting;
				this.ImageAnalysisSetting.Name = st.GetElementValue("Name", string.Empty);
			}

			this.ImageFolder = st.GetElementValue("ImageFolder", string.Empty);
			this.DataFolder = st.GetElementValue("DataFolder", string.Empty);
			this.BaseName = st.GetElementValue("BaseName", string.Empty);
			this.AppendData = st.GetElementValue("AppendData", false);

		}


		/// <summary>
		/// Save image analysis setting to Xml storage.
		/// </summary>
		/// <param name="st">The xml archive storage.</param>
		protected override void SaveToXmlCore(IXStorage st)
		{
			if (st == null)
			{
				throw new ArgumentNullException("st");
			}

			st.SetElementValue("ImageFolder", this.ImageFolder);
			st.SetElementValue("DataFolder", this.DataFolder);
			st.SetElementValue("BaseName", this.BaseName);
			st.SetElementValue("AppendData", this.AppendData);

			// Without a setting, neither the setting nor Name is written, so a later load keeps
			// whatever setting that instance already has.
			if (this.ImageAnalysisSetting != null)
			{
				st.SaveElementData(ImageAnalysisSettingXmlElementName, this.ImageAnalysisSetting);
				st.SetElementValue("Name", this.ImageAnalysisSetting.Name);
			}

		}

		/// <summary>
		/// Called before the execution.
		/// </summary>
		protected override void PreExecuteOverride()
		{
			base.PreExecuteOverride();

		}

		/// <summary>
		/// Performs post-execution.
		/// </summary>
		protected override void PostExecuteOverride()
		{
			base.PostExecuteOverride();
		}

		/// <summary>
		/// Analyzes all images in the image folder and writes the results to the data folder.
		/// </summary>
		protected override void ExecuteCore()
		{
			//Return if already executed.
			if (InstanceLock)
			{
				// InstanceLock is static, so while any instance is executing, every other call on
				// any instance returns at once; the finally block clears it even when an exception
				// escapes.
				return;
			}
			InstanceLock = true;

			try
			{
				// A missing license, a null setting or a missing image folder ends the run with no
				// files written; only the data folder is created when it does not exist.
				if (!ZENLicensor.Instance.IsEnabledImageAnalysis)
				{
					return;
				}

				//if there is no settings valid then just called and returned.
				if (this.ImageAnalysisSetting == null)
				{
					return;
				}
				if (!Directory.Exists(this.ImageFolder))
				{
					return;
				}

				if (!Directory.Exists(this.DataFolder))
				{
					try
					{
						Directory.CreateDirectory(this.DataFolder);
					}
					catch (Exception)
					{
						throw;
					}
				}

				ImageAnalysisSetting lImageAnalysisSetting = this.ImageAnalysisSetting;

				//Get all images in folder. 
				IEnumerable<string> allFiles = Directory.EnumerateFiles(this.ImageFolder, "*.*", SearchOption.TopDirectoryOnly);
				// The list is used only to count files for the progress maximum; the loop below
				// enumerates the folder a second time.
				List<string> lFiles = new List<string>(allFiles);
				double maxProgress = lFiles.Count;
				double progress = 0.0;

				foreach (string file in allFiles)
				{
					if (this.ExecuteSite.CancellationPending)
					{
						break;
					}

					// Progress is counted before a file is handled, so with 10 files the third
					// reports 3 of 10, and skipped or non-image files advance it too; the clamp
					// keeps the value at or below the maximum if the second enumeration finds more
					// files.
					progress++;
					//set the progress value.
					progress = Math.Min(progress, maxProgress);
					this.ExecuteSite.SetProgress(progress, maxProgress, null);

					bool isImageFile = false;
					//check the image file extension
					string ext = Path.GetExtension(file);
					// Lower-casing makes the match case-insensitive, so "Cell.TIF" is accepted;
					// any other extension is skipped without opening the file.
					switch (ext == null ? null : ext.ToLowerInvariant())
					{
						case ".czi":
						case ".zvi":
						case ".bmp":
						case ".jpg":
						case ".tif":
						case ".tiff":
							{
								isImageFile = true;
								break;
							}
						default:
							break;
					}

					//Get the image file into Image Document.
					if (isImageFile)
					{
						ImageDocument imgDoc = new ImageDocument();

						if (imgDoc.CanOpen(file))
						{
							imgDoc.Open(file);
						}
						//Check if the document all channel texts are not matched. then skip
						bool isOk = ImageAnalysisSettingHelper.PhaseChannelCheck(lImageAnalysisSetting,
							ImageAnalysisSettingHelper.GetChannelSettingCollection(imgDoc), null);

						// An image whose channels fail the check against the setting is closed
						// here and produces no output.
						if (!isOk)
						{
							imgDoc.Close();
							continue;
						}

						//Set the analyzer parameters
						try
						{
							// Per-image names keep results from overwriting each other: for image
							// "cell01" with BaseName "run" the base is "cell01_run", while with
							// AppendData it becomes "cell01_XAnalyzeTempX", the tag the merge step
							// later searches for.
							string fileBaseName = this.BaseName;
							if (this.AppendData)
							{
								fileBaseName = FilePrefix;
							}
							string nameWithoutExt = Path.GetFileNameWithoutExtension(file);
							fileBaseName = nameWithoutExt + "_" + fileBaseName;

							Analyzer analyzer = new Analyzer();
							analyzer.Input = imgDoc;
							analyzer.MaskDocument = null;
							analyzer.ImageAnalysisSetting = lImageAnalysisSetting;
							analyzer.AnalyzerMode = this.AnalyzerMode;
							analyzer.AnalyzerResultSinkType = AnalyzerResultSinkType.File;
							analyzer.FolderPath = this.DataFolder;
							analyzer.AppendData = this.AppendData;
							analyzer.FileBaseName = fileBaseName;
							analyzer.Execute();
							// A faulted analyzer raises an exception here, which ends the whole
							// batch rather than skipping that image.
							ProcessingExceptionHelper.ThrowIfFaulted("AnalyzeToFileBatch", analyzer);
						}
						catch (Exception)
						{
							throw;
						}
						finally
						{
							imgDoc.Close();
						}
					}
				}

				//here we need to re-calculate the number of region in each type
				//then prune the reduplication: append each region class data in all images into one file by region class name
				{
					// The merge also runs after the loop was cancelled, combining whatever
					// temporary files exist at that point.
					if (this.AppendData)
					{
						IEnumerable<string> uniqueClassNames = lImageAnalysisSetting.GetRegionClassNamesExceptRoot();
						List<string> lNames = ImageAnalysisSettingHelper.SortStringsByLength(uniqueClassNames);
						foreach (string regionClassName in lNames)
						{
							string filename = string.Empty;
							// With BaseName "run" and class "Nucleus" the merged file is
							// "run_Nucleus.csv"; with no base name it is "Nucleus.csv".
							if (string.IsNullOrEmpty(this.BaseName))
							{
								filename = regionClassName;
							}
							else
							{
								filename = this.BaseName + "_" + regionClassName;
							}

							string filePath = Path.Combine(this.DataFolder, filename);
							// ChangeExtension replaces anything after the last dot in the name, so
							// a class name containing a dot loses that part.
							filePath = Path.ChangeExtension(filePath, ".csv");

							int totalCount = 0;
							// FileMode.Create truncates an existing merged file of the same name,
							// and the writer emits a UTF-8 byte order mark.
							using (FileStream fs = new FileStream(filePath, FileMode.Create))
							{
								using (StreamWriter sw = new StreamWriter(fs, new UTF8Encoding(true)))
								{
									string regionFilePartten = ImageAnalysisSettingHelper.AppendRegionClassName("*" + FilePrefix, regionClassName) + ".csv";
									//find all files with partten and copy the content to destination file.
									//then delete all files.
									IEnumerable<string> files = Directory.EnumerateFiles(this.DataFolder, regionFilePartten, SearchOption.TopDirectoryOnly);
									bool isFirst = true;
									// Every file in the data folder that matches the pattern is
									// merged and then deleted, including files left there by
									// earlier runs.
									foreach (string regionFilePath in files)
									{
										using (FileStream lfs = new FileStream(regionFilePath, FileMode.Open))
										{
											using (StreamReader sr = new StreamReader(lfs, true))
											{

												int rows = 0;
												string line = string.Empty;
												while ((line = sr.ReadLine()) != null)
												{
													if (isFirst || rows++ >= 2)
													{
														sw.WriteLine(line);
														totalCount++;
													}
												}
											}
										}
										// Cleared only after the first file is fully read, so
										// every line of that file, headers included, goes to the
										// output.
										isFirst = false;

										//Delete the file end 
										File.Delete(regionFilePath);
									}
								}
							}

							// totalCount includes header lines, so the merged file is removed only
							// when no matching temporary file contributed any line.
							if (totalCount == 0)
							{
								//If there is no data, then delete it.
								File.Delete(filePath);
							}
						}
					}
				}
			}
			catch (Exception)
			{
				throw;
			}
			finally
			{
				InstanceLock = false;
			}

		}
		#endregion

	}
}
