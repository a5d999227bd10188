/*
 * Fills the fields and properties of a host object that carry a PlugInHostAttribute with plug-in
 * instances, and empties them again. GetHostMembers walks the host type and each of its base
 * types, and InitializePlugIns looks up the plug-in types registered under each member's contract
 * name. A list member collects one new instance of every plug-in. Any other member gets the first
 * instance that fits its type. UninitializePlugIns disposes whatever the same members hold, then
 * clears the lists or sets single members to null.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace Zenlelio.Micro.Reflection
{
    /// <summary>
    /// Fills the fields and properties of a host that carry a <see cref="PlugInHostAttribute"/> with the plug-ins
    /// registered for the attribute's contract type (by its full name) or key: a list gets one instance of each
    /// plug-in, any other member the first plug-in that fits its type.
    /// </summary>
    internal class PlugInInitializer
    {
        /// <summary>
        /// DeclaredOnly, combined with the BaseType loop in GetHostMembers, yields each member
        /// once, at its declaring type, including private members of base types.
        /// </summary>
        private const BindingFlags HostMemberFlags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        public void InitializePlugIns(object host)
        {
            foreach (var member in GetHostMembers(host.GetType()))
            {
                var attribute = (PlugInHostAttribute)member.GetCustomAttribute(typeof(PlugInHostAttribute), false);
                // A contract type takes precedence over the key, and its full name is used as the
                // lookup name.
                string contractName = attribute.ContractType != null ? attribute.ContractType.FullName : attribute.Key;
                TypesCollection types = AssemblyAttributeReflector.Instance.GetTypesForPlugIn(contractName);
                // A null result from the lookup leaves this member exactly as it was.
                if (types == null)
                {
                    continue;
                }

                Type memberType = GetMemberType(member);
                var list = GetValue(member, host) as IList;
                // A missing list is created only when the declared type is a concrete IList;
                // Activator.CreateInstance then needs a public parameterless constructor.
                if (list == null && typeof(IList).IsAssignableFrom(memberType) && !memberType.IsAbstract && !memberType.IsInterface)
                {
                    list = (IList)Activator.CreateInstance(memberType);
                    SetValue(member, host, list);
                }

                foreach (TypeInformation info in types.Values)
                {
                    object plugIn = info.CreateInstance();
                    // An existing list is not cleared first, so the new plug-ins are appended to
                    // whatever it already holds.
                    if (list != null)
                    {
                        list.Add(plugIn);
                    }
                    else if (memberType.IsInstanceOfType(plugIn))
                    {
                        // For a single member, instances that do not fit its type are skipped, and
                        // the loop stops at the first one that fits.
                        SetValue(member, host, plugIn);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Empties the host members again; plug-ins that are disposable are disposed.
        /// </summary>
        public void UninitializePlugIns(object host)
        {
            foreach (var member in GetHostMembers(host.GetType()))
            {
                object value = GetValue(member, host);
                var list = value as IList;
                if (list != null)
                {
                    foreach (object plugIn in list)
                    {
                        (plugIn as IDisposable)?.Dispose();
                    }

                    // The list is cleared rather than replaced, so the same list object stays on
                    // the host for a later InitializePlugIns.
                    list.Clear();
                }
                else if (value != null)
                {
                    (value as IDisposable)?.Dispose();
                    // SetValue skips properties without a setter, so such a member keeps referring
                    // to the disposed plug-in.
                    SetValue(member, host, null);
                }
            }
        }

        private static IEnumerable<MemberInfo> GetHostMembers(Type hostType)
        {
            for (Type type = hostType; type != null; type = type.BaseType)
            {
                foreach (var member in type.GetFields(HostMemberFlags))
                {
                    if (member.IsDefined(typeof(PlugInHostAttribute), false))
                    {
                        yield return member;
                    }
                }

                foreach (var member in type.GetProperties(HostMemberFlags))
                {
                    if (member.IsDefined(typeof(PlugInHostAttribute), false))
                    {
                        yield return member;
                    }
                }
            }
        }

        private static Type GetMemberType(MemberInfo member)
        {
            // GetHostMembers returns only fields and properties, so any member that is not a
            // FieldInfo is a PropertyInfo.
            return member is FieldInfo field ? field.FieldType : ((PropertyInfo)member).PropertyType;
        }

        private static object GetValue(MemberInfo member, object host)
        {
            return member is FieldInfo field ? field.GetValue(host) : ((PropertyInfo)member).GetValue(host, null);
        }

        private static void SetValue(MemberInfo member, object host, object value)
        {
            if (member is FieldInfo field)
            {
                field.SetValue(host, value);
            }
            else if (((PropertyInfo)member).CanWrite)
            {
                ((PropertyInfo)member).SetValue(host, value, null);
            }
        }
    }
}
