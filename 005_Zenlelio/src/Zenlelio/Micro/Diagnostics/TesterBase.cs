using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using System.Threading;
using System.Threading.Tasks;

namespace Zenlelio.Micro.Diagnostics
{
    /// <summary>
    /// Provides a standard interface between the different testers
    /// </summary>
    public class TesterBase : BindableBase
    {
        #region Fields

        private ObservableCollection<TestResult> listItems;
        private Stopwatch stopwatch = new Stopwatch();

        #endregion

        #region Commands

        private RelayCommand clearCommand;

        public ICommand ClearCommand
        {
            get { return clearCommand ?? (clearCommand = new RelayCommand((p) => ListItems.Clear())); }
        }

        private RelayCommand runAllTestsCommand;

        public ICommand RunAllTestsCommand
        {
            get { return runAllTestsCommand ?? (runAllTestsCommand = new RelayCommand((p) => RunAllTests())); }
        }

        private RelayCommand runAllTestsAndAddToListCommand;

        public ICommand RunAllTestsAndAddToListCommand
        {
            get { return runAllTestsAndAddToListCommand ?? (runAllTestsAndAddToListCommand = new RelayCommand((p) => RunAllTestsAndAddToList())); }
        }

        #endregion
        
        /// <summary>
        /// Gets and sets the items
        /// </summary>
        public ObservableCollection<TestResult> ListItems
        {
            get
            {
                if (listItems == null)
                {
                    listItems = new ObservableCollection<TestResult>();
                }

                return listItems;
            }
            set
            {
                listItems = value;
            }
        }

        public TimeSpan ElapsedTime
        {
            get { return stopwatch.Elapsed; }
        }

        /// <summary>
        /// Returns the amount of memory which allocated.
        /// The byte count returned may not be precise since modern garbage collectors release memory at indeterminate times
        /// </summary>
        public long MemoryUsage
        {
            get;
            set;
        }

        /// <summary>
        /// Override to check if the test methods are available or not
        /// </summary>
        /// <returns></returns>
        public virtual bool CheckIsTestAvailable()
        {
            return true;
        }

        /// <summary>
        /// Start the calculation of test elapsed time
        /// </summary>
        public void StartTimer()
        {
            // The wait cursor is only touched from an STA thread. Tests run through Task.Run are
            // on pool (MTA) threads and leave the cursor alone.
            if (Thread.CurrentThread.GetApartmentState() == ApartmentState.STA)
            {
                Mouse.OverrideCursor = Cursors.Wait;
            }

            // Restart zeroes the shared stopwatch, so ElapsedTime covers only the latest
            // StartTimer/StopTimer pair.
            stopwatch.Restart();
        }

        /// <summary>
        /// Stops the timer.
        /// </summary>
        /// <returns></returns>
        public TimeSpan StopTimer()
        {
            // The stopwatch is stopped before the cursor is reset, so the cursor reset is not
            // counted in the time.
            stopwatch.Stop();

            if (Thread.CurrentThread.GetApartmentState() == ApartmentState.STA)
            {
                Mouse.OverrideCursor = null;
            }

            return stopwatch.Elapsed;
        }

        /// <summary>
        /// Start the calculation of memory used.
        /// 
        /// Call this metohd before the test code is executed
        /// 
        /// Warning: Do not use this method in multi threaded methods
        /// </summary>
        public void StartMemoryCheck()
        {
            // Do this twice because some memory can still be in the finalization queue and not collected when the first call returns
            GC.Collect();
            GC.WaitForPendingFinalizers();

            // MemoryUsage holds the baseline until StopMemoryCheck replaces it with the
            // difference.
            MemoryUsage = GC.GetTotalMemory(true);
        }

        /// <summary>
        /// Stops the calculation of memory used.
        /// </summary>
        /// <returns></returns>
        public long StopMemoryCheck()
        {
            // Do this twice because some memory can still be in the finalization queue and not collected when the first call returns
            GC.Collect();
            GC.WaitForPendingFinalizers();

            // Needs a preceding StartMemoryCheck, because MemoryUsage must still hold the
            // baseline. Example: a baseline of 1,000,000 and 1,250,000 now gives 250,000. The
            // value is negative if more was freed than allocated.
            MemoryUsage = GC.GetTotalMemory(true) - MemoryUsage;
            return MemoryUsage;
        }
        
