/*
 * Owns the pause state and a lazily created ManualResetEvent that is signalled while running and
 * reset while paused, so waiters block for as long as a pause lasts. Tokens read the state through
 * Token, and the two static instances serve as shared sources for tokens that have none.
 */
using System.Threading;

namespace Zenlelio.Micro
{
    public class PauseTokenSource
    {
        // state = 0 -> Not Pusable
        // state = 1 -> Pusable
        // state = 2 -> IsPause
        // state = 3 -> UnSetPause
        private int state;
        private ManualResetEvent kernelEvent;
        private static readonly PauseTokenSource staticSourceNotPausable;
        private static readonly PauseTokenSource staticSourceSet;

        static PauseTokenSource()
        {
            staticSourceSet = new PauseTokenSource(true);
            staticSourceNotPausable = new PauseTokenSource(false); 

        }
        public PauseTokenSource()
        {
            this.state = 1;
        }

        public PauseTokenSource(bool set)
        {
            // With true the source starts in state 3, which counts as paused. With false it starts
            // in state 0, where Pause does nothing because it only moves state 1 to 2.
            this.state = set ? 3 : 0;
        }

        internal static PauseTokenSource InternalGetStaticSource(bool set)
        {
            if(!set)
            {
                return staticSourceNotPausable;
            }
            return staticSourceSet;
        }

        internal WaitHandle WaitHandle
        {
            get
            {
                if (kernelEvent == null)
                {
                    ManualResetEvent newValue = new ManualResetEvent(true);
                    // CompareExchange keeps whichever event was published first when threads race,
                    // and the loser disposes its own. The kept event is then reset if a pause was
                    // already requested.
                    if (Interlocked.CompareExchange(ref kernelEvent, newValue, null) != null)
                        newValue.Dispose();
                    if (IsPauseRequested)
                        kernelEvent.Reset();
                }

                return kernelEvent;
            }
        }

        public PauseToken Token { get { return new PauseToken(this); } }

        public bool IsPauseRequested { get { return this.state >= 2; } }


        public void Pause()
        {
            // Only a source in state 1 moves to 2. Sources in states 0 and 3 stay unchanged.
            if (!IsPauseRequested && (Interlocked.CompareExchange(ref state, 2, 1) == 1 && kernelEvent != null))
                kernelEvent.Reset();
        }

        public void Continue()
        {
            this.state = 1;
            if (kernelEvent != null && !kernelEvent.WaitOne(0))
                kernelEvent.Set();
        }
    }
}
