/*
 * Wraps one string identifier, built from a Guid through the invariant converter, from a security
 * identifier's string value, or from any string. Equality, hashing and ToString all use only that
 * string. The default value holds null and counts as empty.
 */
using System;
using System.Security.Principal;

namespace Zenlelio.Micro.Security
{
    /// <summary>
    /// Represents generic Id. Currently implemented by wrapping System.Guid and System.Security.Principal.SecurityIdentifier.
    /// </summary>
    public struct GenId
    {
        private readonly string id;
        public GenId(string s) => id = s;
        public GenId(System.Guid guid)
        {
            id = Utilities.PropertyConverter.GetInvariantStringFromGuid(guid);
        }
        public GenId(SecurityIdentifier securityIdentifier)
        {
            id = securityIdentifier.Value;
        }
        public static GenId Empty => default;
        /// <summary>
        /// Only a default value, or one built from a null string, is empty; an empty string is not.
        /// </summary>
        public bool IsEmpty => id == null;
        /// <summary>
        /// String equality is ordinal and case-sensitive, so "ABC" and "abc" make different ids.
        /// </summary>
        public static bool operator ==(GenId id1, GenId id2) => id1.id == id2.id;
        public static bool operator !=(GenId id1, GenId id2) => !(id1 == id2);
        public static GenId NewGuid() => new(Guid.NewGuid());
        public static GenId Parse(string arg) => new(arg);
        public override bool Equals(object obj) => obj is GenId && id == ((GenId)obj).id;
        public override int GetHashCode() => id?.GetHashCode() ?? 0;
        public override string ToString() => id;
    }
}
