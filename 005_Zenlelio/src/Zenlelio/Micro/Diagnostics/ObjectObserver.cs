using System;
using System.Collections.Generic;
using System.Linq;

namespace Zenlelio.Micro.Diagnostics
{
  /// <summary>
  /// <para>This class can be used to track the lifetime of objects that are relevant during application runtime.</para>
  /// <para>For storing an object to be tracked call the <see cref="Register(object)"/> method. The internal data structure does not store
  /// direct references to the objects that should be tracked. The stored <see cref="WeakReference"/> instances do not affect
  /// the garbage collection of the tracked objects. The instance can be called for having a snap shot of the current internal
  /// list of tracked dependent objects.</para>
  /// <para>Calling <see cref="TakeSnapshot"/> will clear the internal list and set all currently alive objects to the internal list again.</para>
  /// </summary>
  public class ObjectObserver
  {
    /// <summary>
    /// Holds entries with weak references only; dead entries stay until TakeSnapshot or Clear
    /// removes them.
    /// </summary>
    private List<ObjectObserverEntry> items = new List<ObjectObserverEntry>();
    private object syncObject = new object();

    /// <summary>
    /// Initializes a new instance of the <see cref="ObjectObserver"/> class.
    /// </summary>
    public ObjectObserver()
    {
    }

    /// <summary>
    /// Gets the instance.
    /// </summary>
    /// <value>The instance.</value>
    public static ObjectObserver Instance { get; } = new ObjectObserver();

    /// <summary>
    /// Gets or sets a value indicating whether images should be tracked or not.
    /// </summary>
    /// <value><c>true</c> if images should be tracked; otherwise, <c>false</c>.</value>
    public bool TrackImages { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether functions should be tracked or not.
    /// </summary>
    /// <value><c>true</c> if functions should be tracked; otherwise, <c>false</c>.</value>
    public bool TrackFunctions { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether graphics should be tracked or not.
    /// </summary>
    /// <value><c>true</c> if graphics should be tracked; otherwise, <c>false</c>.</value>
    public bool TrackGraphics { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether documents should be tracked or not.
    /// </summary>
    /// <value><c>true</c> if documents should be tracked; otherwise, <c>false</c>.</value>
    public bool TrackDocuments { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether UI relevant objects should be tracked or not.
    /// </summary>
    /// <value><c>true</c> if UI elements should be tracked; otherwise, <c>false</c>.</value>
    public bool TrackUIElements { get; set; }

    /// <summary>
    /// Clears this instance.
    /// </summary>
    public void Clear()
    {
      lock (this.syncObject)
      {
        this.items.Clear();
      }
    }

    /// <summary>
    /// <para>Clears the internal items list and stores a new entry for all currently alive items. </para>
    /// This is useful for watching objects that are going dead after a defined period of time.
    /// </summary>
    /// <returns>The collected tracking information.</returns>
    public List<ObjectObserverEntry> TakeSnapshot()
    {
      lock (this.syncObject)
      {
        // Keeps only entries whose targets are still alive; the same entry objects are returned
        // and stored again.
        var result = this.items.Where(item => item.Reference.IsAlive).ToList();
        this.items.Clear();
        this.items.AddRange(result);
        return result;
      }
    }

    /// <summary>
    /// <para>Registers the specified entry. </para>
    /// The specified object will be referenced in a <see cref="WeakReference"/> instance.
    /// </summary>
    /// <param name="item">The object to be tracked.</param>
    public void Register(object item)
    {
      this.Register(new ObjectObserverEntry(item));
    }

    /// <summary>
    /// <para>Registers the specified entry. </para>
    /// The <see cref="P:ObjectObserverEntry.Reference"/> property of the specified item will be set to the target object.
    /// <para>The target object will be registered if it is not part of the internal list yet or not already disposed.</para>
    /// </summary>
    /// <param name="item">The item entry to be stored.</param>
    public void Register(ObjectObserverEntry item)
    {
      if (item == null)
      {
        return;
      }

      lock (this.syncObject)
      {
        // Duplicates are detected by target identity; a target already collected yields null and
        // the entry is always added.
        var existingEntry = this.GetObjectEntry(item.Reference.Target);
        if (existingEntry != null)
        {
          // A second registration of the same object is ignored and the first entry remains.
          return;
        }

        this.items.Add(item);
      }
    }

    /// <summary>
    /// Updates the specified item.
    /// </summary>
    /// <param name="item">The item entry to update.</param>
    public void UpdateItem(ObjectObserverEntry item)
    {
      if (item == null)
      {
        return;
      }

      lock (this.syncObject)
      {
        // Only replaces an entry for the same live target; an unknown target is not added.
        var existingEntry = this.GetObjectEntry(item.Reference.Target);
        if (existingEntry != null)
        {
          this.items.Remove(existingEntry);
          this.items.Add(item);
        }
      }
    }

    /// <summary>
    /// Gets the entry stored for the specified object.
    /// </summary>
    /// <param name="item">The item to search for.</param>
    /// <returns>If no object entry was found for the specified object it returns <c>null</c>. Otherwise the included entry.</returns>
    public ObjectObserverEntry? GetObjectEntry(object item)
    {
      if (item == null)
      {
        return null;
      }

      // Locks are reentrant, so calls from Register and UpdateItem while already holding this lock
      // do not deadlock.
      lock (this.syncObject)
      {
        // Compares by reference identity, since operator == on object ignores overridden Equals.
        return this.items.FirstOrDefault(x => x.Reference.Target == item);
      }
    }
  }
}
