/*
 * Maps a camera exposure time, held in milliseconds, between its value, a slider position, a
 * spin-box step and a display unit. CustomLogSlider splits the slider's integer ticks into three
 * zones: linear steps of the increment near the minimum, then a run with a 1.1 ratio, then decades
 * of 35 ticks each at 1-2-5 spacing. MaxValueToMaxLogSliderConverter computes the zone boundaries
 * on the shared CustomLogSlider resource and sets the slider maximum. SliderConverter then
 * converts both ways with those boundaries. The spin box steps through GetNextNumber and
 * GetpreviousNumber, and the unit combo box supplies a divisor that FactorConverter applies to the
 * displayed text.
 */
using Zenlelio.Micro.CoreControls;
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Data;

namespace Zenlelio.Micro.Devices.Cameras.Controls
{
	/// <summary>
	/// GetFullTicks and GetFullNumber both read the boundaries computed by CalculateStartTicks, so
	/// they act as inverses only while both use the same min, max and increment.
	/// </summary>
	public class CustomLogSlider
	{
		private int ticksNumber = 1;
		private double maxValue = 1;
		private double minValue = 0;
		private double valueIncrement = 1;

		/// <summary>
		/// Power of ten where the decade zone begins; before snapping, GetFullNumber returns it at
		/// tick startTicks.
		/// </summary>
		private double startFactor = 1;
		/// <summary>
		/// Value at tick startTicksK, where the 1.1-ratio zone starts: 40 increments, or the
		/// minimum when the minimum already spans 40 or more increments.
		/// </summary>
		private double startValueLog = 1;
		/// <summary>
		/// First tick of the geometric zone; ticks below it are the minimum plus whole increments.
		/// </summary>
		private int startTicksK = 0;
		private int startTicks = 0;

		public double MinValue
		{
			get { return minValue; }
			set {  minValue = value;}
		}
		public double MaxValue
		{
			get { return maxValue; }
			set { maxValue = value;}
		}

		public double ValueIncrement
		{
			get { return valueIncrement; }
			set { valueIncrement = value; }
		}

		/// <summary>
		/// Example with min 0 and incr 1: startTicksK and startValueLog are both 40. Log10(40)=1.6
		/// gives loga 2 and startFactor 100. Log base 1.1 of 2.5 is about 9.6, truncated to 9, so
		/// startTicks is 49. Ticks 0–39 then map to 0–39, ticks 40–48 to 40, 44, 48.4 … up to about
		/// 85.7, and tick 49 to 100.
		/// </summary>
		public void CalculateStartTicks(double min, double max, double incr)
		{
			int ticksFromKtickToOneUnit = 0;
			startValueLog = 40 * incr;
			MinValue = min;
			MaxValue = max;
			ValueIncrement = incr;
			// When min already spans 40 or more increments, the linear zone is dropped and the
			// geometric zone starts at min itself.
			startTicksK = 40 - (int)(min / incr);
			if (startTicksK <= 0)
			{
				startTicksK = 0;
				startValueLog = min;
			}
			double d = System.Math.Log10(startValueLog);
			int loga;
			// The cast truncates toward zero, so a negative logarithm already rounds up, while a
			// positive one needs the +1 to reach the power of ten above.
			if(d<0)
			{
				loga = (int)d;
			}
			else
			{
				loga = (int)d + 1;
			}
			startFactor = Math.Pow(10, loga);

			ticksFromKtickToOneUnit = (int)(System.Math.Log(startFactor / startValueLog,1.1));
			// Kept non-negative so that startTicks is never below startTicksK.
			if (ticksFromKtickToOneUnit < 0)
			{
				ticksFromKtickToOneUnit = 0;
			}
			startTicks = startTicksK + ticksFromKtickToOneUnit;
		}

		 

