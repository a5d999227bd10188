using System.Threading;

namespace Zenlelio.Micro.Jobs
{
    #region JobControlToken : struct

    /// <summary>
    /// Serves as the essential communication device for <see cref="JobControlTokenSource"/>.
    /// </summary>
    /// <remarks>
    /// <seealso cref="http://msdn.microsoft.com/en-us/library/dd997364.aspx">CancellationTokenSource Class.</seealso>
    /// </remarks>
    public struct JobControlToken
    {
        #region Members

        /// <summary>
        /// Private source variable
        /// </summary>
        private JobControlTokenSource source;

        #endregion

        #region JobControlToken(JobControlTokenSource source)

        /// <summary>
        /// Initializes a new instance of the <see cref="JobControlToken"/> struct.
        /// </summary>
        /// <param name="source">The token source.</param>
        public JobControlToken(JobControlTokenSource source)
        {
            this.source = source;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the cancellation token.
        /// </summary>
        /// <value>
        /// The cancellation token.
        /// </value>
        public CancellationToken CancellationToken
        {
            get { return source != null ? source.CancellationToken : CancellationToken.None; }
        }

        /// <summary>
        /// Gets the pause token.
        /// </summary>
        /// <value>
        /// The pause token.
        /// </value>
        public PauseToken PauseToken
        {
            get { return source != null ? source.PauseToken : default(PauseToken); }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is cancellation requested.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is cancellation requested; otherwise, <c>false</c>.
        /// </value>
        public bool IsCancellationRequested
        {
            get { return source != null && source.IsCancellationRequested; }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is pause requested.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is pause requested; otherwise, <c>false</c>.
        /// </value>
        public bool IsPauseRequested
        {
            get { return source != null && source.IsPauseRequested; }
        }

        /// <summary>
        /// Gets the resume <see cref="WaitHandle"/>.
        /// </summary>
        /// <value>
        /// The <see cref="WaitHandle"/>.
        /// </value>
        public WaitHandle ResumeHandle
        {
            get { return source != null ? source.ResumeHandle : PauseToken.None.WaitHandle; }
        }

        #endregion

        #region None

        /// <summary>
        /// Gets an empty <see cref="JobControlToken"/> instance.
        /// </summary>
        /// <value>
        /// The none.
        /// </value>
        public static JobControlToken None
        {
            get { return new JobControlToken(); }
        }

        #endregion

        #region Notify

        /// <summary>
        /// Informs the job about events.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="code">The code.</param>
        /// <param name="parameter">The parameter.</param>
        public void Notify(object sender, int code, object parameter)
        {
            if (source != null)
            {
                source.Notify(sender, code, parameter);
            }
        }

        #endregion
    }

    #endregion
}
