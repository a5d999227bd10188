/*
 * Writes measurement rows to CSV files, one per region class that has features. The constructor
 * chooses the separator, creates the folder, opens or appends each file and writes two header
 * lines to new or replaced files, keeping the open writers by region class ID. Write then appends
 * one line per instance through FeatureWriterFile.SaveCSV, choosing which instances by mode. Close
 * must be called afterwards to flush and release the files.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Zenlelio.Micro.Analyzing.Apl;
using Zenlelio.Micro.Analyzing.Regions;
using Zenlelio.Micro.Analyzing.Measurement;
using Zenlelio.Micro.Document;
using CyriTix;
using Zenlelio.Micro.Data;
using Zenlelio.Micro.Data.Views;
using System.Globalization;
using Zenlelio.Micro.Core;
using Zenlelio.Micro.Analyzing.Graphics;

namespace Zenlelio.Micro.Analyzing.Processing
{
    class AnalyzerResultWriterFile : AnalyzerResultWriterBase
    {
        #region fields
        /// <summary>
        /// Keyed by region class ID; a class without features has no entry, so looking it up with
        /// the indexer throws KeyNotFoundException.
        /// </summary>
        private Dictionary<int, StreamWriter> streamWriters;
        private Dictionary<int, FileStream> fileStreams;
        /// <summary>
        /// Maps a class name to its full CSV path; the first class with a given name keeps the
        /// entry.
        /// </summary>
        private Dictionary<string, string> fileNames;
        /// <summary>
        /// Field separator for both header lines and data rows, chosen once in Initialize.
        /// </summary>
        string csvSeparator;
        #endregion

        #region constructors
        public AnalyzerResultWriterFile(ImageAnalysisSetting ias, ImageDocument imageDocument, string folderPath, string fileBaseName, bool appendData)
        {
            Initialize(ias, imageDocument, folderPath, fileBaseName, appendData);
        }
        #endregion

        #region properties
        private Dictionary<int, StreamWriter> StreamWriters => streamWriters;

        private Dictionary<int, FileStream> FileStreams => fileStreams;

        #endregion

        #region methods
        /// <summary>
        /// Writers are closed before their file streams so buffered text is flushed first; the
        /// entries stay in the dictionaries after closing.
        /// </summary>
        public override void Close()
        {
            if (StreamWriters != null)
            {
                foreach (StreamWriter sw in StreamWriters.Values)
                {
                    if (sw != null)
                        sw.Close();
               }
            }
            if (FileStreams != null)
            {
                foreach (FileStream fs in FileStreams.Values)
                {
                    if (fs != null)
                        fs.Close();
                }
            }

        }

        /// <summary>
        /// mode 1 writes instances as found, without post-measuring; mode 2 post-measures and
        /// writes only the listed instances; any other value post-measures and writes the whole
        /// tree from the root.
        /// </summary>
        public override void Write(Analyzer2dData analyzerData, Region2dInstanceCollection ric, Regions2dCollection regscoll, int mode)
        {

            if (StreamWriters == null)
                return;

            // write regions data
            ImageAnalysisSetting ias = analyzerData.ImageAnalysisSetting;
            Measure2d measure = analyzerData.Measure;

            // postmeasure of all regions (including complex features)
            switch (mode)
            {
                // Each listed instance is written together with all its parts, parts first.
                case 1: // instances found (no hierarchy)
                {
                    foreach (Region2dInstance ri in ric)
                    {
                        WriteHierarchyFile(ri);
                    }
                    break;
                }
                // Only the listed instances are written; their parts are not visited.
                case 2: // valid instances (no hierarchy)
                {
                    measure.PostMeasureHierarchy(ric);
                    foreach (Region2dInstance ri in ric)
                    {
                        if (ri == null || ri.FeatureVector == null)
                            continue;
                        int rcid = ri.RegionClass.ID;
                        FeatureVector fv = ri.FeatureVector;
                        StreamWriter sw = StreamWriters[rcid];
                        FeatureWriterFile.SaveCSV(sw, fv, csvSeparator);

                    }
                    break;
                }
                default: // valid instances with hierarchy calculation
                {
                    measure.PostMeasureHierarchy(ric);

                    Region2dInstance ri = ric.MakeRootInstance(ias.Root);
                    WriteHierarchyFile(ri);
                    break;
                }
            }

        }
        /// <summary>
        /// Visits parts before the instance itself, so lines are written in post-order. An instance
        /// without a feature vector adds no line, but its parts are still written.
        /// </summary>
        private void WriteHierarchyFile(Region2dInstance ri)
        {
            if (ri == null)
                return;
            for (int i = 0, c = ri.Parts.Count; i < c; i++)
            {
                WriteHierarchyFile(ri.Parts[i]);
            }
            if (ri.FeatureVector == null)
                return;

            int rcid = ri.RegionClass.ID;
            FeatureVector fd = ri.FeatureVector;

            StreamWriter sw = StreamWriters[rcid];
            FeatureWriterFile.SaveCSV(sw, fd, csvSeparator);
        }
        #endregion

        #region private methods
        /// <summary>
        /// Construct out file streams
        /// Write headers
        /// </summary>
        private void Initialize(ImageAnalysisSetting ias, ImageDocument imageDocument, string folderPath, string fileBaseName, bool appendData)
        {

            CultureInfo customCulture = System.Globalization.CultureInfo.CurrentCulture;
            // The image's scaling and intensity units decide the units shown in the header.
            Scaling scaling = imageDocument.GetScaling();
            IntensityUnits iunit = new IntensityUnits(imageDocument);
            // The separator follows the current culture's list separator. When that equals the
            // decimal separator it becomes ";", so a decimal such as 1,5 is not split into two
            // fields.
            csvSeparator = customCulture.TextInfo.ListSeparator;
            if (csvSeparator.Equals(customCulture.NumberFormat.NumberDecimalSeparator))
                csvSeparator = ";";

            fileNames = new Dictionary<string, string>();
            streamWriters = new Dictionary<int, StreamWriter>();
            fileStreams = new Dictionary<int, FileStream>();

            IList<RegionClass> list = ias.GetRegionClassList(true, false);
            // A missing folder is created together with any missing parent folders; a failure is
            // rethrown to the caller.
            if (!Directory.Exists(folderPath))
            {
                try
                {
                    Directory.CreateDirectory(folderPath);
                }
                catch (Exception ex)
                {
                    throw;
                }
            }

            foreach (RegionClass rc in list)
            {
                bool append = appendData;
                // Classes with no features get no file and no writer.
                bool createOut = rc.Features.Features.Count != 0;

                if (createOut)
                {
                    // open file stream
                    string stfilename = ImageAnalysisSettingHelper.AppendRegionClassName(fileBaseName, rc.Name);
                    // The file name is the base name with the class name appended, placed in the
                    // folder and given the .csv extension, which replaces any extension the result
                    // already had.
                    string sfilename = Path.Combine(folderPath, stfilename);
                    sfilename = Path.ChangeExtension(sfilename, ".csv");
                    if (!fileNames.ContainsKey(rc.Name))
                    {
                        fileNames[rc.Name] = sfilename;
                    }
                    try
                    {
                        // Create replaces an existing file; only an existing file with appendData
                        // set is opened for Append. A missing file is always created, and append
                        // is cleared so that it still gets headers.
                        FileMode fm = FileMode.Create;
                        if (File.Exists(sfilename))
                        {
                            if (append)
                                fm = FileMode.Append;
                        }
                        else
                        {
                            append = false;
                        }
                        FileStream fs = File.Open(sfilename, fm);
                        if (fs != null)
                        {
                            FileStreams[rc.ID] = fs;
                            StreamWriter sw = new StreamWriter(fs, Encoding.UTF8);
                            if (sw != null)
                            {
                                StreamWriters[rc.ID] = sw;

                                // Header lines are written only to new or replaced files, so
                                // appended data continues under the existing headers.
                                if (!append)
                                {
                                    // write first line with internal and displayed feature names

                                    string hdr1 = string.Empty; // internal name line
                                    // Descriptors come from the class's feature header with the
                                    // image scaling and units; their order sets the column order
                                    // of both header lines.
                                    FeatureDescriptorCollection fds = Measure2d.GetFeatureDescriptorsFromHeaderString(rc.Features, scaling, iunit, false);
                                    for (int i = 0; i < fds.Count; i++)
                                    {
                                        string stype = string.Empty;
                                        // A type tag marks integer, real or date columns; other
                                        // types get no tag.
                                        if (fds[i].ReturnType == typeof(int))
                                        {
                                            stype = "!!I";
                                        }
                                        else if (fds[i].ReturnType == typeof(double))
                                        {
                                            stype = "!!R";
                                        }
                                        else if (fds[i].ReturnType == typeof(DateTime))
                                        {
                                            stype = "!!D";
                                        }

                                        string f1 = fds[i].Name;
                                        string f2 = fds[i].NameLocalized;

                                        // Removing "::", "!!", "," and "." from both names keeps
                                        // the "::" and "!!" markers unambiguous. For example, an
                                        // int column named Mean.Gray and shown as Mean Gray
                                        // becomes "MeanGray::Mean Gray!!I".
                                        f1 = f1.Replace("::", string.Empty);
                                        f1 = f1.Replace("!!", string.Empty);
                                        f1 = f1.Replace(",", string.Empty);
                                        f1 = f1.Replace(".", string.Empty);

                                        f2 = f2.Replace("::", string.Empty);
                                        f2 = f2.Replace("!!", string.Empty);
                                        f2 = f2.Replace(",", string.Empty);
                                        f2 = f2.Replace(".", string.Empty);

                                        string ff = f1 + "::" + f2 + stype;

                                        if (i > 0)
                                            hdr1 += csvSeparator;
                                        hdr1 += ff;
                                    }
                                    sw.WriteLine(hdr1);
                                    // write unit line
                                    hdr1 = string.Empty;
                                    // The second line holds each column's unit, in the same order.
                                    for (int i = 0; i < fds.Count; i++)
                                    {
                                        if (i > 0)
                                            hdr1 += csvSeparator;
                                        hdr1 += (fds[i].Unit);
                                    }
                                    sw.WriteLine(hdr1);
                                }

                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Close();
                        throw;
                    }
                }

            }
        }
        #endregion

    }
}
