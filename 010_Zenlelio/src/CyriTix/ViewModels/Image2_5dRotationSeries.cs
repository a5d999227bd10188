/*
 * Keeps the settings of one rotation series (invariant plane, start and end angle, direction and
 * panorama flag) and works out from them, on every read, the angle of each frame and the slider
 * marks. Nothing derived is cached, so each setter raises change notifications for every derived
 * property it affects. Angles are clamped by Name: "TurnAroundX" to 0..80 and "TurnAroundZ" to
 * -180..180. ActualAngles gives frame angles in that clamped range, while AngleSliderValues and
 * the slider start and stop angles put the "TurnAroundZ" case on a 0..360 scale. The settings
 * round-trip through XML attributes, and Clone copies a series by writing these attributes out and
 * reading them back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Media;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;
using CyriTix.View;

namespace CyriTix.ViewModels
{
	/// <summary>
	/// The namespace given here is repeated as a literal in Clone and WriteElement; all three must
	/// stay identical so written elements carry the same name and namespace as this root.
	/// </summary>
	[XmlRoot(Namespace = "http://imaging.example/imaging/view/2_5d/2011", ElementName = XmlElementName)]
	public sealed class Image2_5dRotationSeries : Image2_5dSeries
	{
		/// <summary>
		/// Used as the element name when writing and cloning, and as the Name given to a series
		/// created by ReadFromXml.
		/// </summary>
		internal const string XmlElementName = "RotationSeries";

		/// <summary>
		/// Fixed at construction; ReadXmlCore rejects XML naming any other plane instead of
		/// changing it, and Axis is derived from it on each read.
		/// </summary>
		private readonly ImagePlane invariantPlane;

		private double angleStart;

		private bool isInPanoramaMode;

		private bool isDirectionReversed;

		/// <summary>
		/// Written by the AngleMaxValue getter each time it runs; for a Name other than the two
		/// handled it keeps its previous value, initially 0.
		/// </summary>
		private double angleMaxValue;

		/// <summary>
		/// Written by the AngleMinValue getter on each read; AngleSliderValues also reads this
		/// field directly.
		/// </summary>
		private double angleMinValue;

		/// <summary>
		/// With angleStart at 0, a new series runs from 0 to 80 until the setters are used.
		/// </summary>
		private double angleEnd = 80.0; // The maximum value for TurnAroundX, rotation direction clockwise

		#region Constructors

		/// <summary>
		/// Takes the plane directly; the other constructor derives it from an axis, and both set
		/// IsReady.
		/// </summary>
		public Image2_5dRotationSeries(string name, ImagePlane invariantPlane)
		{
			this.Name = name;
			this.invariantPlane = invariantPlane;
			this.IsReady = true;
		}

		public Image2_5dRotationSeries(string name, ImageDimension axis)
		{
			this.Name = name;
			// Only the plane is stored; Axis turns it back into an axis through GetOrthogonalAxis.
			this.invariantPlane = axis.GetOrthogonalPlane();
			this.IsReady = true;
		}

		#endregion Constructors

		#region Properties

		/// <summary>
		/// The plane that is constant during the rotation series
		/// </summary>
		public ImagePlane InvariantPlane
		{
			get { return this.invariantPlane; }
		}

		/// <summary>
		/// Gets the axis on which rotation should be performed
		/// </summary>
		public ImageDimension Axis
		{
			get { return this.InvariantPlane.GetOrthogonalAxis(); }
		}

		/// <summary>
		/// Gets or sets the flag specifying whether the direction of the rotation should be cw (clockwise) or ccw (counter-cloclwise)
		/// TRUE mean the direction is reversed
		/// </summary>
		public bool IsDirectionReversed
		{
			get { return this.isDirectionReversed; }

			set
			{
				// Unchanged values raise nothing; on a change every property computed from the
				// direction is announced, because none of them is stored.
				if (this.IsDirectionReversed != value)
				{
					this.isDirectionReversed = value;
					this.OnPropertyChanged("IsDirectionReversed");
					this.OnPropertyChanged("ActualAngles");
					this.OnPropertyChanged("AngleSliderValues");
					this.OnPropertyChanged("AngleSliderStartAngle");
					this.OnPropertyChanged("AngleSliderStopAngle");
				}
			}
		}

		/// <summary>
		/// Gets or sets the flag specifying if the rotation series will be the full rotation series from START angle => END angle
		/// TRUE means Full
		/// </summary>
		public bool IsInPanoramaMode
		{
			get { return this.isInPanoramaMode; }

			set
			{
				// Panorama replaces the start and end only in the derived properties; AngleStart
				// and AngleEnd keep their values, so switching back restores the earlier range.
				if (this.IsInPanoramaMode != value)
				{
					this.isInPanoramaMode = value;
					this.OnPropertyChanged("IsInPanoramaMode");
					this.OnPropertyChanged("ActualAngleStart");
					this.OnPropertyChanged("ActualAngleEnd");
					this.OnPropertyChanged("ActualAngles");
					this.OnPropertyChanged("RotationStart");
					this.OnPropertyChanged("RotationEnd");
					this.OnPropertyChanged("AngleSliderValues");
					this.OnPropertyChanged("AngleSliderStartAngle");
					this.OnPropertyChanged("AngleSliderStopAngle");
				}
			}
		}

		/// <summary>
		/// Returns the angle value if not in panorama mode, else the MIN. value
		/// </summary>
		public double ActualAngleStart
		{
			get
			{
				// In panorama mode "TurnAroundX" starts at 0 and every other Name at -180.
				// Otherwise the stored start is used; C# % keeps the sign of the dividend, so -90
				// stays -90, and within the clamped ranges the remainder never changes the value.
				return (this.IsInPanoramaMode ? (this.Name == "TurnAroundX" ? 0.0 : -180) : this.AngleStart % 360);
			}
		}

		/// <summary>
		/// Tha abgle at which the rotation starts
		/// Its value is between 0 -> 80 or -180 -> 180
		/// </summary>
		public double AngleStart
		{
			get
			{
				return this.angleStart;
			}

			set
			{
				// Out-of-range values are clamped, not rejected: for "TurnAroundX" 95 becomes 80
				// and -5 becomes 0; for "TurnAroundZ" 200 becomes 180. For any other Name
				// roundOffAngle stays 0.0, so the start is stored as 0.
				double roundOffAngle = 0.0;

				if (this.Name == "TurnAroundX")
				{
					if (value < 0)
						roundOffAngle = 0.0;
					else if (value > 80)
						roundOffAngle = 80;
					else
						roundOffAngle = value;
				}
				else if (this.Name == "TurnAroundZ")
				{
					if (value < -180)
						roundOffAngle = -180;
					else if (value > 180)
						roundOffAngle = 180;
					else
						roundOffAngle = value;
				}

				// The clamped value is compared, so a write that clamps to the current angle
				// raises no events.
				if (this.angleStart != roundOffAngle)
				{
					this.angleStart = roundOffAngle;

					this.OnPropertyChanged("AngleStart");
					this.OnPropertyChanged("ActualAngleStart");
					this.OnPropertyChanged("ActualAngles");
					this.OnPropertyChanged("RotationStart");
					this.OnPropertyChanged("AngleSliderValues");
					this.OnPropertyChanged("AngleSliderStartAngle");
					this.OnPropertyChanged("AngleSliderStopAngle");
				}
			}
		}

		/// <summary>
		/// Returns the angle value if not in panorama mode, else the MAX. value
		/// </summary>
		public double ActualAngleEnd
		{
			get
			{
				// Outside panorama mode this is the stored end; in panorama it becomes the upper
				// limit, 80 for "TurnAroundX" and 180 for "TurnAroundZ", while any other Name
				// keeps AngleEnd % 360.
				double modValue = this.AngleEnd % 360.0;
				if (this.IsInPanoramaMode)
				{
					if (this.Name == "TurnAroundX")
					{
						// 90 - 10.0 evaluates to 80, the same upper limit AngleEnd clamps to for
						// this Name.
						modValue = 90 - 10.0;
					}
					else if (this.Name == "TurnAroundZ")
					{
						modValue = 180;
					}
				}
				
				return modValue;
			}
		}

		/// <summary>
		/// Tha abgle at which the rotation ends
		/// Its value is between 0 -> 80 or -180 -> 180
		/// </summary>
		public double AngleEnd
		{
			get
			{
				return this.angleEnd;
			}

			set
			{
				// Clamped exactly like AngleStart, so both ends follow the same range rules.
				double roundOffAngle = 0.0;

				if (this.Name == "TurnAroundX")
				{
					if (value < 0)
						roundOffAngle = 0.0;
					else if (value > 80)
						roundOffAngle = 80;
					else
						roundOffAngle = value;
				}
				else if (this.Name == "TurnAroundZ")
				{
					if (value < -180)
						roundOffAngle = -180;
					else if (value > 180)
						roundOffAngle = 180;
					else
						roundOffAngle = value;
				}

				if (this.angleEnd != roundOffAngle)
				{
					this.angleEnd = roundOffAngle;

					this.OnPropertyChanged("AngleEnd");
					this.OnPropertyChanged("ActualAngleEnd");
					this.OnPropertyChanged("ActualAngles");
					this.OnPropertyChanged("RotationEnd");
					this.OnPropertyChanged("AngleSliderValues");
					this.OnPropertyChanged("AngleSliderStartAngle");
					this.OnPropertyChanged("AngleSliderStopAngle");
				}
			}
		}

		public double AngleMaxValue
		{
			get
			{
				// Recomputed from Name on every read: 80 for "TurnAroundX", 180 for "TurnAroundZ".
				// The "TurnAroundX" angle lists use it as their wrap span.
				if (this.Name == "TurnAroundX")
				{
					this.angleMaxValue = 80.0;
				}
				else if (this.Name == "TurnAroundZ")
				{
					this.angleMaxValue = 180;
				}

				return this.angleMaxValue;
			}
		}

		public double AngleMinValue
		{
			get
			{
				// Recomputed on every read: 0 or -180 by Name.
				if (this.Name == "TurnAroundX")
				{
					this.angleMinValue = 0.0;
				}
				else if (this.Name == "TurnAroundZ")
				{
					this.angleMinValue = -180;
				}

				return this.angleMinValue;
			}
		}

		/// <summary>
		/// Gets the values for each rotation in this rotation series coreesponding to the Actual angle start & stop values
		/// </summary>
		public DoubleCollection ActualAngles
		{
			get
			{
				// Built anew on every read; the returned collection is not kept.
				IEnumerable<double> doubleRange = null;
				DoubleCollection doubleCollectionTurnAround = null;

				// A negative NumberOfFrames is treated like 0 and gives an empty collection. One
				// frame yields just ActualAngleStart, so the division by NumberOfFrames - 1 below
				// only runs with two or more frames.
				switch (Math.Max(this.NumberOfFrames, 0))
                {
					case 0:
						{
							doubleRange = Enumerable.Empty<double>();
							doubleCollectionTurnAround = new DoubleCollection(doubleRange);
						}
						break;
					case 1:
						{
							doubleRange = Enumerable.Repeat(this.ActualAngleStart, 1);
							doubleCollectionTurnAround = new DoubleCollection(doubleRange);
						}
						break;
					// The signed range from start to end is split into NumberOfFrames - 1 equal
					// steps; the sign of actualRange sets the direction, and op tells the loop how
					// to wrap angles that pass a limit.
					default:
						{
							doubleCollectionTurnAround = new DoubleCollection();

							// Every frame is an offset from this start; the branches below only
							// choose actualRange and op.
							double startValue = this.ActualAngleStart;
							
							// can be -ve or +ve
							double actualRange = this.ActualAngleEnd - this.ActualAngleStart;

							// For "TurnAroundX" angles stay in 0..80, and wrapping adds or
							// subtracts AngleMaxValue (80), not 360.
							if (this.Name == "TurnAroundX")
							{
								// end cannot be less the angle start, has to be +ve for rotation direction is clockwise
								bool isReversedFlag = (this.ActualAngleStart > this.ActualAngleEnd);

								// if > 0 then the number will be added, other wise the number will be subtracted
								int op = -1;

								// clockwise rotation
								if (!this.IsDirectionReversed)
								{
									
									// Clockwise with both ends nonzero: when the start exceeds the
									// end the path runs up past 80 and wraps. Example: start 60,
									// end 20 and 5 frames give range 80 - 40 = 40, step 10, and
									// angles 60, 70, 80, 90→10, 100→20.
									if (this.ActualAngleStart != 0 && this.ActualAngleEnd != 0)
									{
										if (isReversedFlag)
										{
											actualRange = this.AngleMaxValue - (this.ActualAngleStart - this.ActualAngleEnd);
											op = 1;
										}
										else
											actualRange = this.ActualAngleEnd - this.ActualAngleStart;
									}
									else if (this.ActualAngleStart == 0)
									{
										// From 0 the clockwise range is the end itself and nothing
										// can pass 80, so op stays -1.
										actualRange = this.ActualAngleEnd;
									}
									else
									{
										// Ending at 0, the path runs from the start up to the
										// limit 80; start 30 gives range 50.
										actualRange = this.AngleMaxValue - this.ActualAngleStart;
										op = 1;
									}
								}
								// counter clockwise
								else
								{
									// Counterclockwise ranges are negative. With the start above
									// the end the angles simply fall to it; otherwise they fall
									// below 0 and wrap by adding 80. Example: start 20, end 60 and
									// 3 frames give range -(80 - 40) = -40, step -20, and angles
									// 20, 0, -20→60.
									if (this.ActualAngleStart != 0 && this.ActualAngleEnd != 0)
									{
										if (isReversedFlag)
										{
											actualRange = -1 * (this.ActualAngleStart - this.ActualAngleEnd);
										}
										else
										{
											actualRange = -1 * (this.AngleMaxValue - (this.ActualAngleEnd - this.ActualAngleStart));
											op = 0;
										}
									}
									else if (this.ActualAngleStart == 0)
									{
										// From 0 counterclockwise the angles drop below 0 at once
										// and wrap; end 50 gives range -30, so 2 frames are 0 and
										// -30→50.
										actualRange = -1 * (this.AngleMaxValue - this.ActualAngleEnd);
										op = 0;
									}
									else
										actualRange = -1 * this.ActualAngleStart;
								}

								// calculate the series
								double step = actualRange / (this.NumberOfFrames - 1);

								// number of frames
								for (int i = 0; i < this.NumberOfFrames; i++)
								{
									// calculate the actual angle
									double calcAngle = startValue + (i * step);
									// op 0 adds the span back when an angle falls below the lower
									// limit, op 1 subtracts it when an angle passes the upper
									// limit, and -1 leaves angles as computed. Each angle is
									// corrected at most once.
									if (op == 0)
									{
										// < 0 then we need to add the number
										if (calcAngle < 0)
										{
											calcAngle = (startValue + (i * step)) + (this.AngleMaxValue);
										}
									}
									else if (op == 1)
									{
										// > max then we need to subtract the number
										if (calcAngle > this.AngleMaxValue)
										{
											calcAngle = (startValue + (i * step)) - this.AngleMaxValue;
										}
									}

									// Inserting at index i into a collection holding i items
									// appends, so frames keep their order.
									doubleCollectionTurnAround.Insert(i, calcAngle);
								}
							}
							else
							{
								// end cannot be less the angle start, has to be +ve for rotation direction is clockwise
								bool isReversedFlag = (this.ActualAngleStart > this.ActualAngleEnd);

								// if > 0 then the number will be added, other wise the number will be subtracted
								int op = -1;

								// clockwise rotation
								if (!this.IsDirectionReversed)
								{
									// For "TurnAroundZ" angles stay in -180..180 and wrapping uses
									// 360; clockwise means increasing. Both ends negative with the
									// start above the end wraps through 180: -30 to -90 gives 360
									// - (90 - 30) = 300. A start below the end needs no wrap: -90
									// to -30 gives 60.
									if (this.ActualAngleStart < 0 && this.ActualAngleEnd < 0)
									{
										if (isReversedFlag)
										{
											actualRange = 360 - (Math.Abs(this.ActualAngleEnd) - Math.Abs(this.ActualAngleStart));
											op = 1;
										}
										else
										{
											actualRange = Math.Abs(this.ActualAngleStart) - Math.Abs(this.ActualAngleEnd);
											op = 0;
										}
									}
									else if (this.ActualAngleStart > 0 && this.ActualAngleEnd > 0)
									{
										// Both ends positive: a start above the end wraps through
										// 180 with range 360 - (start - end); otherwise the range
										// is end - start.
										if (isReversedFlag)
										{
											actualRange = 360 - (this.ActualAngleStart - this.ActualAngleEnd);
											op = 1;
										}
										else
										{
											actualRange = this.ActualAngleEnd - this.ActualAngleStart;
											op = 1;
										}
									}
									else if (this.ActualAngleStart < 0 && this.ActualAngleEnd > 0)
									{
										// A negative start to a positive end is a plain increase.
										// Panorama mode lands here with -180 and 180, giving range
										// 360; 5 frames give -180, -90, 0, 90, 180.
										actualRange = this.ActualAngleEnd - this.ActualAngleStart;
										if (actualRange == 0 && this.IsInPanoramaMode)
											actualRange = -360;

										op = 0;

									}
									else if (this.ActualAngleStart > 0 && this.ActualAngleEnd < 0)
									{
										// A positive start to a negative end passes 180. Example:
										// start 170, end -170 and 3 frames give range 360 - 340 =
										// 20, step 10, and angles 170, 180, 190→-170.
										actualRange = 360 - (this.ActualAngleStart + Math.Abs(this.ActualAngleEnd));
										op = 1;
									}
									else if (this.ActualAngleEnd == 0)
									{
										// Ending at 0, a negative start rises by |start| without
										// wrapping and a positive start rises by 360 - start
										// through 180. When both are 0 neither inner case matches
										// and actualRange keeps its initial 0, so every frame is
										// 0.
										if (this.ActualAngleStart < 0)
										{
											actualRange = Math.Abs(this.ActualAngleStart);
										}
										else if (this.ActualAngleStart > 0)
										{
											actualRange = 360 - this.ActualAngleStart;
											op = 1;
										}
									}
									else if (this.ActualAngleStart == 0)
									{
										// Starting at 0, a negative end is reached going up
										// through 180 with range 360 + end; a positive end is just
										// the end.
										if (this.ActualAngleEnd < 0)
										{
											actualRange = 360 + this.ActualAngleEnd;
											op = 1;
										}
										else if (this.ActualAngleEnd > 0)
										{
											actualRange = this.ActualAngleEnd;
											op = 1;
										}
									}
								}

								// counter clockwise
								else
								{
									// Counterclockwise means decreasing angles and negative
									// ranges. Both ends negative: with the start above the end the
									// angles fall straight to it; otherwise they fall past -180
									// and wrap, range -(360 - (|start| - |end|)).
									if (this.ActualAngleStart < 0 && this.ActualAngleEnd < 0)
									{
										if (isReversedFlag)
										{
											actualRange = -1 * (Math.Abs(this.ActualAngleEnd) - Math.Abs(this.ActualAngleStart));
											op = 0;
										}
										else
										{
											actualRange = -1 * ((360 - (Math.Abs(this.ActualAngleStart) - Math.Abs(this.ActualAngleEnd))));
											op = 0;
										}
									}
									else if (this.ActualAngleStart > 0 && this.ActualAngleEnd > 0)
									{
										// Both ends positive: a start above the end falls straight
										// down; a start below it goes down through -180 and wraps,
										// range -(360 - (end - start)).
										if (isReversedFlag)
										{
											actualRange = -1 * (this.ActualAngleStart - this.ActualAngleEnd);
											op = 1;
										}
										else
										{
											actualRange = -1 * (360 - (this.ActualAngleEnd - this.ActualAngleStart));
											op = 0;
										}
									}
									else if (this.ActualAngleStart < 0 && this.ActualAngleEnd > 0)
									{
										// A negative start to a positive end passes -180. Example:
										// start -170, end 170 and 3 frames give range -(360 - 340)
										// = -20, step -10, and angles -170, -180, -190→170.
										actualRange = -1 * (360 - (this.ActualAngleEnd + Math.Abs(this.ActualAngleStart)));
										op = 0;
									}
									else if (this.ActualAngleStart > 0 && this.ActualAngleEnd < 0)
									{
										// A positive start to a negative end falls through 0 by
										// start + |end|; the angles only decrease from at most
										// 180, so the op 1 check never changes them.
										actualRange = -1 * (this.ActualAngleStart + Math.Abs(this.ActualAngleEnd));
										op = 1;
									}
									else if (this.ActualAngleEnd == 0)
									{
										// Ending at 0, a negative start wraps through -180 with
										// range -(360 - |start|); a positive start simply falls by
										// its own value.
										if (this.ActualAngleStart < 0)
										{
											actualRange = -1 * (360 - Math.Abs(this.ActualAngleStart));
											op = 0;
										}
										else if (this.ActualAngleStart > 0)
										{
											actualRange = -1 * (this.ActualAngleStart);
										}
									}
									else if (this.ActualAngleStart == 0)
									{
										// Starting at 0, a negative end is a plain fall of |end|;
										// a positive end is reached by falling through -180, range
										// -(360 - end).
										if (this.ActualAngleEnd < 0)
										{
											actualRange = (this.ActualAngleEnd);
											op = 0;
										}
										else if (this.ActualAngleEnd > 0)
										{
											actualRange = -1 * (360 - this.ActualAngleEnd);
											op = 0;
										}
									}
								}

								// calculate the series
								double step = actualRange / (this.NumberOfFrames - 1);

								// number of frames
								for (int i = 0; i < this.NumberOfFrames; i++)
								{
									// calculate the actual angle
									double calcAngle = startValue + (i * step);

									// Brings angles back into -180..180: op 0 adds 360 below -180,
									// op 1 subtracts 360 above 180; exactly ±180 is kept.
									if (op == 0)
									{
										// < -180 then we need to add the number
										if (calcAngle < -180)
										{
											calcAngle = (startValue + (i * step)) + (360);
										}
									}
									else if (op == 1)
									{
										if (calcAngle > 180)
										{
											calcAngle = (startValue + (i * step)) - 360;
										}
									}

									doubleCollectionTurnAround.Insert(i, calcAngle);
								}
							}
						}
						break;
                }
				

				// Every switch case assigns the collection before reaching here.
				return doubleCollectionTurnAround;
			}
		}

		public DoubleCollection AngleSliderValues
		{
			get
			{
				IEnumerable<double> doubleRange = null;
				DoubleCollection slidertemp = null;

				// No marks are produced when the stored start is at the minimum and the end at the
				// maximum while reversed, or the start at the maximum and the end at the minimum
				// while not reversed. The second clause reads the angleMinValue field, which the
				// AngleMinValue getter in the first clause has just refreshed.
				if (((this.AngleStart == this.AngleMinValue && this.AngleEnd == this.AngleMaxValue) && IsDirectionReversed) ||
					((this.AngleStart == this.AngleMaxValue && this.AngleEnd == this.angleMinValue) && !IsDirectionReversed))
				{
					slidertemp = new DoubleCollection();
				}
				else
				{
					if (this.Name == "TurnAroundX")
					{
						// In panorama mode the marks are spaced evenly from 0 to 80 whatever the
						// stored angles or direction; 5 frames give 0, 20, 40, 60, 80.
						if (this.IsInPanoramaMode)
						{
							double step = this.NumberOfFrames > 1 ? (80.0) / (this.NumberOfFrames - 1) : 0.0;
							doubleRange = Enumerable.Range(0, Math.Max(this.NumberOfFrames, 0)).Select((x, i) => i * step);

						
							// we got the double range
							slidertemp = new DoubleCollection(doubleRange);
						}
						else
						{
							// Outside panorama the "TurnAroundX" marks use the same branch rules
							// and wrapping at 0 and 80 as ActualAngles.
							bool isReversedFlag = (this.ActualAngleStart > this.ActualAngleEnd);

							// if > 0 then the number will be added, other wise the number will be subtracted
							int op = -1;

							slidertemp = new DoubleCollection();

							// can be -ve or +ve
							double actualRange = 0;
							double startValue = this.ActualAngleStart;
							// clockwise rotation
							if (!this.IsDirectionReversed)
							{
								if (this.ActualAngleStart != 0 && this.ActualAngleEnd != 0)
								{
									if (isReversedFlag)
									{
										actualRange = this.AngleMaxValue - (this.ActualAngleStart - this.ActualAngleEnd);
										op = 1;
									}
									else
										actualRange = this.ActualAngleEnd - this.ActualAngleStart;
								}
								else if (this.ActualAngleStart == 0)
								{
									actualRange = this.ActualAngleEnd;
								}
								else
								{
									actualRange = this.AngleMaxValue - this.ActualAngleStart;
									op = 1;
								}
							}
							// counter clockwise
							else
							{
								if (this.ActualAngleStart != 0 && this.ActualAngleEnd != 0)
								{
									if (isReversedFlag)
									{
										actualRange = -1 * (this.ActualAngleStart - this.ActualAngleEnd);
									}
									else
									{
										actualRange = -1 * (this.AngleMaxValue - (this.ActualAngleEnd - this.ActualAngleStart));
										op = 0;
									}
								}
								else if (this.ActualAngleStart == 0)
								{
									actualRange = -1 * (this.AngleMaxValue - this.ActualAngleEnd);

									if (actualRange == 0)
										actualRange = -1 * this.AngleMaxValue;

									op = 0;
								}
								else
									actualRange = -1 * this.ActualAngleStart;
							}

							// calculate the series
							double step = this.NumberOfFrames > 1 ? actualRange / (this.NumberOfFrames - 1) : 0.0;

							// number of frames
							for (int i = 0; i < this.NumberOfFrames; i++)
							{
								// calculate the actual angle
								double calcAngle = startValue + (i * step);

								if (op == 0)
								{
									// < 0 then we need to add the number
									if (calcAngle < 0)
									{
										calcAngle = (startValue + (i * step)) + (this.AngleMaxValue);
									}
								}
								else if (op == 1)
								{
									// > max then we need to subtract the number
									if (calcAngle > this.AngleMaxValue)
									{
										calcAngle = (startValue + (i * step)) - this.AngleMaxValue;
									}
								}

								slidertemp.Insert(i, calcAngle);
							}
						}
					}
					else
					{

						// Any Name other than "TurnAroundX" comes here; its panorama marks cover
						// 0..360 in equal steps, so 5 frames give 0, 90, 180, 270, 360.
						if (this.IsInPanoramaMode)
						{
							double step = this.NumberOfFrames > 1 ? (360.0) / (this.NumberOfFrames - 1) : 0.0;
							doubleRange = Enumerable.Range(0, Math.Max(this.NumberOfFrames, 0)).Select((x, i) => i * step);

							// we got the double range
							slidertemp = new DoubleCollection(doubleRange);
						}
						else
						{
							// Outside panorama the marks sit on a 0..360 scale: a negative angle a
							// becomes 360 - |a|, so -90 is 270. startValue holds the converted
							// start, actualRange the signed sweep, and the loop wraps at 0 and 360
							// instead of ±180.
							bool isReversedFlag = (this.ActualAngleStart > this.ActualAngleEnd);

							// if > 0 then the number will be added, other wise the number will be subtracted
							int op = -1;

							if (slidertemp == null)
							{
								slidertemp = new DoubleCollection();
							}

							// can be -ve or +ve
							double actualRange = 0;
							double startValue = 0;
							double endValue = 0;

							double diff = 0;
							// clockwise rotation
							if (!this.IsDirectionReversed)
							{
								// Clockwise marks increase. Both negative with the start above the
								// end: -30 and -90 become 330 and 270, diff 60, range 300, and
								// marks past 360 wrap through op 1.
								if (this.ActualAngleStart < 0 && this.ActualAngleEnd < 0)
								{
									if (isReversedFlag)
									{
										startValue = 360 - Math.Abs(this.ActualAngleStart);
										endValue = 360 - Math.Abs(this.ActualAngleEnd);

										diff = (startValue) - (endValue);
										actualRange = 360 - diff;

										op = 1;
									}
									else
									{
										startValue = 360 - Math.Abs(this.ActualAngleStart);
										endValue = 360 - Math.Abs(this.ActualAngleEnd);
										actualRange = endValue - startValue;
									}
								}
								else if (this.ActualAngleStart > 0 && this.ActualAngleEnd > 0)
								{
									if (isReversedFlag)
									{
										startValue = this.ActualAngleStart;
										endValue = this.ActualAngleEnd;
										diff = (startValue) - (endValue);
										actualRange = 360 - diff;
										op = 1;
									}
									else
									{
										startValue = this.ActualAngleStart;
										endValue = this.ActualAngleEnd;

										actualRange = endValue - startValue;
									}
								}
								else if (this.ActualAngleStart < 0 && this.ActualAngleEnd > 0)
								{
									// A negative start to a positive end: -90 to 90 gives
									// startValue 270, endValue 90 and range 360 - 180 = 180, so 3
									// frames give 270, 360, 450→90.
									startValue = 360 - Math.Abs(this.ActualAngleStart);
									endValue = this.ActualAngleEnd;
									diff = (startValue) - (endValue);
									actualRange = 360 - diff;
									op = 1;
								}
								else if (this.ActualAngleStart > 0 && this.ActualAngleEnd < 0)
								{
									// A positive start to a negative end stays inside 0..360 on
									// this scale: 170 to -170 becomes 170 to 190, range 20.
									startValue = this.ActualAngleStart;
									endValue = 360 - Math.Abs(this.ActualAngleEnd);

									actualRange = endValue - startValue;
								}
								else if (this.ActualAngleEnd == 0)
								{
									
									// Ending at 0, a negative start such as -90 becomes 270 and
									// rises by 90 to 360; a positive start rises by 360 - start
									// and also ends at 360.
									endValue = this.ActualAngleEnd;

									if (this.ActualAngleStart < 0)
									{
										startValue = 360 - Math.Abs(this.ActualAngleStart);
										actualRange = -1 * this.ActualAngleStart;
										op = 1;
									}
									else if (this.ActualAngleStart > 0)
									{
										startValue = this.ActualAngleStart;
										actualRange = 360 - this.ActualAngleStart;
									}
								}
								else if (this.ActualAngleStart == 0)
								{
									
									// Starting at 0, a negative end is reached at 360 + end (-90
									// gives marks up to 270); a positive end is just the end.
									startValue = this.ActualAngleStart;
									endValue = this.ActualAngleEnd;
									if (this.ActualAngleEnd < 0)
									{
										actualRange = 360 + this.ActualAngleEnd;
										op = 1;
									}
									else if (this.ActualAngleEnd > 0)
									{
										actualRange = this.ActualAngleEnd;
										op = 1;
									}
								}
							}

							// counter clockwise
							else
							{
								// Counterclockwise marks decrease, and op 0 wraps below 0 by
								// adding 360. Both negative with the start above the end: -30 to
								// -90 becomes 330 falling by 60 to 270.
								if (this.ActualAngleStart < 0 && this.ActualAngleEnd < 0)
								{
									if (isReversedFlag)
									{
										startValue = 360 - Math.Abs(this.ActualAngleStart);
										endValue = 360 - Math.Abs(this.ActualAngleEnd);
										actualRange = -1 * (startValue - endValue);
									}
									else
									{
										startValue = 360 - Math.Abs(this.ActualAngleStart);
										endValue = 360 - Math.Abs(this.ActualAngleEnd);

										diff = (endValue) - (startValue);
										actualRange = -1 * (360 - diff);

										op = 0;
									}
								}
								else if (this.ActualAngleStart > 0 && this.ActualAngleEnd > 0)
								{
									if (isReversedFlag)
									{
									
										startValue = this.ActualAngleStart;
										endValue = this.ActualAngleEnd;

										actualRange = -1 * (startValue - endValue);
									}
									else
										{
									
										startValue = this.ActualAngleStart;
										endValue = this.ActualAngleEnd;
										diff = (endValue) - (startValue);
										actualRange = -1 * (360 - diff);
										op = 0;
									}
								}
								else if (this.ActualAngleStart < 0 && this.ActualAngleEnd > 0)
								{
									// A negative start to a positive end: -90 to 90 makes 270 fall
									// by 180 to 90 without wrapping.
									startValue = 360 - Math.Abs(this.ActualAngleStart);
									endValue = this.ActualAngleEnd;
									actualRange = -1 * (startValue - endValue);
								}
								else if (this.ActualAngleStart > 0 && this.ActualAngleEnd < 0)
								{
									// A positive start to a negative end falls through 0: 90 to
									// -90 gives endValue 270, diff 180 and range -180, so 3 frames
									// give 90, 0, -90→270.
									startValue = this.ActualAngleStart;
									endValue = 360 - Math.Abs(this.ActualAngleEnd);

									diff = (endValue) - (startValue);
									actualRange = -1 * (360 - diff);
									op = 0;
								}
								else if (this.ActualAngleEnd == 0)
								{
									// Ending at 0, a negative start is converted and falls all the
									// way to 0 (-90 gives 270 down to 0). For a positive start
									// this conversion is overwritten with the start itself, which
									// then falls to 0.
									startValue = 360 - Math.Abs(this.ActualAngleStart);
									endValue = this.ActualAngleEnd;
									if (this.ActualAngleStart < 0)
									{
										actualRange = -1 * (360 - Math.Abs(this.ActualAngleStart));
									}
									else if (this.ActualAngleStart > 0)
									{
										startValue = this.ActualAngleStart;
										actualRange = -1 * (this.ActualAngleStart);
										op = 1;
									}
								}
								else if (this.ActualAngleStart == 0)
								{
									// Starting at 0, end -90 gives range -90 and marks 0, -45→315,
									// -90→270 with 3 frames; end 90 gives range -270 and marks 0,
									// -135→225, -270→90.
									startValue = this.ActualAngleStart;
									endValue = this.ActualAngleEnd;
									if (this.ActualAngleEnd < 0)
									{
										actualRange = (this.ActualAngleEnd);
										op = 0;
									}
									else if (this.ActualAngleEnd > 0)
									{
										actualRange = -1 * (360 - this.ActualAngleEnd);
										op = 0;
									}
								}
							}

							// calculate the series
							double step = this.NumberOfFrames > 1 ? actualRange / (this.NumberOfFrames - 1) : 0.0;

							// number of frames
							for (int i = 0; i < this.NumberOfFrames; i++)
							{
								// calculate the actual angle
								double calcAngle = startValue + (i * step);

								// Brings marks back into 0..360: op 0 adds 360 below 0, op 1
								// subtracts 360 above 360, so both 0 and 360 can appear as marks.
								if (op == 0)
								{
									// < 0 then we need to add the number, since between 360 to 0 in mod operation & limits are 360 to -360
									if (calcAngle < 0)
									{
										calcAngle = (startValue + (i * step)) + (360);
									}
								}
								else if (op == 1)
								{
									if (calcAngle > 360)
									{
										calcAngle = (startValue + (i * step)) - 360;
									}
								}

								// Appends, keeping the marks in frame order.
								slidertemp.Insert(i, calcAngle);
							}
						}
					}
				}

				return slidertemp;
			}
		}

		public double AngleSliderStartAngle
		{
			set
			{
				// For "TurnAroundZ" a slider value above 180 is taken back from the 0..360 scale
				// to -180..180; AngleStart then clamps it by Name.
				this.AngleStart = (this.Name == "TurnAroundZ" && value > 180) ? value - 360 : value;
			}

			get
			{
				// For "TurnAroundX" the stored start is returned even in panorama mode, where
				// ActualAngleStart would be 0.
				if (this.Name == "TurnAroundX")
				{
					return this.AngleStart;
				}

				// Otherwise the actual start is put on the 0..360 slider scale: -90 gives 270, and
				// 0 stays 0.
				return (this.ActualAngleStart >= 0) ? this.ActualAngleStart : (360 - Math.Abs(this.ActualAngleStart));
			}
		}

		public double AngleSliderStopAngle
		{
			set
			{
				this.AngleEnd = (this.Name == "TurnAroundZ" && value > 180) ? value - 360 : value;
			}

			get
			{
				if (this.Name == "TurnAroundX")
				{
					return this.AngleEnd;
				}

				// Uses > 0 where the start uses >= 0, so an end of 0 shows as 360 while a start of
				// 0 shows as 0; -170 gives 190.
				return this.ActualAngleEnd > 0 ? this.ActualAngleEnd : 360 - Math.Abs(this.ActualAngleEnd);
			}
		}

		#endregion Properties

		#region Methods

		/// <summary>
		/// Creates a rotation series from the <see cref="reader"/>
		/// </summary>
		/// <param name="reader">The reader to create a series from</param>
		/// <returns>A <see cref="Image2_5dRotationSeries"/> rotation series, that might not be fully populated</returns>
		public static Image2_5dRotationSeries ReadFromXml(XmlReader reader)
		{
			if (reader == null)
			{
				throw new ArgumentNullException("reader");
			}

			// The plane must be known before construction because the field is readonly. A missing
			// attribute fails here, and Enum.Parse throws ArgumentException for a name that is not
			// an ImagePlane member.
			string invariantPlaneAttribute = reader.GetAttribute("InvariantPlane");
			if (invariantPlaneAttribute == null)
			{
				throw new ArgumentException("Missing required attribute: InvariantPlane", "reader");
			}

			ImagePlane? invariantPlane = (ImagePlane)Enum.Parse(typeof(ImagePlane), invariantPlaneAttribute);
			// The new series is named XmlElementName, and ReadXml then reads the rest of the
			// element into it.
			Image2_5dRotationSeries series = new Image2_5dRotationSeries(XmlElementName, invariantPlane.Value);
			series.ReadXml(reader);

			return series;
		}

		public override string ToString()
		{
			// The text is the Axis, then "/", then "/Reverse" and "/Panorama" when set, so a flag
			// follows a double slash.
			StringBuilder builder = new StringBuilder(this.Axis.ToString());
			builder.Append("/");

			if (this.IsDirectionReversed)
				builder.Append("/Reverse");

			if (this.IsInPanoramaMode)
				builder.Append("/Panorama");

			builder.AppendFormat("/{0:F0}\u00A0° - {1:F0}\u00A0°", this.AngleStart, this.AngleEnd);
			builder.Append('/').Append(this.NumberOfFrames).Append(" Frames");
			return builder.ToString();
		}

		public override Image2_5dSeries Clone()
		{
			// Copies by writing this series into an in-memory element and reading it into a new
			// instance with the same Name and plane, so the InvariantPlane check in ReadXmlCore
			// passes.
			XElement element = new XElement(XName.Get(XmlElementName, "http://imaging.example/imaging/view/2_5d/2011"));
			this.WriteToElement(element);

			Image2_5dRotationSeries clone = new Image2_5dRotationSeries(this.Name, this.InvariantPlane);
			clone.ReadFromElement(element);
			return clone;
		}

		public override void WriteElement(XmlWriter writer)
		{
			if (writer == null)
			{
				throw new ArgumentNullException("writer");
			}

			// Wraps the attributes from WriteXml in an element with the same name and namespace as
			// the XmlRoot attribute.
			writer.WriteStartElement(XmlElementName, "http://imaging.example/imaging/view/2_5d/2011");

			this.WriteXml(writer);

			writer.WriteEndElement();
		}

		protected override void ReadXmlCore(XmlReader reader)
		{
			if (reader == null)
			{
				throw new ArgumentNullException("reader");
			}

			// Walks the attributes of the current element in any order. Names not listed are
			// ignored, and a missing attribute leaves its field unchanged.
			while (reader.MoveToNextAttribute())
			{
				switch (reader.LocalName)
				{
					case "InvariantPlane":
						{
							string value = reader.Value;
							string expected = this.InvariantPlane.ToString();
							// The plane is readonly, so a different plane in the XML is rejected
							// rather than applied.
							if (value != expected)
							{
								throw new InvalidOperationException("Serialized element has a different InvariantPlane.");
							}
						}

						break;

					case "IsInPanoramaMode":
						// Fields are set directly, bypassing the setters' clamping and change
						// notifications; XmlConvert accepts true, false, 1 and 0.
						this.isInPanoramaMode = XmlConvert.ToBoolean(reader.Value);
						break;

					case "IsDirectionReversed":
						this.isDirectionReversed = XmlConvert.ToBoolean(reader.Value);
						break;

					case "AngleStart":
						// Parsed in the invariant XML number format that XmlConvert.ToString
						// writes in WriteXmlCore, so values round-trip whatever the culture.
						this.angleStart = XmlConvert.ToDouble(reader.Value);
						break;

					case "AngleEnd":
						this.angleEnd = XmlConvert.ToDouble(reader.Value);
						break;

					default:
						break;
				}
			}

			reader.LeaveElement();

			// Under the WPF binding convention, one notification with an empty name stands for all
			// properties, covering everything derived from the fields set above.
			this.OnPropertyChanged(string.Empty);
		}

		protected override void WriteXmlCore(XmlWriter writer)
		{
			if (writer == null)
			{
				throw new ArgumentNullException("writer");
			}

			// The stored angles are written, not the Actual ones, so the range survives a panorama
			// round trip. These attribute names must match the cases in ReadXmlCore.
			writer.WriteAttributeString("InvariantPlane", this.InvariantPlane.ToString());
			writer.WriteAttributeString("IsInPanoramaMode", XmlConvert.ToString(this.IsInPanoramaMode));
			writer.WriteAttributeString("IsDirectionReversed", XmlConvert.ToString(this.IsDirectionReversed));
			writer.WriteAttributeString("AngleStart", XmlConvert.ToString(this.AngleStart));
			writer.WriteAttributeString("AngleEnd", XmlConvert.ToString(this.AngleEnd));
		}

		protected override void OnNumberOfFramesChanged(int oldValue, int newValue)
		{
			// Every step is the range divided by NumberOfFrames - 1, so both angle lists are
			// announced again; in panorama mode AngleEnd and RotationEnd are announced as well.
			if (this.IsInPanoramaMode)
			{
				this.OnPropertyChanged("AngleEnd");
				this.OnPropertyChanged("RotationEnd");
			}

			OnPropertyChanged("ActualAngles");
			OnPropertyChanged("AngleSliderValues");
			base.OnNumberOfFramesChanged(oldValue, newValue);
		}

		#endregion Methods
	}
}
