/*
 * Holds how an image is split into tiles: tile counts per axis, overlap in percent per axis, and
 * upper limits on the tile counts. Instances are copied through the copy constructor, which Clone
 * uses, and are persisted as one XML element per value. Loading passes each current value as the
 * default, so elements missing from the XML leave that value unchanged. Saving writes
 * invariant-culture strings, so the result reads back the same under any locale.
 */
using System;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Processing
{
    public class RetileSettings : ICloneable, IXPersistable
    {
        /// <summary>
        /// These are the XML element names; changing one makes previously saved values load as the
        /// current ones instead.
        /// </summary>
        private static class IXPersistableNames
        {
            public const string TileCountX = "TileCountX";
            public const string TileCountY = "TileCountY";
            public const string OverlapXPercent = "OverlapXPercent";
            public const string OverlapYPercent = "OverlapYPercent";
            public const string MaxTileCountX = "MaxTileCountX";
            public const string MaxTileCountY = "MaxTileCountY";
        }

        /// <summary>
        /// None of the setters validates its value, so counts and percentages are stored as given,
        /// including zero or negative ones.
        /// </summary>
        private int tileCountX;

        private int tileCountY;

        private int overlapXPercent;

        private int overlapYPercent;

        private int maxTileCountX;

        private int maxTileCountY;

        /// <summary>
        /// The defaults describe a single untiled image with no overlap.
        /// </summary>
        public RetileSettings()
        {
            maxTileCountX = 500;        // 500x500 tiles = 250.000

            maxTileCountY = 500;

            tileCountX = 1;

            tileCountY = 1;

            overlapXPercent = overlapYPercent = 0;

        }

        /// <summary>
        /// Every field is a value type, so this is a full copy.
        /// </summary>
        public RetileSettings(RetileSettings other)
        {
            tileCountX = other.tileCountX;

            tileCountY = other.tileCountY;

            overlapXPercent = other.overlapXPercent;

            overlapYPercent = other.overlapYPercent;

            maxTileCountX = other.maxTileCountX;

            maxTileCountY = other.maxTileCountY;
        }

        public int TileCountX
        {
            get
            {
                return tileCountX;
            }

            set
            {
                tileCountX = value;
            }
        }

        public int TileCountY
        {
            get
            {
                return tileCountY;
            }

            set
            {
                tileCountY = value;
            }
        }

        public int OverlapXPercent
        {
            get
            {
                return overlapXPercent;
            }

            set
            {
                overlapXPercent = value;
            }
        }

        public int OverlapYPercent
        {
            get
            {
                return overlapYPercent;
            }

            set
            {
                overlapYPercent = value;
            }
        }

        /// <summary>
        /// Reading returns the larger of the two overlaps, so X 10 and Y 20 gives 20. Writing sets
        /// both axes to the same value, so a write followed by a read returns what was written.
        /// </summary>
        public int OverlapXYPercent
		{
			get
			{
				return Math.Max(overlapXPercent, overlapYPercent);
			}

			set
			{
				overlapXPercent = overlapYPercent = value;
			}
		}

		/// <summary>
		/// These upper bounds are kept alongside the counts; nothing here checks TileCountX against
		/// MaxTileCountX.
		/// </summary>
		public int MaxTileCountX
		{
			get
			{
				return maxTileCountX;
			}

			set
			{
				maxTileCountX = value;
			}
		}

		public int MaxTileCountY
		{
			get
			{
				return maxTileCountY;
			}

			set
			{
				maxTileCountY = value;
			}
		}

        /// <summary>
        /// Clone method of ICloneable interface
        /// </summary>
        /// <returns>created copy of instance</returns>
        public object Clone()
        {
            return new RetileSettings(this);
        }

        #region IXPersistable
        public void LoadFromXml(IXStorage st)
        {
            TileCountX = st.GetElementValue(IXPersistableNames.TileCountX, TileCountX);
            TileCountY = st.GetElementValue(IXPersistableNames.TileCountY, TileCountY);
            OverlapXPercent = st.GetElementValue(IXPersistableNames.OverlapXPercent, OverlapXPercent);
            OverlapYPercent = st.GetElementValue(IXPersistableNames.OverlapYPercent, OverlapYPercent);
            MaxTileCountX = st.GetElementValue(IXPersistableNames.MaxTileCountX, MaxTileCountX);
            MaxTileCountY = st.GetElementValue(IXPersistableNames.MaxTileCountY, MaxTileCountY);
        }

        /// <summary>
        /// All six elements are always written, so a save followed by a load restores every field.
        /// </summary>
        public void SaveToXml(IXStorage st)
        {
            st.AddElementValue(IXPersistableNames.TileCountX, PropertyConverter.GetInvariantStringFromInt32(TileCountX));
            st.AddElementValue(IXPersistableNames.TileCountY, PropertyConverter.GetInvariantStringFromInt32(TileCountY));
            st.AddElementValue(IXPersistableNames.OverlapXPercent, PropertyConverter.GetInvariantStringFromInt32(OverlapXPercent));
            st.AddElementValue(IXPersistableNames.OverlapYPercent, PropertyConverter.GetInvariantStringFromInt32(OverlapYPercent));
            st.AddElementValue(IXPersistableNames.MaxTileCountX, PropertyConverter.GetInvariantStringFromInt32(MaxTileCountX));
            st.AddElementValue(IXPersistableNames.MaxTileCountY, PropertyConverter.GetInvariantStringFromInt32(MaxTileCountY));
        }

        #endregion
    }
}
