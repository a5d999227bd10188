/*
 * Models acquisition tasks as named holders of low-level commands that can nest into trees, and
 * saves and restores them through IXStorage. A plain task owns a flat command list. A task list
 * adds ordered child tasks and flattens their commands in tree order. A time-series list wraps its
 * flattened commands in one LowLevelProtocolTimeSeriesSequence that repeats them. Loading always
 * calls Reset first, then runs the virtual LoadFromXmlCore chain base class first, so each
 * subclass reads its own data on top of what the base restored.
 */
namespace Zenlelio.Micro.LM.AcquisitionEngine.LowLevelProtocol
{
  using Zenlelio.Micro.Acquisition;
  using Zenlelio.Micro.Components.RTServer;
  using Zenlelio.Micro.Diagnostics;
  using Zenlelio.Micro.Processing;
  using Zenlelio.Micro.Utilities;
  using System;
  using System.Collections.Generic;
  using System.Runtime.Remoting;

  public class LowLevelProtocolTask : IXPersistable
  {
    public enum LowLevelProtocolTaskAccuracy
    {
      Low,
      Normal,
      High,
      Highest,
    }

    public enum LowLevelProtocolTaskBinding
    {
      None,
      Weak,
      Strong,
      Fixed,
    }

    public enum LowLevelProtocolTaskType
    {
      None,
      StartAction,
      DuringAction,
      WaitUntilActionHasFinished,
      CheckBeforeNextTrack,
    }

    private static readonly ILog2 log = Log4NetWrapper.GetLogger(typeof(Zenlelio.Micro.LM.AcquisitionEngine.LowLevelProtocol.LowLevelProtocolTask));
    /// <summary>
    /// Created once and never replaced; CommandList hands out this same instance, so commands added
    /// through the property belong to this task and are cleared by Reset.
    /// </summary>
    private List<LowLevelProtocolCommand> commandList = new List<LowLevelProtocolCommand>();

    public LowLevelProtocolTask()
    {
      // Sets every property to its default before any constructor body runs, so a new task starts
      // with Normal accuracy, Strong binding and type None.
      this.Reset();
    }

    public LowLevelProtocolTask(string taskName, string owner, LowLevelProtocolCommand command = null)
      : this()
    {
      this.Name = taskName;
      this.Owner = owner;
      // A null command leaves the list empty instead of adding a null entry.
      if (command != null)
      {
        this.commandList.Add(command);
      }
    }

    public string Name { get; set; }

    public string Owner { get; set; }

    public double TimeStamp { get; set; }

    public LowLevelProtocolTaskType TaskType { get; set; }

    public LowLevelProtocolTaskAccuracy Accuracy { get; set; }

    public LowLevelProtocolTaskBinding Binding { get; set; }

    public List<LowLevelProtocolCommand> CommandList
    {
      get
      {
        return this.commandList;
      }
    }

    public virtual void Reset()
    {
      this.Name = string.Empty;
      this.Owner = string.Empty;
      this.TimeStamp = 0;
      this.Accuracy = LowLevelProtocolTaskAccuracy.Normal;
      this.Binding = LowLevelProtocolTaskBinding.Strong;
      this.TaskType = LowLevelProtocolTaskType.None;
      this.commandList.Clear();
    }


    /// <summary>
    /// Returns the live list, not a copy, and ignores recursive because a plain task has no
    /// children; task lists override this to gather their tree.
    /// </summary>
    public virtual List<LowLevelProtocolCommand> GetCommands(bool recursive)
    {
      return this.CommandList;
    }

    public virtual LowLevelProtocolSequence GetCommandSequence(bool recursive)
    {
      // The recursive flag goes to whichever override the runtime type has, so for a time-series
      // list the sequence holds the single repeating element built there.
      return new LowLevelProtocolSequence(this.Owner, this.Name, this.GetCommands(recursive));
    }

    public void SaveToXml(IXStorage st)
    {
      this.SaveToXmlCore(st);
    }

    public void LoadFromXml(IXStorage st)
    {
      // Reset runs before reading because every attribute read below falls back to the current
      // value, so an attribute missing from storage gives the Reset default, not a leftover value.
      this.Reset();

      try
      {
        this.LoadFromXmlCore(st);
      }
      catch (Exception e)
      {
        // A failure midway is only logged: fields and commands read before the exception stay set,
        // and the rest keep their Reset defaults.
        log.WarnFormat("LoadFromXml(): Caught exception: {0}", e.Message);
      }
    }


