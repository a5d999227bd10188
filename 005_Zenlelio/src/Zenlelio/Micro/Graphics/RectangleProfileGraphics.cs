using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using CyriTix.View;
using Zenlelio.Micro.Reflection;
using MediaBrush = System.Windows.Media.Brush;

namespace Zenlelio.Micro.Graphics
{
  /// <summary>
  /// Description for RectangleProfileGraphics.
  /// </summary>
  [GraphicElement("TiltRectangleGraphics", "Overlay", "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayRectangle")]
  public class RectangleProfileGraphics : TiltRectangleGraphics, IHasChannels
  {

    /// <summary>
    /// Owned profile model; it is created once and never reassigned in this class, so the wrapper
    /// properties below use it without null checks.
    /// </summary>
    private ProfileGraphics profileGraphics = new ProfileGraphics();
    /// <summary>
    /// A newly created element shows its profile as soon as its handles are visible.
    /// </summary>
    private bool showProfile = true;
    /// <summary>
    /// The constructor and OnPropertyChanged mirror this value into profileGraphics; it is divided
    /// by the render scale when drawn, so the line keeps a constant on-screen width.
    /// </summary>
    private double profileStrokeThickness = 1.0d;

    /// <summary>
    /// Holds the render scale captured on each profile render, which DrawProfiles uses to size the
    /// indicator dot; it starts at 1 so it is not zero before the first render.
    /// </summary>
    private double currentScale = 1d;

    #region Constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="RectangleProfileGraphics" /> class.
    /// </summary>
    public RectangleProfileGraphics()
    {
      SetMetadata(new GraphicElementMetadata(
        GraphicElementMetadata.GraphicElementFeatures.HasLines | 
        GraphicElementMetadata.GraphicElementFeatures.HasLineBegin |
        GraphicElementMetadata.GraphicElementFeatures.HasLineEnd |
        GraphicElementMetadata.GraphicElementFeatures.HasMeasure));

      Category = "RectangleProfileGraphics";
      CreateLocalizedName();

      IsMeasurementVisible = true;
      ProfileGraphics.MaxHeight = Math.Sqrt(
        Math.Pow(ReferenceLines[3].X1 - ReferenceLines[3].X2, 2) +
        Math.Pow(ReferenceLines[3].Y1 - ReferenceLines[3].Y2, 2)
        ) / 2;
      // Seeds the profile object with the current stroke and thickness, since later changes reach
      // it only through OnPropertyChanged.
      ProfileGraphics.Stroke = this.Stroke;
      ProfileGraphics.ShowIndicator = false;
      ProfileGraphics.ProfileStrokeThickness = this.ProfileStrokeThickness;
    }
    #endregion Constructors

    #region Properties
    /// <summary>
    /// Gets the profiles.
    /// </summary>
    /// <value>The profiles.</value>
    public double[][] Profiles
    {
      get { return profileGraphics.Profiles; }
    }

    /// <summary>
    /// Get or set showing profile.
    /// </summary>
    /// <value><c>true</c> if [show profile]; otherwise, <c>false</c>.</value>
    public bool ShowProfile
    {
      get
      {
        return showProfile;
      }
      set
      {
        // Only a real change raises the visual notification, so assigning the current value does
        // nothing.
        if (showProfile != value)
        {
          showProfile = value;
          OnVisualPropertyChanged("ShowProfile");
        }
      }
    }
    /// <summary>
    /// Gets or sets the distance in pixels between sample lines along 
    /// the baseline.
    /// </summary>
    public int PixelDistance
    {
      // Passes straight through to the profile object; no change notification is raised here,
      // unlike ShowProfile.
      get { return profileGraphics.PixelDistance; }
      set { profileGraphics.PixelDistance = value; }
    }

    /// <summary>
    /// Gets or sets whether the profile is valid or not.
    /// </summary>
    public bool IsProfileValid
    {
      get
      {
        return profileGraphics.IsProfileValid;
      }
      set 
      {
        // Also a plain pass-through, so setting it triggers no redraw from this class.
        profileGraphics.IsProfileValid = value;
      }
    }

    /// <summary>
    /// Gets the profile graphics.
    /// </summary>
    /// <value>The profile graphics.</value>
    public ProfileGraphics ProfileGraphics
    {
      get { return profileGraphics; }
    }

