/*
 * Keeps a growable table of ids, each paired with a count, and picks the entry with the highest
 * count. IdChanged records the current id in prevId and points prevIndex at that id's entry,
 * appending a new entry with count zero if the id is not yet present. The struct never increments
 * the per-entry counts; MaxId and MaxIndex read whatever counts are stored in the public ids
 * array. Because this is a struct, copies share one ids array but each has its own count, prevId
 * and prevIndex, and an Array.Resize in one copy is not seen by the others.
 */
#region Using directives

using System;

#endregion

namespace Zenlelio.Micro.Analyzing.Regions
{
    struct OverlapIds
    {
        int idCountMax;
        /// <summary>
        /// Set to the id passed to the latest IdChanged call, and 0xffff before any call.
        /// </summary>
        public int prevId;
        /// <summary>
        /// Index into ids of the entry for prevId, or -1 until the first IdChanged call.
        /// </summary>
        public int prevIndex;
        public OverlapId1[] ids;
        /// <summary>
        /// Number of used entries in ids, which can be smaller than the array length.
        /// </summary>
        public int count;
        public OverlapIds(int idCountMax)
        {
            this.count = 0;
            this.prevId = 0xffff;
            this.prevIndex = -1;
            this.idCountMax = idCountMax;
            this.ids = new OverlapId1[idCountMax];
        }
        /// <summary>
        /// The search is linear, so each distinct id is stored only once, and a repeated id just
        /// moves prevIndex back to its existing entry.
        /// </summary>
        public void IdChanged(int id)
        {
            Int32 ix;
            prevId = id;
            for (ix = 0; ix < count; ix++)
            {
                if (this.ids[ix].id == id)
                {
                    prevIndex = ix;
                    return;
                }
            }
            // Doubles the capacity until there is room for one more entry, keeping idCountMax
            // equal to the array length.
            while (count >= idCountMax)
            {
                idCountMax *= 2;
                Array.Resize(ref this.ids, idCountMax);
            }
            ids[count].id = id;
            ids[count].count = 0;
            prevIndex = count;
            count++;
        }
        /// <summary>
        /// Ties keep the first entry found because the comparison is strict, and when no entry has
        /// a positive count the entry at index 0 is returned. Example: counts 3, 5, 5 give the id
        /// at index 1.
        /// </summary>
        public int MaxId()
        {
            Int32 max = 0;
            Int32 ixMax = 0;
            for (int ix = 0; ix < count; ix++)
            {
                if (max < ids[ix].count)
                {
                    max = ids[ix].count;
                    ixMax = ix;
                }
            }
            return ids[ixMax].id;
        }
        /// <summary>
        /// Same selection rule as MaxId, but returns the position in ids instead of the stored id.
        /// </summary>
        public int MaxIndex()
        {
            Int32 max = 0;
            Int32 ixMax = 0;
            for (Int32 ix = 0; ix < count; ix++)
            {
                if (max < ids[ix].count)
                {
                    max = ids[ix].count;
                    ixMax = ix;
                }
            }
            return ixMax;
        }
        internal struct OverlapId1
        {
            public int id;
            public int count;

        }
    }
}
