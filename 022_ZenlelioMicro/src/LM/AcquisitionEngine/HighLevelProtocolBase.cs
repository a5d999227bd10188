/*
 * Common base for protocol commands and branches. It holds the experiment context, resolves the
 * protocol description through the context's acquisition block, and turns the public XML calls
 * into overridable core methods. Saving writes nothing unless a subclass adds content. Loading
 * throws NotSupportedException, since none of the classes here override LoadFromXmlCore.
 */
namespace Zenlelio.Micro.LM.AcquisitionEngine
{
    using System;
    using Zenlelio.Micro.AcquisitionEngine;

    /// <summary>
    /// Base class of all commands and conditions
    /// </summary>
    public abstract class HighLevelProtocolBase : IXPersistable
    {
        /// <summary>
        /// Cache for ProtocolDescription; it stays null until a lookup succeeds.
        /// </summary>
        private HighLevelProtocolDescription protocolDescription;

        /// <summary>
        /// Name of the concrete command or condition
        /// </summary>
        /// <returns>Name of the command or condition</returns>
        public abstract string GetName();

        /// <summary>
        /// Initializes a new instance of the <see cref="HighLevelProtocolBase"/> class.
        /// </summary>
        /// <param name="context">Experiment context</param>
        protected HighLevelProtocolBase(ExperimentContext context)
        {
            // Set here, before any derived constructor body runs, so derived constructors can
            // already use ProtocolDescription.
            this.Context = context;
        }

        /// <summary>
        /// Gets access to all data referenced by the protocol.
        /// </summary>
        public HighLevelProtocolDescription ProtocolDescription
        {
            get
            {
                // If the context's block is not an AcquisitionBlockData, or its context holds no
                // description, nothing is cached. The lookup then repeats on the next access and
                // returns null again.
                if (this.protocolDescription == null)
                {
                    var block = this.Context.ExperimentBlock as AcquisitionBlockData;
                    if (block != null)
                    {
                        this.protocolDescription = block.ProtocolDescription();
                    }
                }

                return this.protocolDescription;
            }
        }

        /// <summary>
        /// Gets the experiment context
        /// </summary>
        /// <value>Instance of the experiment context</value>
        public ExperimentContext Context { get; private set; }

        /// <summary>
        /// Optimization to get rid of useless data
        /// </summary>
        public virtual void Compress()
        {
        }

        /// <summary>
        /// Name of the class is returned if no name has been specified in the class
        /// </summary>
        /// <returns>The name.</returns>
        public override string ToString()
        {
            // Each subclass here overrides this with its own fixed text.
            return "HighLevelProtocolBase";
        }

        #region IXPersistable

        /// <summary>
        /// Loads all properties from XML
        /// </summary>
        /// <param name="st">The IXStorage instance.</param>
        public void LoadFromXml(IXStorage st)
        {
            // LoadFromXml and SaveToXml are non-virtual, so subclasses change behaviour only
            // through the Core methods.
            this.LoadFromXmlCore(st);
        }

        /// <summary>
        /// Saves all properties in XMl
        /// </summary>
        /// <param name="st">The IXStorage instance.</param>
        public void SaveToXml(IXStorage st)
        {
            this.SaveToXmlCore(st);
        }

        /// <summary>
        /// Loads all properties from XML inside the class; loading is not supported.
        /// </summary>
        /// <param name="st">The IXStorage instance.</param>
        protected virtual void LoadFromXmlCore(IXStorage st)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Saves all properties to XML inside the class
        /// </summary>
        /// <param name="st">IXStorage used for storing all data</param>
        protected virtual void SaveToXmlCore(IXStorage st)
        {
        }

        #endregion IXPersistable
    }
}
