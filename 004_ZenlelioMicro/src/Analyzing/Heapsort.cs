/*
 * Sorts the first n items of ra in place by ascending Key, using a max-heap. In the first phase l0
 * walks down from n / 2 to 0, sifting each item into place to build the heap. In the second phase
 * the heap top is moved behind the shrinking heap, and the displaced last item is sifted down from
 * the root. Items at index n and beyond are never touched.
 */
using Zenlelio.Micro.Analyzing.Interfaces;

namespace Zenlelio.Micro.Analyzing
{
  internal static class Heapsort<T> where T : IKey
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
          // Once a single item remains the array is sorted; this is also how a call with n equal
          // to 1 ends.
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

        ra[j0] = rra;
      }
    }
  }
}
