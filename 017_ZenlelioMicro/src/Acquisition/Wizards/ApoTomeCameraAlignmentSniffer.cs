/*
 * Follows one grating bar across each live camera frame and turns its slope into a tilt angle.
 * Every DataChanged event runs CalculateAlignment, which picks a start position (the focus ROI
 * centre, the last traced bar, or the image middle) and then calls EvaluateHorizontal or
 * EvaluateVertical. These step narrow profile strips along the bar, find the bar in each strip
 * with ApoTomeUtilities.Edgepoints, and centre the next strip on it. The first and last traced
 * points give the angle, which goes to AlignmentAngleAvailable subscribers with the line and the
 * first strip. Start and Stop attach and detach the handler, and the fields carry state from one
 * frame to the next.
 */
namespace Zenlelio.Micro.Acquisition.Wizards
{
    using System;
    using System.Windows;
    using System.Windows.Shapes;
    using Zenlelio.Micro.Analyzing.InteractiveMeasurement;
    using Zenlelio.Micro.Devices.ApoTome;
    using Zenlelio.Micro.Document;
    using Zenlelio.Micro.Graphics;
    using CyriTix;

    /// <summary>
    /// Class for calibration of ApoTome grating alignment angle.
    /// </summary>
    public class ApoTomeCameraAlignmentSniffer
    {
        /// <summary>
        /// Error statuses for ApoTome alignment procedure.
        /// </summary>
        public enum ApoTomeAlignmentError
        {
            /// <summary>
            /// OK.
            /// </summary>
            OK = 0,

            /// <summary>
            /// Internal.
            /// </summary>
            Internal,

            /// <summary>
            /// Error in angle range.
            /// </summary>
            Angle,

            /// <summary>
            /// Low contrast.
            /// </summary>
            Contrast,

            /// <summary>
            /// Bar line not found.
            /// </summary>
            NotFound,

            /// <summary>
            /// Bar line outside of image.
            /// </summary>
            Outside,

            /// <summary>
            /// ImageAnalyzer error.
            /// </summary>
            Analyzer
       }

        /// <summary>
        /// Caps the number of strips traced per frame and sets the size of positionX, positionY and
        /// angles, so no index can pass 39.
        /// </summary>
        private const int _MAXRECTANGLES = 40;

        /// <summary>
        /// Re-entry guard. While it is true, a DataChanged arriving during a calculation is dropped
        /// instead of starting a second one.
        /// </summary>
        private bool isLocked;
        private LiveImageDocument liveImageDocument;
        private ApoTomeWizardDevices devices;
        private RectRoiGraphics focusRoi;
        /// <summary>
        /// When true, the next frame takes its start position from the centre of the focus ROI
        /// instead of the last traced bar.
        /// </summary>
        private bool isFocusRoiUpdated;

        private bool isValid;
        private double angle;
        private ApoTomeAlignmentError error;

        /// <summary>
        /// Number of consecutive strips in which the bar was found and passed the slope check.
        /// Entries 0 to validPointCount-1 of positionX and positionY are the traced points.
        /// </summary>
        private int validPointCount;
        /// <summary>
        /// -1 marks "no start known yet". The Evaluate methods use a stored start only when it is
        /// greater than zero and otherwise fall back to the image middle.
        /// </summary>
        private double previousFoundLineStartX = -1;
        private double previousFoundLineStartY = -1;

        /// <summary>
        /// Corners of the first profile strip in image pixels. They are reported to subscribers so
        /// the strip can be drawn.
        /// </summary>
        private Point firstRectangleStart;
        private Point firstRectangleEnd;

