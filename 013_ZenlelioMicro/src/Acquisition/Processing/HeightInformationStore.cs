/*
 * Keeps Z-position information keyed by the S and M indices in a concurrent dictionary, until the
 * matching stack items have been collected. Each key may be added only once. Enumeration passes
 * each entry with its expected item count, the sum of its confocal and widefield plane counts. The
 * Key struct defined here is also the key type used by ProcessingItemStore.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace Zenlelio.Micro.Acquisition.Processing
{
    internal class HeightInformationStore
    {
        private ConcurrentDictionary<Key, IGetPositionForVitroZStack> store;

        public HeightInformationStore()
        {
            this.store = new ConcurrentDictionary<Key, IGetPositionForVitroZStack>();
        }

        public void AddHeightInformation(int indexS, int indexM, IGetPositionForVitroZStack getPosition)
        {
            // A second add for the same S and M pair throws rather than replacing the first entry.
            var success = store.TryAdd(new Key(indexS, indexM), getPosition);
            if (!success)
                throw new InvalidOperationException("Duplicate HeightInformation encountered.");
        }

        public void EnumHeightAndNumberOfZs(Func<int, int, int, IGetPositionForVitroZStack, bool> func)
        {
            // The loop enumerates the concurrent dictionary directly, so the callback may add or
            // remove entries while it runs without causing an exception.
            foreach (var kv in store)
            {
                var totalNumberOfZsExpected = kv.Value.GetNumberOfZs(VitroZStackType.Confocal) +
                                              kv.Value.GetNumberOfZs(VitroZStackType.Widefield);
                // The callback's return value decides whether enumeration goes on; false stops
                // after the current entry.
                var @continue = func(kv.Key.IndexS, kv.Key.IndexM, totalNumberOfZsExpected, kv.Value);
                if (!@continue)
                    return;
            }
        }

        public bool TryRemove(int indexS, int indexM)
        {
            IGetPositionForVitroZStack getPosition;
            return store.TryRemove(new Key(indexS, indexM), out getPosition);
        }
    }

    /// <summary>
    /// Value key made of the S and M indices. Equality and ordering use both fields, with S
    /// compared first.
    /// </summary>
    internal struct Key : IComparable<Key>
    {
        private readonly int indexS;
        private readonly int indexM;

        public Key(int s, int m)
        {
            this.indexM = m;
            this.indexS = s;
        }

        public int IndexS
        {
            get { return indexS; }
        }

        public int IndexM
        {
            get { return indexM; }
        }

        public override int GetHashCode()
        {
            // Example: S=1, M=2 gives 0x20001 XOR 0x10002 = 0x30003. Swapping S and M gives the
            // same hash, and Equals tells such keys apart.
            return (indexM << 16 | indexS & 0xFFFF) ^ (indexS << 16 | indexM & 0xFFFF);
        }

        public override bool Equals(object obj)
        {
            if (!(obj is Key))
                return false;

            var other = (Key) obj;
            return other.indexS == indexS &&
                   other.indexM == indexM;
        }

        public int CompareTo(Key other)
        {
            var result = indexS.CompareTo(other.indexS);
            if (result != 0)
                return result;
            return indexM.CompareTo(other.indexM);
        }
    }
}
