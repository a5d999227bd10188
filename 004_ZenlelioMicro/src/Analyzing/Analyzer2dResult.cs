/*
 * Converts an image analysis result between in-memory objects and a fixed sequence of binary
 * chunks: header, relation list, region instance items, region items, data vectors, shape
 * collections and an end marker, in the same order on both sides. Write first flattens the
 * instance tree, the per-class regions and the measurement tables into private buffers, serialises
 * those buffers, then clears them. Read fills the same buffers from the stream, rebuilds the tree,
 * regions and tables from them, and clears them again. The regionIDs map is built while flattening
 * and lists each region class's instance IDs in tree order; table rows and shapes are linked to
 * instances by their position in that list. Counts and chunk sizes are written as placeholders and
 * filled in once the real values are known.
 */
namespace Zenlelio.Micro.Analyzing
{
   using System;
   using System.Collections.Generic;
   using System.Data;
   using System.Diagnostics;
   using System.IO;
   using System.Linq;
   using System.Windows;
   using System.Windows.Media;

   using Zenlelio.Micro;
   using Zenlelio.Micro.Analyzing.Graphics;
   using Zenlelio.Micro.Analyzing.InteractiveMeasurement;
   using Zenlelio.Micro.Analyzing.Measurement;
   using Zenlelio.Micro.Analyzing.Regions;
   using Zenlelio.Micro.Data;
   using Zenlelio.Micro.Data.Views;
   using Zenlelio.Micro.Document;
   using Zenlelio.Micro.Graphics;

   /// <summary>
   /// Class for disk I/O.
   /// </summary>
   [Serializable]
   public class Analyzer2dResult : KeyedObject
   {
      #region Private Constants
      /// <summary>The fixed size of the header.</summary>
      private const int FixedSize = 256;
      /// <summary>The > header major version index.</summary> 
      private const int IndexVersionMajor = 0;
      /// <summary>The > header minor version index.</summary> 
      private const int IndexVersionMinor = 1;
      /// <summary>The > header flags index.</summary> 
      private const int IndexAnalyzer2dResultFlags = 2;
      /// <summary> 
      /// Each value in the IMAGEOFFSET chunk is a double value. The left (LE) offset is located at byte index 6B , the top (TO) offset is located at byte index 6+8 , the right (RI) offset is located at byte index 6+8*2 , the bottom (BO) offset is located at byte index 6+8*3
      /// </summary>
      private const int IndexImageOffsetX = 6;
      /// <summary>The > header image offset index.</summary> 
      private const int IndexImageOffsetY = 14;
      /// <summary>The > header images offset index.</summary> 
      private const int IndexImageOffsetWX = 22;
      /// <summary>The > header image offset index.</summary> 
      private const int IndexImageOffsetWY = 30;

      /// <summary>The shapes chunk size in bytes.</summary>
      private const int FixedSizeShapes = 64;
      /// The > SHAPESN chunk contains the total number of shapes (N>=0) following this chunk. The ids of the shapes must be unique
      private const int IndexCountShapes = 0;

      /// <summary>The header shape size in bytes.</summary>
      private const int HeaderFixedSize = 128;

      /// The > DM chunk contains the draw mode which belongs to the shape elements of the following chunks until encountering the next > DM chunk.
      /// The draw mode type is one of:
      /// SHAPESTYPE : 0 - DrawMeasure2dResult::shapes_specific,
      /// FILLCONTOURS : 1 - DrawMeasure2dResult::fill_measured_particles,
      /// OUTLINECONTOURS : 2 - DrawMeasure2dResult::draw_measured_particle_outlines
      private const int IndexDrawShapesType = 0;
      /// The > RCLS chunk contains the id of the associated region class
      private const int IndexRegionClassID = 4;
      /// The > COL chunk contains the color R value at byte index 0 of the draw color (R,G,B,A) for filled/contour rendering
      private const int IndexColor = 8;
      /// The > SC chunk value is read as an 4 byte long
      /// Position 12B-15B
      private const int IndexItemCount = 12;
      /// The > ISZ chunk notifies the size of the shape elements following this chunk
      /// Position 16B-19B
      private const int IndexItemSizeBytes = 16;

      /// <summary>
      /// A line record is a 4-byte region instance id followed by four 4-byte floats for start x,
      /// start y, end x and end y, which makes 20 bytes; the offsets below place each field within
      /// that record.
      /// </summary>
      private const int LineSizeBytes = 20;
      private const int IndexLineRegionInstanceID = 0;
      private const int IndexLineStartX = 4;
      private const int IndexLineStartY = 8;
      private const int IndexLineEndX = 12;
      private const int IndexLineEndY = 16;

      /// <summary>
      /// Position 0-3 region instance id, 4-7 rectangle left etc., float values
      /// </summary>
      private const int RectangleSize = 20;
      /// <summary>
      /// Offsets of the rectangle record fields: the instance id int at 0, then left, top, width
      /// and height as floats, each 4 bytes past the previous one, so the last field ends at byte
      /// 19 of the 20.
      /// </summary>
      private const int IndexRectangleRegionInstanceID = 0;
      private const int IndexRectangleLeft = 4;
      private const int IndexRectangleTop = 8;
      private const int IndexRectangleWidth = 12;
      private const int IndexRectangleHeight = 16;

      /// <summary>
      /// A circle record is the instance id int followed by center x, center y and radius as
      /// floats: 4 + 3 × 4 = 16 bytes.
      /// </summary>
      private const int CircleSizeBytes = 16;
      private const int IndexCircleRegionInstanceID = 0;
      private const int IndexCircleCenterX = 4;
      private const int IndexCircleCenterY = 8;
      private const int IndexCircleRadius = 12;

      /// <summary>
      /// Position 0-3 region instance id, 4-7 x, 8-11 y
      /// </summary>
      private const int PointSizeBytes = 12;
      /// <summary>
      /// The point coordinates are stored as floats, but the writer truncates them to whole numbers
      /// first, so a point written at 12.7 reads back as 12.
      /// </summary>
      private const int IndexPointRegionInstanceID = 0;
      private const int IndexPointX = 4;
      private const int IndexPointY = 8;

      /// <summary>
      /// A text record starts with this fixed 12-byte block (the instance id int and the x and y
      /// floats), and the text follows it in the stream as a length-prefixed string, so text
      /// records differ in length.
      /// </summary>
      private const int TextSizeBytes = 12;
      private const int IndexTextRegionInstanceID = 0;
      private const int IndexTextX = 4;
      private const int IndexTextY = 8;
      #endregion Private Constants

      #region Private Fields
      /// <summary>Region2dInstanceCollection</summary>
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      private Region2dInstanceCollection regionInstanceCollection;

      /// <summary>
      /// Holds one Regions2d per region class and is rebuilt by ConvertFromRead from the stored
      /// region items; Write does not serialise it directly, because regions are collected from the
      /// instance tree.
      /// </summary>
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      private Regions2dCollection regionsCollection;

      /// <summary>ellipses, rectangles, lines etc.</summary>
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      private ShapesData shapesData;

      /// <summary>
      /// Measurement tables whose ID is taken as a region class ID. Null is allowed: Write then
      /// stores no data vectors, and Read creates a new collection.
      /// </summary>
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      private TableDocumentCollection tableDocumentCollection;

      /// <summary>
      /// Buffer to write data to
      /// </summary>
      [DebuggerBrowsable(DebuggerBrowsableState.Never)] 
      private AnalysisRelationCollection analysisRelationCollection;
      /// <summary>
      /// Buffer to write data to
      /// </summary>
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      private Region2dInstanceItemCollection region2dInstanceItemCollection;
      /// <summary>
      /// Buffer to write data to
      /// </summary>
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      private Regions2dItemCollection regions2dItemCollection;
      /// <summary>
      /// Buffer to write data to
      /// </summary>
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      private DataVectorsCollectionList dataVectorsCollectionList;
      /// <summary>
      /// Buffer to write data to
      /// </summary>
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      private ShapeItemsCollectionList shapeItemsCollectionList;

      /// <summary>
      /// Buffer to write data to
      /// </summary>
      private Dictionary<int, List<int>> regionIDs;

      private Point imageOffsetW;

      private Point imageOffset;

      [Flags]
      private enum Analyzer2dResultFlags
      {
         /// <summary>
         /// ReadHeader rejects a stored header that has this bit set; WriteHeader always writes the
         /// flags as zero.
         /// </summary>
         RegionCountGreater2_31 = 1
      }

      #endregion Private Fields

      #region Constructors

      /// <summary>
      /// Nothing is set up here. The region collections and the write buffers are created on first
      /// access through their properties, while ShapesData and TableDocumentCollection stay null
      /// until they are assigned or read.
      /// </summary>
      public Analyzer2dResult()
      {

      }

      #endregion Constructors

      #region Properties

      /// <summary>
      /// Gets or sets the world coordinates of the offset of the region 2d measurement
      /// </summary>
      public Point ImageOffsetW
      {
         get { return imageOffsetW; }
         set { imageOffsetW = value; }
      }
      
      /// <summary>
      /// Gets or sets the pixel coordinates of the offset of the region2d measurement
      /// </summary>
      public Point ImageOffset
      {
         get
         {
            return imageOffset;
         }
         set
         {
            imageOffset = value;
         }
      }

