using System;
using System.Diagnostics.CodeAnalysis;

namespace Zenlelio.Micro.Reflection
{
    /// <summary>
    /// Flags an item for the automated scripting interface documentation.
    /// 
    /// Note: Internally used by generator for tagging XML comments!
    /// <remarks>
    /// !!! FRAGILE !!!
    /// Used inside generated code (namespace alias "Pri.")!
    /// Do not change without thorough testing of all code generators!
    /// </remarks>
    /// </summary>
    /// <example><![CDATA[
    /// <summary>
    /// Summary of the item. Expanded on a liner.
    /// </summary>
    /// <remarks>
    /// <para>Remark about the item shall be a paragraph.</para>
    /// <para>It's recommended to have more then one paragraph.</para>
    /// </remarks>
    /// <example>
    /// <code><![CDATA[Samples are tested by default!]]></code>
    /// </example>
    ///]]></example>
    /// <seealso cref="T:Zenlelio.Micro.Reflection.LocalizedDescriptionAttribute"/>
    /// <seealso cref="T:Zenlelio.Micro.Reflection.LocalizedEnumAttribute"/>
    /// <seealso cref="T:Zenlelio.Micro.Reflection.LocalizedCategoryAttribute"/>
    /// <seealso cref="T:Zenlelio.Micro.Reflection.LocalizedNameAttribute"/>
    [SuppressMessage("Microsoft.Design", "CA1019:DefineAccessorsForAttributeArguments", Justification = "Argument is read from XMLDOC tags by reflection. They dont need an accessor.")]
    [AttributeUsage(AttributeTargets.All, AllowMultiple = false)]
    public sealed class ScriptingAPIAttribute : Attribute
    {
    }
}