    /// <summary>
    /// Gets or sets the profile stroke thickness.
    /// </summary>
    /// <value>The profile stroke thickness.</value>
    public double ProfileStrokeThickness
    {
      get
      {
        return profileStrokeThickness;
      }
      set
      {
        if (profileStrokeThickness != value)
        {
          profileStrokeThickness = value;
          OnVisualPropertyChanged("ProfileStrokeThickness");
        }
      }
    }
    #endregion Properties

    #region IHasChannels implementation
    /// <summary>
    /// This method is a callback method and will be called
    /// by the platform every time the list of channels has been changed.
    /// </summary>
    void IHasChannels.OnChannelsPropertyChanged(ChannelSettingCollection channels)
    {
      (profileGraphics as IHasChannels).OnChannelsPropertyChanged(channels);

      // Marks the element modified only after the profile object has taken the new channel list.
      SetModified();
    }
    #endregion IHasChannels implementation
    #region Overrides
    #region protected Methods

    #region BaseProperties
    /// <summary>
    /// Get icon resource name.
    /// </summary>
    /// <returns></returns>
    protected override string GetIconNameCore()
    {
      return "OverlayProfile";
    }
    #endregion BaseProperties
    #region Render
    /// <summary>
    /// Renders the bounds core.
    /// </summary>
    /// <param name="drawingContext">The drawing context.</param>
    /// <param name="renderContext">The render context.</param>
    protected override void RenderCore(DrawingContext drawingContext, RenderContext renderContext)
    {
      base.RenderCore(drawingContext, renderContext);

      // Hiding the handles also hides the baseline and profile, leaving only the rectangle.
      if (ShowProfile && HandleVisibility == Visibility.Visible)
      {
        RenderProfileGraphics(drawingContext, renderContext);
      }
    }

    /// <summary>
    /// Update the position of handles.
    /// </summary>
    /// <param name="renderContext">Render context.</param>
    protected override void UpdateHandlesCore(RenderContext renderContext)
    {
      if (profileGraphics != null)
      {
        profileGraphics.UpdateHandles(renderContext);
      }

      base.UpdateHandlesCore(renderContext);
    }

    #endregion Render
    #region Properties

    /// <summary>
    /// Called when [property changed].
    /// </summary>
    /// <param name="e">The <see cref="System.ComponentModel.PropertyChangedEventArgs"/> instance containing the event data.</param>
    protected override void OnPropertyChanged(PropertyChangedEventArgs e)
    {
      base.OnPropertyChanged(e);

      switch (e.PropertyName)
      {
        // Any geometry change, including those forwarded from a reference line by the base class,
        // re-centres the baseline and recomputes MaxHeight.
        case "Geometry":
          ResetProfileGraphicsBaseline();
          break;
        case "Stroke":
          profileGraphics.Stroke = this.Stroke;
          // With exactly one profile brush, that brush follows the element stroke; with several,
          // each keeps its own brush.
          if( this.profileGraphics.ProfileBrushes != null && this.profileGraphics.ProfileBrushes.Count == 1 )
          {
            this.profileGraphics.ProfileBrushes[0] = this.Stroke;
          }
          break;
        case "ProfileStrokeThickness":
          profileGraphics.ProfileStrokeThickness = this.ProfileStrokeThickness;
          break;
      }
    }
    #endregion Properties
    #region LoadSave

    protected override void CopyGeometryFromCore(GraphicElement sourceElement)
    {
      // Copying happens only from another RectangleProfileGraphics; for any other source nothing
      // is copied, not even the base rectangle geometry.
      RectangleProfileGraphics sourceGraphic = sourceElement as RectangleProfileGraphics;
      if (sourceGraphic != null)
      {
        base.CopyGeometryFromCore(sourceElement);
        IsProfileValid = sourceGraphic.IsProfileValid;
        PixelDistance = sourceGraphic.PixelDistance;
        ShowProfile = sourceGraphic.ShowProfile;
        // The profile geometry is copied after the base copy, so it is the last geometry applied
        // to profileGraphics.
        profileGraphics.CopyGeometryFrom(sourceGraphic.ProfileGraphics);
      }
    }

