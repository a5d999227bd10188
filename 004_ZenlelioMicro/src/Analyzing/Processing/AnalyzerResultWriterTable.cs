/*
 * Collects measurement rows into table documents, one per region class, keyed by class ID. The
 * constructor creates the tables, sets their headers from the image scaling and intensity units,
 * and locks their event handling. Write appends rows by mode. Close unlocks each table and updates
 * its rows collection, so Close must follow the last Write.
 */
using System;
using System.Collections.Generic;
using Zenlelio.Micro.Analyzing.Apl;
using Zenlelio.Micro.Analyzing.Regions;
using Zenlelio.Micro.Analyzing.Measurement;
using Zenlelio.Micro.Document;
using CyriTix;
using Zenlelio.Micro.Data;
using Zenlelio.Micro.Data.Views;
using Zenlelio.Micro.Core;
using Zenlelio.Micro.Analyzing.Graphics;

namespace Zenlelio.Micro.Analyzing.Processing
{
    class AnalyzerResultWriterTable : AnalyzerResultWriterBase
    {

        #region fields
        /// <summary>
        /// Both dictionaries are keyed by region class ID and filled together in Initialize.
        /// </summary>
        Dictionary<int, TableDocument> tableDocuments;
        Dictionary<int, DataTableAccessView> tableAccessViews;
        #endregion

        #region constructors
        public AnalyzerResultWriterTable(ImageAnalysisSetting ias, ImageDocument imageDocument, string folderPathBase, bool appendData)
        {
            Initialize(ias, imageDocument, folderPathBase, appendData);
        }
        #endregion

        #region properties
        public Dictionary<int, TableDocument> TableDocuments => tableDocuments;

        Dictionary<int, DataTableAccessView> DataTableAccessView => tableAccessViews;

     
        #endregion
        #region methods
        /// <summary>
        /// Unlocks event handling and refreshes each table's rows collection once all rows are in.
        /// </summary>
        public override void Close()
        {
            // close tables
            foreach (TableDocument td in TableDocuments.Values)
            {
                td.TableConfigView.LockEventHandling(false);
                td.TableConfigView.UpdateRowsCollection();
            }
        }

        /// <summary>
        /// mode 1 writes instances as found, with their parts and without post-measuring; mode 2
        /// post-measures and writes only the listed instances; other values post-measure and write
        /// the whole tree from the root.
        /// </summary>
        public override void Write(Analyzer2dData analyzerData, Region2dInstanceCollection ric, Regions2dCollection regscoll, int mode)
        {
            if (TableDocuments == null)
                return;

            // write regions data
            ImageAnalysisSetting ias = analyzerData.ImageAnalysisSetting;
            Measure2d measure = analyzerData.Measure;

            // postmeasure of all regions (including complex features)
            switch (mode)
            {
                case 1: // instances found (no hierarchy)
                    {
                        foreach (Region2dInstance ri in ric)
                        {
                            WriteHierarchyFile(ri);
                        }
                        break;
                    }
                case 2: // valid instances (no hierarchy)
                    {
                        measure.PostMeasureHierarchy(ric);
                        foreach (Region2dInstance ri in ric)
                        {
                            if (ri == null || ri.FeatureVector == null)
                                continue;
                            int rcid = ri.RegionClass.ID;
                            FeatureVector fv = ri.FeatureVector;

                            var dtv = DataTableAccessView[rcid];
                            if (dtv != null)
                            {
                                dtv.AddDataRow(fv.Features);
                            }
                        }
                        break;
                    }
                default: // valid instances with hierarchy calculation
                    {
                        measure.PostMeasureHierarchy(ric);

                        // The tree is built from the setting's root class and written from its
                        // deepest parts upward.
                        Region2dInstance ri = ric.MakeRootInstance(ias.Root);
                        WriteHierarchyFile(ri);
                        break;
                    }
            }


        }
        /// <summary>
        /// Post-order walk: parts are written before the instance. An instance without a feature
        /// vector adds no row, but its parts are still visited.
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
            var dtv = DataTableAccessView[rcid];
            if (dtv != null)
            {
                dtv.AddDataRow(fd.Features);
            }

        }
        #endregion

        private void Initialize(ImageAnalysisSetting ias, ImageDocument imageDocument, string folderPathBase, bool appendData)
        {

            Scaling scaling = imageDocument.GetScaling();
            IntensityUnits iunit = new IntensityUnits(imageDocument);

            tableDocuments = new Dictionary<int, TableDocument>();
            tableAccessViews = new Dictionary<int, DataTableAccessView>();

            IList<RegionClass> list = ias.GetRegionClassList(true, false);

            foreach (RegionClass rc in list)
            {
                TableDocument td = null;
                // A repeated class ID reuses the existing table, whose header is initialized again
                // below.
                if (!TableDocuments.ContainsKey(rc.ID))
                {
                    td = new TableDocument();
                    td.ID = rc.ID;
                    td.Name = rc.Name;
                    TableDocuments[rc.ID] = td;
                }
                try
                {
                    td = TableDocuments[rc.ID];
                    if (td != null) //table document already exist
                    {
                        // The header comes from the class features, scaling and intensity units;
                        // the access view taken from the table is what Write uses to add rows.
                        Measure2d.InitializeHeader(td, rc.Features, scaling, iunit);
                        DataTableAccessView[rc.ID] = td.AccessDataView;
                    }
                }
                catch (Exception ex)
                {
                    throw;
                }
            }

            // Locked here and unlocked only in Close, after all Write calls.
            foreach (TableDocument td in TableDocuments.Values)
            {
                td.TableConfigView.LockEventHandling(true);
            }
        }
    }
}
