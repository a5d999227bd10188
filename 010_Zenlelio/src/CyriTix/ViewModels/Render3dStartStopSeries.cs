/*
 * Holds a start and a stop rotation, each with a zoom value, and interpolates between them frame
 * by frame. The factor for both rotation and zoom is frame/(NumberOfFrames-1). The orientation is
 * blended by quaternion slerp and the center and zoom linearly. Per-axis angle properties edit the
 * start or stop rotation in place and notify both the angle and the whole rotation. Serialization
 * writes Start and Stop elements, each carrying a Zoom attribute with the rotation inside, and
 * Clone copies the series by writing and rereading that XML. IsReady follows whether
 * NumberOfFrames is above one.
 */
using System;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;
using System.Windows;
using System.Windows.Media.Media3D;
using Zenlelio.Micro;
using Zenlelio.Micro.Reflection;
using CyriTix.View;


namespace CyriTix.ViewModels
{
	/// <summary>
	/// Represents exactly two rotations which are used to create an animation.
	/// </summary>
	[XmlRoot(Namespace = XmlNamespace, ElementName = XmlElementName)]
	public sealed class Render3dStartStopSeries : Render3dSeries
	{
		internal const string XmlElementName = "StartStopSeries";
		private const string XmlNamespace = "http://www.zenlelio.de/micro/imaging/view/3D/2011";
		private const string StartXmlElementName = "Start";
		private const string StopXmlElementName = "Stop";
		private Render3dRotation start;
		private Render3dRotation stop;
		/// <summary>
		/// Both zooms start at 100, and their setters clamp any value to at least double.Epsilon.
		/// </summary>
		private double startZoom = 100.0;
		private double stopZoom = 100.0;
		/// <summary>
		/// A single flag covers both choices; IsStopSelected is always its negation.
		/// </summary>
		private bool isStartSelected = true;


		/// <summary>
		/// Initializes a new instance of the <see cref="Render3dStartStopSeries"/> class.
		/// </summary>
		public Render3dStartStopSeries()
		{
			// IsReady starts true, and after that OnNumberOfFramesChanged keeps it in step with
			// NumberOfFrames.
			IsReady = true;
		}


		/// <summary>
		/// Initializes a new instance of the <see cref="Render3dStartStopSeries"/> class.
		/// </summary>
		/// <param name="name">The name.</param>
		public Render3dStartStopSeries(string name)
		{
			Name = name;
			IsReady = true;
		}


		#region Properties
		/// <summary>
		/// Gets or sets a value indicating whether this <see cref="Render3dStartStopSeries"/> instance is start selected.
		/// </summary>
		/// <value><c>true</c> if setting for start position is supposed to be active; otherwise, <c>false</c>.</value>
		public bool IsStartSelected
		{
			get { return isStartSelected; }
			set
			{
				if (IsStartSelected != value)
				{
					isStartSelected = value;
					// IsStopSelected is derived from this flag, so both properties are announced.
					OnPropertyChanged("IsStartSelected");
					OnPropertyChanged("IsStopSelected");
				}
			}
		}


		/// <summary>
		/// Gets or sets a value indicating whether this <see cref="Render3dStartStopSeries"/> instance is stop selected.
		/// </summary>
		/// <value><c>true</c> if setting for stop position is supposed to be active; otherwise, <c>false</c>.</value>
		public bool IsStopSelected
		{
			get { return !IsStartSelected; }
			set { IsStartSelected = !value; }
		}


		/// <summary>
		/// Gets or sets the center of rotation at the start of the rotation series.
		/// </summary>
		/// <value>The start rotation.</value>
		public Render3dRotation RotationStart
		{
			get { return start; }
			set
			{
				Render3dRotation oldValue = RotationStart;
				Render3dRotation newValue = value;
				if (oldValue != newValue)
				{
					start = newValue;
					// The angle properties read through the rotation, so they are announced
					// together with it.
					OnPropertyChanged("RotationStart");
					OnPropertyChanged("StartAngleX");
					OnPropertyChanged("StartAngleY");
					OnPropertyChanged("StartAngleZ");
				}
			}
		}


