using System;

namespace Zenlelio.Micro.Diagnostics
{
  /// <summary>
  /// This class is used by the <see cref="ObjectObserver"/> to store entries of objects that should be tracked.
  /// This version is a extensible basic one.
  /// </summary>
  public class ObjectObserverEntry : BindableBase
  {
    private DateTime created;

    /// <summary>
    /// Initializes a new instance of the <see cref="ObjectObserverEntry"/> class.
    /// </summary>
    /// <param name="obj">The tracked object.</param>
    public ObjectObserverEntry(object obj)
    {
      this.Reference = new WeakReference(obj);
      // Local time; Lifetime is measured against this, so a clock change shifts it.
      this.created = DateTime.Now;
      this.Id = Guid.NewGuid();
    }

    /// <summary>
    /// Gets the identifier of this instance. It is used to find specifc instances in items collections.
    /// </summary>
    public Guid Id { get; private set; }

    /// <summary>
    /// Gets a weak reference to the tracked object.
    /// </summary>
    public WeakReference Reference { get; private set; }

    /// <summary>
    /// Gets a value indicating whether the tracked object is alive or already garbage collected.
    /// </summary>
    public bool IsAlive
    {
      // Reference is set in the constructor, so the null check only guards against unforeseen
      // states.
      get { return this.Reference?.IsAlive ?? false; }
    }

    /// <summary>
    /// Gets the lifetime of the tracked object.
    /// </summary>
    /// <value>The lifetime.</value>
    public TimeSpan Lifetime
    {
      get { return DateTime.Now - this.created; }
    }

    /// <summary>
    /// Override this method to copy properties to a new instance of the same or a derived class.
    /// </summary>
    /// <remarks>
    /// You must only override this method or call the base class method. Otherwise the internal state of this object will not copied
    /// to the new instance.<para/>
    /// If you want to make changes, it is required to call the base instance method before doing other work.
    /// </remarks>
    public virtual void CopyProperties(ObjectObserverEntry destinationEntry)
    {
      if (destinationEntry == null)
      {
        return;
      }

      // Shares the same WeakReference, Id and creation time, so the copy stands for the same
      // tracked object and UpdateItem finds it by target.
      destinationEntry.Reference = this.Reference;
      destinationEntry.Id = this.Id;
      destinationEntry.created = this.created;
    }
  }
}
