/*
 * Holds slide-scanner calibration: a list of per-objective entries (focus, centre, exposure, light
 * and two scaling records each) plus stage-wide rotation, axis signs, reference points and
 * progress flags. Property setters raise change notifications only when the value really changes,
 * so bound views refresh without loops. Persistence cascades: the array writes its attributes and
 * one numbered child element per entry, each entry writes its Objective, DraftScaling and Scaling
 * children, and loading walks the same tree back. The parfocal string flattens focus and centre
 * offsets relative to a reference objective into pipe-separated triples, and
 * ParseMtbParfocalString reads such a string back into the entries.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows;
using Zenlelio.Micro;
using Zenlelio.Micro.Document;
using Zenlelio.Micro.Devices.Mtb;
using CyriTix;

namespace Zenlelio.Micro.Acquisition.Wizards
{
	/// <summary>
	/// Entries are kept in list order, not objective position; every position lookup goes through
	/// Find, which returns the first matching entry.
	/// </summary>
	public class SlideScannerOpticalArray : List<SlideScannerOpticalData>, IXPersistable, INotifyPropertyChanged
	{
		#region ctor

		public const int FlouSlideCount = 4;

		public const string RootNode = "OpticalData";

		/// <summary>
		/// Starts with tray/slide pairs (1,1) and (1,2); LoadFromXml later replaces both and uses 0
		/// for any missing attribute.
		/// </summary>
		public SlideScannerOpticalArray()
		{
			GeomSlide = new Tuple<int, int>(1, 1);
			ColorSlide = new Tuple<int, int>(1, 2);
			prescanCalibration = new PrescanCalibrationData();
		}

		/// <summary>
		/// Created once and never replaced; MakeCalibration pushes its point sets into it.
		/// </summary>
		private readonly PrescanCalibrationData prescanCalibration;

		public PrescanCalibrationData PreviewCalibration
		{
			get { return prescanCalibration; }
		}

		#endregion

		#region Gui Data

		public Tuple<int, int> ColorSlide { get; set; }
		/// <summary>
		/// Sign factor for the X axis used by SlideScannerScalingData.CalcScaledPosition; it is
		/// saved and reloaded with the array.
		/// </summary>
		public int DirX
		{
			get { return dirX; }
			set
			{
				if (dirX != value)
				{
					dirX = value;
					OnPropertyChanged("DirX");
				}
			}
		}

		public int DirY
		{
			get { return dirY; }
			set
			{
				if (dirY != value)
				{
					dirY = value;
					OnPropertyChanged("DirY");
				}
			}
		}

		public List<Tuple<int, int>> FluoSlides { get; internal set; }
		public List<FluoCalibSlide> FluoSlideDefinition { get; internal set; }
		public Tuple<int, int> GeomSlide { get; set; }
		public Tuple<int, int> GreenSlide { get; set; }
		public bool HavePrepared { get; set; }
		public bool HaveCircleCenter { get; set; }
		public bool HaveDraftScaling { get; set; }
		public bool HaveOrigin { get; set; }
		public bool HaveGeomSlide { get; set; }
		public bool HaveParcentral { get; set; }
		public bool HaveParfocal { get; set; }
		public bool HaveRotation { get; set; }
		public bool HaveScaling { get; set; }
		public bool HaveColorAdjusted { get; set; }
		public string MtbParfocalString { get; set; }
		public Vector PreviewHctV1 { get; internal set; }
		public Vector PreviewHctA1 { get; internal set; }
		public double PreviewHct1X
		{
			get { return PreviewHctA1.X; }
		}

		public double PreviewHct1Y
		{
			get { return PreviewHctA1.Y; }
		}

		public Vector PreviewHctA29 { get; internal set; }
		/// <summary>
		/// Raises three notifications so bindings to the point and to its single coordinates all
		/// refresh together.
		/// </summary>
		public Vector PreviewP1
		{
			get { return previewP1; }
			set
			{
				if (previewP1 != value)
				{
					previewP1 = value;
					OnPropertyChanged("PreviewP1");
					OnPropertyChanged("PreviewX1");
					OnPropertyChanged("PreviewY1");
				}
			}
		}

		public Vector PreviewP2
		{
			get { return previewP2; }
			set
			{
				if (previewP2 != value)
				{
					previewP2 = value;
					OnPropertyChanged("PreviewP2");
					OnPropertyChanged("PreviewX2");
					OnPropertyChanged("PreviewY2");
				}
			}
		}

		public Vector PreviewP3
		{
			get { return previewP3; }
			set
			{
				if (previewP3 != value)
				{
					previewP3 = value;
					OnPropertyChanged("PreviewP3");
					OnPropertyChanged("PreviewX3");
					OnPropertyChanged("PreviewY3");
				}
			}
		}

		public double PreviewP1x
		{
			get { return PreviewP1.X; }
		}

		public double PreviewP1y
		{
			get { return PreviewP1.Y; }
		}

		public double PreviewScaleXY { get; set; }
		/// <summary>
		/// Plain backing-field property with no change notification, and it is not part of
		/// SaveToXml or LoadFromXml.
		/// </summary>
		public double PreviewExposure
		{
			get { return previewExposure; }
			set { previewExposure = value; }
		}

		public Tuple<int, int> RedSlide { get; internal set; }
		/// <summary>
		/// Held in radians; RotationDeg follows it, e.g. Rotation 0.01 gives 0.01*180/π =
		/// 0.5729577… rounded to six places, 0.572958.
		/// </summary>
		public double Rotation
		{
			get { return rotation; }
			set
			{
				if (rotation != value)
				{
					rotation = value;
					OnPropertyChanged("Rotation");
					OnPropertyChanged("RotationDeg");
				}
			}
		}

		public double RotationDeg
		{
			get { return Math.Round(Rotation * 180 / Math.PI, 6); }
		}

		public Vector ScanP1
		{
			get { return scanP1; }
			set
			{
				if (scanP1 != value)
				{
					scanP1 = value;
					OnPropertyChanged("ScanP1");
					OnPropertyChanged("ScanX1");
					OnPropertyChanged("ScanY1");
				}
			}
		}

		public Vector ScanP2
		{
			get { return scanP2; }
			set
			{
				if (scanP2 != value)
				{
					scanP2 = value;
					OnPropertyChanged("ScanP2");
					OnPropertyChanged("ScanX2");
					OnPropertyChanged("ScanY2");
				}
			}
		}

		public Vector ScanP3
		{
			get { return scanP3; }
			set
			{
				if (scanP3 != value)
				{
					scanP3 = value;
					OnPropertyChanged("ScanP3");
					OnPropertyChanged("ScanX3");
					OnPropertyChanged("ScanY3");
				}
			}
		}

		public double SlideRotation
		{
			get { return slideRotation; }
			internal set
			{
				if (slideRotation != value)
				{
					slideRotation = value;
					OnPropertyChanged("SlideRotation");
					OnPropertyChanged("SlideRotationDeg");
				}
			}
		}

		/// <summary>
		/// Unlike RotationDeg this value is not rounded.
		/// </summary>
		public double SlideRotationDeg
		{
			get { return SlideRotation * 180.0 / Math.PI; }
		}

		/// <summary>
		/// A nullable vector kept apart from the X/Y doubles below; only the doubles are written
		/// and read by the XML methods.
		/// </summary>
		public Vector? CircleCenter { get; set; }
		public double CircleCenterX { get; set; }
		public double CircleCenterY { get; set; }

		/// <summary>
		/// Returns a dictionary with "Prescan" and "Scan" entries and also hands it to
		/// PreviewCalibration. For holder "Scan2x3" the scan points are shifted before use: scanP1
		/// (1000, 2000) becomes (610, 14320). The preview points are never shifted.
		/// </summary>
		internal Dictionary<string, Vector[]> MakeCalibration(string holderName)
		{
			Dictionary<string, Vector[]> cali = new Dictionary<string, Vector[]>();

			Vector presP1 = previewP1;
			Vector presP2 = previewP2;
			Vector presP3 = previewP3;

			// Vector is a struct, so these locals are copies and the holder shift below leaves the
			// stored scan points untouched.
			Vector scanP1 = this.scanP1;
			Vector scanP2 = this.scanP2;
			Vector scanP3 = this.scanP3;

			if (holderName == "Scan2x3")
			{
				scanP1.Y += 12320; scanP2.Y += 12320; scanP3.Y += 12320;
				scanP1.X -= 390; scanP2.X -= 390; scanP3.X -= 390;
			}

			AddCalibration(cali, "Prescan", presP1, presP2, presP3);
			AddCalibration(cali, "Scan", scanP1, scanP2, scanP3);

			this.PreviewCalibration.SetCaliPoints(holderName, cali);
			return cali;
		}

		/// <summary>
		/// Builds a four-slot array with p1 in slots 0 and 1, then p2 and p3. Dictionary.Add throws
		/// on a repeated key, so each name may be added only once per dictionary.
		/// </summary>
		private void AddCalibration(Dictionary<string, Vector[]> cali, string name, Vector p1, Vector p2, Vector p3)
		{
			Vector[] cali1 = new Vector[4];

			cali1[0] = p1;
			cali1[1] = p1;
			cali1[2] = p2;
			cali1[3] = p3;

			cali.Add(name, cali1);
		}

		#endregion

		#region IXPersistable

		/// <summary>
		/// Missing tray/slide attributes become 0, missing Have flags become false, and missing
		/// rotation, direction and circle values keep their current values. Numbered child elements
		/// are read from index 0 up to 15 and reading stops at the first absent or empty one;
		/// entries already in the list beyond that point stay as they are.
		/// </summary>
		public void LoadFromXml(IXStorage st)
		{
			GeomSlide = new Tuple<int, int>(st.GetAttributeValue("GeomTray", 0), st.GetAttributeValue("GeomSlide", 0));
			ColorSlide = new Tuple<int, int>(st.GetAttributeValue("ColorTray", 0), st.GetAttributeValue("ColorSlide", 0));
			Rotation = st.GetAttributeValue("Rotation", Rotation);
			SlideRotation = st.GetAttributeValue("SlideRotation", SlideRotation);
			DirX = st.GetAttributeValue("DirX", DirX);
			DirY = st.GetAttributeValue("DirY", DirY);
			CircleCenterX = st.GetAttributeValue("CircleCenterX", CircleCenterX);
			CircleCenterY = st.GetAttributeValue("CircleCenterY", CircleCenterY);
			HaveGeomSlide = st.GetAttributeValue("HaveGeomSlide", false);
			HavePrepared = st.GetAttributeValue("HavePrepared", false);
			HaveDraftScaling = st.GetAttributeValue("HaveDraftScaling", false);
			HaveCircleCenter = st.GetAttributeValue("HaveCircleCenter", false);
			HaveOrigin = st.GetAttributeValue("HaveOrigin", false);
			HaveRotation = st.GetAttributeValue("HaveRotation", false);
			HaveScaling = st.GetAttributeValue("HaveScaling", false);
			HaveColorAdjusted = st.GetAttributeValue("HaveColorAdjusted", false);
			MtbParfocalString = st.GetAttributeValue("MtbParfocalString", String.Empty);

			for (int i = 0; i < 16; ++i)
			{
				var el = st.GetElement(ObjConf + i);
				if (el == null || el.IsEmpty)
					break;

				// Grows the list until index i exists; new entries start with a null objective,
				// which this[i].LoadFromXml then replaces.
				while (Count <= i)
					Add(new SlideScannerOpticalData(null));

				this[i].LoadFromXml(el);
			}
		}

		/// <summary>
		/// Writes one child element per entry, named by ObjConf plus the index. LoadFromXml reads
		/// back at most 16 of them.
		/// </summary>
		public void SaveToXml(IXStorage st)
		{
			st.SetAttributeValue("Rotation", Rotation);
			st.SetAttributeValue("SlideRotation", SlideRotation);
			st.SetAttributeValue("DirX", DirX);
			st.SetAttributeValue("DirY", DirY);
			st.SetAttributeValue("GeomTray", GeomSlide.Item1);
			st.SetAttributeValue("GeomSlide", GeomSlide.Item2);
			st.SetAttributeValue("ColorTray", ColorSlide.Item1);
			st.SetAttributeValue("ColorSlide", ColorSlide.Item2);
			st.SetAttributeValue("HaveGeomSlide", HaveGeomSlide);
			st.SetAttributeValue("HavePrepared", HavePrepared);
			st.SetAttributeValue("HaveDraftScaling", HaveDraftScaling);
			st.SetAttributeValue("HaveOrigin", HaveOrigin);
			st.SetAttributeValue("HaveScaling", HaveScaling);
			st.SetAttributeValue("HaveColorAdjusted", HaveColorAdjusted);
			st.SetAttributeValue("HaveRotation", HaveRotation);
			st.SetAttributeValue("HaveCircleCenter", HaveCircleCenter);
			st.SetAttributeValue("HaveCircleCenter", HaveCircleCenter);
			st.SetAttributeValue("CircleCenterX", CircleCenterX);
			st.SetAttributeValue("CircleCenterY", CircleCenterY);
			st.SetAttributeValue("MtbParfocalString", MtbParfocalString);

			for (int i = 0; i < Count; i++)
			{
				var el = st.AddElement(ObjConf + i);
				this[i].SaveToXml(el);
			}
		}

		#endregion

		/// <summary>
		/// Commas become dots first, so "12,5" parses as 12.5 under the invariant culture. The
		/// pipe-separated fields are taken three at a time (focus, X, Y) for positions 0, 1, 2… and
		/// the triple of a position with no entry is skipped. Example: "0|0|0|12,5|3|-4" gives
		/// position 0 focus 0 and centre (0,0), and position 1 focus 12.5 and centre (3,-4). A null
		/// argument throws at Replace.
		/// </summary>
		public void ParseMtbParfocalString(string mtb)
		{
			mtb = mtb.Replace(',', '.');
			String[] data = mtb.Split('|');
			int i = 0;
			for (int pos = 0; i < data.Length; ++pos)
			{
				var ob = Find(e => e.Objective.Position == pos);
				if (ob == null)
				{
					i += 3;
					continue;
				}

				double focus = double.Parse(data[i], CultureInfo.InvariantCulture);
				double x = double.Parse(data[i + 1], CultureInfo.InvariantCulture);
				double y = double.Parse(data[i + 2], CultureInfo.InvariantCulture);

				ob.FocusPosition = focus;
				ob.CenterX = x;
				ob.CenterY = y;

				i += 3;
			}
		}

		/// <summary>
		/// The reference is the first entry with magnification 40, or else the last entry, so an
		/// empty list throws here. Writes positions + 2 triples for positions 0 to positions + 1,
		/// e.g. positions 1 gives three triples (nine fields). The reference itself comes out as
		/// 0|0|0.
		/// </summary>
		internal void UpdateMtbParfocalString(int positions)
		{
			MtbParfocalString = String.Empty;

			var obj40 = Find(e => e.Magnification == 40);

			if (obj40 == null)
			{
				obj40 = this[Count - 1];
			}

			var sb = new StringBuilder();
			for (int i = 0; i < positions + 2; ++i)
			{
				// A separator goes before every triple except the first, which keeps the field
				// count a multiple of three for ParseMtbParfocalString.
				if (i >= 1)
					sb.Append('|');

				var ob = Find(e => e.Objective.Position == i);
				if (ob != null)
				{
					// All three values are offsets from the reference entry, not absolute stage
					// values.
					double focus = ob.FocusPosition - obj40.FocusPosition;
					double x = ob.CenterX - obj40.CenterX;
					double y = ob.CenterY - obj40.CenterY;

					// Only for 2.5x entries: an objective changer is connected and the item at
					// this position is looked up; when its Uid matches the given string, 50 is
					// added to the focus offset.
					if (ob.Magnification == 2.5)
					{
						var changer = new ObjectiveChanger();
						changer.ConnectComplete();
						var ce = changer.GetChangerItemByPosition(i);
						string name = ce.Uid;
						if (name == "Objective.420120-9900-000")
						{
							focus += 50;
						}
					}

					// Invariant culture writes '.' as the decimal mark, matching the parser's
					// invariant parsing.
					sb.Append(focus.ToString(CultureInfo.InvariantCulture));
					sb.Append('|');
					sb.Append(x.ToString(CultureInfo.InvariantCulture));
					sb.Append('|');
					sb.Append(y.ToString(CultureInfo.InvariantCulture));
				}
				else
				{
					// A position with no entry still takes a triple, so the positions of later
					// entries in the string stay aligned.
					sb.Append("0|0|0");
				}

			}
			MtbParfocalString = sb.ToString();
		}

		#region INotifyProperyChanged
		/// <summary>
		/// Does nothing when nobody has subscribed.
		/// </summary>
		protected void OnPropertyChanged(string name)
		{
			if (PropertyChanged != null)
			{
				PropertyChangedEventArgs args = new PropertyChangedEventArgs(name);
				PropertyChanged(this, args);
			}
		}

		public event PropertyChangedEventHandler PropertyChanged;
		#endregion

		#region Private Stuff

		/// <summary>
		/// Prefix for the numbered child elements, e.g. "ObjectiveConfiguration_0" for the first
		/// entry.
		/// </summary>
		private readonly string ObjConf = "ObjectiveConfiguration_";
		private int dirX;
		private int dirY;
		private double rotation;
		private double slideRotation;
		private Vector scanP1;
		private Vector scanP2;
		private Vector scanP3;
		private Vector previewP1;
		private Vector previewP2;
		private Vector previewP3;
		private double previewExposure;

		#endregion
	}


	/// <summary>
	/// One scaling record: X/Y scale factors, the calibration origin CalX0/CalY0, and draft
	/// exposure and intensity. The default constructor sets scale 1, exposure and intensity 2, and
	/// origin 0.
	/// </summary>
	public class SlideScannerScalingData : INotifyPropertyChanged, IXPersistable
	{
		private double calX0;
		private double calY0;
		private double scaleX;
		private double scaleY;
		private double draftExposure;
		private double draftIntensity;

		public SlideScannerScalingData()
		{
			ScaleX = 1.0;
			ScaleY = 1.0;
			DraftExposure = 2.0;
			DraftIntensity = 2.0;
			CalX0 = 0;
			CalY0 = 0;
		}

		/// <summary>
		/// Copies straight into the backing fields, so no change notifications are raised. A null
		/// argument throws.
		/// </summary>
		public SlideScannerScalingData(SlideScannerScalingData other)
		{
			scaleX = other.ScaleX;
			scaleY = other.ScaleY;
			draftExposure = other.draftExposure;
			draftIntensity = other.draftIntensity;
			calX0 = other.CalX0;
			calY0 = other.CalY0;
		}

		public double CalX0
		{
			get { return calX0; }
			internal set
			{
				if (calX0 != value)
				{
					calX0 = value;
					OnPropertyChanged("CalX0");
				}
			}
		}

		public double CalY0
		{
			get { return calY0; }
			internal set
			{
				if (calY0 != value)
				{
					calY0 = value;
					OnPropertyChanged("CalY0");
				}
			}
		}

		public double ScaleX
		{
			get { return scaleX; }
			set
			{
				if (scaleX != value)
				{
					scaleX = value;
					OnPropertyChanged("ScaleX");
				}
			}
		}

		public double ScaleY
		{
			get { return scaleY; }
			set
			{
				if (scaleY != value)
				{
					scaleY = value;
					OnPropertyChanged("ScaleY");
				}
			}
		}

		public double DraftExposure
		{
			get { return draftExposure; }
			set
			{
				if (draftExposure != value)
				{
					draftExposure = value;
					OnPropertyChanged("DraftExposure");
				}
			}
		}

		public double DraftIntensity
		{
			get { return draftIntensity; }
			internal set
			{
				if (draftIntensity != value)
				{
					draftIntensity = value;
					OnPropertyChanged("DraftIntensity");
				}
			}
		}

		/// <summary>
		/// Maps (x, y) to absolute stage coordinates from the origin, the axis signs and the sine
		/// of the array's rotation; no cosine term is used. Example: rotation 0, DirX = DirY = 1,
		/// origin (100, 200), x 10, y 5 gives absX 90 and absY 195.
		/// </summary>
		internal void CalcScaledPosition(SlideScannerOpticalArray opar, double x, double y, out double absX, out double absY)
		{
			var rot = opar.Rotation;
			var yangl = y * Math.Sin(rot) * opar.DirX;
			var xangl = x * Math.Sin(rot) * opar.DirY;
			absX = CalX0 - x * opar.DirX - yangl * opar.DirX;
			absY = CalY0 - y * opar.DirY + xangl * opar.DirY;

		}

		protected void OnPropertyChanged(string name)
		{
			if (PropertyChanged != null)
			{
				PropertyChangedEventArgs args = new PropertyChangedEventArgs(name);
				PropertyChanged(this, args);
			}
		}

		#region IXPersistable

		/// <summary>
		/// Each attribute falls back to the current value, so a missing attribute keeps the
		/// constructor default or an earlier load.
		/// </summary>
		public void LoadFromXml(IXStorage st)
		{
			ScaleX = st.GetAttributeValue("ScaleX", ScaleX);
			ScaleY = st.GetAttributeValue("ScaleY", ScaleY);
			CalX0 = st.GetAttributeValue("CalX0", CalX0);
			CalY0 = st.GetAttributeValue("CalY0", CalY0);
			DraftExposure = st.GetAttributeValue("DraftExposure", DraftExposure);
			DraftIntensity = st.GetAttributeValue("DraftIntensity", DraftIntensity);
		}

		public void SaveToXml(IXStorage st)
		{
			st.SetAttributeValue("ScaleX", ScaleX);
			st.SetAttributeValue("ScaleY", ScaleY);
			st.SetAttributeValue("CalX0", CalX0);
			st.SetAttributeValue("CalY0", CalY0);
			st.SetAttributeValue("DraftExposure", DraftExposure);
			st.SetAttributeValue("DraftIntensity", DraftIntensity);
		}
		#endregion

		#region INotifyPropertyChanged Members

		public event PropertyChangedEventHandler PropertyChanged;

		#endregion
	}

	/// <summary>
	/// One objective's calibration. DraftScaling and Scaling start null; LoadFromXml creates them
	/// only when their child elements exist. Until then DraftScaleX/Y, ScaleX/Y and SaveToXml
	/// throw, and Name and ObjectivePosition throw while Objective is null.
	/// </summary>
	public class SlideScannerOpticalData : IXPersistable
	{
		private const string ObjectiveElement = "Objective";
		private const string DraftScalingElement = "DraftScaling";
		private const string ScalingElement = "Scaling";
		private const string FocusPositionAttribute = "FocusPosition";
		private const string CircleXAttribute = "CircleCenterX";
		private const string CircleYAttribute = "CircleCenterY";
		private const string CenterXAttribute = "CenterX";
		private const string CenterYAttribute = "CenterY";
		private const string ExposureTimeAttribute = "ExposureTime";
		private const string LightAttribute = "Intensity";
		private const string LightAdjustedAttribute = "IsLightAdjusted";
		private const string FocusAdjustedAttribute = "IsFocusAdjusted";
		private const string DraftScalingAdjustedAttribute = "IsDraftScalingAdjusted";
		private const string XYAdjustedAttribute = "IsXYAdjusted";

		public SlideScannerOpticalData(ObjectiveConfiguration objective)
		{
			Objective = objective;
		}

		public double CircleCenterX { get; set; }

		public double CircleCenterY { get; set; }

		public double CenterX { get; set; }

		public double CenterY { get; set; }

		public double DraftScaleX
		{
			get { return DraftScaling.ScaleX; }
			set { DraftScaling.ScaleX = value; }
		}

		public double DraftScaleY
		{
			get { return DraftScaling.ScaleY; }
			set { DraftScaling.ScaleY = value; }
		}

		public SlideScannerScalingData DraftScaling { get; internal set; }

		public double ExposureTime { get; set; }

		public double FocusPosition { get; set; }

		public double Intensity { get; set; }

		public bool IsDraftScalingAdjusted { get; set; }

		public bool IsFocusAdjusted { get; set; }

		public bool IsLightAdjusted { get; set; }

		public bool IsXYAdjusted { get; set; }

		/// <summary>
		/// Returns 0 for a null objective, so the array's search for magnification 40 tolerates
		/// entries that have not been loaded yet.
		/// </summary>
		public double Magnification
		{
			get
			{
				if (Objective != null)
					return Objective.Magnification;
				return 0;
			}
		}

		public string Name
		{
			get { return Objective.Name; }
		}

		public ObjectiveConfiguration Objective { get; internal set; }

		public int ObjectivePosition
		{
			get { return Objective.Position; }
		}

		public double ScaleX
		{
			get { return Scaling.ScaleX; }
			set { Scaling.ScaleX = value; }
		}

		public double ScaleY
		{
			get { return Scaling.ScaleY; }
			set { Scaling.ScaleY = value; }
		}

		public SlideScannerScalingData Scaling { get; internal set; }

		#region IXPersistable

		/// <summary>
		/// Always replaces Objective with a fresh configuration, loaded from the child element when
		/// one is present. Existing scaling records are reused and loaded in place; new ones are
		/// created only when their element is present.
		/// </summary>
		public void LoadFromXml(IXStorage st)
		{
			// internal
			var objConf = st.GetElement(ObjectiveElement);
			ObjectiveConfiguration objective = new ObjectiveConfiguration();
			if (objConf != null)
			{
				objective.LoadFromXml(objConf);
			}
			Objective = objective;


			var scalingConf = st.GetElement(DraftScalingElement);
			if (scalingConf != null)
			{
				DraftScaling = DraftScaling ?? new SlideScannerScalingData();
				DraftScaling.LoadFromXml(scalingConf);
			}
			var scale2conf = st.GetElement(ScalingElement);
			if (scale2conf != null)
			{
				Scaling = Scaling ?? new SlideScannerScalingData();
				Scaling.LoadFromXml(scale2conf);
			}

			// document
			FocusPosition = st.GetAttributeValue(FocusPositionAttribute, FocusPosition);
			// CenterX/Y take the CenterX/Y attributes when present, else the CircleCenterX/Y
			// attributes, else the current CircleCenterX/Y property values.
			CenterX = st.GetAttributeValue(CircleXAttribute, CircleCenterX);
			CenterY = st.GetAttributeValue(CircleYAttribute, CircleCenterY);
			CenterX = st.GetAttributeValue(CenterXAttribute, CenterX);
			CenterY = st.GetAttributeValue(CenterYAttribute, CenterY);
			ExposureTime = st.GetAttributeValue(ExposureTimeAttribute, ExposureTime);
			Intensity = st.GetAttributeValue(LightAttribute, Intensity);
			IsLightAdjusted = st.GetAttributeValue(LightAdjustedAttribute, IsLightAdjusted);
			IsFocusAdjusted = st.GetAttributeValue(FocusAdjustedAttribute, IsFocusAdjusted);
			IsDraftScalingAdjusted = st.GetAttributeValue(DraftScalingAdjustedAttribute, IsDraftScalingAdjusted);
			IsXYAdjusted = st.GetAttributeValue(XYAdjustedAttribute, IsXYAdjusted);
		}

		/// <summary>
		/// Needs Objective, DraftScaling and Scaling to be set. CircleCenterX/Y are not written.
		/// </summary>
		public void SaveToXml(IXStorage st)
		{
			var objEl = st.AddElement(ObjectiveElement);
			Objective.SaveToXml(objEl);

			var minEl = st.AddElement(DraftScalingElement);
			DraftScaling.SaveToXml(minEl);

			var maxEl = st.AddElement(ScalingElement);
			Scaling.SaveToXml(maxEl);

			st.SetAttributeValue(FocusPositionAttribute, FocusPosition);
			st.SetAttributeValue(CenterXAttribute, CenterX);
			st.SetAttributeValue(CenterYAttribute, CenterY);
			st.SetAttributeValue(ExposureTimeAttribute, ExposureTime);
			st.SetAttributeValue(LightAttribute, Intensity);
			st.SetAttributeValue(LightAdjustedAttribute, IsLightAdjusted);
			st.SetAttributeValue(FocusAdjustedAttribute, IsFocusAdjusted);
			st.SetAttributeValue(DraftScalingAdjustedAttribute, IsDraftScalingAdjusted);
			st.SetAttributeValue(XYAdjustedAttribute, IsXYAdjusted);
		}

		#endregion

		/// <summary>
		/// Returns null when there is no Scaling, a scale is NaN, or there is no active scaling.
		/// Otherwise it builds a calibrated scaling record from the active one, with the
		/// objective's unique name. The devices argument is not read.
		/// </summary>
		internal Scaling CreateScalingDocument(SlideScannerWizardDevices devices)
		{
			if (Scaling == null || Double.IsNaN(ScaleX) || Double.IsNaN(ScaleY))
			{
				return null;
			}

			if (ScalingManager.Instance.ActiveScaling == null)
			{
				return null;
			}

			string objName = Objective.Name;


			Scaling scaling = ScalingManager.Instance.ActiveScaling.Clone();
			scaling.Objective = objName;
			scaling.Type = ScalingType.Calibrated;
			if (scaling.Objective != null)
			{
				scaling.Objective = Objective.UniqueName;
				scaling.ObjectiveName = Name;
			}


			// Both axes get the mean of the two scales divided by 1e6, e.g. ScaleX 0.65 and ScaleY
			// 0.67 give 6.6e-7 for X and Y.
			double uX = ScaleX / 1e6;
			double uY = ScaleY / 1e6;
			double avg = (uX + uY) / 2d;

			scaling[ImageDimension.X].Value = avg;
			scaling[ImageDimension.Y].Value = avg;

			// Stamped in UTC.
			scaling.CreationDateTime = DateTime.UtcNow;

			return scaling;
		}
	}
}