    protected virtual void SaveToXmlCore(IXStorage st)
    {
      st.SetAttributeValue("Name", this.Name);
      st.SetAttributeValue("Owner", this.Owner);
      // Enums and the double go through invariant conversion so the stored text does not depend on
      // the machine's culture.
      st.SetAttributeValue("TaskType", PropertyConverter.GetInvariantStringFromEnum<LowLevelProtocolTaskType>(this.TaskType));
      st.SetAttributeValue("Accuracy", PropertyConverter.GetInvariantStringFromEnum<LowLevelProtocolTaskAccuracy>(this.Accuracy));
      st.SetAttributeValue("Binding", PropertyConverter.GetInvariantStringFromEnum<LowLevelProtocolTaskBinding>(this.Binding));
      st.SetAttributeValue("TimeStamp", PropertyConverter.GetInvariantStringFromDouble(this.TimeStamp));

      // An empty command list writes no CommandList element; loading then simply finds none.
      if (this.CommandList.Count > 0)
      {
        IXStorage commandListStorage = st.AddElement("CommandList");
        foreach (LowLevelProtocolCommand command in this.CommandList)
        {
          IXStorage commandStorage = commandListStorage.AddElement("Command");
          command.SaveToXml(commandStorage);
        }
      }
    }

    protected virtual void LoadFromXmlCore(IXStorage st)
    {
      this.Name = st.GetAttributeValue("Name", this.Name);
      this.Owner = st.GetAttributeValue("Owner", this.Owner);

      this.TaskType = PropertyConverter.GetEnumFromString<LowLevelProtocolTaskType>(st.GetAttributeValue("TaskType", string.Empty), this.TaskType);
      this.Accuracy = PropertyConverter.GetEnumFromString<LowLevelProtocolTaskAccuracy>(st.GetAttributeValue("Accuracy", string.Empty), this.Accuracy);
      this.Binding = PropertyConverter.GetEnumFromString<LowLevelProtocolTaskBinding>(st.GetAttributeValue("Binding", string.Empty), this.Binding);

      this.TimeStamp = st.GetAttributeValue("TimeStamp", this.TimeStamp);

      foreach (IXStorage commandListStorage in st.GetElements("CommandList"))
      {
        if (commandListStorage != null)
        {
          foreach (IXStorage commandStorage in commandListStorage.GetElements("Command"))
          {
            LowLevelProtocolCommand command = null;

            string type = commandStorage.GetAttributeValue("Type", string.Empty);
            // Each command's Type attribute holds its short class name, written by
            // LowLevelProtocolCommand.SaveToXmlCore, and is joined to this task's namespace to
            // form the full type name. With a null assembly name, Activator searches the executing
            // assembly; a type it cannot find throws, and LoadFromXml catches and logs that.
            ObjectHandle handle = Activator.CreateInstance(null, this.GetType().Namespace + "." + type);
            if (handle != null)
            {
              command = handle.Unwrap() as LowLevelProtocolCommand;

              // The command's own LoadFromXml then reads its attributes and nested elements from
              // this node.
              commandStorage.LoadElementData(command);
              this.CommandList.Add(command);
            }
          }
        }
      }
    }

  }

  /// <summary>
  /// A task that also owns ordered child tasks, which may themselves be lists, forming a tree; its
  /// own CommandList still applies and comes first when commands are gathered.
  /// </summary>
  public class LowLevelProtocolTaskList : LowLevelProtocolTask
  {
    private List<LowLevelProtocolTask> tasks = new List<LowLevelProtocolTask>();

    public LowLevelProtocolTaskList()
      : this(string.Empty, string.Empty)
    {

    }

    public LowLevelProtocolTaskList(string listName, string owner)
      : base(listName, owner)
    {
    }


    public List<LowLevelProtocolTask> Tasks
    {
      get
      {
        return this.tasks;
      }
    }

    public override void Reset()
    {
      base.Reset();

      // Children are cleared after the base clears the name, attributes and own commands, so
      // loading into an existing list does not append to old children.
      this.Tasks.Clear();
    }

    /// <summary>
    /// The new task takes this list's Owner and is appended after the existing children; commands
    /// keep their argument order, and a null params array leaves the task empty.
    /// </summary>
    public LowLevelProtocolTask CreateNewTask(string taskName, LowLevelProtocolTaskType taskType, LowLevelProtocolTaskAccuracy taskAccuracy, LowLevelProtocolTaskBinding taskBinding, params LowLevelProtocolCommand[] taskCommands)
    {
      LowLevelProtocolTask task = new LowLevelProtocolTask();

      if (task != null)
      {
        task.Name = taskName;
        task.Owner = this.Owner;
        task.TaskType = taskType;
        task.Accuracy = taskAccuracy;
        task.Binding = taskBinding;
        this.Tasks.Add(task);

        if (taskCommands != null)
        {
          for (int commandIndex = 0; commandIndex < taskCommands.Length; commandIndex++)
          {
            task.CommandList.Add(taskCommands[commandIndex]);
          }
        }
      }

      return task;
    }

