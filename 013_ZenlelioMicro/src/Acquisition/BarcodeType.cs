/*
 * Describes one barcode symbology the slide reader can decode: an internal name, a display name,
 * an activation flag and an integer that maps it to the decoder. The name, display name and
 * activation properties raise change notifications for data binding. Each type saves itself as an
 * XML element named after its type name, so that name acts as the key and must be set before
 * loading. GetDisplayName supplies fixed English names for known types.
 */
using System;
using System.ComponentModel;
using System.Windows;

using Zenlelio.Micro;
using Zenlelio.Micro.Acquisition;

namespace Zenlelio.Micro.Acquisition {
    /// <summary>
    /// Represents the underlying code type and whether the decoding of this kind of code is enabled
    /// <remarks>
    /// Mapping BarcodeTypeName and Value is according to ImageProcessingHardware interface.
    /// </remarks>
    /// </summary>
	public class BarcodeType : BindableObject, IXPersistable, ICloneable {
		string typeName;
		string typeDisplayName;
		bool activation;
		int valueBarcode;

        /// <summary>
        /// Construction with initialization
        /// </summary>
        /// <param name="Name"> information of bar code type name</param>
        /// <param name="DisplayName"> Display Name for information of bar code type</param>
        /// <param name="State"> Activation state</param>
        /// <param name="ValueBarcode"> Value according to ScanRegion::BarcodeType enum.</param>
        public BarcodeType(string Name, string DisplayName, bool State, int ValueBarcode) {
            // Set through the properties, so change notifications already fire for each value
            // during construction.
            this.BarcodeTypeName = Name;
            this.BarcodeTypeDisplayName = DisplayName;
            this.Activation = State;
            this.valueBarcode = ValueBarcode;
        }

        /// <summary>
        /// Gets or sets the Name from type. If value was changed an event OnPropertyChanged is raised.
        /// </summary>
        /// <value>The Type name.</value>
        public string BarcodeTypeName {
			get { return typeName; }
			set {
				// Notifies only on a real change, so assigning the same value again raises no
				// event.
				if (typeName != value) {
					typeName = value;
					OnPropertyChanged("BarcodeTypeName");
				}
			}
		}

        /// <summary>
        /// Gets or sets the Display name of the type. If value was changed an event OnPropertyChanged is raised.
        /// </summary>
        /// <value>The Type display name.</value>
        public string BarcodeTypeDisplayName {
			get { return typeDisplayName; }
			set {
				if (typeDisplayName != value) {
					typeDisplayName = value;
					OnPropertyChanged("BarcodeTypeDisplayName");
				}
			}
		}

        /// <summary>
        /// Gets or sets whether the barcode type is activated. If value was changed an event OnPropertyChanged is raised.
        /// </summary>
        /// <value><c>true</c> if barcode type is activated; otherwise, <c>false</c>.</value>
        public bool Activation {
			get { return activation; }
			set {
				if (activation != value) {
					activation = value;
					OnPropertyChanged("Activation");
				}
			}
		}

        /// <summary>
        /// Gets or sets the value, which is used to map the barcode type to the underliying barcode decoder.
        /// </summary>
        /// <value> int value</value>
        public int ValueBarcode {
            get { return valueBarcode; }
            // Unlike the other properties, a change here is not announced through
            // OnPropertyChanged.
            set {
                if (valueBarcode != value) {
                    valueBarcode = value;
                }
            }
        }

        /// <summary>
        /// This function creates a default display name out of string according
        /// to the enumeration scan type in ImageProcessingHardware.cs
        /// this function should not be used in the context of localization
        /// </summary>
        public static string GetDisplayName(string Name) {
			// Every case overwrites this initial value, so it is never returned.
			string displayName = "unknown";
			switch (Name) {
				case "BT_Code39":
					displayName = "Code 39 (ASCII encoding)";
					break;
				case "BT_Code93":
					displayName = "Code 93 (ASCII encoding)";
					break;
				case "BT_Code128":
					displayName = "Code 128 (UCC/EAN 128) (ASCII encoding)";
					break;
				case "BT_Inter2of5":
					displayName = "Code interleaved 2 of 5";
					break;
				case "BT_EAN8":
					displayName = "EAN 8 (Numeric encoding)";
					break;
				case "BT_EAN13":
					displayName = "EAN 13 (Numeric encoding)";
					break;
				case "BT_UPCA":
					displayName = "UPC-A (Numeric encoding)";
					break;
				case "BT_DataMatrix":
					displayName = "Data Matrix";
					break;
				case "BT_PDF417":
					displayName = "PDF417 (Standard encoding type)";
					break;
				case "BT_QRCode":
					displayName = "QR (QR code Model 1, 2 encoding)";
					break;
				case "BT_MicroQRCode":
					displayName = "Micro QR (QR code Model 1, 2 encoding)";
					break;
				default:
					// Unknown names lose their first three characters, which removes a prefix such
					// as the one in "BT_Aztec" and gives "Aztec". A name shorter than three
					// characters makes Substring throw. A null name also reaches this branch and
					// throws.
					displayName = Name.Substring(3);
					break;
			}
			return displayName;
		}

		#region IXPersistable Member

		void IXPersistable.LoadFromXml(IXStorage st) {

			// Looked up by the current type name; if no element has that name, nothing changes.
			// Each value is read only when present, so missing entries keep their current values.
			IXStorage data = st.GetElement(this.BarcodeTypeName);
			if (data != null) {
                if (data.HasElement("DisplayName"))
                    this.BarcodeTypeDisplayName = data.GetElementValue("DisplayName", this.BarcodeTypeName);
				if (data.HasElement("Activation"))
					this.Activation = data.GetElementValue("Activation", true);
				if (data.HasElement("Value"))
					this.ValueBarcode = data.GetElementValue("Value", 0);
			}
		}

		void IXPersistable.SaveToXml(IXStorage st) {
			// Mirrors LoadFromXml: a child element named after the type name holds the three
			// values under the same keys.
			IXStorage data = st.AddElement(this.BarcodeTypeName);
			if (data != null) {
				data.SetElementValue("DisplayName", this.BarcodeTypeDisplayName);
				data.SetElementValue("Activation", this.Activation);
                data.SetElementValue("Value", this.ValueBarcode);
            }
		}
		#endregion
		#region ICloneable Member
		public object Clone() {
			// Builds a separate instance with the same four values. Handlers attached to the
			// original's change event are not carried over.
			BarcodeType clone = new BarcodeType(this.BarcodeTypeName, this.BarcodeTypeDisplayName
				, this.Activation, this.ValueBarcode);
			return clone;
		}

        #endregion
    }
}
