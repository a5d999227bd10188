/*
 * View model for one function property that raises PropertyChanged and ValueChanged only when
 * Value or Visibility actually changes. Visibility is read from and written to the property's
 * metadata. Reset restores the metadata default or null, and Update lets callers refresh bindings
 * after the property was changed without going through this view model.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using Zenlelio.Micro.Processing.Reflection;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Processing.ViewModels
{
  using Reflection;

  /// <summary>
  /// A view counterpart to a boxed <see cref="IFunctionProperty"/>.
  /// This class provides notifications when its <see cref="Value"/>
  /// gets changed. This class is somewhat related to the <see
  /// cref="SingleFunctionParameterViewModel"/> class, but it - as opposed to
  /// the SingleFunctionParameterViewModel - provides change notifications;
  /// also, the usages of these classes are orthogonal: while this class is used
  /// for inputs, outputs and controls, the
  /// SingleFunctionParameterViewModel is used for all other non-control
  /// parameters.
  /// </summary>
  public class FunctionPropertyViewModel : FunctionPropertyWrapperBase, INotifyPropertyChanged
  {
    public FunctionPropertyViewModel([NotNull] IFunctionProperty functionProperty) : base(functionProperty)
    {}

    #region INotifyPropertyChanged Members

    [SuppressMessage("Microsoft.Design", "CA1030:UseEventsWhereAppropriate")]
    public event PropertyChangedEventHandler PropertyChanged;

    [SuppressMessage("Microsoft.Design", "CA1030:UseEventsWhereAppropriate")]
    public event EventHandler ValueChanged;

    #endregion

    public override object Value
    {
      get { return base.Value; }
      set
      {
        // Value types arrive boxed, so every assignment brings a new reference; they are compared
        // with Equals instead, e.g. a boxed 5 against a new boxed 5 is no change. Reference types
        // count as changed whenever the instance differs, even if the two are equal.
        bool hasChanged = PropertyType.IsValueType
                            ? !Equals(Value, value)
                            : !ReferenceEquals(Value, value);

        if (hasChanged)
        {
          // The value is stored before notifying, so handlers read the new value.
          base.Value = value;
          OnPropertyChanged("Value");
          OnValueChanged();
        }
      }
    }

    public Visibility Visibility
    {
      get { return Metadata.Visibility; }
      set
      {
        if (Visibility != value)
        {
          Metadata.Visibility = value;
          OnPropertyChanged("Visibility");
        }
      }
    }

    /// <summary>
    /// Resets the current value to NULL (if the property type is a reference
    /// type) or to the default value of the property's type (if possible).
    /// If this property is read-only, then this method has no effect.
    /// </summary>
    public void Reset()
    {
      if (!CanWrite) // do not reset read-only properties
      {
        return;
      }

      object defaultValue = Metadata.DefaultValue;
      // A null or wrongly typed default fails IsInstanceOfType, and the value is then set to null.
      if (PropertyType.IsInstanceOfType(defaultValue) && (Value != defaultValue))
      {
        Value = defaultValue;
      }
      else if (!PropertyType.IsInstanceOfType(defaultValue))
      {
        Value = null;
      }
    }

    /// <summary>
    /// Triggers a property changed event for all properties that might
    /// possibly have changed, i.e., hopefully for all that have actually
    /// changed (which, of course primarily refers to the Value property).
    /// </summary>
    public virtual void Update()
    {
      // An empty property name tells WPF that every property changed; while collapsed, only
      // Visibility is announced.
      OnPropertyChanged(Visibility == Visibility.Collapsed ? "Visibility" : string.Empty);
    }

    protected void OnPropertyChanged(string name)
    {
      if (PropertyChanged != null)
      {
        // A null name is sent as empty, which means all properties.
        var e = new PropertyChangedEventArgs(name ?? string.Empty);
        PropertyChanged(this, e);
      }
    }

    void OnValueChanged()
    {
      // Copied to a local so that an unsubscribe between the check and the call cannot leave a
      // null handler.
      EventHandler handler = ValueChanged;
      if (handler != null)
      {
        handler(this, EventArgs.Empty);
      }
    }
  }
}
