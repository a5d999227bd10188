/*
 * Measures how camera brightness changes as the TIRF slider beam angle is swept, and derives the
 * objective pupil borders and the slider offset from that curve. ExecuteCore drives the whole run.
 * It first does a coarse sweep, then a fine sweep around each border found. Each angle is applied
 * through an asynchronous hardware function, and the thread waits on tirfSliderTerminated, which
 * HardwareFunctionCompleted sets. Every measured point goes into the calibration document's point
 * list. Border detection works on that list, optionally after smoothing. Borders that fail the
 * plausibility check are replaced by the fixed defaults -61.5 and 61.5.
 */
using System;
using System.Linq;
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Devices.Cameras;
using Zenlelio.Micro.Devices.Mtb;
using Zenlelio.Micro.Document;
using CyriTix;
using Zenlelio.Micro.Diagnostics;

namespace Zenlelio.Micro.Acquisition.Wizards
{
	/// <summary>
	/// Function for automatically calibrating the TIRF sliders Offset.
	/// </summary>
	public sealed class TIRFOffsetCalibrationFunction : FunctionBase
	{
		/// <summary>
		/// The handle that signals that the TIRF Slider has Terminated its movements	
		/// </summary>
		private readonly System.Threading.ManualResetEvent tirfSliderTerminated =
			new System.Threading.ManualResetEvent(false);

		/// <summary>
		/// The calibration document
		/// </summary>
		private readonly TIRFOffsetCalibration calibrationDocument;

		/// <summary>
		/// The camera document.
		/// </summary>
		private readonly Camera camera;

		/// <summary>
		/// The TIRF Slider document.
		/// </summary>
		private readonly TIRFSlider slider;

		/// <summary>
		/// The Objective Changer device.
		/// </summary>
		private readonly ObjectiveChanger objectiveChanger;

		/// <summary>
		///  Contains a flag whether the graph smoothing is on or not
		/// </summary>
		private bool isGraphSmoothingOn = true;

		/// <summary>
		///  Holds SmoothingIterationCount
		/// </summary>
		private double smoothingIterationCount = 5;

		/// <summary>
		/// Angle in degrees that the current scan step applies and records. ExecuteCore and both
		/// scan methods share it, and each scan sets its own start value before using it.
		/// </summary>
		private double counterX;

		/// <summary>
		/// Running progress in percent. Each recorded point adds progressStep to it, and
		/// ProgressPercentage shows its integer part.
		/// </summary>
		private double progress;

		private double progressStep;

        /// <summary>
        ///  Logging interface
        /// </summary>
        private static readonly ILog2 log = Log4NetWrapper.GetLogger(typeof(TIRFOffsetCalibrationFunction));

	    /// <summary>
	    /// Width in degrees of the fine window around each border. With FineStep 0.5 the window
	    /// runs from border - 5 to border + 5, inclusive, which gives 21 points per border.
	    /// </summary>
	    private const double FineScanInterval = 10;

		/// <summary>
		/// Initializes a new instance of the <see cref="TIRFOffsetCalibrationFunction"/> class.
		/// </summary>
		/// <param name="calibrationDocument">The calibration document.</param>
		/// <param name="camera">The camera.</param>
		/// <param name="slider">The slider.</param>
		/// <param name="objectiveChanger">The objective changer.</param>
		/// <exception cref="System.ArgumentNullException">Thrown when any of the parameters is null.</exception>
		public TIRFOffsetCalibrationFunction(TIRFOffsetCalibration calibrationDocument, Camera camera, TIRFSlider slider, ObjectiveChanger objectiveChanger)
		{
			if (calibrationDocument == null)
			{
                    throw new System.ArgumentNullException("calibrationDocument");
			}

			if (camera == null)
			{
                    throw new System.ArgumentNullException("camera");
			}

			if (slider == null)
			{
                    throw new System.ArgumentNullException("slider");
			}

			if (objectiveChanger == null)
			{
                    throw new System.ArgumentNullException("objectiveChanger");
			}

			this.calibrationDocument = calibrationDocument;
			this.camera = camera;
			this.slider = slider;
			this.objectiveChanger = objectiveChanger;

			Name = "TIRF Offset Calibration Function";
		}

		/// <summary>
		/// Gets or sets a value indicating whether graph smoothing is on.
		/// </summary>
		public bool IsGraphSmoothingOn
		{
			get
			{
				return isGraphSmoothingOn;
			}

			set
			{
				isGraphSmoothingOn = value;
				OnPropertyChanged("IsGraphSmoothingOn");
			}
		}

