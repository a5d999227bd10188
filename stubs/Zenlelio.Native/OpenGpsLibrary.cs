// Stand-in for the openGPS ISO 5436-2 library that COpenGpsExporter (029) loads: it writes a surface as an X3P file (a zip
// archive of main.xml with records 1 to 4, the heights in bindata/data.bin or listed in main.xml, and md5checksum.hex).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Xml;

namespace Zenlelio.Native
{
    /// <summary>
    /// Each handle that CreateMatrix returns is a pointer-sized block from AllocHGlobal, used only
    /// as the key of a shared dictionary of Matrix records; the setters look the record up under a
    /// lock and fill in its fields. Heights start as NaN and are stored row by row at index v *
    /// SizeX + u. Write takes the record out and frees the handle before anything else, so the
    /// handle is gone even when writing then fails, and any later call with it throws
    /// KeyNotFoundException. It then serialises the heights (floats or doubles for
    /// bindata/data.bin), builds main.xml from the record and zips both with an MD5 line for
    /// main.xml. Only the file and zip writing is caught and turned into CannotWrite; an exception
    /// raised while building main.xml reaches the caller.
    /// </summary>
    internal static unsafe class OpenGpsLibrary
    {
        internal const int OK = 0, CannotWrite = 1;

        private static readonly Dictionary<IntPtr, Matrix> matrices = new Dictionary<IntPtr, Matrix>();

        private sealed class Matrix
        {
            public string FileName;
            public int SizeX, SizeY;
            public bool Binary, DoubleData;
            public double[] Increment = new double[3], Offset = { double.NaN, double.NaN, double.NaN };
            public double[] Points;
            public string Date, CalibrationDate, Creator, Manufacturer, Model, Serial, Version, ProbingSystemType, ProbingSystemId, Comment;
        }

        /// <summary>
        /// Loads the library: the handle that the exporter keeps while it is loaded.
        /// </summary>
        internal static HINSTANCE__* Load()
        {
            return (HINSTANCE__*)Marshal.AllocHGlobal(IntPtr.Size);
        }

        /// <summary>
        /// Starts a surface of sizeX by sizeY heights (all missing until SetPoint); binary puts them in bindata/data.bin,
        /// doubleData stores them as doubles instead of floats.
        /// </summary>
        internal static void* CreateMatrix(string fileName, int sizeX, int sizeY, bool binary, bool doubleData)
        {
            Matrix matrix = new Matrix { FileName = fileName, SizeX = sizeX, SizeY = sizeY, Binary = binary, DoubleData = doubleData };
            matrix.Points = new double[(long)sizeX * sizeY];
            for (long i = 0; i < matrix.Points.Length; i++)
                matrix.Points[i] = double.NaN;
            IntPtr handle = Marshal.AllocHGlobal(IntPtr.Size);
            lock (matrices)
                matrices.Add(handle, matrix);
            return (void*)handle;
        }

        private static Matrix Get(void* handle)
        {
            lock (matrices)
                return matrices[(IntPtr)handle];
        }

        /// <summary>
        /// Axis 0 is x, 1 y, 2 z; a NaN offset is left out of the file.
        /// </summary>
        internal static void SetAxis(void* handle, int axis, double increment, double offset)
        {
            Matrix matrix = Get(handle);
            matrix.Increment[axis] = increment;
            matrix.Offset[axis] = offset;
        }

        internal static void SetDate(void* handle, int year, int month, int day, int hour, int minute, int second)
        {
            Get(handle).Date = FormatDate(year, month, day, hour, minute, second);
        }

        internal static void SetCalibrationDate(void* handle, int year, int month, int day, int hour, int minute, int second)
        {
            Get(handle).CalibrationDate = FormatDate(year, month, day, hour, minute, second);
        }