        private int imageSizeX;
        private int imageSizeY;
        private int componentBitCount;
        private ApoTomeGridOrientation effectiveImageGratingOrientation;
        private double liveGratingPeriod;
        /// <summary>
        /// Used only as a holder for the traced line's end points, X1/Y1 and X2/Y2.
        /// </summary>
        private Line line = new Line();
        private Random random = new Random();
        private double[] positionX = new double[_MAXRECTANGLES];
        private double[] positionY = new double[_MAXRECTANGLES];
        private double[] angles = new double[_MAXRECTANGLES];

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="liveImageDocument">Live ImageDocument object.</param>
        /// <param name="devices">ApoTomeWizardDevices object.</param>
        /// <param name="effectiveImageGratingOrientation">ApoTomeGridOrientation from live image.</param>
        /// <param name="liveGratingPeriod">Image grating period as read from Instrument.ApoTomeGridSize.CurrentPosSummary (Instrument.ApoTomeGridSurface.LiveMode[...].GratingPeriod).</param>
        public ApoTomeCameraAlignmentSniffer(LiveImageDocument liveImageDocument, ApoTomeWizardDevices devices, ApoTomeGridOrientation effectiveImageGratingOrientation, double liveGratingPeriod)
        {
            this.liveImageDocument = liveImageDocument;
            this.devices = devices;
            // With no live document the handler is never attached, and CalculateAlignment would
            // report Internal anyway.
            if (this.liveImageDocument != null)
            {
                this.liveImageDocument.DataChanged += new EventHandler<EventArgs>(this.LiveImageDocument_DataChanged);
            }

            this.isLocked = false;
            // Starts true so the first frame seeds its start from the focus ROI if one is set by
            // then.
            this.isFocusRoiUpdated = true;
            this.effectiveImageGratingOrientation = effectiveImageGratingOrientation;
            this.liveGratingPeriod = liveGratingPeriod;
        }

        /// <summary>
        /// AlignmentAngleAvailable event, raised in LiveImageDocument_DataChanged. As a field-like
        /// event it subscribes and unsubscribes lock-free, so no concurrent subscription is lost.
        /// </summary>
        public event EventHandler<ApoTomeCameraAlignmentEventArgs> AlignmentAngleAvailable;

        /// <summary>
        /// Gets/sets FocusRoi.
        /// </summary>
        public RectRoiGraphics FocusRoi
        {
            get { return this.focusRoi; }

            // Unhooks the old ROI before hooking the new one, so a replaced ROI no longer marks
            // the start for reseeding. Assigning a ROI does not itself set isFocusRoiUpdated.
            set
            {
                if (this.focusRoi != null)
                {
                    this.focusRoi.PropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler(this.FocusRoi_PropertyChanged);
                }

                this.focusRoi = value;

                if (this.focusRoi != null)
                {
                    this.focusRoi.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(this.FocusRoi_PropertyChanged);
                }
            }
        }

        /// <summary>
        /// Start listening for datachanged events.
        /// </summary>
        public void Start()
        {
            if (this.liveImageDocument != null)
            {
                // Removing first keeps the handler from being attached twice, since the
                // constructor already subscribed it, and a second copy would run the calculation
                // twice per frame.
                this.liveImageDocument.DataChanged -= new EventHandler<EventArgs>(this.LiveImageDocument_DataChanged);
                this.liveImageDocument.DataChanged += new EventHandler<EventArgs>(this.LiveImageDocument_DataChanged);
                this.isLocked = false;
                // A restart reseeds the trace from the focus ROI centre on the next frame.
                this.isFocusRoiUpdated = true;
            }
        }

        /// <summary>
        /// Stop listening for datachanged events.
        /// </summary>
        public void Stop()
        {
            if (this.liveImageDocument != null)
            {
                this.liveImageDocument.DataChanged -= new EventHandler<EventArgs>(this.LiveImageDocument_DataChanged);
            }
        }