    public LowLevelProtocolTask GetTask(string taskName)
    {
      LowLevelProtocolTask taskFound = null;

      foreach (LowLevelProtocolTask task in this.Tasks)
      {
        // Searches direct children only and returns the first whose name matches, ignoring case,
        // or null when none does.
        if (string.Equals(taskName, task.Name, StringComparison.OrdinalIgnoreCase))
        {
          taskFound = task;
          break;
        }
      }

      return taskFound;
    }

    /// <summary>
    /// Only non-list tasks are matched by type, so a nested list is never returned itself, and
    /// without recursive its children are skipped. Example: children [A(StartAction),
    /// L{B(StartAction)}] searched for StartAction give [A] non-recursively and [A, B] recursively.
    /// </summary>
    public LowLevelProtocolTaskList GetTasks(LowLevelProtocolTaskType taskType, bool recursive)
    {
      // The result is a new list with empty name and owner holding the same task objects, so
      // changes made through it change this tree.
      LowLevelProtocolTaskList tasksWithType = new LowLevelProtocolTaskList();
      foreach (LowLevelProtocolTask task in this.Tasks)
      {
        LowLevelProtocolTaskList list = task as LowLevelProtocolTaskList;
        if (list != null)
        {
          if (recursive)
          {
            tasksWithType.Tasks.AddRange(list.GetTasks(taskType, recursive).Tasks);
          }
        }
        else if (task.TaskType == taskType)
        {
          tasksWithType.Tasks.Add(task);
        }
      }

      return tasksWithType;
    }

    public void RemoveTasks(LowLevelProtocolTaskType taskType, bool recursive)
    {
      // Walks backwards so that removing an entry does not shift the entries still to be visited.
      for (int iTask = this.Tasks.Count - 1; iTask >= 0; iTask--)
      {
        LowLevelProtocolTask task = this.Tasks[iTask];

        // Unlike GetTasks, a nested list whose own TaskType matches is removed together with all
        // its children.
        if (task.TaskType == taskType)
        {
          this.Tasks.Remove(task);
        }
        else
        {
          LowLevelProtocolTaskList list = task as LowLevelProtocolTaskList;
          if (list != null)
          {
            if (recursive)
            {
              list.RemoveTasks(taskType, recursive);
            }
          }
        }
      }
    }

    /// <summary>
    /// Flattens in tree order: this list's own commands first, then each child's. Without
    /// recursive, plain child tasks still contribute but nested lists, time-series lists included,
    /// contribute nothing. With recursive, each nested list's override decides what it returns.
    /// </summary>
    public override List<LowLevelProtocolCommand> GetCommands(bool recursive)
    {
      List<LowLevelProtocolCommand> commands = new List<LowLevelProtocolCommand>();

      commands.AddRange(this.CommandList);
      foreach (LowLevelProtocolTask task in this.Tasks)
      {
        LowLevelProtocolTaskList list = task as LowLevelProtocolTaskList;
        if (list != null)
        {
          if (recursive)
          {
            commands.AddRange(list.GetCommands(recursive));
          }
        }
        else
        {
          commands.AddRange(task.GetCommands(recursive));
        }
      }

      return commands;
    }

    protected override void SaveToXmlCore(IXStorage st)
    {
      // The base writes the attributes and CommandList first; each child then becomes a Task
      // element filled by that child's own SaveToXml.
      base.SaveToXmlCore(st);

      foreach (LowLevelProtocolTask task in this.Tasks)
      {
        IXStorage taskStorage = st.AddElement("Task");
        task.SaveToXml(taskStorage);
      }
    }

    protected override void LoadFromXmlCore(IXStorage st)
    {
      base.LoadFromXmlCore(st);

      this.Tasks.Clear();
      IXStorage[] taskStorages = st.GetElements("Task");

      foreach (IXStorage taskStorage in taskStorages)
      {
        // The type is taken from the saved structure: a TimeSeriesData element marks a time-series
        // list, nested Task elements mark a task list, anything else is a plain task.
        LowLevelProtocolTask task;
        if (taskStorage.GetElements("TimeSeriesData").Length > 0)
        {
          task = new LowLevelProtocolTimeSeriesTaskList();
        }
        else if (taskStorage.GetElements("Task").Length > 0)
        {
          task = new LowLevelProtocolTaskList();
        }
        else
        {
          task = new LowLevelProtocolTask();
        }
        taskStorage.LoadElementData(task);
        this.Tasks.Add(task);
      }
    }

  }

