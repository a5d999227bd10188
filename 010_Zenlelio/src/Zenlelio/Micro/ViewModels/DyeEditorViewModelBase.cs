/*
 * Gives dye editor view models a single IsEditing switch that chooses between a read-only view and
 * an editing view. Both visibility properties are computed from it, so exactly one of them is
 * Visible at any time. A change of IsEditing raises notifications for all three properties
 * together. GetCurrentWindow locates the dye editor window for derived classes.
 */
using System.Windows;
using CyriTix.ViewModels;
using Zenlelio.Micro.Windows;
using Zenlelio.Micro.Application;

namespace Zenlelio.Micro.ViewModels
{
    /// <summary>
    /// Provides a simple mechanism to switch between a read-only view of the information and a context-aware view.
    /// </summary>
    public class DyeEditorViewModelBase : LightweightViewModelBase
    {
        /// <summary>
        /// Internal, so only code in the same assembly can derive from this class or create it.
        /// </summary>
        internal DyeEditorViewModelBase()
        {
        }

        private bool isEditing;

        /// <summary>
        /// When <c>True</c>, the context-aware view is shown. Wen <c>False</c> the read-only view is shown.
        /// </summary>
        public virtual bool IsEditing
        {
            get { return this.isEditing; }
            set
            {
                // Assigning the current value raises no notifications.
                if (value != this.isEditing)
                {
                    this.isEditing = value;
                    this.OnIsEditingChanged();
                }
            }
        }

        /// <summary>
        /// Gets the visibility.
        /// </summary>
        public Visibility ReadOnlyViewVisibility
        {
            get
            {
                if (this.IsEditing)
                {
                    return Visibility.Collapsed;
                }
                else
                {
                    return Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// Gets the visibility.
        /// </summary>
        public Visibility EditorVisibility
        {
            get
            {
                if (this.IsEditing)
                {
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Triggers property changed notifications.
        /// </summary>
        protected virtual void OnIsEditingChanged()
        {
            // The two visibility properties have no setters, so these calls are their only
            // notifications. An override that skips the base call leaves bound views showing the
            // previous view.
            this.OnPropertyChanged("IsEditing");
            this.OnPropertyChanged("ReadOnlyViewVisibility");
            this.OnPropertyChanged("EditorVisibility");
        }

        /// <summary>
        /// Gets current dye editor window. Will not work from deep down.
        /// </summary>
        /// <returns></returns>
        protected virtual DyeEditorWindow GetCurrentWindow()
        {
            // Starts with the main window if it is a dye editor window. The first window holding
            // keyboard focus replaces it when that window is a dye editor; if it is some other
            // window, the search stops and the main-window result stands.
            DyeEditorWindow postponedResult = System.Windows.Application.Current.MainWindow as DyeEditorWindow;
            // make independent of MainWindow which might not have focus
            foreach (Window current in System.Windows.Application.Current.Windows)
            {
                if (current.IsKeyboardFocusWithin)
                {
                    var dew = current as DyeEditorWindow;
                    if (dew == null)
                    {
                        break;
                    }

                    postponedResult = dew;
                    break;
                }
            }
            // Only when neither the main window nor the focused window gave a result does it ask
            // WindowManager for the window registered as "DyeEditorWindow"; that can still be
            // null.
            return postponedResult ?? WindowManager.GetWindow("DyeEditorWindow") as DyeEditorWindow;
        }
    }
}
