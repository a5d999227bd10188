using System.Collections.Generic;
using System.Globalization;

namespace Zenlelio.Micro.Utilities.MarkupExtensions
{
    /// <summary>
    /// Builds the exception messages of the markup extensions from the SRID identifiers; the
    /// arguments fill the placeholders in order. An unknown identifier gives the identifier itself.
    /// </summary>
    internal static class SR
    {
        private static readonly Dictionary<string, string> Texts = new Dictionary<string, string>
        {
            { SRID.MarkupExtensionResourceKey, "The markup extension has no resource key." },
            { SRID.MarkupExtensionDynamicOrBindingInCollection, "A '{0}' cannot be used in a collection of type '{1}': only a binding can be added to a Collection<BindingBase>." },
            { SRID.MarkupExtensionDynamicOrBindingOnClrProp, "A '{0}' cannot be set on the property '{1}' of type '{2}': it can only be set on a dependency property." },
            { SRID.MustBeOfType, "'{0}' must be of type {1}." },
        };

        internal static string Get(string id, params object[] args)
        {
            string text;
            if (!Texts.TryGetValue(id, out text))
            {
                return id;
            }

            return args == null || args.Length == 0 ? text : string.Format(CultureInfo.CurrentCulture, text, args);
        }
    }
}