      public Region2dInstanceCollection RegionInstanceCollection
      {
         get
         {
            // The collection is created on first use, so this getter never returns null;
            // ConvertFromRead clears and refills the same instance.
            if (regionInstanceCollection == null)
            {
               regionInstanceCollection = new Region2dInstanceCollection();
            }

            return regionInstanceCollection;
         }

         set
         {
            regionInstanceCollection = value;
         }
      }

      public Regions2dCollection RegionsCollection
      {
         get
         {
            // The collection is created on first use; ConvertFromRead clears it and adds one
            // Regions2d for each region class it meets.
            if (regionsCollection == null)
            {
               regionsCollection = new Regions2dCollection();
            }

            return regionsCollection;
         }

         set
         {
            regionsCollection = value;
         }
      }

      public ShapesData ShapesData
      {
         get
         {
            // Not created lazily. Null here means Write stores an empty shape list, and Read
            // always replaces the value with a new ShapesData.
            return shapesData;
         }

         set
         {
            shapesData = value;
         }
      }

      public TableDocumentCollection TableDocumentCollection
      {
         get
         {
            return tableDocumentCollection;
         }

         set
         {
            tableDocumentCollection = value;
         }
      }

      /// <summary> 
      /// Gets AnalysisRelationCollection. 
      /// </summary>  
      private AnalysisRelationCollection AnalysisRelationCollection
      {
         get
         {
            // The relation at index 0 of this collection carries every parent/child pair of the
            // instance tree, on both the write path and the read path.
            if (analysisRelationCollection == null)
            {
               analysisRelationCollection = new AnalysisRelationCollection();
            }

            return analysisRelationCollection;
         }
      }

      /// <summary>
      /// Gets Region2dInstanceItemCollection.
      /// </summary>
      private Region2dInstanceItemCollection Region2dInstanceItemCollection
      {
         get
         {
            // Keyed by region instance ID; the entry with ID 0 is the root that every top-level
            // instance names as its parent.
            if (region2dInstanceItemCollection == null)
            {
               region2dInstanceItemCollection = new Region2dInstanceItemCollection();
            }

            return region2dInstanceItemCollection;
         }
      }

      /// <summary>
      /// Gets Regions2dItemCollection.
      /// </summary>
      private Regions2dItemCollection Regions2dItemCollection
      {
         get
         {
            // Indexed first by region class ID and then by the region's position within that
            // class; that position is the RegionID stored on each instance item.
            if (regions2dItemCollection == null)
            {
               regions2dItemCollection = new Regions2dItemCollection();
            }

            return regions2dItemCollection;
         }
      }

      /// <summary>
      /// Gets DataVectorsCollectionList.
      /// </summary>
      private DataVectorsCollectionList DataVectorsCollectionList
      {
         get
         {
            // Holds the DataVectorsCollection objects that are built from the measurement tables
            // on write and turned back into tables on read.
            if (dataVectorsCollectionList == null)
            {
               dataVectorsCollectionList = new DataVectorsCollectionList();
            }

            return dataVectorsCollectionList;
         }
      }

      /// <summary>
      /// Gets ShapeItemsCollectionList.
      /// </summary>
      private ShapeItemsCollectionList ShapeItemsCollectionList
      {
         get
         {
            // Cleared along with the other buffers; the shape chunks are written directly from
            // ShapesData and read into a new ShapesData, without passing through this list.
            if (shapeItemsCollectionList == null)
            {
               shapeItemsCollectionList = new ShapeItemsCollectionList();
            }

            return shapeItemsCollectionList;
         }
      }
      #endregion Properties

      #region Write/Read
      /// <summary>
      /// Writes the chunks of the in memory structures to disk. 
      /// Interprets in memory structures, probably as a result of analysis, 
      /// and converts it to a list suitable for output in a binary file.
      /// Clears the in memory structures after it has used them
      /// </summary>
      /// <param name="writer">The destination to write to.</param>
      /// <param name="ias">The actual rule set to interpret from file to memory.</param>
      public void Write(BinaryWriter writer, ImageAnalysisSetting ias)
      {
         // This call must run first. It fills the buffers and the regionIDs map that the chunk
         // writers and WriteShapes rely on; without it, the shape writers would find no instance
         // lists.
         ConvertToWrite(ias);

         this.WriteHeader(writer);

         // write into file 
         this.AnalysisRelationCollection.Write(writer);  
         
         // Read consumes these chunks in the same order, one after another, so any change to this
         // sequence must be made in Read as well.
         this.Region2dInstanceItemCollection.Write(writer);  
         this.Regions2dItemCollection.Write(writer);  
         this.DataVectorsCollectionList.Write(writer);
         
         this.WriteShapes(writer);

         // free space
         WriteEndOfData(writer);

         // Clearing also sets regionIDs to null, so the shape writers cannot run again without a
         // fresh ConvertToWrite.
         ClearBuffers();
      }

      /// <summary>
      /// Reads the chunks of the binary file and converts it to in memory structures, as the :NET code likes to handle them.
      /// The data can be handled using this class: Region2dCollection, DataTable, ShapesData
      /// Clears the buffers also possibly contained in memory
      /// </summary>
      /// <param name="reader">The source to read from.</param>
      /// <param name="ias">The actual rule set used to interpret from file to memory.</param>
      public void Read(BinaryReader reader, ImageAnalysisSetting ias)
      {
         // A rejected header ends the read at once: the buffers, collections and shapes are left
         // untouched and no further chunk is consumed.
         bool readHeader = ReadHeader(reader);
         if (!readHeader)
         {
            return;
         }
         // The chunks are read in exactly the order Write produced them.
         this.AnalysisRelationCollection.Read(reader);       
         this.Region2dInstanceItemCollection.Read(reader);  
         this.Regions2dItemCollection.Read(reader);
         this.DataVectorsCollectionList.Read(reader);
        
         // Shapes are read directly into a new ShapesData and take no part in ConvertFromRead.
         this.ReadShapes(reader);

         ReadEndOfData(reader);

         // This runs only after all chunks are in the buffers, because rebuilding the tree needs
         // the relations, the instance items and the region items together.
         ConvertFromRead(ias);

         ClearBuffers();
      }
      #endregion Write/Read

      #region Header
      private void WriteHeader(BinaryWriter writer)
      {
         // Passes the current offsets to the static writer, which can also be called without an
         // instance.
         WriteHeader(writer, ImageOffset, ImageOffsetW);
      }

      internal static void WriteHeader(BinaryWriter writer, Point imageOffset, Point imageOffsetW)
      {
         // The chunk prefix is written first and its position is kept, so the byte count can be
         // completed once the 256-byte body has been written.
         long prefixPosition = PersistanceHelper.WriteChunkPrefix(writer, Analyzer2dChunkType.Header);

         // The body is a fixed 256-byte block. New arrays are zero-filled, so every byte not set
         // below is written as zero.
         byte[] bytes = new byte[Analyzer2dResult.FixedSize];

         byte versionMajor = 1;
         byte versionMinor = 0;
         Analyzer2dResultFlags flags = 0;
         // Layout: major version byte at 0, minor version byte at 1, the flags int in bytes 2 to
         // 5, then four doubles at 6, 14, 22 and 30, the last ending at byte 37. The MemoryStream
         // wraps the fixed array and cannot grow, so a write past 256 bytes would throw.
         using (BinaryWriter w = new BinaryWriter(new MemoryStream(bytes)))
         {
            w.Seek(0, SeekOrigin.Begin);

            w.Write(versionMajor);
            w.Seek(Analyzer2dResult.IndexVersionMinor, SeekOrigin.Begin);
            w.Write(versionMinor);
            w.Seek(Analyzer2dResult.IndexAnalyzer2dResultFlags, SeekOrigin.Begin);
            w.Write((int)flags);
            w.Seek(Analyzer2dResult.IndexImageOffsetX, SeekOrigin.Begin);

            w.Write(imageOffset.X);
            w.Seek(Analyzer2dResult.IndexImageOffsetY, SeekOrigin.Begin);
            w.Write(imageOffset.Y);


            w.Seek(Analyzer2dResult.IndexImageOffsetWX, SeekOrigin.Begin);
            w.Write(imageOffsetW.X);
            w.Seek(Analyzer2dResult.IndexImageOffsetWY, SeekOrigin.Begin);
            w.Write(imageOffsetW.Y);
         }
         writer.Write(bytes);

         // Completes the prefix saved above, now that the body length is known.
         PersistanceHelper.WriteByteCountOfPrefix(writer, prefixPosition);
      }

