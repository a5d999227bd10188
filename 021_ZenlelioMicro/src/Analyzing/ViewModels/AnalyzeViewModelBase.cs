/*
 * Base for the analysis screens that offers saved analysis settings and keeps the selected one in
 * step with its file. On the UI thread the constructor watches the settings folders for setting
 * files, and the file events are passed back to the dispatcher. A changed file reloads the
 * selected setting when the paths match. Created, deleted and renamed files refresh the list and
 * select the same setting again by name. The list is built lazily on first read, and the file
 * handlers leave it alone until then.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Threading;
using System.Runtime.CompilerServices;
using Zenlelio.Micro.Utilities;

using Zenlelio.Micro;
using Zenlelio.Micro.Utilities;
using Zenlelio.Micro.GUI;
using Zenlelio.Micro.Document;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Analyzing;
using Zenlelio.Micro.Analyzing.Regions;
using Zenlelio.Micro.Analyzing.Processing;
#nullable enable

namespace Zenlelio.Micro.Analyzing.ViewModels
{
	[DataContextEntry("AnalyzeViewModel")]
	public class AnalyzeViewModelBase : ExtendedViewModelBase, IDisposable
	{
		private ImageAnalysisSettingCollection? imageAnalysisSettingCollection;

		/// <summary>
		/// Null when the view model was built off a dispatcher thread, and slots stay null for
		/// folders that were skipped.
		/// </summary>
		[CanBeNull]
		private readonly FileSystemWatcher[]? fileWatchers;

		public AnalyzeViewModelBase()
		{
			this.fileWatchers = this.CreateAndStartFileSystemWatchers();
		}

		public virtual ImageAnalysisSetting? ImageAnalysisSetting { get; set; }

		public ImageAnalysisSettingCollection ImageAnalysisSettingCollection
		{
			get
			{
				// The first read scans the setting folders and, if a setting was already selected,
				// reopens it from the file whose name matches, so the view sees what is on disk.
				if (this.imageAnalysisSettingCollection is null)
				{
					this.imageAnalysisSettingCollection = [];
					DocumentInfoCollection documentInfos = this.imageAnalysisSettingCollection.FindDataFiles(FindFileModes.None);
					this.imageAnalysisSettingCollection.RefreshFromFileInfos(documentInfos);

					if (this.ImageAnalysisSetting is not null)
					{
						foreach (DocumentInfo di in documentInfos)
						{
							if (di.FileInfo.Name == this.ImageAnalysisSetting.Name)
							{
								this.ImageAnalysisSetting.Open(di.FileInfo.FullName);
								base.OnPropertyChanged(nameof(this.ImageAnalysisSetting));
								break;
							}
						}
					}
				}

				return this.imageAnalysisSettingCollection;
			}
		}

		public Boolean IsShowAll => false;

		[NotNull]
		private static FileSystemEventHandler CreateDispatcherHandler([NotNull] FileSystemEventHandler handler, [NotNull] Dispatcher dispatcher)
		{
			// FileSystemWatcher raises events on worker threads, so each event is queued to the UI
			// dispatcher with BeginInvoke and handled there later, in the order it arrived.
			return (s, e) => dispatcher.BeginInvoke(new Action(() => handler(s, e)), DispatcherPriority.Normal);
		}

		[NotNull]
		private static RenamedEventHandler CreateDispatcherHandler1([NotNull] RenamedEventHandler handler, [NotNull] Dispatcher dispatcher)
		{
			return (s, e) =>
				dispatcher.BeginInvoke(new Action(() => handler(s, e)), DispatcherPriority.Normal);
		}

		[CanBeNull]
		private FileSystemWatcher[]? CreateAndStartFileSystemWatchers()
		{
			SpecialFolder[] specialFolders = [SpecialFolder.Application, SpecialFolder.CommonApplicationData, SpecialFolder.CommonDocuments];

			// Without a dispatcher context there is no UI thread to marshal to, so no folders are
			// watched at all.
			if (!(SynchronizationContext.Current is DispatcherSynchronizationContext))
			{
				return null;
			}

			var dispatcher = Dispatcher.CurrentDispatcher;

			var createdDeletedHandler = CreateDispatcherHandler(this.OnFileCreatedOrDeleted, dispatcher);
			var changedHandler = CreateDispatcherHandler(this.OnFileChanged, dispatcher);
			var renamedHandler = CreateDispatcherHandler1(this.OnFileRenamed, dispatcher);

			var fileSystemWatchers = new FileSystemWatcher[specialFolders.Length];

			for (Int32 i = 0; i < specialFolders.Length; i++)
			{
				SpecialFolder specialFolder = specialFolders[i];
				string appPath = ApplicationEnvironment.Instance.GetFolderPath(specialFolder);
				string analysisSettingFolder = Path.Combine(appPath, ImageAnalysisSettingCollection.SubFolder);
				// Only the application folder is created when missing; a missing shared data or
				// documents folder is skipped and its array slot stays null.
				if (!Directory.Exists(analysisSettingFolder))
				{
					if (specialFolder == SpecialFolder.Application)
					{
						Directory.CreateDirectory(analysisSettingFolder);
					}
					else
					{
						continue;
					}
				}

				// Events are raised only for files with the .czias extension directly in that
				// folder.
				fileSystemWatchers[i] = new FileSystemWatcher(analysisSettingFolder)
				{
					Filter = "*.czias",
					IncludeSubdirectories = false,
					EnableRaisingEvents = true,
				};
				fileSystemWatchers[i]!.Created += createdDeletedHandler;
				fileSystemWatchers[i]!.Deleted += createdDeletedHandler;
				fileSystemWatchers[i]!.Changed += changedHandler;
				fileSystemWatchers[i]!.Renamed += renamedHandler;
			}

			return fileSystemWatchers;
		}

		private void OnFileChanged(Object sender, FileSystemEventArgs e)
		{
			String? fullPath = e.FullPath;
			if (fullPath is not null)
			{
				// The event path and the setting's path (from GetPath) are both normalized with
				// Path.GetFullPath because UpdateIfAffected compares them as plain strings.
				String canonicalPath = Path.GetFullPath(fullPath);
				UpdateIfAffected(this.ImageAnalysisSetting, canonicalPath);
				if (this.ImageAnalysisSetting != this.ImageAnalysisSetting)
				{
					UpdateIfAffected(this.ImageAnalysisSetting, canonicalPath);
				}
			}
		}

		private void OnFileCreatedOrDeleted(Object sender, FileSystemEventArgs e)
		{
			// Runs only after the list has been read once, so a file event does not trigger the
			// lazy scan.
			if (this.imageAnalysisSettingCollection is not null)
			{
				String? selected = this.ImageAnalysisSetting?.Name;
				this.UpdateImageAnalysisSettingCollection();
				if (selected is not null)
				{
					// Selects the refreshed entry with the remembered name; if the file was
					// deleted, FirstOrDefault gives null and the selection is cleared.
					this.ImageAnalysisSetting = this.ImageAnalysisSettingCollection.FirstOrDefault(ias => ias.Name == selected);
				}
			}
		}

		private void OnFileRenamed(Object sender, RenamedEventArgs e)
		{
			if (e.OldName is not null && e.FullPath is not null)
			{
				// The selected setting is reopened from the new path only if it belongs to the
				// list and its name equals the file's old name.
				if (this.ImageAnalysisSetting is ImageAnalysisSetting oldImageAnalysisSetting)
				{
					if (this.ImageAnalysisSettingCollection.Contains(oldImageAnalysisSetting) &&
						e.OldName == oldImageAnalysisSetting.Name)
					{
						oldImageAnalysisSetting.Open(e.FullPath);
					}
				}
				if (this.ImageAnalysisSetting != this.ImageAnalysisSetting &&
					this.ImageAnalysisSetting is ImageAnalysisSetting imageAnalysisSetting)
				{
					if (imageAnalysisSetting.Name == e.OldName)
					{
						imageAnalysisSetting.Open(e.FullPath);
					}
				}
				// A rename also changes the list, so it is refreshed and the selection restored
				// the same way as for created or deleted files.
				this.OnFileCreatedOrDeleted(sender, e);
			}
		}

		private void UpdateImageAnalysisSettingCollection()
		{
			if (this.imageAnalysisSettingCollection is not null)
			{
				this.imageAnalysisSettingCollection.Refresh(FindFileModes.None);
			}
		}

		/// <summary>
		/// Reloads a setting from disk. The path is fileName if given, else the setting's own file,
		/// else built from its name: a setting "Cells.v2" with no file maps to
		/// ApplicationPath/SubFolder/Cells.czias.
		/// </summary>
		private static void Update([CanBeNull] ImageAnalysisSetting? analysisSetting, String? fileName = null)
		{
			if (analysisSetting is null)
			{
				return;
			}

			String filePath;
			if (fileName != null)
			{
				filePath = fileName;
			}
			else if (analysisSetting.FileInfo != null)
			{
				filePath = analysisSetting.FileInfo.FullName;
			}
			else
			{
				filePath = Path.Combine(
					ApplicationEnvironment.Instance.GetFolderPath(SpecialFolder.Application),
					ImageAnalysisSettingCollection.SubFolder,
					analysisSetting.Name!);

				filePath = Path.ChangeExtension(filePath, ".czias");
			}

			// A missing file is ignored. IO and XML errors during loading are written to the local
			// event log as an error, and all other exceptions propagate.
			if (File.Exists(filePath))
			{
				Exception? exception = null;
				try
				{
					analysisSetting.Open(filePath);
				}
				catch (IOException ex)
				{
					exception = ex;
				}
				catch (System.Xml.XmlException ex)
				{
					exception = ex;
				}
				if (exception != null)
				{
					var errorText = Localizer.Instance.GetStringFormat(
						"AnalysisBatchViewModel_ErrorLoadingFile",
						"Image Analysis Program: Error loading file {0}:\n{1}",
						filePath,
						exception);
					var userInformation = new UserInformation(UserInformationType.Error, errorText);
					LocalEventLog.Instance.Add(userInformation);
				}
			}
		}

		/// <summary>
		/// Reloads only when the setting's normalized file path equals the changed path; a null
		/// setting or an unsaved one gives a null path, which never matches.
		/// </summary>
		private static void UpdateIfAffected([CanBeNull] ImageAnalysisSetting? imageAnalysisSetting, [NotNull] String canonicalPath)
		{
			var path = GetPath(imageAnalysisSetting);
			if (path == canonicalPath)
			{
				AnalyzeViewModelBase.Update(imageAnalysisSetting);
			}
		}

		[CanBeNull]
		private static String? GetPath([CanBeNull] DocumentBase? doc)
		{
			if (doc is null)
			{
				return null;
			}

			FileInfo? fi = doc.FileInfo;
			if (fi is null)
			{
				return null;
			}

			String fullName = doc.FileInfo.FullName;
			return Path.GetFullPath(fullName);
		}


		#region IDisposable

		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// The watchers are released only on an explicit Dispose, since this type has no finalizer.
		/// </summary>
		protected virtual void Dispose(Boolean disposing)
		{
			if (disposing && this.fileWatchers != null)
			{
				this.fileWatchers.DisposeAll();
			}
		}

		#endregion
	}
}
