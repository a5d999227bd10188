/*
 * Parses and holds a two-part identifier made of a primary part and an optional secondary part,
 * joined with a dot into Id. The string constructor splits on '.' or, only when no dot is present,
 * on ':', and keeps just the first two pieces; the two-part constructor takes the parts as given.
 * Equality and hashing compare the parts rather than Id and treat null and empty parts alike,
 * while ToString and Contains work on the joined Id.
 */
using System;
using System.Linq;

namespace Zenlelio.Micro
{
    public sealed class ComponentId
    {
        private readonly string primary = string.Empty;
        private readonly string secondary = string.Empty;
        private readonly string totalId = string.Empty;

        public ComponentId( string id )
        {
            string[] split = null;
            // A dot wins over a colon, so "a.b:c" splits into "a" and "b:c". A null id throws here
            // because Contains is called on it.
            if (id.Contains("."))
            {
                split = id.Split('.');
            }
            else if(id.Contains(":"))
            {
                split = id.Split(':');
            }

            // Split returns at least one piece, so the else branch runs only for an id with
            // neither separator. Pieces past the second are dropped: "a.b.c" gives primary "a",
            // secondary "b" and Id "a.b".
            if( split != null && split.Length > 0 )
            {
                primary = split[0];
                if (split.Length > 1)
                    secondary = split[1];
            }
            else
            {
                primary = id;
            }
            // The joined form always uses a dot, so "a:b" yields Id "a.b", and "a." leaves an
            // empty secondary and Id "a".
            if (!String.IsNullOrEmpty(secondary))
            {
                totalId = primary + "." + secondary;
            }
            else
            {
                totalId = primary;
            }
        }

        public ComponentId( string primary, string secondary )
        {
            this.primary = primary;
            this.secondary = secondary;
            if (!String.IsNullOrEmpty(this.secondary))
            {
                totalId = this.primary + "." + this.secondary;
            }
            else
            {
                totalId = this.primary;
            }
        }

        public string Id { get{ return totalId; } }

        public string Primary
        {
            get{ return primary; } 
        }

        public string Secondary
        {
            get{ return secondary; }         
        }

        public static bool IsNullOrEmpty( ComponentId componentId  )
        {
            // Id is null or empty only when both parts are null or empty, for example after new
            // ComponentId("").
            return ( componentId == null || String.IsNullOrEmpty(componentId.Id) );
        }

        public static ComponentId FromString( string id )
        {
            return new ComponentId(id);
        }

        public static bool operator == (ComponentId left, ComponentId right)
        {
            if (ReferenceEquals(left, right))
            {
                return true;
            }

            // If one is null, but not both, return false.
            if (((object)left == null) || ((object)right == null))
            {
                return false;
            }

            // Here null and empty parts count as equal, so a null secondary matches an empty one.
            // Equals uses this same comparison.
            return ( left.primary == right.primary || ( String.IsNullOrEmpty(left.primary) && String.IsNullOrEmpty(right.primary) ) ) 
                   && ( left.secondary == right.secondary || (String.IsNullOrEmpty(left.secondary) && String.IsNullOrEmpty(right.secondary)) );
        }

        public static bool operator != (ComponentId left, ComponentId right)
        {
            return !(left == right);
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            var aComponentId = obj as ComponentId;
            if ((object)aComponentId == null)
            {
                return false;
            }

            return this == aComponentId;
        }

        public override int GetHashCode()
        {
            // A null or empty secondary hashes as the primary alone, matching == treating those
            // secondaries as equal.
            if( String.IsNullOrEmpty(secondary) )
            {
                return primary.GetHashCode();
            }
            return primary.GetHashCode() ^ secondary.GetHashCode();
        }

        public override string ToString()
        {
            return totalId;
        }

        public bool Contains(string subString)
        {
            return Contains( subString, false );
        }

        public bool Contains(string subString, bool ignoreCase)
        {
            if (!ignoreCase)
            {
                // Searches the joined Id, so Contains(":") is false for an id built from "a:b".
                return totalId.Contains(subString);
            }
            return totalId.ToLower().Contains(subString.ToLower());
        }

        public ComponentId Clone()
        {
            // The copy rebuilds Id from the same parts, so it compares equal to the original.
            return new ComponentId( this.primary, this.secondary );
        }
    }
}
