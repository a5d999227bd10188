using System;
using System.Collections.Generic;
using System.Reflection;

namespace Zenlelio.Micro;

/// <summary>
/// One subscription of a weak event source: the handler's target is held by a weak reference, so
/// the subscription does not keep the listener alive. A static handler has no target and is held
/// as it is.
/// </summary>
internal sealed class WeakHandler
{
    private readonly WeakReference? target;
    private readonly MethodInfo method;
    private readonly Delegate? staticHandler;

    public WeakHandler(Delegate handler)
    {
        method = handler.Method;
        if (handler.Target == null)
        {
            staticHandler = handler;
        }
        else
        {
            target = new WeakReference(handler.Target);
        }
    }

    /// <summary>
    /// Gets whether the listener still lives.
    /// </summary>
    public bool IsAlive => staticHandler != null || target!.IsAlive;

    /// <summary>
    /// Tells whether this entry stands for the given handler.
    /// </summary>
    public bool Matches(Delegate handler)
    {
        if (staticHandler != null)
        {
            return handler.Target == null && handler.Method == method;
        }

        return ReferenceEquals(target!.Target, handler.Target) && handler.Method == method;
    }

    /// <summary>
    /// Calls the handler; returns false if the listener has been collected.
    /// </summary>
    public bool Invoke(object? sender, object? e)
    {
        if (staticHandler != null)
        {
            staticHandler.DynamicInvoke(sender, e);
            return true;
        }

        object? listener = target!.Target;
        if (listener == null)
        {
            return false;
        }

        try
        {
            method.Invoke(listener, new[] { sender, e });
        }
        catch (TargetInvocationException ex) when (ex.InnerException != null)
        {
            System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
        }

        return true;
    }

    /// <summary>
    /// Adds a handler to the list (under its lock).
    /// </summary>
    public static void Add(List<WeakHandler> handlers, Delegate? handler)
    {
        if (handler == null)
        {
            return;
        }

        lock (handlers)
        {
            handlers.RemoveAll(h => !h.IsAlive);
            foreach (var single in handler.GetInvocationList())
            {
                handlers.Add(new WeakHandler(single));
            }
        }
    }

    /// <summary>
    /// Removes the last subscription of a handler from the list.
    /// </summary>
    public static void Remove(List<WeakHandler> handlers, Delegate? handler)
    {
        if (handler == null)
        {
            return;
        }

        lock (handlers)
        {
            foreach (var single in handler.GetInvocationList())
            {
                int index = handlers.FindLastIndex(h => h.Matches(single));
                if (index >= 0)
                {
                    handlers.RemoveAt(index);
                }
            }

            handlers.RemoveAll(h => !h.IsAlive);
        }
    }

    /// <summary>
    /// Calls every live handler of the list in the order of subscription and drops collected ones.
    /// </summary>
    public static void Raise(List<WeakHandler> handlers, object? sender, object? e)
    {
        WeakHandler[] snapshot;
        lock (handlers)
        {
            snapshot = handlers.ToArray();
        }

        bool collected = false;
        foreach (var handler in snapshot)
        {
            collected |= !handler.Invoke(sender, e);
        }

        if (collected)
        {
            lock (handlers)
            {
                handlers.RemoveAll(h => !h.IsAlive);
            }
        }
    }

    /// <summary>
    /// Tells whether the list holds a live handler.
    /// </summary>
    public static bool HasAny(List<WeakHandler> handlers)
    {
        lock (handlers)
        {
            return handlers.Exists(h => h.IsAlive);
        }
    }
}
