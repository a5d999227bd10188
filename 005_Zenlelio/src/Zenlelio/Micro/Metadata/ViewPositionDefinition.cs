namespace Zenlelio.Micro.Metadata
{
	/// <summary>
	/// Defines view-channel position metadata that belongs to MultiView Z-stack.
	/// </summary>
	public class ViewPositionDefinition : PositionDefinition
	{
        private int index;

		/// <summary>
		/// Empty ctor.
		/// </summary>
		public ViewPositionDefinition()
		{
		}

		/// <summary>
		/// Initial index ctor.
		/// </summary>
		/// <param name="index">Initial index.</param>
		public ViewPositionDefinition(int index)
		{
			this.index = index;
		}

		#region Properties

		/// <summary>
		/// The view number used by multi-view lookup and attachment names; it is not kept unique by
		/// this class.
		/// </summary>
		public int Index
		{
			get { return index; }
			set { index = value; }
		}
		#endregion

		#region ICloneable Members

		public new ViewPositionDefinition Clone()
		{
			var clone = new ViewPositionDefinition(this.index);

			ClonePositionDefinitionItems(clone);

			return clone;
		}
		#endregion

		#region PositionDefinition overrides

		/// <summary>
		/// Loads position from XML storage.
		/// </summary>
		/// <param name="st">XML storage.</param>
		protected override void LoadFromXmlCore(IXStorage st)
		{
			// A missing "V" attribute gives index 0.
			this.index = st.GetAttributeValue("V", 0);
		}

		/// <summary>
		/// Saves position to XML storage.
		/// </summary>
		/// <param name="st">XML storage.</param>
		protected override void SaveToXmlCore(IXStorage st)
		{
			st.SetAttributeValue("V", index);
		}
		#endregion
	}
}
