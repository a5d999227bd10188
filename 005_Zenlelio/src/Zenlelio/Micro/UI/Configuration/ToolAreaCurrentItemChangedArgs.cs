using System;

namespace Zenlelio.Micro.UI.Configuration
{
    /// <summary>
    /// Tells which tab of a tool area was current before a change and which one is now; either may
    /// be null.
    /// </summary>
    public class ToolAreaCurrentItemChangedArgs : EventArgs
    {
        public ToolAreaCurrentItemChangedArgs(UIToolAreaTabItem oldItem, UIToolAreaTabItem newItem)
        {
            this.OldItem = oldItem;
            this.NewItem = newItem;
        }

        /// <summary>
        /// Gets the tab that was current before.
        /// </summary>
        public UIToolAreaTabItem OldItem { get; private set; }

        /// <summary>
        /// Gets the tab that is current now.
        /// </summary>
        public UIToolAreaTabItem NewItem { get; private set; }
    }
}
