/*
 * Describes one relation between analysis regions and stores it as a fixed-size binary header
 * followed by its argument list. Fill turns a region instance hierarchy into part-of pairs: each
 * top region gives a pair with parent 0. Walk then adds a parent/child pair for every nested part,
 * depth first. Write packs the text and number fields at fixed offsets into a 388-byte block and
 * then lets Arguments write itself. Read expects exactly that order.
 */
using System;
using System.Diagnostics;
using System.IO;
using Zenlelio.Micro.Analyzing.Regions;

namespace Zenlelio.Micro.Analyzing.InteractiveMeasurement
{
    [DebuggerDisplay("{GetDebugText()}")]
    internal class AnalysisRelation
    {
        /// <summary>
        /// Size of the header block only. Argument data written after it is not included, so
        /// GetByteCount gives the header size, not the whole record.
        /// </summary>
        private const int FixedSize = 388;

        /// <summary>
        /// Byte offsets inside the header: RelationType 0..31, Name 32..95, Description 96..123, ID
        /// 124..127, RoleArg1 132..163, RoleArg2 164..195, super ids 196..199 and 200..203. Bytes
        /// 128..131 and 204 onward stay zero.
        /// </summary>
        private const int IndexRelationType = 0;
        private const int IndexName = 32;
        private const int IndexDescription = 96;
        private const int IndexId = 124;
        private const int IndexRoleArg1 = 132;
        private const int IndexRoleArg2 = 164;
        private const int IndexSuperIdArg1 = 196;
        private const int IndexSuperIdArg2 = 200;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string relationType;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string name;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string description;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int id;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string roleArg1;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string roleArg2;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int idArg1;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int idArg2;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private AnalysisRelationArgumentCollection arguments;


        public AnalysisRelation()
        {
            // Text fields start empty rather than null, so Write always has strings to store.
            name = string.Empty;
            description = string.Empty;
            roleArg1 = string.Empty;
            roleArg2 = string.Empty;
            RelationType = string.Empty;
        }

        public AnalysisRelation(string name)
            : this()
        {
            Name = name;
        }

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

        public int ID
        {
            get
            {
                return id;
            }

            set
            {
                id = value;
            }
        }

        public string Description
        {
            get
            {
                return description;
            }

            set
            {
                description = value;
            }
        }

        public string RelationType
        {
            get
            {
                return relationType;
            }

            set
            {
                relationType = value;
            }
        }

        public string RoleArg1
        {
            get
            {
                return roleArg1;
            }

            set
            {
                roleArg1 = value;
            }
        }

        public string RoleArg2
        {
            get
            {
                return roleArg2;
            }

            set
            {
                roleArg2 = value;
            }
        }

        public int SuperIdArg1
        {
            get
            {
                return idArg1;
            }

            set
            {
                idArg1 = value;
            }
        }

        public int SuperIdArg2
        {
            get
            {
                return idArg2;
            }

            set
            {
                idArg2 = value;
            }
        }

        public AnalysisRelationArgumentCollection Arguments
        {
            get
            {
                // The list is created on first access, so a relation whose arguments are never
                // read holds no list.
                if (arguments == null)
                {
                    arguments = new AnalysisRelationArgumentCollection();
                }
                return arguments;
            }
        }


        public static int GetByteCount()
        {
            return FixedSize;
        }

        public void Fill(Region2dInstanceCollection rcoll)
        {
            // A null collection leaves the relation unchanged. Otherwise pairs are appended to any
            // already present, so calling Fill twice repeats them.
            if (rcoll == null)
            {
                return;
            }

            Description = "PartOf relation of the region instance hierarchy";
            RoleArg1 = "Parent";
            RoleArg2 = "Child";

            foreach (Region2dInstance n in rcoll)
            {
                Region2dInstance ri = n;
                // Parent id 0 marks a top-level region. Example: top region 5 with part 7, which
                // has part 9, yields (0,5), (5,7), (7,9).
                AnalysisRelationArgument arg = new AnalysisRelationArgument(0, ri.ID);
                Arguments.Add(arg);
                Walk(this, ri);
            }
        }

        public void Write(BinaryWriter writer)
        {
            // Fields are staged in a zeroed buffer, so unused bytes and short texts are padded
            // with zeros and the block always has the same length.
            byte[] buffer = new byte[FixedSize];

            using (BinaryWriter w = new BinaryWriter(new MemoryStream(buffer)))
            {
                // The third argument is the distance to the next field's offset, which bounds each
                // text slot. The role slots reuse IndexName because they are also 32 bytes wide.
                PersistanceHelper.WriteString(w, IndexRelationType, IndexName, RelationType);
                PersistanceHelper.WriteString(w, IndexName, IndexDescription - IndexName, Name);
                PersistanceHelper.WriteString(w, IndexDescription, IndexId - IndexDescription, Description);

                w.Seek(IndexId, SeekOrigin.Begin);
                // BinaryWriter stores four little-endian bytes here, which Read decodes with
                // BitConverter.
                w.Write(ID);

                PersistanceHelper.WriteString(w, IndexRoleArg1, IndexName, RoleArg1);
                PersistanceHelper.WriteString(w, IndexRoleArg2, IndexName, RoleArg2);

                w.Seek(IndexSuperIdArg1, SeekOrigin.Begin);
                w.Write(SuperIdArg1);
                w.Seek(IndexSuperIdArg2, SeekOrigin.Begin);
                w.Write(SuperIdArg2);
            }

            // The header goes first and the arguments directly after it; Read consumes them in the
            // same order.
            writer.Write(buffer);
            Arguments.Write(writer);
        }

        public void Read(BinaryReader reader)
        {
            byte[] buffer = new byte[FixedSize];
            // Reads the header block, then decodes each field at the same offsets that Write used.
            reader.Read(buffer, 0, FixedSize);

            RelationType = PersistanceHelper.StringFromUTF8Bytes(buffer, IndexRelationType);
            Name = PersistanceHelper.StringFromUTF8Bytes(buffer, IndexName);
            Description = PersistanceHelper.StringFromUTF8Bytes(buffer, IndexDescription);

            ID = BitConverter.ToInt32(buffer, IndexId);

            RoleArg1 = PersistanceHelper.StringFromUTF8Bytes(buffer, IndexRoleArg1);
            RoleArg2 = PersistanceHelper.StringFromUTF8Bytes(buffer, IndexRoleArg2);

            SuperIdArg1 = BitConverter.ToInt32(buffer, IndexSuperIdArg1);
            SuperIdArg2 = BitConverter.ToInt32(buffer, IndexSuperIdArg2);

            Arguments.Read(reader);
        }

        /// <summary>
        /// Recurses through Parts, adding each (parent id, child id) pair before descending, so a
        /// deep hierarchy uses one stack frame per level.
        /// </summary>
        private static void Walk(AnalysisRelation anarel, Region2dInstance ri)
        {
            foreach (Region2dInstance r in ri.Parts)
            {
                AnalysisRelationArgument arg = new AnalysisRelationArgument(ri.ID, r.ID);
                anarel.Arguments.Add(arg);
                Walk(anarel, r);
            }
        }

        /// <summary>
        /// Backs the DebuggerDisplay attribute, showing the name, argument count and both roles.
        /// </summary>
        private string GetDebugText()
        {
            return string.Format("AnalysisRelation: {0} = [{1}] ({2}, {3})", Name, Arguments.Count, RoleArg1, RoleArg2);
        }

    }
}