      private bool ReadHeader(BinaryReader reader)
      {
         // The prefix is consumed without checking its type. The body is then read as one 256-byte
         // block with the layout described in WriteHeader.
         PersistanceHelper.ReadChunkPrefix(reader);

         byte[] bytes = new byte[Analyzer2dResult.FixedSize];
         reader.Read(bytes, 0, Analyzer2dResult.FixedSize);
         int versionMajor = bytes[Analyzer2dResult.IndexVersionMajor];
         Analyzer2dResultFlags flags = (Analyzer2dResultFlags)BitConverter.ToInt32(bytes, Analyzer2dResult.IndexAnalyzer2dResultFlags);
         // A file with this flag bit set is refused before any offset is read.
         if ((flags & Analyzer2dResultFlags.RegionCountGreater2_31) != 0)
         {
            /// legacy and no longer supported
            /// The number of regions exceeds 2,147,483,647 the limit of the RegionID a 32 bit signed integer
            return false;
         }

         // Only major versions up to 1 are accepted; a newer file makes Read stop without touching
         // any state.
         if (versionMajor > 1)
         {
            return false;
         }

         // The offsets are read from the byte positions WriteHeader uses: 6 and 14 for the pixel
         // offset, 22 and 30 for the world offset, each an 8-byte double.
         double imageOffsetX = BitConverter.ToDouble(bytes, Analyzer2dResult.IndexImageOffsetX);
         double imageOffsetY = BitConverter.ToDouble(bytes, Analyzer2dResult.IndexImageOffsetY);
         this.ImageOffset = new Point(imageOffsetX, imageOffsetY);

         double imageOffsetWX = BitConverter.ToDouble(bytes, Analyzer2dResult.IndexImageOffsetWX);
         double imageOffsetWY = BitConverter.ToDouble(bytes, Analyzer2dResult.IndexImageOffsetWY);
         this.ImageOffsetW = new Point(imageOffsetWX, imageOffsetWY);

         return true;
      }
      #endregion Header

      #region EndOfData
      internal static void WriteEndOfData(BinaryWriter writer)
      {
         // The end marker is a bare prefix with a size of zero and no body.
         PersistanceHelper.WriteChunkPrefix(writer, Analyzer2dChunkType.EndOfData, 0);
      }

      private static void ReadEndOfData(BinaryReader reader)
      {
         // Only the prefix is consumed; nothing after it is checked.
         PersistanceHelper.ReadChunkPrefix(reader);
      }
      #endregion EndOfData

      #region Converting, Clearing
      private void ClearBuffers()
      {
         // Going through the properties creates any buffer that does not exist yet, so clearing
         // never meets a null buffer.
         this.AnalysisRelationCollection.Clear();
         this.Region2dInstanceItemCollection.Clear();
         this.Regions2dItemCollection.Clear();
         this.DataVectorsCollectionList.Clear();
         this.ShapeItemsCollectionList.Clear();
         // regionIDs exists only from ConvertToWrite until the end of Write.
         regionIDs = null;
      }

      /// <summary>
      /// Interprets the analysis data from memory structures and converts it to a list of 
      /// chunks for output to disk in AnalysisResults.
      /// </summary>
      /// <param name="ias">The rule set handler data to use.</param>
      private void ConvertToWrite(ImageAnalysisSetting ias)
      {
         if (this.RegionInstanceCollection == null)
         {
            return;
         }

         // The buffers must be empty before the default relation is added, because every later
         // step reads and appends to the relation at index 0.
         ClearBuffers();
         
         /// In the Histogram rule set it is illegal to have multiple top level region instances
         /// so we create a top level region instance for all
         AddDefaultAnalysisRelation(this.AnalysisRelationCollection); 
         // The root item has instance ID 0 and class 0. Every top-level instance is recorded with
         // parent 0, and that is how Read tells top-level instances apart.
         Region2dInstanceItem ris = new Region2dInstanceItem(0, 0);
         this.Region2dInstanceItemCollection[ris.RegionInstanceID] = ris;

         // One list per region class in ias, keyed by class ID; classes listed twice share a
         // single entry. Every instance's class must be present here, or adding its ID throws
         // KeyNotFoundException.
         regionIDs = new Dictionary<int, List<int>>();
         IList<RegionClass> regionClassList = ias.GetRegionClassList(true, true);
         foreach (RegionClass regionClass in regionClassList)
         {
            if (!regionIDs.ContainsKey(regionClass.ID))
            {
               regionIDs[regionClass.ID] = new List<int>();
            }
         }

         // Each top-level instance is walked with parent 0. The walk fills the relations, instance
         // items, region items and per-class ID lists.
         foreach (Region2dInstance ri in this.RegionInstanceCollection)
         {
            this.ConvertRegionInstanceToWrite(0, ri);
         }

         // This runs after the tree walk because table rows are matched to the instance IDs just
         // collected in regionIDs.
         ConvertDataTablesToWrite();
      }

      internal static void AddDefaultAnalysisRelation(AnalysisRelationCollection analysisRelationCollection)
      {
         // A null collection throws IOException.
         if (analysisRelationCollection == null)
         {
            throw new IOException("AnalysisRelationCollection must exist");
         }

         // The relation is appended, so it becomes index 0 only when the collection is empty;
         // ConvertToWrite ensures this by clearing the buffers first.
         AnalysisRelation ar = new AnalysisRelation();
         ar.Description = "Defines the PartOf relation of the region instance hierarchy";
         ar.RoleArg1 = "Parent";
         ar.RoleArg2 = "Child";
         analysisRelationCollection.Add(ar);
      }

      private void ConvertRegionInstanceToWrite(
         Region2dInstanceItemCollection region2dInstanceItemCollection, 
         ImageAnalysisSetting ias, 
         Region2dInstanceCollection rcoll)
      {
         // RIT defines the tree root as the parent
         Region2dInstanceItem ris = new Region2dInstanceItem();
         ris.RegionInstanceID = 0;
         ris.RegionClassID = 0;
         // RegionID -1 is the value Read treats as having no stored region.
         ris.RegionID = -1;
         region2dInstanceItemCollection[ris.RegionInstanceID] = ris;

         // Rebuilds regionIDs from ias the same way ConvertToWrite does, then converts each
         // instance of rcoll as a top-level instance below the root.
         regionIDs = new Dictionary<int, List<int>>();
         IList<RegionClass> regionClassList = ias.GetRegionClassList(true, true);
         foreach (RegionClass regionClass in regionClassList)
         {
            if (!regionIDs.ContainsKey(regionClass.ID))
            {
               regionIDs[regionClass.ID] = new List<int>();
            }
         }

         foreach (Region2dInstance ri in rcoll)
         {
            this.ConvertRegionInstanceToWrite(0, ri);
         }
      }

      /// <summary>
      /// Interprets the analysis data from RegionInstanceCollection, RegionsCollection, DataVectorsCollectionList and ShapesCollection, 
      /// and converts it to a list of chunks for output to disk in AnalysisResults V1.1.
      /// </summary>
      /// <param name="ri">The source analysis data to use.</param>
      private void ConvertRegionInstanceToWrite(int parentID, Region2dInstance ri)
      {
         // The relation for this instance is added before its parts are visited, so the relation
         // list is in depth-first pre-order. Every parent appears before its children, and
         // ConvertFromRead depends on this.
         AnalysisRelationArgument relationID = new AnalysisRelationArgument(parentID, ri.ID);
         this.AnalysisRelationCollection[0].Arguments.Add(relationID);

         int id = ri.RegionClass.ID;

         // Instance IDs are appended per class in tree order; the nth entry later links the nth
         // table row and the nth shape of that class to this instance.
         this.regionIDs[id].Add(ri.ID);

         // The class ID is cast to a byte here; on read, classes are looked up in 256-entry arrays
         // indexed by this value.
         Region2dInstanceItem rii = new Region2dInstanceItem(ri.ID, (byte)id);

         if (ri.Region != null)
         {
            // RegionID is the position the region is about to take in its class's region list.
            // With two regions of class 3 already stored, the next one gets RegionID 2, and Read
            // finds it again as Regions2dItemCollection[3][2].
            Regions2dItem rind = this.Regions2dItemCollection[id];
            rii.RegionID = rind.Count;

            int left;
            int top;
            int wid;
            int hgt;
            // The region's bounding rectangle is copied onto the instance item.
            ri.Region.GetBoundingRectangle(out left, out top, out wid, out hgt);
            rii.Left = left;
            rii.Top = top;
            rii.Width = wid;
            rii.Height = hgt;

            Region2dItem r12d = new Region2dItem(ri.Region);
            rind.Add(r12d);
         }

         // Stored under the instance ID, the key Read uses to find this item from the second
         // argument of a relation.
         this.Region2dInstanceItemCollection[rii.RegionInstanceID] = rii;

         // Parts are converted recursively with this instance as their parent, which keeps the
         // relation list in pre-order.
         foreach (Region2dInstance rd in ri.Parts)
         {
            ConvertRegionInstanceToWrite(ri.ID, rd);
         }
      }

