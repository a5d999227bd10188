using System;
using Zenlelio.Micro.Utilities;
using CyriTix;

namespace Zenlelio.Micro.Metadata
{
	/// <summary>
	/// Represents position by an interval, list of values and/or 2 dimensional multi view list.
	/// </summary>
	public class PositionDefinitionMultiZ : PositionDefinition
	{
        private MultiViewPositionDefinition multiView;

		#region Properties

		public bool HasMultiView
		{
			// An existing but empty multi-view does not count, so the plain position forms are
			// used.
			get { return this.multiView != null && this.multiView.Count > 0; }
		}

		public MultiViewPositionDefinition MultiView
		{
			get 
			{
				if (this.multiView == null)
					this.multiView = new MultiViewPositionDefinition();

				return this.multiView;
			}
		}

		public new bool HasValidData
		{
			get { return HasMultiView || base.HasValidData; }
		}

		/// <summary>
		/// Gets whether position list is in ascending (true), descending (false) or cannot be determined (null) order.
		/// </summary>
		/// <remarks>With multiple views, all views must agree; otherwise null is returned.</remarks>
		public new bool? IsAscending
		{
			get
			{
				if (HasMultiView)
				{
					// Views are taken by position here, but by their Index elsewhere.
					bool? value = multiView[0].IsAscending;
					for (var i = 1; i < multiView.Count; ++i)
					{
						bool? other = multiView[i].IsAscending;
						// Any view disagreeing, including one that cannot decide, makes the whole
						// answer null.
						if (other != value)
							return null;
					}

					return value;
				}

				return base.IsAscending;
			}
		}

		#endregion

		#region Position methods

		/// <summary>
		/// Gets Z-position value.
		/// </summary>
		/// <param name="indexZ">Z-index.</param>
		/// <param name="indexV">Multi view index.</param>
		/// <returns>Z-position.</returns>
		public double GetValue(int indexZ, int indexV)
		{
			if (HasMultiView)
				return GetMultiViewValue(indexZ, indexV);

			// Without views the view index is ignored.
			return base.GetValue(indexZ);
		}

		/// <summary>
		/// Core-method of GetValue... works with Z-definition with no view.
		/// </summary>
		/// <param name="index">Element index.</param>
		/// <returns>Value at index.</returns>
		public new double GetValue(int index)
		{
			// Hides the base method so that index-only calls still consult view 0 first.
			return GetValue(index, 0);
		}
		#endregion

		#region ICloneable Members

		/// <summary>
		/// Clone method.
		/// </summary>
		/// <returns>Clone.</returns>
		public new PositionDefinitionMultiZ Clone()
		{
			var clone = new PositionDefinitionMultiZ();

			ClonePositionDefinitionItems(clone);

            if (this.multiView != null)
                clone.multiView = this.multiView.Clone();
            
            return clone;
		}
		#endregion

        #region Overriden methods

		/// <summary>
		/// Synchronizes attachments from file.
		/// </summary>
		/// <param name="attachments">Attachment collection.</param>
		/// <param name="name">Name of attachment.</param>
        public new void SynchronizeFrom(BinaryDataCollection attachments, string name)
        {
            base.SynchronizeFrom(attachments, name);

            if (HasMultiView)
            {
                // Attachment names are the base name, "_V" and the view Index in invariant
                // culture. Example: "Z" with view 2 gives "Z_V2".
                var name2 = name + "_V";

                foreach (var view in multiView)
                {
                    var name3 = name2 + view.Index.ToString(System.Globalization.CultureInfo.InvariantCulture);
                    var attachment = attachments.Find(name3);
                    // Each match is loaded into the binary list of its own view.
                    if (attachment != null)
                        view.BinaryList.Data = attachment;
                }
            }
        }

        public new void Clear()
        {
            base.Clear();

            this.multiView = null;
        }

		/// <summary>
		/// Analyzes list.
		/// </summary>
		/// <returns>Analyze state.</returns>
		public new ListCategory Analyze()
		{
		    if (HasMultiView)
		    {
		        // Views are combined with AND, so only categories common to all views survive.
		        // Views are looked up by Index 0..Count-1; an index not found falls back to the
		        // base result.
		        var positions = this.Analyze(0);
                for (int i = 1, n = multiView.Count; i < n; ++i)
                    positions &= this.Analyze(i);
                
                return positions;
		    }

		    return base.Analyze();
		}

		/// <summary>
		/// Analyzes list.
		/// </summary>
		/// <param name="indexV">View index.</param>
		/// <returns>Analyze state.</returns>
		public ListCategory Analyze(int indexV)
		{
			if (this.multiView != null)
			{
				var view = multiView.Find(indexV);
				if (view != null)
				{
					return view.Analyze();
				}
			}

			// Used when no view carries this index.
			return base.Analyze();
		}

		/// <summary>
		/// Checks the monotonicity.
		/// </summary>
		/// <returns>True, if monotonic.</returns>
		public new bool CheckMonotonicity()
		{
		    if (HasMultiView)
		    {
                for (int i = 0, n = multiView.Count; i < n; ++i)
                {
                    if (!this.CheckMonotonicity(i))
                        return false;
                }

                return true;
		    }

		    return base.CheckMonotonicity();
		}

		/// <summary>
		/// Checks the monotonicity.
		/// </summary>
		/// <param name="indexV">View index.</param>
		/// <returns>True, if monotonic.</returns>
		public bool CheckMonotonicity(int indexV)
		{
			if (this.multiView != null)
			{
				var view = multiView.Find(indexV);
				if (view != null)
				{
					return view.CheckMonotonicity();
				}
			}

			return base.CheckMonotonicity();
		}

		protected override void LoadFromXmlCore(IXStorage st)
		{
			if (st.HasElement("MultiView"))
			{
				this.multiView = new MultiViewPositionDefinition();
			    st.LoadElementData("MultiView", this.multiView);
			}
		}

		protected override void SaveToXmlCore(IXStorage st)
		{
			// Do not save rest of (default) position list.
			if (HasMultiView)
			{
				st.SaveElementData("MultiView", this.multiView);
				st.RemoveElement("Interval");
				st.RemoveElement("List");
				st.RemoveElement("BinaryList");
			}
		}
        #endregion

        #region Private helpers

		private double GetMultiViewValue(int indexZ, int indexV)
		{
			double value = double.NaN;

			if (multiView != null)
			{
				var view = multiView.Find(indexV);
				if (view != null)
				{
					value = view.GetValue(indexZ);
				}
			}

			return value;
		}
		#endregion
	}
}
