/*
 * Combines FeatureMinMaxCollection groups with OR into one classification rule. Item change events
 * are forwarded, and each group's IsLastItem is kept up to date, in the same way a group does for
 * its conditions. GenerateMeasureExpression and SetValues flatten all conditions group by group,
 * so both must see the same groups and items. GenerateExpression produces script code that assigns
 * a class or returns 1 or 0, depending on ConditionMode.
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
	public sealed class FeatureMinMaxCollections1 : BindableObjectCollection<FeatureMinMaxCollection>
	{
	}
	[Serializable]
	public class FeatureMinMaxCollections : BindableObject, IXPersistable
	{
		private FeatureMinMaxCollections1 _conditions;

		public FeatureMinMaxCollections()
		{
			// Reading Collection creates the list before the handler is attached.
			Collection.CollectionChanged += this.Collection_CollectionChanged;
		}

		private void Collection_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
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

		public FeatureMinMaxCollections1 Collection {
			get {
				if (_conditions == null) {
					_conditions = new FeatureMinMaxCollections1();
					_conditions.CollectionItemPropertyChanged += CollectionItemPropertyChanged;
				}
				return _conditions;
			}
		}
		/// <summary>
		/// Return true if at least one intensity feature is defined in this test,
		/// i.e. false if none of the features is an intensity feature.
		/// </summary>
		public bool HasIntensityFeature { 
			get {
				foreach (var conditionGroup in Collection) {
					if (conditionGroup.HasIntensityFeature) {
						return true;
					}
				}
				return false;
			}
		}

		/// <summary>
		/// Return the image channel names used in the definition of this condition.
		/// </summary>
		public IList<string> ImageChannelNames { 
			get {
				// A set removes duplicate names across groups, so the order of the returned names
				// is not defined.
				HashSet<string> imageChannelNames = new HashSet<string>();
				foreach (var conditionGroup in Collection) {
					if (conditionGroup.HasIntensityFeature) {
						var names = conditionGroup.ImageChannelNames;
						imageChannelNames.UnionWith(names);
					}
				}
				List<string> names2 = new List<string>();
				foreach (var name in imageChannelNames) {
					names2.Add(name);
				}
				return names2;
			}
		}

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

		public void Reset() {
				foreach (var item in Collection)
				{
					item.Reset();
				}
		}
		
		public string GenerateMeasureExpression() {
			int vStrIndex = 0;
			string exprValues = string.Empty;
			foreach (var group in this.Collection)
			{
				foreach (var item in group.Collection)
				{
					string exprValues_Item = item.Name;
					// Unlike the group version, this uses Name with "()" and no channel. Example:
					// a condition named Area becomes "Values[0] = Feature.Area();".
					exprValues += String.Format("Values[{0}] = Feature.{1}();\r\n", vStrIndex++, exprValues_Item);
				}
			}
			return exprValues;
		}
		
		/// <summary>
		/// There is no null check here. The array must hold one value per condition across all
		/// groups, in flattened order.
		/// </summary>
		public void SetValues(double[] values)
		{
			int vdStrIndex = 0;
			foreach (var item in Collection)
			{
				foreach (var item2 in item.Collection)
				{
					item2.SetValue(values[vdStrIndex++]);
				}
			}
		}

		public bool IsConditionValid {
			get {
				if (this.Collection.Count < 1)
					return false;
				else
					return true;
			}
		}

		/// <summary>
		/// With no groups, Apply sets reg.Class to classId and returns 1, and Teach sets reg.Class
		/// to 0. Otherwise the groups are joined with "||" inside "if (". Example: for groups G1
		/// and G2 with Apply, the result is "if (\r\nG1    ||\r\n    G2    )\r\n    return
		/// 1;\r\nelse\r\n    return 0;\r\n".
		/// </summary>
		public string GenerateExpression(int classId, ConditionMode mode)
		{
			string TeachExpr = string.Empty;

			if (this.Collection.Count < 1)
			{
				switch (mode)
				{
				case ConditionMode.Apply:
					TeachExpr += String.Format("    reg.Class = {0};\r\n    return 1;\r\n", classId);
					break;
				case ConditionMode.Teach:
					TeachExpr += String.Format("    reg.Class = 0;\r\n");
					break;
				}
				return TeachExpr;
			}

			for(int i = 0; i< this.Collection.Count; i++)
			{
				var collection = this.Collection[i];

				if (i == 0)
				{
					TeachExpr += String.Format("if (\r\n");
				}
				else
				{
					TeachExpr += String.Format("    ");
				}
				
				TeachExpr += collection.GenerateExpression();
				
				if(i == (this.Collection.Count - 1))
				{
					TeachExpr += String.Format("    )\r\n");
				}
				else
				{
					TeachExpr += String.Format("    ||\r\n");
				}
			}
			
			switch (mode)
			{
			case ConditionMode.Apply:
				TeachExpr += String.Format("    return 1;\r\n");
				TeachExpr += String.Format("else\r\n");
				TeachExpr += String.Format("    return 0;\r\n");
				break;
			case ConditionMode.Teach:
				TeachExpr += String.Format("    reg.Class = {0};\r\n", classId);
				break;
			}

			return TeachExpr;
		}


		#region IXPersistable
		/// <summary>
		/// Every child element is loaded as a group, whatever its name.
		/// </summary>
		public void LoadFromXml(IXStorage st)
		{
			Collection.Clear();

			IXStorage[] children = st.GetElements(null);
			for (int i = 0; i < children.Length; i++)
            {
                var featureMinMaxCollection = new FeatureMinMaxCollection();
                featureMinMaxCollection.LoadFromXml(children[i]);
                this.Collection.Add(featureMinMaxCollection);
            }		
		}

		public void SaveToXml(IXStorage st)
        {
			st.RemoveNodes();
			foreach (var item in Collection)
			{
				st.SaveAddElementData("FeatureMinMaxCollection", item);
			}
        }
		#endregion
    }
}