      /// <summary>
      /// Interprets the analysis data from chunks as read from file and converts it to nice 
      /// in memory structures as RegionCollection, DataTable and ShapesCollection.
      /// </summary>
      /// <param name="ias">The current rule set handler.</param>
      private void ConvertFromRead(ImageAnalysisSetting ias)
      {
         // Fixed to true, so every accepted relation builds a Region2dInstance and gets its region
         // attached.
         bool bildekompositionrelation = true;

         Region2dInstanceCollection rcoll = this.RegionInstanceCollection;
         if (rcoll == null)
         {
            return;
         }
         
         // RegionsCollection is rebuilt from scratch on every read.
         this.RegionsCollection.Clear();
         IList<RegionClass> regionClassList = ias.GetRegionClassList(true, true);

         // Both arrays are indexed directly by region class ID, so the class IDs in ias must lie
         // in 0..255, or the assignment below throws IndexOutOfRangeException.
         RegionClass[] regionClasses = new RegionClass[256];
         Regions2d[] regions = new Regions2d[256];

         foreach (RegionClass regionClass in regionClassList)
         {
            regionClasses[regionClass.ID] = regionClass;

            // Icon classes get their Regions2d up front, so they appear in RegionsCollection even
            // when they have no regions; other classes get one only when their first region is
            // read.
            if (regionClass.RegionClassType == RegionClassType.Icon)
            {
               Regions2d reg = new Regions2d(regionClass.Name, regionClass.ID);
               regions[regionClass.ID] = reg;
               this.RegionsCollection.Add(reg);
            }
         }

         // The instance collection is refilled in place, which drops its existing contents.
         rcoll.Clear(); 

         // the path of region instances from the top level down to the last one added
         Region2dInstance[] parents = new Region2dInstance[256];
         // level is the depth of the last added instance on the path; parents[0] is never filled.
         int level = 0;
         // Relations arrive in pre-order, so a child's parent is on the current path. Example with
         // the pairs (0,1),(1,2),(2,3),(1,4): 1 is top-level at level 1; 2 and 3 each match the
         // top of the path and go to levels 2 and 3; for 4, parents[3] is 3, the search finds 1 at
         // level 1, the path is cut back there, and 4 is pushed at level 2.
         foreach (AnalysisRelationArgument relationID in this.AnalysisRelationCollection[0].Arguments)
         {
            int parentID = relationID.ID1;
            int iD2 = relationID.ID2;

            Region2dInstanceItem rii = this.Region2dInstanceItemCollection[iD2];
            // A relation whose stored class is unknown to ias is skipped together with its region.
            RegionClass rc = regionClasses[rii.RegionClassID];
            if (rc == null)
            {
               continue; 
            }

            Region2dInstance bd = null;
            if (bildekompositionrelation)
            {
               bd = new Region2dInstance(parentID, iD2, rc);
               // Stops with an InvalidDataException before the path array would be indexed past
               // its 256 entries.
               if (level + 1 >= parents.Length)
               {
                  throw new InvalidDataException("The region instance hierarchy exceeds the supported number of levels.");
               }

               // Parent ID 0 names the root item, so this instance is top-level and goes straight
               // into the collection.
               if (parentID == 0)
               { 
                  rcoll.Add(bd);
                  level++;
                  parents[level] = bd;
               }
               else
               {
                  Region2dInstance rdparent = parents[level];
                  if (rdparent.ID == parentID)
                  {
                     level++;
                     parents[level] = bd;
                  }
                  else
                  {
                     bool parentFound = false;
                     // Walks the path from just below its top towards level 1, looking for the
                     // parent; when it is found, the path is cut back to that level before the new
                     // instance is pushed.
                     for (int s = level - 1; s > 0; s--)
                     {
                        if (parents[s].ID == parentID)
                        {
                           level = s;
                           parentFound = true;
                        }
                     }

                     if (parentFound)
                     {
                        rdparent = parents[level];
                        level++;
                        parents[level] = bd;
                     }
                  }

                  rdparent.Parts.Add(bd);
               }
            }

            // A negative RegionID marks an instance that has no stored region.
            if (rii.RegionID >= 0)
            {
               // RegionID is the position within the class's region list that was recorded at
               // write time.
               Region2dItem region2dItem = this.Regions2dItemCollection[rii.RegionClassID][rii.RegionID];

               int regionClassID = rii.RegionClassID;
               Regions2d regionsCollection = regions[regionClassID];
               if (regionsCollection == null)
               {
                  regionsCollection = new Regions2d(rc.Name, regionClassID);
                  regions[regionClassID] = regionsCollection;
                  this.RegionsCollection.Add(regionsCollection); 
               }

               Region2d region2d = region2dItem.Region;
               region2d.Class = rii.RegionClassID;
               // The region's ID is captured before Add and written back after it, so the region
               // keeps the ID it was read with, whatever Add does to it.
               int id = region2d.ID;
               regionsCollection.Add(region2d);
               if (bildekompositionrelation)
               {
                  bd.Region = region2d;
               }

               region2d.ID = id;
            }
         }

         // Tables are rebuilt last, after the instance tree and the regions.
         ConvertDataTablesFromRead(ias);
      }
      #endregion Converting, Clearing

      #region Datatables
      private void ConvertDataTablesToWrite()
      {
         // With no tables nothing is added, so the data vectors list stays empty.
         if (this.TableDocumentCollection == null)
         {
            return;
         }

         // All tables go into a single collection named default; the reader goes through every
         // collection and every DataVectors in it.
         DataVectorsCollection dataVectorsCollection = new DataVectorsCollection();
         dataVectorsCollection.Name = "default";

         this.DataVectorsCollectionList.Add(dataVectorsCollection);

         TableDocumentCollection td = this.TableDocumentCollection; 
         foreach (TableDocument table in td)
         {
            // The table ID is taken as the region class ID, which ties the table to that class's
            // instance list in regionIDs.
            int regionClassID = table.ID;

            DataVectors dataVectors = new DataVectors();
            dataVectorsCollection.Add(dataVectors);

            DataVectorsDescription featureDataDesc = dataVectors.DataVectorsDescription; 

            DataColumnCollection columns = table.Columns;
            int colcount = columns.Count;
            for (int n = 0; n < colcount; n++)
            {
               DataVectorDescription featureColumn = new DataVectorDescription();
               featureColumn.ColumnCaption = columns[n].Caption;
               featureColumn.ColumnName = columns[n].ColumnName;
               // Units come from TableConfigView.Columns at the same index, so the view's columns
               // must line up with the table's columns.
               featureColumn.Unit = table.TableConfigView.Columns[n].ColumnUnit;
               // Types are matched by CLR type name. Int32, String, DateTime and TimeSpan keep
               // their kind, and every other type, such as Int64 or Single, is stored as Double.
               switch (columns[n].DataType.Name)
               {
                  case "String":
                     featureColumn.DataType = FeatureDataType.String;
                     break;
                  case "DateTime":
                     featureColumn.DataType = FeatureDataType.DateTime;
                     break;
                  case "TimeSpan":
                     featureColumn.DataType = FeatureDataType.TimeSpan;
                     break;
                  case "Int32":
                     featureColumn.DataType = FeatureDataType.Integer;
                     break;
                  default:
                     featureColumn.DataType = FeatureDataType.Double;
                     break;
               }

               featureDataDesc.Add(featureColumn);
            }

            dataVectors.DataVectorsDescription = featureDataDesc;
            dataVectors.RegionClassID = regionClassID;
            // A table whose class has no instance list keeps its column description but gets no
            // rows.
            if (!this.regionIDs.ContainsKey(regionClassID))
            {
               continue;
            }
            List<int> r12d = this.regionIDs[regionClassID];

            DataRowCollection rows = table.Rows;
            int rowcount = rows.Count;
            // Rows are paired with instance IDs by position, and only as far as both lists go. For
            // example, 10 rows against 8 instances of the class write 8 vectors, and the last two
            // rows are dropped.
            rowcount = Math.Min(rowcount, r12d.Count);

            for (int n = 0; n < rowcount; n++)
            {
               DataVector featureData = new DataVector();
               dataVectors.Add(featureData);

               DataRow row = rows[n];
               for (int col = 0; col < colcount; col++)
               {
                  // Cell values are copied as the objects held in the row, column by column.
                  featureData.Add(row[col]);
               }

               // Row n belongs to the nth instance of the class in tree order.
               featureData.RegionInstanceID = r12d[n];
            }
         }
      }