		/// <summary>
		/// Gets or sets the center of rotation at the end of the rotation series.
		/// </summary>
		/// <value>The stop rotation.</value>
		public Render3dRotation RotationStop
		{
			get { return stop; }
			set
			{
				Render3dRotation oldValue = RotationStop;
				Render3dRotation newValue = value;
				if (oldValue != newValue)
				{
					stop = newValue;
					OnPropertyChanged("RotationStop");
					OnPropertyChanged("StopAngleX");
					OnPropertyChanged("StopAngleY");
					OnPropertyChanged("StopAngleZ");
				}
			}
		}
		

		/// <summary>
		/// Gets or sets the zoom value at the start of the rotation series.
		/// </summary>
		/// <value>The zoom angle at the start.</value>
		public double StartZoom
		{
			get { return startZoom; }
			set
			{
				double oldValue = StartZoom;
				// Zero or a negative value, for example -5, is stored as double.Epsilon; NaN
				// passes through Math.Max unchanged.
				double newValue = Math.Max(double.Epsilon, value);
				if (oldValue != newValue)
				{
					startZoom = newValue;
					OnPropertyChanged("StartZoom");
				}
			}
		}


		/// <summary>
		/// Gets or sets the zoom value at the stop of the rotation series.
		/// </summary>
		/// <value>The zoom angle at the stop.</value>
		public double StopZoom
		{
			get { return stopZoom; }
			set
			{
				double oldValue = StopZoom;
				double newValue = Math.Max(double.Epsilon, value);
				if (oldValue != newValue)
				{
					stopZoom = newValue;
					OnPropertyChanged("StopZoom");
				}
			}
		}


		/// <summary>
		/// Gets or sets the start angle of the x-axis.
		/// </summary>
		/// <value>The start angle of the x-axis.</value>
		public double StartAngleX
		{
			get { return start.AngleX; }
			set
			{
				if (start.AngleX != value)
				{
					// Changes the start rotation in place and announces RotationStart even though
					// its reference stays the same.
					start.AngleX = value;
					OnPropertyChanged("StartAngleX");
					OnPropertyChanged("RotationStart");
				}
			}
		}


		/// <summary>
		/// Gets or sets the start angle of the y-axis.
		/// </summary>
		/// <value>The start angle of the y-axis.</value>
		public double StartAngleY
		{
			get { return start.AngleY; }
			set
			{
				if (start.AngleY != value)
				{
					start.AngleY = value;
					OnPropertyChanged("StartAngleY");
					OnPropertyChanged("RotationStart");
				}
			}
		}


		/// <summary>
		/// Gets or sets the start angle of the z-axis.
		/// </summary>
		/// <value>The start angle of the z-axis.</value>
		public double StartAngleZ
		{
			get { return start.AngleZ; }
			set
			{
				if (start.AngleZ != value)
				{
					start.AngleZ = value;
					OnPropertyChanged("StartAngleZ");
					OnPropertyChanged("RotationStart");
				}
			}
		}
		

		/// <summary>
		/// Gets or sets the stop angle of the x-axis.
		/// </summary>
		/// <value>The stop angle of the x-axis.</value>
		public double StopAngleX
		{
			get { return stop.AngleX; }
			set
			{
				if (stop.AngleX != value)
				{
					// Changes the stop rotation in place, the same way as the start angle setters.
					stop.AngleX = value;
					OnPropertyChanged("StopAngleX");
					OnPropertyChanged("RotationStop");
				}
			}
		}


		/// <summary>
		/// Gets or sets the stop angle of the y-axis.
		/// </summary>
		/// <value>The stop angle of the y-axis.</value>
		public double StopAngleY
		{
			get { return stop.AngleY; }
			set
			{
				if (stop.AngleY != value)
				{
					stop.AngleY = value;
					OnPropertyChanged("StopAngleY");
					OnPropertyChanged("RotationStop");
				}
			}
		}