		/// <summary>
		/// Picks the zone from the value. Example with startFactor 100 and startTicks 49: 250 gives
		/// start 25, loga 0, s 25 and GetTick 12, so tick 61. Because GetTick truncates, that tick
		/// maps back to 240.
		/// </summary>
		public int GetFullTicks(double number)
		{
			if (number >= startFactor)
			{
				double start = 10 * number / startFactor;
				int loga = (int)Math.Log10(start)-1;
				int baselog = (int)Math.Pow(10, loga);
				int ticksBase = loga*35;
				double s = start / baselog;
				// Keeps s from falling just below 10 through rounding, which would give a negative
				// tick within the decade.
				if (s < 10)
				{
					s = 10;
				}
				return GetTick(s) + ticksBase+startTicks;
			}
			// Linear zone: rounds to the nearest whole increment counted from the minimum.
			if (number <= 40 * valueIncrement)
			{
				return (int)System.Math.Round((number-minValue)/valueIncrement);
			}

			// Geometric zone: the whole number of 1.1 factors above startValueLog, truncated.
			int val = (int)(System.Math.Log(number / startValueLog, 1.1));
			if (val < 0)
			{
				val = 0;
			}
			return val + startTicksK;
		}

		/// <summary>
		/// Scans GetFullNumber from tick 0 up to ticksNumber. At the first larger value it returns
		/// whichever neighbouring tick is closer, with ties going to the lower tick; a number past
		/// the last scanned value returns the last tick.
		/// </summary>
		public int GetFullTicks_(double number)
		{
			double prev = GetFullNumber(0);
			int i;
			for (i = 1; i <= ticksNumber; i++)
			{
				double next = GetFullNumber(i);
				if (next > number)
				{
					if ((next - number) < (number - prev))
					{
						return i;
					}
					return i - 1;
				}
				prev = next; 
			}
			return i-1;
		}


		/// <summary>
		/// Ticks at or past startTicks split into whole decades of 35 and a remainder, so tick
		/// startTicks+35 gives 10 × startFactor. Every result is snapped to a multiple of the
		/// increment counted from the minimum.
		/// </summary>
		public double GetFullNumber(int ticks)
		{
			double val=0;
			if (ticks>= startTicks)
			{
				ticks = ticks - startTicks;
				int ticksBase = ticks/35;
				int ticksLin = ticks-ticksBase*35;

				double baseLog = System.Math.Pow(10, ticksBase) * startFactor / 10;

				val = GetNumber(ticksLin) * baseLog;
			}
			else
			{
				if (ticks >= startTicksK)
				{
					val = (System.Math.Pow(1.1,(ticks - startTicksK))) * startValueLog;
				}
				else
				{
					val = minValue + ticks * valueIncrement;
				}
			}
			return NearestStep(val, minValue, valueIncrement);
		}




		/// <summary>
		/// The step is computed on a grid anchored at zero and then snapped to the min-based
		/// increment grid; the callers clamp the result to the range.
		/// </summary>
		public double GetNextNumber(double n)
		{
			double next = n;
			double previous = n;
			GetNextAndPrevious(n, out previous, out next);  
			return NearestStep(next, minValue, valueIncrement);
		}
		public  double GetpreviousNumber(double n)
		{
			double next = n;
			double previous = n;
			GetNextAndPrevious(n, out previous, out next);  
			return NearestStep(previous, minValue, valueIncrement);
		}


		/// <summary>
		/// Value within a decade for ticks 0–34: 10–20 by 1, 22–50 by 2, then 55–95 by 5. Tick 34
		/// is 95, and the next decade starts at 100.
		/// </summary>
		private static double GetNumber(int ticks)
		{
			if (ticks <= 10)
			{
				return ticks + 10;
			}
			if (ticks <= 25)
			{
				return (ticks - 10) * 2 + 20;
			}
			return (ticks - 25) * 5 + 50;
		}

		/// <summary>
		/// Inverse of GetNumber for numbers from 10 up to 100, truncating to the tick at or below
		/// the number.
		/// </summary>
		private static int GetTick(double number)
		{
			if (number <= 20)
			{
				return (int)(number - 10);
			}
			if (number <= 50)
			{
				return (int)((number - 20) / 2) + 10;
			}
			return (int)((number - 50) / 5 + 25);
		}