    protected override IList<Point> GetRenderPoints()
    {
      // Flooring and adding 0.5 snaps each baseline end to a pixel centre, which keeps one-pixel
      // WPF lines crisp; for example, X1 = 10.7 becomes 10.5.
      Point p1 = new Point(Math.Floor(this.ProfileGraphics.Baseline.X1) + .5, Math.Floor(this.ProfileGraphics.Baseline.Y1) + .5);
      Point p2 = new Point(Math.Floor(this.ProfileGraphics.Baseline.X2) + .5, Math.Floor(this.ProfileGraphics.Baseline.Y2) + .5);

      if (Rotation != 0)
      {
        // When rotated, the unsnapped baseline ends are rotated and then snapped, so the snapped
        // values computed above are discarded.
        RotateTransform rotation = GetRotateTransform();
        p1 = rotation.Transform(new Point(this.ProfileGraphics.Baseline.X1, this.ProfileGraphics.Baseline.Y1));
        p2 = rotation.Transform(new Point(this.ProfileGraphics.Baseline.X2, this.ProfileGraphics.Baseline.Y2));
        p1.X = Math.Floor(p1.X) + .5;
        p1.Y = Math.Floor(p1.Y) + .5;
        p2.X = Math.Floor(p2.X) + .5;
        p2.Y = Math.Floor(p2.Y) + .5;
      }

      return new List<Point>() { p1, p2 };
    }

    #endregion LoadSave
    #endregion protected Methods
    #endregion Overrides
    #region private Methods
    /// <summary>
    /// Renders the profile graphics.
    /// </summary>
    /// <param name="drawingContext">The drawing context.</param>
    /// <param name="renderContext">The render context.</param>
    private void RenderProfileGraphics(DrawingContext drawingContext, RenderContext renderContext)
    {

      // Cached for DrawProfiles, which receives no render context of its own.
      currentScale = renderContext.Scale;

      // A zero-length baseline, with both ends equal, is not drawn.
      if (profileGraphics.Baseline.X1 != profileGraphics.Baseline.X2 ||
        profileGraphics.Baseline.Y1 != profileGraphics.Baseline.Y2
        )
      {
        // The baseline is at least 2 units thick: a StrokeThickness of 1 or less gives 2, while 3
        // gives 3.
        profileGraphics.Baseline.StrokeThickness = this.StrokeThickness > 1 ? this.StrokeThickness : 2;
        profileGraphics.Baseline.Render(drawingContext, renderContext);
      }

      if (ShowProfile && profileGraphics.SelectedProfiles != null && HandleVisibility == Visibility.Visible)
      {
        // With fewer than three sample points there is no interior point between the two baseline
        // ends, so no profile is drawn.
        if (profileGraphics.SamplePoints == null || profileGraphics.SamplePoints.Length < 3)
        {
          return;
        }

        // The plot height is the larger of MaxHeight and MinHeight in screen units. For example,
        // MinHeight 40 at scale 2 gives 20, so a MaxHeight of 50 wins, while a MaxHeight of 10
        // would give 20.
        double height = (profileGraphics.MinHeight / currentScale);

        profileGraphics.ProfileHeight = profileGraphics.MaxHeight > height 
          ? profileGraphics.MaxHeight 
          : height;

        // Dividing by the scale keeps the profile line width constant on screen as the zoom
        // changes.
        double profileRenderStrokeThickness = profileGraphics.ProfileStrokeThickness/currentScale;
        DrawProfiles(drawingContext, profileRenderStrokeThickness);

        if (profileGraphics.ShowIndicator)
        {
          if (this.profileGraphics.Baseline.X1 != profileGraphics.Baseline.X2 ||
            profileGraphics.Baseline.Y1 != profileGraphics.Baseline.Y2)
          {
           drawingContext.DrawGeometry(profileGraphics.Stroke, 
             GetLinePen(renderContext),
             profileGraphics.GetIndicationArrowGeometry());
          }
        }

      }
    }

