/*
 * Names the experiment block that a class loads and saves, and the context in which the class
 * stands for that block: the client's general model, or the acquisition engine of the service
 * (Hardware and Acquisition), and further contexts of single editors. When an experiment is read,
 * the class registered for the element's name in the current context is created (see
 * AcquisitionBlockHelper); the setup attributes derive from this one and share its contexts.
 */
using System;

namespace Zenlelio.Micro.Reflection
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = false)]
    public class ExperimentBlockAttribute : Attribute
    {
        [Flags]
        public enum ContextMode
        {
            None = 0,
            General = 1,
            Acquisition = 2,
            Begin = 4,
            Grid = 8,
            AcquisitionModeEditor = 16,
            All = General | Acquisition | Begin | Grid | AcquisitionModeEditor
        }

        public ExperimentBlockAttribute()
        {
            this.Context = ContextMode.General;
        }

        public ExperimentBlockAttribute(string name)
            : this(name, ContextMode.General)
        {
        }

        public ExperimentBlockAttribute(string name, ContextMode context)
        {
            this.Name = name;
            this.Context = context;
        }

        /// <summary>
        /// Name of the element the block is stored under.
        /// </summary>
        public string Name { get; set; }

        public ContextMode Context { get; set; }

        /// <summary>
        /// True when the attribute stands for the given context.
        /// </summary>
        public bool IsValidFor(ContextMode context)
        {
            return (this.Context & context) != ContextMode.None;
        }
    }
}
