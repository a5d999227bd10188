/*
 * Keeps an editable list of point views in step with a spectrum's wavelength/intensity data in
 * both directions. Data changes rebuild the views through UpdatePoints, and grid edits to the list
 * or to a single view are written back through OnPointsChanged and OnPointViewChanged. The shared
 * isUpdating flag is raised while either side is being written, so a change is applied once
 * instead of echoing back and forth. The Spectrum setter moves the listeners on the data and on
 * the Experiment property from the old spectrum to the new one. Colour, axis ranges and experiment
 * details are all derived from the current spectrum.
 */
namespace Zenlelio.Micro.ViewModels
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using System.Collections.Specialized;
	using System.ComponentModel;
	using System.Globalization;
	using System.Linq;
	using System.Text;
	using System.Windows;
	using System.Windows.Input;
	using System.Windows.Media;
	using Purl.Net.Exeml;
	using CyriTix.ViewModels;
	using Zenlelio.Micro.Utilities;

	public class ExemlSpectrumViewModel : LightweightViewModelBase
	{
		/// <summary>
		/// After UpdatePoints runs, view i mirrors data point i, and OnPointViewChanged relies on
		/// that alignment.
		/// </summary>
		private readonly ObservableCollection<PointView> points = new ObservableCollection<PointView>();
		/// <summary>
		/// Views dropped when the data shrinks are kept here and reused when it grows, so objects
		/// and their handlers are not recreated.
		/// </summary>
		private readonly List<PointView> pointsPool = new List<PointView>();
		private readonly IWeakEventListener collectionChangedListener;
		private readonly IWeakEventListener propertyChangedListener;
		private ISpectrum spectrum;
		private string name;
		private Color? color;
		private Brush brush;
		private bool isUpdating;
		private ExemlExperimentViewModel experiment;

		public ExemlSpectrumViewModel()
		{
			this.collectionChangedListener = new WeakEventListener<NotifyCollectionChangedEventArgs>(this.OnDataChanged);
			this.propertyChangedListener = new WeakEventListener<PropertyChangedEventArgs>(this.OnObservedPropertyChanged);
			this.points.CollectionChanged += this.OnPointsChanged;
		}

		/// <summary>
		/// Headroom factor for the intensity axis: a peak intensity of 50 gives an axis top of 51.
		/// </summary>
		public static double RelativeMaximumIntensity
		{
			get
			{
				return 1.02d;
			}
		}

		public ISpectrum Spectrum
		{
			get
			{
				return this.spectrum;
			}

			set
			{
				if (value != this.spectrum)
				{
					ISpectrum old = this.spectrum;
					this.spectrum = value;
					// The cached brush is dropped because the default colour depends on the
					// spectrum's type.
					this.brush = null;

					if (old != null)
					{
						// The listeners go through the WPF weak event managers, so the spectrum
						// does not keep this view model alive. Removing them here stops updates
						// from a spectrum that is no longer shown.
						CollectionChangedEventManager.RemoveListener(old.Data, this.collectionChangedListener);

						if (old is INotifyPropertyChanged)
						{
							PropertyChangedEventManager.RemoveListener((INotifyPropertyChanged)old, this.propertyChangedListener, "Experiment");
						}
					}

					if (value != null)
					{
						this.UpdatePoints();
						CollectionChangedEventManager.AddListener(value.Data, this.collectionChangedListener);

						if (value is INotifyPropertyChanged)
						{
							PropertyChangedEventManager.AddListener((INotifyPropertyChanged)value, this.propertyChangedListener, "Experiment");
						}
					}

					this.UpdateExperiment();
					this.OnSpectrumChanged(old, this.spectrum);
					// An empty property name tells WPF bindings that every property may have
					// changed.
					this.OnPropertyChanged(string.Empty);
				}
			}
		}

		public ExemlExperimentViewModel Experiment
		{
			get
			{
				// Created on the first read and filled from the current spectrum at once. Until
				// then, UpdateExperiment has nothing to update.
				if (this.experiment == null)
				{
					this.experiment = new ExemlExperimentViewModel();
					this.UpdateExperiment();
				}

				return this.experiment;
			}
		}

		public double MinimumWavelength
		{
			get
			{
				// The axis runs from the first point's X to the last point's X. With no spectrum
				// or no points it falls back to 200–1000.
				return this.spectrum != null && this.spectrum.Data.Count > 0 ? this.spectrum.Data[0].X : 200d;
			}
		}

		public double MaximumWavelength
		{
			get
			{
				return this.spectrum != null && this.spectrum.Data.Count > 0 ? this.spectrum.Data[this.spectrum.Data.Count - 1].X : 1000d;
			}
		}

		public double MaximumIntensity
		{
			get
			{
				// The largest point's Y is scaled by the headroom factor. With no data the value
				// is 1.1.
				return this.spectrum != null && this.spectrum.Data.Count > 0 ? this.spectrum.Data.Maximum.Y * RelativeMaximumIntensity : 1.1d;
			}
		}

		public Brush Foreground
		{
			get
			{
				Brush result = this.brush;

				// The brush is cached until the colour or the spectrum changes.
				if (result == null)
				{
					Color color = this.Color;

					// The three default colours reuse the shared stock brushes. Any other colour
					// gets a new frozen brush, which WPF makes unmodifiable and usable from any
					// thread.
					if (color == Colors.Red)
					{
						result = Brushes.Red;
					}
					else if (color == Colors.Blue)
					{
						result = Brushes.Blue;
					}
					else if (color == Colors.Black)
					{
						result = Brushes.Black;
					}
					else
					{
						result = new SolidColorBrush(color);
						result.Freeze();
					}

					this.brush = result;
				}

				return result;
			}
		}

		public Color Color
		{
			get
			{
				Color result;

				// A colour set through the setter wins. Otherwise the colour is white without a
				// spectrum, or it is chosen from the spectrum's runtime type name.
				if (this.color.HasValue)
				{
					result = this.color.Value;
				}
				else if (this.spectrum == null)
				{
					result = Colors.White;
				}
				else
				{
					switch (this.spectrum.GetType().Name)
					{
						case "Emission":
							result = Colors.Red;
							break;
						case "Excitation":
							result = Colors.Blue;
							break;
						default:
							result = Colors.Black;
							break;
					}
				}

				return result;
			}

			set
			{
				// The first assignment is always stored, even when it equals the derived default,
				// and from then on the colour no longer follows the spectrum type.
				if (this.color == null || this.color.Value != value)
				{
					this.color = value;
					this.brush = null;
					this.OnPropertyChanged("Color");
					this.OnPropertyChanged("Foreground");
				}
			}
		}

		public string Name
		{
			get
			{
				if (!string.IsNullOrEmpty(this.name))
				{
					return this.name;
				}
				else if (this.spectrum != null)
				{
					return this.spectrum.GetType().Name;
				}
				else
				{
					return string.Empty;
				}
			}

			set
			{
				// The value is compared with the displayed name, so assigning the type-name
				// default while no name is stored changes nothing.
				if (this.Name != value)
				{
					this.name = value;
					this.OnPropertyChanged("Name");
				}
			}
		}

		public IList Points
		{
			get
			{
				return this.points;
			}
		}

		public bool IsEmission
		{
			get
			{
				return this.spectrum is Emission;
			}
		}

		public bool IsExcitation
		{
			get
			{
				return this.spectrum is Excitation;
			}
		}

		public bool IsExtinction
		{
			get
			{
				return this.spectrum is Extinction;
			}
		}

		public bool CanDelete(IList selectedPoints)
		{
			return selectedPoints != null && selectedPoints.Count != 0;
		}

		public void Delete(IList selectedPoints)
		{
			if (this.CanDelete(selectedPoints))
			{
				// The selection is copied to an array so the loop does not enumerate the caller's
				// list while the point list is changing.
				PointView[] points = selectedPoints.Cast<PointView>().ToArray();
				// Removals happen with the flag raised, so OnPointsChanged skips them one by one.
				// The finally block then replays all removed views as a single Remove event. That
				// event deletes their points from the data and raises the range notifications
				// once.
				this.isUpdating = true;

				try
				{
					foreach (PointView point in points)
					{
						this.points.Remove(point);
					}
				}
				finally
				{
					this.isUpdating = false;

					if (this.spectrum != null)
					{
						this.OnPointsChanged(this.spectrum.Data, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, points));
					}
				}
			}
		}

		public bool CanCopy(IList selectedPoints)
		{
			return selectedPoints != null && selectedPoints.Count != 0;
		}

		public void Copy(IList selectedPoints)
		{
			if (this.CanCopy(selectedPoints))
			{
				StringBuilder text = new StringBuilder();

				foreach (PointView point in selectedPoints.Cast<PointView>())
				{
					// One tab-separated line per point in the current culture. For example, X
					// 532.27 and Y 0.5 give "532.3\t0.5".
					text.AppendFormat(CultureInfo.CurrentCulture, "{0:F1}\t{1:G}\n", point.X, point.Y);
				}

				Clipboard.SetText(text.ToString());
			}
		}

		public bool CanCut(IList selectedPoints)
		{
			return this.CanCopy(selectedPoints) && this.CanDelete(selectedPoints);
		}

		public void Cut(IList selectedPoints)
		{
			if (this.CanCut(selectedPoints))
			{
				// Copy runs first, so if writing the clipboard throws, Delete is never reached and
				// no points are lost.
				this.Copy(selectedPoints);
				this.Delete(selectedPoints);
			}
		}

		public void New(string what)
		{
			if (this.Spectrum == null)
			{
				return;
			}

			switch (what)
			{
				case "Experiment":
					{
						// The new experiment is stamped with the current local time and the
						// signed-in user's name.
						this.Spectrum.AddExperiment();
						this.Spectrum.Experiment.Date = DateTime.Now;
						this.Spectrum.Experiment.Operator = Environment.UserName;
						return;
					}

				case "Point":
					{
						SpectrumDataCollection data = this.Spectrum.Data;
						int count = 1;
						// Shift adds 10 points, Shift+Alt adds 100, and anything else (Alt alone
						// included) adds one.
						ModifierKeys modifier = Keyboard.Modifiers;

						if ((modifier & ModifierKeys.Shift) != 0)
						{
							count = 10;

							if ((modifier & ModifierKeys.Alt) != 0)
							{
								count = 100;
							}
						}

						while (count-- > 0)
						{
							double x;
							int itemIndex = data.Count;

							// Continues the spacing of the last two points. Empty data starts at
							// 200, and a single point gets the next point at X + 1. Otherwise X is
							// extrapolated linearly: 200 and 205 give 210. Intensity is always 0.
							switch (itemIndex)
							{
								case 0: x = 200.0d; break;
								case 1: x = data[0].X + 1.0d; break;
								default: x = (2.0d * data[itemIndex - 1].X) - data[itemIndex - 2].X; break;
							}

							// Each Add reaches OnDataChanged through the data's collection-changed
							// event, which rebuilds the views.
							data.Add(new Point(x, 0d));
						}

						return;
					}

				default:
					throw new ArgumentException("Don't know how to create a new " + what + ".", "what");
			}
		}

		/// <summary>
		/// Hook for derived classes, called after the listeners and experiment have switched and
		/// before the all-properties notification.
		/// </summary>
		protected virtual void OnSpectrumChanged(ISpectrum oldValue, ISpectrum newValue)
		{
		}

		private void OnDataChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			// Skipped while this class writes the data itself. Any other change refreshes the axis
			// ranges and rebuilds the views.
			if (!this.isUpdating)
			{
				this.OnPropertyChanged("MinimumWavelength");
				this.OnPropertyChanged("MaximumWavelength");
				this.OnPropertyChanged("MinimumIntensity");
				this.OnPropertyChanged("MaximumIntensity");
				this.UpdatePoints();
			}
		}

		private void OnPointsChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			SpectrumDataCollection data = this.spectrum == null ? null : this.spectrum.Data;

			// Grid edits to the list land here and are ignored during a rebuild or when there is
			// no spectrum.
			if (this.isUpdating || data == null)
			{
				return;
			}

			// Raised so the data's own change events do not rebuild the views in the middle of
			// this edit.
			this.isUpdating = true;

			try
			{
				switch (e.Action)
				{
					// The old items' points are removed from the data by value and the new items'
					// points are added, so a Replace is a removal followed by an addition.
					case NotifyCollectionChangedAction.Remove:
					case NotifyCollectionChangedAction.Add:
					case NotifyCollectionChangedAction.Replace:
						{
							if (e.OldItems != null)
							{
								foreach (PointView item in e.OldItems.Cast<PointView>())
								{
									data.Remove(item.Point);
								}
							}

							if (e.NewItems != null)
							{
								foreach (PointView item in e.NewItems.Cast<PointView>())
								{
									data.Add(item.Point);
								}
							}

							break;
						}

					case NotifyCollectionChangedAction.Reset:
						{
							// A Reset copies the whole view list into the data in one step.
							data.Reset(this.points.Select(p => p.Point).ToArray());
							break;
						}
				}
			}
			finally
			{
				this.isUpdating = false;
			}

			this.OnPropertyChanged("MinimumWavelength");
			this.OnPropertyChanged("MaximumWavelength");
			this.OnPropertyChanged("MinimumIntensity");
			this.OnPropertyChanged("MaximumIntensity");
		}

		private void OnPointViewChanged(object sender, PropertyChangedEventArgs e)
		{
			// A single cell edit is written to the same index in the data, relying on the two
			// lists staying aligned.
			if (!this.isUpdating && this.spectrum != null)
			{
				PointView point = (PointView)sender;
				int index = this.points.IndexOf(point);

				if (index >= 0)
				{
					SpectrumDataCollection data = this.spectrum.Data;
					data[index] = point.Point;
				}
			}
		}

		private void OnObservedPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Only the Experiment property is listened to, so any notification means the
			// experiment details need rebinding.
			this.UpdateExperiment();
		}

		private void UpdatePoints()
		{
			if (this.isUpdating)
			{
				return;
			}

			SpectrumDataCollection data = this.spectrum == null ? null : this.spectrum.Data;

			if (data == null)
			{
				return;
			}
			
			this.isUpdating = true;

			try
			{
				// Empty data moves every view to the pool with one Clear, which raises a single
				// Reset instead of many removals.
				if (data.Count == 0)
				{
					this.pointsPool.AddRange(this.points);
					this.points.Clear();
				}

				int count = data.Count;
				int length = this.points.Count;

				// Surplus views come off the end into the pool. For example, 5 views and 3 points
				// pool views 4 and 3.
				while (length > count)
				{
					this.pointsPool.Add(this.points[--length]);
					this.points.RemoveAt(length);
				}

				int index = 0;
				int check = Math.Min(this.points.Count, count);

				// The remaining views are overwritten in place, and their change events are
				// ignored because the flag is raised.
				while (index < check)
				{
					this.points[index].Point = data[index];
					index++;
				}

				int rest = this.pointsPool.Count;

				// Further points reuse pooled views from the pool's end, which are still
				// subscribed from when they were created. Growing from 3 to 6 points with 2 pooled
				// views reuses both and creates one new view.
				while (index < count && rest > 0)
				{
					PointView point = this.pointsPool[--rest];
					this.pointsPool.RemoveAt(rest);
					point.Point = data[index];
					this.points.Add(point);
					index++;
				}

				// Anything still missing is built new and subscribed exactly once.
				while (index < count)
				{
					PointView point = new PointView(data[index]);
					point.PropertyChanged += this.OnPointViewChanged;
					this.points.Add(point);
					index++;
				}
			}
			finally
			{
				this.isUpdating = false;
			}
		}

		private void UpdateExperiment()
		{
			if (this.experiment != null)
			{
				// The experiment view model gets null when there is no spectrum.
				this.experiment.Data = this.Spectrum == null ? null : this.Spectrum.Experiment;
			}
		}

		/// <summary>
		/// Grid row for one point. IEditableObject lets the grid begin, commit or cancel a row
		/// edit, and X or Y changes raise notifications that OnPointViewChanged writes back.
		/// </summary>
		private sealed class PointView : LightweightViewModelBase, IEditableObject
		{
			private double x;
			private double y;
			private Point? backup;

			public PointView(Point p)
			{
				this.x = p.X;
				this.y = p.Y;
			}

			public Point Point
			{
				get
				{
					return new Point(this.x, this.y);
				}

				// Setting the point goes through X and Y, so each coordinate that changes raises
				// its own notification.
				set
				{
					this.X = value.X;
					this.Y = value.Y;
				}
			}

			public double X
			{
				get
				{
					return this.x;
				}

				set
				{
					if (this.x != value)
					{
						this.x = value;
						this.OnPropertyChanged("X");
					}
				}
			}

			public double Y
			{
				get
				{
					return this.y;
				}

				set
				{
					if (this.y != value)
					{
						this.y = value;
						this.OnPropertyChanged("Y");
					}
				}
			}

			public void BeginEdit()
			{
				// Only the first BeginEdit saves a backup, so repeated calls during one edit keep
				// the original values.
				if (!this.backup.HasValue)
				{
					this.backup = new Point(this.x, this.y);
				}
			}

			public void EndEdit()
			{
				this.backup = null;
			}

			public void CancelEdit()
			{
				// Puts back the coordinates saved by BeginEdit and discards the backup. Without a
				// backup it does nothing.
				if (this.backup.HasValue)
				{
					this.X = this.backup.Value.X;
					this.Y = this.backup.Value.Y;
					this.backup = null;
				}
			}
		}
	}
}
