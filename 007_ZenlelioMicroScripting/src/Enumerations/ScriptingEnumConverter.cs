/*
 * Converts scripting filter, Sobel and addition modes to the processing NormalizeMode by member
 * name. Each value's name is parsed as a NormalizeMode, so a name that NormalizeMode lacks makes
 * Enum.Parse throw ArgumentException.
 */
using System;
using Zenlelio.Micro.Scripting.Enumerations;
using Zenlelio.Micro.Processing;

namespace Zenlelio.Micro.Scripting.Enumerations
{
    internal static class ScriptingEnumConverter
    {
        internal static NormalizeMode ToBaseEnum(this ZenFilteringMode scriptingEnumItem)
        {
            var itemAsString = scriptingEnumItem.ToString();
            // An undefined numeric input turns into digits, which Enum.Parse accepts as a number
            // and casts without checking.
            return (NormalizeMode)Enum.Parse(typeof(NormalizeMode), itemAsString);
        }

        internal static NormalizeMode ToBaseEnum(this ZenSobelMode scriptingEnumItem)
        {
            var itemAsString = scriptingEnumItem.ToString();
            return (NormalizeMode)Enum.Parse(typeof(NormalizeMode), itemAsString);
        }

        internal static NormalizeMode ToBaseEnum(this ZenAdditionMode scriptingEnumItem)
        {
            var itemAsString = scriptingEnumItem.ToString();
            return (NormalizeMode)Enum.Parse(typeof(NormalizeMode), itemAsString);
        }
    }
}
