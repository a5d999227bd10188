using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows.Input;

using Zenlelio.Micro.Utilities;
using Zenlelio.Micro.Interface;

namespace Zenlelio.Micro.BusinessObjects {
	/// <summary>
	/// Wraps one value for binding together with UI state flags. As an ICommand it forwards to
	/// CommandHandler.
	/// </summary>
	public class ZisDataSource : IZisDataSource, INotifyPropertyChanged, ICommand {
		private object value;
    private double minimum;
    /// <summary>
    /// The default range is 0 to 100.
    /// </summary>
    private double maximum = 100.0;
    private bool isDirty;
    /// <summary>
    /// A new source is enabled, visible and valid but not dirty. Constructors set the value
    /// directly, so it also starts clean.
    /// </summary>
    private bool isEnabled = true;
    private bool isVisible = true;
    private bool isValid = true;
    private bool isSelected;
    List<Object> listItems;
    private ICommand commandHandler;

    /// <summary>
    /// Construct data source object
    /// </summary>
		public ZisDataSource() {
    }

    /// <summary>
    /// Constructor for data source object
    /// </summary>
    /// <param name="value"></param>
		public ZisDataSource(object value) {
			this.value = value;
		}

    /// <summary>
    /// Constructor for data source object
    /// </summary>
    /// <param name="value"></param>
		public ZisDataSource(object value, List<object> listItems) {
			this.value = value;
      this.listItems = listItems;
		}

    /// <summary>
    /// Value of datasource 
    /// </summary>
		public virtual object Value {
			get { return value; }
      set { SetValue(value); }
		}

    /// <summary>
    /// Indictes if value is valid
    /// </summary>
    public bool IsValid {
      get { return isValid; }
      set {
        isValid = value;
        FireChanged("IsValid");
      }
    }

    /// <summary>
    /// Indicates if value of control has been changed by user input
    /// </summary>
    public bool IsDirty {
      get { return isDirty; }
      // Every write through Value, IntValue, DoubleValue or StringValue sets this to true. Clear
      // it explicitly once the change has been taken.
      set {
        isDirty = value;
        FireChanged("IsDirty");
      }
    }

    /// <summary>
    /// Indicates if control bound to this datasource should be enabled or not
    /// </summary>
    public bool IsEnabled {
      get { return isEnabled; }
      set {
        isEnabled = value;
        FireChanged("IsEnabled");
      }
    }

    /// <summary>
    /// Indicates if control bound to this data source should be visible or not
    /// </summary>
    public bool IsVisible {
      get { return isVisible; }
      set {
        // IsVisible and Visibility share one field, so both names are raised.
        isVisible = value;
        FireChanged("IsVisible");
        FireChanged("Visibility");
      }
    }

    /// <summary>
    /// Indicates if control bound to this datasource should be tagged as selected or not
    /// </summary>
    public bool IsSelected {
      get { return isSelected; }
      set {
        isSelected = value;
        FireChanged("IsSelected");
      }
    }

    /// <summary>
    /// Indicates the visibility of the element bound to this datasource
    /// </summary>
    public Visibility Visibility {
      get { return (isVisible) ? Visibility.Visible : Visibility.Collapsed; }
      set {
        // Hidden also maps to false, so reading back after setting Hidden gives Collapsed.
        isVisible = (value == Visibility.Visible);
        FireChanged("IsVisible");
        FireChanged("Visibility");
      }
    }


    /// <summary>
    /// Holds a list of items that are available for the control bound to this data source
    /// </summary>
    public List<Object> ListItems {
      get {
        // Created lazily, so reading never returns null. Setting null and then reading yields a
        // new empty list without a change event.
        if (listItems == null)
          listItems = new List<Object>();
        return listItems;
      }
      set {
        listItems = value;
        FireChanged("ListItems");
      }
    }

    /// <summary>
    /// Holds a list of items that are available for the control bound to this data source
    /// </summary>
    public List<Object> ListValues {
      // An alias for ListItems over the same list. Both setters raise only "ListItems".
      get { return ListItems; }
      set { ListItems = value; }
    }

    /// <summary>
    /// Minimum value of range
    /// </summary>
    public double Minimum {
      get { return minimum; }
      // Minimum and Maximum are not checked against each other or against the value.
      set {
        minimum = value;
        FireChanged("Minimum");
      }
    }

    /// <summary>
    /// Maximum value of range
    /// </summary>
    public double Maximum {
      get { return maximum; }
      set {
        maximum = value;
        FireChanged("Maximum");
      }
    }

    /// <summary>
    /// Integer value of data source 
    /// Will convert value from string
    /// </summary>
    public virtual int IntValue {
      get {
        if (value == null)
          return 0;

        double tmp;
        // Parses the string form as an en-US number, so "1,234.7" gives 1234. A failed parse
        // leaves 0, and the cast truncates toward zero, so "-2.9" gives -2.
        double.TryParse(value.ToString(), NumberStyles.Number, new CultureInfo("en-US"), out tmp);
        return (int)tmp;
      }
      // Stores the int as given, so Value then holds a boxed int, not a string.
      set { SetValue(value); }
    }

    /// <summary>
    /// Double value of datsource
    /// Will convert value from string
    /// </summary>
    public virtual double DoubleValue {
      get { return ObjectToConverters.ObjectToDouble(value); }
      set { SetValue(value); }
    }

    /// <summary>
    /// String value of data source
    /// </summary>
    public virtual String StringValue {
      get {
        if (value != null)
          return value.ToString();
        
        // A null value gives null, not an empty string.
        return null;
      }
      set { SetValue(value); 
      }
    }

    #region INotifyPropertyChanged Members

    /// <summary>
    /// Event
    /// </summary>
    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// Fire event
    /// </summary>
    /// <param name="name"></param>
    protected void FireChanged(String name) {
      PropertyChangedEventHandler handler = PropertyChanged;
      if (handler != null)
        handler(this, new PropertyChangedEventArgs(name));
    }
    #endregion

    #region Private Methods

    /// <summary>
    /// Set value of datasource
    /// </summary>
    /// <param name="newValue"></param>
    private void SetValue(object newValue) {
      // Is dirty flag
      isDirty = true;

      // Set the new value
      value = newValue;

      // Fire all value changed events
      FireChanged("Value");
      // All typed views are raised because any write changes what every getter returns. No
      // equality check is made, so an identical value still marks the source dirty and raises all
      // four. IsDirty itself raises no event here.
      FireChanged("IntValue");
      FireChanged("StringValue");
      FireChanged("DoubleValue");
    }

    #endregion 

    #region Implementation of ICommand
    /// <summary>
    /// Command handler
    /// </summary>
    public ICommand CommandHandler {
      get {
        return commandHandler;
      }
      set {
        commandHandler = value;
        // Lets bound controls query CanExecute again when the handler is swapped. Changes to
        // IsEnabled or to the handler's own state do not raise this event.
        if (CanExecuteChanged != null)
          CanExecuteChanged(this, EventArgs.Empty);
      }
    }

    public bool CanExecute(object parameter) {
      // False when the source is disabled or has no handler; otherwise the handler decides.
      return (IsEnabled && commandHandler != null && commandHandler.CanExecute(parameter));
    }

    public event EventHandler CanExecuteChanged;

    public void Execute(object parameter) {
      // Checks IsEnabled and the handler's presence but not the handler's CanExecute.
      if (IsEnabled && commandHandler != null)
        commandHandler.Execute(parameter);
    }
    
    #endregion
  }
}
