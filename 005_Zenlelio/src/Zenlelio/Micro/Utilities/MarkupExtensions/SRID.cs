/*
 * Resource identifiers passed to SR.Get to obtain the messages for the exceptions thrown by the
 * markup-extension checks and the converter.
 */
namespace Zenlelio.Micro.Utilities.MarkupExtensions
{
    internal static class SRID
    {
        internal static string MarkupExtensionResourceKey = "MarkupExtensionResourceKey";

        internal static string MarkupExtensionDynamicOrBindingInCollection = "MarkupExtensionDynamicOrBindingInCollection";

        internal static string MarkupExtensionDynamicOrBindingOnClrProp = "MarkupExtensionDynamicOrBindingOnClrProp";

        internal static string MustBeOfType = "MustBeOfType";
    }
}
