using System;

namespace Zenlelio.Micro.Core
{
    /// <summary>
    /// Asks for the data context of a key that the object namespace does not hold yet; a handler
    /// registers it in the namespace.
    /// </summary>
    public class RequestDataContextEventArgs : EventArgs
    {
        public RequestDataContextEventArgs(string contextKey)
        {
            this.ContextKey = contextKey;
        }

        public string ContextKey { get; private set; }
    }
}
