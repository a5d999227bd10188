/*
 * Presents an index-valued camera parameter as the display text of a list choice. The choice list
 * is read from the device at construction and read again whenever the companion ".ListItems"
 * parameter reports a new Value. The getter maps the stored index to its text, and the setter maps
 * text back to an index that it writes through the inherited Value.
 */
using System.ComponentModel;
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Devices.Cameras.Controls
{
	internal class SelectedIndexParameterAccessor : ParameterAccessor
	{
		CameraItemCollection items;

		public SelectedIndexParameterAccessor(Camera device, string key) : base (device, key) 
		{
			items = device.GetExtraParameterListItems(key);
            Parameter listItemsParameter = device.FindParameter(this.device.ComponentId, key + ".ListItems", true);
            if (listItemsParameter != null)
            {
                // Removing before adding keeps at most one subscription of this handler for this
                // instance.
                listItemsParameter.PropertyChanged -= new PropertyChangedEventHandler(parameter_ListItemPropertyChanged);
                listItemsParameter.PropertyChanged += new PropertyChangedEventHandler(parameter_ListItemPropertyChanged);
            }
        }

		protected void parameter_ListItemPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "Value")
			{
				items = device.GetExtraParameterListItems(key);
			}
		}

		protected override void Parameter_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			base.Parameter_PropertyChanged(sender, e);
			if (e.PropertyName == "Value")
			{
				// Bindings to SelectedItem re-read it whenever the index changes.
				OnPropertyChanged("SelectedItem");
			}
		}

		public string SelectedItem
		{
			get
			{
				// -1 is the default argument here; when no item has the resulting index, the
				// getter returns an empty string.
				int currentIndex = PropertyConverter.GetInt32FromString(this.Value, -1);
				foreach (CameraItem item in items)
				{
					if(item.Index == currentIndex)
					{
						return item.DisplayText;
					}
				}
				return string.Empty;
			}

			set
			{
				// The loop does not stop at a match, so if several items share a display text the
				// last one's index is written; text that matches nothing leaves Value unchanged.
				foreach (CameraItem item in items)
				{
					if (item.DisplayText == value)
					{
						this.Value = PropertyConverter.GetInvariantStringFromInt32(item.Index);
					}
				}
			}
		}
	}
}