		/// <summary>
		/// Gets or sets the smoothing iteration count.
		/// </summary>
		public double SmoothingIterationCount
		{
			get
			{
				return smoothingIterationCount;
			}

			set
			{
				// Stored as a double, but SmoothingGraph truncates it to an int, so 2.9 gives 2
				// iterations.
				smoothingIterationCount = value;
				OnPropertyChanged("SmoothingIterationCount");
			}
		}

		/// <summary>
		/// Gets the step size for a coarse scan.
		/// </summary>
		private static double CoarseStep
		{
			get
			{
				// Read from Options on every access, with 5 degrees when the option is not set, so
				// a changed option takes effect at the next read.
				return Options.Instance.GetValue("TIRFCoarseCalibrationStep", 5.0);
			}
		}

		/// <summary>
		/// Gets the step size for a fine scan.
		/// </summary>
		private static double FineStep
		{
			get
			{
				// Read from Options on every access, with 0.5 degrees when the option is not set.
				return Options.Instance.GetValue("TIRFFineCalibrationStep", 0.5);
			}
		}

		/// <summary>
		/// Calculates the TIRF offset.
		/// </summary>
		/// <param name="objectiveChanger">The objective changer.</param>
		/// <param name="slider">The slider.</param>
		/// <param name="lowerPupilBorder">The lower pupil border.</param>
		/// <param name="upperPupilBorder">The upper pupil border.</param>
		/// <returns>returns the calculated offset</returns>
		public static double CalculateTIRFOffset(ObjectiveChanger objectiveChanger, TIRFSlider slider, double lowerPupilBorder, double upperPupilBorder)
		{
			// Stays 0 when no objective changer is passed or when the current changer item is not
			// an ObjectiveConfiguration.
			double offset = 0;

			if (objectiveChanger != null)
			{
				TIRFCalculator tirfCalculator = new TIRFCalculator();
				ObjectiveConfiguration config = objectiveChanger.CurrentChangerItem as ObjectiveConfiguration;

				if (config != null)
				{
					double magnification = config.Magnification;
					double na = config.NumericalAperture;
					double angleCorrection = config.TIRFAngleCorrection;
					tirfCalculator.SetObjectiveData(magnification, na, angleCorrection);
					tirfCalculator.RefractiveIndexCoverSlip = slider.ActualGlassRefractiveIndex;
					tirfCalculator.RefractiveIndexObject = slider.ActualRefractiveIndex;

					// The offset is the midpoint of the borders. For example, -60 and 63 give 1.5,
					// and the defaults -61.5 and 61.5 give 0.
					offset = (upperPupilBorder + lowerPupilBorder) / 2;
				}
			}

			return offset;
		}

