/*
 * Defines the actions a time series can switch to, each with a localized display name and an XML
 * form. The base routes IXPersistable through protected virtual methods that persist nothing. Only
 * actions with state, here the specific-block jump, write elements; the previous and next block
 * jumps carry none.
 */
using System;

namespace Zenlelio.Micro.Acquisition
{
    /// <summary>
    /// Base class for time series switch action implementations.
    /// </summary>
    public abstract class TimeSeriesSwitchAction : BindableObject, IXPersistable, ICloneable
    {
        private string displayName;

        /// <summary>
        /// Gets or sets the display name of the action.
        /// </summary>
        /// <value>The name of the display.</value>
        public string DisplayName
        {
            get
            {
                return displayName;
            }
            // Only subclasses set the name, and no change notification is raised for it.
            protected set
            {
                displayName = value;
            }
        }

        /// <summary>
        /// The base returns null; each concrete action overrides Clone to return a new instance of
        /// its own type.
        /// </summary>
        public virtual object Clone()
        {
            return null;
        }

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

    public class TimeSeriesJumpToSpecificBlockAction : TimeSeriesSwitchAction
    {
        /// <summary>
        /// Starts at 1, the same value that LoadFromXmlCore passes as the default for BlockIndex.
        /// </summary>
        private int blockIndex = 1;

        public TimeSeriesJumpToSpecificBlockAction()
        {
            DisplayName = Localizer.Instance.GetString("TimeSeriesControl_JumpToSpecificBlockAction",
                                                       "Jump to block #");
        }

        public int BlockIndex
        {
            get
            {
                return blockIndex;
            }
            set
            {
                if (blockIndex != value)
                {
                    blockIndex = value;
                    OnRoutedPropertyChanged("BlockIndex", this);
                }
            }
        }

        public override object Clone()
        {
            // The object initializer goes through the BlockIndex setter, which raises no
            // notification when the value equals the new instance's starting value of 1.
            var clone = new TimeSeriesJumpToSpecificBlockAction { BlockIndex = blockIndex };

            return clone;
        }

        protected override void LoadFromXmlCore(IXStorage st)
        {
            // Loading goes through the property, so a changed index is reported through
            // OnRoutedPropertyChanged.
            BlockIndex = st.GetElementValue("BlockIndex", 1);
        }

        protected override void SaveToXmlCore(IXStorage st)
        {
            st.AddElementValue("BlockIndex", blockIndex);
        }
    }

    public class TimeSeriesJumpToPreviousBlockAction : TimeSeriesSwitchAction
    {
        public TimeSeriesJumpToPreviousBlockAction()
        {
            DisplayName = Localizer.Instance.GetString("TimeSeriesControl_JumpToPreviousBlockAction",
                                                       "Jump to previous block");
        }

        /// <summary>
        /// The action has no state beyond the display name the constructor sets, so a new instance
        /// is a full copy.
        /// </summary>
        public override object Clone()
        {
            TimeSeriesJumpToPreviousBlockAction clone = new TimeSeriesJumpToPreviousBlockAction();

            return clone;
        }

        /// <summary>
        /// Nothing is stored for this action, so both XML overrides are empty.
        /// </summary>
        protected override void LoadFromXmlCore(IXStorage st)
        {
        }

        protected override void SaveToXmlCore(IXStorage st)
        {
        }
    }

    public class TimeSeriesJumpToNextBlockAction : TimeSeriesSwitchAction
    {
        public TimeSeriesJumpToNextBlockAction()
        {
            DisplayName = Localizer.Instance.GetString("TimeSeriesControl_JumpToNextBlockAction",
                                                       "Jump to next block");
        }

        /// <summary>
        /// Like the previous-block action, it holds no state of its own, so a new instance is
        /// enough.
        /// </summary>
        public override object Clone()
        {
            TimeSeriesJumpToNextBlockAction clone = new TimeSeriesJumpToNextBlockAction();

            return clone;
        }

        protected override void LoadFromXmlCore(IXStorage st)
        {
        }

        protected override void SaveToXmlCore(IXStorage st)
        {
        }
    }
}
