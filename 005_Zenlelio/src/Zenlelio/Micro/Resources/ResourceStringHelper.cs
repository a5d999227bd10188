using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Resources;

namespace Zenlelio.Micro.Resources
{
    /// <summary>
    /// Helper to ease the usage of resource strings.
    /// <para>
    /// Example of how to access a string.
    /// <code>
    /// var s = Resource.ResourceManager.GetString(ResourceStringHelper.MakeValidLocalizeId(Resource.ErrorNoDataSegment0To7Clock));
    /// </code>
    /// </para>
    /// <para>Example of resource string referenced in tooltip.</para>
    /// <para>Note that the resource is not directly referenced.</para>
    /// <para>
    /// <code>
    /// <![CDATA[
    /// <Setter Property="ToolTip" Value="{Binding Source={mscorlib:String ResourceManager.BaseName}, Path=Rm, StringFormat={x:Static resources:ResourceStringHelper.MakeValidLocalizeId}}" />
    /// ]]>
    /// </code>
    /// </para>
    /// </summary>
    public static class ResourceStringHelper
    {
        /// <summary>
        /// Gets a string value by its key.
        /// </summary>
        public static string? GetString(ResourceManager rm, string localizeId)
        {
            // Keys are cleaned first so callers may pass dotted ids directly.
            var asMadeValidId = MakeValidLocalizeId(localizeId);
            // Looks up under the current UI culture; returns null when no key matches.
            return rm.GetString(asMadeValidId, CultureInfo.CurrentUICulture);
        }

        /// <summary>
        /// Ensures that a respurce Id contains only chars that fir to the given resource manager.
        /// </summary>
        public static string MakeValidLocalizeId(this string id)
        {
            // Ids without a dot are returned unchanged, avoiding a new string.
            if (!id.Contains("."))
            {
                return id;
            }

            // Resource keys here use underscores where ids use dots, e.g. "Error.NoData" becomes
            // "Error_NoData".
            return id.Replace('.', '_');
        }
    }
}
