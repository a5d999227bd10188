/*
 * Serves as the base of the timeline editor's phase actions. It holds a display name that
 * subclasses set, and routes IXPersistable through protected virtual methods that persist nothing
 * here, leaving each action to write its own elements.
 */
using System;

namespace Zenlelio.Micro.Acquisition
{
    /// <summary>
    /// Base class for phase actions in time line editor
    /// </summary>
    public class TimelineEditorAction : BindableObject, IXPersistable, ICloneable
    {
        private string displayName;

        #region DisplayName

        /// <summary>
        /// Gets or sets the name of the display for the current phase action instance
        /// </summary>
        /// <value>The name of the display.</value>
        public string DisplayName
        {
            get
            {
                return displayName;
            }
            protected set
            {
                displayName = value;
            }
        }

        #endregion DisplayName

        #region Cloneable

        public virtual object Clone()
        {
            // The protected setter is reachable from inside the class, so the copy carries the
            // source's display name. Subclasses override Clone to copy their own fields.
            return new TimelineEditorAction{DisplayName = DisplayName};
        }
        #endregion Cloneable
        #region IXPersistable implementation

        void IXPersistable.LoadFromXml(IXStorage st)
        {
            LoadFromXmlCore(st);
        }

        void IXPersistable.SaveToXml(IXStorage st)
        {
            SaveToXmlCore(st);
        }

        #endregion

        protected virtual void LoadFromXmlCore(IXStorage st)
        {
        }

        protected virtual void SaveToXmlCore(IXStorage st)
        {
        }
    }
}
