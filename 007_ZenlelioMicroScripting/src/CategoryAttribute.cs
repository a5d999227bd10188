/*
 * Names the category under which the script editor lists a script command.
 */
using System;

namespace Zenlelio.Micro.Scripting
{
    /// <summary>
    /// Declares the category of a script command.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false)]
    public sealed class CategoryAttribute : Attribute
    {
        public CategoryAttribute(ScriptCategory category)
        {
            this.Category = category;
        }

        public ScriptCategory Category { get; private set; }
    }
}
