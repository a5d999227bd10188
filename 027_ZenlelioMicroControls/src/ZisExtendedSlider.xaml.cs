/*
 * Combines a slider, a spin box named text and a label into one control. Value, range, step sizes,
 * format and caption are dependency properties that are forwarded to those parts. Most change
 * callbacks go through StyleChanged into UpdateStyle, which pushes the new value into slider and
 * text while lockChange stops the slider's ValueChanged handler from writing back. When TickValues
 * has entries, the slider runs over indices 0 to Count-1 and Value is looked up from those ticks
 * or matched to them. FormattedValue is a text mirror of Value kept in step both ways, and
 * lockValueChange breaks the loop.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Controls
{
	/// <summary>
	/// Interaction logic for ZisExtendedSlider.xaml
	/// </summary>
	public partial class ZisExtendedSlider : UserControl
	{
		#region dependency properties

		/// <summary>
		/// Each property registered with only StyleChanged in its metadata starts at its type's
		/// default (null, false or 0), and its changes are handled in UpdateStyle.
		/// </summary>
		public static readonly DependencyProperty TextProperty = DependencyProperty.Register(
			"Text",
			typeof(string),
			typeof(ZisExtendedSlider),
			new UIPropertyMetadata(
				StyleChanged));
		
		public static readonly DependencyProperty PopupTextProperty = DependencyProperty.Register(
			"PopupText",
			typeof(string),
			typeof(ZisExtendedSlider),
			new UIPropertyMetadata(
				StyleChanged));
		
		public static readonly DependencyProperty ValueFormatProperty = DependencyProperty.Register(
			"ValueFormat",
			typeof(string),
			typeof(ZisExtendedSlider),
			new UIPropertyMetadata(
				StyleChanged));

		public static readonly DependencyProperty ShowValuesProperty = DependencyProperty.Register(
			"ShowValues",
			typeof(bool),
			typeof(ZisExtendedSlider),
			new UIPropertyMetadata(
				StyleChanged));

		public static readonly DependencyProperty FormattedValueProperty = DependencyProperty.Register(
			"FormattedValue",
			typeof(string),
			typeof(ZisExtendedSlider),
			new UIPropertyMetadata(
				StyleChanged));

		public static readonly DependencyProperty MaximumProperty = DependencyProperty.Register(
			"Maximum",
			typeof(double),
			typeof(ZisExtendedSlider),
			new UIPropertyMetadata(
				StyleChanged));

		public static readonly DependencyProperty MinimumProperty = DependencyProperty.Register(
			"Minimum",
			typeof(double),
			typeof(ZisExtendedSlider),
			new UIPropertyMetadata(
				StyleChanged));

		public static readonly DependencyProperty LargeChangeProperty = DependencyProperty.Register(
			"LargeChange",
			typeof(double),
			typeof(ZisExtendedSlider),
			new UIPropertyMetadata(
				StyleChanged));

		public static readonly DependencyProperty SmallChangeProperty = DependencyProperty.Register(
			"SmallChange",
			typeof(double),
			typeof(ZisExtendedSlider),
			new UIPropertyMetadata(
				StyleChanged));

		public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
			"Value",
			typeof(double),
			typeof(ZisExtendedSlider),
			new UIPropertyMetadata(
				StyleChanged));

		/// <summary>
		/// No change callback is registered, so UpdateStyle never handles this; NaN as a WPF width
		/// means automatic sizing.
		/// </summary>
		public static readonly DependencyProperty SpinBoxWidthProperty = DependencyProperty.Register(
			"SpinBoxWidth",
			typeof(double),
			typeof(ZisExtendedSlider),
			new UIPropertyMetadata(
				double.NaN));

		public static readonly DependencyProperty LabelWidthProperty = DependencyProperty.Register(
			"LabelWidth",
			typeof(double),
			typeof(ZisExtendedSlider),
			new UIPropertyMetadata(
				double.NaN));

		public static readonly DependencyProperty TicksProperty = DependencyProperty.Register(
			"Ticks",
			typeof(DoubleCollection),
			typeof(ZisExtendedSlider),
			new UIPropertyMetadata());

		public static readonly DependencyProperty IsSnapToTickEnabledProperty = DependencyProperty.Register(
			"IsSnapToTickEnabled",
			typeof(bool),
			typeof(ZisExtendedSlider),
			new UIPropertyMetadata(false));

		/// <summary>
		/// When non-empty, this puts the slider in index mode: slider positions 0..Count-1 select
		/// entries of this collection.
		/// </summary>
		public static readonly DependencyProperty TickValuesProperty = DependencyProperty.Register(
			"TickValues",
			typeof(DoubleCollection), typeof(ZisExtendedSlider),
			new UIPropertyMetadata());

		/// <summary>
		/// Defaults to true; a default value does not fire StyleChanged, so the inner slider keeps
		/// its own setting until this property is set explicitly.
		/// </summary>
		public static readonly DependencyProperty IsMoveToPointEnabledProperty = DependencyProperty.Register(
			"IsMoveToPointEnabled",
			typeof(bool),
			typeof(ZisExtendedSlider),
			new UIPropertyMetadata(
				true,
				StyleChanged));
		#endregion dependency properties

		/// <summary>
		/// Set while UpdateStyle writes into the parts, so that SliderValueChanged ignores the echo
		/// of those writes.
		/// </summary>
		private bool lockChange = false;
		/// <summary>
		/// Set while Value is formatted into FormattedValue, so that the FormattedValue case does
		/// not parse the text back into Value.
		/// </summary>
		private bool lockValueChange = false;
		/// <summary>
		/// Created on the first PopupText change; until then both mouse handlers return at once.
		/// </summary>
		private ToolTip TextPopup;

		public ZisExtendedSlider()
		{
			this.InitializeComponent();

			// Insert code required on object creation below this point.

			FormattedValue =
				Value.ToString(ValueFormat, new System.Globalization.CultureInfo("en-US"));

			// hock up the slider to the spin box so that the spinner values
			// will be synchronized to the slider value
			text.DataContext = slider;

			// The formatted text is parsed back so the spin box starts at Value as rounded by
			// ValueFormat; with the null default format and Value 0 this gives 0. en-US is used so
			// the decimal separator is always a dot.
			double newValue;
			Double.TryParse(FormattedValue, System.Globalization.NumberStyles.Float, new System.Globalization.CultureInfo("en-US"), out newValue);
			text.Value = newValue;

			// Subscribed last, so none of the setup above can trigger SliderValueChanged.
			slider.ValueChanged += new RoutedPropertyChangedEventHandler<double>(SliderValueChanged);
		}

		/// <summary>
		/// Sets both locks, so SliderValueChanged and the FormattedValue case do nothing if they
		/// are reached afterwards.
		/// </summary>
		~ZisExtendedSlider()
		{
			lockChange = true;
			lockValueChange = true;
		}


		#region dependency property changes
		/// <summary>
		/// Maps a slider move back to Value. In index mode the position is rounded and clamped to a
		/// valid index: with TickValues {1,2,5}, position 1.6 rounds to 2 and Value becomes 5, and
		/// 3.4 rounds to 3 and is clamped to index 2. Setting Value then runs the Value case of
		/// UpdateStyle.
		/// </summary>
		private void SliderValueChanged(object sender, RoutedPropertyChangedEventArgs<double> d)
		{
			if (lockChange)
				return;

			if (TickValues != null && TickValues.Count > 0)
			{
				int index = (int)Math.Round(d.NewValue);
				if (index < 0)
				{
					index = 0;
				}
				if (index >= TickValues.Count)
				{
					index = TickValues.Count - 1;
				}
				SetValue(ValueProperty, TickValues[index]);
			}
			else
			{
				SetValue(ValueProperty, d.NewValue);
			}
		}

		/// <summary>
		/// If UpdateStyle throws, both locks are cleared so later changes are not ignored forever;
		/// the exception itself is swallowed.
		/// </summary>
		private static void StyleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			try
			{
				((ZisExtendedSlider)d).UpdateStyle(e.Property.Name);
			}
			catch
			{
				((ZisExtendedSlider)d).lockChange = false;
				((ZisExtendedSlider)d).lockValueChange = false;
			}
		}

		/// <summary>
		/// Dispatches on the changed property's name; names not listed have no effect. lockChange
		/// covers the whole switch, so writes to slider.Value here do not re-enter
		/// SliderValueChanged.
		/// </summary>
		public void UpdateStyle(string PropertyName)
		{
			// Insert code required on property change below this point.
			lockChange = true;

			double val;

			switch (PropertyName)
			{
				case "ValueFormat":
					slider.ValueFormat = ValueFormat;
					text.ValueFormat = ValueFormat;
					break;
				case "IsMoveToPointEnabled":
					slider.IsMoveToPointEnabled = IsMoveToPointEnabled;
					break;
				// NaN is ignored, which leaves the slider, the spin box and FormattedValue
				// unchanged.
				case "Value":
					if (!double.IsNaN(Value))
					{
						if (TickValues != null && TickValues.Count > 0)
						{
							// The slider range is refreshed first so that the index returned by
							// FindTick lies within the slider's bounds; the spin box still shows
							// the actual value, not the index.
							UpdateRange();
							slider.Value = FindTick(Value);
							text.Value = Value;
							lockValueChange = true;
							FormattedValue =
								Value.ToString(ValueFormat, new System.Globalization.CultureInfo("en-US"));
							lockValueChange = false;
						}
						else
						{
							slider.Value = Value;
							text.Value = Value;
							lockValueChange = true;
							FormattedValue =
								Value.ToString(ValueFormat, new System.Globalization.CultureInfo("en-US"));
							lockValueChange = false;
						}

					} // end if Value is not NaN
					break;

				// In index mode UpdateRange keeps the slider at 0..Count-1, so only the spin box
				// gets the new bound.
				case "Minimum":
					text.Minimum = Minimum;
					UpdateRange();
					break;

				case "Maximum":
					text.Maximum = Maximum;
					UpdateRange();
					break;

				case "SmallChange":
					slider.SmallChange = SmallChange;
					text.SmallChange = SmallChange;
					break;

				case "LargeChange":
					slider.LargeChange = LargeChange;
					text.LargeChange = LargeChange;
					break;

				case "ShowValues":
					slider.ShowValues = ShowValues;
					break;

				case "Text":
					// Shows the caption Text.
					label.Content = Text;
					break;

				// Text put into FormattedValue is parsed by en-US rules with thousands separators
				// allowed, so "1,234.5" gives 1234.5. Value changes only if it differs by more
				// than 1e-10, which keeps rounding noise from bouncing through the Value case. If
				// parsing fails, val is 0, the spin box is set to 0 and Value stays as it was.
				case "FormattedValue":
					if (!lockValueChange)
					{
						val = 0;
						if (Double.TryParse(FormattedValue, System.Globalization.NumberStyles.Float | System.Globalization.NumberStyles.AllowThousands, new System.Globalization.CultureInfo("en-US"), out val))
						{
							if (Math.Abs(Value - val) > 1e-10)
							{
								Value = val;
							};
						};
						if (text.Value != val)
						{
							text.Value = val;
						};
					};
					break;
				case "Ticks":
					UpdateRange();
					break;
				case "IsSnapToTickEnabled":
					UpdateRange();
					break;
				// The first change creates the tooltip; SliderMouseEnter refreshes its Content
				// again on every hover.
				case "PopupText":
					if (TextPopup == null)
					{
						TextPopup = new ToolTip();
					}
					TextPopup.Content = PopupText;
					break;
			}
			lockChange = false;
		}

		#endregion dependency property changes

		#region public properties
		public DoubleCollection Ticks
		{
			get { return (DoubleCollection)GetValue(TicksProperty); }
			set { SetValue(TicksProperty, value); }
		}

		public DoubleCollection TickValues
		{
			get { return (DoubleCollection)GetValue(TickValuesProperty); }
			set { SetValue(TickValuesProperty, value); }
		}

		public bool IsSnapToTickEnabled
		{
			get { return (bool)GetValue(IsSnapToTickEnabledProperty); }
			set { SetValue(IsSnapToTickEnabledProperty, value); }
		}

		public string Text
		{
			get { return (string)GetValue(TextProperty); }
			set { SetValue(TextProperty, value); }
		}

		public string PopupText
		{
			get { return (string)GetValue(PopupTextProperty); }
			set { SetValue(PopupTextProperty, value); }
		}

		public double Value
		{
			get { return (double)GetValue(ValueProperty); }
			set { SetValue(ValueProperty, value); }
		}

		public string ValueFormat
		{
			get { return (string)GetValue(ValueFormatProperty); }
			set { SetValue(ValueFormatProperty, value); }
		}

		public bool ShowValues
		{
			get { return (bool)GetValue(ShowValuesProperty); }
			set { SetValue(ShowValuesProperty, value); }
		}

		public string FormattedValue
		{
			get { return (string)GetValue(FormattedValueProperty); }
			set { SetValue(FormattedValueProperty, value); }
		}

		public double Minimum
		{
			get { return (double)GetValue(MinimumProperty); }
			set { SetValue(MinimumProperty, value); }
		}

		public double Maximum
		{
			get { return (double)GetValue(MaximumProperty); }
			set { SetValue(MaximumProperty, value); }
		}

		public double SpinBoxWidth
		{
			get { return (double)GetValue(SpinBoxWidthProperty); }
			set { SetValue(SpinBoxWidthProperty, value); }
		}

		public double LabelWidth
		{
			get { return (double)GetValue(LabelWidthProperty); }
			set { SetValue(LabelWidthProperty, value); }
		}

		public double SmallChange
		{
			get { return (double)GetValue(SmallChangeProperty); }
			set { SetValue(SmallChangeProperty, value); }
		}

		public double LargeChange
		{
			get { return (double)GetValue(LargeChangeProperty); }
			set { SetValue(LargeChangeProperty, value); }
		}

		public bool IsMoveToPointEnabled
		{
			get { return (bool)GetValue(IsMoveToPointEnabledProperty); }
			set { SetValue(IsMoveToPointEnabledProperty, value); }
		}
		#endregion public properties

		#region overrides

		/// <summary>
		/// On mouse release, if Value is data-bound, UpdateTarget re-reads the bound source so the
		/// control shows the source's current value after a drag.
		/// </summary>
		protected override void OnPreviewMouseLeftButtonUp(MouseButtonEventArgs e)
		{
			object localvalue = ReadLocalValue(ValueProperty);
			// update value from spinbox
			if (localvalue is BindingExpression)
			{
				(localvalue as BindingExpression).UpdateTarget();
			}
			// update value from slider
			if (localvalue is double)
			{
				Value = (double)localvalue;
			}
		}
	
		/// <summary>
		/// Performs the same refresh as the mouse release, here when the spin box loses focus.
		/// </summary>
		protected void OnSpinTextBoxLostFocus(object sender, RoutedEventArgs e)
		{
			// update value from spinbox
			object localvalue = ReadLocalValue(ValueProperty);
			if (localvalue is BindingExpression)
			{
				(localvalue as BindingExpression).UpdateTarget();
			}
			// update value from slider
			if (localvalue is double)
			{
				Value = (double)localvalue;
			}
		}

		/// <summary>
		/// In index mode the slider runs from 0 to Count-1, so three ticks give 0..2; otherwise it
		/// mirrors Minimum and Maximum.
		/// </summary>
		protected void UpdateRange()
		{
			if (TickValues != null && TickValues.Count > 0)
			{
				slider.Minimum = 0;
				slider.Maximum = TickValues.Count - 1;
			}
			else
			{
				slider.Minimum = Minimum;
				slider.Maximum = Maximum;
			}
		}

		/// <summary>
		/// Searches linearly for the tick nearest to value, and on a tie the lowest index wins
		/// because only a strictly smaller distance replaces it. With ticks {1,2,5} and value 3.5
		/// the distances are 2.5, 1.5 and 1.5, so the result is 1. TickValues must be non-null, and
		/// an empty collection returns 0.
		/// </summary>
		protected long FindTick(double value)
		{
			double res, minres;
			long minindex = 0;
			minres = double.MaxValue;
			for (int k = 0; k < TickValues.Count; k++)
			{
				res = Math.Abs(TickValues[k] - value);
				if (res < minres)
				{
					minindex = k;
					minres = res;
				}
			}
			return minindex;
		}
		#endregion overrides

		#region mouse events
		/// <summary>
		/// Opens the popup at an offset computed from the pointer position and the control's size;
		/// StaysOpen keeps it up until SliderMouseLeave closes it.
		/// </summary>
		private void SliderMouseEnter(object sender, MouseEventArgs e)
		{
			if (TextPopup == null)
			{
				return;
			}

			TextPopup.Content = PopupText;
			TextPopup.VerticalOffset = -this.ActualHeight - e.GetPosition(this).Y;
			TextPopup.HorizontalOffset = this.ActualWidth - e.GetPosition(this).X;
			TextPopup.Opacity = 1;
			TextPopup.StaysOpen = true;
			TextPopup.IsOpen = true;
		}

		private void SliderMouseLeave(object sender, MouseEventArgs e)
		{
			if (TextPopup == null)
			{
				return;
			}

			TextPopup.IsOpen = false;
		}
		#endregion mouse events
	} // end class ZisExtendedSlider
} // end namespace Zenlelio.Micro.Controls
