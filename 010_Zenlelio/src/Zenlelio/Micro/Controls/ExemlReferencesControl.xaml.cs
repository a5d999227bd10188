/*
 * Code-behind for the references editor. It follows the same editor and grid pattern as the other
 * Exeml controls. In addition, when editing ends it makes the read-only list choose its item
 * templates again, so the hyperlink or plain-text display matches each reference's current Href.
 */
using System.Windows;
using Zenlelio.Micro.CoreControls;
using Zenlelio.Micro.ViewModels;

namespace Zenlelio.Micro.Controls
{
    /// <summary>
    /// Provides UI for <see cref="ExemlReferences"/> collection.
    /// </summary>
    public partial class ExemlReferencesControl : ExemlControl
    {
        /// <summary>
        /// Initializes a new instance of <see cref="ExemlReferencesControl"/>.
        /// </summary>
        public ExemlReferencesControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Returns the editor that will receive the focus when the control enters edit mode.
        /// </summary>
        protected override FrameworkElement Editor
        {
            get { return editor; }
        }
        
        /// <summary>
        /// Leaves the edit mode.
        /// </summary>
        protected override void LeaveEditMode()
        {
            LeaveEditMode(referencesGrid);
        }
        
        /// <summary>
        /// Called when the editing state changes; refreshes the read-only templates after editing.
        /// </summary>
        protected override void OnIsEditingChanged()
        {
            base.OnIsEditingChanged();
            if (IsEditing == false)
            {
                // Setting the selector to null and then back makes referencesReadOnly re-run
                // template selection for every item. Assigning the same instance alone would not
                // count as a property change.
                var same = referencesReadOnly.ItemTemplateSelector;
                referencesReadOnly.ItemTemplateSelector = null;
                referencesReadOnly.ItemTemplateSelector = same;
            }
        }
    }
}
