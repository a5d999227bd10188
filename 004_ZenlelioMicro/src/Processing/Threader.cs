/*
 * Runs one worker delegate a given number of times on ThreadPool threads, in batches of at most
 * MaxConcurrentThreadCount, and blocks the caller until all runs end. Run queues ThreadProc with
 * the root ThreadContext and waits on that context's event. ThreadProc queues a batch of
 * WorkerThreadProc calls, each with a child context that carries its job number, waits for the
 * whole batch, and then starts the next one. Each child reaches the worker, the shared parameter
 * list and the error slot through its WeakReference to the root context. A worker exception is
 * stored in the root context, stops further batches and is rethrown from Run wrapped in a new
 * Exception.
 */
using System;
using System.Collections.Generic;
using System.Threading;

using Zenlelio.Micro;

namespace Zenlelio.Micro.Processing
{
    /// <summary>
    /// Allows to start the number of threads, define the number of possible concurrent threads and puts the current thread in sleep (poor mans join).
    /// Be aware of the fact that you need to provide a void function with a defined interface:
    /// void MethodToRun(int threadID, params object[] parameters);
    /// All information from outside must be passed via the parameters field of the function.
    /// For database access this could mean to have a set of information packed into one parameter.
    /// *Experimental*: If an IFunctionExecuteSite is passed to the Threader and the CancellationPending property is set to true,
    /// the Threader stops processing. Already started threads might still be afixed. No new threads are processed.
    /// </summary>

    public class Threader
    {
        /// <summary>
        /// Type defining the method to run. First parameter will be te thread ID. All other parameters are user defined.
        /// </summary>
        /// <param name="threadId">Threader-Id e.g. 0..n</param>
        /// <param name="parameterList">User defined obejct list</param>
        public delegate void Worker(int threadId, params object[] parameterList);
        /// <summary>
        /// Variant of Worker that also receives the IFunctionExecuteSite given to the Threader, so
        /// a worker can read CancellationPending itself; it is only called when no plain Worker is
        /// set.
        /// </summary>
        public delegate void WorkerWithSite(int threadId, IFunctionExecuteSite executeSite, params object[] parameterList);

        // The context object is to be passed to all threads during creation
        // Each thread gets its own instance, which is a child of the containing context
        // There are some usefull entries (see above) to keep all information in one place
        internal class ThreadContext
        {


            /// <summary>
            /// Last error from thread during execution. This is set by the thread itself, 
            /// the main Run method might not have a pending excption. Please check the flag ErrorOccured.
            /// </summary>
            public Exception LastError { get; private set; }

            /// <summary>
            /// States whether an error occured in at least one thread
            /// </summary>
            public bool ErrorOccured { get; private set; }

            /// <summary>
            /// ExecuteSite to execute threads upon.
            /// </summary>
            public IFunctionExecuteSite ExecuteSite { get; private set; }

            /// <summary>
            /// Handle to the context which starts the threads. 
            /// This is an WeakReference due to the lack of possibilty to set the context object to null in the thread.
            /// </summary>
            public WeakReference ContainerContext { get; private set; }

            /// <summary>
            /// WaitHandle to enable the context thread to poor mans join this thread.
            /// Each thread sets the wait handle after its execution.
            /// </summary>
            public ManualResetEvent WaitHandle
            {
                get;
                private set;
            }

            /// <summary>
            /// Not serializable Delegate to call in each thread. 
            /// </summary>
            public Worker Worker { get; private set; }
            public WorkerWithSite WorkerWithSite { get; private set; }

            /// <summary>
            /// Usefull to break up work packages for each thread
            /// </summary>
            public int CurrentThreadID { get; private set; }

            /// <summary>
            /// Number of one-time running thread functions
            /// </summary>
            public int NumberOfThreads { get; private set; }

            /// <summary>
            /// List of user defined parameters for each thread
            /// </summary>
            public object[] ParameterList { get; private set; }

