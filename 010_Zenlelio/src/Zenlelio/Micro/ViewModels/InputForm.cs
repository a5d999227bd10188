/*
 * Holds the form-definition items that the view model turns into controls: field references,
 * separators, columns, groups and the field definitions themselves. Each item reads and writes its
 * own XML element through IXPersistable. Columns and groups pass their nested items to
 * FormDefinitionDocument.LoadTreeFromXml and SaveTreeFromXml, so the whole tree loads and saves
 * recursively. A field reference points by name to an InputFormField, which holds the binding
 * target, access flags, an optional typed default value and optional pick-list values.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Zenlelio.Micro.GUI;
using Zenlelio.Micro.Utilities;


namespace Zenlelio.Micro.ViewModels
{
	#region InputFormFieldReference
	/// <summary>
	/// Places a field in the tree; ReferenceName is the key looked up in the form's Fields, while
	/// Label and LabelLocalizeID supply the caption shown for this placement.
	/// </summary>
	class InputFormFieldReference : IXPersistable, IInputFormItem
	{
		#region members

		private string referenceName = null;
		private string label = null;
        private string labelLocalizeID = null;
		#endregion

		#region construction

		public InputFormFieldReference()
			: base()
		{
		}

		#endregion

		#region public properties

		public string ReferenceName
		{
			get { return this.referenceName; }
		}

        public string LabelLocalizeID
        {
            get { return this.labelLocalizeID; }
        }

		public string Label
		{
			get { return this.label; }
		}
		#endregion

		#region IXPersistable 

		/// <summary>
		/// Missing attributes load as empty strings rather than null.
		/// </summary>
		void IXPersistable.LoadFromXml(IXStorage st)
		{
			this.referenceName = st.GetAttributeValue("ReferenceName", string.Empty);
			this.label = st.GetAttributeValue("Label", string.Empty);
			this.labelLocalizeID = st.GetAttributeValue("LabelLocalizeID", string.Empty);
		}

		void IXPersistable.SaveToXml(IXStorage st)
		{
			st.SetAttributeValue("ReferenceName", this.referenceName);
			st.SetAttributeValue("Label", this.label);
			st.SetAttributeValue("LabelLocalizeID", this.labelLocalizeID);
		}

		#endregion
	}

	#endregion

	#region InputFormSeparator

	/// <summary>
	/// Carries no data; its element only marks where a horizontal separator line goes.
	/// </summary>
	class InputFormSeparator : IXPersistable, IInputFormItem
	{
		#region construction

		public InputFormSeparator()
			: base()
		{
		}

		#endregion

		#region IXPersistable 

		void IXPersistable.LoadFromXml(IXStorage st)
		{
		}

		void IXPersistable.SaveToXml(IXStorage st)
		{
		}

		#endregion
	}

	#endregion

	#region InputFormColumn

	/// <summary>
	/// WidthPercent becomes a star weight relative to sibling columns, so the values need not add
	/// up to 100; it is 100 unless set.
	/// </summary>
	class InputFormColumn : BindableObject, IXPersistable, IInputFormItem
	{
		#region members

        private double widthPercent = 100.0;
        private List<IInputFormItem> children = new List<IInputFormItem>();

		#endregion

		#region construction

		public InputFormColumn()
			: base()
		{
		}

		public InputFormColumn(double widthPercent)
			: base()
		{
            this.widthPercent = widthPercent;
		}
		#endregion

		#region public properties

		public double WidthPercent
		{
			get { return this.widthPercent; }
		}

		public List<IInputFormItem> Children
		{
			get { return this.children; }
		}

		#endregion

		#region IXPersistable 

		void IXPersistable.LoadFromXml(IXStorage st)
		{
            // The current width is passed as the fallback for the parse.
            this.widthPercent = PropertyConverter.GetDoubleFromInvariantString(st.GetAttributeValue("WidthPercent", string.Empty), this.widthPercent);
			// Replaces the children list with the items loaded from the nested elements.
			this.children = FormDefinitionDocument.LoadTreeFromXml(st);
		}

		void IXPersistable.SaveToXml(IXStorage st)
		{
            st.SetAttributeValue("WidthPercent", PropertyConverter.GetInvariantStringFromDouble(this.widthPercent));
			
			FormDefinitionDocument.SaveTreeFromXml(this.children, st);
		}

		#endregion
	}

	#endregion

	#region InputFormGroup

	/// <summary>
	/// A labelled group of nested items; LabelWidthPercent, when set, overrides the form's label
	/// column width for the fields inside it.
	/// </summary>
	class InputFormGroup : BindableObject, IXPersistable, IInputFormItem
	{
		#region members

		private string name = null;
		private string label = null;
        private string labelLocalizeID = null;
		private bool hasExpander = false;
        private List<IInputFormItem> children = new List<IInputFormItem>();
        private double? labelWidthPercent = null;

		#endregion

		#region construction

		public InputFormGroup()
			: base()
		{
		}

		#endregion

		#region public properties

		public string LabelLocalizeID
		{
			get { return this.labelLocalizeID; }
		}

		public string Label
		{
			get { return this.label; }
		}

		public bool HasExpander
		{
			get { return this.hasExpander; }
		}

		public double? LabelWidthPercent
		{
			get { return this.labelWidthPercent; }
		}


		public List<IInputFormItem> Children
		{
			get { return this.children; }
		}

		#endregion

		#region IXPersistable 

		void IXPersistable.LoadFromXml(IXStorage st)
		{
            this.name = st.GetAttributeValue("Name", string.Empty);
            this.label = st.GetAttributeValue("Label", string.Empty);
            this.labelLocalizeID = st.GetAttributeValue("LabelLocalizeID", string.Empty);
            this.hasExpander = PropertyConverter.GetBooleanFromString(st.GetAttributeValue("HasExpander", string.Empty), this.hasExpander);

			// LabelWidthPercent stays null unless the attribute exists, which the view model reads
			// as no override; it is only written back when set, so an absent attribute stays
			// absent after a save.
			if (st.HasAttribute("LabelWidthPercent"))
			{
				this.labelWidthPercent = PropertyConverter.GetDoubleFromInvariantString(st.GetAttributeValue("LabelWidthPercent", string.Empty), 0.0);
			}

            this.children = FormDefinitionDocument.LoadTreeFromXml(st);
		}

		void IXPersistable.SaveToXml(IXStorage st)
		{
            st.SetAttributeValue("Name", this.name);
            st.SetAttributeValue("Label", this.label);
            st.SetAttributeValue("LabelLocalizeID", this.labelLocalizeID);
            st.SetAttributeValue("HasExpander", PropertyConverter.GetInvariantStringFromBoolean(this.hasExpander));

			if (this.labelWidthPercent != null)
			{
                st.SetAttributeValue("LabelWidthPercent", PropertyConverter.GetInvariantStringFromDouble(this.labelWidthPercent.Value));
			}

			FormDefinitionDocument.SaveTreeFromXml(this.children, st);
		}
		#endregion
	}

	#endregion

	#region InputFormField

	/// <summary>
	/// Describes one data field: DataTarget is the key into the view model's DataTargets,
	/// DataTargetPath the property path inside that object, and Access the flags that choose the
	/// input control.
	/// </summary>
	public class InputFormField : BindableObject,  IXPersistable, IInputFormItem
	{
		#region members

		private string name = null;
		private string type = null;
		private string dataTarget = null;
		private string dataTargetPath = null;
		/// <summary>
		/// A field without an Access attribute is read-only.
		/// </summary>
		private FieldAccess access = FieldAccess.Read;
		private System.Windows.TextAlignment align = System.Windows.TextAlignment.Left;
		private object defaultValue = null;

        private List<object> listValues = null;
		#endregion

		#region construction

		public InputFormField()
			: base()
		{
		}

		#endregion

		#region public properties

		public string Name
		{
			get { return this.name; }
		}

		public string DataTarget
		{
			get { return this.dataTarget; }
		}

		public string DataTargetPath
		{
			get { return this.dataTargetPath; }
		}

		public FieldAccess Access
		{
			get { return this.access; }
		}

		public System.Windows.TextAlignment Align
		{
			get { return this.align; }
		}

		public string Type
		{
			get { return this.type; }
		}

		public object DefaultValue
		{
			get { return this.defaultValue; }
		}

		public List<object> ListValues
		{
			get { return this.listValues; }
		}
		#endregion

		#region IXPersistable 

		void IXPersistable.LoadFromXml(IXStorage st)
		{
            this.name = st.GetAttributeValue("Name", string.Empty);
            this.type = st.GetAttributeValue("Type", string.Empty);
			this.dataTarget = st.GetAttributeValue("DataTarget", string.Empty);
			this.dataTargetPath = st.GetAttributeValue("DataTargetPath", string.Empty);
            this.access = PropertyConverter.GetEnumFromString<FieldAccess>(st.GetAttributeValue("Access", string.Empty), FieldAccess.Read);
            this.align = PropertyConverter.GetEnumFromString<System.Windows.TextAlignment>(st.GetAttributeValue("Align", string.Empty), System.Windows.TextAlignment.Left);

			// The default value text is parsed according to Type, with 0, 0.0 or the current time
			// passed as fallback for Integer, Double and DateTime; any other type keeps the raw
			// string.
			IXStorage defaultValue = st.GetElement("DefaultValue");
			if (defaultValue != null)
			{
				string valueString = defaultValue.GetAttributeValue("Value", null);
				switch (this.type)
				{
					case "Integer":
						this.defaultValue = PropertyConverter.GetInt32FromString(valueString, 0);
						break;
					case "Double":
                        this.defaultValue = PropertyConverter.GetDoubleFromInvariantString(valueString, 0.0);
                        break;
					case "DateTime":
                        this.defaultValue = PropertyConverter.GetDateTimeFromStringByHeuristik(valueString, DateTime.Now);
						break;
					default:
						this.defaultValue = valueString;
						break;
				}
			}
			// A Restriction element with no Enum children still creates an empty list, and a
			// non-null list changes the view model's control choice; without the element
			// ListValues stays null.
			IXStorage restriction = st.GetElement("Restriction");
			if (restriction != null)
			{
				this.listValues = new List<object>();
				IXStorage[] enums = restriction.GetElements("Enum");
				foreach (IXStorage enumeration in enums)
				{
                    this.listValues.Add(enumeration.GetAttributeValue("Value", string.Empty));
				}
			}
		}

		/// <summary>
		/// Writes the same attributes and child elements that LoadFromXml reads, so list values
		/// added by RefreshValues end up as extra Enum elements.
		/// </summary>
		void IXPersistable.SaveToXml(IXStorage st)
		{
            st.SetAttributeValue("Name", this.name);
            st.SetAttributeValue("Type", this.type);
            st.SetAttributeValue("DataTarget", this.dataTarget);
			st.SetAttributeValue("DataTargetPath", this.dataTargetPath);
            st.SetAttributeValue("Access", PropertyConverter.GetInvariantStringFromEnum<FieldAccess>(this.access));
            st.SetAttributeValue("Align", PropertyConverter.GetInvariantStringFromEnum<System.Windows.TextAlignment>(this.align));
			
			if (this.defaultValue != null)
			{
				IXStorage defaultValue = st.AddElement("DefaultValue");
				if (defaultValue != null)
				{
                    string value = String.Empty;
                    switch (this.type)
                    {
                        case "Integer":
                            value = this.defaultValue.ToString();
                            break;
                        case "Double":
                            // Double is written with the invariant culture to match
                            // GetDoubleFromInvariantString on load; the other types use ToString
                            // with the current culture.
                            value = Convert.ToString(this.defaultValue, CultureInfo.InvariantCulture);
                            break;
                        case "DateTime":
                            value = this.defaultValue.ToString();
                            break;
                        default:
                            value = this.defaultValue.ToString();
                            break;
                    }
                    defaultValue.SetAttributeValue("Value", value);
				}
			}
			// An empty list still writes an empty Restriction element, so the field gets an empty
			// list again when reloaded.
			if (this.listValues != null)
			{
				IXStorage restriction = st.AddElement("Restriction");
				if (restriction != null)
				{
					foreach (object value in this.listValues)
					{
						IXStorage enumeration = restriction.AddElement("Enum");
						enumeration.SetAttributeValue("Value", value);
					}
				}
			}
		}
		#endregion
    }
	#endregion
}
