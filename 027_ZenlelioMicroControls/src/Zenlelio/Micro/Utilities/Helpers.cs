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

        /// <summary>
        /// As <see cref="UIElementFromSource(string)"/>, with the wait cursor on <paramref name="owner"/>
        /// while the view is created (the owner's cursor is restored afterwards), as ObjectFromString does.
        /// </summary>
        public static UIElement UIElementFromSource(string source, FrameworkElement owner)
        {
            System.Windows.Input.Cursor oldCursor = owner?.Cursor;
            try
            {
                if (owner != null)
                {
                    owner.Cursor = System.Windows.Input.Cursors.Wait;
                }

                return UIElementFromSource(source);
            }
            finally
            {
                if (owner != null)
                {
                    owner.Cursor = oldCursor;
                }
            }
        }

        #endregion
    }
}
