/*
 * Keeps analysis parameter sets indexed by each item's Key and passes their property changes on as
 * one ItemChanged event. Every path that adds, replaces, removes or clears items pairs the
 * PropertyChanged subscription, so only current members report through ItemPropertyChanged.
 * ItemPropertyChanged drops bookkeeping properties before raising ItemChanged. ModificationCount
 * sums the items' own counts. Copy and Clone rebuild the contents from per-item clones, and the
 * XML methods write and read one "Parameters" element per item in collection order.
 */
using System.ComponentModel;


namespace Zenlelio.Micro.Analyzing.Parameters
{
  /// <summary/>
  public class AnalysisParametersCollection : ObservableKeyedCollection<string, AnalysisParameters>, System.ICloneable, IXPersistable
  {

    private const string UndefinedKey = "undefined";

    #region public

    /// <summary/>
    public event System.EventHandler<PropertyChangedEventArgs> ItemChanged;

    #endregion


    #region protected 

    /// <summary/>
    protected override string GetKeyForItem(AnalysisParameters item)
    {
      // Items are indexed by their own Key property.
      return item.Key;
    }
    #endregion

    #region internal

    internal int ModificationCount

    {
      get
      {
        // Total over all items; an empty collection gives 0, and items with counts 2 and 3 give 5.
        int sum = 0;

        foreach (AnalysisParameters item in this)
        {
          sum += item.ModificationCount;
        }

        return sum;
      }
    }

    #endregion


    #region ICloneable Member

    /// <summary/>
    public void Copy(AnalysisParametersCollection src)
    {
      // Clear runs first, so src must be another collection: copying from itself would leave this
      // one empty.
      this.Clear();

      foreach (AnalysisParameters item in src)
      {
        // Items are added as their clones, in the order of src.
        AnalysisParameters p = item.Clone() as AnalysisParameters;
        this.Add(p);
      }
    }


    /// <summary/>
    public object Clone()
    {
      AnalysisParametersCollection p = new AnalysisParametersCollection();
      p.Copy(this);
      return p;
    }

    #endregion

    #region IXPersistable Member

    void IXPersistable.LoadFromXml(IXStorage st)
    {
      // Clearing first unhooks the old items, so a load replaces the contents instead of appending
      // to them.
      this.Clear();

      IXStorage[] parameterNodes = st.GetElements("Parameters");

      for (int i = 0; i < parameterNodes.Length; i++)
      {
        var parameters = new AnalysisParameters();
        parameters.LoadFromXml(parameterNodes[i]);
        this.Add(parameters);

      }

    }


    void IXPersistable.SaveToXml(IXStorage st)
    {
      // Existing child nodes are removed so the stored list matches the current items exactly, in
      // collection order.
      st.RemoveNodes();

      foreach (AnalysisParameters param in this)
      {
        st.SaveAddElementData("Parameters", param);
      }
    }


    #endregion


    #region - Event handler -


    /// <summary/>
    protected virtual void OnItemChanged(PropertyChangedEventArgs e)
    {
      if (ItemChanged != null)
        ItemChanged(this, e);
    }

    /// <summary/>
    protected override void InsertItem(int index, AnalysisParameters item)
    {
      base.InsertItem(index, item);

      INotifyPropertyChanged notifier = item;

      if (notifier != null)
      {
        notifier.PropertyChanged += ItemPropertyChanged;
      }
    }

    /// <summary/>
    protected override void RemoveItem(int index)
    {
      // Read before base.RemoveItem, while the index still refers to the outgoing item.
      AnalysisParameters item = this[index];

      INotifyPropertyChanged notifier = item;

      if (notifier != null)
      {
        notifier.PropertyChanged -= ItemPropertyChanged;
      }


      base.RemoveItem(index);
    }

    /// <summary/>
    protected override void ClearItems()
    {
      // Unhook while the items can still be enumerated; after base.ClearItems this loop would see
      // nothing.
      foreach (AnalysisParameters item in this)
      {
        INotifyPropertyChanged notifier = item;

        if (notifier != null)
        {
            notifier.PropertyChanged -= ItemPropertyChanged;
        }

      }
      base.ClearItems();
    }

    /// <summary/>
    protected override void SetItem(int index, AnalysisParameters item)
    {
      // The replaced item is unhooked and the new one hooked before the slot changes, so the old
      // item stops reporting.
      AnalysisParameters oldItem = this[index];

      INotifyPropertyChanged oldNotifier = oldItem;

      if (oldNotifier != null)
      {
        oldNotifier.PropertyChanged -= ItemPropertyChanged;
      }

      INotifyPropertyChanged newNotifier = item;

      if (newNotifier != null)
      {
        newNotifier.PropertyChanged += ItemPropertyChanged;
      }

      base.SetItem(index, item);
    }



    private void ItemPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      #region Switch
      // Changes to these names are not passed on; every other change is raised again as
      // ItemChanged with the same property name, but with the collection as sender.
      switch (e.PropertyName)
      {

        case "Name1":
        case "Name2":
        case "Name3":
        case "Histogram":
        case "TableIndex":
        case "MustExecute":

          break;

        default:
          OnItemChanged(new PropertyChangedEventArgs(e.PropertyName));
          break;

      };
      #endregion

    }
    #endregion
  }
}
