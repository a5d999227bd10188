/*
 * Shows groups of view options as a horizontal strip of columns, and saves or restores which
 * options are checked as a text string. When group controls are added to Items, OnItemsChanged
 * moves each item's content into a new column of the inner StackPanel. It binds that column's
 * visibility to the item's check state and the group's advanced mode, then reapplies the stored
 * status string. OnApplyTemplate puts that StackPanel inside the template's ScrollViewer.
 * StatusString reads the current state from the live controls, but its setter only stores text,
 * which ApplySatusString applies on the next Add; ViewOptionsItemControlVisibilityConverter
 * computes each column's visibility.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

using Zenlelio.Micro.Controls;
using Zenlelio.Micro.UI;
using Zenlelio.Micro.UI.Configuration;

namespace Zenlelio.Micro.CoreControls
{
	/// <summary>
	/// ViewOptionsAreaControl.xaml 的交互逻辑
	/// </summary>
	public partial class ViewOptionsAreaControl : ItemsControl
	{
		public ViewOptionsAreaControl()
			: base()
		{
			InitializeComponent();

			// The panel comes from the field initializer, so it exists before any template is
			// applied and OnItemsChanged can fill it before it is shown.
			viewOptionsPanel.Margin = new Thickness(5.0, 14.0, 5.0, 4.0);
			viewOptionsPanel.Orientation = Orientation.Horizontal;
		}

		#region Properties

		/// <summary>
		/// Holds one horizontal child panel per added group; it appears on screen only after
		/// OnApplyTemplate makes it the ScrollViewer's content.
		/// </summary>
		private StackPanel viewOptionsPanel = new StackPanel();

		internal StackPanel ViewOptionsPanel
		{
			get { return this.viewOptionsPanel; }
			set { this.viewOptionsPanel = value; }
		}

		/// <summary>
		/// The positions of the items, as text; the area only stores it and hands it on (two-way).
		/// </summary>
		public static readonly DependencyProperty ItemPositionsProperty =
			DependencyProperty.Register("ItemPositions", typeof(string), typeof(ViewOptionsAreaControl),
				new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

		public string ItemPositions
		{
			get { return (string)GetValue(ItemPositionsProperty); }
			set { SetValue(ItemPositionsProperty, value); }
		}

		/// <summary>
		/// The object whose view options the area shows; it becomes the DataContext.
		/// </summary>
		public static readonly DependencyProperty DataContextHookProperty =
			DependencyProperty.Register("DataContextHook", typeof(object), typeof(ViewOptionsAreaControl),
				new PropertyMetadata(null, (d, e) => ((ViewOptionsAreaControl)d).DataContext = e.NewValue));

		public object DataContextHook
		{
			get { return GetValue(DataContextHookProperty); }
			set { SetValue(DataContextHookProperty, value); }
		}

		#endregion

		/// <summary>
		/// The getter builds the text from the live controls. For example, group A in advanced mode
		/// with item x checked and y not gives "A=True{x=True;y=False;}". A group with no items
		/// gives just "A=True", and the next group's text follows directly.
		/// </summary>
		public string StatusString
		{
			get
			{

				string value = "";

				foreach (ViewOptionsGroupControl groupControl in this.Items)
				{
					// The key is the bound UIViewOptionsGroup's Key when there is one, otherwise
					// the Header; ApplySatusString matches groups by the same rule.
					string groupKey = null;
					UIViewOptionsGroup grp = groupControl.DataContext as UIViewOptionsGroup;
					if (grp != null)
						groupKey = grp.Key;
					else
						groupKey = groupControl.Header;

					// ShowAdvancedMode is read as an attached property of each group control and
					// unboxed, so it must hold a bool.
					bool showAdanced = (bool)groupControl.GetValue(AdvancedContainer.ShowAdvancedModeProperty);
					value += groupKey + "=" + showAdanced;
					if (groupControl.Items.Count > 0)
					{
						value += "{";
						foreach (ViewOptionsItemControl itemControl in groupControl.Items)
						{
							string itemKey = null;
							UIViewOptionsItem itm = itemControl.DataContext as UIViewOptionsItem;
							if (itm != null)
								itemKey = itm.Key;
							else
								itemKey = (string)itemControl.Header;

							value += itemKey + "=" + itemControl.IsChecked + ";";
						}
						value += "}";
					}
				}

				return value;
			}
			// Setting changes no control; the text is kept and applied by ApplySatusString the
			// next time groups are added.
			set
			{
				statusString = value;
			}
		}

		/// <summary>
		/// Never cleared, so the same text is applied again on every later Add.
		/// </summary>
		string statusString;

		private void ApplySatusString()
		{
			string s = statusString;
			// Each pass removes one group's text from the front of s, until s is empty or a group
			// with items has no '{' left.
			while (!string.IsNullOrEmpty(s))
			{
				int sIndex = s.IndexOf('{');
				int eIndex = s.IndexOf('}');
				// A group without items is written as "Key=advanced" with no braces; it is skipped
				// like a group with no item text.
				int aIndex = s.IndexOf('=');
				// Example: for "A=TrueB=False{x=True;}" the flag True ends at index 6, before the
				// '{' at 11, so it is skipped and s becomes "B=False{x=True;}". There the flag
				// ends exactly at the '{', so that group is parsed together with its items.
				if (aIndex >= 0)
				{
					string rest = s.Substring(aIndex + 1);
					int flagLength = rest.StartsWith(bool.TrueString, StringComparison.Ordinal) ? bool.TrueString.Length
						: rest.StartsWith(bool.FalseString, StringComparison.Ordinal) ? bool.FalseString.Length : -1;
					if (flagLength >= 0 && (sIndex < 0 || aIndex + 1 + flagLength < sIndex))
					{
						s = rest.Substring(flagLength);
						continue;
					}
				}
				if (sIndex < 0)
					break;
				string groupKey = s.Substring(0, sIndex);

				string[] args = groupKey.Split('=');
				if (args.Length < 2 || string.IsNullOrEmpty(args[0]) || string.IsNullOrEmpty(args[1]))
				{
					s = s.Substring(eIndex + 1);
					continue;
				}
				groupKey = args[0];
				bool showAdvanced = Utilities.ObjectToConverters.ObjectToBoolean(args[1], false);

				string items = s.Substring(sIndex + 1, eIndex - sIndex - 1);
				s = s.Substring(eIndex + 1);

				// A group with empty braces is consumed without touching any control.
				if (string.IsNullOrEmpty(groupKey) || string.IsNullOrEmpty(items))
					continue;

				ViewOptionsGroupControl groupControl = null;
				for (int i = 0; i < this.Items.Count; i++)
				{
					ViewOptionsGroupControl gc = this.Items[i] as ViewOptionsGroupControl;
					if (gc != null)
					{
						string key = null;
						UIViewOptionsGroup grp = gc.DataContext as UIViewOptionsGroup;
						if (grp != null)
							key = grp.Key;
						else
							key = gc.Header;

						// Keys are compared ignoring case, and the first matching group wins; text
						// for a group that has no matching control is dropped.
						if (string.Compare(key, groupKey, true) == 0)
						{
							groupControl = gc;
							break;
						}
					}
				}

				if (groupControl != null)
				{
					groupControl.SetValue(AdvancedContainer.ShowAdvancedModeProperty, showAdvanced);

					// Find the Item Key
					string[] itms = items.Split(';');

					// Splitting "x=True;y=False;" on ';' leaves a trailing empty entry, which the
					// length check below skips.
					foreach (string itm in itms)
					{
						string[] itmKeys = itm.Split('=');

						if (itmKeys.Length < 2 || string.IsNullOrEmpty(itmKeys[0]) || string.IsNullOrEmpty(itmKeys[1]))
							continue;
						string itemKey = itmKeys[0];
						bool isChecked = Utilities.ObjectToConverters.ObjectToBoolean(itmKeys[1], true);

						foreach (ViewOptionsItemControl ic in groupControl.Items)
						{
							string key = null;
							UIViewOptionsItem ui = ic.DataContext as UIViewOptionsItem;
							if (ui != null)
								key = ui.Key;
							else
								key = (string)ic.Header;

							// Only the first item whose key matches, ignoring case, is set;
							// unknown item keys change nothing.
							if (string.Compare(key, itemKey, true) == 0)
							{
								ic.IsChecked = isChecked;
								break;
							}
						}

					}

				}

			}
		}

		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();

			// If the template has no ScrollViewer named viewOptionsScrollViewer, the panel is
			// never displayed.
			System.Windows.Controls.ScrollViewer viewOptionsScrollViewer = this.GetTemplateChild("viewOptionsScrollViewer") as System.Windows.Controls.ScrollViewer;
			if (viewOptionsScrollViewer == null)
				return;

			viewOptionsScrollViewer.Content = ViewOptionsPanel;
		}

		protected override void OnItemsChanged(System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
		{
			base.OnItemsChanged(e);

			StackPanel viewOptionsPanel = ViewOptionsPanel;
			if (viewOptionsPanel == null)
				return;

			// Only additions are handled; removing or replacing items leaves the columns already
			// built in the panel as they are.
			if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add)
			{
				// Every new item is cast to ViewOptionsGroupControl.
				foreach (ViewOptionsGroupControl groupControl in e.NewItems)
				{
					if (groupControl != null)
					{
						StackPanel group = new StackPanel();
						group.Orientation = Orientation.Horizontal;

						// A 1-unit-wide divider is placed before every group except the first one
						// in the panel.
						if (viewOptionsPanel.Children.Count > 0)
						{
							Border groupBorder = new Border();
							groupBorder.Width = 1;
							groupBorder.Margin = new Thickness(0.0, -5.0, 5.0, 0.0);
							// TryFindResource returns null when the key is not found, which leaves
							// the divider without a background.
							groupBorder.Background = this.TryFindResource("B17") as Brush;
							group.Children.Add(groupBorder);
						}


						for (int i = 0; i < groupControl.Items.Count; i++)
						{
							ViewOptionsItemControl itemControl = groupControl.Items[i] as ViewOptionsItemControl;
							if (itemControl != null)
							{
								AdvancedContainer container = new AdvancedContainer();
								if (container != null)
								{
									container.Height = 225;

									// An item whose Content is not a UIElement gets no column.
									UIElement itemChild = itemControl.Content as UIElement;
									if (itemChild != null)
									{
										Grid grid = new Grid();

										StackPanel sp = new StackPanel();
										sp.Margin = new Thickness(5.0, 0.0, 0.0 + 11.0, 0.0);
										TextBlock header = new TextBlock();
										header.Text = groupControl.Header + " | " + itemControl.Header;
										header.Foreground = this.TryFindResource("B05") as Brush;
										sp.Children.Add(header);

										// From the second item on, a vertical line and a short
										// horizontal line are drawn with negative margins. This
										// lets them reach into the 11-unit gap left by the
										// previous column's right margin.
										if (i > 0)
										{
											Border b = new Border();
											b.HorizontalAlignment = HorizontalAlignment.Left;
											b.Width = 1;
											b.Margin = new Thickness(0.0 - 11.0, 0.0, 0.0, 0.0);
											b.Background = this.TryFindResource("B17") as Brush;
											grid.Children.Add(b);
										}

										if (i > 0)
										{
											Border b = new Border();
											b.VerticalAlignment = VerticalAlignment.Top;
											b.HorizontalAlignment = HorizontalAlignment.Left;
											b.Height = 1;
											b.Width = 11 + 9;
											b.Margin = new Thickness(0.0 - 11.0 - 9.0, 0.0 - 11.0, 0.0, 0.0);
											b.Background = this.TryFindResource("B17") as Brush;
											grid.Children.Add(b);
										}

										// The element is detached from the item control before it
										// becomes the container's content, because a WPF element
										// can have only one logical parent.
										itemControl.Content = null;
										container.Content = itemChild;
										grid.Children.Add(container);

										Border border = new Border();
										border.Height = 1;
										border.Background = this.TryFindResource("B17") as Brush;
										border.Margin = new Thickness(0.0 - 5.0, 10.0, 0.0 - 0.0, 10.0);
										sp.Children.Add(border);

										sp.Children.Add(grid);
										group.Children.Add(sp);

										Binding vBind = new Binding();
										vBind.Path = new PropertyPath("IsChecked");
										vBind.Source = itemControl;

										Binding gModeBind = new Binding();
										gModeBind.Path = new PropertyPath(AdvancedContainer.ShowAdvancedModeProperty);
										gModeBind.Source = groupControl;

										// With parameter false the column follows IsChecked only.
										// With parameter true (advanced items), a checked item
										// still stays collapsed while the group's ShowAdvancedMode
										// is false.
										MultiBinding multiBinding = new MultiBinding();
										multiBinding.Converter = new ViewOptionsItemControlVisibilityConverter();
										multiBinding.ConverterParameter = false;
										UIViewOptionsItem itemSource = itemControl.DataContext as UIViewOptionsItem;
										if (itemSource != null && itemSource.IsAdvancedContent)
										{
											Binding itemModeBind = new Binding();
											itemModeBind.Path = new PropertyPath(AdvancedContainer.ShowAdvancedModeProperty);
											itemModeBind.Source = groupControl;

											// Advanced items are also disabled while their group
											// is not in advanced mode.
											BindingOperations.SetBinding(itemControl, ViewOptionsItemControl.IsEnabledProperty, itemModeBind);
											multiBinding.ConverterParameter = true;
										}
										if (itemSource != null && itemSource.IsCollapsed)
										{
											// Collapsed items start unchecked, which hides their
											// column through the binding below, though
											// ApplySatusString may check them again afterwards.
											itemControl.IsChecked = false;
										}

										multiBinding.Bindings.Add(vBind);
										multiBinding.Bindings.Add(gModeBind);

										BindingOperations.SetBinding(sp, ViewOptionsItemControl.VisibilityProperty, multiBinding);
									}
								}
							}
						}

						viewOptionsPanel.Children.Add(group);

						// The group's column follows the group control's own Visibility and takes
						// its ShowAdvancedMode value.
						Binding groupVisibilityBind = new Binding();
						groupVisibilityBind.Path = new PropertyPath("Visibility");
						groupVisibilityBind.Source = groupControl;
						BindingOperations.SetBinding(group, StackPanel.VisibilityProperty, groupVisibilityBind);

						Binding groupModeBind = new Binding();
						groupModeBind.Path = new PropertyPath(AdvancedContainer.ShowAdvancedModeProperty);
						groupModeBind.Source = groupControl;
						BindingOperations.SetBinding(group, AdvancedContainer.ShowAdvancedModeProperty, groupModeBind);
					}
				}

				// Runs after all new groups are built, so the stored status can reach their
				// controls.
				ApplySatusString();

			}
		}
	}
	public class ViewOptionsItemControlVisibilityConverter : IMultiValueConverter
	{
		public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
		{

			Visibility ret = Visibility.Collapsed;

			// Returns null instead of a Visibility unless it gets exactly two non-null bools.
			if (values == null || values.Length != 2 || values[0] == null || values[1] == null
				|| !typeof(bool).IsAssignableFrom(values[0].GetType())
				|| !typeof(bool).IsAssignableFrom(values[1].GetType()))
				return null;

			if ((bool)values[0] == true)
			{
				ret = Visibility.Visible;
			}
			else
			{
				ret = Visibility.Collapsed;
			}

			// The parameter is unboxed, so it must be a bool; the multi-binding above always sets
			// one.
			if ((bool)parameter == true
				&& (bool)values[1] == false
				&& ret == Visibility.Visible)
			{
				ret = Visibility.Collapsed;
			}

			return ret;
		}

		/// <summary>
		/// The binding is one-way only; ConvertBack supplies no values.
		/// </summary>
		public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
		{
			return null;
		}
	}
	public class BoolToSelectionModeConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// The value is unboxed directly, so it must be a bool; true maps to Multiple and false
			// to Single.
			bool m = (bool)value;

			if (m == true)
				return SelectionMode.Multiple;
			else
				return SelectionMode.Single;
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// Passes the value back unchanged.
			return value;
		}
	}

}
