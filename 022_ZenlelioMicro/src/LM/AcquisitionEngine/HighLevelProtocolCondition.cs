/*
 * Base for the conditions a branch tests. It stores nothing and names itself "Condition". Loading
 * and saving both throw NotSupportedException unless a subclass overrides them, as
 * HighLevelProtocolBooleanOperator does for saving.
 */
namespace Zenlelio.Micro.LM.AcquisitionEngine
{
    using System;

    /// <summary>
    /// Base class for all conditions
    /// </summary>
    public abstract class HighLevelProtocolCondition : IXPersistable
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="HighLevelProtocolCondition"/> class.
        /// </summary>
        protected HighLevelProtocolCondition()
        {
        }

        /// <summary>
        /// Retrieve the name of the concrete <code>HighLevelProtocolCondition</code>
        /// </summary>
        /// <returns>Name of the condition</returns>
        public virtual string GetName()
        {
            return "Condition";
        }

        /// <summary>
        /// Populates this object from an xml element; not supported.
        /// </summary>
        /// <param name="st">The IXStorage instance.</param>
        public virtual void LoadFromXml(IXStorage st)
        {
            throw new NotSupportedException();
        }
        
        /// <summary>
        /// Write this object out as Xml; not supported.
        /// </summary>
        /// <param name="st">The IXStorage instance.</param>
        public virtual void SaveToXml(IXStorage st)
        {
            // A condition without its own override fails here rather than writing an empty
            // element.
            throw new NotSupportedException();
        }
    }
}
