/*
 * Coalesces pushed key/value pairs so each key is handled with only its latest value. Push checks
 * that some handler can take the key and passes the pair to PushInternal, and TakeData casts its
 * data back to such a pair and stores it in the front buffer under a lock. Process swaps the two
 * buffers under the same lock and runs each pair's handler outside it. It returns a copy of the
 * handled pairs, which CreateIdleEventArgs expects as its dictionary.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Threading;

namespace Zenlelio.Micro.TaskManagement
{
    public class PushNotificationTask<TKey, TData> : PushNotificationTaskBase
    {
        public delegate bool PushNotificationTaskPostExecution([DisallowNull] IList<Exception> errors, CancellationToken cancellationToken);

        private readonly Action<TKey, TData, CancellationToken> defaultHandler;
        private readonly ConcurrentDictionary<TKey, Action<TKey, TData, CancellationToken>> handlers = new();

        private readonly object latestDataSync = new();
        /// <summary>
        /// The front buffer collects incoming pairs and the back buffer holds the batch being
        /// handled; the two are swapped and cleared, not reallocated.
        /// </summary>
        private Dictionary<TKey, TData> dataFrontBuffer = new();
        private Dictionary<TKey, TData> dataBackBuffer = new();

        /// <summary>
        /// Konstruktor.
        /// </summary>
        public PushNotificationTask(Action<TKey, TData, CancellationToken>? defaultHandler = null)
        {
            this.defaultHandler = defaultHandler;
        }

        public void RegisterHandler(TKey key, Action<TData> action)
        {
            if (action == null)
            {
                throw new ArgumentNullException(nameof(action));
            }

            RegisterHandler(key, (_, data, ct) => action(data));
        }

        public void RegisterHandler(TKey key, Action<TData, CancellationToken> action)
        {
            if (action == null)
            {
                throw new ArgumentNullException(nameof(action));
            }

            RegisterHandler(key, (_, data, ct) => action(data, ct));
        }

        public void RegisterHandler(TKey key, Action<TKey, TData, CancellationToken> action)
        {
            if (action == null)
            {
                throw new ArgumentNullException(nameof(action));
            }

            // Only the first registration for a key is kept; TryAdd ignores later ones without an
            // error.
            handlers.TryAdd(key, action);
        }

        public void Push(TKey key, TData data)
        {
            // A key with no handler of its own is accepted only when a default handler exists.
            if (defaultHandler == null && !handlers.ContainsKey(key))
            {
                throw new KeyNotFoundException($"No handler for key '{key}' registered.");
            }

            PushInternal(new KeyValuePair<TKey, TData>(key, data));
        }

        protected override void TakeData(object data)
        {
            lock (latestDataSync)
            {
                // Pushing ("a", 1) and then ("a", 2) before the next Process leaves only "a" → 2
                // to be handled.
                var kvp = (KeyValuePair<TKey, TData>)data;
                dataFrontBuffer[kvp.Key] = kvp.Value;   // always the last wins
            }
        }

        protected override object? Process(CancellationToken cancellationToken, out bool wasDataProcessed)
        {
            lock (latestDataSync)
            {
                var temp = dataFrontBuffer;
                dataFrontBuffer = dataBackBuffer;
                dataBackBuffer = temp;
                // After the swap, the buffer being cleared holds the previous batch. TakeData
                // writes only to the front buffer, so the back buffer is read below without the
                // lock.
                dataFrontBuffer.Clear();
            }

            wasDataProcessed = dataBackBuffer.Count > 0;

            if (!wasDataProcessed)
            {
                return null;
            }

            List<Exception>? errors = null;

            foreach (var kvp in dataBackBuffer)
            {
                // Keys without their own handler fall back to the default handler.
                if (!handlers.TryGetValue(kvp.Key, out var handler))
                {
                    handler = defaultHandler;
                }

                // A failing handler does not stop the rest. Its exceptions are collected and
                // thrown together once every pair has run, and in that case no copy is returned.
                try
                {
                    handler(kvp.Key, kvp.Value, cancellationToken);
                }
                catch (Exception ex)
                {
                    errors ??= new();
                    errors.Add(ex);
                }
            }

            if (errors != null)
            {
                throw new AggregateException(errors);
            }

            // The returned dictionary is a copy, so later passes reusing the back buffer leave it intact.
            return new Dictionary<TKey, TData>(dataBackBuffer);
        }

        protected override PushNotificationTaskIdleEventArgs CreateIdleEventArgs(object lastData)
        {
            return new PushNotificationTaskIdleKeyValueEventArgs<TKey, TData>((IDictionary<TKey, TData>)lastData);
        }
    }
}
