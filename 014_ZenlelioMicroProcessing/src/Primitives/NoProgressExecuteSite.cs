/*
 * Wraps the execute site of a primitive that runs inside another one: cancellation passes through
 * both ways, progress reports are dropped, so only the outer primitive reports progress.
 */
namespace Zenlelio.Micro.Processing.Primitives
{
    /// <summary>
    /// An execute site that forwards cancellation to the wrapped site and swallows progress.
    /// </summary>
    public class NoProgressExecuteSite : IFunctionExecuteSite
    {
        /// <summary>The wrapped site; may be null, which means never cancelled.</summary>
        private readonly IFunctionExecuteSite site;

        public NoProgressExecuteSite(IFunctionExecuteSite site)
        {
            this.site = site;
        }

        /// <summary>True when the wrapped site has a pending cancellation.</summary>
        public bool CancellationPending
        {
            get { return site != null && site.CancellationPending; }
        }

        /// <summary>Progress of the inner primitive is not reported.</summary>
        public void SetProgress(double current, double maximum, string message)
        {
        }

        /// <summary>Cancels the wrapped site.</summary>
        public void Cancel()
        {
            if (site != null)
            {
                site.Cancel();
            }
        }
    }
}