      private void ConvertDataTablesFromRead(ImageAnalysisSetting rch)
      {
         if (this.TableDocumentCollection == null)
         {
            // The collection is created when missing and then cleared, so the tables always
            // reflect only the data just read.
            this.TableDocumentCollection = new TableDocumentCollection();

            if (this.TableDocumentCollection == null)
            {
               return;
            }
         }

         this.TableDocumentCollection.Clear();

         // Every DataVectors in every collection becomes one table.
         for (int i = 0; i < this.DataVectorsCollectionList.Count; i++)
         {
            DataVectorsCollection dataVectorsCollection = this.DataVectorsCollectionList[i];
            for (int j = 0; j < dataVectorsCollection.Count; j++)
            {
               DataVectors dataVectors = dataVectorsCollection[j];
               TableDocument table = new TableDocument();

               if (table == null)
               {
                  return;
               }

               table.ID = dataVectors.RegionClassID;
               // The table name is the class name taken from rch. A class that rch does not know
               // ends the whole conversion at this point, leaving only the tables built so far.
               RegionClass regionClass = rch.GetRegionClass(dataVectors.RegionClassID);
               if (regionClass == null)
               {
                  return;
               }

               table.Name = regionClass.Name;

               int rowCount = dataVectors.Count;
               DataVectorsDescription features = dataVectors.DataVectorsDescription;
               int colCount = features.Count;

               // handle TableConfigView
               for (int col = 0; col < colCount; col++)
               {
                  // Columns.Add(name) creates a string column. Its DataType is set right away,
                  // before any row exists, because a DataColumn's type cannot be changed once the
                  // column holds data.
                  DataColumn column = table.Columns.Add(features[col].ColumnName);
                  column.Unique = false; 
                  column.Caption = features[col].ColumnCaption;

                  // A data type not listed here leaves the column as a string column.
                  switch (features[col].DataType)
                  {
                     case FeatureDataType.Integer:
                        table.Columns[col].DataType = typeof(int);
                        break;

                     case FeatureDataType.Double:
                        table.Columns[col].DataType = typeof(double);
                        break;

                     case FeatureDataType.String:
                        table.Columns[col].DataType = typeof(String);
                        break;

                     case FeatureDataType.DateTime:
                        table.Columns[col].DataType = typeof(DateTime);
                        break;

                     case FeatureDataType.TimeSpan:
                        table.Columns[col].DataType = typeof(TimeSpan);
                        break;
                  }
                  table.TableConfigView.Columns[col].ColumnUnit = features[col].Unit;
               }

               // Event handling on the view is locked while rows are added, and the rows
               // collection is updated once afterwards.
               table.TableConfigView.LockEventHandling(true);
               for (int row = 0; row < rowCount; row++)
               {
                  DataVector data = dataVectors[row];
                  DataRow dataRow = table.NewRow();
                  for (int col = 0; col < colCount; col++)
                  {
                     // Values are copied by column position, in the order the description lists
                     // the columns.
                     dataRow[col] = data[col];
                  }

                  table.Rows.Add(dataRow);
               }
               
               table.TableConfigView.LockEventHandling(false);
               table.TableConfigView.UpdateRowsCollection();

               this.TableDocumentCollection.Add(table);
            }
         }
      }
      #endregion Datatables
     
      #region Shapes

      #region color
      private static void WriteColor(BinaryWriter writer, Color color)
      {
         Color c = color;
         // Colors are written as four single bytes in R, G, B, A order.
         writer.Write(c.R);
         writer.Write(c.G);
         writer.Write(c.B);
         writer.Write(c.A);
      }

      private static Color ReadColor(byte[] bytes, int index)
      {
         // BitConverter.ToChar reads two bytes, and the cast to byte keeps the low one, which on
         // little-endian machines is the byte at index. The four components therefore come from
         // index through index+3, in R, G, B, A order.
         byte r = (byte)BitConverter.ToChar(bytes, index++);
         byte g = (byte)BitConverter.ToChar(bytes, index++);
         byte b = (byte)BitConverter.ToChar(bytes, index++);
         byte a = (byte)BitConverter.ToChar(bytes, index);

         return Color.FromArgb(a, r, g, b);
      }
      #endregion color

      #region write headers
      private static long WriteShapeCollectionHeader(BinaryWriter writer, ShapeType shapeType, int shapesID, System.Windows.Media.Color drawColor, int itemSizeBytes)
      {
         // The returned position is the item count slot. The header starts at the current position
         // and the count sits at byte 16 of it (IndexItemCount + 4), so the slot is current + 4 +
         // 12; UpdateShapeCollectionHeaderShapeCount writes the real count there later.
         long headerPosition = writer.Seek(0, SeekOrigin.Current) + 4 + 12;

         byte[] bytes = new byte[Analyzer2dResult.HeaderFixedSize];
         using (BinaryWriter w = new BinaryWriter(new MemoryStream(bytes)))
         {
            int id;
            DrawShapesType drawShapesType;
            // The shapes ID is split into a region class ID and a draw mode, which are stored as
            // separate fields; the reader joins them again with CodeShapesID.
            Measure2dDraw.DecodeShapesID(shapesID, out id, out drawShapesType);

            // Each field sits 4 bytes past its index constant because the shape type int takes
            // bytes 0 to 3: draw mode at 4, class ID at 8, color at 12 to 15, item count at 16,
            // item size at 20. The reader takes the shape type first and then applies the
            // constants unshifted to the remaining bytes.
            w.Seek(Analyzer2dResult.IndexDrawShapesType, SeekOrigin.Begin);
            w.Write((int)shapeType);
            w.Seek(IndexDrawShapesType + 4, SeekOrigin.Begin);
            w.Write((int)drawShapesType);
            w.Seek(Analyzer2dResult.IndexRegionClassID + 4, SeekOrigin.Begin);
            w.Write(id);

            w.Seek(Analyzer2dResult.IndexColor + 4, SeekOrigin.Begin);
            WriteColor(w, drawColor);

            w.Seek(IndexItemCount + 4, SeekOrigin.Begin);
            // The item count is written as 0 here and replaced once the shapes have been written.
            w.Write(0);
            w.Seek(IndexItemSizeBytes + 4, SeekOrigin.Begin);
            w.Write(itemSizeBytes);
         }
         writer.Write(bytes);

         return headerPosition;
      }

      /// <summary>
      /// Writes the shapes chunks of the in memory structures to disk. 
      /// Writes a series of chunks for points, lines, rectangles, ellipses etc.
      /// </summary>
      /// <param name="writer">The destination to write to.</param>
      private void WriteShapes(BinaryWriter writer)
      {
         /// prefix contains: type word, size word
         long shapeCollectionCountPosition = PersistanceHelper.WriteChunkPrefix(writer, Analyzer2dChunkType.ShapeItemsCollectionList);

         // The 64-byte block holds the number of shape collections at offset 0. It is written as 0
         // and replaced at the end through the saved prefix position.
         int count = 0;
         byte[] bytes = new byte[Analyzer2dResult.FixedSizeShapes];
         using (BinaryWriter w = new BinaryWriter(new MemoryStream(bytes)))
         {
            w.Seek(Analyzer2dResult.IndexCountShapes, SeekOrigin.Begin);
            w.Write(count);
         }
         writer.Write(bytes);

         // With no ShapesData the block keeps its zero count.
         if (this.ShapesData == null)
         {
            PersistanceHelper.WriteByteCountOfPrefix(writer, shapeCollectionCountPosition);
            return;
         }

            var shapesCollections = this.ShapesData.ShapesCollection;
            if (shapesCollections != null)
            {
               IShapes shapes;
               // Advance with null yields the first collection, and with the current one yields
               // the next, until it yields null.
               shapesCollections.Advance(null, out shapes);
               while (shapes != null)
               {
                  bool shapesFound = false;
                  switch (shapes.Type)
                  {
                     case ShapeType.Line:
                        shapesFound = this.WriteLines(writer, shapes as ILineShapes);

                        break;
                     case ShapeType.Ellipse: // write as circles
                        shapesFound = this.WriteCircles(writer, shapes as ICircleShapes);
                        break;
                     case ShapeType.Rectangle:
                        shapesFound = this.WriteRectangles(writer, shapes as IRectangleShapes);
                        break;
                     case ShapeType.Polygon:
                        shapesFound = this.WritePolygons(writer, shapes as IPolygonShapes);
                        break;
                     case ShapeType.Point:
                        shapesFound = this.WritePoints(writer, shapes as IPointShapes);
                        break;
                     case ShapeType.Text:
                        shapesFound = this.WriteTexts(writer, shapes as ITextShapes);
                        break;
                     case ShapeType.Custom:
                        break;
                  }

                  // Only collections that wrote at least one shape are counted, so the count
                  // matches the number of chunks ReadShapes loops over.
                  if (shapesFound)
                  {
                     count++;
                  }

                  shapesCollections.Advance(shapes, out shapes);
               }
            }

        // Writes the final collection count through the saved prefix position, then completes the
        // prefix.
        PersistanceHelper.WriteCount(writer, shapeCollectionCountPosition, count);

        PersistanceHelper.WriteByteCountOfPrefix(writer, shapeCollectionCountPosition);
      }

      private void ReadShapes(BinaryReader reader)
      {
         PersistanceHelper.ReadChunkPrefix(reader);
         byte[] bytes = new byte[Analyzer2dResult.FixedSizeShapes];
         reader.Read(bytes, 0, Analyzer2dResult.FixedSizeShapes);
         // Zero means no shape chunks follow; ShapesData is still replaced by an empty one.
         int count = BitConverter.ToInt32(bytes, Analyzer2dResult.IndexCountShapes);
         ShapesData shapesCollection = new ShapesData();
         this.ShapesData = shapesCollection;

         if (count == 0)
         {
            return;
         }

         for (int i = 0; i < count; i++)
         {
            PersistanceHelper.ReadChunkPrefix(reader);
            // The shape type is the first int of the collection header, so the matching reader
            // takes the remaining 124 bytes.
            ShapeType shapeType = (ShapeType)reader.ReadInt32();
            switch (shapeType)
            {
               case ShapeType.Line:
                  this.ReadLines(reader, shapesCollection);
                  break;
               case ShapeType.Ellipse: // write as circles
                  this.ReadCircles(reader, shapesCollection);
                  break;
               case ShapeType.Rectangle:
                  this.ReadRectangles(reader, shapesCollection);
                  break;
               case ShapeType.Polygon:
                  this.ReadPolygons(reader, shapesCollection);
                  break;
               case ShapeType.Point:
                  this.ReadPoints(reader, shapesCollection);
                  break;
               case ShapeType.Text:
                  this.ReadTexts(reader, shapesCollection);
                  break;
               case ShapeType.Custom:
                  break;
            }
         }
      }

