/*
 * Base for editable lists of experiment entries. It holds a non-generic list and a current item,
 * inserts and deletes entries next to the selection, and drives the CanEdit, CanDelete and
 * ButtonVisibility flags the view binds to; subclasses supply only NewItem. When the list raises
 * PropertyChanged, its "Count" changes are observed through PropertyChangedEventManager, a weak
 * event, so the list holds no strong reference to this view model. The subscription moves whenever
 * Items is replaced. Edit mode and selection are linked: leaving edit mode clears the selection,
 * and emptying the list leaves edit mode.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Windows;
using Purl.Net.Exeml;

namespace Zenlelio.Micro.ViewModels {
   public abstract class ExemlListViewModel : DyeEditorViewModelBase, IWeakEventListener, IItemsViewModel {
      protected ExemlListViewModel(IList items) {
         this.items = items;
         // Lists without PropertyChanged still work, but count changes made outside this class
         // then go unnoticed.
         if (items is INotifyPropertyChanged) {
            PropertyChangedEventManager.AddListener(
               (INotifyPropertyChanged)items,
               this,
               "Count"
            );
         }
      }

      protected abstract object NewItem();

      #region Private Fields
      private IList items;
      private object currentItem;
      #endregion

      #region Properties

      public IList Items {
         get { return this.items; }
         set {
            if (this.items != value) {
               IList                        oldValue = this.items;
               // The listener is detached from the old list before being attached to the new one,
               // so only the current list reports counts.
               INotifyPropertyChanged inpcOldItems = this.items as INotifyPropertyChanged;
               if (inpcOldItems != null) {
                  PropertyChangedEventManager.RemoveListener(
                     inpcOldItems,
                     this,
                     "Count"
                  );
               }

               this.items = value;

               INotifyPropertyChanged inpcItems = this.items as INotifyPropertyChanged;
               if (inpcItems != null) {
                  PropertyChangedEventManager.AddListener(
                     inpcItems,
                     this,
                     "Count"
                  );
               }

               OnItemsChanged(oldValue, this.items);
            }
         }
      }

      public object CurrentItem {
         get { return this.currentItem; }
         set {
            if (this.currentItem != value) {
               object oldValue = CurrentItem;

               // CanDelete is sampled before and after the change so its notification fires only
               // on a real flip.
               bool b = CanDelete;
               this.currentItem = value;
               OnCurrentItemChanged(oldValue, value);
               if (b ^ CanDelete) {
                  OnCanDeleteChanged();
               }
            }
         }
      }

      public bool CanDelete {
         // Deleting requires both edit mode and a selection.
         get { return IsEditing && CurrentItem != null; }
      }

      public virtual bool CanEdit {
         get { return Items != null && Items.Count != 0; }
      }

      public virtual Visibility ButtonVisibility {
         get {
            // Buttons are hidden only outside edit mode on a non-empty list; an empty list always
            // shows them.
            if (!IsEditing && CanEdit) {
               return Visibility.Collapsed;
            }
            return Visibility.Visible;
         }
      }
      #endregion

      #region Methods
      public void Delete() {
         if (CanDelete) {
            int icur = GetCurrentIndex();
            // The next entry is selected, else the previous one, else nothing, before the removal;
            // deleting the only entry clears the selection.
            if (Items.Count > icur + 1) {
               CurrentItem = Items[icur + 1];
            } else if (icur > 0) {
               CurrentItem = Items[icur - 1];
            } else {
               CurrentItem = null;
            }
            Items.RemoveAt(icur);
            // An emptied list leaves edit mode, which in turn refreshes CanDelete and
            // ButtonVisibility.
            if (Items.Count == 0) {
               OnCanEditChanged();
               IsEditing = false;
            }
         }
      }

      public void New() {
         InsertItem(NewItem());
         // The first item of a list re-announces CanEdit; InsertItem has already switched edit
         // mode on.
         if (Items.Count == 1) {
            OnCanEditChanged();
            IsEditing = true;
         }
      }

      /// <summary>
      /// Receives events from the centralized event manager.
      /// </summary>
      /// <param name="managerType">
      /// The type of the <see cref="WeakEventManager"/> calling this method.
      /// </param>
      /// <param name="sender">Object that originated the event.</param>
      /// <param name="e">Event data.</param>
      /// <returns>
      /// true if the listener handled the event. It is considered an error by the
      /// <see cref="WeakEventManager"/> handling in WPF to register a listener for
      /// an event that the listener does not handle. Regardless, the method should
      /// return false if it receives an event that it does not recognize or handle.
      /// </returns>
      public virtual bool ReceiveWeakEvent(Type managerType, object sender, EventArgs e) {
         if (managerType == typeof(PropertyChangedEventManager)) {
            // An event from a list that is no longer Items unsubscribes this listener from that
            // list, so stale lists stop reporting.
            if (sender == this.items) {
               OnItemsPropertyChanged((PropertyChangedEventArgs)e);
            } else {
               PropertyChangedEventManager.RemoveListener(
                  (INotifyPropertyChanged)sender,
                  this,
                  ((PropertyChangedEventArgs)e).PropertyName
               );
            }
            // Every PropertyChangedEventManager event is reported as handled, whatever the
            // property.
            return true;
         } else {
            return false;
         }
      }

      #region Event Handlers
      protected virtual void OnItemsPropertyChanged(PropertyChangedEventArgs e) {
         if (e.PropertyName == "Count") {
            OnItemsCountChanged();
         }
      }

      protected virtual void OnItemsCountChanged() {
         // A null list counts as empty. CanEdit flips only between zero and one items, so only
         // those counts re-announce it. A count of one reached by shrinking from two merely
         // repeats the notification.
         switch (Items == null ? 0 : Items.Count) {
         case 0:
            OnCanEditChanged();
            IsEditing = false;
            break;
         case 1:
            OnCanEditChanged();
            break;
         }
      }

      protected virtual void OnItemsChanged(IList oldValue, IList newValue) {
         // Replacing the list drops the selection and re-evaluates the flags as if the count had
         // changed.
         CurrentItem = null;
         OnItemsCountChanged();
         OnPropertyChanged("Items");
      }

      protected override void OnIsEditingChanged() {
         base.OnIsEditingChanged();
         // Leaving edit mode always drops the selection.
         if (!IsEditing) {
            CurrentItem = null;
         }
         OnCanDeleteChanged();
         OnButtonVisibilityChanged();
      }

      protected virtual void OnCanEditChanged() {
         OnPropertyChanged("CanEdit");
         OnButtonVisibilityChanged();
      }

      protected virtual void OnButtonVisibilityChanged() {
         OnPropertyChanged("ButtonVisibility");
      }

      protected virtual void OnCanDeleteChanged() {
         OnPropertyChanged("CanDelete");
      }

      protected virtual void OnCurrentItemChanged(object oldValue, object newValue) {
         OnPropertyChanged("CurrentItem");
      }
      #endregion

      protected int GetCurrentIndex() {
         if (CurrentItem != null && Items != null) {
            // IndexOf compares with Equals, so it finds the first equal entry, not necessarily the
            // same instance.
            return Items.IndexOf(CurrentItem);
         }
         return -1;
      }

      private void InsertItem(object item) {
         // With no selection the new item is appended; otherwise it goes right after the current
         // one, so a selection at index 2 inserts at 3.
         int i = CurrentItem == null ? Items.Count : GetCurrentIndex() + 1;
         Items.Insert(i, item);
         if (Items.Count == 1) {
            OnCanEditChanged();
         }
         // Edit mode is switched on before the new item is selected, so CanDelete turns true
         // together with the selection.
         IsEditing = true;
         CurrentItem = item;
      }
      #endregion
   }
}
