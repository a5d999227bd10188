/*
 * Keeps camera tasks in five per-priority lists plus one ordered active list, and moves each task
 * between the Inactive and Active states. Add puts a task into the list for its priority and marks
 * it Inactive. Start marks it Active, inserts it into the active list by priority and, when the
 * task has a DelayTime, starts a periodic timer that calls Start again on every tick. Stop and
 * Cancel take the task out of the active list; Stop leaves the timer running, while Cancel and
 * Remove dispose it. Next and Successor let a caller walk the active list in order. All list
 * access holds queueLock, task fields change under a lock on the task, and TaskQueueEvent is
 * raised after the locks are released.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Interfaces;

namespace Zenlelio.Micro.Cameras
{
    /// <summary>
    /// Event data for TaskQueueEvent; Text is one of "Added", "Started", "Stopped", "Canceled" or
    /// "Removed", and Task is the task concerned.
    /// </summary>
    internal class TaskQueueEventArgs : EventArgs
    {
        public TaskQueueEventArgs(object sender, string text, Task task)
        {
            this.sender = sender;
            this.text = text;
            this.task = task;
        }

        public string Text
        {
            get { return text; }
        }

        public Task Task
        {
            get { return task; }
        }

        private object sender;
        private string text;
        private Task task;
    }

    internal class TaskQueue
    {
        private static readonly ILog2 log = Log4NetWrapper.GetLogger(typeof(TaskQueue));

        public TaskQueue()
        {
            // Read once at construction; the debug lines also need the full logging level, so both
            // must be on for per-call logging.
            verboseLogging = (InitializationSettings.Instance.GetValue(
                "CameraTaskQueue",
                "LogLevel",
                0) > 0);

            // initialize priority queues
            for (int i=0; i < PriorityCount; i++)
            {
                // One list per priority value, indexed by (int)QueuePriority, so only priorities 0
                // to 4 can be queued.
                queue[i] = new List<Task>();
            }
        }

        // is the queue empty?
        public bool IsEmpty()
        {
            // Checks only the per-priority lists, so a queue holding only inactive tasks is still
            // not empty.
            lock (queueLock)
            {
                for (int i = 0; i < PriorityCount; i++)
                {
                    if (queue[i].Count > 0)
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        // get the next active task
        public Task Next()
        {
            lock (queueLock) 
            {
                if (active.Count == 0)
                {
                    return null;
                }

                // Returns the head of the active list, which is the highest-priority active task,
                // without removing it.
                return active[0];
            }
        }

        // get the successor task for the task provided
        // if there are no more tasks, return null
        // if the task is null, return the first task
        public Task Successor(Task task)
        {
            // Example with active list [A, B, C]: Successor(null) is A, Successor(A) is B,
            // Successor(C) is null, and a task that isn't active also gives null because the loop
            // never matches it.
            lock (queueLock) 
            {
                // if task queue is empty return null
                if (active.Count == 0)
                {
                    return null;
                }

                // if we were not provided a task, return the first task
                if (task == null)
                {
                    return active[0];
                }
            
                // start 1 less than the end since we provide the successor
                // and if the provided task is the last task in queue
                // we want to return null
                for (int i=0; i < active.Count-1; i++)
                {
                    if (active[i] == task)
                    {
                        return active[i+1];
                    }
                }
            }

            return null;
        }

        // reorder active tasks by priority
        public void Reschedule()
        {
            // get all active tasks
            List<Task> activeTasks;

            // Copies the list, clears it and reinserts every task, so the order reflects any
            // priority changes made since activation; equal-priority preempt tasks come out in
            // reverse order, because each one is inserted ahead of the other.
            lock (queueLock)
            {
                activeTasks = new List<Task>();

                foreach (Task t in active)
                {
                    activeTasks.Add(t);
                }

                // clear active task list
                active.Clear();

                // reactivate tasks (sort them into the active task list)
                foreach (Task t in activeTasks)
                {
                    ActivateTask(t);
                }
            }
        }

        public void Reschedule(Task task)
        {
            if (task == null)
            {
                return;
            }

            lock (queueLock)
            {
                // The task must be taken out first because ActivateTask throws if it is already
                // active; a task that wasn't active is simply activated.
                if (active.Contains(task))
                {
                    active.Remove(task);
                }

                ActivateTask(task);
            }
        }

        // add an inactive task to queue
        public void Add(Task task)
        {
            if (task == null)
            {
                throw new ArgumentNullException("task is null");
            }

            // Rejects a priority outside 0 to 4 before any state is changed.
            int priority = (int)task.QueuePriority;
            if ((priority < 0) || (priority >= PriorityCount))
            {
                throw new ArgumentException("task priority");
            }

            // mark task status inactive
            lock (task)
            {
                // The task lock is taken on its own here, before queueLock, and is released before
                // the list is changed.
                task.Status = Task.TaskStatus.Inactive;
            }

            // add to queue
            lock (queueLock)
            {
                // Adding a task that is already queued moves it: it is taken out of whichever list
                // holds it and put back at the head or tail of its priority list.
                for (int i = 0; i < PriorityCount; i++)
                {
                    queue[i].Remove(task);
                }

                // A preempt task goes to the head of its priority list; other tasks join the tail
                // in arrival order.
                if (task.Scheduling == Task.TaskScheduling.Preempt)
                {
                    queue[priority].Insert(0, task);
                }
                else
                {
                    queue[priority].Add(task);
                }

            }

            // Raised outside queueLock, so subscribers don't run while the lists are locked.
            OnTaskQueueEvent(new TaskQueueEventArgs(this, "Added", task));

            if (Log4NetWrapperBase.IsFullLoggingLevelEnabled && verboseLogging)
            {
                log.DebugFormat(this.ToString() + ".Add - added task #{0}", task.Id);
            }
        }

        // mark task active
        public void Start(int taskId)
        {
            Task task = null;

            lock (queueLock)
            {
                // FindTask takes no lock itself, so it is called with queueLock held.
                task = FindTask(taskId);
                if (task == null)
                {
                    throw new ArgumentException("task not found");
                }
            
                lock (task)
                {
                    task.Status = Task.TaskStatus.Active;

                    // if needed, start task timer
                    if (task.DelayTimer == null)
                    {
                        // A zero DelayTime means no timer, so the task only runs when Start is
                        // called directly.
                        if (task.DelayTime.TotalMilliseconds != 0)
                        {
                            // create timer
                            int delay = (int)task.DelayTime.TotalMilliseconds;
                            task.DelayTimer = new Timer(new TimerCallback(HandleTaskTimer),
                                task, delay, delay);
                        }
                    }
                }

                // make sure it's queued for execution
                if (!active.Contains(task))
                {
                    ActivateTask(task);
                }
            }

            OnTaskQueueEvent(new TaskQueueEventArgs(this, "Started", task));

            if (Log4NetWrapperBase.IsFullLoggingLevelEnabled && verboseLogging)
            {
                log.DebugFormat(this.ToString() + ".Start - started task #{0}", task.Id);
            }
        }

        // get status of task
        public Task.TaskStatus Status(int taskId)
        {
            Task.TaskStatus status = Task.TaskStatus.Error;

            lock (queueLock)
            {
                Task task = FindTask(taskId);
                if (task == null)
                {
                    throw new ArgumentException("task not found");
                }

                lock (task)
                {
                    status = task.Status;
                }
            }

            return status;
        }

        // get progress of task
        public object Progress(int taskId)
        {
            object progress = null;

            lock (queueLock)
            {
                Task task = FindTask(taskId);
                if (task == null)
                {
                    throw new ArgumentException("task not found");
                }

                lock (task)
                {
                    progress = task.ProgressData;
                }
            }

            return progress;
        }

        // stop task
        public void Stop(int taskId)
        {
            bool raiseEvent = false;
            Task task = null;

            lock (queueLock)
            {
                task = FindTask(taskId);
                if (task == null)
                {
                    log.DebugFormat(this.ToString() + ".Stop - task #{0} not found", taskId);
                    return;
                }

                lock (task)
                {
                    // The Stopped event is raised only when the task was Active. The delay timer
                    // keeps running, so a delayed task is started again on its next tick.
                    if (task.Status == Task.TaskStatus.Active)
                    {
                        task.Status = Task.TaskStatus.Inactive;
                        raiseEvent = true;
                    }
                }

                if (active.Contains(task))
                {
                    active.Remove(task);
                }
            }

            if (raiseEvent)
            {
                OnTaskQueueEvent(new TaskQueueEventArgs(this, "Stopped", task));
            }
            
            if (Log4NetWrapperBase.IsFullLoggingLevelEnabled && verboseLogging)
            {
                log.DebugFormat(this.ToString() + ".Stop - stopped task #{0}", task.Id);
            }
        }

        // cancel task
        public void Cancel(int taskId)
        {
            bool raiseEvent = false;
            Task task = null;

            lock (queueLock)
            {
                task = FindTask(taskId);
                if (task == null)
                {
                    log.DebugFormat(this.ToString() + ".Cancel - task #{0} not found", taskId);
                    return;
                }

                lock (task)
                {
                    if (task.Status == Task.TaskStatus.Active)
                    {
                        task.Status = Task.TaskStatus.Inactive;
                        raiseEvent = true;
                    }

                    // Disposing the timer here is what stops the delayed restart that Stop allows.
                    if (task.DelayTimer != null)
                    {
                        task.DelayTimer.Dispose();
                        task.DelayTimer = null;
                    }
                }

                if (active.Contains(task))
                {
                    active.Remove(task);
                }
            }

            if (raiseEvent)
            {
                OnTaskQueueEvent(new TaskQueueEventArgs(this, "Canceled", task));
            }

            if (Log4NetWrapperBase.IsFullLoggingLevelEnabled && verboseLogging)
            {
                log.DebugFormat(this.ToString() + ".Cancel - canceled task #{0}", task.Id);
            }
        }

        // remove task
        public void Remove(int taskId)
        {
            Task task = null;

            lock (queueLock)
            {
                task = FindTask(taskId);
                if (task == null)
                {
                    log.DebugFormat(this.ToString() + ".Remove - task #{0} not found", taskId);
                    return;
                }
                
                lock (task)
                {
                    if (task.Status == Task.TaskStatus.Active)
                    {
                        // Only inactive tasks can be removed; a caller must Stop or Cancel an
                        // active task first.
                        throw new ArgumentException("can't remove active task");
                    }
                }

                // RemoveTask also disposes any delay timer. The active.Remove call does nothing
                // when the task isn't in the active list.
                RemoveTask(taskId);
                active.Remove(task);
            }

            OnTaskQueueEvent(new TaskQueueEventArgs(this, "Removed", task));

            if (Log4NetWrapperBase.IsFullLoggingLevelEnabled && verboseLogging)
            {
                log.DebugFormat(this.ToString() + ".Remove - removed task #{0}", task.Id);
            }
        }

        // find the task based on the task id
        public Task FindTask(int taskId)
        {
            // Searches from the highest index down and returns the first task with a matching Id;
            // it takes no lock, so callers hold queueLock.
            for (int i = (PriorityCount - 1); i >= 0; i--)
            {
                foreach (Task t in queue[i])
                {
                    if (t.Id == taskId)
                    {
                        return t;
                    }
                }
            }

            return null;
        }

        // get a list of all tasks in queue
        public List<int> GetAllTasks()
        {
            List<int> taskList = new List<int>();

            // go through all priority lists
            lock (queueLock)
            {
                // Ids come out grouped by priority list, highest index first, and in list order
                // within each group.
                for (int i = (PriorityCount - 1); i >= 0; i--)
                {
                    foreach (Task t in queue[i])
                    {
                        taskList.Add(t.Id);
                    }
                }
            }

            return taskList;
        }

        // get a list of active tasks
        public List<int> GetActiveTasks()
        {
            List<int> taskList = new List<int>();

            lock (queueLock)
            {
                foreach (Task t in active)
                {
                    taskList.Add(t.Id);
                }
            }

            return taskList;
        }

        // raise a TaskQueue event
        protected virtual void OnTaskQueueEvent(TaskQueueEventArgs e)
        {
            // Copying the delegate to a local means a subscriber removed between the null check
            // and the call can't cause a null call.
            EventHandler<TaskQueueEventArgs> handler = TaskQueueEvent;

            // Event will be null if there are no subscribers
            if (handler != null)
            {
                handler(this, e);
            }
        }

        // TaskQueue event
        public event EventHandler<TaskQueueEventArgs> TaskQueueEvent;

        // handle the timer expiring
        private void HandleTaskTimer(object stateInfo)
        {
            // Runs on the timer's thread-pool thread; Start takes queueLock, so this tick is
            // serialized with the other queue calls.
            Task t = (Task) stateInfo;
            int taskId = t.Id;
            try
            {
                Start(taskId);
            }
            catch (ArgumentException)
            {
                // The task was removed while this tick was pending.
                log.DebugFormat(this.ToString() + ".HandleTaskTimer - task #{0} not found", taskId);
            }
        }

        /// <summary>
        /// Orders the active list by QueuePriority, highest first; a normal task goes after every
        /// task of equal priority, a preempt task before them. Example with active priorities [3,
        /// 2, 2, 1]: a normal task of priority 2 is inserted at index 3, giving [3, 2, 2, new, 1],
        /// while a preempt task of priority 2 is inserted at index 1. With an empty list, or no
        /// lower-priority task, the task is appended.
        /// </summary>
        private void ActivateTask(Task task)
        {
            lock (queueLock)
            {
                // prioritize task based on task priority
                if (active.Contains(task))
                {
                    // Guards the invariant that a task appears at most once in the active list.
                    throw new SystemException("task already in active task list");
                }

                // copy priority since it could change
                lock (task)
                {
                    Task.TaskPriority priority = task.QueuePriority;
                    // if preempt, ignore thread priority
                    // (this is done so completed tasks will all accumulate, in order, at front of queue
                    //  while deleted tasks will accumulate, in order, at end of queue)
                    // preempted tasks go to the head queue based on their priority;
                    // thus it would be problematic to assign a standard thread priority
                    int tasks = active.Count;
                    for (int i=0; i < tasks; i++)
                    {
                        // Each compared task is locked while its priority is read, nested inside
                        // the lock on the new task.
                        lock (active[i])
                        {
                            if ((task.Scheduling == Task.TaskScheduling.Preempt) &&
                                (priority >= active[i].QueuePriority))
                            {
                                active.Insert(i, task);
                                return;
                            }
                            else if (priority > active[i].QueuePriority)
                            {
                                active.Insert(i, task);
                                return;
                            }
                        }
                    }
                }

                // active list empty or task goes last in line
                active.Add(task);
            }
        }

        /// <summary>
        /// Disposes the task's timer and removes it from its priority list; returning right after
        /// Remove avoids continuing the foreach over a changed list. Throws if no list holds the
        /// id.
        /// </summary>
        private void RemoveTask(int taskId)
        {
            for (int i = (PriorityCount-1); i >= 0; i--)
            {
                foreach (Task t in queue[i])
                {
                    if (t.Id == taskId)
                    {
                        if (t.DelayTimer != null)
                        {
                            t.DelayTimer.Dispose();
                            t.DelayTimer = null;
                        }

                        queue[i].Remove(t);
                        return;
                    }
                }
            }

            throw new ArgumentException("task not found");
        }

        private const int PriorityCount = 5;
        private object queueLock = new object();
        private List<Task>[] queue = new List<Task>[PriorityCount];
        /// <summary>
        /// Ordered subset of the queued tasks that are currently scheduled to run, highest priority
        /// first.
        /// </summary>
        private List<Task> active = new List<Task>();

        private bool verboseLogging;
    }
}