      private void UpdateShapeCollectionHeaderShapeCount(BinaryWriter writer, long  shapeCountPosition, int shapeCount)
      {
         // Writes the count into the slot that WriteShapeCollectionHeader returned.
         PersistanceHelper.WriteCount(writer, shapeCountPosition, shapeCount);
      }

      private static void CheckItemCount(BinaryReader reader, int count, int minItemSizeBytes)
      {
         // Guards allocation and looping against bad counts. A negative count throws, and so does,
         // on a seekable stream, a count whose minimum size exceeds what is left: for example,
         // 1000 rectangles need 1000 × 20 = 20000 bytes, more than 500 remaining. The product is
         // taken as a long, so a count near int.MaxValue cannot overflow.
         if (count < 0)
         {
            throw new InvalidDataException("The item count must not be negative.");
         }

         Stream stream = reader.BaseStream;
         if (stream.CanSeek && (long)count * minItemSizeBytes > stream.Length - stream.Position)
         {
            throw new InvalidDataException("The item count exceeds the remaining data.");
         }
      }

      private void ReadShapeCollectionHeader(
         BinaryReader reader, 
         out int regionClassID,
         out DrawShapesType drawShapesType, out System.Windows.Media.Color drawColor, out int shapeCount, out int rectangleSizeBytes)
      {
          // Reads the header without the shape type, so the fields sit at the constants' own
          // offsets: draw mode at 0, class ID at 4, color at 8 to 11, item count at 12, item size
          // at 16.
          byte[] bytes = new byte[Analyzer2dResult.HeaderFixedSize - 4];
         reader.Read(bytes, 0, Analyzer2dResult.HeaderFixedSize - 4);
         drawShapesType = (DrawShapesType)BitConverter.ToInt32(bytes, Analyzer2dResult.IndexDrawShapesType);
         regionClassID = BitConverter.ToInt32(bytes, Analyzer2dResult.IndexRegionClassID);
         drawColor = ReadColor(bytes, Analyzer2dResult.IndexColor);
         shapeCount = BitConverter.ToInt32(bytes, Analyzer2dResult.IndexItemCount);
         rectangleSizeBytes = BitConverter.ToInt32(bytes, Analyzer2dResult.IndexItemSizeBytes);
      }
      #endregion write headers

      #region Polygons
      private bool WritePolygons(BinaryWriter writer, IPolygonShapes shapes)
      {
         IAccessElements<IPolygonShape> shapesColl = shapes.ShapeCollection;
         if (shapesColl == null)
         {
            return false;
         }

         long shapeCountPosition = 0;
         int count = 0;
         long prefixPosition = 0;

         int id2;
         DrawShapesType drawShapesType;
         Measure2dDraw.DecodeShapesID(shapes.ShapesID, out id2, out drawShapesType);

         // Shapes of a class with no instance list in regionIDs are skipped and not counted.
         if (!this.regionIDs.ContainsKey(id2))
         {
            return false;
         }

         List<int> indizes = this.regionIDs[id2];

         IPolygonShape shape; // remember: we wont need polymorphism anymore
         shapesColl.Advance(null, out shape);

         while (shape != null)
         {
            IAccessElements<IPolygonPoints> ptsColl = shape.PolygonPoints;
            if (ptsColl == null)
            {
               return false;
            }

            // The chunk prefix and the collection header are written only when the first shape
            // appears, so a collection with no shapes leaves no bytes. The item size is 0 because
            // polygon records vary in length with their point counts.
            if (count == 0)
            {
               prefixPosition = PersistanceHelper.WriteChunkPrefix(writer, Analyzer2dChunkType.AnalysisRelationCollection);
               shapeCountPosition = WriteShapeCollectionHeader(writer, shapes.Type, shapes.ShapesID, shapes.DrawColor, 0);
            }

            // The nth shape of the class is tagged with the nth instance ID of that class. The
            // class must have at least as many instances as shapes, or the List indexer throws.
            int index = indizes[count];
            writer.Write(index); // region id
            writer.Write(shape.ShapeID);

            Point[] points = null;
            IPolygonPoints ptsBuffer;
            // Remembers where the section count goes; 0 is written now and replaced once the
            // sections have been counted.
            long statisticsPosition = writer.Seek(0, SeekOrigin.Current);

            int polygonStatisticsCount = 0;
            writer.Write(polygonStatisticsCount);
            ptsColl.Advance(null, out ptsBuffer);
            while (ptsBuffer != null)
            {
               int pointCount = 0;
               // A section is written as its point count followed by x and y floats for each
               // point, so coordinates lose double precision.
               if (ptsBuffer.GetPoints(ref points, ref pointCount) && pointCount > 0 && points != null)
               {
                  writer.Write(pointCount);

                  for (int i = 0; i < pointCount; i++)
                  {
                     float px = (float)points[i].X;
                     float py = (float)points[i].Y;
                     writer.Write(px);
                     writer.Write(py);
                  }

                  polygonStatisticsCount++;
               }

               ptsColl.Advance(ptsBuffer, out ptsBuffer);
            }

            PersistanceHelper.WriteCount(writer, statisticsPosition, polygonStatisticsCount);  

            count++;
            shapesColl.Advance(shape, out shape);
         }

         if (count != 0)
         {
            // Writes the final polygon count into the header and completes the chunk prefix.
            this.UpdateShapeCollectionHeaderShapeCount(writer, shapeCountPosition, count);
            PersistanceHelper.WriteByteCountOfPrefix(writer, prefixPosition);
         }

         if (count == 0)
         {
            return false;
         }

         return true;
      }

      private void ReadPolygons(BinaryReader reader, ShapesData shapesCollection)
      {       
         int regionClassID;
         int shapeCount;
         int itemSizeBytes;
         System.Windows.Media.Color drawColor;
         DrawShapesType drawShapesType;
         this.ReadShapeCollectionHeader(reader, out regionClassID, out drawShapesType, out drawColor, out shapeCount, out itemSizeBytes);

         // Each polygon needs at least 12 bytes for its three leading ints, and each section's
         // point count is checked against 8 bytes per point.
         CheckItemCount(reader, shapeCount, 12);

         PolygonShapes shapes = new PolygonShapes(Measure2dDraw.CodeShapesID(regionClassID, drawShapesType), drawColor);

         for (int i = 0; i < shapeCount; i++)
         {
            int index = reader.ReadInt32();
            int iD3 = reader.ReadInt32();
            int polySectionCount = reader.ReadInt32();
            PolygonShape shape = new PolygonShape(iD3);

            for (int j = 0; j < polySectionCount; j++)
            {
               int pointsCount = reader.ReadInt32();
               CheckItemCount(reader, pointsCount, 8);
               Point[] points = new Point[pointsCount];
               for (int k = 0; k < pointsCount; k++)
               {
                  // Coordinates are stored as floats and widened back to double.
                  double x = reader.ReadSingle();
                  double y = reader.ReadSingle();
                  points[k] = new Point(x, y);
               }

               // The first section is the outer contour; every later section is added as an inner
               // contour.
               if (j == 0)
               {
                  shape.SetOuterPoints(points);
               }
               else
               {
                  shape.AddInnerPoints(points);
               }
            }

            shapes.Add(shape);
         }

         shapesCollection.AddShapes(shapes);
      }
      #endregion Polygons

      #region Rectangles
      private bool WriteRectangles(BinaryWriter writer, IRectangleShapes shapes)
      {
         IAccessElements<IRectangleShape> shapesColl = shapes.ShapeCollection;
         if (shapesColl == null)
         {
            return false;
         }

         byte[] bytes = new byte[Analyzer2dResult.RectangleSize];

         using (BinaryWriter w = new BinaryWriter(new MemoryStream(bytes)))
         {
            long shapeCountPosition = 0;
            int count = 0;
            long prefixPosition = 0;

            int id2;
            DrawShapesType drawShapesType;
            Measure2dDraw.DecodeShapesID(shapes.ShapesID, out id2, out drawShapesType);

            if (!this.regionIDs.ContainsKey(id2))
            {
               return false;
            }

            List<int> indizes = this.regionIDs[id2];

            IRectangleShape shape; // remember: we wont need polymorphism anymore
            shapesColl.Advance(null, out shape);

            while (shape != null)
            {
               if (count == 0)
               {
                  prefixPosition = PersistanceHelper.WriteChunkPrefix(writer, Analyzer2dChunkType.AnalysisRelationCollection);
                  shapeCountPosition = WriteShapeCollectionHeader(writer, shapes.Type, shapes.ShapesID, shapes.DrawColor, Analyzer2dResult.RectangleSize);
               }

               int index = indizes[count];
               Point p1 = shape.TopLeft;
               float x = (float)p1.X;
               float y = (float)shape.TopLeft.Y;
               float wid = shape.Width;
               float hgt = shape.Height;

               // The record buffer is reused. Each field is written at its offset, and the whole
               // 20 bytes are copied to the output for every rectangle.
               w.Seek(Analyzer2dResult.IndexRectangleRegionInstanceID, SeekOrigin.Begin);
               w.Write(index);
               w.Seek(Analyzer2dResult.IndexRectangleLeft, SeekOrigin.Begin);
               w.Write(x);
               w.Seek(Analyzer2dResult.IndexRectangleTop, SeekOrigin.Begin);
               w.Write(y);
               w.Seek(Analyzer2dResult.IndexRectangleWidth, SeekOrigin.Begin);
               w.Write(wid);
               w.Seek(Analyzer2dResult.IndexRectangleHeight, SeekOrigin.Begin);
               w.Write(hgt);

               writer.Write(bytes);

               count++;
               shapesColl.Advance(shape, out shape);
            }

            if (count != 0)
            {
               this.UpdateShapeCollectionHeaderShapeCount(writer, shapeCountPosition, count);
               PersistanceHelper.WriteByteCountOfPrefix(writer, prefixPosition);
            }

            return count != 0;
         }
      }

