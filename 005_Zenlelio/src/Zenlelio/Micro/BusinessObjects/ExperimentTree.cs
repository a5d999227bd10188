using System;
using System.Windows;
using System.Collections.ObjectModel;

namespace Zenlelio.Micro.BusinessObjects {
  /// <summary>
  /// Manage Experiments
  /// </summary>
  public class ExperimentTree : ObservableCollection<ExperimentItem> {
    #region Events

    /// <summary>
    /// Fire the CloseDocument event 
    /// </summary>
    /// <param name="parent"></param>
    /// <param name="item"></param>
    public void FireCloseDocument(ExperimentTree parent, ExperimentItem item) {
      // Copies the delegate to a local, so a handler removed between the check and the call cannot
      // cause a null reference.
      ExperimentItemEventHandler handler = CloseDocument;
      if (handler != null)
        handler(this, new ExperimentItemEventArgs(parent, item));
    }

    /// <summary>
    /// Event to signal closing of document
    /// </summary>
    public event ExperimentItemEventHandler CloseDocument;
    #endregion
  }


  /// <summary>
  /// Event handler
  /// </summary>
  public delegate void ExperimentItemEventHandler(object sender, ExperimentItemEventArgs e);

  /// <summary>
  /// Event arguments for experiment items
  /// </summary>
  public class ExperimentItemEventArgs : EventArgs {
    private ExperimentTree parent;
    private ExperimentItem item;

    /// <summary>
    /// Initializes a new instance of the <see cref="ExperimentItemEventArgs"/> class.
    /// </summary>
    /// <param name="parent"></param>
    /// <param name="item"></param>
    public ExperimentItemEventArgs(ExperimentTree parent, ExperimentItem item) {
      // The arguments are mutable, and one instance goes to every subscribed handler, so a change
      // to Parent or Item is seen by later handlers. The sender is always this tree, whatever
      // parent is passed.
      this.parent = parent;
      this.item = item;
    }

    /// <summary>
    /// The parent collection
    /// </summary>
    public ExperimentTree Parent {
      get { return parent; }
      set { parent = value; }
    }

    /// <summary>
    /// Item to be changed
    /// </summary>
    public ExperimentItem Item {
      get { return item; }
      set { item = value; }
    }
  }
}
