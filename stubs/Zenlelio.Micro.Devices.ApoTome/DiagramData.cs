// Stand-in for the device host's calibration diagram data (ApoTome wizards): measured values over integer positions,
// the current position and the optimum (the position of the greatest value; of the least for a phase diagram, where the
// difference of two phase images is least when the phase step is one full grid period).
using System;
using System.Collections.Generic;

namespace Zenlelio.Micro.Devices.ApoTome
{
    public class DiagramData
    {
        private readonly List<KeyValuePair<int, double>> items;

        public DiagramData()
            : this(0, ApoTomeUtilities.DiagramDataType.Grid)
        {
        }

        /// <summary>A diagram with room for capacity values before it grows.</summary>
        public DiagramData(int capacity, ApoTomeUtilities.DiagramDataType type)
        {
            this.items = new List<KeyValuePair<int, double>>(Math.Max(0, capacity));
            this.Type = type;
        }

        public ApoTomeUtilities.DiagramDataType Type { get; private set; }

        public int MinX { get; set; }

        public int MaxX { get; set; }

        public int CurrentPosition { get; set; }

        public int Count
        {
            get { return this.items.Count; }
        }

        /// <summary>Index of the value at the current position; -1 when none is there.</summary>
        public int CurrentIndex
        {
            get { return this.IndexOf(this.CurrentPosition); }
        }

        public bool HasOptimum
        {
            get { return this.items.Count > 0; }
        }

        /// <summary>
        /// Position of the greatest value (grid sharpness), or of the least one in a phase diagram (the phase wizard's
        /// "minimum full phase"); the first one of equal values; the current position when empty.
        /// </summary>
        public int OptimumPosition
        {
            get
            {
                if (this.items.Count == 0)
                {
                    return this.CurrentPosition;
                }

                KeyValuePair<int, double> best = this.items[0];
                foreach (KeyValuePair<int, double> item in this.items)
                {
                    if (this.Type == ApoTomeUtilities.DiagramDataType.Phase ? item.Value < best.Value : item.Value > best.Value)
                    {
                        best = item;
                    }
                }

                return best.Key;
            }
        }

        /// <summary>Bottom of the value axis: 0, or the least value when one is negative.</summary>
        public double MinY
        {
            get
            {
                double min = 0d;
                foreach (KeyValuePair<int, double> item in this.items)
                {
                    min = Math.Min(min, item.Value);
                }

                return min;
            }
        }

        /// <summary>Greatest value (0 when empty).</summary>
        public double MaxY
        {
            get
            {
                double max = 0d;
                foreach (KeyValuePair<int, double> item in this.items)
                {
                    max = Math.Max(max, item.Value);
                }

                return max;
            }
        }

        /// <summary>Drops all values; the current position and the limits stay.</summary>
        public void Reset()
        {
            this.items.Clear();
        }

        /// <summary>Stores y at position x (replacing the value there), kept in the order of positions; x becomes current.</summary>
        public void AddOrReplaceItem(int x, double y)
        {
            int index = this.IndexOf(x);
            if (index >= 0)
            {
                this.items[index] = new KeyValuePair<int, double>(x, y);
            }
            else
            {
                int insertAt = 0;
                while (insertAt < this.items.Count && this.items[insertAt].Key < x)
                {
                    insertAt++;
                }

                this.items.Insert(insertAt, new KeyValuePair<int, double>(x, y));
            }

            this.CurrentPosition = x;
        }

        /// <summary>Position and value of the index-th value in the order of positions; false past the end.</summary>
        public bool GetItem(int index, out int x, out double y)
        {
            x = 0;
            y = 0d;
            if (index < 0 || index >= this.items.Count)
            {
                return false;
            }

            x = this.items[index].Key;
            y = this.items[index].Value;
            return true;
        }

        private int IndexOf(int x)
        {
            return this.items.FindIndex(item => item.Key == x);
        }
    }
}
