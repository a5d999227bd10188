/*
 * Holds the recent-file list newest first and persists it in a config file; Load remembers the
 * path and Save reuses it. Load replaces the contents with one entry per stored child node. Add
 * moves an existing match, compared case-insensitively, to the front instead of adding a
 * duplicate. Save writes only files that still exist. I/O errors on reading or writing are
 * swallowed, which leaves an empty list or the old file.
 */
using System.Collections.ObjectModel;
using Zenlelio.Micro.Core;
using System.IO;

namespace Zenlelio.Micro.App
{
    public class RecentFileCollection : ObservableCollection<RecentFile>
	{
        string fileName;

		public RecentFileCollection()
            : base()
		{
		}

        public void Load(string file)
        {
            Clear();
            // Remembered even when the file is missing, so a later Save writes to it.
            fileName = file;

            ConfigNode recentFilesConfigNode = new ConfigNode();

            if (File.Exists(fileName))
            {
                try
                {
                    recentFilesConfigNode.MergeFile(fileName);
                }
                catch (IOException)
                {
                }
            }

            foreach (ConfigNode node in recentFilesConfigNode)
            {
                RecentFile recentFile = new RecentFile();
                recentFile.FileName = node.GetValue("FileName") as string;
                base.Add(recentFile);
            }
        }

        public void Save()
        {
            ConfigNode recentFilesConfigNode = new ConfigNode();
            recentFilesConfigNode.Key = "Recentfiles";

            int i = 1;
            foreach (RecentFile recentFile in this)
            {
                if (File.Exists(recentFile.FileName))
                {
                    // Children are numbered from RecentFile1 with no gaps, since i only advances
                    // when a node was written; files that no longer exist are skipped.
                    ConfigNode node = recentFilesConfigNode.OpenChildNode("RecentFile" + i, false);

                    if (node != null)
                    {
                        node.SetValue("FileName", recentFile.FileName);
                        ++i;
                    }
                }
            }

            try
            {
                recentFilesConfigNode.SaveAs(fileName);
            }
            catch (IOException)
            {
            }
        }

        /// <summary>
        /// Files that don't exist are ignored; a re-added file replaces its old entry and goes to
        /// the front.
        /// </summary>
        public new void Add(RecentFile value)
        {
            if (!File.Exists(value.FileName))

                return;

            foreach (RecentFile current in this)
            {
                if (string.Compare(current.FileName, value.FileName, true) == 0)
                {
                    // Returns right after changing the collection, so the running enumeration does
                    // not continue over it.
                    Remove(current);
                    Insert(0, value);
                    return;
                }
            }

            Insert(0, value);
        }

        /// <summary>
        /// Removes the entry of the file, with names compared case-insensitively as in Add;
        /// returns whether there was one.
        /// </summary>
        public bool Remove(string fileName)
        {
            foreach (RecentFile current in this)
            {
                if (string.Compare(current.FileName, fileName, true) == 0)
                {
                    return Remove(current);
                }
            }

            return false;
        }
	}
}