      private void ReadRectangles(BinaryReader reader, ShapesData shapesCollection)
      {        
         int regionClassID;
         int shapeCount;
         int itemSizeBytes;
         System.Windows.Media.Color drawColor;
         DrawShapesType drawShapesType;
         this.ReadShapeCollectionHeader(reader, out regionClassID, out drawShapesType, out drawColor, out shapeCount, out itemSizeBytes);

         byte[] bytes = new byte[Analyzer2dResult.RectangleSize];

         CheckItemCount(reader, shapeCount, Analyzer2dResult.RectangleSize);

         RectangleShapes shapes = new RectangleShapes(Measure2dDraw.CodeShapesID(regionClassID, drawShapesType), drawColor);
         for (int i = 0; i < shapeCount; i++)
         {
            reader.Read(bytes, 0, Analyzer2dResult.RectangleSize);
            double left = BitConverter.ToSingle(bytes, Analyzer2dResult.IndexRectangleLeft);
            double top = BitConverter.ToSingle(bytes, Analyzer2dResult.IndexRectangleTop);
            double wid = BitConverter.ToSingle(bytes, Analyzer2dResult.IndexRectangleWidth);
            double hgt = BitConverter.ToSingle(bytes, Analyzer2dResult.IndexRectangleHeight);

            // A WPF Rect throws ArgumentException for a negative width or height, so such a stored
            // record ends the read.
            RectangleShape shape = new RectangleShape(new Rect(left, top, wid, hgt));
            shapes.Add(shape);
         }

         shapesCollection.AddShapes(shapes);
      }
      #endregion Rectangles

      #region Lines
      private bool WriteLines(BinaryWriter writer, ILineShapes shapes)
      {
         IAccessElements<ILineShape> shapesColl = shapes.ShapeCollection;
         if (shapesColl == null)
         {
            return false;
         }

         byte[] bytes = new byte[Analyzer2dResult.LineSizeBytes];

         using (BinaryWriter w = new BinaryWriter(new MemoryStream(bytes)))
         {
            long shapeCountPosition = 0;
            int count = 0;
            long prefixPosition = 0;

            int id2;
            DrawShapesType drawShapesType;
            Measure2dDraw.DecodeShapesID(shapes.ShapesID, out id2, out drawShapesType);

            if (!this.regionIDs.ContainsKey(id2))
            {
               return false;
            }

            List<int> indizes = this.regionIDs[id2];

            ILineShape shape; // remember: we wont need polymorphism anymore
            shapesColl.Advance(null, out shape);

            while (shape != null)
            {
               if (count == 0)
               {
                  prefixPosition = PersistanceHelper.WriteChunkPrefix(writer, Analyzer2dChunkType.AnalysisRelationCollection);
                  shapeCountPosition = WriteShapeCollectionHeader(writer, shapes.Type, shapes.ShapesID, shapes.DrawColor, Analyzer2dResult.LineSizeBytes);
               }

               int index = indizes[count];
               Point p1 = shape.Start;
               float x1 = (float)p1.X;
               float y1 = (float)shape.Start.Y;
               Point p2 = shape.End;
               float x2 = (float)p2.X;
               float y2 = (float)shape.End.Y;

               // Each field goes to its line constant's offset, with the start and end coordinates
               // narrowed to float.
               w.Seek(Analyzer2dResult.IndexLineRegionInstanceID, SeekOrigin.Begin);
               w.Write(index);
               w.Seek(Analyzer2dResult.IndexLineStartX, SeekOrigin.Begin);
               w.Write(x1);
               w.Seek(Analyzer2dResult.IndexLineStartY, SeekOrigin.Begin);
               w.Write(y1);
               w.Seek(Analyzer2dResult.IndexLineEndX, SeekOrigin.Begin);
               w.Write(x2);
               w.Seek(Analyzer2dResult.IndexLineEndY, SeekOrigin.Begin);
               w.Write(y2);

               writer.Write(bytes);

               count++;

               shapesColl.Advance(shape, out shape);
            }

            if (count != 0)
            {
               this.UpdateShapeCollectionHeaderShapeCount(writer, shapeCountPosition, count);
               PersistanceHelper.WriteByteCountOfPrefix(writer, prefixPosition);
            }

            return count != 0;
         }
      }

      private void ReadLines(BinaryReader reader, ShapesData shapesCollection)
      {
         int regionClassID;
         int shapeCount;
         int itemSizeBytes;
         System.Windows.Media.Color drawColor;
         DrawShapesType drawShapesType;
         ReadShapeCollectionHeader(reader, out regionClassID, out drawShapesType, out drawColor, out shapeCount, out itemSizeBytes);

         byte[] bytes = new byte[Analyzer2dResult.LineSizeBytes];

         CheckItemCount(reader, shapeCount, Analyzer2dResult.LineSizeBytes);

         LineShapes shapes = new LineShapes(Measure2dDraw.CodeShapesID(regionClassID, drawShapesType), drawColor);
         for (int i = 0; i < shapeCount; i++)
         {
            // Each record is read as a block, and the fields are taken at the line offsets and
            // widened from float to double.
            reader.Read(bytes, 0, Analyzer2dResult.LineSizeBytes);
            double x1 = BitConverter.ToSingle(bytes, Analyzer2dResult.IndexLineStartX);
            double y1 = BitConverter.ToSingle(bytes, Analyzer2dResult.IndexLineStartY);
            double x2 = BitConverter.ToSingle(bytes, Analyzer2dResult.IndexLineEndX);
            double y2 = BitConverter.ToSingle(bytes, Analyzer2dResult.IndexLineEndY);

            LineShape shape = new LineShape(new Point(x1, y1), new Point(x2, y2));
            shapes.Add(shape);
         }

         shapesCollection.AddShapes(shapes);
      }
      #endregion Lines

      #region Circles
      private bool WriteCircles(BinaryWriter writer, ICircleShapes shapes)
      {
         IAccessElements<ICircleShape> shapesColl = shapes.ShapeCollection;
         if (shapesColl == null)
         {
            return false;
         }

         byte[] bytes = new byte[Analyzer2dResult.CircleSizeBytes];

         using (BinaryWriter w = new BinaryWriter(new MemoryStream(bytes)))
         {
            long shapeCountPosition = 0;
            int count = 0;
            long prefixPosition = 0;

            int id2;
            DrawShapesType drawShapesType;
            Measure2dDraw.DecodeShapesID(shapes.ShapesID, out id2, out drawShapesType);

            if (!this.regionIDs.ContainsKey(id2))
            {
               return false;
            }

            List<int> indizes = this.regionIDs[id2];

            ICircleShape shape; // remember: we wont need polymorphism anymore
            shapesColl.Advance(null, out shape);

            while (shape != null)
            {
               if (count == 0)
               {
                  prefixPosition = PersistanceHelper.WriteChunkPrefix(writer, Analyzer2dChunkType.AnalysisRelationCollection);
                  shapeCountPosition = WriteShapeCollectionHeader(writer, shapes.Type, shapes.ShapesID, shapes.DrawColor, Analyzer2dResult.CircleSizeBytes);
               }

               int index = indizes[count];
               Point p1 = shape.Center;
               float x = (float)p1.X;
               float y = (float)shape.Center.Y;
               // The radius is stored as a float.
               float radius = (float)shape.Radius;

               w.Seek(Analyzer2dResult.IndexCircleRegionInstanceID, SeekOrigin.Begin);
               w.Write(index);
               w.Seek(Analyzer2dResult.IndexCircleCenterX, SeekOrigin.Begin);
               w.Write(x);
               w.Seek(Analyzer2dResult.IndexCircleCenterY, SeekOrigin.Begin);
               w.Write(y);
               w.Seek(Analyzer2dResult.IndexCircleRadius, SeekOrigin.Begin);
               w.Write(radius);

               writer.Write(bytes);

               count++;
               shapesColl.Advance(shape, out shape);
            }

            if (count != 0)
            {
               this.UpdateShapeCollectionHeaderShapeCount(writer, shapeCountPosition, count);
               PersistanceHelper.WriteByteCountOfPrefix(writer, prefixPosition);
            }

            return count != 0;
         }
      }

