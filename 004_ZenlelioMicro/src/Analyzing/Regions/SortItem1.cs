/*
 * Wraps a single 64-bit key so that region sort entries can be ordered by Heapsort<T> through
 * IKey.
 */
using Zenlelio.Micro.Analyzing.Interfaces;

namespace Zenlelio.Micro.Analyzing.Regions
{
  internal struct SortItem1 : IKey
  {
    /// <summary>
    /// Combined key.
    /// Hi32bit: colum  pos. X
    /// Lo32bit: row pos. Y
    /// </summary>
    private readonly long key;

    public SortItem1(long value)
    {
      key = value;
    }

    public long Key
    {
      get
      {
        return key;
      }
    }
  }
}