		/// <summary>
		/// Rounds value to the nearest origin + k × step, with ties going up. For example, 7.3 with
		/// origin 0 and step 2 floors to 6, and 8 is nearer, so it returns 8. A step under 1e-6
		/// returns the value unchanged rather than dividing by it.
		/// </summary>
		private static double NearestStep(double value, double origin, double step)
		{
			if (Math.Abs(step) < 1e-6)
			{
				return value;
			}
			long stepCount = (long)Math.Floor((double)((value - origin) / step));
			double lower = origin + (stepCount * step);
			double upper = lower + step;
			if (Math.Abs((double)(value - lower)) < Math.Abs((double)(value - upper)))
			{
				return lower;
			}
			return upper;
		}

		/// <summary>
		/// Takes a step of 5% of n, at least one increment, and rounds it down to 1, 2 or 5 times a
		/// power of ten. Example with n 237 and increment 1: the step of 11.85 becomes 10 and pos
		/// rounds to 24, so next is 250 and previous is 230.
		/// </summary>
		private void GetNextAndPrevious(double n, out double previous, out double next)
		{
			 
			double step = 5 * n / 100;
			if (step < valueIncrement)
			{
				step = valueIncrement;
			} 
			 
			//logarithm of value to base 10
			double a = System.Math.Log10(step);
			//magnitude of the number
			int la = (int)a;
			if (a < 0)
			{
				// Makes the magnitude round down for steps below 1, since the cast truncates
				// toward zero.
				la = la - 1;
			}
			double fa = System.Math.Pow(10, la);
			double base10 = (int)(step / fa);
			if (base10 >= 5)
			{
				base10 = 5;
			}
			else if (base10 >= 2)
			{
				base10 = 2;
			}
			else
			{
				base10 = 1;
			}

			base10 = base10 * fa;

			int pos = (int)System.Math.Round(n / base10);

			next = (pos + 1) * base10;
			// If the neighbour lies within one increment of n, it moves by exactly one increment
			// instead, so a step is never smaller than the increment.
			if (System.Math.Abs(next - n) < valueIncrement)
			{
				next = n + valueIncrement;
			}
			previous = (pos - 1) * base10;
			if (System.Math.Abs(n - previous) < valueIncrement)
			{
				previous = n - valueIncrement;
			} 

		}




	}

	/// <summary>
	/// Interaction logic for CameraExposureSlider.xaml
	/// </summary> 
	public partial class CameraExposureSlider : ExtendedUserControl
	{
		/// <summary>
		/// The resource must be added before InitializeComponent, because the markup resolves it as
		/// a StaticResource converter parameter while it loads. The slider's Maximum and Value
		/// bindings share this one instance.
		/// </summary>
		public CameraExposureSlider()
		{  
			this.Resources.Add("customLSlider", new CustomLogSlider());
			InitializeComponent();
		}

		public double Value
		{
			get { return (double)GetValue(ValueProperty); }
			set { SetValue(ValueProperty, value); }
		}

		public double MinValue
		{
			get { return (double)GetValue(MinValueProperty); }
			set { SetValue(MinValueProperty, value); }
		}
		public double MaxValue
		{
			get { return (double)GetValue(MaxValueProperty); }
			set { SetValue(MaxValueProperty, value); }
		}

		public double ValueIncrement
		{
			get { return (double)GetValue(ValueIncrementProperty); }
			set { SetValue(ValueIncrementProperty, value); }
		} 

		public bool IsValueEnabled
		{
			get { return (bool)GetValue(IsValueEnabledProperty); }
			set { SetValue(IsValueEnabledProperty, value); }
		} 

		public double SliderWidth
		{
			get { return (double)GetValue(SliderWidthProperty); }
			set { SetValue(SliderWidthProperty, value); }
		}


