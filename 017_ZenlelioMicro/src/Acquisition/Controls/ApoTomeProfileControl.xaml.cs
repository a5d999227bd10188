/*
 * Draws a measured profile as a polyline inside a one-unit frame on a canvas. Sample indices are
 * spread across the width, and values from zero to the view model's Range run up the height.
 * Render runs at initialization, on load, on resize, on a data context change and each time the
 * attached view model raises ProfileDataChanged. OnDataContextChanged keeps one subscription, to the
 * current view model only, which is dropped while the control is unloaded,
 * and loads the two brushes from resources. A left click only asks the view model to reset and
 * draws nothing itself.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using Zenlelio.Micro.Acquisition.Wizards;
using Zenlelio.Micro.CoreControls;

namespace Zenlelio.Micro.Acquisition.Controls
{

	/// <summary>
	/// ApoTomeProfileControl diplays the tilt profile in a canvas
	/// </summary>
	public partial class ApoTomeProfileControl : ExtendedUserControl
	{

		#region Construction

		/// <summary>
		/// Creates an instance of ApoTomeProfileControl
		/// </summary>
		public ApoTomeProfileControl()
			: base()
		{
			this.InitializeComponent();
			// The view model and the brushes arrive only through this handler, so until an
			// ApoTomeProfileViewModel is the data context, Render stops after drawing the frame.
			this.DataContextChanged += this.OnDataContextChanged;
			this.Loaded += this.OnLoaded;
			this.Unloaded += this.OnUnloaded;
			this.SizeChanged += this.OnSizeChanged;
		}

		private void OnLoaded(object sender, RoutedEventArgs e)
		{
			if(null != this.profileViewModel)
			{
				this.profileViewModel.ProfileDataChanged -= this.ProfileViewModel_ProfileDataChanged;
				this.profileViewModel.ProfileDataChanged += this.ProfileViewModel_ProfileDataChanged;
			}
			this.Render();
		}

		private void OnUnloaded(object sender, RoutedEventArgs e)
		{
			if(null != this.profileViewModel)
			{
				this.profileViewModel.ProfileDataChanged -= this.ProfileViewModel_ProfileDataChanged;
			}
		}

		private void OnSizeChanged(object sender, SizeChangedEventArgs e)
		{
			this.Render();
		}

		/// <summary>
		/// Desctructor of ApoTomeProfileControl
		/// </summary>
		~ApoTomeProfileControl()
		{
			if(null != this.profileViewModel)
			{
				this.profileViewModel.ProfileDataChanged -= this.ProfileViewModel_ProfileDataChanged;
			}
		}

		#endregion

		#region OnInitialized

		/// <summary>
		/// Dispatches the call to the base class and renders the control
		/// </summary>
		/// <param name="e">Event Argument</param>
		protected override void OnInitialized(EventArgs e)
		{
			base.OnInitialized(e);
			this.Render();
		}

		#endregion

		#region OnDataContextChanged

		/// <summary>
		/// Registers a data changed event at corresponding profileViewModel
		/// Gets the brush resources
		/// </summary>
		/// <param name="sender">The sender</param>
		/// <param name="e">Event arguments</param>
		private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			// unregister event
			if(null != this.profileViewModel)
			{
				this.profileViewModel.ProfileDataChanged -= this.ProfileViewModel_ProfileDataChanged;
			}
			// The previous view model is detached first, so a replaced data context no longer
			// triggers renders and the handler is not attached twice; a data context of another
			// type leaves the field null.
			this.profileViewModel = this.DataContext as ApoTomeProfileViewModel;

			if(null != this.profileViewModel)
			{
				this.profileViewModel.ProfileDataChanged += this.ProfileViewModel_ProfileDataChanged;
			}

			// Brushes are looked up only while one of them is missing; once both are found, later
			// data context changes skip the lookup.
			if((null == this.profileBrush) || (null == this.borderBrush))
			{
				this.profileBrush = this.TryFindResource("profileBrush") as SolidColorBrush;
				this.borderBrush = this.TryFindResource("borderBrush") as SolidColorBrush;
			}

			this.Render();
		}

		#endregion

		#region ProfileViewModel_ProfileDataChanged

		/// <summary>
		/// Dispatches the data changed event and renders control
		/// </summary>
		/// <param name="sender">The sender</param>
		/// <param name="e">Event arguments</param>
		private void ProfileViewModel_ProfileDataChanged(object sender, EventArgs e)
		{
			this.Render();
		}

		#endregion

		#region Canvas_LeftMouseButtonDown

		/// <summary>
		/// reset profile
		/// </summary>
		/// <param name="sender">The sender</param>
		/// <param name="e">Event arguments</param>
		private void Canvas_LeftMouseButtonDown(object sender, MouseButtonEventArgs e)
		{
			if((null == this.profileViewModel) || (null == this.canvas))
			{
				return;
			}

			// No render happens here; the control redraws when the view model raises
			// ProfileDataChanged.
			this.profileViewModel.Reset();
		}

		#endregion

		#region Render

		/// <summary>
		/// renders profile
		/// </summary>
		private void Render()
		{
			// Each call clears the canvas and rebuilds every shape from the current view model, so
			// no shape survives between renders.
			if(null == this.canvas)
			{
				return;
			}

			double borderThickness = 1d;
			// The drawing area leaves out the one-unit frame on each side; a 202 by 102 canvas
			// gives a 200 by 100 area with the origin at (1, 101).
			double actualCanvasWidth = this.canvas.ActualWidth - (2d * borderThickness);
			double actualCanvasHeight = this.canvas.ActualHeight - (2d * borderThickness);
			double originX = borderThickness; // x-axis
			double originY = actualCanvasHeight + borderThickness; // inverted y-axis

			// If the canvas has not been laid out yet, its actual size is zero and Render stops
			// here without clearing what is on the canvas.
			if((actualCanvasHeight < 1d) || (actualCanvasWidth < 1d))
			{
				return;
			}

			// clear the canvas child (old profile)
			this.canvas.Children.Clear();

			// add main rectangle
			Rectangle mainRectangle = new Rectangle();
			mainRectangle.Width = this.canvas.ActualWidth;
			mainRectangle.Height = this.canvas.ActualHeight;
			Canvas.SetTop(mainRectangle, 0d);
			Canvas.SetLeft(mainRectangle, 0d);
			mainRectangle.Stroke = this.borderBrush;
			mainRectangle.StrokeThickness = borderThickness;
			mainRectangle.Fill = Brushes.Transparent;
			this.canvas.Children.Add(mainRectangle);

			// get masked profile
		    double profileRange = -1d;
            double[] profileData = null;
		    if (null != this.profileViewModel)
		    {
                profileRange = this.profileViewModel.Range;
                profileData = this.profileViewModel.Profile;
		    }
            
            // With no view model, fewer than two samples or a Range that is not positive, only the
            // frame is left, and the division by Range below is never reached.
            if ((null == profileData) || (profileData.Length < 2) || (profileRange <= 0d))
			{
				return;
			}

			int dataCount = profileData.Length;

			// calculate x displacement
			double deltaX = actualCanvasWidth / (dataCount - 1);

			// calculate y displacement
			double deltaY = -actualCanvasHeight / profileRange;

			// add polyline
			Polyline profilePolyline = new Polyline();
			profilePolyline.Stroke = this.profileBrush;
			profilePolyline.StrokeThickness = 1;
			for(int i = 0; i < dataCount; i++)
			{
				// Samples run from the left edge to the right edge: with width 200 and 101
				// samples, sample 100 is at x = 2 * 100 + 1 = 201. With Range 50 and height 100,
				// deltaY is -2, so a value of 25 lands at y = -2 * 25 + 101 = 51.
				double dataX = deltaX * i + originX;
				double dataY = deltaY * profileData[i] + originY;
				profilePolyline.Points.Add(new Point(dataX, dataY));
			}
			this.canvas.Children.Add(profilePolyline);
		}

		#endregion

		#region Member

		// profileViewModel;
		private ApoTomeProfileViewModel profileViewModel;
		private SolidColorBrush profileBrush;
		private SolidColorBrush borderBrush;
		#endregion

	}
}
