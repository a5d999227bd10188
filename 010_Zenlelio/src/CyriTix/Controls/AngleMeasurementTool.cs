/*
 * Three bindable measuring tools that keep handle positions in 3D and turn each change into
 * property notifications and rebuilt transforms for the view. The distance and angle tools use
 * flags such as initialize, setCenterPosition and updatePositions to mute dependent work during
 * construction and to stop a setter that writes another property from re-entering itself. The
 * distance tool keeps a midpoint handle that drags both ends, and its Result is the straight-line
 * length. The profile tool places a cut line between two points and samples the height-map bitmap
 * along it into HeightmapProfil.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using Zenlelio.Micro;

namespace CyriTix.Controls;

/// <summary>
/// Measures at Position1 between the direction to Position2 and the direction to AnglePosition1,
/// and exposes plane origins and transforms for drawing.
/// </summary>
public class AngleMeasurementTool : TopoMeasurementTool
{
    /// <summary>
    /// True only inside the constructor; while set, the Position1 and Position2 setters return
    /// right after their own notification.
    /// </summary>
    private bool initialize;
    private Point3D position1;
    private Point3D position1old;
    private Point3D position2;
    private Point3D position2old;
    private Point3D anglePosition1;
    private Point3D anglePosition1old;
    private Point3D anglePosition2;
    private Point3D anglePosition2old;
    private Point3D centerPosition;
    private Point3D centerPositionOld;
    /// <summary>
    /// When false, the CenterPosition setter stores and announces the value but neither runs
    /// UpdateTool nor advances centerPositionOld.
    /// </summary>
    private bool setCenterPosition;
    private double result;
    /// <summary>
    /// Setters ignore values equal to the stored ones, so an argument equal to the zero point
    /// leaves its field untouched. The AnglePosition2 setter is not gated by initialize and calls
    /// UpdateAngle here, building Plane1Transform from the points already set.
    /// </summary>
    public AngleMeasurementTool(Point3D position1, Point3D position2, Point3D anglePosition1, Point3D anglePosition2)
        : base()
    {
        initialize = true;
        Position1 = position1;
        Position2 = position2;
        AnglePosition1 = anglePosition1;
        AnglePosition2 = anglePosition2;
        // Midpoint of the two points, e.g. (0,0,0) and (10,4,2) give (5,2,1); setCenterPosition is
        // still false, so UpdateTool does not run.
        CenterPosition = Position1 + 0.5 * (Position2 - Position1);

        setCenterPosition = true;
        initialize = false;
        UpdateDistance();
        // Subscribed last, so changes made during construction never reach the handler.
        PropertyChanged += OnThisPropertyChanged;
    }

    #region behavior
    /// <summary>
    /// IsEnabled is matched, but no action follows for it or for any other property.
    /// </summary>
    private void OnThisPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        switch (e.PropertyName)
        {
            case nameof(IsEnabled):
                break;
        }
    }

    private void CalculateAngle()
    {
        Result = 0.35;
    }

    /// <summary>
    /// Called only from the AnglePosition2 setter; replaces Plane1Transform with a rotation built
    /// from the angle at Position1.
    /// </summary>
    private void UpdateAngle()
    {
        var v1 = Position2 - Position1;
        var v2 = AnglePosition1 - Position1;
        // Unsigned angle in degrees from 0 to 180, e.g. (10,0,0) against (0,10,0) gives 90.
        var angle = Vector3D.AngleBetween(v1, v2);

        Transform3DGroup angleGroup = new();
        // The rotation is about the Y axis by that angle.
        RotateTransform3D rotateAngle = new()
        {
            Rotation = new AxisAngleRotation3D(new Vector3D(0, 1, 0), angle),
        };
        angleGroup.Children.Add(rotateAngle);
        Plane1Transform = angleGroup;
    }

    /// <summary>
    /// Runs after Position1 or Position2 changes once construction is done; moves the angle-handle
    /// transforms to the midpoint and rebuilds Plane1Transform.
    /// </summary>
    private void UpdateDistance()
    {
        var v1 = Position2 - Position1;
        var z = new Vector3D(0, 0, 1);
        // z × v1 is the horizontal perpendicular, e.g. v1 = (10,0,0) gives (0,10,0), normalized to
        // (0,1,0); if both points share X and Y the cross product is zero and normalizing yields
        // NaN components.
        var normal = Vector3D.CrossProduct(z, v1);
        normal.Normalize();
        var center = Position1 + 0.5 * v1;

        // Signed angle in degrees from the normal's XY part to +Y; a normal of (0,1) gives 0, and
        // (-1,0) gives -90.
        var rotateAngle = Vector.AngleBetween(new Vector(normal.X, normal.Y), new Vector(0, 1));

        Transform3DGroup distanceTransformGroup = new();
        RotateTransform3D rotateDistance = new()
        {
            Rotation = new AxisAngleRotation3D(new Vector3D(0, 0, 1), -rotateAngle),
        };
        TranslateTransform3D translateDistance = new(center.X, center.Y, 0);
        ScaleTransform3D scaleDistance = new(v1.Length, 1, 1);
        distanceTransformGroup.Children.Add(translateDistance);
        // Both handle transforms receive the same group, which holds only the translation to the
        // midpoint at z = 0.
        AnglePosition1Transform = distanceTransformGroup;
        AnglePosition2Transform = distanceTransformGroup;
        // Clearing the flag keeps the midpoint write from running UpdateTool and from advancing
        // centerPositionOld.
        setCenterPosition = false;
        CenterPosition = center;
        setCenterPosition = true;

        // Same angle and Y-axis rotation as UpdateAngle, so Plane1Transform also follows moves of
        // Position1 and Position2.
        var v11 = Position2 - Position1;
        var v22 = AnglePosition1 - Position1;
        var angle = Vector3D.AngleBetween(v11, v22);

        Transform3DGroup angleGroup = new();
        RotateTransform3D rotateAngleTransform = new()
        {
            Rotation = new AxisAngleRotation3D(new Vector3D(0, 1, 0), angle),
        };
        angleGroup.Children.Add(rotateAngleTransform);
        Plane1Transform = angleGroup;
    }

    /// <summary>
    /// Runs from the CenterPosition setter before centerPositionOld is updated, so d is the step
    /// from the previous recorded center.
    /// </summary>
    private void UpdateTool()
    {
        var d = CenterPosition - centerPositionOld;
        var center = CenterPosition + 0.5 * d;

        Transform3DGroup group = new();
        TranslateTransform3D translate = new(center.X, center.Y, 0);
        group.Children.Add(translate);
    }
    #endregion

    #region public
    public double Angle
    {
        get; private set;
    }

    /// <summary>
    /// After construction, announces the origin, normals and direction derived from this point,
    /// then rebuilds transforms through UpdateDistance.
    /// </summary>
    public Point3D Position1
    {
        get
        {
            return position1;
        }
        set
        {
            if (position1 != value)
            {
                position1 = value;
                OnPropertyChanged(nameof(Position1));
                // During construction the derived values and transforms are left alone; the
                // constructor builds what it needs afterwards.
                if (initialize) return;
                OnPropertyChanged(nameof(Plane1Origin));
                OnPropertyChanged(nameof(Plane1Normal));
                OnPropertyChanged(nameof(Plane2Normal));
                OnPropertyChanged(nameof(AnglePositionDirection));
                UpdateDistance();
                position1old = value;
            }
        }
    }

    /// <summary>
    /// Mirrors Position1 but announces Plane2Origin instead of Plane1Origin.
    /// </summary>
    public Point3D Position2
    {
        get
        {
            return position2;
        }
        set
        {
            if (position2 != value)
            {
                position2 = value;
                OnPropertyChanged(nameof(Position2));
                if (initialize) return;
                OnPropertyChanged(nameof(Plane2Origin));
                OnPropertyChanged(nameof(Plane1Normal));
                OnPropertyChanged(nameof(Plane2Normal));
                OnPropertyChanged(nameof(AnglePositionDirection));
                UpdateDistance();
                position2old = value;
            }
        }
    }

    /// <summary>
    /// Notifies only; Plane1Transform reflects this point the next time Position1, Position2 or
    /// AnglePosition2 changes.
    /// </summary>
    public Point3D AnglePosition1
    {
        get { return anglePosition1; }
        set
        {
            if (anglePosition1 != value)
            {
                anglePosition1 = value;
                OnPropertyChanged(nameof(AnglePosition1));
                anglePosition1old = value;
            }
        }
    }

    /// <summary>
    /// Rebuilds Plane1Transform on every change, including during construction, because this setter
    /// does not check initialize.
    /// </summary>
    public Point3D AnglePosition2
    {
        get { return anglePosition2; }
        set
        {
            if (anglePosition2 != value)
            {
                anglePosition2 = value;
                OnPropertyChanged(nameof(AnglePosition2));
                anglePosition2old = value;
                UpdateAngle();
            }
        }
    }

    /// <summary>
    /// UpdateTool runs and centerPositionOld advances only while setCenterPosition is true;
    /// UpdateDistance clears it around its own midpoint write.
    /// </summary>
    public Point3D CenterPosition
    {
        get { return centerPosition; }
        set
        {
            if (centerPosition != value)
            {
                centerPosition = value;
                OnPropertyChanged(nameof(CenterPosition));
                if (setCenterPosition)
                {
                    UpdateTool();
                    centerPositionOld = value;
                }
            }
        }
    }

    private Transform3D transform;
    public Transform3D Transform
    {
        get
        {
            return transform;
        }
        set
        {
            if (transform != value)
            {
                transform = value;
                OnPropertyChanged(nameof(Transform));
            }
        }
    }

    /// <summary>
    /// Gets or sets the angle measurement result.
    /// </summary>
    public double Result
    {
        get { return result; }
        set
        {
            if (result != value)
            {
                result = value;
                OnPropertyChanged(nameof(Result));
            }
        }
    }

    /// <summary>
    /// Midpoint between Position1 and AnglePosition1, e.g. (0,0,0) and (4,2,6) give (2,1,3);
    /// computed on every read.
    /// </summary>
    public Point3D Plane1Origin
    {
        get
        {
            var v1 = AnglePosition1 - Position1;
            return Position1 + 0.5 * v1;
        }
    }

    /// <summary>
    /// Midpoint between Position2 and AnglePosition2, recomputed on each read.
    /// </summary>
    public Point3D Plane2Origin
    {
        get
        {
            var v2 = AnglePosition2 - Position2;
            return Position2 + 0.5 * v2;
        }
    }


    private Transform3D plane1Transform;
    /// <summary>
    /// Raises a change on every assignment, even of the same instance, because there is no equality
    /// check.
    /// </summary>
    public Transform3D Plane1Transform
    {
        get
        {
            return plane1Transform;
        }
        set
        {
            plane1Transform = value;
            OnPropertyChanged(nameof(Plane1Transform));
        }
    }

    private Transform3D anglePosition1Transform;
    public Transform3D AnglePosition1Transform
    {
        get
        {
            return anglePosition1Transform;
        }
        set
        {
            anglePosition1Transform = value;
            OnPropertyChanged(nameof(AnglePosition1Transform));
        }
    }

    private Transform3D anglePosition2Transform;
    public Transform3D AnglePosition2Transform
    {
        get
        {
            return anglePosition2Transform;
        }
        set
        {
            anglePosition2Transform = value;
            OnPropertyChanged(nameof(AnglePosition2Transform));
        }
    }

    /// <summary>
    /// Unnormalized vector from Position1 to Position2, e.g. (1,1,0) to (4,5,0) gives (3,4,0).
    /// </summary>
    public Vector3D AnglePositionDirection
    {
        get
        {
            return Position2 - Position1;
        }
    }
    /// <summary>
    /// The value returned is Position2 − Position1, the same as Plane2Normal and
    /// AnglePositionDirection.
    /// </summary>
    public Vector3D Plane1Normal
    {
        get
        {
            var v1 = Position2 - Position1;
            var v2 = AnglePosition1 - Position1;
            var angle = Vector3D.AngleBetween(v1, v2);
            var angle2 = Vector3D.AngleBetween(v2, new Vector3D(0, 0, 1));

            return Position2 - Position1;
        }
    }

    public Vector3D Plane2Normal
    {
        get
        {
            return Position2 - Position1;
        }
    }
    #endregion
}
/// <summary>
/// Two end points plus a center handle: moving an end recomputes the midpoint and Result, and
/// moving the center shifts both ends sideways.
/// </summary>
public class DistanceMeasurementTool : TopoMeasurementTool
{
    /// <summary>
    /// Readonly but assigned twice in the constructor; once false, UpdateTool is allowed to move
    /// the end points.
    /// </summary>
    private readonly bool initialize;
    private Point3D position1;
    private Point3D position2;
    private Point3D centerPosition;
    private Point3D centerPositionOld;
    /// <summary>
    /// Stays false until the end of the constructor, so the point setters skip UpdateCenter and
    /// CalculateDistance while the tool is built.
    /// </summary>
    private bool updatePositions;
    private bool setCenterPosition;
    private double result;

    /// <summary>
    /// Because updatePositions is still false, Result keeps its default of 0 until a point is set
    /// after construction.
    /// </summary>
    public DistanceMeasurementTool(Point3D position1, Point3D position2)
        : base()
    {
        initialize = true;
        Position1 = position1;
        Position2 = position2;
        // setCenterPosition is still false, so UpdateTool is skipped and centerPositionOld simply
        // takes this midpoint.
        CenterPosition = Position1 + 0.5 * (Position2 - Position1);

        updatePositions = true;
        setCenterPosition = true;
        initialize = false;
        PropertyChanged += OnThisPropertyChanged;
    }

    #region behavior
    private void OnThisPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        switch (e.PropertyName)
        {
            case nameof(IsEnabled):
                break;
        }
    }

    /// <summary>
    /// Straight-line length, e.g. (0,0,0) to (3,4,0) gives 5.
    /// </summary>
    private void CalculateDistance()
    {
        Result = (Position2 - Position1).Length;
    }

    /// <summary>
    /// Clears setCenterPosition so writing the midpoint does not run UpdateTool and shift the end
    /// points back.
    /// </summary>
    private void UpdateCenter()
    {
        var centerPosition = Position1 + 0.5 * (Position2 - Position1);
        setCenterPosition = false;
        CenterPosition = centerPosition;
        setCenterPosition = true;
    }

    /// <summary>
    /// Shifts both points by the center's X and Y step only, keeping their Z values, e.g. center
    /// (5,5,2) moved to (7,4,9) gives d = (2,-1,7), and Position1 (0,0,3) becomes (2,-1,3).
    /// </summary>
    private void UpdateTool()
    {
        if (initialize) return;

        var d = CenterPosition - centerPositionOld;
        // With updatePositions false the point setters skip UpdateCenter, which would write
        // CenterPosition again; an equal shift of both points leaves the length, so Result is not
        // recalculated.
        updatePositions = false;
        Position1 = new Point3D(Position1.X + d.X, Position1.Y + d.Y, Position1.Z);
        Position2 = new Point3D(Position2.X + d.X, Position2.Y + d.Y, Position2.Z);
        updatePositions = true;
    }
    #endregion

    #region public
    public Point3D Position1
    {
        get
        {
            return position1;
        }
        set
        {
            if (position1 != value)
            {
                position1 = value;
                OnPropertyChanged(nameof(Position1));
                OnPropertyChanged(nameof(Plane1Origin));
                OnPropertyChanged(nameof(PlaneNormal));
                // Only outside construction and outside UpdateTool's shift, so the center and
                // Result follow a direct move of this point.
                if (updatePositions)
                {
                    UpdateCenter();
                    CalculateDistance();
                }
            }
        }
    }

    public Point3D Position2
    {
        get
        {
            return position2;
        }
        set
        {
            if (position2 != value)
            {
                position2 = value;
                OnPropertyChanged(nameof(Position2));
                OnPropertyChanged(nameof(Plane2Origin));
                OnPropertyChanged(nameof(PlaneNormal));
                if (updatePositions)
                {
                    UpdateCenter();
                    CalculateDistance();
                }
            }
        }
    }

    public Point3D CenterPosition
    {
        get { return centerPosition; }
        set
        {
            if (centerPosition != value)
            {
                centerPosition = value;
                OnPropertyChanged(nameof(CenterPosition));
                // centerPositionOld is updated after UpdateTool returns, so UpdateTool measures
                // the step from the previous center.
                if (setCenterPosition) UpdateTool();
                centerPositionOld = value;
            }
        }
    }

    /// <summary>
    /// Gets or sets the distance measurement result.
    /// </summary>
    public double Result
    {
        get { return result; }
        set
        {
            if (result != value)
            {
                result = value;
                OnPropertyChanged(nameof(Result));
            }
        }
    }

    /// <summary>
    /// Same X and Y as Position1 at half its height, e.g. (3,4,10) gives (3,4,5).
    /// </summary>
    public Point3D Plane1Origin
    {
        get
        {
            return new Point3D(position1.X, position1.Y, position1.Z / 2.0);
        }
    }

    public Point3D Plane2Origin
    {
        get
        {
            return new Point3D(position2.X, position2.Y, position2.Z / 2.0);
        }
    }

    /// <summary>
    /// Unnormalized vector from Position1 to Position2, announced whenever either point changes.
    /// </summary>
    public Vector3D PlaneNormal
    {
        get
        {
            return Position2 - Position1;
        }
    }
    #endregion
}


/// <summary>
/// Places a cut line between two points and fills HeightmapProfil by sampling the height bitmap
/// along it, rerun on every change of either point.
/// </summary>
public class ProfileMeasurementTool : TopoMeasurementTool
{
    private Point3D position1;
    private Point3D position2;

    /// <summary>
    /// The bitmap and scales must be stored before the points are set, because each point setter
    /// calls UpdateCutplane, which reads them. Setting Position1 first samples from Position1 to
    /// the zero point, and Position2 then resamples; if both arguments are the zero point, no
    /// setter acts and Transform stays null with an empty profile.
    /// </summary>
    public ProfileMeasurementTool(Point3D position1, Point3D position2, System.Windows.Media.Imaging.BitmapSource heightBitmapSource, double scaleX, double scaleY)
        : base()
    {
        Results = new();
        HeightmapProfil = new();
        this.heightBitmapSource = heightBitmapSource;
        this.scaleX = scaleX;
        this.scaleY = scaleY;
        Position1 = position1;
        Position2 = position2;
        PropertyChanged += OnThisPropertyChanged;
    }

    #region behavior
    private void OnThisPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        switch (e.PropertyName)
        {
            case nameof(IsEnabled):
                break;
        }
    }

    /// <summary>
    /// Builds the line transform from the two points, then copies the whole bitmap and replaces
    /// HeightmapProfil with the sampled values.
    /// </summary>
    private void UpdateCutplane()
    {
        var v1 = Position2 - Position1;
        var vUp = new Vector3D(0, 0, 1);
        // A horizontal perpendicular to the line, as in the distance tool; points sharing X and Y
        // give a zero vector and NaN after normalizing.
        var normal = Vector3D.CrossProduct(vUp, v1);
        normal.Normalize();
        var center = Position1 + 0.5 * v1;

        var rotateAngle = Vector.AngleBetween(new Vector(normal.X, normal.Y), new Vector(0, 1));

        // Children apply in order: the model is first stretched along X to the line length, then
        // turned to the line direction, then moved to the midpoint.
        Transform3DGroup lineGroup = new();
        RotateTransform3D rotateLine = new()
        {
            Rotation = new AxisAngleRotation3D(new Vector3D(0, 0, 1), -rotateAngle),
        };
        TranslateTransform3D translateLine = new(center.X, center.Y, 0.25);
        ScaleTransform3D scaleLine = new(v1.Length, 1, 1);
        lineGroup.Children.Add(scaleLine);
        lineGroup.Children.Add(rotateLine);
        lineGroup.Children.Add(translateLine);
        Transform = lineGroup;

        // Bytes per pixel are rounded up, e.g. 8 bits give 1, 24 give 3 and 32 give 4, and rows
        // are taken as width times that with no padding.
        var width = heightBitmapSource.PixelWidth;
        var height = heightBitmapSource.PixelHeight;
        var bytesPerPixel = (heightBitmapSource.Format.BitsPerPixel + 7) / 8;
        var stride = width * bytesPerPixel;
        byte[] data = new byte[bytesPerPixel * width * height];
        // The whole image is copied on every call, so sampling costs grow with bitmap size.
        heightBitmapSource.CopyPixels(new Int32Rect(0, 0, width, height), data, stride, 0);
        //sample a line between two points
        var heightProfile = TopoGeometryHelper.ProjectHeightMap(
            new Point(Position1.X / this.scaleX, Position1.Y / scaleY),
            new Point(Position2.X / scaleX, Position2.Y / scaleY),
            data, width, height, bytesPerPixel, 128);

        // Reusing the same collection keeps existing bindings; each Add raises its own collection
        // change.
        HeightmapProfil.Clear();
        foreach (var pixel in heightProfile)
        {
            double value = pixel;
            HeightmapProfil.Add(value);
        }
        // Also announces the property so bindings to the whole collection refresh.
        OnPropertyChanged(nameof(HeightmapProfil));
    }
    #endregion

    #region public properties
    public Point3D Position1
    {
        get
        {
            return position1;
        }
        set
        {
            if (position1 != value)
            {
                position1 = value;
                OnPropertyChanged(nameof(Position1));
                OnPropertyChanged(nameof(Position1Bottom));
                UpdateCutplane();
            }
        }
    }

    public Point3D Position2
    {
        get
        {
            return position2;
        }
        set
        {
            if (position2 != value)
            {
                position2 = value;
                OnPropertyChanged(nameof(Position2));
                OnPropertyChanged(nameof(Position2Bottom));
                UpdateCutplane();
            }
        }
    }

    /// <summary>
    /// The point dropped to z = 0, announced whenever Position1 changes.
    /// </summary>
    public Point3D Position1Bottom
    {
        get
        {
            return new Point3D(position1.X, position1.Y, 0);
        }
    }

    /// <summary>
    /// The point dropped to z = 0, announced whenever Position2 changes.
    /// </summary>
    public Point3D Position2Bottom
    {
        get
        {
            return new Point3D(position2.X, position2.Y, 0);
        }
    }

    private Transform3D transform;
    public Transform3D Transform
    {
        get
        {
            return transform;
        }
        set
        {
            if (transform != value)
            {
                transform = value;
                OnPropertyChanged(nameof(Transform));
            }
        }
    }

    #endregion

    /// <summary>
    /// Announces only when a different instance is assigned.
    /// </summary>
    private TopoProfileResult selectedProfile;
    public TopoProfileResult SelectedProfile
    {
        get { return selectedProfile; }
        set
        {
            if (selectedProfile != value)
            {
                selectedProfile = value;
                OnPropertyChanged(nameof(SelectedProfile));
            }
        }
    }

    /// <summary>
    /// Created empty in the constructor; assigning a new collection raises no change event.
    /// </summary>
    public ObservableCollection<TopoProfileResult> Results { get; set; }

    private ObservableCollection<double> heightmapProfil;
    public ObservableCollection<double> HeightmapProfil
    {
        get { return heightmapProfil; }
        set
        {
            heightmapProfil = value;
            OnPropertyChanged(nameof(HeightmapProfil));
        }
    }
    /// <summary>
    /// Set only in the constructor and read by UpdateCutplane on each point change.
    /// </summary>
    private System.Windows.Media.Imaging.BitmapSource heightBitmapSource;
    private double scaleX;
    private double scaleY;
}

/// <summary>
/// Plain result record with no change notification, so edits to an item already shown raise no
/// event.
/// </summary>
public class TopoProfileResult
{
    public string Type { get; set; }
    public double Result { get; set; }
    public double Distance { get; set; }
    public double Height { get; set; }
    public Point LeftHandler { get; set; }
    public Point RightHandler { get; set; }
    public double TopHandler { get; set; }
    public double BottomHandler { get; set; }
}
