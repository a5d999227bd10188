/*
 * Counts the steps of a processing loop and reports them to the function's execute site as
 * progress (current step of Maximum, with Message), and relays the site's cancellation. With a
 * Granulation above 1 only every Granulation-th step is reported. The counter is thread safe, so
 * parallel loops may share one helper. Without a site the steps are only counted.
 */
using System.Threading;

namespace Zenlelio.Micro.Processing
{
    /// <summary>
    /// Progress and cancellation of a processing loop through an <see cref="IFunctionExecuteSite"/>.
    /// </summary>
    public class ExecutionSiteHelper
    {
        private int current;

        public ExecutionSiteHelper()
        {
        }

        public ExecutionSiteHelper(string message)
        {
            Message = message;
        }

        public ExecutionSiteHelper(IFunctionExecuteSite site)
        {
            Site = site;
        }

        public ExecutionSiteHelper(IFunctionExecuteSite site, string message)
        {
            Site = site;
            Message = message;
        }

        public ExecutionSiteHelper(IFunctionExecuteSite site, string message, int maximum)
        {
            Site = site;
            Message = message;
            Maximum = maximum;
        }

        public IFunctionExecuteSite Site { get; set; }

        public int Maximum { get; set; }

        public string Message { get; set; }

        /// <summary>
        /// Report only every Granulation-th step (0 and 1 report every step).
        /// </summary>
        public int Granulation { get; set; }

        public bool CancellationPending => Site != null && Site.CancellationPending;

        /// <summary>
        /// Starts counting from zero again.
        /// </summary>
        public void Reset()
        {
            Interlocked.Exchange(ref current, 0);
        }

        /// <summary>
        /// Counts one step, reports it and tells whether the execution is to be cancelled.
        /// </summary>
        public bool SetProgress_CheckCancel()
        {
            IncreaseProgress(1);
            return CancellationPending;
        }

        /// <summary>
        /// Counts <paramref name="steps"/> steps and reports the new position.
        /// </summary>
        public void IncreaseProgress(int steps)
        {
            int position = Interlocked.Add(ref current, steps);
            if (Granulation <= 1 || position % Granulation == 0 || position >= Maximum)
            {
                Report(position);
            }
        }

        /// <summary>
        /// Sets and reports the position.
        /// </summary>
        public void ReportStatus(int position)
        {
            Interlocked.Exchange(ref current, position);
            Report(position);
        }

        /// <summary>
        /// Sets and reports the position of the loop.
        /// </summary>
        public void OnIteration(int position)
        {
            ReportStatus(position);
        }

        /// <summary>
        /// True while the execution may go on, false once it is to be cancelled.
        /// </summary>
        public bool HandleIdle()
        {
            return !CancellationPending;
        }

        private void Report(int position)
        {
            Site?.SetProgress(position, Maximum, Message);
        }
    }
}