		/// <summary>
		/// Executes the function's logic.
		/// </summary>
		protected override void ExecuteCore()
		{
			ResetCalibrationPoints();
			counterX = 0;

			bool canceled;

			// Estimated number of recorded points, used for progress. With the defaults this is
			// 170 / 5 + 2 * (10 / 0.5) = 34 + 40 = 74, so each point adds about 1.35 percent.
			double noOfSteps = 170 / CoarseStep + 2 * (FineScanInterval / FineStep);
			progressStep = 100 / noOfSteps;
			progress = 0;

			// by default we do no offsetting
			HardwareFunction function = CreateTIRFAngleOffsetHardwareFunction(0);
			// Started asynchronously and not waited for, so the coarse sweep begins right away.
			function.ExecuteAsync();

			// do a coarse scan starting at -85 to 85 degree.
			// find the first valid pupil borders
			CoarseScanning(-85, 85, out canceled);
			// On cancel, any points recorded so far stay in the document.
			if (canceled) throw new OperationCanceledException();

			// check the pupil borders
			double lowerBorder;
			double upperBorder;
			GetPupilBorders(out lowerBorder, out upperBorder);

			// A border of 0 means no qualifying slope was found, and it always fails this check.
			if (!PlausibilityCheck(lowerBorder, upperBorder))
			{
				LocalEventLog.Instance.Add(new UserInformation(
						UserInformationType.Warning,
						"TIRF Calibration",
						Localizer.Instance.GetString("TIRFCalibrationWizard_WarningMessageNoValidBordersFound", "Valid pupil borders have not been found. The default values (-61.5 / 61.5) will used.")));

				lowerBorder = -61.5;
				upperBorder = 61.5;
			}

			// Stored now, so the document already holds usable borders if the fine scan is
			// canceled.
			calibrationDocument.LowerPupilBorder = lowerBorder;
			calibrationDocument.UpperPupilBorder = upperBorder;

			// do a fine scan
			FineScanning(-85, 85, lowerBorder, upperBorder, FineScanInterval, FineStep, out canceled);
			// The fine points were appended after the coarse ones, so the list is in scan order
			// and not sorted by angle.
			if (canceled) throw new OperationCanceledException();

			// store measured points
			int count = calibrationDocument.CalibrationPoints.Count;
			// Keeps the raw measured curve. It is restored after border detection, so smoothing
			// affects only the borders and the document keeps the measured brightness.
			double[] xPoints = new double[count];
			double[] yPoints = new double[count];

			for (int i = 0; i < count; i++)
			{
				xPoints[i] = calibrationDocument.CalibrationPoints[i].X;
				yPoints[i] = calibrationDocument.CalibrationPoints[i].Y;
			}

			// When on, this replaces the Y values in the document, and GetPupilBorders then works
			// on the smoothed curve.
			if (isGraphSmoothingOn)
			{
				SmoothingGraph();
			}

			// check the pupil borders again
			GetPupilBorders(out lowerBorder, out upperBorder);

			// clear CalibrationPoints
			calibrationDocument.CalibrationPoints.Clear();
			// Puts the unsmoothed points back in their original order.
			for (int i = 0; i < count; i++)
			{
				calibrationDocument.CalibrationPoints.Add(new System.Windows.Point(xPoints[i], yPoints[i]));
			}

			if (!PlausibilityCheck(lowerBorder, upperBorder))
			{
				LocalEventLog.Instance.Add(new UserInformation(
						UserInformationType.Warning,
						"TIRF Calibration",
						Localizer.Instance.GetString("TIRFCalibrationWizard_WarningMessageNoValidBordersFound", "Valid pupil borders have not been found. The default values (-61.5 / 61.5) will used.")));

				lowerBorder = -61.5;
				upperBorder = 61.5;
			}

			calibrationDocument.LowerPupilBorder = lowerBorder;
			calibrationDocument.UpperPupilBorder = upperBorder;

			// calculate TIRF offset
			calibrationDocument.Offset = CalculateTIRFOffset(objectiveChanger, slider, lowerBorder, upperBorder);

            if(log.IsDebugEnabled)
            {
                log.DebugFormat(this.ToString() + "ExecuteCore()->CalculateTIRFOffset(): lowValue={0} highValue={1} offset={2} stored in CAL document",
                                calibrationDocument.LowerPupilBorder.ToString(),
                                calibrationDocument.UpperPupilBorder.ToString(),
                                calibrationDocument.Offset.ToString());
            }

			// Marks the calibration document as changed after its borders, points and offset were
			// overwritten.
			calibrationDocument.IsModified = true;
		}

		/// <summary>
		/// Gets the mean gray value of the image document.
		/// </summary>
		/// <param name="document">The image document.</param>
		/// <returns>returns the mean gray value</returns>
		private static double GetMeanGrayValue(ImageDocument document)
		{
			// Returns 0 for a null document and for any number of sub-blocks other than one. An
			// all-zero curve yields no slopes, so the borders stay 0 and fail the plausibility
			// check.
			if (document != null && document.SubBlocks != null && document.SubBlocks.Count == 1)
			{
				// The buffer holds stride × height bytes, and the mean is taken over all of them,
				// including any row bytes past the image width.
				int bufferSize = document.SubBlocks[0].Stride * document.SubBlocks[0].Bounds.SizeY;
				byte[] buffer = new byte[bufferSize];

				// The pixels are requested as Gray8, so each buffer byte is one gray value.
				document.SubBlocks[0].CopyPixelsToArray(
					new SubsetBounds(document.SubBlocks[0].Bounds.SizeX, document.SubBlocks[0].Bounds.SizeY),
					System.Windows.Int32Rect.Empty,
					buffer,
					document.SubBlocks[0].Stride,
					0,
					PixelType.Gray8,
					System.Windows.Int32Rect.Empty,
					System.Windows.Int32Rect.Empty,
					new DataMapping(0, 1, 1),
					BoundsOrigin.Physical);

                // Each byte is scaled by 1/256 and the sum is divided by the byte count, which
                // keeps the mean between 0 and 255/256. For example, an all-128 image gives 0.5.
                double meanGrayValue = buffer.Sum(t =>  t / 256.0);

                return meanGrayValue / buffer.Length;

			}

			return 0;
		}

