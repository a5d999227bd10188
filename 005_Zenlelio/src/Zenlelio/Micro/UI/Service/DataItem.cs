/*
 * Wraps one entry of a provider-backed list for WPF data binding. Each value getter first calls
 * the matching Get method of the proxy with the item itself, then returns the public field, so
 * whatever that call left in the field is what binding sees. Setters only forward to the proxy.
 * Without a proxy, getters return the fields as they stand and setters do nothing.
 */
using System;
using Zenlelio.Micro.Interface;
using Zenlelio.Micro.Utilities;

using System.ComponentModel;


using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;



namespace Zenlelio.Micro.UI.Service
{
	public class DataItem : INotifyPropertyChanged
	{	
		#region ctor

		/// <summary>
		/// index is the item's position, carried with the item into every proxy call; all validity
		/// flags start false.
		/// </summary>
		public DataItem(ZisUiServiceProviderProxy providerProxy, int index)
		{
			this.index = index;
			this.providerProxy = providerProxy;

			this.doubleValueValid = false;
			this.intValueValid = false;
			this.stringValueValid = false;
			this.colorValueValid = false;
		}

        /// <summary>
        /// Creates an item with no proxy and index -1, whose values are only the field defaults.
        /// </summary>
        public DataItem()
        {
            this.index = -1;
            this.providerProxy = null;

            this.doubleValueValid = false;
            this.intValueValid = false;
            this.stringValueValid = false;
            this.colorValueValid = false;
        }
		

		#endregion

		#region Support get and set at each call to provider

		/// <summary>
		/// Always Visible, and IsEnabled below is always true; the proxy is not asked for either.
		/// </summary>
		public Visibility Visibility
		{
			get
			{				
				return Visibility.Visible;
			}
		}

		public bool IsEnabled
		{
			get
			{                
                return true;               
			}
		}

		#endregion

		#region Properties

		public ZisUiServiceProviderProxy ProviderProxy
		{
			get { return this.providerProxy; }
		}

		public int Index
		{
			get { return this.index; }
		}

		public int IntValue
		{
			get 
			{				
				if (providerProxy != null)
				{					
					ServiceStatus srvStatus;
					this.providerProxy.GetListIntValue(this, out srvStatus);
				}
				return this.intValue; 
			}

			// The int goes to SetListLongValue. The field is not updated here, and the status the
			// proxy returns is discarded.
			set
			{
				if (providerProxy != null)
				{
					ServiceStatus srvStatus;
					this.providerProxy.SetListLongValue(this, out srvStatus, value);
				}
			}
		}

		public double DoubleValue
		{
			get
			{
				if (providerProxy != null)
				{
					ServiceStatus srvStatus;
					providerProxy.GetListDoubleValue(this, out srvStatus);
				}
				return this.doubleValue;                
			}

			set 
			{
				if (providerProxy != null)
				{
					ServiceStatus srvStatus;
					this.providerProxy.SetListDoubleValue(this, out srvStatus, value);
				}
			}
		}

		public string StringValue
		{
			get 
			{
				if (providerProxy != null)
				{
					ServiceStatus srvStatus;
					this.providerProxy.GetListStringValue(this, out srvStatus);
				}
				return this.stringValue; 
			}
		}

		public Brush ColorBrush
		{
			get 
			{
				if (providerProxy != null)
				{
					ServiceStatus srvStatus;
					this.providerProxy.GetListColorValue(this, out srvStatus);
				}
				// A new brush is built from colorValue on every read, after the same proxy call
				// ColorValue makes.
				return new SolidColorBrush(this.colorValue); 
			}
		}

		public Color ColorValue
		{
			get 
			{ 
				if (providerProxy != null)
				{
					ServiceStatus srvStatus;
					this.providerProxy.GetListColorValue(this, out srvStatus);
				}
				return this.colorValue; 
			}
		}

        /// <summary>
        /// Returns null when there is no proxy; otherwise it returns whatever GetSubService returns
        /// for this item.
        /// </summary>
        public ZisUiServiceProviderProxy SubService
        {
            get 
            {
                ServiceStatus srvStatus;
                ZisUiServiceProviderProxy subService = null;
                if (providerProxy != null)
                {
                    subService = providerProxy.GetSubService(this, out srvStatus);
                }
                
                return subService; 
            }
        }
		#endregion

		#region Memebers
		/// <summary>
		/// Public fields read by the getters above; each value has a validity flag and a status
		/// beside it.
		/// </summary>
		public bool doubleValueValid;
		public double doubleValue;
		public ServiceStatus doubleValueStatus;

		public bool intValueValid;
		public int intValue;
		public ServiceStatus intValueStatus;

		public bool stringValueValid;
		public string stringValue;
		public ServiceStatus stringValueStatus;

		public bool colorValueValid;
		public Color colorValue;
		public ServiceStatus colorValueStatus;

		int index;

		ZisUiServiceProviderProxy providerProxy;

		#endregion

		#region INotifyPropertyChanged Members

		public event PropertyChangedEventHandler PropertyChanged;

		protected void OnPropertyChanged(string name)
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(name));
			}
		}
  	    #endregion
	}

    /// <summary>
    /// Observable list, so bound controls are notified when items are added or removed.
    /// </summary>
    public class DataItems : System.Collections.ObjectModel.ObservableCollection<DataItem>
    {
    }
}
