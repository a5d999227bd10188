/*
 * Holds a user's identifying and contact details. The Id is a plain field written as an XML
 * attribute. Every other property is a string kept in the base store by key, with an empty string
 * as the fallback when the key is absent. Load, save and clone each extend the base behaviour only
 * to carry the Id across.
 */
namespace Zenlelio.Micro.Metadata
{
    public class InformationUserMetadata : MetadataStore
    {
        /// <summary>
        /// Starts as "0", so a user created in code, or loaded from an element without an Id
        /// attribute, still has an Id.
        /// </summary>
        string id = "0";

        public string Id
        {
            get
            {
                return id;
            }
            set
            {
                id = value;
            }
        }
        
        public string FirstName
        {
            get
            {
                // Like the other string properties below, falls back to an empty string, so an
                // absent key and a key stored as empty read the same.
                return GetValue("FirstName", string.Empty);
            }
            set
            {
                SetValue("FirstName", value);
            }
        }

        public string LastName
        {
            get
            {
                return GetValue("LastName", string.Empty);
            }
            set
            {
                SetValue("LastName", value);
            }
        }

        public string MiddleName
        {
            get
            {
                return GetValue("MiddleName", string.Empty);
            }
            set
            {
                SetValue("MiddleName", value);
            }
        }

        public string DisplayName
        {
            get
            {
                // Not derived from the name parts; CreateDisplayNameFromFirstAndLastName builds a
                // candidate but does not store it here.
                return GetValue("DisplayName", string.Empty);
            }
            set
            {
                SetValue("DisplayName", value);
            }
        }

        public string Address
        {
            get
            {
                return GetValue("Address", string.Empty);
            }
            set
            {
                SetValue("Address", value);
            }
        }

        public string City
        {
            get
            {
                return GetValue("City", string.Empty);
            }
            set
            {
                SetValue("City", value);
            }
        }

        public string Country
        {
            get
            {
                return GetValue("Country", string.Empty);
            }
            set
            {
                SetValue("Country", value);
            }
        }

        public string State
        {
            get
            {
                return GetValue("State", string.Empty);
            }
            set
            {
                SetValue("State", value);
            }
        }

        public string Institution
        {
            get
            {
                return GetValue("Institution", string.Empty);
            }
            set
            {
                SetValue("Institution", value);
            }
        }

        public string Email
        {
            get
            {
                return GetValue("Email", string.Empty);
            }
            set
            {
                SetValue("Email", value);
            }
        }

        public string Phone
        {
            get
            {
                return GetValue("Phone", string.Empty);
            }
            set
            {
                SetValue("Phone", value);
            }
        }

        public string Fax
        {
            get
            {
                return GetValue("Fax", string.Empty);
            }
            set
            {
                SetValue("Fax", value);
            }
        }

        public string UserName
        {
            get
            {
                return GetValue("UserName", string.Empty);
            }
            set
            {
                SetValue("UserName", value);
            }
        }

        public InformationUserMetadata Clone()
        {
            InformationUserMetadata result = new InformationUserMetadata();
            AddClonedItems(result);
            return result;
        }

        public string CreateDisplayNameFromFirstAndLastName()
        {
            // Joins FirstName and LastName, adding the space only when FirstName is non-empty: "A"
            // and "B" give "A B", an empty FirstName with "B" gives "B", and "A" with an empty
            // LastName gives "A " with the space kept. MiddleName is not used.
            string result = string.Empty;
            result += FirstName;
            if (!string.IsNullOrEmpty(result))
            {
                result += " ";
            }
            result += LastName;
            return result;
        }

        protected override void AddClonedItems(MetadataStore store)
        {
            base.AddClonedItems(store);

            InformationUserMetadata cloned = store as InformationUserMetadata;

            if (cloned != null)
            {
                // Id is a field outside the keyed values, so it is copied here explicitly.
                cloned.Id = this.Id;
            }
        }

        protected override void LoadFromXmlCore(IXStorage st)
        {
            base.LoadFromXmlCore(st);

            // Passes the current id as the fallback value, so an element without an Id attribute
            // leaves the existing Id in place.
            id = st.GetAttributeValue("Id", id);
        }

        protected override void SaveToXmlCore(IXStorage st)
        {
            base.SaveToXmlCore(st);

            // Written as an attribute of the element after the base store has saved its values.
            st.SetAttributeValue("Id", this.id);
        }

        protected override string[] GetSchemaPath()
        {
            // Returns a new array on each call, giving the element path "User".
            return new string[] { "User" };
        }

    }
}