		/// <summary>
		/// Gets or sets the stop angle of the z-axis.
		/// </summary>
		/// <value>The stop angle of the z-axis.</value>
		public double StopAngleZ
		{
			get { return stop.AngleZ; }
			set
			{
				if (stop.AngleZ != value)
				{
					stop.AngleZ = value;
					OnPropertyChanged("StopAngleZ");
					OnPropertyChanged("RotationStop");
				}
			}
		}
		#endregion Properties


		/// <summary>
		/// Clones this instance.
		/// </summary>
		/// <returns>A cloned <see cref="Render3dStartStopSeries"/>.</returns>
		public override Render3dSeries Clone()
		{
			// The Name is passed to the constructor separately, and every other value is copied by
			// writing and rereading the XML element.
			XElement elm = new XElement(XName.Get(XmlElementName, XmlNamespace));
			this.WriteToElement(elm);
			Render3dStartStopSeries result = new Render3dStartStopSeries(Name);
			result.ReadFromElement(elm);
			return result;
		}
		

		/// <summary>
		/// Gets the rotation value of the animation for a given frame.
		/// </summary>
		/// <param name="frame">The frame.</param>
		/// <returns>The rotation matrix.</returns>
		/// <exception cref="ArgumentOutOfRangeException">The given frame was out of range.</exception>
		/// <exception cref="InvalidOperationException"><see cref="Render3dSeries.NumberOfFrames"/> was not set greater one.</exception>
		public Render3dRotation GetRotation(int frame)
		{
			// With NumberOfFrames at 0 every frame fails this range check; at 1, frame 0 passes it
			// and the check below throws instead.
			if (frame < 0 || frame >= NumberOfFrames)
				throw new ArgumentOutOfRangeException("frame", "frame must be greater than or equal to zero and less than NumberOfFrames.");
			if (NumberOfFrames <= 1)
				throw new InvalidOperationException("You must set the number of frames to a value grater than one before calling this method.");

			Quaternion x = RotationStart.Rotation.Quaternion;
			Quaternion y = RotationStop.Rotation.Quaternion;
			// For example, with 5 frames, frames 0 to 4 give factors 0, 0.25, 0.5, 0.75 and 1, so
			// the first frame equals the start and the last equals the stop.
			double factor = frame / (double)(NumberOfFrames - 1);
			// With the shortest path, a start at 0° and a stop at 270° about one axis turn 90°
			// backwards rather than 270° forwards.
			Quaternion quat = Quaternion.Slerp(x, y, factor, true);
			Vector3D x2 = (Vector3D)RotationStart.Center;
			Vector3D y2 = (Vector3D)RotationStop.Center;
			// The centers are blended as vectors because Point3D cannot be scaled or added
			// directly.
			Point3D center = (Point3D)(x2 * (1 - factor) + y2 * factor);

			return new Render3dRotation(new RotateTransform3D(new QuaternionRotation3D(quat), center));
		}


		/// <summary>
		/// Gets the zoom value of the animation of a given frame.
		/// </summary>
		/// <param name="frame">The frame.</param>
		/// <returns>The zoom value.</returns>
		/// <exception cref="ArgumentOutOfRangeException">The given frame was out of range.</exception>
		/// <exception cref="InvalidOperationException"><see cref="Render3dSeries.NumberOfFrames"/> was not set greater one.</exception>
		public double GetZoom(int frame)
		{
			if (frame < 0 || frame >= NumberOfFrames)
				throw new ArgumentOutOfRangeException("frame", "frame must be greater than or equal to zero and less than NumberOfFrames.");
			if (NumberOfFrames <= 1)
				throw new InvalidOperationException("You must set the number of frames to a value grater than one before calling this method.");

			double factor = frame / (double)(NumberOfFrames - 1);

			// For example, StartZoom 100, StopZoom 200 and 5 frames give 125 at frame 1.
			return StartZoom * (1.0 - factor) + StopZoom * factor;
		}


