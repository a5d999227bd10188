/*
 * Exposes the institution record of the metadata as string properties, each reading and writing
 * one named value through the inherited GetValue and SetValue under the "Institution" schema path.
 * Every getter passes string.Empty as its fallback. Clone hands a fresh instance to AddClonedItems
 * so that the copy carries this store's items.
 */
namespace Zenlelio.Micro.Metadata {
    //---------------------------------------------------------------------
    public class InformationInstitutionMetadata : MetadataStore {
        /// <summary>
        /// The key is the property's own name. The same pattern holds for every property in this
        /// class, so changing a key string changes where that value is stored and read.
        /// </summary>
        public string Name {
            get {
                return this.GetValue("Name", string.Empty);
            }
            set {
                this.SetValue("Name", value);
            }
        }

        public string Email {
            get {
                return this.GetValue("Email", string.Empty);
            }
            set {
                this.SetValue("Email", value);
            }
        }

        public string Phone {
            get {
                return this.GetValue("Phone", string.Empty);
            }
            set {
                this.SetValue("Phone", value);
            }
        }

        public string Fax {
            get {
                return this.GetValue("Fax", string.Empty);
            }
            set {
                this.SetValue("Fax", value);
            }
        }

        public string Address {
            get {
                return this.GetValue("Address", string.Empty);
            }
            set {
                this.SetValue("Address", value);
            }
        }

        public string ZIP {
            get {
                return this.GetValue("ZIP", string.Empty);
            }
            set {
                this.SetValue("ZIP", value);
            }
        }

        public string City {
            get {
                return this.GetValue("City", string.Empty);
            }
            set {
                this.SetValue("City", value);
            }
        }

        public string Country {
            get {
                return this.GetValue("Country", string.Empty);
            }
            set {
                this.SetValue("Country", value);
            }
        }

        public string Logo {
            get {
                return this.GetValue("Logo", string.Empty);
            }
            set {
                this.SetValue("Logo", value);
            }
        }

        /// <summary>
        /// Builds an empty instance and lets the base class copy this store's items into it through
        /// AddClonedItems. The result is a separate object of this type, not this one.
        /// </summary>
        public InformationInstitutionMetadata Clone() {
            var clone = new InformationInstitutionMetadata();
            this.AddClonedItems(clone);
            return clone;
        }

        /// <summary>
        /// The single-element path places all keys of this class under "Institution". The
        /// properties depend on it, because they pass only bare names such as "City".
        /// </summary>
        protected override string[] GetSchemaPath() {
            return new string[] { "Institution" };
        }
    }
}
