/*
 * Describes shapes drawn for region instances and stores them in three nested levels. Every
 * ShapeItem writes its region instance ID first and each subclass appends its own int fields, so a
 * point takes 12 bytes and a line or rectangle 20. ShapeItems groups shapes of one region class
 * and one shape type behind a header of class ID, type and count. ShapeItemsCollection groups
 * those lists under a name and type, and ShapeItemsCollectionList wraps all collections in one
 * chunk with a 64-byte count block. Reading mirrors writing field for field, and only the type in
 * each list's header tells Read which subclass to build.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace Zenlelio.Micro.Analyzing
{

    /// <summary>
    /// base class for shape items (point, line, circle, rectangle, polygon)
    /// </summary>
    [DebuggerDisplay("{GetDebugText()}")]
    internal class ShapeItem
    {

        #region data

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int regionInstanceID;

        #endregion

        #region properties

        /// <summary>
        /// Gets and sets RegionInstanceID
        /// </summary>
        public int RegionInstanceID
        {
            get
            {
                return regionInstanceID;
            }
            set
            {
                regionInstanceID = value;
            }
        }

        #endregion

        #region methods

        /// <summary>
        /// Subclasses call this first and then write their own fields, so the instance ID always
        /// leads a shape's bytes and Read must take it in the same place.
        /// </summary>
        public virtual void Write(BinaryWriter writer)
        {
            writer.Write(RegionInstanceID);
        }

        public virtual void Read(BinaryReader reader)
        {
            RegionInstanceID = reader.ReadInt32();
        }
        #endregion

        #region debug

        private string GetDebugText()
        {
            return string.Format("ShapeItem: {0}", RegionInstanceID);
        }

        #endregion

    }

    /// <summary>
    /// A line given by its two end points, stored as X1, Y1, X2, Y2 after the instance ID.
    /// </summary>
    internal class ShapeItemLine : ShapeItem
    {

        private int x1;
        private int y1;
        private int x2;
        private int y2;

        /// <summary>
        /// Gets and sets X1
        /// </summary>
        public int X1
        {
            get
            {
                return x1;
            }
            set
            {
                x1 = value;
            }
        }

        /// <summary>
        /// Gets and sets Y1
        /// </summary>
        public int Y1
        {
            get
            {
                return y1;
            }
            set
            {
                y1 = value;
            }
        }

        /// <summary>
        /// Gets and sets X2
        /// </summary>
        public int X2
        {
            get
            {
                return x2;
            }
            set
            {
                x2 = value;
            }
        }

        /// <summary>
        /// Gets and sets Y2
        /// </summary>
        public int Y2
        {
            get
            {
                return y2;
            }
            set
            {
                y2 = value;
            }
        }

        public override void Write(BinaryWriter writer)
        {
            // Read also calls the base read first, so the field order here and in Read must match
            // exactly.
            base.Write(writer);
            writer.Write(X1);
            writer.Write(Y1);
            writer.Write(X2);
            writer.Write(Y2);
        }

        public override void Read(BinaryReader reader)
        {
            base.Read(reader);
            X1 = reader.ReadInt32();
            Y1 = reader.ReadInt32();
            X2 = reader.ReadInt32();
            Y2 = reader.ReadInt32();
        }

    }

    /// <summary>
    /// A single point: 12 bytes in all, the instance ID and then X and Y.
    /// </summary>
    internal class ShapeItemPoint : ShapeItem
    {

        private int x;
        private int y;

        /// <summary>
        /// Gets and sets X
        /// </summary>
        public int X
        {
            get
            {
                return x;
            }
            set
            {
                x = value;
            }
        }

        /// <summary>
        /// Gets and sets Y
        /// </summary>
        public int Y
        {
            get
            {
                return y;
            }
            set
            {
                y = value;
            }
        }

        public override void Write(BinaryWriter writer)
        {
            base.Write(writer);
            writer.Write(X);
            writer.Write(Y);
        }

        public override void Read(BinaryReader reader)
        {
            base.Read(reader);
            X = reader.ReadInt32();
            Y = reader.ReadInt32();
        }

    }

    internal class ShapeItemPolygon : ShapeItem
    {

        public override void Write(BinaryWriter writer)
        {
            base.Write(writer);
        }

        public override void Read(BinaryReader reader)
        {
            base.Read(reader);
        }

    }



    /// <summary>
    /// A rectangle stored after the instance ID as Left, Top, Width, Height, 20 bytes in all.
    /// </summary>
    internal class ShapeItemRectangle : ShapeItem
    {

        private int left;
        private int top;
        private int width;
        private int height;

        /// <summary>
        /// Gets and sets Left
        /// </summary>
        public int Left
        {
            get
            {
                return left;
            }
            set
            {
                left = value;
            }
        }

        /// <summary>
        /// Gets and sets Top
        /// </summary>
        public int Top
        {
            get
            {
                return top;
            }
            set
            {
                top = value;
            }
        }

        /// <summary>
        /// Gets and sets Width
        /// </summary>
        public int Width
        {
            get
            {
                return width;
            }
            set
            {
                width = value;
            }
        }

        /// <summary>
        /// Gets and sets Height
        /// </summary>
        public int Height
        {
            get
            {
                return height;
            }
            set
            {
                height = value;
            }
        }

        public override void Write(BinaryWriter writer)
        {
            base.Write(writer);
            writer.Write(Left);
            writer.Write(Top);
            writer.Write(Width);
            writer.Write(Height);
        }

        public override void Read(BinaryReader reader)
        {
            base.Read(reader);
            Left = reader.ReadInt32();
            Top = reader.ReadInt32();
            Width = reader.ReadInt32();
            Height = reader.ReadInt32();
        }
    }

    /// <summary>
    /// Shapes of one region class and one shape type. The type is stored once for the whole list,
    /// not per item.
    /// </summary>
    [DebuggerDisplay("{GetDebugText()}")]
    internal class ShapeItems : List<ShapeItem>
    {

        #region data

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int regionClassID;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private ShapeItemType shapeItemType;

        #endregion

        #region properties

        /// <summary>
        /// Gets and sets RegionClassID
        /// </summary>
        public int RegionClassID
        {
            get
            {
                return regionClassID;
            }
            set
            {
                regionClassID = value;
            }
        }

        /// <summary>
        /// Gets and sets ShapeItemType
        /// </summary>
        public ShapeItemType ShapeItemType
        {
            get
            {
                return shapeItemType;
            }
            set
            {
                shapeItemType = value;
            }
        }

        #endregion

        #region methods

        public void Write(BinaryWriter bw)
        {
            // The header is three ints, class ID, shape type and count, so an empty list still
            // takes 12 bytes.
            bw.Write(RegionClassID);
            bw.Write((int)ShapeItemType);
            bw.Write(Count);

            // No type tag is written per item, so every item must be the subclass that matches
            // ShapeItemType. Read rebuilds all of them as that one subclass, and an item of a
            // different size would throw every later field out of place.
            foreach (ShapeItem item in this)
            {
                item.Write(bw);
            }
        }

        public void Read(BinaryReader reader)
        {
            RegionClassID = reader.ReadInt32();
            int shapeItemType = reader.ReadInt32();
            ShapeItemType = (ShapeItemType)shapeItemType;
            int count = reader.ReadInt32();

            // The header type chooses the subclass. For example, a Line header with count 2
            // creates two ShapeItemLine items and reads 40 bytes for them.
            switch (ShapeItemType)
            {
                case ShapeItemType.Rectangle:
                    for (int index = 0; index < count; index++)
                    {
                        ShapeItemRectangle item = new ShapeItemRectangle();
                        item.Read(reader);
                        Add(item);
                    }
                    break;
                case ShapeItemType.Point:
                    for (int index = 0; index < count; index++)
                    {
                        ShapeItemPoint item = new ShapeItemPoint();
                        item.Read(reader);
                        Add(item);
                    }
                    break;
                case ShapeItemType.Line:
                    for (int index = 0; index < count; index++)
                    {
                        ShapeItemLine item = new ShapeItemLine();
                        item.Read(reader);
                        Add(item);
                    }
                    break;
                case ShapeItemType.Polygon:
                    for (int index = 0; index < count; index++)
                    {
                        ShapeItemPolygon item = new ShapeItemPolygon();
                        item.Read(reader);
                        Add(item);
                    }
                    break;
            }

        }
        #endregion

        #region debug

        private string GetDebugText()
        {
            return string.Format("ShapeItems: {0} ({1})", RegionClassID, Count);
        }

        #endregion

    }

    /// <summary>
    /// A named set of ShapeItems lists, with its own shape type stored next to the types in each
    /// list.
    /// </summary>
    [DebuggerDisplay("{GetDebugText()}")]
    internal class ShapeItemsCollection : List<ShapeItems>
    {

        #region data

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string name;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private ShapeItemType shapeItemType;

        #endregion

        #region properties

        /// <summary>
        /// Gets and sets Name
        /// </summary>
        public string Name
        {
            get
            {
                return name;
            }
            set
            {
                name = value;
            }
        }

        /// <summary>
        /// Gets and sets ShapeItemType
        /// </summary>
        public ShapeItemType ShapeItemType
        {
            get
            {
                return shapeItemType;
            }
            set
            {
                shapeItemType = value;
            }
        }

        #endregion

        #region methods

        public void Write(BinaryWriter bw)
        {
            // BinaryWriter.Write(string) stores a length prefix and then the text, which
            // ReadString expects. A null Name makes it throw, so Name must be set before writing.
            bw.Write(Name);
            bw.Write((int)ShapeItemType);
            // The count covers the ShapeItems lists, and each list then writes its own header and
            // items.
            bw.Write(Count);

            foreach (ShapeItems items in this)
            {
                items.Write(bw);
            }
        }

        public void Read(BinaryReader reader)
        {
            Name = reader.ReadString();
            int shapeItemType = reader.ReadInt32();
            ShapeItemType = (ShapeItemType)shapeItemType;
            int count = reader.ReadInt32();

            for (int index = 0; index < count; index++)
            {
                ShapeItems items = new ShapeItems();
                items.Read(reader);
                Add(items);
            }
        }
        #endregion

        #region debug

        private string GetDebugText()
        {
            return string.Format("ShapeItemsCollection: {0} ({1})", Name, Count);
        }

        #endregion

    }

    /// <summary>
    /// list of all shape items collections of an instance (all channels)
    /// </summary>
    [DebuggerDisplay("{GetDebugText()}")]
    internal class ShapeItemsCollectionList : List<ShapeItemsCollection>
    {

        #region constants

        /// <summary>
        /// The 64-byte block's first four bytes hold the collection count; the rest stays zero.
        /// </summary>
        private const int FixedSize = 64;
        private const int IndexCount = 0;

        #endregion

        #region methods

        /// <summary>
        /// store registered items with fixed size prefix
        /// </summary>
        /// <param name="writer"></param>
        public void Write(BinaryWriter writer)
        {
            // Only this outer level forms a chunk. The ShapeItemsCollection and ShapeItems inside
            // are written plainly, without prefixes of their own.
            long prefixPos = PersistanceHelper.WriteChunkPrefix(writer, Analyzer2dChunkType.ShapeItemsCollectionList);
            byte[] buffer = new byte[FixedSize];
            using (BinaryWriter bw = new BinaryWriter(new MemoryStream(buffer)))
            {
                bw.Seek(IndexCount, SeekOrigin.Begin);
                bw.Write(Count);
            }

            writer.Write(buffer);
            foreach (ShapeItemsCollection item in this)
            {
                item.Write(writer);
            }
			PersistanceHelper.WriteByteCountOfPrefix(writer, prefixPos);
		}

        /// <summary>
        /// read registered items with fixed size prefix
        /// </summary>
        /// <param name="reader"></param>
        public void Read(BinaryReader reader)
        {
            // The count from the fixed block decides how many collections are read, and each one
            // reads exactly the bytes it wrote.
            PersistanceHelper.ReadChunkPrefix(reader);
            byte[] buffer = new byte[FixedSize];
            reader.Read(buffer, 0, FixedSize);
            int count = BitConverter.ToInt32(buffer, IndexCount);
            for (int index = 0; index < count; index++)
            {
                ShapeItemsCollection item = new ShapeItemsCollection();
                item.Read(reader);
                Add(item);
            }
        }
        #endregion

        #region debug

        private string GetDebugText()
        {
            return string.Format("ShapeItemsCollectionList: ({0})", Count);
        }

        #endregion
    }
}