		/// <summary>
		/// Resets the calibration points.
		/// </summary>
		private void ResetCalibrationPoints()
		{
			// Clears the previous run's points and hides the border and gradient display until new
			// values are computed.
			if (calibrationDocument != null)
			{
				if (calibrationDocument.CalibrationPoints != null && calibrationDocument.CalibrationPoints.Count > 0)
				{
					calibrationDocument.CalibrationPoints.Clear();
				}

				calibrationDocument.ArePupilBordersVisible = false;
				calibrationDocument.IsGradientVisible = false;
			}
		}

		/// <summary>
		/// Coarse Scanning for pupil borders.
		/// </summary>
		/// <param name="min">The minimum value.</param>
		/// <param name="max">The maximum value.</param>
		/// <param name="canceled">true, if canceled (out parameter).</param>
		private void CoarseScanning(double min, double max, out bool canceled)
		{
			counterX = min;
			canceled = false;

			while (counterX <= max)
			{
                // Reset before each move, so a completion left over from the previous step cannot
                // release the wait early.
                tirfSliderTerminated.Reset();

				// Angles from -35 up to, but not including, 35 are skipped by jumping to 35. From
				// -85 with step 5, the recorded angles are -85 to -40 (10 points) and 35 to 85 (11
				// points).
				if (counterX >= -35 && counterX < 35)
				{
					counterX = 35;
					continue;
				}

				HardwareFunction function = CreateTIRFAngleHardwareFunction(counterX);
                function.Name =
						Localizer.Instance.GetString("TIRFCalibrationWizard_FunctionNameCoarseScanning", "Coarse Scanning");
				// A new handler is attached for each function, and the handler detaches itself, so
				// handlers do not pile up.
				function.Completed += HardwareFunctionCompleted;
				function.ExecuteAsync();

				// Variables for the wait handles
				System.Threading.WaitHandle[] waitHandlesAfterStart =
				{
					tirfSliderTerminated,
					((IGetJobHandles)this).GetCancelHandle()
				};

				// do as long my function is not completed and the 1-min-timeout not arrived
				System.DateTime timeout = DateTime.UtcNow + new TimeSpan(0, 1, 0);
				// Polls every 500 ms. Index 0 means the move completed and index 1 means cancel.
				// If a minute passes with neither, the loop ends and the point is recorded anyway.
				while (DateTime.UtcNow < timeout)
				{
					int result = System.Threading.WaitHandle.WaitAny(waitHandlesAfterStart, 500);
					if (result == 0)
					{
						// case: TIRF Slider Terminated - OK
						break;
					}
					else if (result == 1)
					{
						// case: abort from user by cancel
						canceled = true;
						break;
					}
				}

				if (!canceled)
				{
					// The brightness is read from the live image only after the move has been
					// waited for.
					calibrationDocument.CalibrationPoints.Add(new System.Windows.Point(counterX, GetMeanGrayValue(camera.LiveImageDocument)));
					counterX += CoarseStep;

					progress += progressStep;
					ProgressPercentage = (int)progress;
				}
				else
				{
					// stop coarse scan
					return;
				}
			}
		}

