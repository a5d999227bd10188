/*
 * Builds the image file name for an experiment run, opens the raw image file set, and writes the
 * collected metadata and attachments into it when the run closes. SetUniqueIdentifier runs first
 * and picks the smallest numeric suffix that clashes with no existing file. InitializeFileName
 * then applies that suffix, plus a per-segment part, to produce FileName. Open works only once
 * FileName is set, and it creates the Document, the File and the shared image information that
 * Close later writes and releases. Subclasses add their own steps through OpenCore and CloseCore.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Zenlelio.Micro;
using Zenlelio.Micro.Acquisition;
using Zenlelio.Micro.Acquisition.Processing;
using Zenlelio.Micro.Diagnostics;
using CyriTix;
using CyriTix.Codecs;
using Zenlelio.Micro.Metadata;

namespace Zenlelio.Micro.AcquisitionEngine
{
	public class StorageHelper : ExperimentContextEntry
	{
		#region ILog

		private static readonly ILog2 Log = Log4NetWrapper.GetLogger(typeof(StorageHelper));

		#endregion

		#region Fields

		/// <summary>
		/// Backing field for FileName, so that a change can raise FileNameChanged.
		/// </summary>
		private string fileName;

		/// <summary>
		/// Suffix number chosen by SetUniqueIdentifier. The value -1 means none has been chosen
		/// yet, and InitializeFileName adds a "-N" suffix only when the value is above 1.
		/// </summary>
		private int uniqueIdentifier = -1;

		/// <summary>
		/// Set after the first successful disk space log, so each instance writes that log only
		/// once.
		/// </summary>
		private bool showedDiskInfo;

		#endregion

		#region Constructors

		public StorageHelper(ExperimentContext context)
			: base(context)
		{
			// Both stay null until Open runs, and Close checks both before writing anything.
			this.File = null;
			this.Document = null;
		}

		#endregion

		#region Events

		/// <summary>
		/// Raised only when FileName changes to a different value, never when the same name is
		/// assigned again.
		/// </summary>
		public event EventHandler FileNameChanged;

		#endregion

		#region Properties

		public ImageDocument Document
		{
			get;
			set;
		}

		public IZisRawFileSet File
		{
			get;
			set;
		}

		/// <summary>
		/// Created by Open for the current FileName and closed by Close.
		/// </summary>
		public SharedImageInformation SharedImageInformation
		{
			get
			{
				return this.sharedImageInformation;
			}
		}

		private Imaging.SharedImageInformation sharedImageInformation;

		public string FileName
		{
			get
			{
				return this.fileName;
			}
			private set
			{
				if (this.fileName != value)
				{
					this.fileName = value;
					// The handler is copied to a local first, so a subscriber that removes itself
					// between the null check and the call does not cause a null invocation.
					EventHandler temp = this.FileNameChanged;
					if (temp != null)
					{
						temp(this, new EventArgs());
					}
				}
			}
		}

		public string FolderName
		{ get; private set;
		}

		#endregion

		#region Methods

		/// <summary>
		/// Finds the lowest identifier, starting at 1, for which none of the candidate file names
		/// exists in the target folder. For a segmented run that executes, there is one candidate
		/// per activated acquisition block, taken in execution order. Otherwise the only candidate
		/// is the image name itself. The result must match the naming that InitializeFileName
		/// applies later.
		/// </summary>
		public void SetUniqueIdentifier(HardwareExperiment experiment)
		{
			// Reset first, so a stale identifier from an earlier experiment never survives this
			// call.
			this.uniqueIdentifier = -1;

			string imageName = experiment.ImageName;

			bool allowMultipeFiles = experiment.IsSegmented && experiment.RunMode.HasFlag(ExperimentRunMode.Execute);

			// A bare file name with no folder is placed in the user's image folder, e.g.
			// "Scan.zis" becomes "<UserImages>\Scan.zis".
			if (string.IsNullOrEmpty(Path.GetDirectoryName(imageName)))
			{
				imageName = Path.Combine(ApplicationEnvironment.Instance.GetFolderPath(SpecialFolder.UserImages), imageName);
			}

			string extension = Path.GetExtension(imageName);
			string directoryName = Path.GetDirectoryName(imageName);

			int indexOfUniqueIdentifier = -1;
			List<string> fileNames = new List<string>();

			if (allowMultipeFiles)
			{
				string basename = Path.GetFileNameWithoutExtension(imageName);
				// The suffix position is the end of the base name, so "-N" goes before "_ptK":
				// with "Scan" the index is 4, and identifier 2 turns "Scan_pt1" into "Scan-2_pt1".
				indexOfUniqueIdentifier = basename.Length;

				int count = 1;
				for (int index = 0; index < experiment.BlockExecutionOrder.Count; index++)
				{
					// BlockExecutionOrder holds 1-based positions, so 1 is subtracted to index
					// ExperimentBlocks. Deactivated blocks and blocks that are not acquisition
					// blocks get no part number, so the parts count 1, 2, … with no gaps.
					if (experiment.ExperimentBlocks[experiment.BlockExecutionOrder[index] - 1].IsActivated &&
						experiment.ExperimentBlocks[experiment.BlockExecutionOrder[index] - 1] is AcquisitionBlock)
					{
						string tempFileName = Path.ChangeExtension(Path.Combine(directoryName, basename + string.Format("_pt{0}", count)), extension);
						fileNames.Add(tempFileName);

						count++;
					}
				}
			}
			else
			{
				fileNames.Add(imageName);
			}

			string smallestNameExample = fileNames[0];
			string smallestName = Path.GetFileNameWithoutExtension(smallestNameExample);

			int uniqueIdentifier = 1;
			// Counts upward until a free number is found. Example: if "Scan_pt2.zis" exists, 1
			// fails, then 2 is tested against "Scan-2_pt1.zis" and "Scan-2_pt2.zis".
			bool uniqueIdentifiersNotUsed = GetUniqueIdentifierUsageForAnyFileName(uniqueIdentifier, fileNames, indexOfUniqueIdentifier, directoryName, extension);
			while (!uniqueIdentifiersNotUsed)
			{
				uniqueIdentifier++;
				uniqueIdentifiersNotUsed = GetUniqueIdentifierUsageForAnyFileName(uniqueIdentifier, fileNames, indexOfUniqueIdentifier, directoryName, extension);
			}

			this.uniqueIdentifier = uniqueIdentifier;
		}

		/// <summary>
		/// Builds FileName as folder\base[-N][_ptK]ext, using the identifier from
		/// SetUniqueIdentifier and the current acquisition block number. Example: base "Scan",
		/// identifier 2, block 3 gives "Scan-2_pt3.zis". It then logs the size and free space of
		/// the target drive.
		/// </summary>
		public void InitializeFileName(string imageName, bool multipleFilesEnabled)
		{
			string tempFileName = imageName;
			if (string.IsNullOrEmpty(Path.GetDirectoryName(tempFileName)))
			{
				tempFileName = Path.Combine(ApplicationEnvironment.Instance.GetFolderPath(SpecialFolder.UserImages), tempFileName);
			}

			string extension = Path.GetExtension(tempFileName);
			string directoryName = Path.GetDirectoryName(tempFileName);
			string basename = Path.GetFileNameWithoutExtension(tempFileName);

			if (this.uniqueIdentifier > 1)
			{
				basename += string.Format("-{0}", this.uniqueIdentifier);
			}

			// The part number is added only when multiple files are enabled and the current block
			// number is above zero, so block 0 gives an unsuffixed name.
			if (multipleFilesEnabled && this.Context.ExperimentState.AcquisitionBlockCurrent > 0)
			{
				basename += string.Format("_pt{0}", this.Context.ExperimentState.AcquisitionBlockCurrent);
			}

			tempFileName = Path.ChangeExtension(Path.Combine(directoryName, basename), extension);

			FileName = tempFileName;
			FolderName = directoryName;

			UInt64 freeBytesAvailable;
			UInt64 totalNumberOfBytes;
			UInt64 totalNumberOfFreeBytes;
			bool success = Win32.NativeMethods.GetDiskFreeSpaceEx(FolderName, out freeBytesAvailable, out totalNumberOfBytes, out totalNumberOfFreeBytes);
			if (success)
			{
				if (!this.showedDiskInfo)
				{
					// Shifting 1 left by 30 gives 1073741824 bytes. Integer division truncates, so
					// 1.9 GB of free space is logged as 1.
					Log.InfoFormat("InitializeFileName(): Disk information of '{0}': Total size is {1} GB and free size is {2} GB.", FolderName, totalNumberOfBytes / (1UL << 30), freeBytesAvailable / (1UL << 30));
					this.showedDiskInfo = true;
				}
			}
			else
			{
				Log.ErrorFormat("InitializeFileName(): Problem while retrieving disk information of '{0}'.", FolderName);
			}
		}

		/// <summary>
		/// Returns without creating anything if FileName is still empty, so InitializeFileName has
		/// to run before this method.
		/// </summary>
		public void Open()
		{
			if (string.IsNullOrEmpty(this.FileName))
			{
				return;
			}

			this.Document = new ImageDocument();
			// Starts the document with no display channels.
			this.Document.Metadata.DisplaySetting.Channels.Clear();
			if (this.Context.ExperimentRequest != null)
			{
				this.Document.Metadata.ExperimentStorage = this.Context.Experiment.Storage;
			}

			this.File = new ZisRawFileSet();
			// The creation flags depend on the run mode: a run with a hardware context gets an
			// indexed layout with a logical position stream, and any other run gets sequential
			// access. Both allow attachments.
			if ((this.Context.Experiment.RunMode & ExperimentRunMode.UseHardwareContext) != 0)
			{
				this.File.Create(this.FileName, 1024 * 125, 1000 * 10, 1000 * 100, ZisRawFileCreationFlags.IndexStreamOffsetSizes | ZisRawFileCreationFlags.AllowAttachmentStream | ZisRawFileCreationFlags.UseLogicalPositionStream);
			}
			else
			{
				this.File.Create(this.FileName, 1024 * 125, 1000 * 10, 1000 * 100, ZisRawFileCreationFlags.OptimizeForSequentialAccess | ZisRawFileCreationFlags.AllowAttachmentStream);
			}

			this.File.Flush();

			this.sharedImageInformation = new SharedImageInformation();
			this.sharedImageInformation.OpenForFile(this.FileName);

			// Called last, so overrides see the document, file and shared information already
			// created.
			this.OpenCore();
		}

		/// <summary>
		/// Calls CloseCore first. It then writes the document metadata and each attachment into the
		/// file before closing it. The file and the shared information are released only when both
		/// File and Document are set.
		/// </summary>
		public void Close()
		{
			Log.Debug("Close()");
			this.CloseCore();

			if (this.File != null && this.Document != null)
			{
				try
				{
					this.File.WriteMetadata(this.Document.Metadata);
					foreach (BinaryData binaryData in this.Document.Attachments)
					{
						this.File.WriteAttachment(binaryData);
					}
				}
				finally
				{
					if (this.File != null)
					{
						this.File.Close();
						this.File = null;
					}

					if (this.sharedImageInformation != null)
					{
						this.sharedImageInformation.Close();
					}
				}
			}
		}

		protected virtual void OpenCore()
		{
		}

		protected virtual void CloseCore()
		{
		}

		/// <summary>
		/// Returns true only when no candidate name, with the given identifier applied, exists on
		/// disk. Identifier 1 leaves the names unchanged. A higher identifier becomes "-N",
		/// inserted at indexOfUniqueIdentifier or appended when that index is not positive (the -1
		/// used for a single file).
		/// </summary>
		private static bool GetUniqueIdentifierUsageForAnyFileName(int newIdentifier, List<string> fileNames, int indexOfUniqueIdentifier, string directoryName, string extension)
		{
			for (int index = 0; index < fileNames.Count; index++)
			{
				string basename = Path.GetFileNameWithoutExtension(fileNames[index]);

				string uniqueIdentifierString = null;
				if (newIdentifier > 1)
				{
					uniqueIdentifierString = string.Format("-{0}", newIdentifier);
					if (indexOfUniqueIdentifier > 0)
					{
						basename = basename.Insert(indexOfUniqueIdentifier, uniqueIdentifierString);
					}
					else
					{
						basename += uniqueIdentifierString;
					}
				}

				string potentialFileName = Path.ChangeExtension(Path.Combine(directoryName, basename), extension);

				if (System.IO.File.Exists(potentialFileName))
				{
					return false;
				}
			}

			return true;
		}

		#endregion
	}
}