        private void LiveImageDocument_DataChanged(object sender, EventArgs e)
        {
            // Drops frames that arrive while the previous calculation is still running.
            if (this.isLocked)
            {
                return;
            }

            this.isLocked = true;

            this.CalculateAlignment();

            // Subscribers always receive the current error code. On an invalid frame the line and
            // angle still hold the values left by the last valid frame.
            if (this.AlignmentAngleAvailable != null)
            {
                Point line_start = new Point(this.line.X1, this.line.Y1);
                Point line_end = new Point(this.line.X2, this.line.Y2);
                Point rect_start = this.firstRectangleStart;
                Point rect_end = this.firstRectangleEnd;
                // The error enum is passed as its int value, so OK arrives as 0 and Analyzer as 6.
                this.AlignmentAngleAvailable(this, new ApoTomeCameraAlignmentEventArgs(this.angle, this.isValid, (int)this.error, line_start, line_end, rect_start, rect_end));
            }

            // The lock is released only after subscribers return, so frames that arrive while a
            // subscriber is running are dropped too.
            this.isLocked = false;
        }

        private void CalculateAlignment()
        {
            // Cleared first so every early return leaves the frame marked invalid.
            this.isValid = false;
            this.error = ApoTomeAlignmentError.OK;

            if (this.liveImageDocument == null || this.devices == null || this.devices.ApoTomeHardware == null)
            {
                this.error = ApoTomeAlignmentError.Internal;
                return;
            }

            // Reseeding happens once per ROI change. Later frames keep following the bar from
            // where the last trace put it.
            if (this.isFocusRoiUpdated)
            {
                this.isFocusRoiUpdated = false;

                if (this.focusRoi != null)
                {
                    // The ROI centre becomes the start in both axes. For example, Left 100, Width
                    // 60, Top 200, Height 40 gives a start of (130, 220).
                    double x = this.focusRoi.Left + this.focusRoi.Width / 2.0;
                    double y = this.focusRoi.Top + this.focusRoi.Height / 2.0;
                    this.previousFoundLineStartX = x;
                    this.previousFoundLineStartY = y;
                }
            }

            ImageAccessor accessor = this.liveImageDocument.CreateAccessor();
            this.imageSizeX = accessor.Bounds.SizeX;
            this.imageSizeY = accessor.Bounds.SizeY;
            // Image size and bit depth are read fresh each frame. The strip loops use them for
            // bounds and the contrast check, with 2^bits as the full range.
            this.componentBitCount = accessor.ComponentBitCount;

            if (this.effectiveImageGratingOrientation == ApoTomeGridOrientation.Horizontal)
            {
                this.EvaluateHorizontal();
            }
            else
            {
                this.EvaluateVertical();
            }

            // The correction applies only when at least five points were traced, so a short or
            // failed trace does not move the start for the next frame.
            if (this.validPointCount >= 5)
            {
                // if last line found too far from initial line, fix it
                if (Math.Abs(this.previousFoundLineStartX - this.positionX[0]) > 2.0)
                {
                    this.previousFoundLineStartX = this.positionX[0];
                }

                if (Math.Abs(this.previousFoundLineStartY - this.positionY[0]) > 2.0)
                {
                    this.previousFoundLineStartY = this.positionY[0];
                }
            }

            // A frame counts as valid once five or more points were traced, even if the loop then
            // stopped on an error such as Angle or Outside. In that case the angle comes from the
            // points found before the stop.
            this.isValid = this.error == ApoTomeAlignmentError.OK || this.validPointCount >= 5;

            if (this.isValid)
            {
                // The angle uses only the first and last traced points, not the per-strip angles.
                this.line.X1 = this.positionX[0];
                this.line.Y1 = this.positionY[0];
                this.line.X2 = this.positionX[this.validPointCount - 1];
                this.line.Y2 = this.positionY[this.validPointCount - 1];

                double dx = this.line.X2 - this.line.X1;
                double dy = this.line.Y2 - this.line.Y1;

                // Zero difference in either axis marks the frame invalid with Internal before the
                // division below. With a single traced point both differences are zero.
                if (dx == 0.0 || dy == 0.0)
                {
                    this.error = ApoTomeAlignmentError.Internal;
                    this.isValid = false;
                    return;
                }

                if (this.effectiveImageGratingOrientation == ApoTomeGridOrientation.Horizontal)
                {
                    // Slope of the bar against the x axis in degrees. For example, dx = 390 and dy
                    // = 3.4 give about 0.5°.
                    this.angle = Math.Atan(dy / dx) * 180 / Math.PI; // RAD2GRAD convert definition!
                }
                else   // reversed dx, dy must be used if vertical, assuming sine behavior!
                {
                    // Here the bar runs down the image, so dx/dy gives its tilt away from
                    // vertical. A 0° result again means aligned.
                    this.angle = Math.Atan(dx / dy) * 180 / Math.PI; // RAD2GRAD convert definition!
                }
            }
        }

