/*
 * Provides keyed observable collections whose string keys ignore case, by giving the base a
 * comparer that matches keys with ordinal case-insensitive equality and hashes them through their
 * invariant upper-case form.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Zenlelio.Micro.Core;

namespace Zenlelio.Micro
{
    [Serializable]
    internal class CaseInsensitiveEqualityComparer : EqualityComparer<string>
    {
        public override bool Equals(string a, string b)
        {
            return String.Equals(a, b, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Keys such as "Name" and "NAME" upper-case to the same string and so hash alike; null
        /// hashes to 0.
        /// </summary>
        public override int GetHashCode(string item)
        {
            if (item == null)
            {
                return 0;
            }

            return item.ToUpperInvariant().GetHashCode();
        }
    }

    public abstract class CaseInsensitiveObservableKeyedCollection<TItem> : ObservableKeyedCollection<string, TItem>
    {
        protected CaseInsensitiveObservableKeyedCollection()
            : base(new CaseInsensitiveEqualityComparer(), 10)
        {
        }
    }
}
