/*
 * Base for name-keyed collections of parameters that report changes through collection, property
 * and per-parameter value events. Every insert, remove, replace and clear goes through the
 * overrides below. Each one rejects the change once IsFrozen is set, keeps item subscriptions in
 * step with IsEventRoutingEnabled, and then raises Count, Item[] and collection events. While
 * routing is on, an item's "Value" change becomes ParameterValueChanged, and each item property
 * change is re-raised as a routed PropertyChanged. FreezeEvents silences this in the collection
 * and its items without blocking edits. Subclasses supply item creation and XML loading and
 * saving.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using Zenlelio.Micro.Interfaces;
namespace Zenlelio.Micro
{
  public abstract class ParameterCollectionBase<T> : KeyedCollection<string, T>, INotifyCollectionChanged, INotifyPropertyChanged, IXPersistable, IFreezeEvents, IPropertyChangedHandler where T : class, IParameter
  {
    /// <summary>
    /// When true, each item's PropertyChanged is subscribed to this collection. It is off by
    /// default, so no item changes are routed until it is enabled.
    /// </summary>
    private bool isEventRoutingEnabled;
    /// <summary>
    /// Set by FreezeEvents. While it is true the notification methods here return early, but edits
    /// are still allowed.
    /// </summary>
    private bool areEventsFrozen;
    private NotifyCollectionChangedEventHandler collectionChanged;
    private PropertyChangedEventHandler propertyChanged;
    private EventHandler<ValueChangedEventArgs> parameterValueChanged;
    private string name = "ParameterCollection";
    protected ParameterCollectionBase()
    {
    }
    protected ParameterCollectionBase(string name)
    {
      this.name = name;
    }
    /// <summary>
    /// Add and remove swap the delegate in a compare-and-exchange loop. If another thread changed
    /// the field between the read and the exchange, the loop retries with the newer value, so
    /// concurrent subscriptions are not lost. The other two events use the same pattern.
    /// </summary>
    public event NotifyCollectionChangedEventHandler CollectionChanged
    {
      add
      {
        NotifyCollectionChangedEventHandler changedEventHandler;
        NotifyCollectionChangedEventHandler comparand = this.collectionChanged;
        do
        {
          changedEventHandler = comparand;
          NotifyCollectionChangedEventHandler updatedHandler = (NotifyCollectionChangedEventHandler) Delegate.Combine(changedEventHandler, value);
          comparand = System.Threading.Interlocked.CompareExchange<NotifyCollectionChangedEventHandler>(ref this.collectionChanged, updatedHandler, changedEventHandler);
        }
        while ((object) comparand != changedEventHandler);
      }
      remove
      {
        NotifyCollectionChangedEventHandler changedEventHandler;
        NotifyCollectionChangedEventHandler comparand = this.collectionChanged;
        do
        {
          changedEventHandler = comparand;
          NotifyCollectionChangedEventHandler updatedHandler = (NotifyCollectionChangedEventHandler) Delegate.Remove(changedEventHandler, value);
          comparand = System.Threading.Interlocked.CompareExchange<NotifyCollectionChangedEventHandler>(ref this.collectionChanged, updatedHandler, changedEventHandler);
        }
        while ((object) comparand != changedEventHandler);
      }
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
    public event EventHandler<ValueChangedEventArgs> ParameterValueChanged
    {
      add
      {
        EventHandler<ValueChangedEventArgs> eventHandler;
        EventHandler<ValueChangedEventArgs> comparand = this.parameterValueChanged;
        do
        {
          eventHandler = comparand;
          EventHandler<ValueChangedEventArgs> updatedHandler = (EventHandler<ValueChangedEventArgs>) Delegate.Combine(eventHandler, value);
          comparand = System.Threading.Interlocked.CompareExchange<EventHandler<ValueChangedEventArgs>>(ref this.parameterValueChanged, updatedHandler, eventHandler);
        }
        while ((object) comparand != eventHandler);
      }
      remove
      {
        EventHandler<ValueChangedEventArgs> eventHandler;
        EventHandler<ValueChangedEventArgs> comparand = this.parameterValueChanged;
        do
        {
          eventHandler = comparand;
          EventHandler<ValueChangedEventArgs> updatedHandler = (EventHandler<ValueChangedEventArgs>) Delegate.Remove(eventHandler, value);
          comparand = System.Threading.Interlocked.CompareExchange<EventHandler<ValueChangedEventArgs>>(ref this.parameterValueChanged, updatedHandler, eventHandler);
        }
        while ((object) comparand != eventHandler);
      }
    }
    /// <summary>
    /// Set by Freeze. Once it is true, WritePreamble makes the mutating members throw
    /// InvalidOperationException.
    /// </summary>
    public bool IsFrozen { get; set; }
    public bool IsEventRoutingEnabled
    {
      get
      {
        return this.isEventRoutingEnabled;
      }
      set
      {
        // Assigning the current value again does nothing, so repeated enabling does not subscribe
        // items a second time.
        if (this.isEventRoutingEnabled == value)
          return;
        this.WritePreamble();
        this.isEventRoutingEnabled = value;
        // Applies the new state to all current items. Items inserted later are handled in
        // InsertItem and SetItem.
        this.SetListeningState();
      }
    }
    public string Name
    {
      get
      {
        return this.name;
      }
      set
      {
        if (!(this.name != value))
          return;
        this.WritePreamble();
        this.name = value;
        this.OnPropertyChanged("Name");
      }
    }
    /// <summary>
    /// True when any of the three events has at least one subscriber.
    /// </summary>
    public bool HasActiveEventListener
    {
      get
      {
        NotifyCollectionChangedEventHandler changedEventHandler = this.collectionChanged;
        PropertyChangedEventHandler changedEventHandler1 = this.propertyChanged;
        EventHandler<ValueChangedEventArgs> eventHandler = this.parameterValueChanged;
        if (changedEventHandler == null && changedEventHandler1 == null)
          return eventHandler != null;
        return true;
      }
    }
    /// <summary>
    /// Freezes each item first, then the collection itself. After this, Add, Remove, Merge, Name
    /// changes and IsEventRoutingEnabled changes throw.
    /// </summary>
    public void Freeze()
    {
      foreach (T obj in this)
        obj.Freeze();
      this.IsFrozen = true;
    }
    /// <summary>
    /// Raises ParameterValueChanged with the parameter's current name and value even though nothing
    /// changed. It does so regardless of IsEventRoutingEnabled or FreezeEvents.
    /// </summary>
    public void ForceParameterValueChanged(IParameter parameter)
    {
      EventHandler<ValueChangedEventArgs> eventHandler = this.parameterValueChanged;
      if (eventHandler == null)
        return;
      eventHandler(this, new ValueChangedEventArgs(parameter.Name, parameter.Value));
    }
    /// <summary>
    /// Handler attached to each item while routing is enabled. A "Value" change from an IParameter
    /// raises ParameterValueChanged with its name and new value. Every change, "Value" included, is
    /// then passed to OnObservedObjectPropertyChangedCore.
    /// </summary>
    void IPropertyChangedHandler.OnObservedObjectPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      if (this.areEventsFrozen)
        return;
      if (e.PropertyName == "Value")
      {
        EventHandler<ValueChangedEventArgs> eventHandler = this.parameterValueChanged;
        IParameter parameter = sender as IParameter;
        if (parameter != null && eventHandler != null)
          eventHandler(this, new ValueChangedEventArgs(parameter.Name, parameter.Value));
      }
      this.OnObservedObjectPropertyChangedCore(sender, e);
    }
    /// <summary>
    /// Returns null, the default of the reference type T, when no item has this name.
    /// </summary>
    public T Find(string name)
    {
      if (this.Contains(name))
        return this[name];
      else
        return default(T);
    }
    /// <summary>
    /// If an item with the same name exists, the other parameter is merged into it; otherwise its
    /// Clone() is added rather than the argument itself. The frozen check runs before the null
    /// check, so a frozen collection throws InvalidOperationException even for null.
    /// </summary>
    public void Merge(T otherParameter)
    {
      this.WritePreamble();
      if (otherParameter == null)
        throw new ArgumentNullException("otherParameter");
      IParameter parameter = this.Find(otherParameter.Name);
      if (parameter != null)
        parameter.Merge(otherParameter);
      else
        this.Add(otherParameter.Clone() as T);
    }
    /// <summary>
    /// Find-or-create. A missing name is built by the subclass's CreateItemInstance and added
    /// through InsertItem, so it gets the same subscription and events as any other add.
    /// </summary>
    public T Open(string name)
    {
      T obj = this.Find(name);
      if (obj == null)
      {
        obj = this.CreateItemInstance(name);
        this.Add(obj);
      }
      return obj;
    }
    public void LoadFromXml(IXStorage st)
    {
      this.LoadFromXmlCore(st);
    }
    public void SaveToXml(IXStorage st)
    {
      this.SaveToXmlCore(st);
    }
    /// <summary>
    /// Returns the previous event-freeze state. A caller can take previous = FreezeEvents(true),
    /// make changes, then call FreezeEvents(previous) to restore it.
    /// </summary>
    public bool FreezeEvents(bool freeze)
    {
      return this.FreezeCore(freeze);
    }
    public List<string> GetParameterNames()
    {
      List<string> list = new List<string>();
      foreach (T obj in this)
        list.Add(obj.Name);
      return list;
    }
    /// <summary>
    /// A missing parameter yields string.Empty, the same result as one whose value is empty. Null
    /// or whitespace names throw ArgumentException.
    /// </summary>
    public string Value(string name)
    {
      if (string.IsNullOrWhiteSpace(name))
        throw new ArgumentException("name");
      IParameter parameter = this.Find(name);
      if (parameter != null)
        return parameter.Value;
      else
        return string.Empty;
    }
    /// <summary>
    /// Only items present now are updated; an item added later keeps its own event state. The
    /// collection flag is stored after the items, and its old value is returned.
    /// </summary>
    protected virtual bool FreezeCore(bool freeze)
    {
      foreach (T obj in this)
        obj.FreezeEvents(freeze);
      bool wasFrozen = this.areEventsFrozen;
      this.areEventsFrozen = freeze;
      return wasFrozen;
    }
    /// <summary>
    /// Re-raises the item's property change from this collection as a
    /// RoutedPropertyChangedEventArgs with the item as original source and no user state. Senders
    /// that are not IParameter are ignored.
    /// </summary>
    protected virtual void OnObservedObjectPropertyChangedCore(object sender, PropertyChangedEventArgs e)
    {
      IParameter parameter = sender as IParameter;
      if (parameter == null)
        return;
      this.OnPropertyChanged(e.PropertyName, parameter, null);
    }
    /// <summary>
    /// Hook run after every insert, remove, replace and clear. It does nothing here.
    /// </summary>
    protected virtual void UpdateActivationState()
    {
    }
    /// <summary>
    /// Items are keyed by Name, so two items with the same name cannot coexist: KeyedCollection
    /// throws ArgumentException when an added key already exists.
    /// </summary>
    protected override string GetKeyForItem(T item)
    {
      return item.Name;
    }
    /// <summary>
    /// The frozen check comes first, so nothing changes on a frozen collection. Then come the base
    /// insert, which indexes the key, the activation hook and, with routing on, subscription to the
    /// new item. Count, Item[] and an Add event at this index follow unless events are frozen.
    /// </summary>
    protected override void InsertItem(int index, T item)
    {
      this.WritePreamble();
      this.CheckReentrancy();
      base.InsertItem(index, item);
      this.UpdateActivationState();
      if (this.IsEventRoutingEnabled)
        this.StartListening(item);
      if (this.areEventsFrozen)
        return;
      this.OnPropertyChanged("Count");
      this.OnPropertyChanged("Item[]");
      this.OnCollectionChanged(NotifyCollectionChangedAction.Add, item, index);
    }
    /// <summary>
    /// Unsubscribes from all items before the base clear, since afterwards there are no items left
    /// to enumerate. A single Reset event stands in for per-item Remove events.
    /// </summary>
    protected override void ClearItems()
    {
      this.WritePreamble();
      this.CheckReentrancy();
      foreach (T obj in this)
        this.StopListening(obj);
      base.ClearItems();
      this.UpdateActivationState();
      if (this.areEventsFrozen)
        return;
      this.OnPropertyChanged("Count");
      this.OnPropertyChanged("Item[]");
      this.OnCollectionReset();
    }
    protected override void RemoveItem(int index)
    {
      this.WritePreamble();
      this.CheckReentrancy();
      // The item is captured before removal so it can be unsubscribed and reported as the removed
      // item at its former index.
      T obj = this[index];
      base.RemoveItem(index);
      this.UpdateActivationState();
      this.StopListening(obj);
      if (this.areEventsFrozen)
        return;
      this.OnPropertyChanged("Count");
      this.OnPropertyChanged("Item[]");
      if (this.collectionChanged == null)
        return;
      this.OnCollectionChanged(NotifyCollectionChangedAction.Remove, obj, index);
    }
    protected override void SetItem(int index, T item)
    {
      this.WritePreamble();
      this.CheckReentrancy();
      // The old item is unsubscribed, and the new one is subscribed only when routing is on. Count
      // is unchanged, so only Item[] and a Replace event carrying both items are raised.
      T obj = this[index];
      this.StopListening(obj);
      base.SetItem(index, item);
      this.UpdateActivationState();
      if (this.isEventRoutingEnabled)
        this.StartListening(item);
      if (this.areEventsFrozen)
        return;
      this.OnPropertyChanged("Item[]");
      if (this.collectionChanged == null)
        return;
      this.OnCollectionChanged(NotifyCollectionChangedAction.Replace, obj, item, index);
    }
    protected abstract T CreateItemInstance(string name);
    /// <summary>
    /// Uses RoutedPropertyChangedEventArgs so listeners can see which item the change came from.
    /// </summary>
    protected void OnPropertyChanged(string propertyName, object originalSource, object userState)
    {
      if (this.areEventsFrozen)
        return;
      PropertyChangedEventHandler changedEventHandler = this.propertyChanged;
      if (changedEventHandler == null)
        return;
      changedEventHandler(this, new RoutedPropertyChangedEventArgs(propertyName, originalSource, userState));
    }
    protected virtual void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
    {
      if (this.areEventsFrozen)
        return;
      NotifyCollectionChangedEventHandler changedEventHandler = this.collectionChanged;
      if (changedEventHandler == null)
        return;
      changedEventHandler(this, e);
    }
    protected virtual void OnPropertyChanged(PropertyChangedEventArgs e)
    {
      if (this.areEventsFrozen)
        return;
      PropertyChangedEventHandler changedEventHandler = this.propertyChanged;
      if (changedEventHandler == null)
        return;
      changedEventHandler(this, e);
    }
    protected void OnPropertyChanged(string name)
    {
      if (this.areEventsFrozen)
        return;
      PropertyChangedEventHandler changedEventHandler = this.propertyChanged;
      if (changedEventHandler == null)
        return;
      changedEventHandler(this, new PropertyChangedEventArgs(name));
    }
    /// <summary>
    /// Called at the start of each mutating member; it throws once Freeze has run.
    /// </summary>
    protected void WritePreamble()
    {
      if (this.IsFrozen)
        throw new InvalidOperationException("Cannot modify frozen parameter");
    }
    protected abstract void LoadFromXmlCore(IXStorage st);
    protected abstract void SaveToXmlCore(IXStorage st);
    private void OnCollectionReset()
    {
      if (this.areEventsFrozen)
        return;
      NotifyCollectionChangedEventHandler changedEventHandler = this.collectionChanged;
      if (changedEventHandler == null)
        return;
      changedEventHandler(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
    }
    /// <summary>
    /// Arguments arrive old item first, but the event args constructor takes the new item first, so
    /// they are passed in swapped order.
    /// </summary>
    private void OnCollectionChanged(NotifyCollectionChangedAction action, object oldItem, object newItem, int index)
    {
      if (this.areEventsFrozen)
        return;
      NotifyCollectionChangedEventHandler changedEventHandler = this.collectionChanged;
      if (changedEventHandler == null)
        return;
      changedEventHandler(this, new NotifyCollectionChangedEventArgs(action, newItem, oldItem, index));
    }
    private void OnCollectionChanged(NotifyCollectionChangedAction action, object item, int index)
    {
      if (this.areEventsFrozen)
        return;
      NotifyCollectionChangedEventHandler changedEventHandler = this.collectionChanged;
      if (changedEventHandler == null)
        return;
      changedEventHandler(this, new NotifyCollectionChangedEventArgs(action, item, index));
    }
    private void CheckReentrancy()
    {
    }
    /// <summary>
    /// Subscribes or unsubscribes every current item to match IsEventRoutingEnabled.
    /// </summary>
    private void SetListeningState()
    {
      foreach (T obj in this)
      {
        if (this.IsEventRoutingEnabled)
          this.StartListening(obj);
        else
          this.StopListening(obj);
      }
    }
    private void StartListening(INotifyPropertyChanged source)
    {
      if (source == null)
        return;
      source.PropertyChanged += new PropertyChangedEventHandler(((IPropertyChangedHandler) this).OnObservedObjectPropertyChanged);
    }
    /// <summary>
    /// Removing a newly created delegate works because delegates for the same target and method
    /// compare equal.
    /// </summary>
    private void StopListening(INotifyPropertyChanged source)
    {
      if (source == null)
        return;
      source.PropertyChanged -= new PropertyChangedEventHandler(((IPropertyChangedHandler) this).OnObservedObjectPropertyChanged);
    }
  }
}