            // context constructur which initializes all parameters used by threads
            public ThreadContext(int numberOfThreads, Worker worker, WorkerWithSite workerWithSite, IFunctionExecuteSite site, params object[] parameterList)
            {
                // Root context: only this instance holds the delegates and the parameters, and its
                // WaitHandle is the one Run waits on, set once ThreadProc has finished all
                // batches.
                this.NumberOfThreads = numberOfThreads;
                this.Worker = worker;
                this.WorkerWithSite = workerWithSite;
                this.ExecuteSite = site;
                this.ParameterList = parameterList;
                this.WaitHandle = new ManualResetEvent(false);
            }

            // thread constructor which initializes the parent context and a set WaitHandle
            public ThreadContext(ThreadContext containerContext, int threadId)
            {
                // Child context: it copies only the site and the job number, so a worker run must
                // reach Worker, ParameterList and HandleError through ContainerContext.Target.
                this.ContainerContext = new WeakReference(containerContext);
                this.ExecuteSite = containerContext.ExecuteSite;
                this.CurrentThreadID = threadId;
                this.WaitHandle = new ManualResetEvent(false);
            }

            // if this method is called from an thread Run methode the error happend inside a thread
            public void HandleError(Exception ex)
            {
                // All threads of a run write here without locking; when several workers fail,
                // LastError keeps whichever exception was written last, while ErrorOccured stays
                // true.
                this.ErrorOccured = true;
                this.LastError = ex;
            }
        }

        // member holding Thread context
        private ThreadContext context;

        // maximum number of concurrent threads
        private int maxConcurrentThreadCount = Environment.ProcessorCount * 2;

        /// <summary>
        /// Max number of concurrent threads working at a time. Old theaders will start new ones when threads are running.
        /// Please note, that each level of threading will multiply the number of threads.
        /// In most cases 2 * numberOfProcessors is a good value.
        /// </summary>
        public int MaxConcurrentThreadCount
        {
            get { return maxConcurrentThreadCount; }
            // Read once when ThreadProc starts, so changing it during Run does not affect that
            // run; a value of zero or below lets no worker run, and each batch waits on its
            // handles one at a time.
            set { maxConcurrentThreadCount = value; }
        }

        /// <summary>
        /// Constructs a Threader object initializing the ThreadContext
        /// </summary>
        /// <param name="numberOfThreads">Number of threads to stat</param>
        /// <param name="worker">Worker method to run</param>
        /// <param name="list">Parameters for the worker method</param>
        public Threader(int numberOfThreads, Worker worker, params object[] list)
        {
            context = new ThreadContext(numberOfThreads, worker, null, null, list);
        }

        /// <summary>
        /// Constructs a Threader object initializing the ThreadContext
        /// </summary>
        /// <param name="numberOfThreads">Number of threads to stat</param>
        /// <param name="worker">Worker method to run</param>
        /// <param name="list">Parameters for the worker method</param>
        public Threader(int numberOfThreads, WorkerWithSite worker, IFunctionExecuteSite executeSite, params object[] list)
        {
            context = new ThreadContext(numberOfThreads, null, worker, executeSite, list);
        }

        /// <summary>
        /// Starts the main thread in the ThreadPool. Defines a WaitCallback for this thread and waits until the thread is finished.
        /// The entire work will be done in the RunThreadFunc.
        /// </summary>
        public void Run()
        {
            // Run blocks the calling thread while the batching itself runs on a ThreadPool thread,
            // until ThreadProc sets this root handle.
            ManualResetEvent[] handle = { context.WaitHandle };
            // start main thread and wait (but not join !!) until its job is done
            ThreadPool.QueueUserWorkItem(new WaitCallback(ThreadProc), context);

            // Waits with no timeout; ThreadProc sets the root handle in a finally block, and after
            // that any error recorded by a worker is rethrown as the inner exception.
            WaitHandle.WaitAny(handle);

            // if an error occured rethrow it here
            if (context.ErrorOccured)
                throw new Exception("Error from threader", context.LastError);
        }

