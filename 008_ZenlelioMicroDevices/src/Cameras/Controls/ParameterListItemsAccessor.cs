/*
 * Keeps an observable list of display texts for a combo box in step with the device's choice list
 * for one parameter. The list is filled at construction and refilled whenever the ".ListItems"
 * parameter reports a new Value. A change that arrives on another thread is sent to the dispatcher
 * that created the accessor. The combo box's SelectedItem binding is detached during each refill
 * and then restored.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Threading;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Threading;
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Devices.Cameras.Controls
{
    internal class ParameterListItemsAccessor : BasicAccessor
    {
        protected Camera device;
        protected string key;
        protected ObservableCollection<string>  listItems = new ObservableCollection<string>();
        protected ComboBox comboBox;
        protected Binding comboBoxSelectedIndexBinding;


        public ParameterListItemsAccessor(Camera device, string key, ComboBox comboBox, Binding binding)
        {
            this.comboBox = comboBox;
            comboBoxSelectedIndexBinding = binding;

            this.device = device;
            this.key = key;

            Parameter listItemsParameter = device.FindParameter(this.device.ComponentId, key + ".ListItems", true);
            if (listItemsParameter != null)
            {
                listItemsParameter.PropertyChanged += new PropertyChangedEventHandler(parameter_ListItemPropertyChanged);
            }
            Update();
        }

        private void parameter_ListItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Value")
            {
                // Must not update a combo box from a non UI thread.
                if (CreatingDispatcher != Dispatcher.CurrentDispatcher)
                {
                    // BeginInvoke queues the refill asynchronously, so ListItems can still hold
                    // the old texts when this handler returns.
                    CreatingDispatcher.BeginInvoke(new ThreadStart(() => Update()));
                }
                else
                {
                    Update();
                }
            }
        }

        public ObservableCollection<string> ListItems
        {
            get
            {
                return listItems;
            }
        }

        private void Update()
        {
            CameraItemCollection items = device.GetExtraParameterListItems(key);

            // Detaching first stops any selection reset caused by clearing the list from being
            // written through the binding. Setting the binding again afterwards lets the combo box
            // take its selection from the binding source against the new texts.
            BindingOperations.ClearBinding(comboBox, ComboBox.SelectedItemProperty);
            listItems.Clear();
            foreach (CameraItem item in items)
            {
                listItems.Add(item.DisplayText);
            }
            BindingOperations.SetBinding(comboBox, ComboBox.SelectedItemProperty, comboBoxSelectedIndexBinding);
        }
    }
}
