/*
 * Shows a cursor over the whole application (e.g. the wait cursor) for the span of a using block:
 * the constructor sets it, Dispose puts back the cursor that was shown before.
 */
using System;
using System.Windows.Input;

namespace Zenlelio.Micro.Utilities
{
    public sealed class OverrideCursor : IDisposable
    {
        private readonly Cursor previousCursor;
        private bool disposed;

        public OverrideCursor(Cursor cursor)
        {
            this.previousCursor = Mouse.OverrideCursor;
            Mouse.OverrideCursor = cursor;
        }

        public void Dispose()
        {
            if (!this.disposed)
            {
                this.disposed = true;
                Mouse.OverrideCursor = this.previousCursor;
            }
        }
    }
}
