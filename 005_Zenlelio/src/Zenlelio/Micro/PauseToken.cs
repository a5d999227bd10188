/*
 * A read-only view of a PauseTokenSource. A default token has no source, reports no pause, and
 * binds to the shared non-pausable source the first time its WaitHandle is read.
 */
using System.Threading;

namespace Zenlelio.Micro
{
    /// <summary>
    /// Client interface of pause token. Used to observe and respond to pause requests.
    /// </summary>
    public struct PauseToken
    {
        private PauseTokenSource source;
        public static PauseToken None { get { return new PauseToken(); } }

        internal PauseToken(PauseTokenSource source) 
        { 
            this.source = source; 
        }

        public bool IsPauseRequested
        {
            get { return source != null && source.IsPauseRequested; }
        }

        public WaitHandle WaitHandle
        {
            get
            {
                // Binding changes only this copy of the struct. The shared source stays in state
                // 0, so its handle is created signalled and waits on it return at once.
                if (source == null)
                {
                    InitializeDefaultSource();
                }
                return source.WaitHandle;
            }
        }

        private void InitializeDefaultSource()
        {
            source = PauseTokenSource.InternalGetStaticSource(false);
        }
    }
}
