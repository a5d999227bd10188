using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Threading;
using System.Xml.Linq;
using Microsoft.Extensions.Logging;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.SharedPatterns;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Zenlelio.Micro.Cameras;
using Task = System.Threading.Tasks.Task;

namespace Zenlelio.Micro.Utilities;

/// <summary>
/// Provides diverse extension methods for various types.
/// </summary>
public static class DiverseExtensions
{
    /// <summary>
    /// Blocks the current thread until the current <see cref="WaitHandle"/> receives a manual signal.
    /// </summary>
    /// <param name="resetEvents">The <see cref="ManualResetEvent"/>s objects to wait on.</param>
    [ExcludeFromCodeCoverage]
    public static void WaitAll(this IEnumerable<ManualResetEvent> resetEvents)
    {
        // The handles are waited on one after another, so the call returns only once every event
        // has been set. An empty sequence returns at once.
        foreach (var resetEvent in resetEvents) resetEvent.WaitOne();
    }

    /// <summary>
    /// Applies a specified function to each pair of consecutive elements in a sequence, producing a sequence of result values.
    /// </summary>
    /// <typeparam name="TSource">The type of the elements of the input sequence.</typeparam>
    /// <typeparam name="TResult">The type of the elements of the result sequence.</typeparam>
    /// <param name="source">The input sequence.</param>
    /// <param name="resultSelector">A function that is applied to each pair of consecutive elements, producing a result value.</param>
    /// <returns>A sequence of result values, each of which is obtained by applying the specified function to a pair of consecutive elements in the input sequence.</returns>
    /// <exception cref="ArgumentNullException"><paramref name="source"/> or <paramref name="resultSelector"/> is <see langword="null"/>.</exception>
    public static IEnumerable<TResult> Pairwise<TSource, TResult>(this IEnumerable<TSource> source,
        Func<TSource, TSource, TResult> resultSelector)
    {
        // Both arguments are checked before the iterator starts, but because the method is an
        // iterator, these checks run on the first MoveNext and not when it is called.
        if (source is null)
            throw new ArgumentNullException(nameof(source));

        if (resultSelector is null)
            throw new ArgumentNullException(nameof(resultSelector));

        using var enumerator = source.GetEnumerator();
        // An empty sequence yields nothing, and a single element also yields nothing because no
        // second element follows it. For example, [1,2,3] gives (1,2),(2,3).
        if (!enumerator.MoveNext()) yield break;

        var previous = enumerator.Current;
        while (enumerator.MoveNext())
        {
            yield return resultSelector(previous, enumerator.Current);
            // The current element is kept so that each element serves as the right side of one
            // pair and the left side of the next.
            previous = enumerator.Current;
        }
    }

    /// <summary>
    /// Dynamically invokes operation on all invocation list entries of this <see cref="Delegate"/>.
    /// </summary>
    /// <param name="self">This <see cref="Delegate"/> object.</param>
    /// <param name="args"><see cref="Delegate"/> arguments.</param>
    [ExcludeFromCodeCoverage]
    public static void DynamicInvokeAll(this Delegate self, params object[] args)
    {
        // A null delegate means there are no subscribers, so it is silently ignored.
        if (self is not null)
        {
            IList<Exception> exceptions = null;
            // Each handler is invoked separately so that one failure does not stop the rest from
            // running. The errors are collected and thrown together once all handlers have run.
            foreach (var handler in self.GetInvocationList())
                try
                {
                    handler.DynamicInvoke(args);
                }
                catch (Exception e)
                {
                    // The list is allocated only when the first failure occurs.
                    exceptions ??= new List<Exception>();
                    exceptions.Add(e);
                }

            // Throwing after the loop gives every handler its turn even when an earlier one
            // failed.
            if (exceptions != null)
                throw new AggregateException(exceptions);
        }
    }