        /// <summary>
        /// Add a new item to the ListItem. This method will invoke on the dispatcher thread if needed
        /// This method only works if the process has a well running message queue.
        /// Like in a GUI thread where you can access application.current
        /// </summary>
        /// <param name="result"></param>
        public void AddNewListItem(TestResult result)
        {
            // On an STA thread the item is added directly. Other threads marshal through
            // System.Windows.Application.Current's dispatcher and block until the add has run, so
            // System.Windows.Application.Current must exist.
            if (Thread.CurrentThread.GetApartmentState() == ApartmentState.STA)
            {
                ListItems.Add(result);
            }
            else
            {
                System.Windows.Application.Current.Dispatcher.Invoke(new Action<TestResult>((t) => ListItems.Add(t)), result);
            }
        }

        /// <summary>
        /// Creates a result from all test results in the ListItems. This method is used mainly used 
        /// for playback
        /// </summary>
        /// <param name="name"></param>
        /// <param name="description"></param>
        /// <returns></returns>
        public TestResult ResultFromListItems(string name, string description)
        {
            TestResult result = new TestResult(name, description);
            foreach (TestResult one in ListItems)
            {
                // The children are the same instances held in ListItems. Verify is not called, so
                // the returned result keeps its default Result.
                result.Children.Add(one);
            }

            return result;
        }

        /// <summary>
        /// Run all public methods that returns a TestReult.
        /// The methods are run synchronous
        /// </summary>
        public TestResult RunAllTestsSync()
        {
            // Only methods returning TestResult are run here; Task<TestResult> methods are not
            // picked up.
            return InternalRunAllTestsSync(false);
        }

        /// <summary>
        /// Runs all public tests methods and add them to the list view of the class.
        /// The GUI must be alive to use this method.
        /// </summary>
        public async void RunAllTestsAndAddToList()
        {
            // As async void, callers cannot await this, and the returned parent result is
            // discarded.
            await InternalRunAllTests(true);
        }

        /// <summary>
        /// Runs all tests in the class
        /// </summary>
        public async void RunAllTests()
        {
            await InternalRunAllTests(false);
        }

        /// <summary>
        /// Runs all tests and adds them the the passed parent result
        /// </summary>
        /// <param name="parentResult"></param>
        /// <returns></returns>
        public async Task<TestResult> RunAllTests(TestResult parentResult)
        {
            // The given parentResult is filled in and returned. A null parent is replaced by a new
            // one.
            return await InternalRunAllTests(false, parentResult);
        }

