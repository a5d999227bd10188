/*
 * Keeps a list of named Regions2d groups for one image, with lookups by name, add-or-replace by
 * name, a merge from another collection, and operations that pass image size, translation and ID
 * reassignment on to every group. New groups take IDs from a private counter that starts at 0 and
 * only goes up, and generated names are built from the same number. Replacing an item through
 * SetItem moves the PropertyChanged subscription from the old group to the new one, while removing
 * or clearing drops it. Each change event from a subscribed group raises the private modification
 * count by one.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Diagnostics;

namespace Zenlelio.Micro.Analyzing.Regions
{
    /// <summary>
    /// Represents a collection of Regions2d elements.
    /// </summary>
    [Serializable]
    [DebuggerDisplay("{GetDebugText()}")]
    public class Regions2dCollection : BindableObjectCollection<Regions2d>
    {
        /// <summary>
        /// The regions identifier used for new regions.
        /// </summary>
        private int curID;
        /// <summary>
        /// The modification count.
        /// </summary>
        private int modificationCount;

        /// <summary>
        /// Initializes a new instance of the <see cref="Regions2dCollection"/> class.
        /// </summary>
        public Regions2dCollection()
        {
            // curID is the next ID handed out by GenerateRegionNameAndID; both counters start at
            // zero.
            this.curID = 0;
            this.modificationCount = 0;
        }

        /// <summary>
        /// Gets the width, in pixels, of the base image.
        /// </summary>
        /// <value>
        /// See the description.
        /// </value>
        public int ImageWidth
        {
            get
            {
                // An empty collection reports a width of 0; otherwise the first group's width
                // stands for all, since SetImageSize gives every group the same size.
                if (this.Count < 1)
                    return 0;
                return this[0].ImageWidth;
            }
        }

        /// <summary>
        /// Gets the height, in pixels, of the base image.
        /// </summary>
        /// <value>
        /// See the description.
        /// </value>
        public int ImageHeight
        {
            get
            {
                // Same rule as ImageWidth: 0 when empty, else the first group's height.
                if (this.Count < 1)
                    return 0;
                return this[0].ImageHeight;
            }
        }
        /// <summary>
        /// Gets the Regions2d with the specified name.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <returns>The object, or null if the object with the specified name doesn't exist.</returns>
        public Regions2d this[string name]
        {
            get
            {
                int n = this.Count;
                // Linear scan with case-sensitive string equality; the first group whose Name
                // matches wins, and null is returned when none does.
                for (int i = 0; i < n; i++)
                {
                    if (this[i].Name == name)
                        return this[i];
                }
                return null;
            }
        }
        /// <summary>
        /// Sets the size of the image.
        /// </summary>
        /// <param name="width">The width.</param>
        /// <param name="height">The height.</param>
        public void SetImageSize(int width, int height)
        {
            int n = this.Count;
            // Null entries are skipped; every other group receives the same width and height.
            for (int i = 0; i < n; i++)
            {
                Regions2d item = this[i];
                if (item != null)
                    item.SetImageSize(width, height);
            }
        }
        /// <summary>
        /// Determines whether this instance contains element with the specified name.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <returns>
        ///   <c>true</c> if it exists element with the specified name; otherwise, <c>false</c>.
        /// </returns>
        public bool Contains(string name)
        {
            int n = this.Count;
            // Uses the same case-sensitive name match as the name indexer.
            for (int i = 0; i < n; i++)
            {
                if (this[i].Name == name)
                    return true;
            }
            return false;
        }

        private string GetDebugText()
        {
            string txt = string.Format("Regions2dCollection: Count={0}: ", this.Count);
            for (int i = 0; i < this.Count; i++)
            {
                var item = this[i];
                txt += string.Format(" [{0} Name={1} ID={2} Count={3}]", i, item.Name, item.ID, item.Regions.Count);
            }
            return txt;
        }

        #region Add, Remove region

        /// <summary>
        /// Adds a region with the specified key.
        /// </summary>
        /// <param name="key">The key of the region.</param>
        /// <param name="id">The unique identifier of the region.</param>
        public Regions2d Add(string key, int id)
        {
            // Goes through AddOrReplace, so an existing group with the same key is replaced in
            // place rather than duplicated.
            Regions2d regs = new Regions2d(key, id);
            return this.AddOrReplace(regs);
        }

        /// <summary>
        /// Adds a Regions2d with the specified key. The ID is generated by the Regions2dCollection.
        /// </summary>
        /// <param name="key">The key of the region.</param>
        /// <returns>The new Regions2d.</returns>
        public Regions2d Add(string key)
        {
            // Only the generated ID is used; the generated name is discarded and the caller's key
            // becomes the name, though the ID counter still advances.
            string name;
            int idnew;
            this.GenerateRegionNameAndID(out name, out idnew);
            return this.Add(key, idnew);
        }

        /// <summary>
        /// Adds a Regions2d with automatically generated name and id.
        /// </summary>
        /// <returns>The new Regions2d.</returns>
        public Regions2d Add()
        {
            string name;
            int idnew;
            // Example: on a new collection the first call yields ID 0 and name "xregs0", and the
            // second yields ID 1 and "xregs1".
            this.GenerateRegionNameAndID(out name, out idnew);
            return this.Add(name, idnew);
        }

        /// <summary>
        /// Adds the specified new Regions2d to the collection or if there already exists a element with
        /// the same key then as a replacement for the previous. The Regions2dCollection will assume the ownership of the instance of the
        /// input parameter.
        /// </summary>
        /// <param name="item">The regions.</param>
        public Regions2d Add(Regions2d item)
        {
            return this.AddOrReplace(item);
        }

        /// <summary>
        /// Adds or replaces.
        /// </summary>
        /// <param name="item">The item.</param>
        public Regions2d AddOrReplace(Regions2d item)
        {
            // For each stored group the equality check comes first, so adding a group that is
            // already present changes nothing; otherwise a name match replaces that position.
            // Example: with groups named "a" and "b", adding a new group named "b" replaces index
            // 1 and the count stays 2.
            int n = this.Count;
            for (int i = 0; i < n; i++)
            {
                Regions2d itemold = this[i];
                if (itemold == item)
                    return item;
                if (itemold.Name == item.Name)
                {
                    this.SetItem(i, item);
                    return item;
                }
            }
            ((Collection<Regions2d>)this).Add(item);

            return item;
        }

        public void Add(Regions2dCollection src)
        {
            // Merges groups by name: a missing name is first created with the source group's ID,
            // and then the source group is passed to the target group's Add.
            foreach (var xitem in src)
            {
                if (xitem == null)
                    continue;

                // Add or replace.
                string name = xitem.Name;
                int id = xitem.ID;
                if (!this.Contains(name))
                    this.Add(name, id);

                Regions2d item = this[name];
                item.Add(xitem);                
            }   
        }

        /// <summary>
        /// Removes the Regions2d with the specified name.
        /// </summary>
        /// <param name="name">The name.</param>
        public void Remove(string name)
        {
            int n = this.Count;
            for (int i = 0; i < n; i++)
            {
                // Only the first group with a matching name is removed; Collection.Remove then
                // goes through RemoveItem, which drops the event subscription.
                if (this[i].Name == name)
                {
                    this.Remove(this[i]);
                    return;
                }
            }
        }

        #endregion

        #region Get and Reassign IDs

        /// <summary>
        /// Reassigns the IDs for all collection items beginning with 1.
        /// </summary>
        public void ReassignIDs()
        {
            int n = this.Count;
            for (int i = 0; i < n; i++)
            {
                Regions2d item = this[i];
                if (item != null)
                {
                    // Each group's counter is reset to 0 before the group's own ReassignIDs runs.
                    item.CurrentID = 0;
                    item.ReassignIDs();
                }
            }
        }

        #endregion

        #region SubPixel support 

        /// <summary>
        /// Runs the specified translation. In pixel units.
        /// </summary>
        /// <param name="deltax">Delta x [pxl].</param>
        /// <param name="deltay">Delta y [pxl].</param>
        public void Translate(double deltax, double deltay)
        {
            // A zero shift in both directions leaves every group untouched.
            if (deltax == 0 && deltay == 0)
                return;

            int n = this.Count;
            for (int i = 0; i < n; i++)
            {
                Regions2d item = this[i];
                if (item != null)
                    item.Translate(deltax, deltay);
            }
        }

        #endregion

        protected override void InsertItem(int index, Regions2d item)
        {
            if (item != null)
                item.PropertyChanged += new PropertyChangedEventHandler(pc_PropertyChanged);
            base.InsertItem(index, item);
        }

        protected override void RemoveItem(int index)
        {
            // The item is read before the base removal, because afterwards the index refers to the
            // next item.
            Regions2d r = this[index];
            if (r != null)
                r.PropertyChanged -= new PropertyChangedEventHandler(pc_PropertyChanged);
            base.RemoveItem(index);
        }

        protected override void ClearItems()
        {
            // Unsubscribes while the items are still in the list; after base.ClearItems they can
            // no longer be reached.
            foreach (Regions2d item in this)
            {
                if (item != null)
                    item.PropertyChanged -= new PropertyChangedEventHandler(pc_PropertyChanged);
            }
            base.ClearItems();
        }

        protected override void SetItem(int index, Regions2d item)
        {
            // The old item must be read before base.SetItem overwrites the slot.
            Regions2d itemold = this[index];
            if (itemold != null)
                itemold.PropertyChanged -= new PropertyChangedEventHandler(pc_PropertyChanged);
            if (item != null)
                item.PropertyChanged += new PropertyChangedEventHandler(pc_PropertyChanged);
            base.SetItem(index, item);
        }

        private void GenerateRegionNameAndID(out string name, out int idnew)
        {
            // Post-increment: the current value is returned and the counter moves on, so generated
            // IDs never repeat within one collection.
            idnew = curID++;
            name = string.Format("xregs{0}", idnew);
        }

        private void pc_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Counts every property change event from subscribed groups, whatever property
            // changed.
            this.modificationCount++;
        }
    }
}