    /// <summary>
    /// Invokes operation on all invocation list entries of this <see cref="EventHandler{T}"/>.
    /// </summary>
    /// <typeparam name="T">The type of the <see cref="EventArgs"/>.</typeparam>
    /// <param name="self">This <see cref="EventHandler{T}"/> object.</param>
    /// <param name="sender">An <see cref="EventArgs"/> that contains the event data.</param>
    /// <param name="eventArgs">The source of the event.</param>
    public static void InvokeAll<T>(this EventHandler<T> self, object sender, T eventArgs) where T : EventArgs
    {
        // A null event has no subscribers and is ignored without throwing.
        if (self is not null)
        {
            IList<Exception> exceptions = null;
            // Handlers run one by one so that an exception in one does not skip later subscribers.
            // All failures are reported together as a single AggregateException.
            foreach (var handler in self.GetInvocationList())
                try
                {
                    ((EventHandler<T>)handler).Invoke(sender, eventArgs);
                }
                catch (Exception e)
                {
                    exceptions ??= new List<Exception>();
                    exceptions.Add(e);
                }

            if (exceptions != null)
                throw new AggregateException(exceptions);
        }
    }

    /// <summary>
    /// Returns a substring from the beginning of the input string up to the specified maximum length.
    /// </summary>
    /// <param name="input">The input string from which to extract the substring.</param>
    /// <param name="maxlen">The maximum length of the substring to be extracted.</param>
    public static string LimitLength(this string input, int maxlen)
    {
        // Null or empty input is returned as is. A negative maxlen on a non-empty string makes
        // Substring throw.
        if (string.IsNullOrEmpty(input)) return input;
        // Inputs shorter than maxlen are returned whole. For example, "abcdef" with 3 gives "abc",
        // and "ab" with 3 gives "ab".
        return input.Substring(0, Math.Min(maxlen, input.Length));
    }

    /// <summary>
    /// Limits value to the range minimum..maximum (DrawScaleBarIntoImage limits its border
    /// distance with it); when the range is empty the maximum wins.
    /// </summary>
    public static int LimitTo(this int value, int minimum, int maximum)
    {
        return Math.Min(Math.Max(value, minimum), maximum);
    }

    /// <summary>
    /// Limits value to the range minimum..maximum (the batch progress keeps its percentage in 0..100).
    /// </summary>
    public static double LimitTo(this double value, double minimum, double maximum)
    {
        return Math.Min(Math.Max(value, minimum), maximum);
    }

    /// <summary>
    /// Counts the number of bits that are set to 1 in the binary representation of the specified <paramref name="value"/>.
    /// </summary>
    /// <param name="value">The value to count bits in. The method processes the value as an unsigned 64-bit integer. The sign is ignored.</param>
    /// <returns>The number of bits set to 1 in the binary representation of <paramref name="value"/>.</returns>
    public static int BitCount(long value)
    {
        var count = 0;
        // The cast to ulong makes the shift logical, so a negative value terminates and its sign
        // bit is counted. For example, -1 gives 64 and 5 gives 2.
        for (var v = (ulong)value; v != 0; v >>= 1) count += (int)(v & 1);

        return count;
    }

    /// <summary>
    /// Combines multiple <see cref="IDisposable"/> objects into a single <see cref="IDisposable"/>.
    /// </summary>
    /// <param name="disposables">The <see cref="IDisposable"/> objects to combine.</param>
    /// <returns>An <see cref="IDisposable"/> that represents the combination of all disposables.</returns>
    public static IDisposable Combine([MaybeNull] this IEnumerable<IDisposable> disposables)
    {
        // A null sequence is treated as empty, so the caller always gets a disposable back.
        return DisposeDelegate.FromDisposableList(disposables ?? Array.Empty<IDisposable>());
    }

