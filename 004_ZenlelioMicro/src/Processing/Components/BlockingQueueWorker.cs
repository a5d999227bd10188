/*
 * Runs queued actions one at a time, in the order added, on a single long-running background task
 * that starts in the constructor. Producers call Enqueue from any thread. Wait and Dispose both
 * close the queue first. After that the consuming loop ends once the queue is empty, so Wait lets
 * queued work finish, while Dispose also cancels the loop.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Zenlelio.Micro.Processing.Components
{
    public sealed class BlockingQueueWorker : IDisposable
    {
        private readonly BlockingCollection<Action> queue;
        private readonly Task myTask;
        private readonly CancellationTokenSource cts = new CancellationTokenSource();

        /// <summary>
        /// Capacity bounds the queue: with capacity 2, a third Add blocks until the worker has
        /// taken one action out.
        /// </summary>
        public BlockingQueueWorker(int capacity)
        {
            queue = new BlockingCollection<Action>(capacity);
            myTask = Task.Factory.StartNew(() => this.Dequeue(cts.Token), TaskCreationOptions.LongRunning);
        }

        public bool IsDisposed { get; private set; }

        /// <summary>
        /// Don't accept any more items of work. Wait until all work in queue has been completed.
        /// </summary>
        public void Wait()
        {
            queue.CompleteAdding();
            myTask.Wait();
        }

        /// <summary>
        /// Don't accept any more items of work. Wait until all work in queue has been completed.
        /// Wait at most as many milliseconds as the parameter specifies.
        /// </summary>
        public bool Wait(int milliseconds)
        {
            queue.CompleteAdding();
            return myTask.Wait(milliseconds);
        }

        public void Dispose()
        {
            // To make sure cts.Cancel does not throw the queue must not accept items any more
            queue.CompleteAdding();
            // Cancelling ends the consuming loop at its next take. Dequeue swallows the resulting
            // OperationCanceledException, so myTask.Wait returns without throwing.
            cts.Cancel();
            // Wait for the task to stop
            myTask.Wait();

            // At this point nobody else can enqueue items (queue.CompleteAdding was called, also private Dequeue is no longer running
            // and all items in queue have been handled
            queue.Dispose();

            myTask.Dispose();
            cts.Dispose();
            IsDisposed = true;
        }

        public void Enqueue(Action action, CancellationToken token)
        {
            // Blocks while the queue is full. Throws OperationCanceledException if token is
            // cancelled first, and InvalidOperationException once Wait or Dispose has closed the
            // queue.
            queue.Add(action, token);
        }

        public void Enqueue(IEnumerable<Action> actions, CancellationToken token)
        {
            // Actions are added one by one, so a cancellation or a closed queue partway through
            // leaves the earlier actions queued.
            foreach (var action in actions)
            {
                Enqueue(action, token);
            }
        }

        private void Dequeue(CancellationToken token)
        {
            try
            {
                foreach (var item in queue.GetConsumingEnumerable(token))
                {
                    // If an action throws anything other than OperationCanceledException, the loop
                    // ends and myTask faults; Wait then rethrows that exception wrapped in an
                    // AggregateException.
                    item.Invoke();
                }
            }
            catch (OperationCanceledException)
            {
                // swallow
            }
        }
    }
}