        // Main Threader method (which own thread id = 0) which runs the worker function for each number in a ThreadPool thread
        private void ThreadProc(object obj)
        {
            // this method runs in a thread pool thread but not as a worker method
            var context = obj as ThreadContext;

            // a handle which is increased each time a thread is created
            int jobCount = 0;

            // set up some shortcuts to common local properties
            int numOfThreads = context.NumberOfThreads;
            // Copied once so every batch of this run uses the same limit.
            int maxConcurrentThreadCount = MaxConcurrentThreadCount;
            // Cancellation is only checked when a site was passed through the WorkerWithSite
            // constructor.
            bool cancelationPossible = (context.ExecuteSite != null);

            // Example: 10 jobs with a limit of 4 run as batches of 4, 4 and 2 with job numbers
            // 0-3, 4-7 and 8-9, then Math.Min(0, 4) = 0 leaves the loop; with zero or negative
            // NumberOfThreads no worker runs at all.
            try
            {
                // loop until all threads are up and running
                do
                {
                    // determine number of threads to run. This is the minimum of threads ro run and the number of concurrently alllowed threads
                    int runningThreadCount = Math.Min(numOfThreads - jobCount, maxConcurrentThreadCount);

                    // if no more threads need to run or an error occured, exit do loop
                    if (runningThreadCount <= 0 || context.ErrorOccured)
                        break;

                    // create a list of wait handles for this threads
                    var waitHandleList = new WaitHandle[runningThreadCount];

                    // create runningThreadCount number of threads and wait until all of them are finished
                    for (int i = 0; i < runningThreadCount; i++)
                    {
                        // jobCount becomes the threadId handed to the worker, counting
                        // 0..NumberOfThreads-1 across all batches.
                        ThreadContext threadContext = new ThreadContext(context, jobCount);
                        waitHandleList[i] = threadContext.WaitHandle;
                        ThreadPool.QueueUserWorkItem(new WaitCallback(WorkerThreadProc), threadContext);
                        jobCount++;
                    }

                    // The whole batch must finish before the next one starts; errors and
                    // cancellation are only noticed after this wait, so jobs already queued always
                    // run to their end.
                    foreach (WaitHandle jobHandle in waitHandleList)
                        jobHandle.WaitOne();
                }
                while (!cancelationPossible || !context.ExecuteSite.CancellationPending);
            }
            finally
            {
                ((ThreadContext)obj).WaitHandle.Set();
            }
        }

        // The actual ThreadPool thread procedure which runs the classes thread procedure out of the ThreadContext.Worker method
        private void WorkerThreadProc(Object obj)
        {
            // this is a real ThreadPool thread
            ThreadContext context = obj as ThreadContext;

            // retrieve context of Threader
            ThreadContext rootContext = context.ContainerContext.Target as ThreadContext;

            try
            {
                if (rootContext.Worker != null)
                {
                    // Worker takes precedence over WorkerWithSite; every job gets the same
                    // ParameterList array, so each job must derive its share of the work from its
                    // thread id.
                    rootContext.Worker(context.CurrentThreadID, rootContext.ParameterList);
                }
                else if (rootContext.WorkerWithSite != null)
                {
                    rootContext.WorkerWithSite(context.CurrentThreadID, rootContext.ExecuteSite, rootContext.ParameterList);
                }
            }
            catch (Exception ex)
            {
                // Not rethrown on this thread; the error is recorded on the root context, which
                // stops further batches and makes Run throw.
                rootContext.HandleError(ex);
            }
            finally
            {
                // test if thread was added to wait list by parent
                if (context.WaitHandle != null)
                {
                    // Setting the child handle frees this job's slot in ThreadProc's wait, even
                    // when the worker threw.
                    context.WaitHandle.Set();
                }
            }
        }
    }
}
