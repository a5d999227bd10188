/*
 * PositionDefinition stores a sequence of positions in one of three forms: an interval (start plus
 * increment), an explicit list of doubles, or a binary list whose bytes come from a named
 * attachment. Each form is created on first access through its property, while the Has checks test
 * the backing fields. GetValue reads the first form present in the order binary list, list,
 * interval, whereas SaveToXml writes a single form chosen in the order interval, list, binary
 * list. Analyze and CheckMonotonicity rebuild the values through GetValue and pass them to
 * DoubleUtility.Analyze. Subclasses extend persistence through LoadFromXmlCore and SaveToXmlCore,
 * which run before the base forms are handled.
 */
using System;
using System.Collections.Generic;
using Zenlelio.Micro.Utilities;
using CyriTix;

namespace Zenlelio.Micro.Metadata
{
	/// <summary>
	/// Represents positions by an interval, a list of doubles or a binary list attachment.
	/// </summary>
	public class PositionDefinition : IXPersistable
	{
		private PositionInterval interval;
		private PositionList list;
		private PositionBinaryList binaryList;

		#region Properties

		/// <summary>
		/// Becomes true as soon as the Interval getter has been read once, because that getter
		/// allocates the field.
		/// </summary>
		public bool HasInterval
		{
			get { return this.interval != null; }
		}

		public PositionInterval Interval
		{
			get 
			{
				if (this.interval == null)
					this.interval = new PositionInterval();

				return this.interval;
			}
		}

		public bool HasList
		{
			// An allocated but empty list does not count, so reading List alone does not make this
			// true.
			get { return this.list != null && this.list.NumberOfValues > 0; }
		}

		public PositionList List
		{
			get 
			{
				if (this.list == null)
					this.list = new PositionList();

				return this.list;
			}
		}

		public bool HasBinaryList
		{
			// The binary list counts only once its Data has been assigned, for example by
			// SynchronizeFrom.
			get { return this.binaryList != null && this.binaryList.Data != null; }
		}

		public PositionBinaryList BinaryList
		{
			get 
			{
				if (this.binaryList == null)
					this.binaryList = new PositionBinaryList();

				return this.binaryList;
			}
		}

		public bool HasValidData
		{
			get { return this.HasBinaryList || this.HasList || this.HasInterval; }
		}

		/// <summary>
		/// Gets whether position list is in ascending (true), descending (false) or cannot be determined (null) order.
		/// </summary>
		public bool? IsAscending
		{
			get
			{
				if (HasInterval)
				{
					// A zero increment counts as ascending.
					return Interval.Increment >= 0;
				}
				else if (HasList && List.NumberOfValues >= 2)
				{
					return List.GetValue(0) <= List.GetValue(1);
				}
				else if (HasBinaryList && BinaryList.Data.Length >= sizeof(int) + 2 * (long)sizeof(double))
				{
					var first = GetValue(0);
					var second = GetValue(1);
					return first <= second;
				}

				return null;
			}
		}

		#endregion

        #region IPositionDefinition Members

        public double GetValue(int index)
        {
            // NaN is returned when no form holds data.
            double value = double.NaN;

            if (this.HasBinaryList)
            {
                value = this.binaryList.Data.ReadDouble(index + 1);
            }
            else if (this.HasList)
            {
                value = this.List.GetValue(index);
            }
            else if (this.HasInterval)
            {
                // For example, Start 2, Increment 0.5 and index 4 give 4.
                value = this.Interval.Start + index * this.Interval.Increment;
            }

            return value;
        }

        /// <summary>
        /// Sets the list, optionally trying to compact it to interval.
        /// </summary>
        /// <param name="listPositions">List positions to set.</param>
        public void SetListTryToCompact(IList<double> listPositions)
        {
            if (listPositions == null || listPositions.Count == 0)
                throw new ArgumentException("listPositions must be non-null and non-empty.");

            // A single value cannot define an increment, so it is kept as a list and any interval
            // is dropped.
            if (listPositions.Count == 1)
            {
                this.interval = null;
                this.List.SetValues(listPositions);
                return;
            }

            // Lists that are not linear within the 1e-15 tolerance are kept as given.
            var positions = DoubleUtility.Analyze(listPositions, 1e-15, false);
            // Nonlinear input is stored unchanged as a list.
            if ((positions & ListCategory.Linear) == 0)
            {
                this.interval = null;
                this.List.SetValues(listPositions);
                return;
            }

            // Compute increment and start from the linear trend.
            var fit = DoubleUtility.LinearTrendCoefficients(listPositions);
            // The list is dropped so that the interval is the only form left for GetValue and
            // SaveToXml; fit[0] is used as the increment and fit[1] as the start.
            this.list = null;
            this.Interval.Increment = fit[0];
            this.Interval.Start = fit[1];
        }

