using System;
using System.Collections.Generic;
using System.Linq;

namespace Zenlelio.Micro.Utilities
{
    /// <summary>
    /// One entry of a file dialog's type list: a display name and its file patterns. The patterns
    /// are given as a list separated by ';' or ',' ("*.jpg;*.jpeg", ";*.czsht", "csv"); a bare
    /// extension becomes "*.ext".
    /// </summary>
    public class CommonFileDialogFilter
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CommonFileDialogFilter"/> class.
        /// </summary>
        /// <param name="displayName">The name shown in the dialog.</param>
        /// <param name="extensionList">The file patterns.</param>
        public CommonFileDialogFilter(string displayName, string extensionList)
        {
            this.DisplayName = displayName ?? string.Empty;
            this.Extensions = new List<string>();
            if (!string.IsNullOrEmpty(extensionList))
            {
                foreach (var item in extensionList.Split(new[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    var pattern = item.Trim();
                    if (pattern.Length == 0)
                    {
                        continue;
                    }

                    if (pattern.IndexOfAny(new[] { '*', '?' }) < 0)
                    {
                        pattern = "*." + pattern.TrimStart('.');
                    }

                    if (!this.Extensions.Contains(pattern, StringComparer.OrdinalIgnoreCase))
                    {
                        this.Extensions.Add(pattern);
                    }
                }
            }
        }

        /// <summary>Gets the name shown in the dialog.</summary>
        public string DisplayName { get; private set; }

        /// <summary>Gets the file patterns, e.g. "*.czi".</summary>
        public IList<string> Extensions { get; private set; }

        /// <summary>
        /// Returns the entry in the form a Windows file dialog's Filter takes: "Name|*.a;*.b".
        /// </summary>
        public override string ToString()
        {
            return this.DisplayName.Replace("|", " ") + "|" + string.Join(";", this.Extensions);
        }
    }
}
