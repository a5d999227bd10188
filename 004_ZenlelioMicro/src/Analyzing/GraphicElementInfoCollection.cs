/*
 * Holds graphic element descriptions keyed by Name and saves each one as a child element named
 * after it. Loading creates one item per child and takes the key from the item's Name attribute,
 * not from the element name.
 */

namespace Zenlelio.Micro.Analyzing
{
	public class GraphicElementInfoCollection : ObservableKeyedCollection<string, GraphicElementInfo>, IXPersistable
	{
		public void LoadFromXml(IXStorage st)
		{
			IXStorage[] graphicElementsInfos = st.GetElements();

			for (int i = 0; i < graphicElementsInfos.Length; i++)
			{
				GraphicElementInfo item = new GraphicElementInfo();

				item.LoadFromXml(graphicElementsInfos[i]);

				this.Add(item);
			}
		}

		public void SaveToXml(IXStorage st)
		{
			foreach (GraphicElementInfo item in this.Items)
			{
				st.SaveAddElementData(item.Name, item);
			}
		}

		protected override string GetKeyForItem(GraphicElementInfo item)
		{
			return item.Name;
		}
	}
}