        private static string FormatDate(int year, int month, int day, int hour, int minute, int second)
        {
            return new DateTime(year, month, day, hour, minute, second).ToString("yyyy-MM-dd'T'HH:mm:ss", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The texts of record 2; probingSystemType is Contacting, NonContacting or Software.
        /// </summary>
        internal static void SetRecord2(void* handle, string creator, string manufacturer, string model, string serial, string version, string probingSystemType, string probingSystemId, string comment)
        {
            Matrix matrix = Get(handle);
            matrix.Creator = creator;
            matrix.Manufacturer = manufacturer;
            matrix.Model = model;
            matrix.Serial = serial;
            matrix.Version = version;
            matrix.ProbingSystemType = probingSystemType;
            matrix.ProbingSystemId = probingSystemId;
            matrix.Comment = comment;
        }

        /// <summary>
        /// The height at column u, row v; NaN marks a missing point.
        /// </summary>
        internal static void SetPoint(void* handle, int u, int v, double z)
        {
            Matrix matrix = Get(handle);
            matrix.Points[(long)v * matrix.SizeX + u] = z;
        }

        /// <summary>
        /// Writes the file (an existing one is replaced) and frees the handle. Returns CannotWrite when the file can't be
        /// written.
        /// </summary>
        internal static int Write(void* handle)
        {
            Matrix matrix;
            lock (matrices)
            {
                matrix = matrices[(IntPtr)handle];
                matrices.Remove((IntPtr)handle);
            }
            Marshal.FreeHGlobal((IntPtr)handle);

            byte[] data = null;
            if (matrix.Binary)
            {
                using (MemoryStream stream = new MemoryStream())
                using (BinaryWriter writer = new BinaryWriter(stream))
                {
                    foreach (double z in matrix.Points)
                    {
                        if (matrix.DoubleData)
                            writer.Write(z);
                        else
                            writer.Write((float)z);
                    }
                    writer.Flush();
                    data = stream.ToArray();
                }
            }
            byte[] mainXml = MainXml(matrix, data);
            try
            {
                using (FileStream file = new FileStream(matrix.FileName, FileMode.Create, FileAccess.Write))
                using (ZipArchive zip = new ZipArchive(file, ZipArchiveMode.Create))
                {
                    Add(zip, "main.xml", mainXml);
                    if (data != null)
                        Add(zip, "bindata/data.bin", data);
                    Add(zip, "md5checksum.hex", Encoding.ASCII.GetBytes(Md5(mainXml) + " *main.xml\n"));
                }
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is ArgumentException || ex is NotSupportedException)
            {
                return CannotWrite;
            }
            return OK;
        }

        private static void Add(ZipArchive zip, string name, byte[] content)
        {
            using (Stream entry = zip.CreateEntry(name).Open())
                entry.Write(content, 0, content.Length);
        }

        private static string Md5(byte[] content)
        {
            using (MD5 md5 = MD5.Create())
                return BitConverter.ToString(md5.ComputeHash(content)).Replace("-", string.Empty).ToLowerInvariant();
        }

        private static string Number(double value)
        {
            return value.ToString("R", CultureInfo.InvariantCulture);
        }

        private static byte[] MainXml(Matrix matrix, byte[] data)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                using (XmlWriter xml = XmlWriter.Create(stream, new XmlWriterSettings { Indent = true, Encoding = new UTF8Encoding(false) }))
                {
                    xml.WriteStartElement("p", "ISO5436_2", "http://www.opengps.eu/2008/ISO5436_2");
                    xml.WriteStartElement("Record1");
                    xml.WriteElementString("Revision", "ISO5436 - 2000");
                    xml.WriteElementString("FeatureType", "SUR");
                    xml.WriteStartElement("Axes");
                    string[] names = { "CX", "CY", "CZ" };
                    for (int axis = 0; axis < 3; axis++)
                    {
                        xml.WriteStartElement(names[axis]);
                        xml.WriteElementString("AxisType", axis < 2 ? "I" : "A");
                        xml.WriteElementString("DataType", axis < 2 || matrix.DoubleData ? "D" : "F");
                        xml.WriteElementString("Increment", Number(matrix.Increment[axis]));
                        if (!double.IsNaN(matrix.Offset[axis]))
                            xml.WriteElementString("Offset", Number(matrix.Offset[axis]));
                        xml.WriteEndElement();
                    }
                    xml.WriteEndElement();
                    xml.WriteEndElement();

                    xml.WriteStartElement("Record2");
                    xml.WriteElementString("Date", matrix.Date);
                    if (matrix.Creator != null)
                        xml.WriteElementString("Creator", matrix.Creator);
                    xml.WriteStartElement("Instrument");
                    xml.WriteElementString("Manufacturer", matrix.Manufacturer ?? string.Empty);
                    xml.WriteElementString("Model", matrix.Model ?? string.Empty);
                    xml.WriteElementString("Serial", matrix.Serial ?? string.Empty);
                    xml.WriteElementString("Version", matrix.Version ?? string.Empty);
                    xml.WriteEndElement();
                    xml.WriteElementString("CalibrationDate", matrix.CalibrationDate);
                    xml.WriteStartElement("ProbingSystem");
                    xml.WriteElementString("Type", matrix.ProbingSystemType);
                    xml.WriteElementString("Identification", matrix.ProbingSystemId ?? string.Empty);
                    xml.WriteEndElement();
                    if (matrix.Comment != null)
                        xml.WriteElementString("Comment", matrix.Comment);
                    xml.WriteEndElement();

                    xml.WriteStartElement("Record3");
                    xml.WriteStartElement("MatrixDimension");
                    xml.WriteElementString("SizeX", matrix.SizeX.ToString(CultureInfo.InvariantCulture));
                    xml.WriteElementString("SizeY", matrix.SizeY.ToString(CultureInfo.InvariantCulture));
                    xml.WriteElementString("SizeZ", "1");
                    xml.WriteEndElement();
                    if (data != null)
                    {
                        xml.WriteStartElement("DataLink");
                        xml.WriteElementString("PointDataLink", "bindata/data.bin");
                        xml.WriteElementString("MD5ChecksumPointData", Md5(data));
                        xml.WriteEndElement();
                    }
                    else
                    {
                        // A missing point is an empty Datum.
                        xml.WriteStartElement("DataList");
                        foreach (double z in matrix.Points)
                            xml.WriteElementString("Datum", double.IsNaN(z) ? string.Empty : matrix.DoubleData ? Number(z) : ((float)z).ToString("R", CultureInfo.InvariantCulture));
                        xml.WriteEndElement();
                    }
                    xml.WriteEndElement();

                    xml.WriteStartElement("Record4");
                    xml.WriteElementString("ChecksumFile", "md5checksum.hex");
                    xml.WriteEndElement();
                    xml.WriteEndElement();
                }
                return stream.ToArray();
            }
        }
    }
}