		/// <summary>
		/// Divisor for the displayed text: 60000, 1000, 1 or 0.001 for min, s, ms and µs.
		/// UnitsToFactorConverter writes it back from the unit combo box, and Value itself stays in
		/// milliseconds.
		/// </summary>
		private double ValueFactor
		{
			get { return (double)GetValue(ValueFactorProperty); }
			set { SetValue(ValueFactorProperty, value); }
		}  


		public static readonly DependencyProperty ValueProperty =
		   DependencyProperty.Register("Value", typeof(double), typeof(CameraExposureSlider),
		   new FrameworkPropertyMetadata((double)0));

		public static readonly DependencyProperty MinValueProperty =
			DependencyProperty.Register("MinValue", typeof(double), typeof(CameraExposureSlider),
			new FrameworkPropertyMetadata((double)0));

		public static readonly DependencyProperty MaxValueProperty =
			DependencyProperty.Register("MaxValue", typeof(double), typeof(CameraExposureSlider),
			new FrameworkPropertyMetadata((double)0));

		public static readonly DependencyProperty ValueIncrementProperty =
			DependencyProperty.Register("ValueIncrement", typeof(double), typeof(CameraExposureSlider),
			new FrameworkPropertyMetadata((double)1, new PropertyChangedCallback(Increment_Changed)));

		public static readonly DependencyProperty SliderWidthProperty =
			DependencyProperty.Register("SliderWidth", typeof(double), typeof(CameraExposureSlider),
			new FrameworkPropertyMetadata((double)130));

		public static readonly DependencyProperty IsValueEnabledProperty =
			DependencyProperty.Register("IsValueEnabled", typeof(bool), typeof(CameraExposureSlider),
			new FrameworkPropertyMetadata(true));

		private static readonly DependencyProperty ValueFactorProperty =
			DependencyProperty.Register("ValueFactor", typeof(double), typeof(CameraExposureSlider),
			new FrameworkPropertyMetadata((double)1));


		/// <summary>
		/// Moves the combo box off units that IncrementToUnitsConverter drops: µs appears only for
		/// increments under 1, and min only when MaxValue is at least 60000. It runs only when
		/// ValueIncrement changes and reads MaxValue as it is at that moment.
		/// </summary>
		private static void Increment_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			CameraExposureSlider s = (CameraExposureSlider)d;
			if ((s.ValueIncrement >= 1) && ((string)s.comboBoxUnits.SelectedValue == "µs"))
			{
				s.comboBoxUnits.SelectedValue = "ms";
			}
			if ((s.MaxValue < 60000) && ((string)s.comboBoxUnits.SelectedValue == "min"))
			{
				s.comboBoxUnits.SelectedValue = "ms";
			}
		}

		

		

		/// <summary>
		/// Clamps to MaxValue, because GetNextNumber has no upper bound.
		/// </summary>
		private void SpinBox_Increased(object sender, RoutedEventArgs e)
		{ 
			double val = ((CustomLogSlider)this.Resources["customLSlider"]).GetNextNumber(Value);
			if (val > MaxValue)
			{
				Value = MaxValue;
				return;
			}
			else
			{
				Value = val;
			}
		}