		/// <summary>
		/// Fine Scanning for pupil borders.
		/// </summary>
		/// <param name="min">The minimum value.</param>
		/// <param name="max">The maximum value.</param>
		/// <param name="lowerBorder">The lower border.</param>
		/// <param name="upperBorder">The upper border.</param>
		/// <param name="interval">The scan interval around the corresponding border.</param>
		/// <param name="step">The step width for the scan.</param>
		/// <param name="canceled">true, if canceled (out parameter).</param>
		private void FineScanning(double min, double max, double lowerBorder, double upperBorder, double interval, double step, out bool canceled)
		{
			// do a scan around the lower border
			double halfInterval = interval / 2;
			// The window start is clamped to min. For example, a lower border of -61.5 gives a
			// scan from -66.5 to -56.5.
			counterX = lowerBorder - halfInterval < min ? min : lowerBorder - halfInterval;
			double endScan = lowerBorder + halfInterval;
			int lap = 0;
			canceled = false;

			// two laps: lower Border, upper Border
			while (lap < 2)
			{
				// The end is inclusive. With a window of 10 and a step of 0.5, each lap records 21
				// points.
				while (counterX <= endScan)
				{
					tirfSliderTerminated.Reset();

					HardwareFunction function = CreateTIRFAngleHardwareFunction(counterX);
					function.Name =
						Localizer.Instance.GetString("TIRFCalibrationWizard_FunctionNameFineScanning", "Fine Scanning");
					function.Completed += HardwareFunctionCompleted;
					function.ExecuteAsync();

					// Variables for the wait handles
					System.Threading.WaitHandle[] waitHandlesAfterStart = { tirfSliderTerminated, ((IGetJobHandles)this).GetCancelHandle() };

					// do as long my function is not completed and the 1-min-timeout not arrived
					System.DateTime timeout = DateTime.UtcNow + new TimeSpan(0, 1, 0);
					while (DateTime.UtcNow < timeout)
					{
						int result = System.Threading.WaitHandle.WaitAny(waitHandlesAfterStart, 500);
						if (result == 0)
						{
							// TIRF Slider terminated
							break;
						}
						else if (result == 1)
						{
							// abort due to user cancel click 
							canceled = true;
							break;
						}
					}

					if (!canceled)
					{
						calibrationDocument.CalibrationPoints.Add(new System.Windows.Point(counterX, GetMeanGrayValue(camera.LiveImageDocument)));
						counterX += step;

						progress += progressStep;
						// Clamped to 100, because the accumulated steps can slightly exceed the
						// estimate.
						ProgressPercentage = (int)progress > 100 ? 100 : (int)progress;
					}
					else
					{
						// stop fine scan
						return;
					}
				}

				// set values for upper Border
				counterX = upperBorder - halfInterval;
				// Only the window end is clamped to max, and the start is not clamped. For
				// example, an upper border of 61.5 scans from 56.5 to 66.5.
				endScan = upperBorder + halfInterval > max ? max : upperBorder + halfInterval;
				lap++;
			}
		}

		/// <summary>
		/// Creates the hardware function for applying the TIRF angle to the system.
		/// </summary>
		/// <param name="value">The angle (double).</param>
		/// <returns>returns the HardwareFunction</returns>
		private HardwareFunction CreateTIRFAngleHardwareFunction(double value)
		{
			// Each factory wraps one named parameter in a request to the slider device's
			// ApplyParameterCollectionsSync service. The caller decides whether to run it
			// synchronously or asynchronously.
			Parameter param = new Parameter("TIRFAngle", value);
			ParameterCollection paramCol = new ParameterCollection(ComponentIds.TIRFSlider, param);
			return new HardwareFunction(new ServiceRequest(slider.DeviceId, "ApplyParameterCollectionsSync", new ParameterCollectionGroup(paramCol)));
		}

		/// <summary>
		/// Creates the hardware function for applying that the TIRF calibration is running to the system.
		/// </summary>
		/// <param name="value">The value (bool).</param> 
		/// <returns>returns the HardwareFunction</returns>		
		private HardwareFunction CreateTIRFCalibrationIsRunningHardwareFunction(bool value)
		{
			// Sends its argument as the TIRFCalibrationIsRunning value.
			Parameter param = new Parameter("TIRFCalibrationIsRunning", value);
			ParameterCollection paramCol = new ParameterCollection(ComponentIds.TIRFSlider, param);
			return new HardwareFunction(new ServiceRequest(slider.DeviceId, "ApplyParameterCollectionsSync", new ParameterCollectionGroup(paramCol)));
		}

		/// <summary>
		/// Creates the hardware function for applying that the TIRF calibration is not running to the system.
		/// </summary>
		/// <param name="value">The value (bool).</param>
		/// <returns>returns the HardwareFunction</returns>		
		private HardwareFunction CreateTIRFCalibrationIsNotRunningHardwareFunction(bool value)
		{
			// Sends its argument as the TIRFCalibrationIsRunning value, so the argument alone
			// decides what is sent.
			Parameter param = new Parameter("TIRFCalibrationIsRunning", value);
			ParameterCollection paramCol = new ParameterCollection(ComponentIds.TIRFSlider, param);
			return new HardwareFunction(new ServiceRequest(slider.DeviceId, "ApplyParameterCollectionsSync", new ParameterCollectionGroup(paramCol)));
		}

		/// <summary>
		/// Creates the hardware function for applying the TIRF angle offset to the system.
		/// </summary>
		/// <param name="value">The angle (double).</param>
		/// <returns>returns the HardwareFunction</returns>
		private HardwareFunction CreateTIRFAngleOffsetHardwareFunction(double value)
		{
			Parameter param = new Parameter("TIRFAngleOffset", value);
			ParameterCollection paramCol = new ParameterCollection(ComponentIds.TIRFSlider, param);
			return new HardwareFunction(new ServiceRequest(slider.DeviceId, "ApplyParameterCollectionsSync", new ParameterCollectionGroup(paramCol)));
		}

