using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace Zenlelio.Micro.Utilities
{
    /// <summary>
    /// The type list of a file dialog. ToString gives the string that a Windows file dialog's
    /// Filter property takes ("Name1|*.a|Name2|*.b;*.c"); the string constructor reads such a
    /// string back into filters.
    /// </summary>
    public class CommonFileDialogFilterCollection : Collection<CommonFileDialogFilter>
    {
        /// <summary>
        /// Initializes a new, empty instance of the <see cref="CommonFileDialogFilterCollection"/> class.
        /// </summary>
        public CommonFileDialogFilterCollection()
        {
        }

        /// <summary>
        /// Initializes a new instance from a dialog filter string of name and pattern pairs
        /// separated by '|', e.g. "Graphics file|*.cz".
        /// </summary>
        /// <exception cref="ArgumentException">The string does not hold name and pattern pairs.</exception>
        public CommonFileDialogFilterCollection(string filter)
        {
            if (string.IsNullOrEmpty(filter))
            {
                return;
            }

            var parts = filter.Split('|');
            if (parts.Length % 2 != 0)
            {
                throw new ArgumentException("The filter must consist of name and pattern pairs separated by '|'.", "filter");
            }

            for (int i = 0; i < parts.Length; i += 2)
            {
                this.Add(new CommonFileDialogFilter(parts[i], parts[i + 1]));
            }
        }

        /// <summary>
        /// Returns the filters in the form a Windows file dialog's Filter property takes.
        /// </summary>
        public override string ToString()
        {
            return string.Join("|", this.Select(filter => filter.ToString()));
        }
    }
}
