/*
 * Keeps UnitItem objects keyed by their Id and deep-copies them with Clone. On XML load it clears
 * itself and builds one item per child element through UnitItemFactory, dropping and logging items
 * whose Id is already present. On save it writes each item under its type name without "UnitItem",
 * and the factory appends that suffix again on load. The factory builds known types directly and
 * resolves any other name by reflection in UnitItem's namespace and assembly.
 */
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Utilities;
using System;
using System.Runtime.Serialization;

namespace Zenlelio.Micro
{
	/// <summary>
	/// Collection of <see cref="UnitItem"/> objects.
	/// </summary>
	[DataContract]
	public class UnitItemCollection : WeakObservableKeyedCollection<string, UnitItem>, ICloneable, IXPersistable
	{
		#region ICloneable implementation

		object ICloneable.Clone()
		{
			return Clone();
		}

		/// <summary>
		/// Creates a new object that is a copy of the current instance.
		/// </summary>
		/// <returns>A new object that is a copy of this instance.</returns>
		public UnitItemCollection Clone()
		{
			// UnitItem.Clone copies Id, so each copy keeps its original key.
			var copy = new UnitItemCollection();

			foreach (var item in this)
			{
				copy.Add(item.Clone());
			}

			return copy;
		}

		#endregion

		#region IXPersistable implementation

		void IXPersistable.LoadFromXml(IXStorage st)
		{
			// Clearing first makes loading replace the contents rather than merge with them.
			Clear();

			foreach (var child in st.GetElements(null))
			{
				var item = UnitItemFactory.CreateInstance(child.Name);

				if (item != null)
				{
					child.LoadElementData(item);

                    // The Id is only known after its data is loaded. The first item with a given
                    // Id is kept, and later duplicates are logged as a warning and discarded.
                    if(!Contains(item.Id))
                    {
                        Add(item);
                    }
                    else
                    {
                        var logger = ApplicationServiceProvider.Instance.TryGetService<ILocalEventLogService>();
                        logger?.Add(LocalEventType.Warning, $"Scaling: Duplicate Id {item.Id}");
                    }
				}
			}
		}

		void IXPersistable.SaveToXml(IXStorage st)
		{
			// Existing child nodes are removed so repeated saves do not accumulate stale elements.
			st.RemoveNodes();

			foreach (var item in this)
			{
				// For example, TimeSpanUnitItem is written as "TimeSpan".
				st.SaveAddElementData(item.GetType().Name.Replace("UnitItem", String.Empty), item);
			}
		}

		#endregion

		#region Collection overrides

		protected override string GetKeyForItem(UnitItem item)
		{
			return item.Id;
		}
    
		#endregion
	}

    /// <summary>
    /// Factory to create unit items instances.
    /// </summary>
    static class UnitItemFactory
    {
        /// <summary>
        /// Creates unit item instance.
        /// </summary>
        /// <param name="typeName">Name of type to create.</param>
        /// <returns>Instance of allocated type.</returns>
        public static UnitItem CreateInstance(string typeName)
        {
            UnitItem item = null;

            // Both short and full names are accepted: "TimeSpan" becomes "TimeSpanUnitItem", while
            // "TimeSpanUnitItem" is unchanged.
            if (!typeName.EndsWith("UnitItem"))
            {
                typeName += "UnitItem";
            }

            switch (typeName)
            {
                case "DateTimeUnitItem":
                    item = new DateTimeUnitItem(DateTime.Now);
                    break;
                case "PixelUnitItem":
                    item = new PixelUnitItem();
                    break;
                case "TimeSpanUnitItem":
                    item = new TimeSpanUnitItem(TimeSpan.MinValue);
                    break;
                case "PercentageUnitItem":
                    item = new PercentageUnitItem(0);
                    break;
                case "DistanceUnitItem":
                    item = new DistanceUnitItem(0);
                    break;
                default:
                    // The source string has the form "AssemblyName;Zenlelio.Micro.TypeName". The
                    // cast throws if the created object is not a UnitItem.
                    string typeNameCore = $"{typeof(UnitItem).Namespace}.{typeName}";
                    item = (UnitItem)Helpers.ObjectFromSource($"{typeof(UnitItem).Assembly.GetName().Name};{typeNameCore}");
                    break;
            }

            return item;
        }//CreateInstance
    }//class UnitItemFactory
}