    private void DrawProfiles(DrawingContext drawingContext, double profileRenderStrokeThickness)
    {
      // Interior sample points are mapped back through the inverse rotation into the element's
      // unrotated space, and the two ends are replaced by the exact baseline endpoints.
      GeneralTransform transformBack = GetRotateTransform().Inverse;
      Point[] samplePoints = new Point[profileGraphics.SamplePoints.Length];
      samplePoints[0] = new Point(profileGraphics.Baseline.X1, profileGraphics.Baseline.Y1);
      for (int i = 1; i < profileGraphics.SamplePoints.Length - 1; i++)
      {
        samplePoints[i] = transformBack.Transform(profileGraphics.SamplePoints[i]);
      }
      samplePoints[profileGraphics.SamplePoints.Length-1] =
        new Point(profileGraphics.Baseline.X2, profileGraphics.Baseline.Y2);

      if (profileGraphics.SelectedProfiles != null)
      {
        // All profiles share one maximum, so they are plotted on a common vertical scale.
        double maxValue = GetMaxProfileValue();
        for (int p = 0; p < profileGraphics.SelectedProfiles.Length; p++)
        {
          // A profile needs at least two values to form a line; ProfileBrushes is indexed by the
          // same position p.
          if (profileGraphics.SelectedProfiles[p].Length > 1)
          {
            Pen pen = new Pen(profileGraphics.ProfileBrushes[p], profileRenderStrokeThickness);
            pen.Freeze();

            List<Point> points = new List<Point>();
            // Stops at the shorter of the sample points and the profile values, so extra entries
            // on either side are ignored.
            for (int i = 0; i < Math.Min(
              profileGraphics.SamplePoints.Length, 
              profileGraphics.SelectedProfiles[p].Length); i++)
            {
              // Values rise from Baseline.Y1 whatever the baseline slope, and only X follows the
              // sample points; for example, value 128 with max 255 and ProfileHeight 50 gives Y1
              // minus about 25.1.
              double y = profileGraphics.Baseline.Y1 - profileGraphics.SelectedProfiles[p][i] * profileGraphics.ProfileHeight / maxValue;
              points.Add(new Point(samplePoints[i].X, y));
            }

            Point ptCurrent = points[0];
            for (int i = 1; i < points.Count; i++)
            {
              drawingContext.DrawLine(pen, ptCurrent, points[i]);
              ptCurrent = points[i];
            }

            if (profileGraphics.ShowIndicator)
            {
              // The indicator index is the rounded fraction of the profile length, clamped to the
              // last point. Position 0.5 over 10 values gives (int)5.5 = 5, and position 1.0 gives
              // 10, which is clamped to 9.
              int y = (int)(profileGraphics.CurrentProfileMeasurePosition * profileGraphics.SelectedProfiles[p].Length + 0.5);
              y = y >= points.Count ? points.Count - 1 : y;

              double x = points[y].X;
              double y1 = points[y].Y;
              // The dot radius is 4 screen units, divided by the scale so it does not grow with
              // zoom.
              const double currentEllipseProfileSize = 4;

              drawingContext.DrawEllipse(profileGraphics.ProfileBrushes[p], 
                pen, 
                new Point(x, y1), 
                currentEllipseProfileSize / currentScale, 
                currentEllipseProfileSize / currentScale);
            }
          }
        }
      }
    }
    private double GetMaxProfileValue()
    {
      // Starting at 0 means negative values never raise the maximum.
      double maxValue = 0;
      for (int p = 0; p < profileGraphics.SelectedProfiles.Length; p++)
      {
        for (int i = 0; i < profileGraphics.SelectedProfiles[p].Length; i++)
        {
          maxValue = maxValue > profileGraphics.SelectedProfiles[p][i] 
            ? maxValue 
            : profileGraphics.SelectedProfiles[p][i];
        }
      }
      // When every value is 0 or negative, or every profile is empty, 255 is used, so the result
      // is always above zero and the division in DrawProfiles never divides by zero.
      if (maxValue == 0)
      {
        maxValue = 255;
      }
      return maxValue;
    }

    private void ResetProfileGraphicsBaseline()
    {
      profileGraphics.MaxHeight = Math.Sqrt(
        Math.Pow(ReferenceLines[3].X1 - ReferenceLines[3].X2, 2) +
        Math.Pow(ReferenceLines[3].Y1 - ReferenceLines[3].Y2, 2)
        ) / 2;
      profileGraphics.Baseline.X1 = (ReferenceLines[3].X1 + ReferenceLines[3].X2) / 2;
      profileGraphics.Baseline.Y1 = (ReferenceLines[3].Y1 + ReferenceLines[3].Y2) / 2;
      profileGraphics.Baseline.X2 = (ReferenceLines[1].X1 + ReferenceLines[1].X2) / 2;
      profileGraphics.Baseline.Y2 = (ReferenceLines[1].Y1 + ReferenceLines[1].Y2) / 2;
    }
    #endregion private Methods

  }
}
