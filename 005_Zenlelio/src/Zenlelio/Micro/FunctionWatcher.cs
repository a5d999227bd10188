/*
 * Polls a job's progress on a WPF dispatcher timer and raises property-change notifications for
 * bindable values: status, message, elapsed and remaining time, and percentage. BeginWatch wraps
 * the given function in a ProgressJob, moves the Completed subscription from any previously
 * watched FunctionBase to the new one, and starts the timer. Each tick updates the job and
 * notifies only the properties that changed. When the watched FunctionBase completes, the watcher
 * drops the job, stops the timer, notifies every property and then raises its own Completed event.
 */
using System;
using System.Windows.Threading;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro
{
   public class FunctionWatcher : BindableObject
   {
      public event EventHandler Completed;

      private IGetProgressInfo function;
      private readonly DispatcherTimer timer = new DispatcherTimer();
      private ProgressJob job;
      /// <summary>
      /// Milliseconds between polls, read only in BeginWatch, so a change takes effect at the next
      /// BeginWatch call.
      /// </summary>
      private int updateInterval = 200;

      public FunctionWatcher()
      {
         this.timer.Tick += this.TimerTick;
      }

      public int UpdateInterval
      {
         get => this.updateInterval;
         set => this.updateInterval = value;
      }

      public int ProgressPercentage
      {
         get
         {
            // Exactly zero reports 0, but any nonzero value below 1 is raised to 1 so a barely
            // started job shows progress; for example 0.4 gives 1, and 57.8 truncates to 57.
            if (this.job != null && !(Math.Abs(this.job.PercentComplete - 0) < float.Epsilon))
            {
               return Math.Max(1, (int)this.job.PercentComplete);
            }

            return 0;
         }
      }

      public JobStatus Status
      {
         get
         {
            return this.job != null ? this.job.Status : JobStatus.Idle;
         }
      }

      public string ProgressMessage
      {
         get
         {
            return this.job != null ? this.job.Message : string.Empty;
         }
      }

      public TimeSpan TimeElapsed
      {
         get
         {
            return this.job != null ? this.job.ElapsedTime : TimeSpan.Zero;
         }
      }

      public TimeSpan EstimatedTimeLeft
      {
         get
         {
            return this.job != null ? this.job.ExpectedRemainingTime : TimeSpan.Zero;
         }
      }

      public string StatusMessage
      {
         get
         {
            return this.Status.ToString();
         }
      }


      public void BeginWatch(IGetProgressInfo function)
      {
         if (function == null)
         {
            throw new ArgumentNullException("function");
         }

         // The function is passed both as the handle source, cast with as so it is null if the
         // function does not implement IGetJobHandles, and as the progress source.
         this.job = ProgressJob.Create(function as IGetJobHandles, function, null);

         // Unsubscribing from the previous function stops its later completion from clearing the
         // job and timer that now belong to the new function.
         var functionBase = this.function as FunctionBase;
         if (functionBase != null)
         {
            functionBase.Completed -= FunctionCompleted;
         }
         this.function = function;
         functionBase = function as FunctionBase;
         if (functionBase != null)
         {
            functionBase.Completed += FunctionCompleted;
         }

         this.UpdateFunctionStatus();
         this.timer.Interval = TimeSpan.FromMilliseconds(this.updateInterval);
         this.timer.Start();
      }

      private void TimerTick(object sender, EventArgs e)
      {
         this.UpdateFunctionStatus();
      }

      private void FunctionCompleted(object sender, FunctionCompletedEventArgs e)
      {
         var functionBase = this.function as FunctionBase;
         if (functionBase != null)
         {
            functionBase.Completed -= FunctionCompleted;
         }
         // With the job cleared, UpdateFunctionStatus takes its no-job branch and notifies every
         // property, so bindings fall back to the idle and empty defaults.
         this.function = null;
         this.job = null;

         this.timer.Stop();
         this.UpdateFunctionStatus();
         var handler = this.Completed;
         if (handler != null)
         {
            handler.Invoke(this, EventArgs.Empty);
         }
      }

      private void UpdateFunctionStatus()
      {
         if (this.job == null)
         {
            this.OnPropertyChanged("Status");
            this.OnPropertyChanged("StatusMessage");
            this.OnPropertyChanged("ProgressMessage");
            this.OnPropertyChanged("EstimatedTimeLeft");
            this.OnPropertyChanged("TimeElapsed");
            this.OnPropertyChanged("ProgressPercentage");
            return;
         }

         // Values are captured before job.Update and compared after it, so PropertyChanged is
         // raised only for values that changed; StatusMessage is raised together with Status
         // because it is derived from it.
         var status = this.Status;
         var statusMessage = this.ProgressMessage;
         var estimatetedTimeLeft = this.EstimatedTimeLeft;
         var timeElapsed = this.TimeElapsed;
         var progressPercentage = this.ProgressPercentage;

         this.job.Update();

         if (this.Status != status)
         {
            this.OnPropertyChanged("Status");
            this.OnPropertyChanged("StatusMessage");
         }

         if (this.ProgressMessage != statusMessage)
         {
            this.OnPropertyChanged("ProgressMessage");
         }

         if (this.EstimatedTimeLeft != estimatetedTimeLeft)
         {
            this.OnPropertyChanged("EstimatedTimeLeft");
         }

         if (this.TimeElapsed != timeElapsed)
         {
            this.OnPropertyChanged("TimeElapsed");
         }

         if (this.ProgressPercentage != progressPercentage)
         {
            this.OnPropertyChanged("ProgressPercentage");
         }
      }
   }
}
