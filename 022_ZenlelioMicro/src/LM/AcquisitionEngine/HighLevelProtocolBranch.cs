/*
 * Protocol node that holds a condition, a user description and two alternative protocol contents:
 * one for when the condition is true, one for when it is false. It evaluates nothing itself. It
 * only carries the parts, passes Compress down to both contents and saves them as a nested XML
 * tree. Every part may be null and is then skipped by both Compress and saving.
 */
namespace Zenlelio.Micro.LM.AcquisitionEngine
{
    using Zenlelio.Micro.AcquisitionEngine;

    /// <summary>
    /// Conditional branch, used to make the execution flow case specific for each acquisition.
    /// </summary>
    public class HighLevelProtocolBranch : HighLevelProtocolBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="HighLevelProtocolBranch"/> class.
        /// </summary>
        /// <param name="context">Experiment context</param>
        /// <param name="condition">Condition on which to branch</param>
        /// <param name="description">User description</param>
        /// <param name="conditionIsTrueContent">Protocol when the condition is TRUE</param>
        /// <param name="conditionIsFalseContent">Protocol is the condition is FALSE</param>
        public HighLevelProtocolBranch(ExperimentContext context, HighLevelProtocolCondition condition, string description, HighLevelProtocolBase conditionIsTrueContent, HighLevelProtocolBase conditionIsFalseContent)
            : base(context)
        {
            // No argument is checked; a null condition or content is stored as given.
            this.Condition = condition;
            this.Description = description;
            this.ConditionIsTrueContent = conditionIsTrueContent;
            this.ConditionIsFalseContent = conditionIsFalseContent;
        }

        /// <summary>
        /// Gets the condition.
        /// </summary>
        /// <value>The condition.</value>
        public HighLevelProtocolCondition Condition { get; private set; }

        /// <summary>
        /// Gets the condition is true content.
        /// </summary>
        /// <value>The condition is true content.</value>
        public HighLevelProtocolBase ConditionIsTrueContent { get; private set; }

        /// <summary>
        /// Gets the condition is false content.
        /// </summary>
        /// <value>The condition is false content.</value>
        public HighLevelProtocolBase ConditionIsFalseContent { get; private set; }

        /// <summary>
        /// Gets the description.
        /// </summary>
        /// <value>The description.</value>
        public string Description { get; private set; }

        #region HighLevelProtocolBase

        /// <summary>
        /// Name of the command
        /// </summary>
        /// <returns>Name of the command</returns>
        public override string GetName()
        {
            // Used as the element name when this branch is itself the content of another branch.
            return "Branch";
        }


        /// <summary>
        /// Optimization to get rid of useless data
        /// </summary>
        public override void Compress()
        {
            // Only the contents are compressed, since conditions have no Compress method. Nested
            // branches recurse through this same call.
            if (this.ConditionIsTrueContent != null)
            {
                this.ConditionIsTrueContent.Compress();
            }

            if (this.ConditionIsFalseContent != null)
            {
                this.ConditionIsFalseContent.Compress();
            }
        }

        /// <summary>
        /// Name of the class is returned if no name has been specified in the class
        /// </summary>
        /// <returns>The name.</returns>
        public override string ToString()
        {
            // A null description gives "HighLevelProtocolBranch ()", since concatenating null adds
            // nothing.
            return "HighLevelProtocolBranch (" + this.Description + ")";
        }

        /// <summary>
        /// Save command as configuration file
        /// </summary>
        /// <param name="st">storage pointer</param>
        protected override void SaveToXmlCore(IXStorage st)
        {
            st.RemoveNodes();

            st.SetAttributeValue("Description", this.Description);

            if (this.Condition != null)
            {
                // Each part sits in a wrapper element (Condition, IsTrue or IsFalse) that holds an
                // element named by the part's GetName. For example, IsTrue holds an AcquireImage
                // element for an image command.
                st.AddElement("Condition").SaveAddElementData(this.Condition.GetName(), this.Condition);
            }

            if (this.ConditionIsTrueContent != null)
            {
                // A content may be another Branch, so saving nests one wrapper pair per level.
                st.AddElement("IsTrue").SaveAddElementData(this.ConditionIsTrueContent.GetName(), this.ConditionIsTrueContent);
            }

            if (this.ConditionIsFalseContent != null)
            {
                st.AddElement("IsFalse").SaveAddElementData(this.ConditionIsFalseContent.GetName(), this.ConditionIsFalseContent);
            }
        }

        #endregion // HighLevelProtocolBase
    }
}