  /// <summary>
  /// LowLevelProtocolTasksDescription Element
  /// </summary>
  public class LowLevelProtocolTasksDescription : IXPersistable
  {
    public LowLevelProtocolTaskList TaskList { get; set; }

    void IXPersistable.LoadFromXml(IXStorage st)
    {
    }

    /// <summary>
    /// Existing child nodes are removed first, so saving into the same storage twice replaces the
    /// earlier TaskList instead of adding a second; with no TaskList the node is left empty.
    /// </summary>
    void IXPersistable.SaveToXml(IXStorage st)
    {
      st.RemoveNodes();

      if (this.TaskList != null)
      {
        st.SaveAddElementData("TaskList", this.TaskList);
      }
    }

  }

  /// <summary>
  /// A task list whose commands run as one repeated block described by TimeSeriesData.
  /// </summary>
  public class LowLevelProtocolTimeSeriesTaskList : LowLevelProtocolTaskList
  {
    private TimeSeriesData timeSeriesData = new TimeSeriesData();

    public LowLevelProtocolTimeSeriesTaskList()
      : this(string.Empty, string.Empty)
    {
    }

    public LowLevelProtocolTimeSeriesTaskList(string listName, string owner) : base(listName, owner)
    {
    }

    public TimeSeriesData TimeSeriesData
    {
      get
      {
        return this.timeSeriesData;
      }

      set
      {
        this.timeSeriesData = value;
      }
    }

    public override void Reset()
    {
      base.Reset();
      // Replaces the settings object instead of resetting it, so a TimeSeriesData instance taken
      // earlier from the property no longer belongs to this list.
      this.TimeSeriesData = new TimeSeriesData();
    }

    /// <summary>
    /// Returns at most one command. When the series is not activated, the list yields nothing, so
    /// none of its child commands appear in the caller's flattened list.
    /// </summary>
    public override List<LowLevelProtocolCommand> GetCommands(bool recursive)
    {
      List<LowLevelProtocolCommand> commands = new List<LowLevelProtocolCommand>();

      if (this.TimeSeriesData.IsActivated)
      {
        LowLevelProtocolTimeSeriesSequence timeSeries = new LowLevelProtocolTimeSeriesSequence(this.Owner, this.Name);
        // Endless takes priority. Otherwise a positive Cycles selects repetition, and zero or
        // negative Cycles falls back to a fixed duration. Example: Cycles 5 gives Repetition with
        // LoopCount 5; Cycles 0 with DurationInSeconds 60 gives Duration 60.
        if (this.TimeSeriesData.IsLongAsPossible)
        {
          timeSeries.TimeSeriesMode = LowLevelProtocolTimeSeriesSequence.TimeSeriesDurationMode.Endless;
        }
        else
        {
          if (this.TimeSeriesData.Cycles > 0)
          {
            timeSeries.TimeSeriesMode = LowLevelProtocolTimeSeriesSequence.TimeSeriesDurationMode.Repetition;
            timeSeries.LoopCount = this.TimeSeriesData.Cycles;
          }
          else
          {
            timeSeries.TimeSeriesMode = LowLevelProtocolTimeSeriesSequence.TimeSeriesDurationMode.Duration;
            timeSeries.DurationInSeconds = this.TimeSeriesData.DurationInSeconds;
          }
        }
        // As fast as possible is expressed as an interval of 0 seconds between repetitions.
        if (this.TimeSeriesData.IsFastAsPossible)
        {
          timeSeries.IntervalTimeInSeconds = 0;
        }
        else
        {
          timeSeries.IntervalTimeInSeconds = this.TimeSeriesData.IntervalInSeconds;
        }

        // Always gathers recursively, whatever the caller passed, so every nested command ends up
        // inside the repeated block.
        timeSeries.Commands.AddRange(base.GetCommands(true));

        commands.Add(timeSeries);
      }

      return commands;
    }

    protected override void SaveToXmlCore(IXStorage st)
    {
      base.SaveToXmlCore(st);

      // The settings go in a TimeSeriesData child element after the inherited attributes, commands
      // and tasks.
      st.SaveAddElementData("TimeSeriesData", this.TimeSeriesData);
    }

    protected override void LoadFromXmlCore(IXStorage st)
    {
      base.LoadFromXmlCore(st);

      st.LoadElementData("TimeSeriesData", this.TimeSeriesData);

    }

  }
}