		/// <summary>
		/// Clamps to MinValue, because the previous step can fall below the minimum.
		/// </summary>
		private void SpinBox_Decreased(object sender, RoutedEventArgs e)
		{ 
			double val = ((CustomLogSlider)this.Resources["customLSlider"]).GetpreviousNumber(Value);
			if (val < MinValue)
			{
				Value = MinValue;
				return;
			}
			else
			{
				Value = val;
			}
		}

		
		
	}

	/// <summary>
	/// The factor from the last Convert is kept in the field, so ConvertBack can multiply the
	/// edited text back into milliseconds.
	/// </summary>
	public class FactorConverter : IMultiValueConverter
	{
		double factor=1;
		public object Convert(object[] value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			double val = (double)value[0];
			factor = (double)value[1]; 
			return val / factor;
		}

		public object[] ConvertBack(object value, Type[] targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			object[] v = new object[1];
			double val = (double)value;
			v[0] = val * factor;
			return v;
		}
	}


	/// <summary>
	/// Builds the unit list; s and ms are always included.
	/// </summary>
	public class IncrementToUnitsConverter : IMultiValueConverter
	{
		public object Convert(object[] value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			double incr = (double)value[0];
			double max = (double)value[1];
			List<string> l = new List<string>();

			if (max >= 60000)
			{
				l.Add("min");
			}
			l.Add("s");
			l.Add("ms");
			if (incr < 1)
			{
				l.Add("µs");
			}
			return l;
		}

		public object[] ConvertBack(object value, Type[] targetType, object parameter, System.Globalization.CultureInfo culture)
		{ 
			throw new System.NotSupportedException("ConvertBack is not supported!");
		}
	}


	/// <summary>
	/// Divides the first input by the second. Results under 1e-5 become 1e-4, and results above 1
	/// are rounded to whole numbers.
	/// </summary>
	public class IncrementToLargeChange : IMultiValueConverter
	{
		public object Convert(object[] value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			double i = (double)value[0];
			double m = (double)value[1];
			double u = (double)value[2];
			 
			double lc = i / m;
			if (lc < 0.00001)
			{
				lc = 0.0001;
			}
			if (lc > 1)
			{
				lc = System.Math.Round(lc);
			}
			return lc;
		}

		public object[] ConvertBack(object value, Type[] targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new System.NotSupportedException("ConvertBack is not supported!");
		}
	}


	/// <summary>
	/// Convert maps an exact factor to its unit name and any other value to µs. ConvertBack maps a
	/// name back, and any unknown name gives 0.001.
	/// </summary>
	public class UnitsToFactorConverter : IMultiValueConverter
	{
		public object Convert(object[] value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			double v = (double)value[0];
			if (v == 60000)
			{
				return "min";
			}
			if (v == 1000)
			{
				return "s";
			}
			if (v == 1)
			{
				return "ms";
			}
			return "µs";
		}

		public object[] ConvertBack(object value, Type[] targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			object[] val = new object[1];
			string s = (string)value;
			if (s == "min")
			{
				val[0] = (double)60000;
			}
			else if (s == "s")
			{
				val[0] = (double)1000;
			}
			else if (s == "ms")
			{
				val[0] = (double)1;
			}
			else
			{
				val[0] = 0.001;
			}
			return val;
		}
	}




	/// <summary>
	/// Slider positions are doubles, so ConvertBack truncates the position to an integer tick
	/// before calling GetFullNumber.
	/// </summary>
	public class SliderConverter : IMultiValueConverter
	{
		public object Convert(object[] value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{ 
			 double val=(double)value[0];
			CustomLogSlider ls = (CustomLogSlider)parameter;
			 double distance = ls.GetFullTicks(val);
			 return distance;
		}

		public object[] ConvertBack(object value, Type[] targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			object[] v = new object[1];
			double val = (double)value; 
			CustomLogSlider ls = (CustomLogSlider)parameter;

			v[0] = ls.GetFullNumber((int)val);
			return v;
		}
	}

	/// <summary>
	/// The only caller of CalculateStartTicks: it copies MinValue, MaxValue and ValueIncrement into
	/// the shared CustomLogSlider and returns the tick of MaxValue as the slider maximum. Until it
	/// has run, SliderConverter maps with the field defaults.
	/// </summary>
	public class MaxValueToMaxLogSliderConverter : IMultiValueConverter
	{
		CustomLogSlider ls;
		public object Convert(object[] value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			ls = (CustomLogSlider)parameter;
			ls.MinValue = (double)value[0];
			ls.MaxValue = (double)value[1];
			ls.ValueIncrement = (double)value[2];
			ls.CalculateStartTicks(ls.MinValue, ls.MaxValue, ls.ValueIncrement);
			return (double)ls.GetFullTicks(ls.MaxValue);
		}

		public object[] ConvertBack(object value, Type[] targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new System.NotSupportedException("ConvertBack is not supported!");
		}
	}  

}
