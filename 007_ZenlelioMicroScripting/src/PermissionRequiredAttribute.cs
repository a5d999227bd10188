/*
 * Names the permission a user needs to run a script command.
 */
using System;

namespace Zenlelio.Micro.Scripting
{
    /// <summary>
    /// Declares the permission a script command requires.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false)]
    public sealed class PermissionRequiredAttribute : Attribute
    {
        public PermissionRequiredAttribute(CategoryPermissions permission)
        {
            this.Permission = permission;
        }

        public CategoryPermissions Permission { get; private set; }
    }
}