    /// <summary>
    /// Gets the value of the specified attribute.
    /// </summary>
    /// <param name="element">The <see cref="XElement"/> from which to retrieve the attribute value.</param>
    /// <param name="name">The name of the attribute to retrieve.</param>
    /// <returns>The attribute value for current element.</returns>
    [return: MaybeNull]
    public static string GetAttributeValue(this XElement element, [DisallowNull] XName name)
    {
        var attribute = element.Attribute(name);
        // A missing attribute gives null rather than an exception.
        return attribute?.Value;
    }

    /// <summary>
    /// Determines whether an element is listed in a list.
    /// </summary>
    /// <param name="elem">Element to be searched for.</param>
    /// <param name="list">List object containing the element to be found.</param>
    /// <typeparam name="T">Type to be searched.</typeparam>
    /// <returns><see langword="true"/> if element is found in list, otherwise <see langword="false"/>.</returns>
    public static bool IsIn<T>(this IEquatable<T> elem, IEnumerable<IEquatable<T>> list)
    {
        // This uses the default equality for the element type.
        return list.Contains(elem);
    }

    /// <summary>
    /// Determines whether an element is listed in a list using a custom comparer.
    /// </summary>
    /// <typeparam name="T">The type of elements in the collection.</typeparam>
    /// <param name="elem">The element to locate. The value can be <see langword="null"/>.</param>
    /// <param name="list">The collection to search.</param>
    /// <param name="comparer">The comparer to use.</param>
    /// <returns><see langword="true"/> if value is found in the collection; otherwise, <see langword="false"/>.</returns>
    public static bool IsIn<T>(this IEquatable<T> elem, IEnumerable<IEquatable<T>> list,
        IEqualityComparer<IEquatable<T>> comparer)
    {
        return list.Contains(elem, comparer);
    }

    /// <summary>
    /// Sets the value of the element at the specified dictionary objects key if the dictionary contains the key.
    /// Otherwise the method adds an entry to the map with key and specified value. 
    /// </summary>
    /// <param name="map">Dictionary that contains a map from type <see cref="TK"/> to a list of values of type <see cref="TV"/></param>
    /// <param name="key">Key of element that should be added to the map/list.</param>
    /// <param name="value">The new value of the element.</param>
    /// <typeparam name="TK">The type of the dictionary keys.</typeparam>
    /// <typeparam name="TV">The type of the list values.</typeparam>
    /// <exception cref="ArgumentNullException"><paramref name="map" /> is <see langword="null" />.</exception>
    public static void AddListItem<TK, TV>(this Dictionary<TK, List<TV>> map, TK key, TV value)
    {
        // The first value for a key creates its list, and later values append to it. Duplicate
        // values are kept.
        if (map.ContainsKey(key))
            map[key].Add(value);
        else
            map.Add(key, new List<TV> { value });
    }

    /// <summary>
    /// Handles exceptions that occur during the execution of a given task and allows for custom handling of these exceptions.
    /// The task continues even if an exception occurs.
    /// </summary>
    /// <typeparam name="T">The type of the result produced by the task.</typeparam>
    /// <param name="task">The task to be executed.</param>
    /// <param name="handleException">An action to handle any exceptions that occur during the task execution.</param>
    /// <returns>A task that represents the execution of the original task with exception handling.</returns>
    public static Task<T> HandleExceptions<T>(this Task<T> task,
        Action<Exception> handleException)
    {
        CheckArgument.ThrowIfNull(task, nameof(task));
        CheckArgument.ThrowIfNull(handleException, nameof(handleException));

        // The continuation runs whatever the outcome, so the returned task also completes after a
        // fault or a cancellation.
        return task.ContinueWith(t =>
        {
            // Each inner exception is passed to the handler individually rather than as the
            // aggregate.
            if (t.Status == TaskStatus.Faulted)
                foreach (var exception in t.Exception.InnerExceptions)
                    handleException(exception);

            // Reading Result on a faulted or canceled task rethrows, so the returned task still
            // faults after the handler has run.
            return t.Result;
        });
    }

