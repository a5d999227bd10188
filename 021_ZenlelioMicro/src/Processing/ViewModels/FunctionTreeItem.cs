/*
 * Keeps one node of a function tree, which is also the collection of its own children, so adding
 * and removing items is how the tree is built. InsertItem, RemoveItem and ClearItems keep each
 * child's parent link in step with the collection, and an item can belong to only one parent at a
 * time. Visibility flows downward: a node's own Visibility is copied into each direct child's
 * GroupVisibility, and a child reports its own value only while that group value is Visible.
 * Expanding or collapsing a node forces its parent to expand. Input and output documents are held
 * through weak references, so the tree does not keep them alive.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using Zenlelio.Micro.CoreControls;
using Zenlelio.Micro.Document;
using Zenlelio.Micro.Extensions;
using Zenlelio.Micro.Interfaces;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Processing.ViewModels
{
  [DebuggerDisplay("FuncTreeItem {internalname}: {Name} [{Count}]")]
  public class FunctionTreeItem : ObservableCollection<FunctionTreeItem>, IGetName
  {
    /// <summary>
    /// The name exactly as passed to the constructor; Name holds the LocalizeFunctionName form of
    /// it.
    /// </summary>
    private readonly string internalname;

    /// <summary>
    /// Assigned in InitializeVisibilityBinding so the hook object stays referenced for as long as
    /// this item is.
    /// </summary>
    [UsedImplicitly]
    private BindingValueHook bindingValueHook;
    /// <summary>
    /// Starts at Visibility.Visible, the enum's default value, so a node that has no parent shows
    /// its own visibility.
    /// </summary>
    private Visibility groupVisibility;
    private ObservableCollection<WeakReference> inputImages;
    private ObservableCollection<WeakReference> outputImages;
    private Visibility visibility;
    private uint sortKey;
    private FunctionTreeItem parent;
    private bool isSelected;
    private bool isExpanded;

    /// <summary>
    /// Both other constructors chain here, so InternalName always holds the raw name and Name its
    /// localized form.
    /// </summary>
    public FunctionTreeItem(string name)
    {
      internalname = name;
      Name = name.LocalizeFunctionName();
    }

    /// <summary>
    /// Items built this way are always marked available; the visibility binding is hooked last,
    /// after every property it might depend on is set.
    /// </summary>
    public FunctionTreeItem(string name, string dataContext, string source, string visibilityBinding,
      string iconSource, string helpId)
      : this(name)
    {
      DataContext = dataContext;
      Source = source;
      IsAvailable = true;
      VisibilityBinding = visibilityBinding;
      IconSource = iconSource;
      HelpID = helpId;

      InitializeVisibilityBinding(VisibilityBinding);
    }

    public FunctionTreeItem(object value, string name, bool isAvailable, string visibilityBinding,
      string iconSource, string helpId)
      : this(name)
    {
      Value = value;
      IsAvailable = isAvailable;
      VisibilityBinding = visibilityBinding;
      IconSource = iconSource;
      HelpID = helpId;

      InitializeVisibilityBinding(VisibilityBinding);
    }

    public string DataContext { get; set; }

    public IXStorage FunctionParameters { get; set; }

    /// <summary>
    /// Visibility is raised as well because the Visibility getter reads this field.
    /// </summary>
    public Visibility GroupVisibility
    {
      get { return groupVisibility; }
      set
      {
        if(groupVisibility != value)
        {
          groupVisibility = value;
          OnPropertyChanged(new PropertyChangedEventArgs("GroupVisibility"));
          OnPropertyChanged(new PropertyChangedEventArgs("Visibility"));
        }
      }
    }

    public bool HasHelpID
    {
      get { return !string.IsNullOrEmpty(HelpID); }
    }

    public string HelpID { get; set; }

    public string IconSource { get; set; }

    public bool IsEnabled { get; set; }

    /// <summary>
    /// Created on first access, so an item that never gets inputs allocates no collection.
    /// </summary>
    public ObservableCollection<WeakReference> InputImages
    {
      get { return inputImages ?? (inputImages = new ObservableCollection<WeakReference>()); }
    }

    public string InternalName
    {
      get { return internalname; }
    }

    public bool IsAvailable { get; set; }

    public string Name { get; set; }

    public ObservableCollection<WeakReference> OutputImages
    {
      get { return outputImages ?? (outputImages = new ObservableCollection<WeakReference>()); }
    }

    public string Source { get; set; }

    public object Value { get; set; }

    public bool IsSelected
    {
      get { return isSelected; }
      set
      {
        if(value != isSelected)
        {
          isSelected = value;
          OnPropertyChanged(new PropertyChangedEventArgs("IsSelected"));
        }
      }
    }

    /// <summary>
    /// Any change, even to false, sets the parent's IsExpanded to true; that setter repeats the
    /// step, so the whole ancestor chain up to the root ends up expanded. Collapsing a child
    /// therefore still leaves its parent open.
    /// </summary>
    public bool IsExpanded
    {
      get { return isExpanded; }
      set
      {
        if(value != isExpanded)
        {
          isExpanded = value;
          var parent = Parent;

          if(parent != null)
            parent.IsExpanded = true;

          OnPropertyChanged(new PropertyChangedEventArgs("IsExpanded"));
        }
      }
    }

    /// <summary>
    /// Getter: a child whose own value is Visible but whose group value is Collapsed reports
    /// Collapsed. Setter: only the node's own value is stored and copied to direct children; a
    /// change is ignored when it equals the stored value, even if the group value currently hides
    /// the node.
    /// </summary>
    public Visibility Visibility
    {
      get
      {
        if(groupVisibility == Visibility.Visible)
          return visibility;

        return groupVisibility;
      }

      set
      {
        if(visibility != value)
        {
          visibility = value;

          foreach(var t in this)
            t.GroupVisibility = visibility;
           
          OnPropertyChanged(new PropertyChangedEventArgs("Visibility"));
        }
      }
    }

    public string VisibilityBinding { get; set; }

    public uint SortKey
    {
      get { return sortKey; }
      internal set
      {
        if(value != sortKey)
        {
          sortKey = value;
          OnPropertyChanged(new PropertyChangedEventArgs("SortKey"));
        }
      }
    }

    /// <summary>
    /// Takes InternalName, or failing that Name and then Value, and passes it to GetLastWordOf with
    /// '.' as the separator.
    /// </summary>
    string IGetName.Name
    {
      get
      {
        var name = Helpers.GetLastWordOf(InternalName ?? Name ?? Value, '.');
        return name;
      }
    }

    /// <summary>
    /// Written through this property only by InsertItem; RemoveItem and ClearItems clear the
    /// backing field directly.
    /// </summary>
    private FunctionTreeItem Parent
    {
      get { return parent; }
      set { parent = value; }
    }

    /// <summary>
    /// Retrieves the output documents of this function.
    /// </summary>
    /// <returns>The collection of output documents.</returns>
    public IEnumerable<DocumentBase> GetOutputs()
    {
      // The Select runs lazily, so each weak reference is resolved when the result is enumerated,
      // and an entry whose document has been collected yields null.
      return OutputImages.Select(GetValue<DocumentBase>);
    }

    /// <summary>
    /// Sets the outputs of this function.
    /// </summary>
    /// <param name="outputs">The documents to set as the new outputs.</param>
    public void SetOutputs(IEnumerable<DocumentBase> outputs)
    {
      // Replaces all earlier outputs; a null document is kept as a null entry, so positions still
      // line up with the sequence passed in.
      SetDocuments(outputs, OutputImages);
    }

    /// <summary>
    /// Retrieves the input documents of this function.
    /// </summary>
    /// <returns>The collection of input documents.</returns>
    public IEnumerable<DocumentBase> GetInputs()
    {
      return InputImages.Select(GetValue<DocumentBase>);
    }

    /// <summary>
    /// Sets the inputs of this function.
    /// </summary>
    /// <param name="inputs">The documents to set as the new inputs.</param>
    public void SetInputs(IEnumerable<DocumentBase> inputs)
    {
      SetDocuments(inputs, InputImages);
    }

    public override string ToString()
    {
      return Name + " (" + InternalName + ")";
    }

    /// <summary>
    /// Rejects null and any item that already has a parent, this one or another, so an item must be
    /// removed from its old parent before it can be re-added. After insertion the child's
    /// GroupVisibility is set from this node's effective Visibility, and only then is its parent
    /// set.
    /// </summary>
    protected override void InsertItem(int index, FunctionTreeItem item)
    {
      if(item == null)
        throw new InvalidOperationException("Null items are not allowed in a function tree.");

      var oldParent = item.Parent;

      if(oldParent == this)
      {
        var message = string.Format("The item {0} has already been added to the {1} item.", item, this);
        throw new InvalidOperationException(message);
      }

      if(oldParent != null)
      {
        var message = string.Format("Error adding the item {0} to item {1}. " +
                                    "Item {0} already has another parent {2}.", item, this, oldParent);
        throw new InvalidOperationException(message);
      }

      base.InsertItem(index, item);
      item.GroupVisibility = Visibility;
      item.Parent = this;
    }

    /// <summary>
    /// The child is captured before the base removal; an index outside the list leaves it null and
    /// is rejected by the base call.
    /// </summary>
    protected override void RemoveItem(int index)
    {
      FunctionTreeItem itemToRemove = null;

      if(index >= 0 && index < Count)
      {
        itemToRemove = this[index];
      }

      base.RemoveItem(index);

      if(itemToRemove != null)
      {
        itemToRemove.parent = null;
      }
    }

    /// <summary>
    /// Parents are detached first, because once the base call runs the items can no longer be
    /// enumerated from this collection.
    /// </summary>
    protected override void ClearItems()
    {
      foreach(var item in this.WhereNotNull())
      {
        item.parent = null;
      }

      base.ClearItems();
    }

    /// <summary>
    /// Returns null for a null reference, for a collected target, and for a target that is not a T.
    /// </summary>
    private static T GetValue<T>(WeakReference weakReference) where T : class
    {
      if(weakReference != null)
        return weakReference.Target as T;

      return null;
    }

    private static WeakReference CreateWeakReference(object value)
    {
      if(value != null)
        return new WeakReference(value);

      return null;
    }

    /// <summary>
    /// The collection is cleared before enumerating, so if the sequence throws partway through,
    /// only the documents already read remain. A null sequence makes the foreach throw.
    /// </summary>
    private static void SetDocuments(IEnumerable<DocumentBase> documents, ICollection<WeakReference> collection)
    {
      collection.Clear();

      foreach(var document in documents)
      {
        collection.Add(CreateWeakReference(document));
      }
    }

    /// <summary>
    /// Returns without a hook when the binding string is empty or no binding is produced. Otherwise
    /// each value the binding delivers is cast to Visibility and assigned to Visibility, which then
    /// cascades to the children.
    /// </summary>
    private void InitializeVisibilityBinding(string visibilityBinding)
    {
      if (string.IsNullOrEmpty(visibilityBinding))
        return;
      var binding = ControlProperties.GetVisibilityBinding(VisibilityBinding, null, true);
      if (binding == null)
        return;
      bindingValueHook = new BindingValueHook(binding, x => Visibility = (Visibility) x);
    }
  }
}
