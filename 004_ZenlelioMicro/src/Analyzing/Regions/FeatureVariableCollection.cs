/*
 * A collection of FeatureVariable items keyed by Name. Its ModificationCount adds the items'
 * counts to its own counter. It loads and saves each item as a "Variable" element.
 */
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Analyzing.Regions
{
	class FeatureVariableCollection : ObservableKeyedCollection<string, FeatureVariable>, IXPersistable
	{
		protected override string GetKeyForItem(FeatureVariable item)
		{
			return item.Name;
		}

		private bool modificationCountChange = true;
		private int modificationCount = 0;

		public int ModificationCount
		{
			get
			{
				int i = 0;
				foreach (FeatureVariable featureVariable in this)
				{
					i += featureVariable.ModificationCount;
				}
				i += modificationCount;
				return i;
			}
		}

		/// <summary>
		/// The collection's own counter moves only while modificationCountChange is true.
		/// </summary>
		private void Touch()
		{
			if (modificationCountChange)
				this.modificationCount++;
		}

		protected override void InsertItem(int index, FeatureVariable item)
		{
			base.InsertItem(index, item);
			Touch();
		}
		protected override void RemoveItem(int index)
		{
			base.RemoveItem(index);
			Touch();
		}
		protected override void ClearItems()
		{
			base.ClearItems();
			Touch();
		}
		protected override void SetItem(int index, FeatureVariable item)
		{
			base.SetItem(index, item);
			Touch();
		}

		#region IXPersistable
		/// <summary>
		/// The collection is cleared first, so loading replaces the contents and does not merge.
		/// </summary>
		public void LoadFromXml(IXStorage st)
		{
			Clear();
			IXStorage[] variables = st.GetElements("Variable");
			for (int i = 0; i < variables.Length; i++)
			{
				FeatureVariable f = new FeatureVariable();
				f.LoadFromXml(variables[i]);
				this.Add(f);
			}
		}
		/// <summary>
		/// Existing nodes are removed before writing, so the saved list matches the current items.
		/// </summary>
		public void SaveToXml(IXStorage st)
		{
			st.RemoveNodes();
			foreach (FeatureVariable item in this.Items)
			{
				st.SaveAddElementData("Variable", item);
			}
		}
		#endregion
	}
}