        /// <summary>
        /// Runs all tests methods in the class.
        /// </summary>
        /// <returns></returns>
        private async Task<TestResult> InternalRunAllTests(bool addToListItem, TestResult parentResult = null)
        {
            if (addToListItem)
            {
                // Runs before the first await, on the calling thread. Later ListItems.Add calls
                // resume on the captured context, which is the UI thread when started from the UI.
                ListItems.Clear();
            }

            if (parentResult == null)
            {
                parentResult = new TestResult();
            }

            if (string.IsNullOrEmpty(parentResult.Name))
            {
                // A name set by the caller is kept; otherwise the tester's runtime type name is
                // used.
                parentResult.Name = GetType().Name;
            }
            
            Stopwatch totalTimer = Stopwatch.StartNew();

            // GetMethods returns inherited and static public methods too, in no guaranteed order.
            MethodInfo[] methods = GetType().GetMethods();
            foreach (MethodInfo method in methods)
            {
                // The name filter keeps RunAllTestsSync, a parameterless method returning
                // TestResult, from being run as a test and recursing. Any test whose name contains
                // "RunAllTests" is skipped as well.
                if (method.IsPublic && 
                    ( method.ReturnType == typeof(TestResult) ||  method.ReturnType == typeof(Task<TestResult>))
                    && !method.Name.Contains("RunAllTests") && method.GetParameters().Length == 0
                    )
                {
                    TestResult result = null;
                    Stopwatch t = Stopwatch.StartNew();
                    try
                    {
                        if (method.ReturnType == typeof(TestResult))
                        {
                            // Purpose of of the async tcs wrapper method is to avoid the blocking of the current thread to wait for the return. 
                            // With the wrapper, the calling thread is only blocked by the time the call finished
                            // Without the wrapper, the thread is blocked time the call is issued
                            result = await InternalwWrapSyncMethodAsync(method);
                        }
                        else if (method.ReturnType == typeof(Task<TestResult>))
                        {
                            // If the method throws before its first await, Invoke throws
                            // TargetInvocationException, which the catch below handles. A method
                            // that returns a null task yields no child.
                            var task = method.Invoke(this, null) as Task<TestResult>;
                            if (task != null)
                            {
                                // This is an async function. On awaiting the task will release the calling thread,
                                result = await task;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Invoke and the wrapper surface TargetInvocationException, so its inner
                        // message is used. An exception rethrown by await is unwrapped already,
                        // and if it has an inner exception, that inner message is shown instead.
                        result = new TestResult(method.Name);
                        result.Result = TestResult.ResultCode.ExceptionOccurred;
                        result.Message = ex.InnerException != null ? ex.InnerException.Message : ex.Message;
                    }
                    
                    // Stopped after the await, so sync tests include the thread-pool scheduling
                    // time.
                    t.Stop();
                    
                    // A test that returns null is dropped and does not count in Verify.
                    if (result != null)
                    {
                        // If this result does not have a run time, but the tester is collecting it, add it
                        // Some test runners may calculate the elapsed time of the test by its own.
                        if (result.ElapsedTime.Ticks == 0)
                        {
                            result.ElapsedTime = t.Elapsed;
                        }

                        parentResult.Children.Add(result);
                        if (addToListItem)
                        {
                            // Added directly, not through AddNewListItem. This relies on the
                            // continuation running on the UI context.
                            ListItems.Add(result);
                        }
                    }
                }
            }

            totalTimer.Stop();

            parentResult.ElapsedTime = totalTimer.Elapsed;
            // Verify recurses into the children and rolls their outcomes up into the parent.
            parentResult.Verify();
            
            return parentResult;
        }

        public delegate TestResult TestFunction();

        /// <summary>
        /// Wraps a syn. method into a async method. This is used if we want to call sync methods in a sync way in an async method context,avoid deadlocks in ASP.
        /// </summary>
        /// <param name="method"></param>
        /// <returns></returns>
        private Task<TestResult> InternalwWrapSyncMethodAsync(MethodInfo method)
        {
            // Create a new task with completion source. We use the TCS
            // The source will be returned as a task when the task.Run completes
            var tcs = new TaskCompletionSource<TestResult>();

            // The test runs on a pool thread. Its result or exception reaches the caller only
            // through tcs, since the Task.Run task itself is never awaited.
            Task.Run(() =>
                  {
                      try
                      {
                          var result = method.Invoke(this, null) as TestResult;
                          tcs.TrySetResult(result);
                      }
                      catch (Exception ex)
                      {
                          // Exceptions thrown by the test arrive here wrapped in
                          // TargetInvocationException.
                          tcs.TrySetException(ex);
                      }
                  }
                  );

            return tcs.Task;
        }

        /// <summary>
        /// Runs all tests methods in the class.
        /// </summary>
        /// <returns></returns>
        private TestResult InternalRunAllTestsSync(bool addToListItem)
        {
            if (addToListItem)
            {
                ListItems.Clear();
            }

            TestResult result = new TestResult();
            result.Name = GetType().Name;
            Stopwatch totalTimer = Stopwatch.StartNew();

            MethodInfo[] methods = GetType().GetMethods();
            foreach (MethodInfo method in methods)
            {
                if (method.IsPublic && method.ReturnType == typeof(TestResult) && !method.Name.Contains("RunAllTests")
                    && method.GetParameters().Length == 0
                    )
                {
                    TestResult testResult = null;
                    Stopwatch t = Stopwatch.StartNew();
                    try
                    {
                        // Runs on the calling thread and blocks it for the whole test.
                        testResult = method.Invoke(this, null) as TestResult;
                    }
                    catch (TargetInvocationException ex)
                    {
                        testResult = new TestResult(method.Name);
                        testResult.Fail(ex.InnerException.Message);
                    }

                    t.Stop();

                    if (testResult != null)
                    {
                        // If this result does not have a run time, but the tester is collecting it, add it
                        // Some test runners may calculate the elapsed time of the test by its own.
                        if (testResult.ElapsedTime.Ticks == 0)
                        {
                            testResult.ElapsedTime = t.Elapsed;
                        }

                        result.Children.Add(testResult);
                        if (addToListItem)
                        {
                            ListItems.Add(testResult);
                        }
                    }
                }
            }

            totalTimer.Stop();

            result.ElapsedTime = totalTimer.Elapsed;
            result.Verify();
            return result;
        }
    }
}