		/// <summary>
		/// Writes the current object to the specified <see cref="XmlWriter"/>.
		/// </summary>
		/// <param name="writer">The <see cref="XmlWriter"/>.</param>
		public override void WriteElement(XmlWriter writer)
		{
			if (writer == null)
				throw new ArgumentNullException("writer");
			writer.WriteStartElement(XmlElementName, XmlNamespace);
			WriteXml(writer);
			writer.WriteEndElement();
		}


		/// <summary>
		/// Reads an object from the specified <see cref="XmlReader"/> and metamorphoses the current objects state into the state provided by the reader.
		/// </summary>
		/// <param name="reader">The <see cref="XmlReader"/>.</param>
		protected override void ReadXmlCore(XmlReader reader)
		{
			if (reader == null)
				throw new ArgumentNullException("reader");

			// Abort if is empty.
			if (reader.IsEmptyElement)
			{
				reader.Read();
				return;
			}
			// Captured after the empty check, to recognise this element's end tag in the loop.
			string name = reader.Name;


			// APPROACH CHILD NODES
			reader.Read();
			reader.MoveToContent();
			while (reader.Name != name && !reader.EOF)
			{
				if (reader.IsStartElement(StartXmlElementName, XmlNamespace))
				{

					// PARSE ATTRIBUTE: Zoom
					// Optional attribute.
					string zoomValue = reader.GetAttribute("Zoom");
					if (zoomValue != null)
						StartZoom = XmlConvert.ToDouble(zoomValue);

					// READ CHILD NODE
					start.ReadXml(reader);
					OnPropertyChanged("RotationStart");
					OnPropertyChanged("StartAngleX");
					OnPropertyChanged("StartAngleY");
					OnPropertyChanged("StartAngleZ");
				}
				else if (reader.IsStartElement(StopXmlElementName, XmlNamespace))
				{

					// PARSE ATTRIBUTE: Zoom
					// Optional attribute.
					string zoomValue = reader.GetAttribute("Zoom");
					if (zoomValue != null)
						StopZoom = XmlConvert.ToDouble(zoomValue);

					// READ CHILD NODE
					stop.ReadXml(reader);
					OnPropertyChanged("RotationStop");
					OnPropertyChanged("StopAngleX");
					OnPropertyChanged("StopAngleY");
					OnPropertyChanged("StopAngleZ");
				}
				else
				{
					// Unknown nodes are stepped over one at a time, so the children of an unknown
					// element are examined too.
					reader.Read();
				}
				reader.MoveToContent();
			}
			reader.ReadEndElement();
		}


		/// <summary>
		/// Writes the current object to the specified <see cref="XmlWriter"/>.
		/// </summary>
		/// <param name="writer">The <see cref="XmlWriter"/>.</param>
		protected override void WriteXmlCore(XmlWriter writer)
		{
			if (writer == null)
				throw new ArgumentNullException("writer");

			writer.WriteStartElement(StartXmlElementName, XmlNamespace);
			writer.WriteAttributeString("Zoom", XmlConvert.ToString(StartZoom));
			RotationStart.WriteXml(writer);
			writer.WriteEndElement();

			writer.WriteStartElement(StopXmlElementName, XmlNamespace);
			writer.WriteAttributeString("Zoom", XmlConvert.ToString(StopZoom));
			RotationStop.WriteXml(writer);
			writer.WriteEndElement();
		}


		/// <summary>
		/// Raises the <see cref="E:NumberOfFramesChanged"/> event.
		/// </summary>
		/// <param name="oldValue">The old value.</param>
		/// <param name="newValue">The new value.</param>
		protected override void OnNumberOfFramesChanged(int oldValue, int newValue)
		{
			// With 0 or 1 frames, GetRotation and GetZoom throw, so the series is reported as not
			// ready.
			IsReady = newValue > 1;
			base.OnNumberOfFramesChanged(oldValue, newValue);
		}
	}
}
