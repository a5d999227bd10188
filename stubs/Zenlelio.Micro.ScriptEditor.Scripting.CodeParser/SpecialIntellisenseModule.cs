// Stands in for the script editor's code parser registry (absent assembly): the names that code
// completion offers without an import (Zen, ZenImage, ...), each with its kind and the assembly of its type.
using System.Collections.Generic;
using System.Reflection;

namespace Zenlelio.Micro.ScriptEditor.Scripting.CodeParser
{
    public static class SpecialIntellisenseModule
    {
        private static readonly Dictionary<string, KeyValuePair<MemberTypes, string>> objects = new Dictionary<string, KeyValuePair<MemberTypes, string>>();

        /// <summary>
        /// Registers a name whose type has the same name.
        /// </summary>
        public static void AddSpecialIntellisenseObject(string name, MemberTypes memberType, string assemblyName)
        {
            AddSpecialIntellisenseObject(name, name, memberType, assemblyName);
        }

        /// <summary>
        /// Registers a name and the type it stands for (the type name qualified by the assembly);
        /// a second registration of the name replaces the first.
        /// </summary>
        public static void AddSpecialIntellisenseObject(string name, string typeName, MemberTypes memberType, string assemblyName)
        {
            lock (objects)
            {
                objects[name] = new KeyValuePair<MemberTypes, string>(memberType, typeName + ", " + assemblyName);
            }
        }
    }
}
