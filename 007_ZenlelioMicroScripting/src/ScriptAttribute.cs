/*
 * Marks a method as a script command: the name scripts call it by, the version of the command, the
 * type it returns (none for a command without result) and a description for the script editor.
 */
using System;

namespace Zenlelio.Micro.Scripting
{
    /// <summary>
    /// Declares a method as a script command.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false)]
    public sealed class ScriptAttribute : Attribute
    {
        public ScriptAttribute(string name, string version, string description)
            : this(name, version, null, description)
        {
        }

        public ScriptAttribute(string name, string version, Type returnType, string description)
        {
            this.Name = name;
            this.Version = version;
            this.ReturnType = returnType;
            this.Description = description;
        }

        public string Name { get; private set; }

        public string Version { get; private set; }

        /// <summary>Null for a command that returns nothing.</summary>
        public Type ReturnType { get; private set; }

        public string Description { get; private set; }
    }
}