		/// <summary>
		/// Gets the pupil borders.
		/// </summary>
		/// <param name="lowerBorder">The lower border.</param>
		/// <param name="upperBorder">The upper border.</param>
		private void GetPupilBorders(out double lowerBorder, out double upperBorder)
		{
			// The best slopes start at 0, so only a positive rise or a negative fall can replace
			// them. If none does, that border stays 0.
			double max = 0;
			double min = 0;
			double offsetMax = 0;
			double offsetMin = 0;

			for (int i = 0; i < calibrationDocument.CalibrationPoints.Count; i++)
			{
				// Points are compared in list order with their next neighbour, so the last point
				// has no pair.
				if (i + 1 >= calibrationDocument.CalibrationPoints.Count)
				{
					break;
				}

				System.Windows.Point pointBefore = calibrationDocument.CalibrationPoints[i];
				System.Windows.Point pointAfter = calibrationDocument.CalibrationPoints[i + 1];

				// Pairs with the same angle are skipped to avoid dividing by zero.
				if ((pointAfter.X - pointBefore.X) != 0)
				{
					double quotient = (pointAfter.Y - pointBefore.Y) / (pointAfter.X - pointBefore.X);

					// The side is chosen by the first point's angle. For example, the points (-65,
					// 0.1) and (-60, 0.5) give a slope of 0.08 and a lower border of -62.5.
					if (pointBefore.X < -35)
					{
						// check rising edge
						if (quotient > 0 && quotient > max)
						{
							max = quotient;
							offsetMax = (pointBefore.X + pointAfter.X) / 2;
						}
					}
					else if (pointBefore.X > 35)
					{
						// check falling edge
						if (quotient < 0 && quotient < min)
						{
							min = quotient;
							// The upper border is the midpoint of the steepest falling pair. For
							// example, (60, 0.5) and (65, 0.1) give -0.08 and 62.5.
							offsetMin = (pointBefore.X + pointAfter.X) / 2;
						}
					}
				}
			}

			lowerBorder = offsetMax;
			upperBorder = offsetMin;
		}

		/// <summary>
		/// Smoothen the graph.
		/// </summary>
		private void SmoothingGraph()
		{
			int count = calibrationDocument.CalibrationPoints.Count;
			double[] xPoints = new double[count];
			double[] yPoints = new double[count];

			for (int i = 0; i < count; i++)
			{
				xPoints[i] = calibrationDocument.CalibrationPoints[i].X;
				yPoints[i] = calibrationDocument.CalibrationPoints[i].Y;
			}

			ArrayAverage arrayAverage = new ArrayAverage();
			// Uses a window of 3, and the iteration count is truncated to an int. The X positions
			// are kept and only the Y values change.
			arrayAverage.BoxAverage(yPoints, ref yPoints, 3, (int)this.smoothingIterationCount);
			// The list is rebuilt with the same X values and count, now paired with the smoothed Y
			// values.
			calibrationDocument.CalibrationPoints.Clear();

			for (int i = 0; i < count; i++)
			{
				calibrationDocument.CalibrationPoints.Add(new System.Windows.Point(xPoints[i], yPoints[i]));
			}
		}

		/// <summary>
		/// Plausibility check of pupil borders.
		/// </summary>
		/// <param name="lowerBorder">The lower border.</param>
		/// <param name="upperBorder">The upper border.</param>
		/// <returns>returns true if the border values are within the range</returns>
		private bool PlausibilityCheck(double lowerBorder, double upperBorder)
		{
			bool plausible = false;

			// The lower border must be negative, the upper one positive, and the span at least
			// 110. For example, -61.5/61.5 (span 123) passes, while -50/55 (span 105) fails.
			if (lowerBorder < 0 && upperBorder > 0 && Math.Abs(upperBorder - lowerBorder) >= 110)
			{
				plausible = true;
			}

			return plausible;
		}

        /// <summary>
        /// Handles the Completed event of the HardwareFunction object.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="FunctionCompletedEventArgs"/> instance containing the event data.</param>
		private void HardwareFunctionCompleted(object sender, FunctionCompletedEventArgs e)
		{
            // Signal the TIRF Slider termination
            tirfSliderTerminated.Set();
			// Detaches from the finished function, so it never signals again.
			e.Function.Completed -= HardwareFunctionCompleted;
		}
	}
}
