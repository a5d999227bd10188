#region Using Directives

using System;
using System.Collections.Generic;
using System.Globalization;

#endregion Using Directives

namespace Zenlelio.Micro
{
    /// <summary>
    /// This class is to be used to sort collections of cultures based on the comparison of
    /// the CultureInfo.NativeName
    /// </summary>
    public class CultureInfoNativeNameComparer : IComparer<CultureInfo>
    {
        /// <summary>
        /// Compares two cultures based on their native names.
        /// </summary>
        /// <param name="info1"></param>
        /// <param name="info2"></param>
        /// <returns></returns>
        public int Compare(CultureInfo info1, CultureInfo info2)
        {
            // The ordinal comparison orders by code point, not by any culture's rules, and a null
            // culture throws.
            return string.Compare(info1.NativeName, info2.NativeName, StringComparison.Ordinal);
        }
    }
}
