namespace Zenlelio.Micro.Controls
{
	using System;
	using System.Windows;

	/// <summary>
	/// Interaction logic for ZisChannelDisplayControl.xaml
	/// </summary>
	public partial class ZisChannelDisplayControl : System.Windows.Controls.ItemsControl, System.ComponentModel.INotifyPropertyChanged
	{
		#region Dp Definition

		/// <summary>
		/// IsToggleButtonChecked defaults to true.
		/// </summary>
		public static readonly DependencyProperty IsToggleButtonCheckedProperty = DependencyProperty.Register("IsToggleButtonChecked",
																											 typeof(bool),
																											 typeof(ZisChannelDisplayControl),
																											 new UIPropertyMetadata(true));

		
		/// <summary>
		/// DependencyProperty for <see cref="ToggleButtonContent"/> property
		/// </summary>
		public static readonly DependencyProperty ToggleButtonContentProperty = DependencyProperty.Register("ToggleButtonContent",
																											typeof(object),
																											typeof(ZisChannelDisplayControl),
																											new UIPropertyMetadata());

		/// <summary>
		/// Thickness for the outer border of the control
		/// </summary>
		public static readonly DependencyProperty ControlBorderThicknessProperty = DependencyProperty.Register("ControlBorderThickness",
																												typeof(Thickness),
																												typeof(ZisChannelDisplayControl),
																												new UIPropertyMetadata(new Thickness(0)));

		public static readonly DependencyProperty MultiSelectProperty = DependencyProperty.Register("MultiSelect",
																												typeof(bool),
																												typeof(ZisChannelDisplayControl),
																												new UIPropertyMetadata(false));

		public static readonly DependencyProperty ToggleButtonWidthProperty = DependencyProperty.Register("ToggleButtonWidth",
																												typeof(Double),
																												typeof(ZisChannelDisplayControl),
																												new UIPropertyMetadata());
		#endregion

		public ZisChannelDisplayControl()
		{
			InitializeComponent();
			// Runs after every layout pass of any element, so this handler must stay cheap and
			// must not trigger more layout changes.
			LayoutUpdated += new EventHandler(ZisChannelDisplayControl_LayoutUpdated);
		}

		#region Event Handler

		/// <summary>
		/// Update corner radius for each item
		/// </summary>
		private void ZisChannelDisplayControl_LayoutUpdated(Object a_Sender, EventArgs a_EventArgs)
		{
			// Only the last generated container is marked as the last item. Items without a
			// realized container are skipped.
			for (Int32 i = 0; i < Items.Count; ++i)
			{
				DependencyObject listItem = ItemContainerGenerator.ContainerFromItem(Items[i]);
				if (listItem != null)
				{
					if (i >= Items.Count - 1)
					{
						SetItemCornerRadius(listItem, true);
					}
					else
					{
						SetItemCornerRadius(listItem, false);
					}
				}
			}
		}

		/// <summary>
		/// Check if two CornerRadius structures are the same by comparing all members
		/// </summary>
		private Boolean CheckCornerRadius(CornerRadius value1, CornerRadius value2)
		{
			if (value1.TopLeft != value2.TopLeft)
				return (false);

			if (value1.TopRight != value2.TopRight)
				return (false);

			if (value1.BottomLeft != value2.BottomLeft)
				return (false);

			if (value1.BottomRight != value2.BottomRight)
				return (false);

			return (true);
		}

		/// <summary>
		/// Set round corners if required
		/// </summary>
		private void SetCornerRadiusRound(System.Windows.Controls.Border e, Boolean bValue)
		{
			// Rounds only the right-hand corners, by 4, when bValue is set.
			if (e != null)
			{
				CornerRadius value;

				if (bValue == true)
				{
					value = new CornerRadius(0, 4, 4, 0);
				}
				else
				{
					value = new CornerRadius(0, 0, 0, 0);
				}

				// Assigns only when the value differs, so no new layout pass is triggered from
				// inside the LayoutUpdated handler.
				if (CheckCornerRadius(value, e.CornerRadius) == false)
				{
					e.CornerRadius = value;
				}
			}
		}

		
		/// <param name="a_ListItem">Current item</param>
		/// <param name="a_IsLastItem">Last item of the list</param>
		private void SetItemCornerRadius(DependencyObject a_ListItem, Boolean a_IsLastItem)
		{
		}
		#endregion
		#region Helper

		/// <summary>
		/// The setters below raise PropertyChanged in addition to the dependency property
		/// notification. Changes made through SetValue or bindings bypass this.
		/// </summary>
		private void PropertyHasChanged(String a_PropertyName)
		{
			if (PropertyChanged != null)
				PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(a_PropertyName));
		}
		#endregion

		#region Properties

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Returns whether the ToggleButton of the control is checked or not.
		/// </summary>
		public Boolean IsToggleButtonChecked
		{
			get	{ return (Boolean)GetValue(ZisChannelDisplayControl.IsToggleButtonCheckedProperty); }
			set	
			{ 
				SetValue(ZisChannelDisplayControl.IsToggleButtonCheckedProperty, value);
				PropertyHasChanged("IsToggleButtonChecked");
			}
		}

		/// <summary>
		/// Returns the content of the toggle button
		/// </summary>
		public Object ToggleButtonContent
		{
			get { return GetValue(ZisChannelDisplayControl.ToggleButtonContentProperty); }
			set
			{ 
				SetValue(ZisChannelDisplayControl.ToggleButtonContentProperty, value);
				PropertyHasChanged("ToggleButtonContent");
			}
		}

		/// <summary>
		/// Returns the border thickness of the control
		/// </summary>
		public Thickness ControlBorderThickness
		{
			get { return (Thickness)GetValue(ZisChannelDisplayControl.ControlBorderThicknessProperty); }
			set
			{
				SetValue(ZisChannelDisplayControl.ControlBorderThicknessProperty, value);
				PropertyHasChanged("ControlBorderThickness");
			}
		}

		/// <summary>
		/// Returns whether the display control has multi select set
		/// </summary>
		public Boolean MultiSelect
		{
			get { return (Boolean)GetValue(ZisChannelDisplayControl.MultiSelectProperty); }
			set
			{
				SetValue(ZisChannelDisplayControl.MultiSelectProperty, value);
				PropertyHasChanged("MultiSelect");
			}
		}

		/// <summary>
		/// Returns the width of the toggle button holder
		/// </summary>
		public Double ToggleButtonWidth
		{
			get { return (Double)GetValue(ZisChannelDisplayControl.ToggleButtonWidthProperty); }
			set
			{
				SetValue(ZisChannelDisplayControl.ToggleButtonWidthProperty, value);
				PropertyHasChanged("ToggleButtonWidth");
			}
		}

		#endregion
	}
}
