/*
 * Same max-heap sort as Heapsort<T>, for items whose key comes through IKey32. The first n
 * elements of ra end in ascending Key order, and equal keys keep no defined relative order. n must
 * not exceed ra.Length, since ra[n - 1] is read.
 */
using Zenlelio.Micro.Analyzing.Interfaces;

namespace Zenlelio.Micro.Analyzing
{
  internal static class HeapsortKey32<T> where T : IKey32
  {
    /// <summary>
    /// Sorts an array of keyed items.
    /// Heap sort.
    /// From NR in C.
    /// </summary>
    /// <param name="ra">ra</param>
    /// <param name="n">n</param>
    public static void Sort(T[] ra, int n)
    {
      // Error missing in NR in C.
      if (n < 1)
      {
        return;
      }

      int l0 = n / 2;
      while (true)
      {
        T rra;

        if (l0 > 0)
        {
          // Still in hiring phase.
          rra = ra[--l0];
        }
        else
        {
          // In retirement-and-promoton phase.
          n--;
          if (n == 0)
          {
            return;
          }

          // Clear a space at end of array
          rra = ra[n];

          // Retire the top of the heap into it.
          ra[n] = ra[0];
        }

        int j0 = l0;

        // Do the following loop until the array is filled with the heap
        var ir0 = l0 * 2 + 1;
        while (ir0 < n)
        {
          // Compare to the better underling.
          if (ir0 + 1 < n)
          {
            if (ra[ir0 + 1].Key > ra[ir0].Key)
            {
              ir0++;
            }
          }

          // else keep ir0
          if (ra[ir0].Key <= rra.Key)
          {
            break;
          }

          ra[j0] = ra[ir0];
          j0 = ir0;
          ir0 = j0 * 2 + 1;
        }

        // Drops the saved item into the hole left by the last promoted child, finishing one
        // sift-down.
        ra[j0] = rra;
      }
    }
  }
}