      private void ReadCircles(BinaryReader reader, ShapesData shapesCollection)
      {
         int regionClassID;
         int shapeCount;
         int itemSizeBytes;
         System.Windows.Media.Color drawColor;
         DrawShapesType drawShapesType;
         ReadShapeCollectionHeader(reader, out regionClassID, out drawShapesType, out drawColor, out shapeCount, out itemSizeBytes);

         // 16 size
         byte[] bytes = new byte[Analyzer2dResult.CircleSizeBytes];
         // Ellipses were written through the circle writer, so they come back as CircleShapes.
         CheckItemCount(reader, shapeCount, Analyzer2dResult.CircleSizeBytes);
         CircleShapes shapes = new CircleShapes(Measure2dDraw.CodeShapesID(regionClassID, drawShapesType), drawColor);
         for (int i = 0; i < shapeCount; i++)
         {
            reader.Read(bytes, 0, Analyzer2dResult.CircleSizeBytes);
            int index = BitConverter.ToInt32(bytes, Analyzer2dResult.IndexCircleRegionInstanceID);
            double x = BitConverter.ToSingle(bytes, Analyzer2dResult.IndexCircleCenterX);
            double y = BitConverter.ToSingle(bytes, Analyzer2dResult.IndexCircleCenterY);
            double radius = BitConverter.ToSingle(bytes, Analyzer2dResult.IndexCircleRadius);

            CircleShape shape = new CircleShape(new Point(x, y), radius);
            shapes.Add(shape);
         }

         shapesCollection.AddShapes(shapes);
      }
      #endregion Circles

      #region Points
      private bool WritePoints(BinaryWriter writer, IPointShapes shapes)
      {
         IAccessElements<IPointShape> shapesColl = shapes.ShapeCollection;
         if (shapesColl == null)
         {
            return false;
         }

         byte[] bytes = new byte[Analyzer2dResult.PointSizeBytes];

         using (BinaryWriter w = new BinaryWriter(new MemoryStream(bytes)))
         {
            long shapeCountPosition = 0;
            int count = 0;
            long prefixPosition = 0;

            int id2;
            DrawShapesType drawShapesType;
            Measure2dDraw.DecodeShapesID(shapes.ShapesID, out id2, out drawShapesType);

            if (!this.regionIDs.ContainsKey(id2))
            {
               return false;
            }

            List<int> indizes = this.regionIDs[id2];

            IPointShape shape; // remember: we wont need polymorphism anymore
            shapesColl.Advance(null, out shape);

            while (shape != null)
            {
               if (count == 0)
               {
                  prefixPosition = PersistanceHelper.WriteChunkPrefix(writer, Analyzer2dChunkType.AnalysisRelationCollection);
                  shapeCountPosition = WriteShapeCollectionHeader(writer, shapes.Type, shapes.ShapesID, shapes.DrawColor, Analyzer2dResult.PointSizeBytes);
               }

               int index = indizes[count];
               Point p = shape.Position;
               // Coordinates are cut to whole numbers before being stored as floats. The int cast
               // truncates towards zero, so 12.7 is stored as 12 and -3.7 as -3.
               float x = (int)p.X;
               float y = (int)shape.Position.Y;

               w.Seek(Analyzer2dResult.IndexPointRegionInstanceID, SeekOrigin.Begin);
               w.Write(index);
               w.Seek(Analyzer2dResult.IndexPointX, SeekOrigin.Begin);
               w.Write(x);
               w.Seek(Analyzer2dResult.IndexPointY, SeekOrigin.Begin);
               w.Write(y);

               writer.Write(bytes);

               count++;

               shapesColl.Advance(shape, out shape);
            }

            if (count != 0)
            {
               this.UpdateShapeCollectionHeaderShapeCount(writer, shapeCountPosition, count);
               PersistanceHelper.WriteByteCountOfPrefix(writer, prefixPosition);
            }

            return count != 0;
         }
      }

      private void ReadPoints(BinaryReader reader, ShapesData shapesCollection)
      {
         int regionClassID;
         int shapeCount;
         int itemSizeBytes;
         System.Windows.Media.Color drawColor;
         DrawShapesType drawShapesType;
         ReadShapeCollectionHeader(reader, out regionClassID, out drawShapesType, out drawColor, out shapeCount, out itemSizeBytes);

         byte[] bytes = new byte[Analyzer2dResult.PointSizeBytes];

         CheckItemCount(reader, shapeCount, Analyzer2dResult.PointSizeBytes);

         PointShapes shapes = new PointShapes(Measure2dDraw.CodeShapesID(regionClassID, drawShapesType), drawColor);
         for (int i = 0; i < shapeCount; i++)
         {
            reader.Read(bytes, 0, Analyzer2dResult.PointSizeBytes);
            int index = BitConverter.ToInt32(bytes, Analyzer2dResult.IndexPointRegionInstanceID);
            // The values come back as whole numbers, because the writer truncated them before
            // storing.
            double x = BitConverter.ToSingle(bytes, Analyzer2dResult.IndexPointX);
            double y = BitConverter.ToSingle(bytes, Analyzer2dResult.IndexPointY);

            PointShape shape = new PointShape(new Point(x, y));
            shapes.Add(shape);
         }

         shapesCollection.AddShapes(shapes);
      }
      #endregion Points

      #region Texts
      private bool WriteTexts(BinaryWriter writer, ITextShapes shapes)
      {
         IAccessElements<ITextShape> shapesColl = shapes.ShapeCollection;
         if (shapesColl == null)
         {
            return false;
         }

         byte[] bytes = new byte[Analyzer2dResult.TextSizeBytes];

         using (BinaryWriter w = new BinaryWriter(new MemoryStream(bytes)))
         {
            long shapeCountPosition = 0;
            int count = 0;
            long prefixPosition = 0;

            int id2;
            DrawShapesType drawShapesType;
            Measure2dDraw.DecodeShapesID(shapes.ShapesID, out id2, out drawShapesType);

            if (!this.regionIDs.ContainsKey(id2))
            {
               return false;
            }

            List<int> indizes = this.regionIDs[id2];

            ITextShape shape; // remember: we wont need polymorphism anymore
            shapesColl.Advance(null, out shape);

            while (shape != null)
            {
               if (count == 0)
               {
                  prefixPosition = PersistanceHelper.WriteChunkPrefix(writer, Analyzer2dChunkType.AnalysisRelationCollection);
                  // The item size is 0 because each record is followed by text of varying length.
                  shapeCountPosition = WriteShapeCollectionHeader(writer, shapes.Type, shapes.ShapesID, shapes.DrawColor, 0);
               }

               int index = indizes[count];
               Point p = shape.Position;
               // Positions are truncated to whole numbers, in the same way as point positions.
               float x = (int)p.X;
               float y = (int)shape.Position.Y;
               int id = shape.ShapeID;
               
               w.Seek(Analyzer2dResult.IndexTextRegionInstanceID, SeekOrigin.Begin);
               w.Write(index);
               w.Seek(Analyzer2dResult.IndexTextX, SeekOrigin.Begin);
               w.Write(x);
               w.Seek(Analyzer2dResult.IndexTextY, SeekOrigin.Begin);
               w.Write(y);

               writer.Write(bytes);
               string text = shape.Text;
               // BinaryWriter writes the text with a 7-bit encoded length prefix; a null Text
               // throws ArgumentNullException.
               writer.Write(text);

               count++;

               shapesColl.Advance(shape, out shape);
            }

            if (count != 0)
            {
               this.UpdateShapeCollectionHeaderShapeCount(writer, shapeCountPosition, count);
               PersistanceHelper.WriteByteCountOfPrefix(writer, prefixPosition);
            }

            return count != 0;
         }
      }

      private void ReadTexts(BinaryReader reader, ShapesData shapesCollection)
      {
         int regionClassID;
         int shapeCount;
         int itemSizeBytes;
         System.Windows.Media.Color drawColor;
         DrawShapesType drawShapesType;
         ReadShapeCollectionHeader(reader, out regionClassID, out drawShapesType, out drawColor, out shapeCount, out itemSizeBytes);

         byte[] bytes = new byte[Analyzer2dResult.TextSizeBytes];

         // The smallest text record is the 12-byte block plus one length byte for an empty string,
         // so each item needs at least 13 bytes.
         CheckItemCount(reader, shapeCount, Analyzer2dResult.TextSizeBytes + 1);

         TextShapes shapes = new TextShapes(Measure2dDraw.CodeShapesID(regionClassID, drawShapesType), drawColor);
         for (int i = 0; i < shapeCount; i++)
         {
            reader.Read(bytes, 0, Analyzer2dResult.TextSizeBytes);
            int index = BitConverter.ToInt32(bytes, Analyzer2dResult.IndexTextRegionInstanceID);
            double x = BitConverter.ToSingle(bytes, Analyzer2dResult.IndexTextX);
            double y = BitConverter.ToSingle(bytes, Analyzer2dResult.IndexTextY);
            // ReadString reads the length-prefixed text that directly follows the block.
            string text = reader.ReadString();

            TextShape shape = new TextShape(text, new Point(x, y));
            shapes.Add(shape);
         }

         shapesCollection.AddShapes(shapes);
      }
      #endregion Texts
      #endregion Shapes
   }
}
