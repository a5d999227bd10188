/*
 * Stores analysis results as a binary attachment on an image document, keyed by a prefix and
 * subset bounds, and reads them back through a cache kept on the document itself. The two setters
 * build the bytes in a memory stream, replace whatever attachments the key already has, and bump
 * the document's measurement-data count. The public getter reuses the cached result only while
 * that count, the analysis setting's count and the bounds key all still match the values recorded
 * at its last load. The reset methods remove the stored result from one document, or open, reset,
 * save and close every matching file in a folder. Relation arguments persist as eight-byte id
 * pairs, and the relation collection writes its items inside a chunk with a 64-byte size header.
 */
namespace Zenlelio.Micro.Analyzing
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Threading;

    using Zenlelio.Micro.Analyzing.Regions;
    using System.Linq;

    using CyriTix;
    using Zenlelio.Micro.Processing;
    using Zenlelio.Micro.Utilities;
    using Zenlelio.Micro.Data;
    using System.Windows;
    using Zenlelio.Micro.Analyzing.InteractiveMeasurement;

    /// <summary>
    /// This type persists an Analyzer2dResult. It also maintains the cache.
    /// </summary>
    public class Analyzer2dPersister
    {
        /// <summary>
        /// Replaces the stored result for prefix and bounds with anares. It returns without change
        /// when anares is null or the document's setting is not an ImageAnalysisSetting, because
        /// Write needs that setting.
        /// </summary>
        public static void SetAnalyzer2dResult(ImageDocument imageDocument, string prefix, SubsetBounds bounds, Analyzer2dResult anares)
        {
            if (anares == null)
                return;
            ImageAnalysisSetting ias = imageDocument.ImageAnalysisSetting as ImageAnalysisSetting;
            if (ias == null)
                return;
            try
            {
                BinaryData bd = new BinaryData();
                using (MemoryStream ms = new MemoryStream())
                {
                    BinaryWriter writer = new BinaryWriter(ms);
                    anares.Write(writer, ias);
                    // Rewinding is needed so SetData reads the stream from the start, not from the
                    // end where writing left it.
                    ms.Seek(0, SeekOrigin.Begin);
                    bd.SetData(ms);
                }
                // Clearing every non-null attachment for this key before adding keeps one
                // attachment per key, so the reader, which takes the first, gets this one.
                imageDocument.ResetAttachments(prefix, bounds, delegate(BinaryData o) { return o != null; });
                imageDocument.SetAttachment(prefix, bounds, bd);
                // The count no longer matches ModificationCountMeasurementDataLast, so the next
                // GetAnalyzer2dResult call reloads from the attachment instead of returning the
                // cached result.
                imageDocument.ModificationCountMeasurementData++;
            }
            catch
            {
                // On any failure while writing or attaching, the key's attachments are cleared so
                // no partial result remains. The exception is swallowed and the count is left
                // unchanged.
                imageDocument.ResetAttachments(prefix, bounds, delegate(BinaryData o) { return o != null; });
            }
        }

        /// <summary>
        /// Follows the same flow as SetAnalyzer2dResult, with the bytes coming from WriteTest. For
        /// any other mode the stream stays empty, and an empty attachment still replaces the old
        /// ones.
        /// </summary>
        public static void SetAnalyzer2dResultTest(ImageDocument imageDocument, string prefix, SubsetBounds bounds, int mode)
        {
            ImageAnalysisSetting ias = imageDocument.ImageAnalysisSetting as ImageAnalysisSetting;
            if (ias == null)
                return;
            try
            {
                BinaryData bd = new BinaryData();
                using (MemoryStream ms = new MemoryStream())
                {
                    BinaryWriter writer = new BinaryWriter(ms);
                    WriteTest(writer, ias, mode);
                    ms.Seek(0, SeekOrigin.Begin);
                    bd.SetData(ms);
                }
                imageDocument.ResetAttachments(prefix, bounds, delegate(BinaryData o) { return o != null; });
                imageDocument.SetAttachment(prefix, bounds, bd);
                imageDocument.ModificationCountMeasurementData++;
            }
            catch
            {
                imageDocument.ResetAttachments(prefix, bounds, delegate(BinaryData o) { return o != null; });
            }
        }

        private static void WriteTest(BinaryWriter writer, ImageAnalysisSetting ias, int mode)
        {
            // Any mode other than this exact constant writes nothing.
            if (mode != 135797531)
                return;
            Point rectSubsetV = new Point(0, 0);
            Point rectSubsetL = new Point(0, 0);
            // The sections go in a fixed order: header, relation collection, instance collection,
            // grouped regions, then the end marker.
            Analyzer2dResult.WriteHeader(writer, rectSubsetV, rectSubsetL);

            AnalysisRelationCollection arc = new AnalysisRelationCollection();
            // Every argument below is added to arc[0], so this call must leave at least one
            // relation in arc.
            Analyzer2dResult.AddDefaultAnalysisRelation(arc);

            Region2dInstanceItemCollection ric = new Region2dInstanceItemCollection();//all regions
            Regions2dItemCollection ris = new Regions2dItemCollection();//regions with all instances of same type are grouped together

            // id_offsec holds the next free id and is shared by both passes, so every parent and
            // cell gets a distinct id starting at 1.
            int id_offsec = 1;
            int cellsize = 30;
            int fix_IntervalTissue = 10;
            // Each pass makes one parent region and a grid of cells: pass 0 uses classes 3 and 4,
            // pass 1 uses classes 1 and 2.
            for (int i = 0; i < 2; i++)
            {
                byte classWS = 1;
                byte classID = 2;
                switch (i)
                {
                    case 0:
                        classWS = 3;
                        classID = 4;
                        break;
                    case 1:
                        classWS = 1;
                        classID = 2;
                        break;
                }
                // Post-increment gives the parent the current id, and the cells start one higher.
                // In the first pass the parent gets 1 and the first cell gets 2.
                int id_outsec = id_offsec++;
                // define an argument from analysis eg. Tissue Detection and add it to its root node
                AnalysisRelationArgument arg1 = new AnalysisRelationArgument(0, id_outsec);
                arc[0].Arguments.Add(arg1);
                Region2dInstanceItem ri1 = new Region2dInstanceItem(id_outsec, classWS);
                ric[id_outsec] = ri1;

                // Cells start at fix_IntervalTissue and step by 30 while below 300. Pass 0 uses
                // 10, 40, …, 280, which is 10 values per axis and 100 cells (ids 2–101). Pass 1
                // uses 25, 55, …, 295, also 100 cells (parent 102, cells 103–202).
                for (int fix_y = fix_IntervalTissue; fix_y < (300); fix_y += cellsize)
                {
                    for (int fix_x = fix_IntervalTissue; fix_x < (300); fix_x += cellsize)
                    {
                        //add analysis node to watershed
                        AnalysisRelationArgument arg2 = new AnalysisRelationArgument(id_outsec, id_offsec);
                        // Links this cell under its parent, just as arg1 linked the parent under
                        // 0.
                        arc[0].Arguments.Add(arg2);
                        //add region data
                        Regions.Region2d region = new Regions.Region2d();
                        // The outer region is a 10x10 square with its top-left corner at the grid
                        // point.
                        region.SetRectangle(fix_x, fix_y, 10, 10);
                        region.Class = classID;
                        region.ID = id_offsec;

                        int x, y, width, height;
                        // The outer square's bounding box is copied into the instance item below.
                        region.GetBoundingRectangle(out x, out y, out width, out height);
                        // The region returned by Add gets a 4x4 square inset by 3 on each side
                        // (3+4+3 = 10), so it sits centred in the cell.
                        Regions.Region2d region2 = region.Add();
                        region2.SetRectangle(fix_x + 3, fix_y + 3, 4, 4);
                        region2.Class = classID;
                        region2.ID = 0;

                        Region2dInstanceItem ri2 = new Region2dInstanceItem(id_offsec, classID);
                        // The group for this class collects all its regions. RegionID is taken
                        // from the group's count before the add, so it equals the index the new
                        // region receives: the first cell of a class gets 0, the second 1.
                        Regions2dItem riss = ris[classID];
                        ri2.RegionID = riss.Count;//ID is the index of Regions2dItem
                        ri2.Left = x;
                        ri2.Top = y;
                        ri2.Width = width;
                        ri2.Height = height;
                        Region2dItem ri = new Region2dItem(region);
                        riss.Add(ri);
                        // The instance is stored under the same id used as the cell's relation
                        // target, tying the relation tree to the instance items.
                        ric[id_offsec] = ri2;
                        id_offsec += 1;
                    }
                }
                // Raising the start by 15, half the 30-pixel step, puts the second grid's cells
                // between those of the first (25 instead of 10).
                fix_IntervalTissue += 15;
            }
            arc.Write(writer);
            ric.Write(writer);
            ris.Write(writer);

            Analyzer2dResult.WriteEndOfData(writer);
        }

        /// <summary>
        /// Returns the cached imageDocument.Analyzer2dResult only when the bounds key, the
        /// measurement-data count and the setting's count all equal the values stored at the last
        /// load. Otherwise it reloads from the "ImageAnalysis:1" attachment and records the new
        /// values. A null result, meaning no attachment, is cached the same way.
        /// </summary>
        public static Analyzer2dResult GetAnalyzer2dResult(ImageDocument imageDocument, SubsetBounds bounds)
        {
            if (imageDocument == null)
                return null;

            // The bounds stand in the comparison with LastSubsetBoundKey only through this key.
            string newLastSubsetBoundKey = bounds.GetKey(false);

            ImageAnalysisSetting ias = imageDocument.ImageAnalysisSetting as ImageAnalysisSetting;
            if (ias == null)
                return null;
            bool majorSameImageAnalysisSetting = ias.ModificationCount == imageDocument.ModificationCountImageAnalysisSettingLast;
            bool majorSameMearurementData = imageDocument.ModificationCountMeasurementDataLast == imageDocument.ModificationCountMeasurementData;
            bool majorSameBounds = imageDocument.LastSubsetBoundKey == newLastSubsetBoundKey;
            if (majorSameBounds)
            {
                if (majorSameMearurementData)
                {
                    if (majorSameImageAnalysisSetting)
                    {
                        // All is same
                        return imageDocument.Analyzer2dResult as Analyzer2dResult;
                    }
                }
            }

            Analyzer2dResult anares = GetAnalyzer2dResult(imageDocument, "ImageAnalysis:1", bounds);
            // All four fields are updated together after loading, so the next call's three
            // comparisons succeed until one of the inputs changes.
            imageDocument.Analyzer2dResult = anares;
            imageDocument.ModificationCountMeasurementDataLast = imageDocument.ModificationCountMeasurementData;
            imageDocument.ModificationCountImageAnalysisSettingLast = ias.ModificationCount;
            imageDocument.LastSubsetBoundKey = newLastSubsetBoundKey;

            return anares;
        }

        /// <summary>
        /// Queries "ImageAnalysis:1" attachments with no bounds or filter. It returns true at the
        /// first attachment found by name in the collection, and false when the collection is
        /// empty.
        /// </summary>
        public static bool HasAnalyzer2dResult(ImageDocument imageDocument)
        {
            if (imageDocument == null)
                return false;

            BinaryDataCollection attachmentCollection = imageDocument.GetAttachments("ImageAnalysis:1", null, null);
            foreach (BinaryData attachment in attachmentCollection)
            {
                if(attachmentCollection.Find(attachment.Name) != null)
                    return true;
            }
            return false; 
        }

        /// <summary>
        /// Does nothing when no attachment exists. Otherwise it removes the attachments, the cached
        /// result's tables, the cached result itself and the metadata appliance entry for the
        /// prefix.
        /// </summary>
        public static void ResetAnalyzer2dResult(ImageDocument imageDocument)
        {
            if (imageDocument == null)
                return;

            if (!HasAnalyzer2dResult(imageDocument))
                return;

            imageDocument.ResetAttachments("ImageAnalysis:1", null, null);

            Analyzer2dResult anares = imageDocument.Analyzer2dResult as Analyzer2dResult;
            if (anares != null)
            {
                if (anares.TableDocumentCollection != null)
                {
                    anares.TableDocumentCollection.Clear();
                }
                imageDocument.Analyzer2dResult = null;
            }
            imageDocument.Metadata.Appliances.Remove("ImageAnalysis:1");

            imageDocument.MeasurementDataValid = false;
            // Bumping the count forces GetAnalyzer2dResult to reload, and that reload now finds no
            // attachment. SetModified lets a following save persist the removal.
            imageDocument.ModificationCountMeasurementData++;
            imageDocument.SetModified();
        }

        /// <summary>
        /// Processes each file in the folder one at a time. Each is opened, left until its pyramid
        /// completes, reset and saved only if it had a result, and always closed.
        /// </summary>
        public static void ResetAnalyzer2dResult(string imageFolderPath)
        {
            if (!Directory.Exists(imageFolderPath))
                return;

            string filter;
            filter = "*" + ".czi";
            
            // Only files directly in the folder that match the extension filter are visited;
            // subfolders are not searched.
            IEnumerable<string> files = Directory.EnumerateFiles(imageFolderPath, filter, SearchOption.TopDirectoryOnly);

            foreach (string file in files)
            {
                ImageDocument imageDocument = new ImageDocument();
                if (imageDocument == null)
                {
                    continue;
                }
                if (!imageDocument.CanOpen(file))
                    continue;
                // The event is set by PyramidImageCompleted, and attachments are only touched
                // after it fires for the opened file.
                ManualResetEvent finishedEvent = new ManualResetEvent(false);
                finishedEvent.Reset();
                PyramidCallback cb = new PyramidCallback((sender, e) => finishedEvent.Set());
                try
                {
                    using (PyramidHandler phandler = new PyramidHandler(new MultipleResolutionRecursivePyramid()))
                    {
                        phandler.PyramidImageCompleted += cb.Invoke;
                        phandler.AttachTo(imageDocument);
                        imageDocument.Open(file);
                        // The wait runs in 10 ms slices with the WPF dispatcher pumped by DoEvents
                        // between them, so work queued to this thread can run while it waits.
                        while (!finishedEvent.WaitOne(10))
                        {
                            Zenlelio.Micro.Utilities.DispatcherHelper.DoEvents();
                        }
                        finishedEvent.Dispose();
                        finishedEvent = null;
                        // The handler is detached before the pyramid handler is disposed at the end of
                        // the using block.
                        phandler.PyramidImageCompleted -= cb.Invoke;
                    }
                    if (HasAnalyzer2dResult(imageDocument))
                    {
                        ResetAnalyzer2dResult(imageDocument);
                        // The file is saved only when a result was actually removed; other files
                        // are closed unchanged.
                        imageDocument.Save();
                    }
                }
                catch (System.Exception)
                {
                    throw;
                }
                finally
                {
                    if (finishedEvent != null)
                        finishedEvent.Dispose();
                    // The document is closed whether or not open, reset or save threw. An exception
                    // still propagates and ends the loop over the remaining files.
                    imageDocument.Close();
                }
            }
        }

        /// <summary>
        /// Loads the first attachment for prefix and bounds into a new Analyzer2dResult using the
        /// document's setting. It returns null when no attachment exists.
        /// </summary>
        private static Analyzer2dResult GetAnalyzer2dResult(ImageDocument imageDocument, string prefix, SubsetBounds bounds)
        {
            if (imageDocument == null)
                return null;

            Analyzer2dResult anares = new Analyzer2dResult();
            if (anares == null)
                return null;

            BinaryDataCollection bindataCollection = imageDocument.GetAttachments(prefix, bounds, null);
            if (bindataCollection == null || bindataCollection.Count <= 0)
                return null;

            // Only the first attachment is read; the setters keep at most one per key.
            BinaryData bdata = bindataCollection.FirstOrDefault();
            if (bdata == null)
                return null;

            byte[] bytes = bdata.GetBytes();
            MemoryStream ms = new MemoryStream(bytes);
            if (ms == null)
                return null;

            BinaryReader reader = new BinaryReader(ms);
            if (reader == null)
                return null;

            ImageAnalysisSetting ias = imageDocument.ImageAnalysisSetting as ImageAnalysisSetting;
            anares.Read(reader, ias);
            // Each region group read back is given the document's setting, linking the regions to
            // it after loading.
            if (anares.RegionsCollection != null)
            {
                foreach (Zenlelio.Micro.Analyzing.Regions.Regions2d ri in anares.RegionsCollection)
                {
                    ri.ImageAnalysisSetting = ias;
                }
            }

            return anares;
        }
    }

    /// <summary>
    /// A directed link from ID1 to ID2. WriteTest uses 0 → parent for a parent and parent → cell
    /// for each cell. It persists as two Int32 values in that order.
    /// </summary>
    [DebuggerDisplay("{GetDebugText()}")]
    internal class AnalysisRelationArgument
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int id1;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int id2;

        // Constructor in.
        public AnalysisRelationArgument()
        {
        }

        // Constructor in.
        public AnalysisRelationArgument(int id1, int id2)
        {
            this.ID1 = id1;
            this.ID2 = id2;
        }

        public int ID1
        {
            get
            {
                return id1;
            }
            set
            {
                this.id1 = value;
            }
        }

        public int ID2
        {
            get
            {
                return id2;
            }
            set
            {
                this.id2 = value;
            }
        }

        /// <summary>
        /// Two Int32 values, so 8 bytes, matching what Write emits.
        /// </summary>
        public static int GetByteCount()
        {
            return sizeof(int) + sizeof(int);
        }

        // Method in.
        public void Write(BinaryWriter writer)
        {
            writer.Write(this.ID1);
            writer.Write(this.ID2);
        }

        // Method in.
        public void Read(BinaryReader reader)
        {
            // The fields are read in the same order Write emits them.
            this.ID1 = reader.ReadInt32();
            this.ID2 = reader.ReadInt32();
        }

        // Method in.
        private string GetDebugText()
        {
            string debugText = string.Format("AnalysisRelationArgument: {0} --> {1}",
                                             this.ID1, this.ID2);
            return debugText;
        }
    }

    /// <summary>
    /// Write emits an Int32 count followed by each argument, and Read consumes that count and then
    /// that many arguments.
    /// </summary>
    [DebuggerDisplay("{GetDebugText()}")]
    internal class AnalysisRelationArgumentCollection : List<AnalysisRelationArgument>
    {
        // Constructor in.
        public AnalysisRelationArgumentCollection()
        {
        }

        // Method in.
        public Int64 GetByteCount()
        {
            // Counts only the item bytes, not the leading four-byte count; three arguments give
            // 24. Int64 keeps the product from overflowing for large lists.
            Int64 byteCount = ((Int64)this.Count) * ((Int64)AnalysisRelationArgument.GetByteCount());
            return byteCount;
        }

        // Method in.
        public void Write(BinaryWriter writer)
        {
            int numRelationArguments = this.Count;
            writer.Write(numRelationArguments);

            foreach (AnalysisRelationArgument argument in this)
            {
                argument.Write(writer);
            }
        }

        // Method in.
        public void Read(BinaryReader reader)
        {
            int numRelationArguments = reader.ReadInt32();
            for (int i = 0; i < numRelationArguments; i++)
            {
                AnalysisRelationArgument argument  = new AnalysisRelationArgument();
                argument.Read(reader);
                this.Add(argument);
            }
        }

        // Method in.
        private string GetDebugText()
        {
            string debugText = string.Format("Region2dInstanceItemCollection: Count = {0}",
                                             this.Count);
            return debugText;
        }


    }

    /// <summary>
    /// Writes its relations as one chunk: a prefix, a 64-byte block whose first four bytes hold the
    /// chunk size, then the items.
    /// </summary>
    internal class AnalysisRelationCollection : List<AnalysisRelation>
    {
        /// <summary>
        /// The size block is always 64 bytes, and only its first four are written; the rest stay
        /// zero.
        /// </summary>
        private const Int32 FixedSize = 64;
        private const Int32 IndexCount = 0;

        // Constructor in.
        public AnalysisRelationCollection()
        {
        }

        // Method in.
        public void Write(BinaryWriter writer)
        {
            AnalysisRelationCollection.Write(writer, this);
        }

        // Method in.
        internal static void Write(BinaryWriter writer, AnalysisRelationCollection analysisRelationCollection)
        {
            long prefixPosition = PersistanceHelper.WriteChunkPrefix(writer, Analyzer2dChunkType.AnalysisRelationCollection);

            var byteCount = AnalysisRelation.GetByteCount();
            // The stored size is 64 plus the bytes of all relations; three relations of b bytes
            // each give 64 + 3b. It is narrowed to Int32 when written.
            var chunkByteCount = FixedSize + (long)byteCount * analysisRelationCollection.Count;
            byte[] chunkByteCountBytes = new byte[FixedSize];
            using (BinaryWriter chunkByteCountBinaryWriter = new BinaryWriter(new MemoryStream(chunkByteCountBytes)))
            {
                // The writer targets the fixed 64-byte array, so the size lands in bytes 0–3 and
                // the array is written whole.
                chunkByteCountBinaryWriter.Seek(0, SeekOrigin.Begin);
                chunkByteCountBinaryWriter.Write((Int32)chunkByteCount);
            }
            writer.Write(chunkByteCountBytes);
            
            foreach (AnalysisRelation analysisRelation in analysisRelationCollection)
            {
                analysisRelation.Write(writer);
            }

            // Called last, after every item is written, with the position returned by
            // WriteChunkPrefix.
            PersistanceHelper.WriteByteCountOfPrefix(writer, prefixPosition);
        }

        // Method in.
        public void Read(BinaryReader reader)
        {
            // Reading mirrors Write: the prefix, then the 64-byte size block, then the items.
            PersistanceHelper.ReadChunkPrefix(reader);

            byte[] readBytes = new byte[FixedSize];
            reader.Read(readBytes, 0, FixedSize);
            var chunkByteCount = BitConverter.ToInt32(readBytes, 0);
            chunkByteCount -= FixedSize;
            var byteCount = AnalysisRelation.GetByteCount();
            // The relation count is derived rather than stored: 64 is subtracted and the rest
            // divided by the record size, so 64 + 3b gives 3. This requires every relation to
            // occupy exactly GetByteCount bytes.
            var numAnalysisRelations = chunkByteCount / byteCount;
            for (int i = 0; i < numAnalysisRelations; i++)
            {
                AnalysisRelation analysisRelation = new AnalysisRelation();
                analysisRelation.Read(reader);
                this.Add(analysisRelation);
            }
        }
    }
}
