/*
 * Base class for pages in the options dialog. Subclasses override Initialize and Uninitialize,
 * which are empty here, and report edits through OnOptionPropertyChanged. That method marks the
 * page dirty before raising the property change.
 */
using Zenlelio.Micro.Application;
using Zenlelio.Micro.Properties;

namespace Zenlelio.Micro.ViewModels
{	
	/// <summary>
	/// Options page.
	/// </summary>
	public class OptionsPageViewModel : BindableObject
	{
		/// <summary>
		/// Starts false; the shown code sets it to true only in OnOptionPropertyChanged, and
		/// clearing it is left to callers through the Dirty setter.
		/// </summary>
		private bool dirty = false;

		/// <summary>
		/// Determines if the options page has been changed (dirty = changed by user).
        /// </summary>
        /// <value>
        /// <c>true</c> if dirty; otherwise, <c>false</c>.
        /// </value>
        public bool Dirty
		{
			get { return dirty; }
			set { dirty = value; }
		}

		/// <summary>
		/// Uninitializes the view model.  Called when another tab of the option dialog is selected, or when closed
		/// </summary>
		/// <param name="apply"></param>
		public virtual void Uninitialize(bool apply)
		{
		}

		/// <summary>
        /// Initializes the Options Page.  Called when first opened or sometimes when selected.
        /// </summary>
        /// <param name="isDirectlyOpened">
        /// True if opened through a command, showing only ONE option page.  When false, it is opened as one of many
        /// tabs in the Option Dialog.
        /// </param>
        public virtual void Initialize(bool isDirectlyOpened)
		{
		}

		/// <summary>
        /// Called when the option data has changed and the dialog is set to 'dirty'.
        /// </summary>
        /// <param name="propertyName"></param>
        protected void OnOptionPropertyChanged(string propertyName)
		{
			// Set before raising the event so handlers that read Dirty already see true.
			dirty = true;
			OnPropertyChanged(propertyName);
		}
	}
}
