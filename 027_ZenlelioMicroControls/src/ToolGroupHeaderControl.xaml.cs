/*
 * Shows a header whose text comes from the Text dependency property (default
 * "ToolGroupHeaderControl") and whose HeaderVisibility defaults to Visible, above a stack panel of
 * child elements. The constructor runs InitializeComponent first and then captures the panel's
 * Children collection. Callers can then add items through Children and reach the header text block
 * directly through TextBlock.
 */
using System.Windows;
using System.Windows.Controls;
using Zenlelio.Micro.App;
using Zenlelio.Micro.UI.Configuration;
using System.Windows.Media.Animation;
using Zenlelio.Micro.Utilities;
using Zenlelio.Micro.Controls;

namespace Zenlelio.Micro.Controls
{
	/// <summary>
	/// Interaktionslogik für ToolGroupHeaderControl.xaml
	/// </summary>
	public partial class ToolGroupHeaderControl : ContentControl
	{
		private UIElementCollection children;

		public TextBlock TextBlock
		{
			get { return headerTextBlock; }
		}

		public UIElementCollection Children
		{
			get
			{
				return children;
			}

			set
			{
				children = value;
			}
		}

		public string Text
		{
			get { return (string)GetValue(TextProperty); }
			set { SetValue(TextProperty, value); }
		}

		public System.Windows.Visibility HeaderVisibility
		{
			get { return (System.Windows.Visibility)GetValue(HeaderVisibilityProperty); }
			set { SetValue(HeaderVisibilityProperty, value); }
		}

		public static readonly DependencyProperty TextProperty = DependencyProperty.Register(
			"Text",
			typeof(string),
			typeof(ToolGroupHeaderControl),
			new UIPropertyMetadata(
				"ToolGroupHeaderControl"));

		public static readonly DependencyProperty HeaderVisibilityProperty = DependencyProperty.Register(
			"HeaderVisibility",
			typeof(System.Windows.Visibility),
			typeof(ToolGroupHeaderControl),
			new UIPropertyMetadata(
				Visibility.Visible));

		public ToolGroupHeaderControl()
		{
			InitializeComponent();

			// This must follow InitializeComponent, which creates itemsStackPanel; the Children
			// setter later replaces only this reference and leaves the panel's own collection as
			// it is.
			children = itemsStackPanel.Children;
		}
	} // end class ToolGroupHeaderControl
} // end namespace Zenlelio.Micro.Controls
