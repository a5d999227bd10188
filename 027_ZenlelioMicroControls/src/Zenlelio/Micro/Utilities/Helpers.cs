using System;
using System.Linq;
using System.Windows;

namespace Zenlelio.Micro.Utilities
{
    public static partial class Helpers
    {
        #region Convert uielements from uiconfiguration source

        public static UIElement UIElementFromSource(string source)
        {
            if (string.IsNullOrEmpty(source)) return null;

            // A null or empty source yields null rather than a view, so callers must check for
            // null before adding the result.
            return (UIElement)Zenlelio.Micro.App.ObbevikApplication.Current.ResolveView(new Zenlelio.Micro.Mvc.ViewRequest(source));
        }

        #endregion
    }
}
