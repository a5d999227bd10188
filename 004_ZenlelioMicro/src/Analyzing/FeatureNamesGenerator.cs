/*
 * Collects feature names with their localized text and writes them, sorted by name, to a text file
 * as C# list source. A caller constructs it with generate true, calls Append once per feature,
 * then calls Close. When generate is false, both methods return at once. The items live in a
 * static list shared by all instances and never cleared, so every instance's entries, and every
 * earlier Close run, end up in the next output.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;

namespace Zenlelio.Micro.Analyzing
{
    public class FeatureNamesGenerator
    {
        #region FeatItem

        sealed class FeatItem
        {
            public FeatItem(string name, string nameLoc)
            {
                this.Name = name;
                this.NameLoc = nameLoc;
            }

            public string Name { get; set; }
            public string NameLoc { get; set; }

        }
        static List<FeatItem> names = new List<FeatItem>();

        #endregion

        #region FeatItemSort

        /// <summary>
        /// Orders items by Name with string.CompareTo, which compares culture-sensitively.
        /// </summary>
        sealed class FeatItemSort : IComparer<FeatItem>
        {
            public FeatItemSort()
            {
            }

            public delegate int TwoArgDelegate(FeatItem arg1, FeatItem arg2);

            TwoArgDelegate myCompare = delegate(FeatItem a, FeatItem b)
            {
                return (a.Name.CompareTo(b.Name));
            };

            public int Compare(FeatItem x, FeatItem y)
            {
                return (myCompare(x, y));
            }
        }
        #endregion


        #region Constructor

        bool generate;
        public FeatureNamesGenerator(bool generate)
        {
            this.generate = generate;
        }

        public void Append(string name, string nameLoc)
        {
            if (!generate)
                return;

            // Names listed in FeatureNamesHidden are skipped. Other duplicates are not checked, so
            // each call adds another item.
            if (FeatureNamesHidden.Names.Contains(name))
                return;


            names.Add(new FeatItem(name, nameLoc));
        }

        public void Close()
        {
            if (!generate)
                return;

            FeatItemSort sorter = new FeatItemSort();
            names.Sort(sorter);

            string fileName = @"d:\FeatureNames.txt";
            using (StreamWriter writer = new StreamWriter(fileName, false))
            {
                StringBuilder builder = new StringBuilder();

                for (int i = 0; i < names.Count; i++)
                {
                    FeatItem item = names[i];

                    // Each item becomes a quoted, indented entry padded to 50 characters, followed
                    // by its index and localized text. For example, Area at index 0 with text
                    // Fläche gives the quoted entry, spaces up to column 50, then // 0: Fläche.
                    string name = string.Format("            \"{0}\",", item.Name);
                    name = name.PadRight(50, ' ');
                    builder.AppendFormat("{0}// {1}: {2}\r\n", name, i, item.NameLoc);
                }

                writer.WriteLine("\r\n        private static List<string> names = new List<string>()\r\n        {\r\n");
                writer.WriteLine(builder.ToString());
                writer.WriteLine("\r\n        };\r\n");

                writer.Close();
            }
        }

        #endregion
 
    }
}
