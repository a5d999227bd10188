namespace Zenlelio.Micro.Controls
{
  using System;
  using System.Collections.Specialized;
  using System.Collections.ObjectModel;
  using System.Collections;
  using System.Windows;
  using System.Windows.Controls;
  using System.Windows.Controls.Primitives;

  /// <summary>
  /// Implements an item of the ObbevikChannelTree control used for Channels and DETACTORS and it's properties.
  /// </summary>
  public partial class ObbevikChannelTree : UserControl
  {

    #region Data members

    /// <summary>
    /// Set while UpdateStyle restores expanded nodes, so the Expanded handler does not add those
    /// indices to ExpandedList a second time.
    /// </summary>
    private bool inExpanded = false;
    /// <summary>
    /// Re-entrancy guard shared by the SelectedItemIn path and OnSelectionChanged: setting
    /// IsSelected raises SelectedItemChanged, and the guard keeps that echo from being written back
    /// to SelectedItemOut.
    /// </summary>
    private bool locked = false;
    /// <summary>
    /// Raised by a Reset from the container generator and consumed by the next LayoutUpdated pass,
    /// once the containers exist.
    /// </summary>
    private bool ItemsChanged = false;
    /// <summary>
    /// Holds top-level indices, not items, so expansion survives a new ItemsSource whose objects
    /// differ but whose order matches. Duplicates are possible; Remove drops only the first match.
    /// </summary>
    private ObservableCollection<Object> ExpandedList = new ObservableCollection<Object>();

    #endregion Data members

    /// <summary>
    /// Dependency property CenterWaveLength
    /// </summary>
    public static readonly DependencyProperty CenterWaveLengthProperty =
              DependencyProperty.Register("CenterWaveLength", typeof(double), typeof(ObbevikChannelTree),new UIPropertyMetadata(new PropertyChangedCallback(StyleChanged)));

    /// <summary>
    /// Dependency property Bandwidth
    /// </summary>
    public static readonly DependencyProperty BandWidthProperty =
              DependencyProperty.Register("BandWidth", typeof(double), typeof(ObbevikChannelTree), new UIPropertyMetadata(new PropertyChangedCallback(StyleChanged)));

    /// <summary>
    /// Dependency property ItemsSource.
    /// </summary>
    public static readonly DependencyProperty ItemsSourceProperty =
              DependencyProperty.Register("ItemsSource", typeof(IEnumerable), typeof(ObbevikChannelTree),new UIPropertyMetadata(new PropertyChangedCallback(StyleChanged)));

    /// <summary>
    /// Dependency property SelectedItemIn.
    /// </summary>
    public static readonly DependencyProperty SelectedItemInProperty =
              DependencyProperty.Register("SelectedItemIn", typeof(object), typeof(ObbevikChannelTree),new UIPropertyMetadata(new PropertyChangedCallback(StyleChanged)));

    /// <summary>
    /// Dependency property SelectedItemOut.
    /// </summary>
    public static readonly DependencyProperty SelectedItemOutProperty =
              DependencyProperty.Register("SelectedItemOut", typeof(object), typeof(ObbevikChannelTree), new UIPropertyMetadata(new PropertyChangedCallback(StyleChanged)));


    /// <summary>
    /// Construktor
    /// </summary>
    public ObbevikChannelTree()
    {
      this.InitializeComponent();
      // Only a Reset raises the flag; adds or removes alone never trigger the expand in
      // tree_LayoutUpdated.
      this.tree.ItemContainerGenerator.ItemsChanged += new ItemsChangedEventHandler(ItemContainerGenerator_ItemsChanged);
      this.tree.LayoutUpdated +=new EventHandler(tree_LayoutUpdated);
    }

    /// <summary>
    /// Bei Listenänderungen wird die letzt Top-Level Node aufgeklappt.
    /// Dies ist eine Maßnahme, um eine Scrollblockade bei Einsatz einer CollectionViewSource im Style zu umgehen, da nur
    /// Nodes gescrollt werden, die Sichtbar sind (innerhalb des ScrollViewer-Bereiches)
    /// </summary>
    private void tree_LayoutUpdated(object sender, EventArgs e)
    {
      // Bei Listenänderung expand der letzten Node notwendig, sonst Scrollblockade beim Einsatz einer CollectionSource im Style
      if (this.ItemsChanged)
      {
        // Cleared before the expand, because setting IsExpanded causes another layout pass and
        // would otherwise repeat this work on every pass.
        this.ItemsChanged = false;
        if (this.tree.Items.Count > 0)
        {
          // Null when the last container has not been generated yet; the flag is already cleared,
          // so the expand is skipped until the next Reset.
          TreeViewItem tvi = this.tree.ItemContainerGenerator.ContainerFromIndex(this.tree.Items.Count - 1) as TreeViewItem;
          if (tvi != null)
          {
            tvi.IsExpanded = true;
          }
        }
      }
    }

    /// <summary>
    /// ItemContainerGenerator_ItemsChanged
    /// </summary>
    private void ItemContainerGenerator_ItemsChanged(object sender, ItemsChangedEventArgs e)
    {
      if (e.Action == NotifyCollectionChangedAction.Reset)
      {
        this.ItemsChanged = true;
      }
    }

    /// <summary>
    /// Wrapper für Property ItemsSource.
    /// </summary>
    public IEnumerable ItemsSource
    {
      get { return (IEnumerable)GetValue(ItemsSourceProperty); }
      set { SetValue(ItemsSourceProperty, value); }
    }

    /// <summary>
    /// Wrapper für Property SelectedItemIn.
    /// </summary>
    public object SelectedItemIn
    {
      get { return GetValue(SelectedItemInProperty); }
      set { SetValue(SelectedItemInProperty, value); }
    }

    /// <summary>
    /// Wrapper für Property SelectedItemOut.
    /// </summary>
    public object SelectedItemOut
    {
      get { return GetValue(SelectedItemOutProperty); }
      set { SetValue(SelectedItemOutProperty, value); }
    }

    /// <summary>
    /// Wrapper für Property CenterWaveLength.
    /// </summary>
    public double CenterWaveLength
    {
      get { return (double)GetValue(CenterWaveLengthProperty); }
      set { SetValue(CenterWaveLengthProperty, value); }
    }

    /// <summary>
    /// Wrapper für Property BandWidth.
    /// </summary>
    public double BandWidth
    {
      get { return (double)GetValue(BandWidthProperty); }
      set { SetValue(BandWidthProperty, value); }
    }

    /// <summary>
    /// StyleChanged
    /// </summary>
    private static void StyleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      ((ObbevikChannelTree)d).UpdateStyle(e.Property.Name);
    }

    /// <summary>
    /// UpdateStyle
    /// </summary>
    private void UpdateStyle(string Name)
    {
      // Gesamtliste geändert
      if (Name == "ItemsSource")
      {
        // Every property change runs through UpdateStyle, so each branch checks the property name.
        this.tree.ItemsSource = this.ItemsSource;
        this.tree.UpdateLayout();
        foreach (Object o in this.tree.Items)
        {
          // The layout pass above creates the containers; ContainerFromItem still returns null
          // while the tree is not shown, and those nodes get no Expanded or Collapsed handlers.
          Object o2 = this.tree.ItemContainerGenerator.ContainerFromItem(o);
          if (o2 is TreeViewItem)
          {
            (o2 as TreeViewItem).Expanded += new RoutedEventHandler(ObbevikChannelTree_Expanded);
            (o2 as TreeViewItem).Collapsed += new RoutedEventHandler(ObbevikChannelTree_Collapsed);
          }
        }
        // Aufgeklappte Einträge wiederherstellen
        foreach (Object o in this.ExpandedList)
        {
          // Entries are boxed ints added by the Expanded handler; an index past the end of the new
          // list is skipped.
          int index = (int)o;
          if (index < this.tree.Items.Count)
          {
            // A container that does not exist yet is skipped.
            Object o2 = this.tree.ItemContainerGenerator.ContainerFromItem(this.tree.Items[index]);
            if (o2 is TreeViewItem)
            {
              this.inExpanded = true;
              (o2 as TreeViewItem).IsExpanded = true;
              this.inExpanded = false;
            }
          }
        }
      }

      // SelectedItem von "außen" geändert
      if (Name == "SelectedItemIn")
      {
        // Skipped while OnSelectionChanged holds the lock, so a value coming back from
        // SelectedItemOut does not reselect the node.
        if (!this.locked)
        {
          this.locked = true;
          if (this.SelectedItemIn != null)
          {
            // Resolves only top-level items; a selection of a nested node finds no container and
            // is ignored.
            Object o2 = this.tree.ItemContainerGenerator.ContainerFromItem(this.SelectedItemIn);
            if (o2 != null)
            {
              (o2 as TreeViewItem).IsSelected = true;
            }
          }
          this.locked = false;
        }
      }

      // Bei Farbe und Breitenänderungen nachichten, die Untercontrols aktualisieren
      this.Spectra1.CenterWaveLength = this.CenterWaveLength;
      // Runs for every registered property, so the spectra control always mirrors the current
      // wavelength and bandwidth.
      this.Spectra1.BandWidth = this.BandWidth;
    }

    /// <summary>
    /// Node expanded.
    /// </summary>
    private void ObbevikChannelTree_Expanded(object sender, RoutedEventArgs e)
    {
      if (this.inExpanded || e.OriginalSource != sender)
      {
        return;
      }
      // IndexOf returns -1 when the sender is not a top-level container; -1 is still stored, and
      // later the index check in UpdateStyle lets it through.
      Object item = this.tree.ItemContainerGenerator.ItemFromContainer(sender as DependencyObject);
      this.ExpandedList.Add(this.tree.Items.IndexOf(item));
    }

    /// <summary>
    /// Node collapsed.
    /// </summary>
    private void ObbevikChannelTree_Collapsed(object sender, RoutedEventArgs e)
    {
      if (e.OriginalSource != sender)
      {
        return;
      }
      Object item = this.tree.ItemContainerGenerator.ItemFromContainer(sender as DependencyObject);
      // Removes one matching index only; if the same node was added twice, one copy remains.
      this.ExpandedList.Remove(this.tree.Items.IndexOf(item));
    }
 
    /// <summary>
    /// The handler syncronizes a change of selection with the parent property (SelectedItemOut).
    /// </summary>
    public void OnSelectionChanged(object sender, RoutedEventArgs e)
    {
      if (!this.locked)
      {
        this.locked = true;
        // The reference comparison avoids raising a change notification when the value has not
        // changed.
        if (this.SelectedItemOut != this.tree.SelectedItem)
        {
          this.SelectedItemOut = this.tree.SelectedItem;
        }
        this.locked = false;
      }
    }

    /// <summary>
    /// Leaves the event unhandled so that focus routing continues to parents.
    /// </summary>
    private void OnTreeGotFocus(object sender, RoutedEventArgs e)
    {
      e.Handled = false;
    }
  }
}
