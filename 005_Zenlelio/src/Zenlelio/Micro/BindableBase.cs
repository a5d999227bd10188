namespace Zenlelio.Micro;

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Reflection;

/// <summary>
/// Implementation of <see cref="System.ComponentModel.INotifyPropertyChanged"/> to simplify models.
/// </summary>
public abstract class BindableBase : INotifyWeakPropertyChanged, INotifyPropertyChanged, INotifyOnlyWeakPropertyChanged
{
    private WeakPropertyChangedSource? propertyChangedSource;

    /// <summary>
    /// This is the typical property changed event to be used with all bindings.
    /// </summary>
    public event PropertyChangedEventHandler? PropertyChanged;

    /// <summary>
    /// This is the weak property changed event to be used as memory leak save alternative for special scenarios only.
    /// </summary>
    public event PropertyChangedEventHandler? WeakPropertyChanged
    {
        add
        {
            // The weak source is created on the first subscription only, so objects without weak
            // listeners carry none.
            propertyChangedSource ??= new WeakPropertyChangedSource(this);
            propertyChangedSource.Add(value);
        }

        remove => propertyChangedSource?.Remove(value);
    }

    /// <summary>
    /// Lets the notification methods skip allocating event arguments when nobody listens.
    /// </summary>
    internal bool HasPropertyChangedHandler =>
        PropertyChanged != null || (propertyChangedSource != null && propertyChangedSource.HasListeners);

    /// <summary>
    /// Supress all events. This is used in StyleSelector elements to suppress (real) commands while in resource edit mode.
    /// </summary>
    protected bool SuppressAllEvents { get; set; }

    /// <summary>
    /// Sets the property assigned to storage.
    /// </summary>
    /// <typeparam name="T">Type to be assigned.</typeparam>
    /// <param name="storage">The storage field.</param>
    /// <param name="value">The new value.</param>
    /// <param name="propertyName">Name of the property that has been set.</param>
    /// <returns>
    ///    <c>true</c> if value has actually been changed.
    /// </returns>
    [NotifyPropertyChangedInvocator]
    protected bool SetProperty<T>(ref T storage, T value, [CallerMemberName] string? propertyName = null)
    {
        // Static object.Equals is null-safe and uses the type's Equals override. Value types are
        // boxed for the comparison.
        if (Equals(storage, value))
        {
            return false;
        }

        storage = value;
        OnPropertyChanged(propertyName);

        return true;
    }

    /// <summary>
    /// Sets the field value, updates event registration of old and new field via weak reference.
    /// </summary>
    /// <param name="storage"> The field. </param>
    /// <param name="value"> The new value. </param>
    /// <param name="listener"> The event handler. </param>
    /// <param name="propertyName"> The property name. </param>
    /// <typeparam name="T"> Some of <see cref="System.ComponentModel.INotifyPropertyChanged"/>. </typeparam>
    /// <returns><c>true</c> if the value was changed.</returns>
    protected bool SetPropertyAndWeakListen<T>(
        ref T? storage,
        T? value,
        PropertyChangedEventHandler listener,
        [CallerMemberName] string? propertyName = null)
    where T : class, INotifyWeakPropertyChanged
    {
        if (Equals(storage, value))
        {
            return false;
        }

        if (storage != null)
        {
            // The listener moves from the old object to the new one. Equal values return above, so
            // this call never subscribes the same object twice.
            storage.WeakPropertyChanged -= listener;
        }

        storage = value;
        if (storage != null)
        {
            storage.WeakPropertyChanged += listener;
        }

        // Subscriptions change even while events are suppressed; only the notification is dropped.
        if (!SuppressAllEvents)
        {
            OnPropertyChanged(propertyName);
        }

        return true;
    }

    /// <summary>
    /// Sets the field value, updates event registration of old and new field.
    /// </summary>
    /// <param name="storage"> The field. </param>
    /// <param name="value"> The new value. </param>
    /// <param name="listener"> The event handler. </param>
    /// <param name="propertyName"> The property name. </param>
    /// <typeparam name="T"> Some of <see cref="System.ComponentModel.INotifyPropertyChanged"/>. </typeparam>
    /// <returns><c>true</c> if the value was changed.</returns>
    protected bool SetPropertyAndListen<T>(
        ref T? storage,
        T? value,
        PropertyChangedEventHandler listener,
        [CallerMemberName] string? propertyName = null)
    where T : class, INotifyPropertyChanged
    {
        if (Equals(storage, value))
        {
            return false;
        }

        if (storage != null)
        {
            storage.PropertyChanged -= listener;
        }

        storage = value;
        if (storage != null)
        {
            storage.PropertyChanged += listener;
        }

        OnPropertyChanged(propertyName);

        return true;
    }

    /// <summary>
    /// Raises a <see cref="PropertyChanged" /> event for multiple properties.
    /// </summary>
    /// <param name="propertyNames">Property names.</param>
    protected void OnMultiplePropertiesChanged(params string[] propertyNames)
    {
        if (SuppressAllEvents)
        {
            return;
        }

        // Each name is raised as a separate event, in the given order.
        foreach (var propertyName in propertyNames)
        {
            OnPropertyChanged(propertyName);
        }
    }

    /// <summary>
    /// Raises the <see cref="PropertyChanged"/> event.
    /// </summary>
    /// <param name="propertyName">Name of the property to be changed.</param>
    [NotifyPropertyChangedInvocator]
    protected void OnPropertyChanged(string propertyName)
    {
        // No event arguments are allocated while events are suppressed or when nobody listens.
        if (SuppressAllEvents || !HasPropertyChangedHandler)
        {
            return;
        }

        OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
    }

    /// <summary>
    /// Raises PropertyChanged for the property that <paramref name="property"/> reads (() => Name).
    /// </summary>
    protected void OnPropertyChanged<T>(System.Linq.Expressions.Expression<Func<T>> property)
    {
        OnPropertyChanged(((System.Linq.Expressions.MemberExpression)property.Body).Member.Name);
    }

    /// <summary>
    /// Performance optimized version of OnPropertyChanged. Used by Shared.
    /// </summary>
    /// <param name="propertyName">The property to change.</param>
    protected void OnPropertyChangedSimple(string propertyName)
    {
        if (SuppressAllEvents || !HasPropertyChangedHandler)
        {
            return;
        }

        // On an STA thread the event is invoked directly, skipping the virtual
        // OnPropertyChanged(PropertyChangedEventArgs), so overrides in derived classes do not see
        // these notifications.
        if (System.Threading.Thread.CurrentThread.GetApartmentState() == System.Threading.ApartmentState.STA)
        {
            // performance critical code for Shared
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        else
        {
            OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
        }
    }

    /// <summary>
    /// Raises the <see cref="PropertyChanged"/> event for the property that been calling this method.
    /// </summary>
    /// <param name="propertyName">Name of the property to be changed.</param>
    [NotifyPropertyChangedInvocator]
    protected void OnThisPropertyChanged([CallerMemberName] string? propertyName = null)
    {
        if (SuppressAllEvents || !HasPropertyChangedHandler)
        {
            return;
        }

        OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
    }

    /// <summary>
    /// Raises the <see cref="PropertyChanged"/> event.
    /// </summary>
    /// <param name="e">The event data.</param>
    [NotifyPropertyChangedInvocator]
    protected virtual void OnPropertyChanged(PropertyChangedEventArgs e)
    {
        if (SuppressAllEvents)
        {
            return;
        }

        // The ?. reads the delegate once, so a handler removed on another thread cannot cause a
        // null reference here.
        PropertyChanged?.Invoke(this, e);
    }
}
