/*
 * The data of the "ExecuteExperiment" request: which experiment controller and which experiment
 * it addresses, and what to do (start an experiment, update it or its processing graph, stop,
 * abort, pause, interrupt or resume it, or jump to a block). While the experiment runs, the
 * controller keeps the running command and changes its CommandMode, and the loops of the
 * acquisition read it there. The experiment itself travels as XML and is loaded by the receiver
 * as the type it asks for (GetExperiment).
 *
 * The command modes carry the names of the client's commands and the names under which the
 * controller keeps them for the running experiment; both name the same mode (e.g. Pause and
 * PauseExperiment). A start arrives as Initialize (Start), an abort is a stop, an interrupt is a
 * pause, and an update of the processing graph is the plain Update.
 */
using System;
using Zenlelio.Micro.Acquisition;

namespace Zenlelio.Micro.Devices
{
    public class ExperimentCommand : IXPersistable
    {
        public enum CommandModeType
        {
            NoCommand = 0,
            Start = 1,
            Stop = 2,
            Pause = 3,
            Resume = 4,
            JumpToBlock = 5,
            Update = 6,
            UpdateExperiment = 7,
            Fractionate = 8
        }

        public enum InterruptionModeType
        {
            Stop,
            Abort,
            Pause,
            Interrupt,
            Resume
        }

        private HardwareExperiment experiment;
        private IXStorage experimentStorage;

        public ExperimentCommand()
            : this(null, null, CommandModeType.NoCommand)
        {
        }

        private ExperimentCommand(string controllerId, string experimentId, CommandModeType commandMode)
        {
            this.ControllerId = controllerId ?? string.Empty;
            this.ExperimentId = experimentId ?? string.Empty;
            this.CommandMode = commandMode;
        }

        /// <summary>
        /// Starts the given experiment on the controller; the command gets a new experiment id.
        /// </summary>
        public ExperimentCommand(string controllerId, HardwareExperiment experiment)
            : this(controllerId, Guid.NewGuid().ToString(), CommandModeType.Start)
        {
            this.experiment = experiment;
        }

        /// <summary>
        /// Replaces the running experiment with the given id by the updated one.
        /// </summary>
        public ExperimentCommand(string controllerId, string experimentId, HardwareExperiment updatedExperiment)
            : this(controllerId, experimentId, CommandModeType.UpdateExperiment)
        {
            this.experiment = updatedExperiment;
        }

        /// <summary>
        /// Stops, aborts, pauses, interrupts or resumes the experiment with the given id (all
        /// running experiments of the controller for an empty id).
        /// </summary>
        public ExperimentCommand(string controllerId, string experimentId, InterruptionModeType interruptionMode)
            : this(controllerId, experimentId, CommandModeType.NoCommand)
        {
            switch (interruptionMode)
            {
                case InterruptionModeType.Stop:
                    this.CommandMode = CommandModeType.Stop;
                    break;
                case InterruptionModeType.Abort:
                    this.CommandMode = CommandModeType.Stop;
                    break;
                case InterruptionModeType.Pause:
                case InterruptionModeType.Interrupt:
                    this.CommandMode = CommandModeType.Pause;
                    break;
                case InterruptionModeType.Resume:
                    this.CommandMode = CommandModeType.Resume;
                    break;
            }
        }

        /// <summary>
        /// Jumps the running experiment with the given id to the block with the given number.
        /// </summary>
        public ExperimentCommand(string controllerId, string experimentId, int blockIndex)
            : this(controllerId, experimentId, CommandModeType.JumpToBlock)
        {
            this.BlockIndex = blockIndex;
        }

        /// <summary>
        /// Replaces the processing graph of the running experiment with the given id.
        /// </summary>
        public ExperimentCommand(string controllerId, string experimentId, IXPersistable processingGraph)
            : this(controllerId, experimentId, CommandModeType.Update)
        {
            if (processingGraph != null)
            {
                XStorage st = new XStorage("ProcessingGraph");
                processingGraph.SaveToXml(st);
                this.ProcessingGraphStorage = st;
            }
        }

        public string ControllerId { get; set; }

        public string ExperimentId { get; set; }

        public CommandModeType CommandMode { get; set; }

        /// <summary>
        /// Number of the block to jump to (as in the experiment's BlockExecutionOrder).
        /// </summary>
        public int BlockIndex { get; set; }

        /// <summary>
        /// The stored processing graph of an UpdateProcessingGraph command.
        /// </summary>
        public IXStorage ProcessingGraphStorage { get; private set; }

        /// <summary>
        /// Returns the experiment as <typeparamref name="T"/>: an experiment of that type is
        /// returned as it is, any other is loaded into a new T from its XML, which is kept.
        /// Null when the command carries no experiment.
        /// </summary>
        public T GetExperiment<T>() where T : HardwareExperiment, new()
        {
            if (this.experiment is T)
            {
                return (T)this.experiment;
            }

            IXStorage st = this.experimentStorage;
            if ((st == null) && (this.experiment != null))
            {
                st = new XStorage("Experiment", new UserState());
                this.experiment.SaveToXml(st);
            }

            if (st == null)
            {
                return null;
            }

            T result = new T();
            result.LoadFromXml(st);
            this.experiment = result;
            this.experimentStorage = null;
            return result;
        }

        public void LoadFromXml(IXStorage st)
        {
            this.ControllerId = st.GetAttributeValue("ControllerId", string.Empty);
            this.ExperimentId = st.GetAttributeValue("ExperimentId", string.Empty);
            CommandModeType mode;
            this.CommandMode = Enum.TryParse(st.GetAttributeValue("CommandMode", string.Empty), out mode) ? mode : CommandModeType.NoCommand;
            this.BlockIndex = st.GetAttributeValue("BlockIndex", 0);
            this.experiment = null;
            this.experimentStorage = st.GetElement("Experiment");
            this.ProcessingGraphStorage = st.GetElement("ProcessingGraph");
        }

        public void SaveToXml(IXStorage st)
        {
            st.SetAttributeValue("ControllerId", this.ControllerId ?? string.Empty);
            st.SetAttributeValue("ExperimentId", this.ExperimentId ?? string.Empty);
            st.SetAttributeValue("CommandMode", this.CommandMode.ToString());
            st.SetAttributeValue("BlockIndex", this.BlockIndex);
            if (this.experiment != null)
            {
                st.SaveElementData("Experiment", this.experiment);
            }
            else if (this.experimentStorage != null)
            {
                st.AddElement(this.experimentStorage.Clone());
            }

            if (this.ProcessingGraphStorage != null)
            {
                st.AddElement(this.ProcessingGraphStorage.Clone());
            }
        }
    }
}
