/*
 * Keeps a process-wide, lock-guarded registry of file types keyed by extension and turns it into
 * file dialog filters. Built-in document types register in the static constructor. Plugin types
 * are found by reflection and loaded once, the first time the full list is read or a lookup finds
 * nothing. Lookups match the end of a file name against the registered extensions, longest first.
 * The three filter builders combine all, grouped or single extensions of the types that match a
 * usage and, if given, a handler.
 */
namespace Zenlelio.Micro.Document
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Linq.Expressions;
	using System.Reflection;
	using System.Text;
	using Zenlelio.Micro;
	using Zenlelio.Micro.Data;
	using Zenlelio.Micro.Diagnostics;
	using CyriTix;
	using Zenlelio.Micro.Reflection;
	using Zenlelio.Micro.Utilities;

	#region FileTypeInfo

	public static class FileTypeInfoPool
	{
		/// <summary>
		/// Keys compare case-insensitively, so one extension in two casings counts as one entry.
		/// </summary>
		private static FileTypeInfoCollection items = new FileTypeInfoCollection();
		/// <summary>
		/// Set once plugin loading has started and never reset, so failed plugins are not retried.
		/// </summary>
		private static bool initDone;
		private static object lockItems = new object();

		private sealed class FileTypeInfoCollection : CaseInsensitiveObservableKeyedCollection<string, FileTypeInfo>
		{
			protected override string GetKeyForItem(FileTypeInfo item)
			{
				return item.Extension;
			}
		}

		static FileTypeInfoPool()
		{
			ImageDocument.AddFileTypeInfos();
			MultiImageDocument.AddFileTypeInfos();
			TableDocument.AddFileTypeInfos();
			RichTextFormatDocument.AddFileTypeInfos();
		}

		public static IEnumerable<FileTypeInfo> Items
		{
			get
			{
				lock (lockItems)
				{
					EnsureInitialization();

					// Returns a copy, so callers can enumerate while other threads add entries.
					return
						(from i in items
						 select i
						).ToArray();
				}
			}
		}

		public static FileTypeInfo GetInfo(string fileName)
		{
			// Tries the registered types first and loads plugins only when nothing matches, then
			// retries once; null means unknown even after plugins.
			FileTypeInfo info = GetKnownInfo(fileName);
			if (info == null)
			{
				lock (lockItems)
				{
					EnsureInitialization();
				}
				info = GetKnownInfo(fileName);
			}
			return info;
		}

		public static FileTypeInfo GetKnownInfo(string fileName)
		{
			lock (lockItems)
			{
				// Longest extensions are tried first, so if both "gz" and "tar.gz" were
				// registered, "data.tar.gz" would match "tar.gz"; no plugin loading happens here.
				var filteredItems =
					from i in items
					orderby i.Extension.Length descending
					select i;

				foreach (var info in filteredItems)
				{
					if (fileName.EndsWith(info.Extension, StringComparison.InvariantCultureIgnoreCase))
					{
						return info;
					}
				}

				return null;
			}
		}

		public static void AddInfo(FileTypeInfo info)
		{
			lock (lockItems)
			{
				// An extension already present keeps its first registration; later duplicates are
				// ignored silently.
				if (!items.Contains(info.Extension))
				{
					items.Add(info);
				}
			}
		}

		public static int AddAllSupportedCommonFileFilters(
			CommonFileDialogFilterCollection filters,
			FileTypeUsage usage,
			object handler = null)
		{
			// Starts as null, which concatenation treats as empty, and stays null if no type
			// qualifies; each match appends "*.ext;" with a trailing semicolon.
			string extensions = null;
			foreach (var info in FileTypeInfoPool.Items)
			{
				if ((info.Usage & usage) != 0)
				{
					// A null handler accepts every type; otherwise the handler's runtime type must
					// be assignable to the document type.
					if ((handler == null) || (info.DocumentType.IsAssignableFrom(handler.GetType())))
					{
						extensions += string.Format("*.{0};", info.Extension);
					}
				}
			}
			CommonFileDialogFilter filter = new CommonFileDialogFilter("All ZEN files", extensions);
			filters.Add(filter);
			return filters.IndexOf(filter);
		}

		public static void AddGroupedCommonFileFilters(
			CommonFileDialogFilterCollection filters,
			FileTypeUsage usage,
			object handler = null)
		{
			// Group the filtered values.
			Dictionary<string, List<FileTypeInfo>> groupedValues = new Dictionary<string, List<FileTypeInfo>>();
			foreach (FileTypeInfo info in FileTypeInfoPool.Items)
			{
				if ((info.Usage & usage) != 0)
				{
					if ((handler == null) || (info.DocumentType.IsAssignableFrom(handler.GetType())))
					{
						List<FileTypeInfo> values;
						if (groupedValues.ContainsKey(info.Group))
						{
							values = groupedValues[info.Group];
						}
						else
						{
							values = new List<FileTypeInfo>();
							groupedValues.Add(info.Group, values);
						}
						values.Add(info);
					}
				}
			}
			// Add one filter per group.
			foreach (var pair in groupedValues)
			{
				StringBuilder sb = new StringBuilder();
				foreach (FileTypeInfo info in pair.Value)
				{
					if (sb.Length > 0)
					{
						sb.AppendFormat(";");
					}
					sb.AppendFormat("*.{0}", info.Extension);
				}

				// One filter per group, named by the group key, with patterns joined by semicolons
				// and no trailing one.
				CommonFileDialogFilter filter = new CommonFileDialogFilter(pair.Key, sb.ToString());
				filters.Add(filter);
			}
		}

		public static void AddCommonFileFilters(
			CommonFileDialogFilterCollection filters,
			FileTypeUsage usage,
			object handler = null)
		{
			foreach (FileTypeInfo info in FileTypeInfoPool.Items)
			{
				// Unlike the other builders, this one also asks each type to accept the handler as
				// a save target, passing null when the handler is not a DocumentBase.
				if (((info.Usage & usage) != 0) && info.VerifySaveExtension(handler as DocumentBase))
				{
					if ((handler == null) || (info.DocumentType.IsAssignableFrom(handler.GetType())))
					{
						string dialogFilter = string.Format("*.{0}", info.Extension);
						CommonFileDialogFilter filter = new CommonFileDialogFilter(info.Description, dialogFilter);
						filters.Add(filter);
					}
				}
			}
		}

		private static void EnsureInitialization()
		{
			// Callers hold lockItems; the flag is set before loading, so reentry during plugin
			// registration returns at once.
			if (initDone) { return; }
			initDone = true;

			// Make list of already known file types.
			List<Type> typeList = new List<Type>();
			// Built-in types are listed so that plugin entries naming them are skipped, since the
			// static constructor already registered them.
			typeList.Add(typeof(ImageDocument));
			typeList.Add(typeof(MultiImageDocument));
			typeList.Add(typeof(TableDocument));
			typeList.Add(typeof(RichTextFormatDocument));

			// Load all plugin file type infos.
			TypesCollection plugins = AssemblyAttributeReflector.Instance.GetTypesForPlugIn(typeof(FileTypeInfo));
			if (plugins != null)
			{
				foreach (TypeInformation info in plugins.Values)
				{
					Assembly assembly = null;
					try
					{
						// An assembly that fails to load is logged as a warning and skipped.
						assembly = Assembly.Load(info.Assembly);
					}
					catch (Exception ex)
					{
						LocalEventLog.Instance.Add(LocalEventType.Warning, ex);
					}
					if (assembly != null)
					{
						Type type = assembly.GetType(info.TypeName, false);
						if ((type != null) && (!typeList.Contains(type)))
						{
							typeList.Add(type);

							// The registration hook is a parameterless static method, public or
							// not; a type without it is remembered but registers nothing, and
							// exceptions from it are logged.
							MethodInfo method = type.GetMethod("AddFileTypeInfos", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
							if (method != null)
							{
								try
								{
									method.Invoke(null, new object[0]);
								}
								catch (Exception ex)
								{
									LocalEventLog.Instance.Add(LocalEventType.Warning, ex);
								}
							}
						}
					}
				}
			}
		}
	}

	#endregion FileTypeInfo
}
