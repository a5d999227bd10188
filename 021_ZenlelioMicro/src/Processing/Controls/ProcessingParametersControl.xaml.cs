/*
 * Shows or hides the advanced-mode toggle of the ToolWindow that contains this control. The toggle
 * is visible when the hosted function content carries the advanced-mode attribute, or when at
 * least one AdvancedContent element inside this control is currently counted. While loaded, the
 * control listens for the routed AdvancedContentAdded event and counts each element that raises
 * it. It watches each counted element's Unloaded event to decrement the count. Every change ends
 * in UpdateAdvancedModeVisibility, which does nothing until a ToolWindow ancestor can be found.
 */
using Zenlelio.Micro.Controls;
using System.Windows;
using System.Windows.Automation.Peers;

using Zenlelio.Micro.CoreControls;
using Zenlelio.Micro.Utilities.UIAutomation;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Processing.Controls
{
	[SupportsAdvancedMode(false)]
	public partial class ProcessingParametersControl : ExtendedUserControl
	{
		#region Fields (4) 

		/// <summary>
		/// The same delegate instance is passed to AddHandler on load and to RemoveHandler on
		/// unload.
		/// </summary>
		private readonly RoutedEventHandler onAdvancedContentAdded;

		/// <summary>
		/// Cached ancestor, cleared on unload so that loading into another window searches again.
		/// </summary>
		private ToolWindow parentToolWindow;

		/// <summary>
		/// Number of AdvancedContent elements counted and not yet unloaded; any value above zero
		/// keeps the toggle visible.
		/// </summary>
		private int advancedContentChildrenCount;
		/// <summary>
		/// Result of the attribute check for the current functionProperties content, refreshed only
		/// when that content changes.
		/// </summary>
		private bool hasSupportsAdvancedModeAttribute;
		#endregion Fields 

		#region Constructors (1) 

		public ProcessingParametersControl()
		{
			InitializeComponent();

			// delegate for OnAdvancedContentAdded
			onAdvancedContentAdded = OnAdvancedContentAdded;

			Loaded += OnLoaded;
			Unloaded += OnUnloaded;

			functionProperties.ContentChanged += OnFunctionPropertiesContentChanged;
		}

		#endregion Constructors 

		#region Properties (1) 

		/// <summary>
		/// The ToolWindow that contains this processing control.
		/// </summary>
		private ToolWindow ParentToolWindow
		{
			// A null result is not cached, so the ancestor search repeats on every call until a
			// ToolWindow is found.
			get { return parentToolWindow ?? (parentToolWindow = ExtendedVisualTreeHelper.FindAncestor(this, typeof (ToolWindow)) as ToolWindow); }
		}

		#endregion Properties 

		#region Protected Methods

		protected override AutomationPeer OnCreateAutomationPeer()
		{
			// To apply the customizations...
			return new CustomAutomationPeer(this) { LocalizedClassName = "processing parameters" };
		}

		#endregion Protected Methods

		#region Private Methods

		private void OnLoaded(object sender, System.EventArgs e)
		{
			// attach event handler to get notified if advanced mode related element tree changes are made...
			AddHandler(AdvancedContent.AdvancedContentAddedEvent, onAdvancedContentAdded);
			// Recomputed on each load, so the current ToolWindow receives the state gathered so
			// far.
			UpdateAdvancedModeVisibility();
		}

		private void OnUnloaded(object sender, System.EventArgs e)
		{
			parentToolWindow = null;
			RemoveHandler(AdvancedContent.AdvancedContentAddedEvent, onAdvancedContentAdded);
		}

		private void OnAdvancedContentAdded(object sender, RoutedEventArgs e)
		{
			// Marking the event handled below keeps an enclosing ProcessingParametersControl from
			// counting the same element twice.
			if (e.Handled)
			{
				return;
			}

			var advancedContent = (AdvancedContent)e.OriginalSource;
			// The decrement for this element happens only through this Unloaded subscription.
			advancedContent.Unloaded += OnAdvancedContentRemoved;

			advancedContentChildrenCount++;

			UpdateAdvancedModeVisibility();

			e.Handled = true;
		}

		private void OnAdvancedContentRemoved(object sender, RoutedEventArgs e)
		{
			var advancedContent = (AdvancedContent)e.OriginalSource;

			advancedContentChildrenCount--;

			// Unsubscribing pairs each increment with exactly one decrement.
			advancedContent.Unloaded -= OnAdvancedContentRemoved;

			UpdateAdvancedModeVisibility();
		}

		private void OnFunctionPropertiesContentChanged(object sender, System.EventArgs e)
		{
			hasSupportsAdvancedModeAttribute = SupportsAdvancedModeAttribute.SupportsAdvancedMode(functionProperties.ContentSource);

			UpdateAdvancedModeVisibility();
		}

		private void UpdateAdvancedModeVisibility()
		{
			var toolWindow = ParentToolWindow;
			if (toolWindow != null)
			{
				// Example: with no attribute and two counted elements the toggle is Visible; once
				// both unload, the count is 0 and the toggle is Collapsed.
				var state = hasSupportsAdvancedModeAttribute || advancedContentChildrenCount > 0;
				toolWindow.AdvancedModeVisibility = state ? Visibility.Visible : Visibility.Collapsed;
			}
		}
		#endregion Private Methods
	}
}