        #endregion

        #region ICloneable Members

        public PositionDefinition Clone()
        {
            var clone = new PositionDefinition();

            ClonePositionDefinitionItems(clone);

            return clone;
        }
        #endregion

        #region IXPersistable Members

        public void LoadFromXml(IXStorage st)
        {
            // Subclass data is loaded first, then only the first of Interval, List or BinaryList
            // found in storage is loaded into a fresh instance.
            LoadFromXmlCore(st);

            if (st.HasElement("Interval"))
            {
                this.interval = new PositionInterval();
                st.LoadElementData("Interval", this.interval);
            }
            else if (st.HasElement("List"))
            {
                this.list = new PositionList();
                st.LoadElementData("List", this.list);
            }
            else if (st.HasElement("BinaryList"))
            {
                this.binaryList = new PositionBinaryList();
                st.LoadElementData("BinaryList", this.binaryList);
            }
        }

        public void SaveToXml(IXStorage st)
        {
            SaveToXmlCore(st);

            // The flags ensure exactly one form is written and the elements of the other forms are
            // removed from storage.
            var isInterval = this.HasInterval;
            var isList = !isInterval && this.HasList;
            var isBinary = !isInterval && !isList && this.HasBinaryList;
            st.SaveElementDataOrRemoveElement("Interval", this.interval, isInterval);
            st.SaveElementDataOrRemoveElement("List", this.list, isList);
            st.SaveElementDataOrRemoveElement("BinaryList", this.binaryList, isBinary);
        }
        #endregion

        #region IPositionBinaryAttachments Members

		/// <summary>
		/// Synchronizes object from the attachment collection.
		/// </summary>
		/// <param name="attachments">Attachment collection.</param>
		/// <param name="name">Name of the attachment.</param>
        public void SynchronizeFrom(BinaryDataCollection attachments, string name)
        {
            // Must handle as PositionBinaryList.
            if (this.binaryList != null)
            {
                // Only an already existing binary list receives the attachment; none is created
                // here.
                this.binaryList.Data = attachments.Find(name);
            }
        }
        #endregion

        #region Other methods

        public void Clear()
        {
            this.interval = null;
            this.list = null;
            this.binaryList = null;
        }

        public ListCategory Analyze()
        {
            // The value count comes from the list, or from the binary length minus the leading int
            // divided by the size of a double; for example, 28 bytes give 3 values.
            var count = this.HasList ? List.NumberOfValues : (this.HasBinaryList ? (binaryList.Data.Length - sizeof(int)) / sizeof(double) : 0);

            // An interval alone is classified from the sign of its increment without sampling any
            // values.
            if (this.HasInterval && count == 0)
            {
                return ListCategory.Monotonic | ListCategory.Linear |
                    (interval.Increment > 0 ? ListCategory.Ascending : (interval.Increment < 0 ? ListCategory.Descending : ListCategory.Constant));
            }

            var values = new List<double>();
            for (var i = 0; i < count; i++)
                values.Add(GetValue(i));

            return DoubleUtility.Analyze(values, 1e-15, true);
        }

        public bool CheckMonotonicity()
        {
            var count = this.HasList ? List.NumberOfValues : (this.HasBinaryList ? (binaryList.Data.Length - sizeof(int)) / sizeof(double) : 0);

            // An interval alone is treated as monotonic, including a zero increment.
            if (this.HasInterval && count == 0)
            {
                return true;
            }

            var values = new List<double>();
            for (var i = 0; i < count; i++)
                values.Add(GetValue(i));

            var attr = DoubleUtility.Analyze(values, 1e-15, true);
            return (attr & ListCategory.Monotonic) != 0;
        }
        #endregion

        #region Virtual protected methods

        /// <summary>
        /// Called by LoadFromXml before the base forms are read.
        /// </summary>
        protected virtual void LoadFromXmlCore(IXStorage st)
        {
        }

        /// <summary>
        /// Called by SaveToXml before the base forms are written, so an override can remove
        /// elements or add its own.
        /// </summary>
        protected virtual void SaveToXmlCore(IXStorage st)
        {
        }
        #endregion

        #region Private helpers

        /// <summary>
        /// Each present form is cloned separately, and forms that are absent stay null in the
        /// clone; the method is protected so that subclasses can reuse it from their own Clone
        /// methods.
        /// </summary>
        protected void ClonePositionDefinitionItems(PositionDefinition clone)
        {
            if (this.interval != null)
                clone.interval = this.interval.Clone();

            if (this.list != null)
                clone.list = this.list.Clone();

            if (this.binaryList != null)
                clone.binaryList = this.binaryList.Clone();
        }
        #endregion
    }
}