    /// <summary>
    /// Handles exceptions that occur during the execution of a given task and allows for custom handling of these exceptions.
    /// The task continues even if an exception occurs.
    /// </summary>
    /// <param name="task">The task to be executed.</param>
    /// <param name="handleException">An action to handle any exceptions that occur during the task execution.</param>
    /// <returns>A task that represents the execution of the original task with exception handling.</returns>
    public static Task HandleExceptions(this Task task,
        Action<Exception> handleException)
    {
        CheckArgument.ThrowIfNull(task, nameof(task));
        CheckArgument.ThrowIfNull(handleException, nameof(handleException));

        return task.ContinueWith(t =>
        {
            // Cancellation and success pass through silently, and only a faulted task reaches the
            // handler. Because the continuation does not rethrow, the returned task completes
            // normally after a fault.
            if (t.Status == TaskStatus.Faulted)
                foreach (var exception in t.Exception.InnerExceptions)
                    handleException(exception);
        });
    }

    /// <summary>
    /// Invokes the specified action if the current thread matches the thread on which the dispatcher was created;
    /// </summary>
    /// <param name="dispatcher">The dispatcher on which to invoke the specified action.
    /// If the dispatcher is <c>null</c> or <see cref="Dispatcher.CheckAccess"/> returns <c>true</c>, the action may be invoked on the current thread.</param>
    /// <param name="action">The action to perform.</param>
    public static void InvokeIfNecessary(this System.Windows.Threading.Dispatcher dispatcher, Action action)
    {
        // With no dispatcher, or when already on its thread, the action runs directly. This avoids
        // a cross-thread call and the deadlock risk of a synchronous Invoke onto the calling
        // thread.
        if (dispatcher is null || dispatcher.CheckAccess())
        {
            action();
        }
        else
        {
            // This blocks until the dispatcher thread has run the action.
            dispatcher.Invoke(action);
        }
    }

    /// <summary>
    /// Invokes the specified function if the current thread matches the thread on which the dispatcher was created;
    /// </summary>
    /// <typeparam name="T">The type of the return value of the function.</typeparam>
    /// <param name="dispatcher">The dispatcher on which to invoke the specified function.
    /// If the dispatcher is <c>null</c> or <see cref="Dispatcher.CheckAccess"/> returns <c>true</c>, the function may be invoked on the current thread.</param>
    /// <param name="func">The function to invoke.</param>
    /// <returns>The return value of the specified function.</returns>
    public static T InvokeIfNecessary<T>(this System.Windows.Threading.Dispatcher dispatcher, Func<T> func)
    {
        // When a marshal is not needed, the function runs inline and its value is returned
        // directly.
        if (dispatcher is null || dispatcher.CheckAccess()) return func();

        return dispatcher.Invoke(func);
    }

    /// <summary>
    /// Invokes the specified action asynchronously if the current thread matches the thread on which the dispatcher was created;
    /// </summary>
    /// <param name="dispatcher">The dispatcher on which to invoke the specified action.
    /// If the dispatcher is <c>null</c> or <see cref="Dispatcher.CheckAccess"/> returns <c>true</c>, the action may be invoked on the current thread.</param>
    /// <param name="action">The action to perform.</param>
    public static void BeginInvokeIfNecessary(this System.Windows.Threading.Dispatcher dispatcher, Action action)
    {
        // On the dispatcher thread this runs synchronously. Off that thread it is queued and
        // returns at once, so the call order of completion differs between the two cases.
        if (dispatcher is null || dispatcher.CheckAccess())
            action();
        else
            dispatcher.BeginInvoke(action);
    }

