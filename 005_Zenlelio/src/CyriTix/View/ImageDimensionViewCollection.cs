using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using Zenlelio.Micro;
using Zenlelio.Micro.Core;

namespace CyriTix.View
{
	/// <summary>
	/// A specialized collection of ImageDimensionView instances
	/// </summary>
	[ComVisible(false)]
	public class ImageDimensionViewCollection : ObservableKeyedCollection<string, ImageDimensionView>, IXPersistable
    {
   		#region IXPersistable Members

		/// <summary>
		/// Initializes from XML storage.
		/// </summary>
		/// <param name="st">The XML storage node.</param>
		public void LoadFromXml(IXStorage st)
		{
			// Each stored element is matched to an existing view by its Id attribute. Unknown Ids
			// create a new view with start 0 and size 1.
			IXStorage[] sv = st.GetElements("DimensionView");

			for (int i = 0; i < sv.Length; i++)
			{
				string id = sv[i].GetAttributeValue("Id", string.Empty);

				if (this.Contains(id))
				{
					ImageDimensionView d = this[id];
					
					d.LoadFromXml(sv[i]);
				}
				else
				{
					// An Id that does not parse to a dimension falls back to X.
					ImageDimensionView d = new ImageDimensionView(Zenlelio.Micro.Utilities.PropertyConverter.GetEnumFromString(id, ImageDimension.X), 0, 1);
					
					d.LoadFromXml(sv[i]);

					this.Add(d);
				}
			}
		}
		
		/// <summary>
		/// Saves to XML storage.
		/// </summary>
		/// <param name="st">The XML storage node.</param>
		public void SaveToXml(IXStorage st)
		{
			// Clears the node first so views removed since the last save do not remain in the XML.
			st.RemoveNodes();

			foreach (ImageDimensionView d in this)
			{
				st.SaveAddElementData("DimensionView", d);
			}
		}
         #endregion

        /// <summary>
        /// New views are inserted at the position of their dimension in the bounds. Stale views
        /// are removed first, and each view is then found by its dimension key.
        /// </summary>
        internal void Synchronize(SubsetBounds bounds, ImageDimension[] dimensionsToSkip, ImageDimension[] dimensionsWithSwitchableIsVisualDimension)
		{
			List<ImageDimension> dimensions = new List<ImageDimension>();

			// Filter invalid dimensions.
			ImageDimension[] dimensionsContained = bounds.GetContainedDimensions(true);

			foreach (ImageDimension d in dimensionsContained)
			{
                if (IsDimensionValid(bounds, d, dimensionsToSkip))
				{
					dimensions.Add(d);
				}
			}

			// Remove dimensions which aren't valid any more.
			List<ImageDimensionView> removeDimensions = new List<ImageDimensionView>();
			
			for (int i = 0; i < this.Count; i++)
			{
				if (!dimensions.Contains(this[i].Dimension))
				{
                    removeDimensions.Add(this[i]);
				}
			}

            foreach (ImageDimensionView d in removeDimensions)
			{
                // Removed in a second pass because removing while indexing the collection would
                // skip items.
                this.Remove(d);
			}

			// Add or update remaining valid dimensions.
			for (int i = 0; i < dimensions.Count; i++)
			{
                ImageDimension d = dimensions[i];
                ImageDimensionRange dr = bounds.GetRange(d);

				if (this.Contains(d.ToString()))
				{
					// Update dimension with new settings.
					this[d.ToString()].SynchronizeFrom(dr);
				}
				else
				{
					// Add dimension displayer.
					this.InsertItem(i, new ImageDimensionView(dr.Dimension, dr.Start, dr.Size));
				}

                // Set switchable isVisual properties.
                if (GetCanSwitchIsVisualDimension(d, dimensionsWithSwitchableIsVisualDimension))
                {
                    // Looks up the view by its dimension key so the flag lands on the matching view.
                    this[d.ToString()].CanSwitchIsVisualDimension = true;
                }
                else
                {
                    this[d.ToString()].CanSwitchIsVisualDimension = false;
                }
            }
        }

        internal void SetImageAccessor(ImageAccessor imageAccessor)
        {
            foreach (ImageDimensionView v in this)
            {
                v.ImageAccessor = imageAccessor;
            }
        }

		#region ObservableKeyedCollection<string,ImageDimensionView> Members

		/// <summary>
		/// When implemented in a derived class, extracts the key from the specified element.
		/// </summary>
		/// <param name="item">The element from which to extract the key.</param>
		/// <returns>
		/// The key for the specified element.
		/// </returns>
		protected override string GetKeyForItem(ImageDimensionView item)
		{
			return item.Id;
		}

		#endregion ObservableKeyedCollection<string,ImageDimensionView> Members

		/// <summary>
		/// A dimension is shown only if it is not skipped and has more than one slice; size 0 or 1
		/// gives no view.
		/// </summary>
		private static bool IsDimensionValid(SubsetBounds bounds, ImageDimension dimension, ImageDimension[] dimensionsToSkip)
		{
			// Is dimension allowed to show?
			if (dimensionsToSkip != null)
			{
				for (int i = 0; i < dimensionsToSkip.Length; i++)
				{
					if (dimensionsToSkip[i] == dimension)
					{
						return false;
					}
				}
			}

			// Dimension must be visible.
			return bounds.Contains(dimension)
				&& bounds.GetSize(dimension) > 1;
		}

        private static bool GetCanSwitchIsVisualDimension(ImageDimension dimension, ImageDimension[] dimensionsWithSwitchableIsVisualDimension)
        {
            // Is dimension allowed to switch IsVisualDimension
            if (dimensionsWithSwitchableIsVisualDimension != null)
            {
                for (int i = 0; i < dimensionsWithSwitchableIsVisualDimension.Length; i++)
                {
                    if (dimensionsWithSwitchableIsVisualDimension[i] == dimension)
                    {
                        return true;
                    }
                }
            }

            return false;
        }
    }
}
