/*
 * Forms the base of the conditions that start a timeline phase. It holds a public, notifying
 * DisplayName and EngineVariable. IXPersistable is routed through protected virtual methods that
 * store nothing here, so each subclass writes its own settings, and neither base property is
 * persisted by this class.
 */
using System;

namespace Zenlelio.Micro.Acquisition
{
    public class TimeLineEditorPhaseMode : BindableObject, IXPersistable, ICloneable
    {
        private string displayName;
        private string engineVariable;

        #region DisplayName

        /// <summary>
        /// Gets or sets the name of the display.
        /// </summary>
        /// <value>The name of the display.</value>
        public string DisplayName
        {
            get
            {
                return displayName;
            }
            set
            {
                displayName = value;
                OnRoutedPropertyChanged("DisplayName", this);
            }
        }

        #endregion DisplayName

        #region EngineVariable

        /// <summary>
        /// Gets or sets the engine variable.
        /// </summary>
        /// <value>The engine variable.</value>
        public string EngineVariable
        {
            get
            {
                return engineVariable;
            }
            // Every assignment is reported, changed or not, unlike the subclass setters that check
            // for a change first.
            set
            {
                engineVariable = value;
                OnRoutedPropertyChanged("EngineVariable", this);
            }
        }

        #endregion EngineVariable
  
        #region Cloneable 

        public virtual object Clone()
        {
            // The base copy carries DisplayName and EngineVariable. Subclasses override Clone to
            // copy their own fields, and only the delay mode also copies DisplayName.
            var retVal = new TimeLineEditorPhaseMode();
            retVal.displayName = displayName;
            retVal.engineVariable = engineVariable;
            return retVal;
        }
        #endregion Cloneable
        #region IXPersistable Member

        void IXPersistable.LoadFromXml(IXStorage st)
        {
            LoadFromXmlCore(st);
        }

        void IXPersistable.SaveToXml(IXStorage st)
        {
            SaveToXmlCore(st);
        }

        #endregion IXPersistable Member  

        protected virtual void LoadFromXmlCore(IXStorage st)
        {
        }
  
        protected virtual void SaveToXmlCore(IXStorage st)
        {
        }
    }
}
