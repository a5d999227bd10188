/*
 * Maps overview-camera coordinates onto scan-camera coordinates using calibration points kept per
 * tray type. Each tray type name holds two arrays of four points, one under "Prescan" and one
 * under "Scan". GetTransformationMatrix builds an affine matrix from the second to fourth point of
 * each array. The constructor fills the table from the local calibration file, or from the
 * template folder when that file is absent, and SaveCalibrationData writes it back to the local
 * location.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Windows;
using System.Windows.Media;
using Zenlelio.Micro.Devices;

namespace Zenlelio.Micro.Acquisition
{

    [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "int", Justification = "Because of the int name attacks are checked prior to usage")]
    public class PrescanCalibrationData :  IXPersistable, IEquatable<PrescanCalibrationData>
    {
        public const string PrescanElementName = "Prescan";
        public const string ScanElementName = "Scan";
        public const string DirectoryName = "PrescanCameraCalibration";
        public const string FileName = "PrescanCameraCalibration.xml";
        /// <summary>
        /// The outer key is the tray type name, matched against SlideScannerTrayTypes.ToString().
        /// The inner key is PrescanElementName or ScanElementName. Each array holds the points
        /// Zero, M1, M2 and M3 in that order.
        /// </summary>
        private Dictionary<string, Dictionary<string, Vector[]>> dictCaliPoints = new Dictionary<string, Dictionary<string, Vector[]>>();
        private static readonly Zenlelio.Micro.Diagnostics.ILog2 log = Zenlelio.Micro.Diagnostics.Log4NetWrapper.GetLogger(typeof(ScanManager));

        /// <summary>
        /// Standard constructor to to load persisted calibration data
        /// </summary>
        public PrescanCalibrationData()
        {
            try
            {
                // The local directory is created up front, whether or not the file then comes from
                // the template folder.
                string directory = Path.Combine(ApplicationEnvironment.Instance.GetFolderPath(SpecialFolder.LocalAppData), DirectoryName);

                if (!Directory.Exists(directory))
                {
                    Directory.CreateDirectory(directory);
                }

                string fileFullName = Path.Combine(directory, FileName);

                if (!File.Exists(fileFullName))
                {
                    directory = Path.Combine(ApplicationEnvironment.Instance.GetFolderPath(SpecialFolder.Program), ScanProfileCollection.TemplateSubFolder);
                    fileFullName = Path.Combine(directory, FileName);
                }

                if (File.Exists(fileFullName))
                {
                    this.LoadFromXmlFile(fileFullName);
                    log.DebugFormat("PrescanCalibrationData(): PrescanCalibrationData loaded successfully.");
                }
            }
            catch (Exception ex)
            {
                // A failure here is only logged. The instance stays usable, and tray types without
                // points fall back to the identity transform.
                log.ErrorFormat("PrescanCalibrationData(): Could not load PrescanCalibrationData: Exception: {0}", ex);
            }
        }

        /// <summary>
        /// Sets the calibration points for a specific type.
        /// </summary>
        /// <param name="name">something like OneByOne</param>
        /// <param name="calli">a Dictionary with four 2x2 spots</param>
        public void SetCaliPoints(string name, Dictionary<string, Vector[]> calli)
        {
            // The caller's dictionary is stored by reference, not copied, so later changes to it
            // show up here. It needs Prescan and Scan arrays of at least four points, both for the
            // transform and for saving.
            if (this.dictCaliPoints.ContainsKey(name))
            {
                this.dictCaliPoints[name] = calli;
            }
            else
            {
                this.dictCaliPoints.Add(name, calli);
            }
        }

        public void SaveCalibrationData()
        {
            string directory = Path.Combine(ApplicationEnvironment.Instance.GetFolderPath(SpecialFolder.LocalAppData), DirectoryName);
            string fileFullName = Path.Combine(directory, FileName);
            this.SaveToXmlFile(DirectoryName, fileFullName);
        }
        /// <summary>
        /// Gets the Matrix which maps the coordinatess from the Prescancamera TO the Line Scanner Camera 
        /// </summary>
        public Matrix GetTransformationMatrix(SlideScannerTrayTypes type)
        {
            // An unknown tray type yields the identity matrix, so coordinates pass through
            // unchanged.
            if (!this.dictCaliPoints.ContainsKey(type.ToString()))
            {
                Matrix m = new Matrix();
                m.SetIdentity();
                return m;
            }

            Dictionary<string, Vector[]> calPoints = this.dictCaliPoints[type.ToString()];
            Vector[] PrescanPoints = calPoints[PrescanElementName];
            Vector[] ScanPoints = calPoints[ScanElementName];

            /* Transform it into the LineScanner Camera*/
            System.Drawing.Drawing2D.Matrix transformVectorsPrescanToCamera = new System.Drawing.Drawing2D.Matrix();
            // The prescan vectors from M1 to M2 and from M1 to M3 form the rows of m1. In
            // System.Drawing's row-vector convention, m1 maps the unit axes onto that prescan
            // basis, and m2 does the same for the scan points. The Zero point is not used.
            Vector delta = PrescanPoints[2] - PrescanPoints[1];
            Vector delta2 = PrescanPoints[3] - PrescanPoints[1];
            System.Drawing.Drawing2D.Matrix m1 = new System.Drawing.Drawing2D.Matrix((float)delta.X, (float)delta.Y, (float)delta2.X,(float)delta2.Y,0,0);
            delta = ScanPoints[2] - ScanPoints[1];
            delta2 = ScanPoints[3] - ScanPoints[1];
            System.Drawing.Drawing2D.Matrix m2 = new System.Drawing.Drawing2D.Matrix((float)delta.X, (float)delta.Y, (float)delta2.X, (float)delta2.Y, 0, 0);

            // Multiply prepends by default, so the result is the inverse of m1 times m2. A prescan
            // vector is first expressed in the prescan basis and then rebuilt from the scan basis
            // vectors.
            m1.Invert();
            transformVectorsPrescanToCamera = m2.Clone();
            transformVectorsPrescanToCamera.Multiply(m1);
            m1 = new System.Drawing.Drawing2D.Matrix(1, 0, 0, 1, (float)-(PrescanPoints[1].X), (float)(-PrescanPoints[1].Y));
            m2 = new System.Drawing.Drawing2D.Matrix(1, 0, 0, 1, (float)ScanPoints[1].X, (float)ScanPoints[1].Y);
            // The translations wrap the linear part L: prescan M1 is subtracted first and scan M1
            // is added last, giving p' = (p - P1) L + S1. This sends prescan M1, M2 and M3 onto
            // scan M1, M2 and M3. Example: prescan (0,0), (10,0), (0,10) and scan (100,100),
            // (120,100), (100,120) give a factor of 2, so prescan (5,5) maps to (110,110).
            transformVectorsPrescanToCamera.Multiply(m1);
            m2.Multiply(transformVectorsPrescanToCamera);
            transformVectorsPrescanToCamera = m2.Clone();
            // Elements come in the order M11, M12, M21, M22, OffsetX, OffsetY, the same order the
            // WPF Matrix constructor takes. The values pass through float on the way.
            float[] el = transformVectorsPrescanToCamera.Elements;
            return new Matrix(el[0], el[1], el[2], el[3], el[4], el[5]);
        }
        #region IPersistable Members

        void IXPersistable.LoadFromXml(IXStorage st)
        {
            // Loading replaces the whole table, so tray types held in memory but absent from the
            // storage are dropped.
            this.dictCaliPoints = new Dictionary<string, Dictionary<string, Vector[]>>();
            foreach (IXStorage fT in st.GetElements("FrameType"))
            {
                // A FrameType without a Name is stored as "unknown". A second FrameType with the
                // same name makes Dictionary.Add throw.
                string name = fT.GetAttributeValue("Name", "unknown");
                Dictionary<string, Vector[]> calPoints = new Dictionary<string, Vector[]>();
                // Points are taken in document order, whatever their Name attribute says. The
                // array holds four, so a fifth Point throws IndexOutOfRangeException, and fewer
                // points leave zero vectors. A missing X or Y reads as -1.
                Vector[] points = new Vector[4];
                // try to load a prescan frame
                IXStorage preFR = fT.GetElement(PrescanElementName);
                int i = 0;
                foreach (IXStorage p in preFR.GetElements("Point"))
                {
                    double x = p.GetElementValue("X", -1.0);
                    double y = p.GetElementValue("Y", -1.0);
                    points[i++] = new Vector(x, y);
                }
                calPoints.Add(PrescanElementName, points);
                
                Vector[] scanpoints = new Vector[4];
                // try to load a scan frame
                IXStorage pscanFR = fT.GetElement(ScanElementName);
                i = 0;
                foreach (IXStorage p in pscanFR.GetElements("Point"))
                {
                    double x = p.GetElementValue("X", -1.0);
                    double y = p.GetElementValue("Y", -1.0);
                    scanpoints[i++] = new Vector(x, y);
                }
                calPoints.Add(ScanElementName, scanpoints);
                this.dictCaliPoints.Add(name, calPoints);
            }
        }

        void IXPersistable.SaveToXml(IXStorage st)
        {
            // These lists run in parallel. Prescan points get the unit label "PixelCoordinaten"
            // and Scan points get "StageCoordinaten", and the label is written on the first point
            // only.
            List<string> elements = new List<string>(){PrescanElementName,ScanElementName};
            List<string> units = new List<string>() { "PixelCoordinaten", "StageCoordinaten" };
            List<string> points = new List<string>() { "Zero", "M1", "M2", "M3" };
            foreach (string s in this.dictCaliPoints.Keys)
            {
                Dictionary<string, Vector[]> FT = this.dictCaliPoints[s];

                IXStorage frT = st.AddElement("FrameType");
                frT.SetAttributeValue("Name", s);
                for (int k = 0; k < 2; k++)
                {
                    IXStorage preFR = frT.AddElement(elements[k]);
                    Vector[] pix = FT[elements[k]];
                    // Exactly four points are written per array, named Zero, M1, M2 and M3, with X
                    // and Y as child values, which is the layout LoadFromXml reads back.
                    for (int i = 0; i < 4; i++)
                    {
                        // first point in a coordinate system = 0
                        IXStorage point = preFR.AddElement("Point");
                        point.SetAttributeValue("Name", points[i]);
                        if (i == 0)
                        {
                            point.SetAttributeValue("Unit", units[k]);
                        }
                        point.AddElementValue("X", pix[i].X);
                        point.AddElementValue("Y", pix[i].Y);
                    }
                }
            }
        }

        #endregion IPersistable Members



        #region IEquatable<PrescanCalibrationData> Members

        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "Validation was done manually")]
        public bool Equals(PrescanCalibrationData other)
        {
            // The comparison walks this instance's keys: each tray type and point array must also
            // exist in other, with equal length and equal vectors at each index.
            if (this.dictCaliPoints.Count != other.dictCaliPoints.Count)
            {
                return false;
            }
            foreach (string key in this.dictCaliPoints.Keys)
            {
                if (!other.dictCaliPoints.ContainsKey(key))
                {
                    return false;
                }

                Dictionary<string, Vector[]> subDict = this.dictCaliPoints[key];
                Dictionary<string, Vector[]> otherSubDict = other.dictCaliPoints[key];
                if (subDict.Count != otherSubDict.Count)
                {
                    return false;
                }

                foreach (string subkey in subDict.Keys)
                {
                    if (!otherSubDict.ContainsKey(subkey))
                    {
                        return false;
                    }

                    Vector[] vect = subDict[subkey];
                    Vector[] otherVect = otherSubDict[subkey];
                    if (vect.Length != otherVect.Length)
                    {
                        return false;
                    }
                    for (int i = 0; i < vect.Length; i++)
                    {
                        if (!vect[i].Equals(otherVect[i]))
                        {
                            return false;
                        }
                    }
                }
            }

            return true;
        }

        #endregion IEquatable<PrescanCalibrationData> Members
    }
}