    /// <summary>
    /// Writes a debug log entry indicating the entry of a method.
    /// </summary>
    /// <param name="logger">The logger instance to write the log entry to.</param>
    /// <param name="memberName">Optional name of the method being logged, typically provided by the compiler.</param>
    public static void DebugEntry(this ILogger logger,
        [System.Runtime.CompilerServices.CallerMemberName] string memberName = null)
    {
        if (logger is null)
            throw new ArgumentNullException(nameof(logger));

        // The caller name is filled in by the compiler unless it is passed explicitly.
        logger.Debug($"{memberName}(): Entry");
    }

    /// <summary>
    /// Writes a debug log entry indicating the exit of a method.
    /// </summary>
    /// <param name="logger">The logger instance to write the log entry to.</param>
    /// <param name="memberName">Optional name of the method being logged, typically provided by the compiler.</param>
    public static void DebugExit(this ILogger logger,
        [System.Runtime.CompilerServices.CallerMemberName] string memberName = null)
    {
        if (logger is null)
            throw new ArgumentNullException(nameof(logger));

        logger.Debug($"{memberName}(): Exit");
    }

    /// <summary>
    /// Writes a trace-level log entry indicating entry into a method or block of code.
    /// </summary>
    /// <param name="logger">The logger instance used to write the trace entry.</param>
    /// <param name="memberName">Optional name of the method or member being entered. If not specified, it is automatically inferred using <see cref="System.Runtime.CompilerServices.CallerMemberNameAttribute"/>.</param>
    public static void TraceEntry(this ILogger logger,
        [System.Runtime.CompilerServices.CallerMemberName] string memberName = null)
    {
        if (logger is null)
            throw new ArgumentNullException(nameof(logger));

        logger.Trace($"{memberName}(): Entry");
    }

    /// <summary>
    /// Logs a trace message indicating the exit of a method or code block.
    /// </summary>
    /// <param name="logger">The logger instance to write the trace message to.</param>
    /// <param name="memberName">Optional name of the method or member being exited. If not specified, it is automatically inferred using the <see cref="System.Runtime.CompilerServices.CallerMemberNameAttribute"/>.</param>
    public static void TraceExit(this ILogger logger,
        [System.Runtime.CompilerServices.CallerMemberName] string memberName = null)
    {
        if (logger is null)
            throw new ArgumentNullException(nameof(logger));

        logger.Trace($"{memberName}(): Exit");
    }

    /// <summary>
    /// Serializes enum value represented as T for xml file access
    /// </summary>
    public static string ToStringWithEnumMember(Enum s)
    {
        // The field is looked up by name, so a combined flags value or an undefined number has no
        // field, and memInfo is then null.
        var type = s.GetType();
        var memInfo = type.GetField(s.ToString());
        if (memInfo is null) return s.ToString();

        var enumValueAttrs = memInfo.GetCustomAttributes<EnumMemberAttribute>().ToList();

        // A declared EnumMember value takes priority over the identifier name.
        if (enumValueAttrs.Any()) return enumValueAttrs.First().Value;

        return s.ToString();
    }

    /// <summary>
    /// Reads enum value represented as T from xml file access
    /// </summary>
    public static bool TryParseWithEnumMember<T>(string s, out T val)
    {
        var type = typeof(T);

        // Every named member is scanned, including those whose text comes from an attribute.
        var fields = Enum.GetNames(type).Select(type.GetField);

        foreach (var field in fields)
        {
            // Try name
            var e = field.GetCustomAttribute<EnumMemberAttribute>();
            // Members without an EnumMember attribute match on their exact, case-sensitive
            // identifier.
            if (e == null)
            {
                if (field.Name == s)
                {
                    // GetRawConstantValue returns the underlying integer, so the cast to T works
                    // only when T's boxed type matches it.
                    val = (T)field.GetRawConstantValue();
                    return true;
                }

                continue;
            }

            // Members with the attribute match only on the attribute value and not on their
            // identifier.
            if (e.Value == s)
            {
                val = (T)field.GetRawConstantValue();
                return true;
            }
        }

        // When nothing matches, the result is false and val is left at its default.
        val = default(T);
        return false;
    }
}
