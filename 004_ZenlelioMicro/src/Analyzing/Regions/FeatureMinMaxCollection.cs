/*
 * Groups FeatureMinMax conditions that all must hold (AND) into one condition group. The list is
 * created lazily. After every list change each item's IsLastItem is recomputed, and property
 * changes from items are forwarded as this object's own. GenerateMeasureExpression and SetValues
 * walk the items in the same order, so value i belongs to item i. The code generators join each
 * item's GenerateCode with "&&".
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Collections.Specialized;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Analyzing.Regions
{
	[Serializable]
	public sealed class FeatureMinMaxCollection1 : BindableObjectCollection<FeatureMinMax>
	{
	}
	[Serializable]
	public class FeatureMinMaxCollection : BindableObject, IXPersistable
	{
		private FeatureMinMaxCollection1 _conditions;

		public FeatureMinMaxCollection()
		{
			// Reading Collection here creates the list, so the handler is attached before any item
			// can be added.
			Collection.CollectionChanged += this.featureMinMaxCollection1_CollectionChanged;
		}

		/// <summary>
		/// After any change, every item is revisited so that only the final one has IsLastItem true
		/// and shows no "And".
		/// </summary>
		private void featureMinMaxCollection1_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			for (int i = 0; i < Collection.Count; i++) {
				Collection[i].IsLastItem = (i == Collection.Count - 1);
			}
		}

		protected override void OnObservedObjectPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// forward the changed event
			OnPropertyChanged(e.PropertyName);
		}

		private void CollectionItemPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			this.OnObservedObjectPropertyChanged(sender, e);
		}

		public FeatureMinMaxCollection1 Collection {
			get {
				if (_conditions == null) {
					_conditions = new FeatureMinMaxCollection1();
					_conditions.CollectionItemPropertyChanged += CollectionItemPropertyChanged;
				}
				return _conditions;
			}
		}

		/// <summary>
		/// A sum over the current items, so removing an item lowers the count.
		/// </summary>
		public int ModificationCount
		{
			get
			{
				int modificationCount = 0;
				foreach (var item in Collection)
				{
					modificationCount += item.ModificationCount;
				}
				return modificationCount;
			}
		}

		public string Name { get; set; }
		
		public bool HasIntensityFeature
		{
		get {
			foreach (var item in Collection) {
				if (item.HasImageChannel) {
					return true;
				}
			}
			return false;
			}
		}

		/// <summary>
		/// Each channel name is listed once, in the order it first appears.
		/// </summary>
		public IList<string> ImageChannelNames {
			get {
				List<string> imageChannelNames = new List<string>();
				foreach (var item in Collection) {
					if (item.HasImageChannel && !imageChannelNames.Contains(item.ImageChannelName))
						imageChannelNames.Add(item.ImageChannelName);
				}
				return imageChannelNames;
			}
		}

		public void Reset() {
				foreach (var item in Collection)
				{
					item.Reset();
				}
		}

		public string GenerateMeasureExpression() {
			int vStrIndex = 0;
			string exprValues = string.Empty;
			foreach (var item in Collection)
			{
				// This uses Expression, not Name, so each line reads the feature's expression for
				// its channel.
				string feature = MeasurementFeatureInfo.GetFullName(item.Expression, item.ImageChannelName, item.ImageComponent);
					exprValues += String.Format("Values[{0}] = {1};\r\n", vStrIndex++, feature);
			}
			return exprValues;
		}
		
		/// <summary>
		/// A null array is ignored. Otherwise the array must hold at least Collection.Count values,
		/// in the order GenerateMeasureExpression wrote them.
		/// </summary>
		public void SetValues(double[] values)
		{
			if(values == null)
				return;
			int vdStrIndex = 0;
			foreach (var item in Collection)
			{
				item.SetValue(values[vdStrIndex++]);
			}
		}
		
		/// <summary>
		/// An empty group yields "true". Otherwise the conditions are wrapped in one pair of
		/// parentheses. Example: for two items A and B the result is "(A &amp;&amp;\r\n    B)\r\n".
		/// </summary>
		public string GenerateExpression() {
			string TeachExpr = string.Empty;

			if (this.Collection.Count < 1) {
				return "true";
			}

			for(int i = 0; i< this.Collection.Count; i++)
			{
				if (i == 0) {
					TeachExpr += String.Format("(");
				} else {
					TeachExpr += String.Format("    ");
				}
				
				TeachExpr += this.Collection[i].GenerateCode();
				
				if(i == (this.Collection.Count - 1))
				{
					TeachExpr += String.Format(")\r\n");
				}
				else
				{
					TeachExpr += String.Format(" &&\r\n");
				}
			}

			return TeachExpr;
		}

		/// <summary>
		/// The same AND chain is placed after "if (" and followed by "return 0". With no items only
		/// the return line is produced.
		/// </summary>
		public string GeneratePythonCode() {
			string TeachExpr = string.Empty;
			for(int i = 0; i< this.Collection.Count; i++)
			{
				if (i == 0) {
					TeachExpr += String.Format("if (");
				} else {
					TeachExpr += String.Format("    ");
				}
				
				TeachExpr += this.Collection[i].GenerateCode();
				
				if(i == (this.Collection.Count - 1))
				{
					TeachExpr += String.Format(")\r\n");
				} else {
					TeachExpr += String.Format(" &&\r\n");
				}
			}
			int classId = 0;			
			TeachExpr += String.Format("    return {0}\r\n", classId);
			TeachExpr += "\r\n";
			return TeachExpr;
		}

		/// <summary>
		/// Same as GeneratePythonCode except that the return line ends in a semicolon.
		/// </summary>
		public string GenerateCSharpCode() {
			string TeachExpr = string.Empty;
			for(int i = 0; i< this.Collection.Count; i++)
			{
				if (i == 0) {
					TeachExpr += String.Format("if (");
				} else {
					TeachExpr += String.Format("    ");
				}
				
				TeachExpr += this.Collection[i].GenerateCode();
				
				if(i == (this.Collection.Count - 1))
				{
					TeachExpr += String.Format(")\r\n");
				}
				else
				{
					TeachExpr += String.Format(" &&\r\n");
				}
			}
			int classId = 0;			
			TeachExpr += String.Format("    return {0};\r\n", classId);
			TeachExpr += "\r\n";

			return TeachExpr;
		}
		
		#region ui
		/// <summary>
		/// Shows "Or" between groups. FeatureMinMaxCollections sets IsLastItem on the final group.
		/// </summary>
		public string LogicalOperation
		{
			get
			{
				if (this.IsLastItem)
					return string.Empty;
				else
					return Localizer.Instance.GetString("ImageAnalysisWizard_ConditionOr", "Or");
			}
		}

		bool isLastItem = false;

		internal bool IsLastItem
		{
			get
			{
				return isLastItem;
			}
			set
			{
				isLastItem = value;
				OnPropertyChanged("LogicalOperation");
			}
		}
		#endregion

		#region IXPersistable
		/// <summary>
		/// Existing items are cleared first. Only children named "FeatureMinMax" are loaded.
		/// </summary>
		public void LoadFromXml(IXStorage st)
		{
			Collection.Clear();

			IXStorage[] children = st.GetElements("FeatureMinMax");
			for (int i = 0; i < children.Length; i++)
            {
                FeatureMinMax featureMinMax = new FeatureMinMax();
                featureMinMax.LoadFromXml(children[i]);
                this.Collection.Add(featureMinMax);
            }		
		}

		/// <summary>
		/// One element is added per item. The Name attribute is written only when there is at least
		/// one item.
		/// </summary>
		public void SaveToXml(IXStorage st)
        {
			st.RemoveNodes();
			foreach (var item in Collection)
			{
				st.SaveAddElementData("FeatureMinMax", item);
				st.SetAttributeValue("Name", this.Name);
			}
        }
		#endregion
    }
}
