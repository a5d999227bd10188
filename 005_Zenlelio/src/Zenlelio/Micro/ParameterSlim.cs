/*
 * A named string parameter that tracks whether its value changed and raises PropertyChanged for
 * "Value" and "IsDirty". It can be frozen against edits, can have its events suppressed, and
 * persists its value as the text of an XML element. After construction, every value write goes
 * through OnSetValue. That method skips unchanged values, rejects edits once frozen, marks the
 * parameter dirty and raises "Value".
 */
using System;
using System.ComponentModel;
using Zenlelio.Micro.Interfaces;

namespace Zenlelio.Micro
{
  [System.Diagnostics.DebuggerDisplay("ParameterSlim: Name = {Name}, Value = {Value}")]
  public class ParameterSlim : IParameter, INotifyPropertyChanged, IFreezeEvents, IXPersistable
  {
    /// <summary>
    /// Shared args for the "Value" event, so a change does not allocate new ones.
    /// </summary>
    private static readonly PropertyChangedEventArgs ValueEventArgs = new PropertyChangedEventArgs("Value");
    /// <summary>
    /// Fixed at construction. It is also the key in a parameter collection, so it cannot change
    /// while the item is stored.
    /// </summary>
    private readonly string name;
    private bool isDirty;
    private bool isFrozen;
    private string value;
    private bool areEventsFrozen;
    private PropertyChangedEventHandler propertyChanged;
    public ParameterSlim()
    {
      this.name = "Unknown";
    }
    public ParameterSlim(string name)
    {
      this.name = name;
    }
    public ParameterSlim(string name, string value)
    {
      this.name = name;
      this.value = value;
    }
    public event PropertyChangedEventHandler PropertyChanged
    {
      add
      {
        PropertyChangedEventHandler changedEventHandler;
        PropertyChangedEventHandler comparand = this.propertyChanged;
        do
        {
          changedEventHandler = comparand;
          PropertyChangedEventHandler updatedHandler = (PropertyChangedEventHandler) Delegate.Combine(changedEventHandler, value);
          comparand = System.Threading.Interlocked.CompareExchange<PropertyChangedEventHandler>(ref this.propertyChanged, updatedHandler, changedEventHandler);
        }
        while ((object) comparand != changedEventHandler);
      }
      remove
      {
        PropertyChangedEventHandler changedEventHandler;
        PropertyChangedEventHandler comparand = this.propertyChanged;
        do
        {
          changedEventHandler = comparand;
          PropertyChangedEventHandler updatedHandler = (PropertyChangedEventHandler) Delegate.Remove(changedEventHandler, value);
          comparand = System.Threading.Interlocked.CompareExchange<PropertyChangedEventHandler>(ref this.propertyChanged, updatedHandler, changedEventHandler);
        }
        while ((object) comparand != changedEventHandler);
      }
    }
    public string Name
    {
      get
      {
        return this.name;
      }
    }
    public bool IsDirty
    {
      get
      {
        return this.isDirty;
      }
      set
      {
        // The frozen check runs before the equality test, so on a frozen parameter even setting
        // the same value throws.
        this.WritePreamble();
        if (this.isDirty == value)
          return;
        this.isDirty = value;
        this.OnPropertyChanged("IsDirty");
      }
    }
    public string Value
    {
      get
      {
        return this.value;
      }
      set
      {
        this.OnSetValue(value);
      }
    }
    public void SetValue(string value)
    {
      this.OnSetValue(value);
    }
    public ParameterSlim Clone()
    {
      // Copies only the name and value. The copy starts not dirty, not frozen and without
      // subscribers.
      return new ParameterSlim(this.Name, this.Value);
    }
    public void Freeze()
    {
      this.isFrozen = true;
    }
    /// <summary>
    /// Goes through the Value setter, so a differing value marks this parameter dirty and raises
    /// "Value".
    /// </summary>
    public void Merge(ParameterSlim other)
    {
      this.Value = other.Value;
    }
    public void LoadFromXml(IXStorage st)
    {
      this.SetValue(st.Value);
    }
    public void SaveToXml(IXStorage st)
    {
      st.SetValue(this.Value);
    }
    public bool FreezeEvents(bool freeze)
    {
      bool wasFrozen = this.areEventsFrozen;
      this.areEventsFrozen = freeze;
      return wasFrozen;
    }
    /// <summary>
    /// Merging from any other IParameter type does nothing.
    /// </summary>
    void IParameter.Merge(IParameter other)
    {
      ParameterSlim other1 = other as ParameterSlim;
      if (other1 == null)
        return;
      this.Merge(other1);
    }
    IParameter IParameter.Clone()
    {
      return this.Clone();
    }
    protected void OnPropertyChanged(string name)
    {
      PropertyChangedEventHandler changedEventHandler = this.propertyChanged;
      // Unlike OnSetValue, this also stays silent once the parameter is frozen.
      if (this.isFrozen || this.areEventsFrozen || changedEventHandler == null)
        return;
      changedEventHandler(this, new PropertyChangedEventArgs(name));
    }
    protected void OnSetValue(string value)
    {
      // An equal value returns before the frozen check, so reassigning the current value never
      // throws. For example, setting Value from "5" to "5" on a frozen parameter does nothing,
      // while setting it to "6" throws.
      if (!(this.value != value))
        return;
      this.WritePreamble();
      this.value = value;
      // Written to the field directly, so no "IsDirty" event is raised here.
      this.isDirty = true;
      if (!this.areEventsFrozen && this.propertyChanged != null)
        this.propertyChanged(this, ParameterSlim.ValueEventArgs);
    }
    private void WritePreamble()
    {
      if (this.isFrozen)
        throw new InvalidOperationException("Cannot modify frozen object");
    }
  }
}
