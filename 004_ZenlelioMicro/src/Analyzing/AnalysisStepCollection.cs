/*
 * Holds analysis steps keyed by Name, answers whether certain named steps are present and active,
 * and copies, clones, loads and saves the whole list. Its change count is only the sum of its
 * steps' counts, so adding or removing steps is not counted here.
 */
using System;
using Zenlelio.Micro.Analyzing.Parameters;

namespace Zenlelio.Micro.Analyzing
{
    /// <summary>
    /// Represents a collection of AnalysisStep elements.
    /// </summary>
    public class AnalysisStepCollection : ObservableKeyedCollection<string,AnalysisStep>, IXPersistable, ICloneable
    {
        public AnalysisStepCollection()
        {
        }

        #region IModification implementation

        /// <summary>
        /// Gets the modification counter.
        /// </summary>
        /// <value>
        /// The modification count.
        /// </value>
        public int ModificationCount
        {
            get 
            {
                // With no counter of its own, the result depends only on the steps present at the
                // moment.
                int nCount = 0;
                foreach (var item in this)
                    nCount += item.ModificationCount;
                return nCount; 
            }
        }
        #endregion


        /// <summary>
        /// Returns <c>true</c> if element exist in collection and this element 
        /// is interactive; <c>false</c> otherwise.
        /// </summary>
        public bool ExistInteractiveStep
        {
            get
            {
                // True as soon as any step is interactive, whatever its name.
                foreach (AnalysisStep s in this)
                {
                    if (s.IsInteractive)
                        return true;
                }
                return false;
            }
        }

        public bool ExistAutomaticSegmentationStep
        {
            get
            {
                foreach (AnalysisStep s in this)
                {
                    // Matches on the exact, case-sensitive step name together with the MustExecute
                    // flag.
                    if (s.Name == "Segmentation" && s.MustExecute)
                        return true;
                }
                return false;
            }
        }

        public bool ExistInteractiveSegmentationStep
        {
            get
            {
                foreach (AnalysisStep s in this)
                {
                    // Checks IsInteractive rather than MustExecute; through the step setters an
                    // interactive step also executes.
                    if (s.Name == "Interactive" && s.IsInteractive)
                        return true;
                }
                return false;
            }
        }

        public bool ExistConditionStep
        {
            get
            {
                foreach (AnalysisStep s in this)
                {
                    if (s.Name == "Condition" && s.MustExecute)
                        return true;
                }
                return false;
            }
        }

        protected override string GetKeyForItem(AnalysisStep item)
        {
            return item.Name;
        }

        public void Copy(AnalysisStepCollection src)
        {
            // Clears first, then adds a clone of each source step so that no instance is shared.
            this.Clear();
            foreach (AnalysisStep item in src)
            {
                AnalysisStep itemnew = item.Clone() as AnalysisStep;
                this.Add(itemnew);
            }
        }

        public virtual object Clone()
        {
            AnalysisStepCollection xlist = new AnalysisStepCollection();
            xlist.Copy(this);
            return xlist;
        }    

        public void LoadFromXml( IXStorage st)
        {
            // Existing steps are dropped; only child elements named AnalysisStep are read, each
            // into a new step.
            this.Clear();
            IXStorage[] xels = st.GetElements("AnalysisStep");
            for (int i = 0; i < xels.Length; i++)
            {
                AnalysisStep item = new AnalysisStep();
                item.LoadFromXml(xels[i]);
                this.Add(item);
            }
        }

        public void SaveToXml(IXStorage st)
        {
            st.RemoveNodes();   // Completely remove all children elements of the current XML element represented by st parameter.
            // Each step is written under AnalysisStep, the element name LoadFromXml reads.
            foreach (AnalysisStep item in this)
            {
                st.SaveAddElementData("AnalysisStep", item);
            }
        }

    }
}
