/*
 * Holds one selectable camera option as an index, an identifier and a display text, and lets it be
 * compared, cloned and persisted. There are two persistence paths, one through an XmlElement and
 * one through IXStorage. Both write only Index and Identifier, and on load both copy the
 * identifier into the display text. An item saved with a custom display text therefore comes back
 * showing its identifier. Such a loaded item no longer Equals the saved one, because Equals also
 * compares DisplayText.
 */
using System;
using System.Xml;
using System.Xml.XPath;
using Zenlelio.Micro.Interfaces;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Devices
{
	/// <summary>
	/// Represents one item in a list, for example the pixel type of a camera
	/// </summary>
	public class CameraItem : IXmlDomPersistable, ICloneable, IXPersistable
	{
		#region Fields
		/// <summary>
		/// Index and identifier change after construction only through Clone and the two
		/// LoadFromXml methods; only displayText has a public setter.
		/// </summary>
		private int index;
		private string identifier;
		private string displayText;
		#endregion

		#region Construction and finalization
		/// <summary>
		/// Initializes a new instance of the <see cref="CameraItem"/> class.
		/// </summary>
		public CameraItem()
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="CameraItem"/> class.
		/// </summary>
		/// <param name="index">
		/// Index of a list item
		/// </param>
		/// <param name="identifier">
		/// Name of a list item
		/// </param>
		/// <param name="displayText">
		/// Text for GUI representation
		/// </param>
		public CameraItem(int index, string identifier, string displayText)
		{
			this.index = index;
			this.identifier = identifier;
			this.displayText = displayText;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="CameraItem"/> class.
		/// UI text set to identifier
		/// </summary>
		/// <param name="index">
		/// Index of a list item
		/// </param>
		/// <param name="identifier">
		/// Name of a list item
		/// </param>
		public CameraItem(int index, string identifier)
		{
			this.index = index;
			// The chained assignment sets displayText to the identifier argument and then sets the
			// identifier field, so both hold the same text: (2, "Mono16") shows "Mono16".
			this.identifier = displayText = identifier;
		}
		#endregion

		#region Properties
		/// <summary>
		/// Gets the index
		/// </summary>
		public int Index
		{
			get { return this.index; }
		}

		/// <summary>
		/// Gets the identifier
		/// </summary>
		public string Identifier
		{
			get { return this.identifier; }
		}

		/// <summary>
		/// Gets the display text
		/// </summary>
		public string DisplayText
		{
			get { return this.displayText; }
			set { this.displayText = value; }
		}
		#endregion

		#region Methods
		/// <summary>
		/// Returns a string that represents the current object.
		/// </summary>
		/// <returns>
		/// A string that represents the current object.
		/// </returns>
		public override string ToString()
		{
			// Gives {3,"Mono8"} for index 3 and identifier Mono8; the display text is not part of
			// the result.
			return "{" + this.index + ",\"" + this.identifier + "\"}";
		}


		/// <summary>
		/// Indicates whether this instance and a specified object are equal.
		/// </summary>
		/// <param name="other">
		/// Another object to compare to.
		/// </param>
		/// <filterpriority>2</filterpriority>
		public override bool Equals(object other)
		{
			// The as cast yields null both for null and for objects of another type, so both cases
			// end in false.
			CameraItem otherItem = other as CameraItem;
			if (otherItem == null)
			{
				return false;
			}

			// All three values must match, so items with the same index and identifier but
			// different display texts are unequal.
			return otherItem.Identifier == this.Identifier &&
					otherItem.Index == this.Index &&
					otherItem.DisplayText == this.DisplayText;
		}

		/// <summary>
		/// Returns the hash code for this instance.
		/// </summary>
		/// <returns>
		/// A 32-bit signed integer that is the hash code for this instance.
		/// </returns>
		/// <filterpriority>2</filterpriority>
		public override int GetHashCode()
		{
			return this.index ^ (this.identifier == null ? 0 : this.identifier.GetHashCode());
		}
		#endregion

		#region ICloneable Members
		/// <summary>
		/// Creates a new object that is a copy of the current instance.
		/// </summary>
		/// <returns>
		/// A new object that is a copy of this instance.
		/// </returns>
		public object Clone()
		{
			// The object initializer can write the private fields because it runs inside
			// CameraItem; no constructor logic is involved.
			return new CameraItem()
			{
				index = this.index,
				identifier = this.identifier,
				displayText = this.displayText
			};
		}
		#endregion

		#region IXmlDomPersistable Members
		/// <summary>
		/// Saves the information about this instance to the specified
		/// XML element using the specified XML document.
		/// </summary>
		/// <param name="document">
		/// Document to use to create appropriate elements.
		/// </param>
		/// <param name="element">
		/// Element to store information.
		/// </param>
		public void SaveToXml(XmlDocument document, XmlElement element)
		{
			// DisplayText is not written; the index is stored as an invariant string through
			// PropertyConverter.
			element.SetAttribute("Index", PropertyConverter.GetInvariantStringFromInt32(this.index));
			element.SetAttribute("Identifier", this.identifier);
		}

		/// <summary>
		/// Retrieves information from the specified element
		/// using the specified document, and uses this
		/// information to populate this object.
		/// </summary>
		/// <param name="document">
		/// Document to use to retrieve information from element.
		/// </param>
		/// <param name="element">
		/// Element to retrieve information from.
		/// </param>
		public void LoadFromXml(XmlDocument document, XmlElement element)
		{
			// XmlElement.GetAttribute returns an empty string for a missing attribute; 0 is passed
			// to GetInt32FromString as the fallback, and a missing Identifier becomes an empty
			// string.
			this.index = PropertyConverter.GetInt32FromString(element.GetAttribute("Index"), 0);
			this.identifier = element.GetAttribute("Identifier");
			// No display text is stored, so it is rebuilt from the identifier.
			this.displayText = this.identifier;
		}
		#endregion

		#region IXPersistable Members
		/// <summary>
		/// Saves.
		/// </summary>
		public void SaveToXml(Zenlelio.Micro.IXStorage st)
		{
			// Uses the same attribute names as the XmlElement path, through the _Index and
			// _Identifier constants.
			st.SetAttributeValue(_Index, index);
			st.SetAttributeValue(_Identifier, identifier);
		}

		/// <summary>
		/// Loads.
		/// </summary>
		public void LoadFromXml(Zenlelio.Micro.IXStorage st)
		{
			// 0 and an empty string are passed as the defaults for the two attributes.
			index = st.GetAttributeValue(_Index, 0);
			identifier = st.GetAttributeValue(_Identifier, string.Empty);
			displayText = identifier;
		}
		#endregion

		#region _Index
		internal const string _Index = "Index";
		#endregion
		#region _Identifier
		internal const string _Identifier = "Identifier";
		#endregion
	}
}
