using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Zenlelio.Micro.SharedPatterns
{
    /// <summary>
    /// An <see cref="IDisposable"/> that runs an action when it is disposed, once.
    /// </summary>
    public sealed class DisposeDelegate : IDisposable
    {
        private Action action;

        public DisposeDelegate(Action action)
        {
            this.action = action;
        }

        /// <summary>
        /// One disposable for several: disposing it disposes each of them, in their order.
        /// </summary>
        public static DisposeDelegate FromDisposableList(IEnumerable<IDisposable> disposables)
        {
            var list = disposables.ToList();
            return new DisposeDelegate(() =>
            {
                foreach (var disposable in list)
                {
                    disposable?.Dispose();
                }
            });
        }

        public void Dispose()
        {
            Interlocked.Exchange(ref this.action, null)?.Invoke();
        }
    }
}