        private void EvaluateHorizontal()
        {
            // Guards the strip-size arithmetic below. A zero period would give zero-width strips
            // and a zero step.
            if (this.liveGratingPeriod <= 0 || this.imageSizeX <= 0 || this.imageSizeY <= 0)
            {
                this.error = ApoTomeAlignmentError.Internal;
                return;
            }

            // The count is reset only after the guard, so an early Internal return leaves the
            // count from the previous frame.
            this.validPointCount = 0;

            // Integer division of the width, so 1000 gives a 50 px margin on each side and
            // stepping runs from x = 50 to 950.
            double marginHorizontal = this.imageSizeX / 20;
            double first = marginHorizontal;
            double end = this.imageSizeX - marginHorizontal;
            // Default start row is the image middle, for example 400 for an 800-row image.
            double currentFoundLineStartY = this.imageSizeY / 2.0;
            if (this.previousFoundLineStartY > 0)
            {
                currentFoundLineStartY = this.previousFoundLineStartY;
            }

            // height of one line analysis rectangle
            int heightInt = (int)(2.0 * this.liveGratingPeriod + 0.5);
            // Each profile runs vertically through 2 * height pixels, centred on the expected bar
            // row. A period of 10 gives heightInt 20 and a 40 px profile from row 380 to 420
            // around 400.
            double height = heightInt;
            int extendedHeight = 2 * heightInt;

            // width of one line analysis rectangle
            double halfWidth = 0.5 * this.liveGratingPeriod; // one is enough, do not evalulate to much
            double width = 2.0 * halfWidth; // should be about liveGratingPeriod
            // Strips step sideways by one period. With period 10 and the 40-strip cap, tracing
            // reaches at most x = 50 + 39 * 10 = 440, short of the 950 end on wide images.
            double delta = width;

            // avoid disaster at the bottom or top
            if (currentFoundLineStartY - height < 5.0)
            {
                currentFoundLineStartY = height + 5.0;
            }

            if (currentFoundLineStartY + height > this.imageSizeY - 5.0)
            {
                currentFoundLineStartY = this.imageSizeY - height - 5.0;
            }

            // Bars shorter than half a period are not accepted as bars, with a floor of 1 px for
            // tiny periods.
            int findBarMinBarLength = (int)(this.liveGratingPeriod / 2.0);
            if (findBarMinBarLength < 1)
            {
                findBarMinBarLength = 1;
            }

            // initialized depending on findBarContrast settings at profile for AnalyzeEyepiece
            double findBarMinContrast = 0;

            for (int i = 0; i < _MAXRECTANGLES; ++i)
            {
                LineGraphics profileLine = new LineGraphics();
                int center_x = (int)(first + 0.5);
                // center_y is the profile's upper end (start row minus height), and top holds the
                // same column as center_x, so the line is vertical at x = center_x.
                int center_y = (int)(currentFoundLineStartY - height + 0.5);
                int top = center_x;
                int bottom = center_y + extendedHeight;
                profileLine.X1 = center_x;
                profileLine.Y1 = center_y;
                profileLine.X2 = top;
                profileLine.Y2 = bottom;

                // Stops with Outside once the recentred profile reaches within 1 px of the top or
                // bottom edge. This can happen as the trace drifts along a steep bar.
                if (profileLine.Y1 <= 1 || profileLine.Y2 + 1 >= this.imageSizeY)
                {
                    this.error = ApoTomeAlignmentError.Outside;
                    break;
                }

                // The stroke thickness makes the profile a band one period wide instead of a
                // single pixel column.
                profileLine.StrokeThickness = width;

                ImageAnalyzer analyzer = new ImageAnalyzer()
                {
                    ImageDocument = this.liveImageDocument,
                    ProfileGraphicElement = profileLine,
                    PixelDistance = 1,
                    ImageAccessorBounds = this.liveImageDocument.Bounds
                };

                analyzer.AnalyzeProfile();
                double[][] profiles = analyzer.Profiles;

                // Only the first profile returned is used.
                if (profiles == null || profiles.Length < 1)
                {
                    this.error = ApoTomeAlignmentError.Analyzer;
                    break;
                }

                double[] profile = profiles[0];

                // The first strip records the rectangle reported to subscribers and decides
                // whether the frame has enough contrast at all.
                if (i == 0)
                {
                    this.firstRectangleStart.X = first - halfWidth;
                    this.firstRectangleStart.Y = currentFoundLineStartY - height;
                    this.firstRectangleEnd.X = first + halfWidth;
                    this.firstRectangleEnd.Y = currentFoundLineStartY + height;

                    // For 8-bit data maxRange is 256, so a profile needs a max-minus-min spread of
                    // at least 12.8 to pass.
                    double maxRange = Math.Pow(2, this.componentBitCount);
                    double foundDynamic = this.DynamicFromProfile(profile);
                    double rangeRelation = foundDynamic / maxRange;
                    if (rangeRelation < 0.05)
                    {
                        this.error = ApoTomeAlignmentError.Contrast;
                        break;
                    }

                    // Sixteenth of the spread found, for example 64 / 16 = 4, is the least
                    // contrast a bar must have in every later strip.
                    findBarMinContrast = foundDynamic / 16.0;
                }

                bool findBarAbsolute = true;
                bool findBarInvert = false;
                bool findBarStreamlined = true;
                bool findBarSkipRefine = false;
                int findBarCount = 0;
                // Edgepoints fills this array with positions, which are treated as offsets from
                // the profile's start row.
                double[] findBarResult = new double[profile.Length];
                ApoTomeUtilities.Edgepoints(profile, profile.Length, findBarAbsolute, findBarInvert, findBarStreamlined, findBarMinBarLength, findBarMinContrast, findBarSkipRefine, ref findBarCount, ref findBarResult);

                if (findBarCount <= 0)
                {
                    this.error = ApoTomeAlignmentError.NotFound;
                    break;
                }
                else if (findBarCount > 1)
                {
                    int indexBest = 0;
                    double barPosition = findBarResult[0] + profileLine.Y1;
                    double bestDistance = Math.Abs(barPosition - currentFoundLineStartY);
                    for (int fb = 1; fb < findBarCount; ++fb)
                    {
                        barPosition = findBarResult[fb] + profileLine.Y1;

                        if (Math.Abs(barPosition - currentFoundLineStartY) < bestDistance)
                        {
                            indexBest = fb;
                            bestDistance = Math.Abs(barPosition - currentFoundLineStartY);
                        }
                    }

                    {
                        // findBarResult[0] does not have to be the match line, which is expected...
                        findBarResult[0] = findBarResult[indexBest];
                    }
                }

                this.positionX[i] = first;
                // Converts the profile offset to an image row by adding the profile's start row.
                this.positionY[i] = findBarResult[0] + profileLine.Y1;

                if (i >= 1)
                {
                    // dxTmp always equals delta, one period, so it is never zero here. A row jump
                    // of about 0.875 px per 10 px step already reaches 5°.
                    double dxTmp = this.positionX[i] - this.positionX[i - 1];
                    double dyTmp = this.positionY[i] - this.positionY[i - 1];
                    this.angles[i] = Math.Atan(dyTmp / dxTmp) * 180.0 / Math.PI;

                    // Any step tilting 5° or more stops the trace with Angle. Points up to the
                    // previous strip stay counted.
                    if (Math.Abs(this.angles[i]) >= 5)
                    {
                        this.error = ApoTomeAlignmentError.Angle;
                        break;
                    }
                }

                this.validPointCount++;
                first = first + delta;
                // Centres the next strip on the bar just found, which is how the trace follows a
                // tilted bar across the image.
                currentFoundLineStartY = this.positionY[i];

                // Stops once the next strip would pass the right margin.
                if (first > end)
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Mirror of EvaluateHorizontal with the axes swapped. Strips step down the image and each
        /// profile runs horizontally to find the bar's column.
        /// </summary>
        private void EvaluateVertical()
        {
            if (this.liveGratingPeriod <= 0 || this.imageSizeX <= 0 || this.imageSizeY <= 0)
            {
                this.error = ApoTomeAlignmentError.Internal;
                return;
            }

            this.validPointCount = 0;

            // Integer division of the height, so 800 rows give a 40 px margin at top and bottom.
            double marginVertical = this.imageSizeY / 20;
            double first = marginVertical;
            double end = this.imageSizeY - marginVertical;
            double currentFoundLineStartX = this.imageSizeX / 2.0;
            if (this.previousFoundLineStartX > 0)
            {
                currentFoundLineStartX = this.previousFoundLineStartX;
            }

            // width of one line analysis rectangle
            int widthInt = (int)(2.0 * this.liveGratingPeriod + 0.5);
            double width = widthInt;
            int extendedWidth = 2 * widthInt;

            // height of one line analysis rectangle
            double halfHeight = 0.5 * this.liveGratingPeriod; // one is enough, do not evalulate to much
            double height = 2.0 * halfHeight; // should be about liveGratingPeriod
            double delta = height;

            // avoid disaster at the left or right
            if (currentFoundLineStartX - width < 5.0)
            {
                currentFoundLineStartX = width + 5.0;
            }

            if (currentFoundLineStartX + width > this.imageSizeX - 5.0)
            {
                currentFoundLineStartX = this.imageSizeX - width - 5.0;
            }

            int findBarMinBarLength = (int)(this.liveGratingPeriod / 2.0);
            if (findBarMinBarLength < 1)
            {
                findBarMinBarLength = 1;
            }

            // initialized depending on findBarContrast settings at profile for AnalyzeEyepiece
            double findBarMinContrast = 0;

            for (int i = 0; i < _MAXRECTANGLES; ++i)
            {
                LineGraphics profileLine = new LineGraphics();
                int center_x = (int)(first + 0.5);
                // The names are swapped here. center_x holds the strip's row and center_y the
                // profile's left column, so the assignments below build a horizontal line at row
                // center_x.
                int center_y = (int)(currentFoundLineStartX - width + 0.5);
                int top = center_x;
                int bottom = center_y + extendedWidth;
                profileLine.X1 = center_y;
                profileLine.Y1 = center_x;
                profileLine.X2 = bottom;
                profileLine.Y2 = top;

                // Stops with Outside once the recentred profile comes within 1 px of the left or
                // right edge.
                if (profileLine.X1 <= 1 || profileLine.X2 + 1 >= this.imageSizeX)
                {
                    this.error = ApoTomeAlignmentError.Outside;
                    break;
                }

                profileLine.StrokeThickness = height;

                ImageAnalyzer analyzer = new ImageAnalyzer()
                {
                    ImageDocument = this.liveImageDocument,
                    ProfileGraphicElement = profileLine,
                    PixelDistance = 1,
                    ImageAccessorBounds = this.liveImageDocument.Bounds
                };

                analyzer.AnalyzeProfile();
                double[][] profiles = analyzer.Profiles;

                if (profiles == null || profiles.Length < 1)
                {
                    this.error = ApoTomeAlignmentError.Analyzer;
                    break;
                }

                double[] profile = profiles[0];

                if (i == 0)
                {
                    // The reported rectangle is two periods wide around the start column and one
                    // period tall around the strip's row.
                    this.firstRectangleStart.X = currentFoundLineStartX - width;
                    this.firstRectangleStart.Y = first - halfHeight;
                    this.firstRectangleEnd.X = currentFoundLineStartX + width;
                    this.firstRectangleEnd.Y = first + halfHeight;

                    // Same contrast rule as the horizontal pass: a spread under 5% of 2^bits fails
                    // the frame with Contrast.
                    double maxRange = Math.Pow(2, this.componentBitCount);
                    double foundDynamic = this.DynamicFromProfile(profile);
                    double rangeRelation = foundDynamic / maxRange;
                    if (rangeRelation < 0.05)
                    {
                        this.error = ApoTomeAlignmentError.Contrast;
                        break;
                    }

                    findBarMinContrast = foundDynamic / 16.0;
                }

                bool findBarAbsolute = true;
                bool findBarInvert = false;
                bool findBarStreamlined = true;
                bool findBarSkipRefine = false;
                int findBarCount = 0;
                double[] findBarResult = new double[profile.Length];
                ApoTomeUtilities.Edgepoints(profile, profile.Length, findBarAbsolute, findBarInvert, findBarStreamlined, findBarMinBarLength, findBarMinContrast, findBarSkipRefine, ref findBarCount, ref findBarResult);

                if (findBarCount <= 0)
                {
                    this.error = ApoTomeAlignmentError.NotFound;
                    break;
                }
                else if (findBarCount > 1)
                {
                    int indexBest = 0;
                    double barPosition = findBarResult[0] + profileLine.X1;
                    double bestDistance = Math.Abs(barPosition - currentFoundLineStartX);
                    for (int fb = 1; fb < findBarCount; ++fb)
                    {
                        barPosition = findBarResult[fb] + profileLine.X1;
                        if (Math.Abs(barPosition - currentFoundLineStartX) < bestDistance)
                        {
                            indexBest = fb;
                            bestDistance = Math.Abs(barPosition - currentFoundLineStartX);
                        }
                    }

                    {
                        // findBarResult[0] does not have to be the match line, which is expected...
                        findBarResult[0] = findBarResult[indexBest];
                    }
                }

                // Converts the profile offset to an image column by adding the profile's left end.
                this.positionX[i] = findBarResult[0] + profileLine.X1;
                this.positionY[i] = first;

                if (i >= 1)
                {
                    double dxTmp = this.positionX[i] - this.positionX[i - 1];
                    double dyTmp = this.positionY[i] - this.positionY[i - 1];
                    // dx/dy here because the step is vertical. dyTmp is one period and never zero.
                    this.angles[i] = Math.Atan(dxTmp / dyTmp) * 180.0 / Math.PI;

                    if (Math.Abs(this.angles[i]) >= 5)
                    {
                        this.error = ApoTomeAlignmentError.Angle;
                        break;
                    }
                }

                this.validPointCount++;
                first = first + delta;
                // The next strip is centred on this column, following the bar down the image.
                currentFoundLineStartX = this.positionX[i];

                if (first > end)
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Returns max minus min of the profile. Null or empty input gives 0, which always fails
        /// the 5% contrast check.
        /// </summary>
        private double DynamicFromProfile(double[] profile)
        {
            double retVal = 0;

            if (profile == null)
            {
                return retVal;
            }

            int eNum = profile.Length;

            if (eNum < 1)
            {
                return retVal;
            }

            double tmpMin = profile[0];
            double tmpMax = profile[0];

            for (int i = 1; i < eNum; ++i)
            {
                if (profile[i] < tmpMin)
                {
                    tmpMin = profile[i];
                }

                if (profile[i] > tmpMax)
                {
                    tmpMax = profile[i];
                }
            }

            retVal = tmpMax - tmpMin;

            return retVal;
        }

        private void FocusRoi_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only a ModificationId change, which the ROI raises, triggers reseeding. Other
            // property notifications are ignored.
            if (e.PropertyName == "ModificationId")
            {
                this.isFocusRoiUpdated = true;
            }
        }
    }
}
