/*
 * Builds the filter taps for one level of a wavelet transform and adapts them for coarser levels.
 * The constructor fills one float array from fixed coefficient tables, choosing the decomposition
 * set or the reconstruction set. Two-band kernels (Haar and Daubechies) hold low-pass taps in the
 * first half and high-pass taps in the second. Dual-tree kernels hold four filters of equal length
 * back to back; for these the constructor at once reorders the array with OddEvenSort and keeps
 * the returned two-bit sign code. UpsampleFilter can then be called once per further level to
 * double the kernel with interleaved zeros; it replaces the array, so callers must read Kernel
 * again afterwards.
 */
using System;

namespace Zenlelio.Micro.Processing
{
  /// <summary>
  /// Holds one mutable kernel per instance. After construction the kernel is in table order for
  /// two-band wavelets and in even/odd order for dual-tree wavelets, and codedLHSum stays 0 in the
  /// two-band case.
  /// </summary>
  public class MallatFilter
  {
    /// <summary>
    /// Current taps. UpsampleFilter replaces this array rather than resizing it. Its length is 2N
    /// for an N-tap two-band wavelet and 4N for an N-tap dual-tree wavelet, doubled once for every
    /// upsampling.
    /// </summary>
    private float[] kernel;
    /// <summary>
    /// Sign code from OddEvenSort. Bit 0 is set when the first pair of dual-tree filters has a
    /// positive tap-by-tap product sum, and bit 1 when the second pair does. It is left at 0 for
    /// Haar and Daubechies kernels, which are not sorted.
    /// </summary>
    private byte codedLHSum;

    /// <summary>
    /// Fills the kernel for the given wavelet; a value with no table makes the Init method throw
    /// NotImplementedException. Example: Daubechies2 with reconstruction false gives 8 taps, 4
    /// low-pass followed by 4 high-pass, left in that order.
    /// </summary>
    public MallatFilter(Wavelet wavelet, bool reconstruction)
    {
      // Exactly one Init method runs, and both assign kernel on every path that does not throw, so
      // kernel is never null once construction succeeds.
      if (!reconstruction)
      {
        this.InitDecompositionKernerl(wavelet);
      }
      else
      {
        this.InitReconstructionKernel(wavelet);
      }

      // Covers every Wavelet value numerically at or above DualTreeComplex10, so this test depends
      // on the dual-tree members being declared after the two-band ones. It must follow the Init
      // call because it sorts the filled array in place.
      if (wavelet >= Wavelet.DualTreeComplex10)
      {
        // Passes the full length, so all four filters are reordered together. The two sums are
        // taken on the table layout, before any reordering.
        this.codedLHSum = OddEvenSort(this.kernel, this.kernel.Length);
      }
    }

    /// <summary>
    /// Returns the live array, not a copy. Writes through it change this filter, and a reference
    /// taken before UpsampleFilter keeps pointing at the old, shorter array.
    /// </summary>
    public float[] Kernel
    {
      get { return this.kernel; }
    }

    /// <summary>
    /// Set only by the constructor. UpsampleFilter does not recompute it.
    /// </summary>
    public byte CodedLHSum
    {
      get { return this.codedLHSum; }
    }

    /// <summary>
    /// Doubles the kernel by putting a zero next to each tap, so the same filter can be applied one
    /// level coarser. The flag picks the phase: true puts the taps on odd indices and false puts
    /// them on even indices. Example: [a, b, c, d] becomes [a, 0, b, 0, c, 0, d, 0] for false and
    /// [0, a, 0, b, 0, c, 0, d] for true. Tap j moves to 2j or 2j + 1, so each half and each
    /// quarter block keeps its relative place. Calling it k times multiplies the length by 2^k.
    /// </summary>
    public void UpsampleFilter(bool reconstruction)
    {
      int length = this.kernel.Length;
      int upsampledLength = length * 2;
      float[] original = new float[length];
      // Saves the old taps before the field is pointed at a new zero-filled array twice as long.
      this.kernel.CopyTo(original, 0);
      this.kernel = new float[upsampledLength];
      if (reconstruction)
      {
        int index = 0;
        // i is always 2 * index. The loop therefore stops after length pairs, and i + 1 reaches
        // upsampledLength - 1 but never goes past it.
        for (int i = 0; index < length; i += 2)
        {
          // Reconstruction phase: every tap lands one slot later than it does in the decomposition
          // branch.
          this.kernel[i] = 0.0f;
          this.kernel[i + 1] = original[index];
          index++;
        }
      }
      else
      {
        int index = 0;
        for (int i = 0; index < length; i += 2)
        {
          // Decomposition phase: tap index lands at the even position 2 * index, and the odd slot
          // after it stays zero.
          this.kernel[i] = original[index];
          this.kernel[i + 1] = 0.0f;
          index++;
        }
      }
    }

    /// <summary>
    /// Splits the first size entries of kernel in place, moving even-indexed taps to the first half
    /// and odd-indexed taps to the second half. It returns a two-bit code built from two product
    /// sums taken on the order before the split. size must be even; otherwise the last pass reads
    /// copy[size] and throws IndexOutOfRangeException. Entries at or beyond size are not touched.
    /// Because the method is static and public, it works on any array, not only this class's
    /// kernel.
    /// </summary>
    public static byte OddEvenSort(float[] kernel, int size)
    {
      float lowSum = 0.0f;
      float highSum = 0.0f;
      // Worked example for the 40-entry DualTreeComplex10 kernel: half = 20 and quarter = 10, so
      // the quarters are the four 10-tap filters at 0..9, 10..19, 20..29 and 30..39.
      int half = size >> 1;
      // When size is not a multiple of 4, the shifts round down and some trailing entries of each
      // half are left out of the sums. For example, size 6 gives half 3 and quarter 1, so entries
      // 2 and 5 are not used. Size 0 or 2 runs no iterations and gives a code of 0.
      int quarter = half >> 1;
      for (int index = 0; index < quarter; ++index)
      {
        // Pairs filter 0 with filter 1 tap by tap. In every dual-tree table here, filter 1 is
        // filter 0 in reverse order, so in the 40-entry example this is the sum of k[i] * k[9 -
        // i].
        lowSum  += kernel[index] * kernel[index + quarter];
        // Does the same for filters 2 and 3, which are also reverses of each other in every
        // dual-tree table. In the 40-entry example this is the sum of k[20 + i] * k[29 - i].
        highSum += kernel[half + index] * kernel[half + index + quarter];
      }

      // A full copy is needed because writes to kernel[target + half] land in the second half
      // before its original entries have been read.
      float[] copy = new float[size];
      Array.Copy(kernel, copy, size);
      int source = 0;
      int target = 0;
      // Each pass takes one even/odd pair, so target runs from 0 to half - 1. In the 40-entry
      // example, kernel[0..19] becomes old entries 0, 2, ..., 38 and kernel[20..39] becomes old
      // entries 1, 3, ..., 39. Because each filter length is even, the first half holds the even
      // taps of filters 0, 1, 2 and 3 in runs of five, and the second half holds their odd taps in
      // the same order.
      while (source < size)
      {
        kernel[target] = copy[source];
        kernel[target + half] = copy[source + 1];
        source += 2;
        ++target;
      }

      byte codedSum = 0;
      // Bit 0 comes from the first pair and bit 1 from the second, so the result is 0 to 3; for
      // example, 2 means only highSum was positive. A sum of exactly zero counts as not positive.
      codedSum |= lowSum > 0.0f ? (byte) 1 : (byte) 0;
      codedSum |= highSum > 0.0f ? (byte) 2 : (byte) 0;
      return codedSum;
    }

    /// <summary>
    /// Fills the reconstruction taps. In two-band layouts the high-pass filter follows the rule
    /// high[n] = (-1)^n * low[N - 1 - n] for n from 0 to N - 1. Dual-tree layouts have four equal
    /// filters with three rules: the second is the first in reverse order, the third is the second
    /// with its even positions negated, and the fourth is the third in reverse order.
    /// </summary>
    private void InitReconstructionKernel(Wavelet wavelet)
    {
      switch (wavelet)
      {
        // Each band has two taps: low-pass [a, a] and high-pass [a, -a], where a = 1/sqrt(2),
        // about 0.7071. The value is computed in double and narrowed to float.
        case Wavelet.Haar:
          this.kernel = new float[4];
          this.kernel[0] = (float) (1.0/Math.Sqrt(2.0));
          this.kernel[1] = (float) (1.0/Math.Sqrt(2.0));
          this.kernel[2] = (float) (1.0/Math.Sqrt(2.0));
          this.kernel[3] = (float) (-1.0/Math.Sqrt(2.0));
          break;
        // Entries 0..3 are low-pass and 4..7 are high-pass. For example, entry 4 equals entry 3
        // (-0.12940952), and entry 5 equals the negated entry 2, as the rule above requires.
        case Wavelet.Daubechies2:
          this.kernel = new float[8];
          this.kernel[0] = 0.4829629f;
          this.kernel[1] = 0.8365163f;
          this.kernel[2] = 0.22414386f;
          this.kernel[3] = -0.12940952f;
          this.kernel[4] = -0.12940952f;
          this.kernel[5] = -0.22414386f;
          this.kernel[6] = 0.8365163f;
          this.kernel[7] = -0.4829629f;
          break;
        // 12 entries: 6 low-pass taps, then 6 high-pass taps built by the same
        // reverse-and-alternate rule.
        case Wavelet.Daubechies3:
          this.kernel = new float[12];
          this.kernel[0] = 0.33267054f;
          this.kernel[1] = 0.8068915f;
          this.kernel[2] = 0.4598775f;
          this.kernel[3] = -0.13501102f;
          this.kernel[4] = -0.08544128f;
          this.kernel[5] = 0.035226293f;
          this.kernel[6] = 0.035226293f;
          this.kernel[7] = 0.08544128f;
          this.kernel[8] = -0.13501102f;
          this.kernel[9] = -0.4598775f;
          this.kernel[10] = 0.8068915f;
          this.kernel[11] = -0.33267054f;
          break;
        // 16 entries: 8 low-pass taps, then 8 high-pass taps; entry 8 equals entry 7 and entry 15
        // is the negated entry 0.
        case Wavelet.Daubechies4:
          this.kernel = new float[16];
          this.kernel[0] = 0.23037781f;
          this.kernel[1] = 0.71484655f;
          this.kernel[2] = 0.6308808f;
          this.kernel[3] = -0.02798377f;
          this.kernel[4] = -0.18703482f;
          this.kernel[5] = 0.030841382f;
          this.kernel[6] = 0.03288301f;
          this.kernel[7] = -0.010597402f;
          this.kernel[8] = -0.010597402f;
          this.kernel[9] = -0.03288301f;
          this.kernel[10] = 0.030841382f;
          this.kernel[11] = 0.18703482f;
          this.kernel[12] = -0.02798377f;
          this.kernel[13] = -0.6308808f;
          this.kernel[14] = 0.71484655f;
          this.kernel[15] = -0.23037781f;
          break;
        // 20 entries: 10 low-pass taps, then 10 high-pass taps.
        case Wavelet.Daubechies5:
          this.kernel = new float[20];
          this.kernel[0] = 0.1601024f;
          this.kernel[1] = 0.60382926f;
          this.kernel[2] = 0.72430855f;
          this.kernel[3] = 0.13842815f;
          this.kernel[4] = -0.2422949f;
          this.kernel[5] = -0.03224487f;
          this.kernel[6] = 0.0775715f;
          this.kernel[7] = -0.00624149f;
          this.kernel[8] = -0.012580752f;
          this.kernel[9] = 0.0033357253f;
          this.kernel[10] = 0.0033357253f;
          this.kernel[11] = 0.012580752f;
          this.kernel[12] = -0.00624149f;
          this.kernel[13] = -0.0775715f;
          this.kernel[14] = -0.03224487f;
          this.kernel[15] = 0.2422949f;
          this.kernel[16] = 0.13842815f;
          this.kernel[17] = -0.72430855f;
          this.kernel[18] = 0.60382926f;
          this.kernel[19] = -0.1601024f;
          break;
        // 24 entries: 12 low-pass taps, then 12 high-pass taps.
        case Wavelet.Daubechies6:
          this.kernel = new float[24];
          this.kernel[0] = 0.11154074f;
          this.kernel[1] = 0.4946239f;
          this.kernel[2] = 0.7511339f;
          this.kernel[3] = 0.31525034f;
          this.kernel[4] = -0.2262647f;
          this.kernel[5] = -0.12976687f;
          this.kernel[6] = 0.097501606f;
          this.kernel[7] = 0.027522866f;
          this.kernel[8] = -0.03158204f;
          this.kernel[9] = 0.0005538422f;
          this.kernel[10] = 0.0047772573f;
          this.kernel[11] = -0.0010773011f;
          this.kernel[12] = -0.0010773011f;
          this.kernel[13] = -0.0047772573f;
          this.kernel[14] = 0.0005538422f;
          this.kernel[15] = 0.03158204f;
          this.kernel[16] = 0.027522866f;
          this.kernel[17] = -0.097501606f;
          this.kernel[18] = -0.12976687f;
          this.kernel[19] = 0.2262647f;
          this.kernel[20] = 0.31525034f;
          this.kernel[21] = -0.7511339f;
          this.kernel[22] = 0.4946239f;
          this.kernel[23] = -0.11154074f;
          break;
        // 40 entries forming four 10-tap filters at 0..9, 10..19, 20..29 and 30..39. Entry 10
        // equals entry 9, and entry 20 is the negated entry 10, which matches the reversal and
        // sign rules above. After the constructor's sort this order no longer holds.
        case Wavelet.DualTreeComplex10:
          this.kernel = new float[40];
          this.kernel[0] = -0.0061818818f;
          this.kernel[1] = -0.0016896813f;
          this.kernel[2] = -0.10023122f;
          this.kernel[3] = 0.0008736227f;
          this.kernel[4] = 0.56365573f;
          this.kernel[5] = 0.76662844f;
          this.kernel[6] = 0.26383957f;
          this.kernel[7] = -0.10983605f;
          this.kernel[8] = -0.013975371f;
          this.kernel[9] = 0.051130407f;
          this.kernel[10] = 0.051130407f;
          this.kernel[11] = -0.013975371f;
          this.kernel[12] = -0.10983605f;
          this.kernel[13] = 0.26383957f;
          this.kernel[14] = 0.76662844f;
          this.kernel[15] = 0.56365573f;
          this.kernel[16] = 0.0008736227f;
          this.kernel[17] = -0.10023122f;
          this.kernel[18] = -0.0016896813f;
          this.kernel[19] = -0.0061818818f;
          this.kernel[20] = -0.051130407f;
          this.kernel[21] = -0.013975371f;
          this.kernel[22] = 0.10983605f;
          this.kernel[23] = 0.26383957f;
          this.kernel[24] = -0.76662844f;
          this.kernel[25] = 0.56365573f;
          this.kernel[26] = -0.0008736227f;
          this.kernel[27] = -0.10023122f;
          this.kernel[28] = 0.0016896813f;
          this.kernel[29] = -0.0061818818f;
          this.kernel[30] = -0.0061818818f;
          this.kernel[31] = 0.0016896813f;
          this.kernel[32] = -0.10023122f;
          this.kernel[33] = -0.0008736227f;
          this.kernel[34] = 0.56365573f;
          this.kernel[35] = -0.76662844f;
          this.kernel[36] = 0.26383957f;
          this.kernel[37] = 0.10983605f;
          this.kernel[38] = -0.013975371f;
          this.kernel[39] = -0.051130407f;
          break;
        // 56 entries forming four 14-tap filters starting at 0, 14, 28 and 42. After sorting, each
        // half holds 28 entries.
        case Wavelet.DualTreeComplex14:
          this.kernel = new float[56];
          this.kernel[0] = -0.0045568957f;
          this.kernel[1] = -0.005439476f;
          this.kernel[2] = 0.017025223f;
          this.kernel[3] = 0.023825385f;
          this.kernel[4] = -0.106711805f;
          this.kernel[5] = 0.011866092f;
          this.kernel[6] = 0.5688104f;
          this.kernel[7] = 0.75614566f;
          this.kernel[8] = 0.27529538f;
          this.kernel[9] = -0.11720389f;
          this.kernel[10] = -0.0388728f;
          this.kernel[11] = 0.034660347f;
          this.kernel[12] = -0.003883212f;
          this.kernel[13] = 0.0032531428f;
          this.kernel[14] = 0.0032531428f;
          this.kernel[15] = -0.003883212f;
          this.kernel[16] = 0.034660347f;
          this.kernel[17] = -0.0388728f;
          this.kernel[18] = -0.11720389f;
          this.kernel[19] = 0.27529538f;
          this.kernel[20] = 0.75614566f;
          this.kernel[21] = 0.5688104f;
          this.kernel[22] = 0.011866092f;
          this.kernel[23] = -0.106711805f;
          this.kernel[24] = 0.023825385f;
          this.kernel[25] = 0.017025223f;
          this.kernel[26] = -0.005439476f;
          this.kernel[27] = -0.0045568957f;
          this.kernel[28] = -0.0032531428f;
          this.kernel[29] = -0.003883212f;
          this.kernel[30] = -0.034660347f;
          this.kernel[31] = -0.0388728f;
          this.kernel[32] = 0.11720389f;
          this.kernel[33] = 0.27529538f;
          this.kernel[34] = -0.75614566f;
          this.kernel[35] = 0.5688104f;
          this.kernel[36] = -0.011866092f;
          this.kernel[37] = -0.106711805f;
          this.kernel[38] = -0.023825385f;
          this.kernel[39] = 0.017025223f;
          this.kernel[40] = 0.005439476f;
          this.kernel[41] = -0.0045568957f;
          this.kernel[42] = -0.0045568957f;
          this.kernel[43] = 0.005439476f;
          this.kernel[44] = 0.017025223f;
          this.kernel[45] = -0.023825385f;
          this.kernel[46] = -0.106711805f;
          this.kernel[47] = -0.011866092f;
          this.kernel[48] = 0.5688104f;
          this.kernel[49] = -0.75614566f;
          this.kernel[50] = 0.27529538f;
          this.kernel[51] = 0.11720389f;
          this.kernel[52] = -0.0388728f;
          this.kernel[53] = -0.034660347f;
          this.kernel[54] = -0.003883212f;
          this.kernel[55] = -0.0032531428f;
          break;
        // 64 entries forming four 16-tap filters starting at 0, 16, 32 and 48.
        case Wavelet.DualTreeComplex16:
          this.kernel = new float[64];
          this.kernel[0] = 0.00243035f;
          this.kernel[1] = -0.0002276522f;
          this.kernel[2] = -0.007202678f;
          this.kernel[3] = 0.018498683f;
          this.kernel[4] = 0.022289263f;
          this.kernel[5] = -0.11255889f;
          this.kernel[6] = 0.014637406f;
          this.kernel[7] = 0.5671345f;
          this.kernel[8] = 0.7563938f;
          this.kernel[9] = 0.27636865f;
          this.kernel[10] = -0.115911454f;
          this.kernel[11] = -0.037273895f;
          this.kernel[12] = 0.034914613f;
          this.kernel[13] = -7.144197E-05f;
          this.kernel[14] = -0.00044602278f;
          this.kernel[15] = -0.004761612f;
          this.kernel[16] = -0.004761612f;
          this.kernel[17] = -0.00044602278f;
          this.kernel[18] = -7.144197E-05f;
          this.kernel[19] = 0.034914613f;
          this.kernel[20] = -0.037273895f;
          this.kernel[21] = -0.115911454f;
          this.kernel[22] = 0.27636865f;
          this.kernel[23] = 0.7563938f;
          this.kernel[24] = 0.5671345f;
          this.kernel[25] = 0.014637406f;
          this.kernel[26] = -0.11255889f;
          this.kernel[27] = 0.022289263f;
          this.kernel[28] = 0.018498683f;
          this.kernel[29] = -0.007202678f;
          this.kernel[30] = -0.0002276522f;
          this.kernel[31] = 0.00243035f;
          this.kernel[32] = 0.004761612f;
          this.kernel[33] = -0.00044602278f;
          this.kernel[34] = 7.144197E-05f;
          this.kernel[35] = 0.034914613f;
          this.kernel[36] = 0.037273895f;
          this.kernel[37] = -0.115911454f;
          this.kernel[38] = -0.27636865f;
          this.kernel[39] = 0.7563938f;
          this.kernel[40] = -0.5671345f;
          this.kernel[41] = 0.014637406f;
          this.kernel[42] = 0.11255889f;
          this.kernel[43] = 0.022289263f;
          this.kernel[44] = -0.018498683f;
          this.kernel[45] = -0.007202678f;
          this.kernel[46] = 0.0002276522f;
          this.kernel[47] = 0.00243035f;
          this.kernel[48] = 0.00243035f;
          this.kernel[49] = 0.0002276522f;
          this.kernel[50] = -0.007202678f;
          this.kernel[51] = -0.018498683f;
          this.kernel[52] = 0.022289263f;
          this.kernel[53] = 0.11255889f;
          this.kernel[54] = 0.014637406f;
          this.kernel[55] = -0.5671345f;
          this.kernel[56] = 0.7563938f;
          this.kernel[57] = -0.27636865f;
          this.kernel[58] = -0.115911454f;
          this.kernel[59] = 0.037273895f;
          this.kernel[60] = 0.034914613f;
          this.kernel[61] = 7.144197E-05f;
          this.kernel[62] = -0.00044602278f;
          this.kernel[63] = 0.004761612f;
          break;
        // 72 entries forming four 18-tap filters starting at 0, 18, 36 and 54.
        case Wavelet.DualTreeComplex18:
          this.kernel = new float[72];
          this.kernel[0] = 0.0024118694f;
          this.kernel[1] = 0.0012775586f;
          this.kernel[2] = -0.0025761742f;
          this.kernel[3] = -0.0066287946f;
          this.kernel[4] = 0.031526376f;
          this.kernel[5] = 0.018156493f;
          this.kernel[6] = -0.12018854f;
          this.kernel[7] = 0.024550153f;
          this.kernel[8] = 0.56580806f;
          this.kernel[9] = 0.752816f;
          this.kernel[10] = 0.28090286f;
          this.kernel[11] = -0.11330589f;
          this.kernel[12] = -0.05327611f;
          this.kernel[13] = 0.04436522f;
          this.kernel[14] = 0.001283457f;
          this.kernel[15] = -0.011834795f;
          this.kernel[16] = 0.0012098942f;
          this.kernel[17] = -0.0022841275f;
          this.kernel[18] = -0.0022841275f;
          this.kernel[19] = 0.0012098942f;
          this.kernel[20] = -0.011834795f;
          this.kernel[21] = 0.001283457f;
          this.kernel[22] = 0.04436522f;
          this.kernel[23] = -0.05327611f;
          this.kernel[24] = -0.11330589f;
          this.kernel[25] = 0.28090286f;
          this.kernel[26] = 0.752816f;
          this.kernel[27] = 0.56580806f;
          this.kernel[28] = 0.024550153f;
          this.kernel[29] = -0.12018854f;
          this.kernel[30] = 0.018156493f;
          this.kernel[31] = 0.031526376f;
          this.kernel[32] = -0.0066287946f;
          this.kernel[33] = -0.0025761742f;
          this.kernel[34] = 0.0012775586f;
          this.kernel[35] = 0.0024118694f;
          this.kernel[36] = 0.0022841275f;
          this.kernel[37] = 0.0012098942f;
          this.kernel[38] = 0.011834795f;
          this.kernel[39] = 0.001283457f;
          this.kernel[40] = -0.04436522f;
          this.kernel[41] = -0.05327611f;
          this.kernel[42] = 0.11330589f;
          this.kernel[43] = 0.28090286f;
          this.kernel[44] = -0.752816f;
          this.kernel[45] = 0.56580806f;
          this.kernel[46] = -0.024550153f;
          this.kernel[47] = -0.12018854f;
          this.kernel[48] = -0.018156493f;
          this.kernel[49] = 0.031526376f;
          this.kernel[50] = 0.0066287946f;
          this.kernel[51] = -0.0025761742f;
          this.kernel[52] = -0.0012775586f;
          this.kernel[53] = 0.0024118694f;
          this.kernel[54] = 0.0024118694f;
          this.kernel[55] = -0.0012775586f;
          this.kernel[56] = -0.0025761742f;
          this.kernel[57] = 0.0066287946f;
          this.kernel[58] = 0.031526376f;
          this.kernel[59] = -0.018156493f;
          this.kernel[60] = -0.12018854f;
          this.kernel[61] = -0.024550153f;
          this.kernel[62] = 0.56580806f;
          this.kernel[63] = -0.752816f;
          this.kernel[64] = 0.28090286f;
          this.kernel[65] = 0.11330589f;
          this.kernel[66] = -0.05327611f;
          this.kernel[67] = -0.04436522f;
          this.kernel[68] = 0.001283457f;
          this.kernel[69] = 0.011834795f;
          this.kernel[70] = 0.0012098942f;
          this.kernel[71] = 0.0022841275f;
          break;
        // Any other Wavelet value, including one added to the enum without a table here, throws,
        // so no MallatFilter is built with a null kernel.
        default:
          throw new System.NotImplementedException();
      }
    }

    /// <summary>
    /// Fills the decomposition taps: every filter is its counterpart from InitReconstructionKernel
    /// in reverse order, in the same block layout. For two-band kernels this reverses each half.
    /// For example, the Daubechies2 low-pass 0.4829629, 0.8365163, 0.22414386, -0.12940952 becomes
    /// -0.12940952, 0.22414386, 0.8365163, 0.4829629. For dual-tree kernels the filters in each
    /// pair are already reverses of each other, so this amounts to swapping filter 0 with filter 1
    /// and filter 2 with filter 3.
    /// </summary>
    private void InitDecompositionKernerl(Wavelet wavelet)
    {
      switch (wavelet)
      {
        // Low-pass [a, a] and high-pass [-a, a]: the reconstruction high-pass reversed.
        case Wavelet.Haar:
          this.kernel = new float[4];
          this.kernel[0] = (float) (1.0/Math.Sqrt(2.0));
          this.kernel[1] = (float) (1.0/Math.Sqrt(2.0));
          this.kernel[2] = (float) (-1.0/Math.Sqrt(2.0));
          this.kernel[3] = (float) (1.0/Math.Sqrt(2.0));
          break;
        // In two-band decomposition layouts the high half follows high[n] = (-1)^(n+1) * low[N - 1
        // - n]. For example, entry 4 is the negated entry 3.
        case Wavelet.Daubechies2:
          this.kernel = new float[8];
          this.kernel[0] = -0.12940952f;
          this.kernel[1] = 0.22414386f;
          this.kernel[2] = 0.8365163f;
          this.kernel[3] = 0.4829629f;
          this.kernel[4] = -0.4829629f;
          this.kernel[5] = 0.8365163f;
          this.kernel[6] = -0.22414386f;
          this.kernel[7] = -0.12940952f;
          break;
        // Entries 0..5 are reconstruction entries 5..0, and entries 6..11 are reconstruction
        // entries 11..6.
        case Wavelet.Daubechies3:
          this.kernel = new float[12];
          this.kernel[0] = 0.035226293f;
          this.kernel[1] = -0.08544128f;
          this.kernel[2] = -0.13501102f;
          this.kernel[3] = 0.4598775f;
          this.kernel[4] = 0.8068915f;
          this.kernel[5] = 0.33267054f;
          this.kernel[6] = -0.33267054f;
          this.kernel[7] = 0.8068915f;
          this.kernel[8] = -0.4598775f;
          this.kernel[9] = -0.13501102f;
          this.kernel[10] = 0.08544128f;
          this.kernel[11] = 0.035226293f;
          break;
        // Same reversal over 16 entries; entry 8 is the negated entry 7.
        case Wavelet.Daubechies4:
          this.kernel = new float[16];
          this.kernel[0] = -0.010597402f;
          this.kernel[1] = 0.03288301f;
          this.kernel[2] = 0.030841382f;
          this.kernel[3] = -0.18703482f;
          this.kernel[4] = -0.02798377f;
          this.kernel[5] = 0.6308808f;
          this.kernel[6] = 0.71484655f;
          this.kernel[7] = 0.23037781f;
          this.kernel[8] = -0.23037781f;
          this.kernel[9] = 0.71484655f;
          this.kernel[10] = -0.6308808f;
          this.kernel[11] = -0.02798377f;
          this.kernel[12] = 0.18703482f;
          this.kernel[13] = 0.030841382f;
          this.kernel[14] = -0.03288301f;
          this.kernel[15] = -0.010597402f;
          break;
        // 20 entries; for example, entry 10 is the negated entry 9, -0.1601024.
        case Wavelet.Daubechies5:
          this.kernel = new float[20];
          this.kernel[0] = 0.0033357253f;
          this.kernel[1] = -0.012580752f;
          this.kernel[2] = -0.00624149f;
          this.kernel[3] = 0.0775715f;
          this.kernel[4] = -0.03224487f;
          this.kernel[5] = -0.2422949f;
          this.kernel[6] = 0.13842815f;
          this.kernel[7] = 0.72430855f;
          this.kernel[8] = 0.60382926f;
          this.kernel[9] = 0.1601024f;
          this.kernel[10] = -0.1601024f;
          this.kernel[11] = 0.60382926f;
          this.kernel[12] = -0.72430855f;
          this.kernel[13] = 0.13842815f;
          this.kernel[14] = 0.2422949f;
          this.kernel[15] = -0.03224487f;
          this.kernel[16] = -0.0775715f;
          this.kernel[17] = -0.00624149f;
          this.kernel[18] = 0.012580752f;
          this.kernel[19] = 0.0033357253f;
          break;
        // 24 entries, each half the reverse of the matching reconstruction half.
        case Wavelet.Daubechies6:
          this.kernel = new float[24];
          this.kernel[0] = -0.0010773011f;
          this.kernel[1] = 0.0047772573f;
          this.kernel[2] = 0.0005538422f;
          this.kernel[3] = -0.03158204f;
          this.kernel[4] = 0.027522866f;
          this.kernel[5] = 0.097501606f;
          this.kernel[6] = -0.12976687f;
          this.kernel[7] = -0.2262647f;
          this.kernel[8] = 0.31525034f;
          this.kernel[9] = 0.7511339f;
          this.kernel[10] = 0.4946239f;
          this.kernel[11] = 0.11154074f;
          this.kernel[12] = -0.11154074f;
          this.kernel[13] = 0.4946239f;
          this.kernel[14] = -0.7511339f;
          this.kernel[15] = 0.31525034f;
          this.kernel[16] = 0.2262647f;
          this.kernel[17] = -0.12976687f;
          this.kernel[18] = -0.097501606f;
          this.kernel[19] = 0.027522866f;
          this.kernel[20] = 0.03158204f;
          this.kernel[21] = 0.0005538422f;
          this.kernel[22] = -0.0047772573f;
          this.kernel[23] = -0.0010773011f;
          break;
        // Entries 0..9 here equal reconstruction entries 10..19, and entries 10..19 equal
        // reconstruction entries 0..9. The same swap holds between 20..29 and 30..39. The
        // constructor then sorts this array exactly as it sorts the reconstruction one.
        case Wavelet.DualTreeComplex10:
          this.kernel = new float[40];
          this.kernel[0] = 0.051130407f;
          this.kernel[1] = -0.013975371f;
          this.kernel[2] = -0.10983605f;
          this.kernel[3] = 0.26383957f;
          this.kernel[4] = 0.76662844f;
          this.kernel[5] = 0.56365573f;
          this.kernel[6] = 0.0008736227f;
          this.kernel[7] = -0.10023122f;
          this.kernel[8] = -0.0016896813f;
          this.kernel[9] = -0.0061818818f;
          this.kernel[10] = -0.0061818818f;
          this.kernel[11] = -0.0016896813f;
          this.kernel[12] = -0.10023122f;
          this.kernel[13] = 0.0008736227f;
          this.kernel[14] = 0.56365573f;
          this.kernel[15] = 0.76662844f;
          this.kernel[16] = 0.26383957f;
          this.kernel[17] = -0.10983605f;
          this.kernel[18] = -0.013975371f;
          this.kernel[19] = 0.051130407f;
          this.kernel[20] = -0.0061818818f;
          this.kernel[21] = 0.0016896813f;
          this.kernel[22] = -0.10023122f;
          this.kernel[23] = -0.0008736227f;
          this.kernel[24] = 0.56365573f;
          this.kernel[25] = -0.76662844f;
          this.kernel[26] = 0.26383957f;
          this.kernel[27] = 0.10983605f;
          this.kernel[28] = -0.013975371f;
          this.kernel[29] = -0.051130407f;
          this.kernel[30] = -0.051130407f;
          this.kernel[31] = -0.013975371f;
          this.kernel[32] = 0.10983605f;
          this.kernel[33] = 0.26383957f;
          this.kernel[34] = -0.76662844f;
          this.kernel[35] = 0.56365573f;
          this.kernel[36] = -0.0008736227f;
          this.kernel[37] = -0.10023122f;
          this.kernel[38] = 0.0016896813f;
          this.kernel[39] = -0.0061818818f;
          break;
        // 56 entries, with filters 0 and 1 and filters 2 and 3 swapped relative to the
        // reconstruction table.
        case Wavelet.DualTreeComplex14:
          this.kernel = new float[56];
          this.kernel[0] = 0.0032531428f;
          this.kernel[1] = -0.003883212f;
          this.kernel[2] = 0.034660347f;
          this.kernel[3] = -0.0388728f;
          this.kernel[4] = -0.11720389f;
          this.kernel[5] = 0.27529538f;
          this.kernel[6] = 0.75614566f;
          this.kernel[7] = 0.5688104f;
          this.kernel[8] = 0.011866092f;
          this.kernel[9] = -0.106711805f;
          this.kernel[10] = 0.023825385f;
          this.kernel[11] = 0.017025223f;
          this.kernel[12] = -0.005439476f;
          this.kernel[13] = -0.0045568957f;
          this.kernel[14] = -0.0045568957f;
          this.kernel[15] = -0.005439476f;
          this.kernel[16] = 0.017025223f;
          this.kernel[17] = 0.023825385f;
          this.kernel[18] = -0.106711805f;
          this.kernel[19] = 0.011866092f;
          this.kernel[20] = 0.5688104f;
          this.kernel[21] = 0.75614566f;
          this.kernel[22] = 0.27529538f;
          this.kernel[23] = -0.11720389f;
          this.kernel[24] = -0.0388728f;
          this.kernel[25] = 0.034660347f;
          this.kernel[26] = -0.003883212f;
          this.kernel[27] = 0.0032531428f;
          this.kernel[28] = -0.0045568957f;
          this.kernel[29] = 0.005439476f;
          this.kernel[30] = 0.017025223f;
          this.kernel[31] = -0.023825385f;
          this.kernel[32] = -0.106711805f;
          this.kernel[33] = -0.011866092f;
          this.kernel[34] = 0.5688104f;
          this.kernel[35] = -0.75614566f;
          this.kernel[36] = 0.27529538f;
          this.kernel[37] = 0.11720389f;
          this.kernel[38] = -0.0388728f;
          this.kernel[39] = -0.034660347f;
          this.kernel[40] = -0.003883212f;
          this.kernel[41] = -0.0032531428f;
          this.kernel[42] = -0.0032531428f;
          this.kernel[43] = -0.003883212f;
          this.kernel[44] = -0.034660347f;
          this.kernel[45] = -0.0388728f;
          this.kernel[46] = 0.11720389f;
          this.kernel[47] = 0.27529538f;
          this.kernel[48] = -0.75614566f;
          this.kernel[49] = 0.5688104f;
          this.kernel[50] = -0.011866092f;
          this.kernel[51] = -0.106711805f;
          this.kernel[52] = -0.023825385f;
          this.kernel[53] = 0.017025223f;
          this.kernel[54] = 0.005439476f;
          this.kernel[55] = -0.0045568957f;
          break;
        // 64 entries with the same pairwise swap; entry 16 equals entry 15.
        case Wavelet.DualTreeComplex16:
          this.kernel = new float[64];
          this.kernel[0] = -0.004761612f;
          this.kernel[1] = -0.00044602278f;
          this.kernel[2] = -7.144197E-05f;
          this.kernel[3] = 0.034914613f;
          this.kernel[4] = -0.037273895f;
          this.kernel[5] = -0.115911454f;
          this.kernel[6] = 0.27636865f;
          this.kernel[7] = 0.7563938f;
          this.kernel[8] = 0.5671345f;
          this.kernel[9] = 0.014637406f;
          this.kernel[10] = -0.11255889f;
          this.kernel[11] = 0.022289263f;
          this.kernel[12] = 0.018498683f;
          this.kernel[13] = -0.007202678f;
          this.kernel[14] = -0.0002276522f;
          this.kernel[15] = 0.00243035f;
          this.kernel[16] = 0.00243035f;
          this.kernel[17] = -0.0002276522f;
          this.kernel[18] = -0.007202678f;
          this.kernel[19] = 0.018498683f;
          this.kernel[20] = 0.022289263f;
          this.kernel[21] = -0.11255889f;
          this.kernel[22] = 0.014637406f;
          this.kernel[23] = 0.5671345f;
          this.kernel[24] = 0.7563938f;
          this.kernel[25] = 0.27636865f;
          this.kernel[26] = -0.115911454f;
          this.kernel[27] = -0.037273895f;
          this.kernel[28] = 0.034914613f;
          this.kernel[29] = -7.144197E-05f;
          this.kernel[30] = -0.00044602278f;
          this.kernel[31] = -0.004761612f;
          this.kernel[32] = 0.00243035f;
          this.kernel[33] = 0.0002276522f;
          this.kernel[34] = -0.007202678f;
          this.kernel[35] = -0.018498683f;
          this.kernel[36] = 0.022289263f;
          this.kernel[37] = 0.11255889f;
          this.kernel[38] = 0.014637406f;
          this.kernel[39] = -0.5671345f;
          this.kernel[40] = 0.7563938f;
          this.kernel[41] = -0.27636865f;
          this.kernel[42] = -0.115911454f;
          this.kernel[43] = 0.037273895f;
          this.kernel[44] = 0.034914613f;
          this.kernel[45] = 7.144197E-05f;
          this.kernel[46] = -0.00044602278f;
          this.kernel[47] = 0.004761612f;
          this.kernel[48] = 0.004761612f;
          this.kernel[49] = -0.00044602278f;
          this.kernel[50] = 7.144197E-05f;
          this.kernel[51] = 0.034914613f;
          this.kernel[52] = 0.037273895f;
          this.kernel[53] = -0.115911454f;
          this.kernel[54] = -0.27636865f;
          this.kernel[55] = 0.7563938f;
          this.kernel[56] = -0.5671345f;
          this.kernel[57] = 0.014637406f;
          this.kernel[58] = 0.11255889f;
          this.kernel[59] = 0.022289263f;
          this.kernel[60] = -0.018498683f;
          this.kernel[61] = -0.007202678f;
          this.kernel[62] = 0.0002276522f;
          this.kernel[63] = 0.00243035f;
          break;
        // 72 entries with the same pairwise swap; entry 18 equals entry 17.
        case Wavelet.DualTreeComplex18:
          this.kernel = new float[72];
          this.kernel[0] = -0.0022841275f;
          this.kernel[1] = 0.0012098942f;
          this.kernel[2] = -0.011834795f;
          this.kernel[3] = 0.001283457f;
          this.kernel[4] = 0.04436522f;
          this.kernel[5] = -0.05327611f;
          this.kernel[6] = -0.11330589f;
          this.kernel[7] = 0.28090286f;
          this.kernel[8] = 0.752816f;
          this.kernel[9] = 0.56580806f;
          this.kernel[10] = 0.024550153f;
          this.kernel[11] = -0.12018854f;
          this.kernel[12] = 0.018156493f;
          this.kernel[13] = 0.031526376f;
          this.kernel[14] = -0.0066287946f;
          this.kernel[15] = -0.0025761742f;
          this.kernel[16] = 0.0012775586f;
          this.kernel[17] = 0.0024118694f;
          this.kernel[18] = 0.0024118694f;
          this.kernel[19] = 0.0012775586f;
          this.kernel[20] = -0.0025761742f;
          this.kernel[21] = -0.0066287946f;
          this.kernel[22] = 0.031526376f;
          this.kernel[23] = 0.018156493f;
          this.kernel[24] = -0.12018854f;
          this.kernel[25] = 0.024550153f;
          this.kernel[26] = 0.56580806f;
          this.kernel[27] = 0.752816f;
          this.kernel[28] = 0.28090286f;
          this.kernel[29] = -0.11330589f;
          this.kernel[30] = -0.05327611f;
          this.kernel[31] = 0.04436522f;
          this.kernel[32] = 0.001283457f;
          this.kernel[33] = -0.011834795f;
          this.kernel[34] = 0.0012098942f;
          this.kernel[35] = -0.0022841275f;
          this.kernel[36] = 0.0024118694f;
          this.kernel[37] = -0.0012775586f;
          this.kernel[38] = -0.0025761742f;
          this.kernel[39] = 0.0066287946f;
          this.kernel[40] = 0.031526376f;
          this.kernel[41] = -0.018156493f;
          this.kernel[42] = -0.12018854f;
          this.kernel[43] = -0.024550153f;
          this.kernel[44] = 0.56580806f;
          this.kernel[45] = -0.752816f;
          this.kernel[46] = 0.28090286f;
          this.kernel[47] = 0.11330589f;
          this.kernel[48] = -0.05327611f;
          this.kernel[49] = -0.04436522f;
          this.kernel[50] = 0.001283457f;
          this.kernel[51] = 0.011834795f;
          this.kernel[52] = 0.0012098942f;
          this.kernel[53] = 0.0022841275f;
          this.kernel[54] = 0.0022841275f;
          this.kernel[55] = 0.0012098942f;
          this.kernel[56] = 0.011834795f;
          this.kernel[57] = 0.001283457f;
          this.kernel[58] = -0.04436522f;
          this.kernel[59] = -0.05327611f;
          this.kernel[60] = 0.11330589f;
          this.kernel[61] = 0.28090286f;
          this.kernel[62] = -0.752816f;
          this.kernel[63] = 0.56580806f;
          this.kernel[64] = -0.024550153f;
          this.kernel[65] = -0.12018854f;
          this.kernel[66] = -0.018156493f;
          this.kernel[67] = 0.031526376f;
          this.kernel[68] = 0.0066287946f;
          this.kernel[69] = -0.0025761742f;
          this.kernel[70] = -0.0012775586f;
          this.kernel[71] = 0.0024118694f;
          break;
        default:
          // As in InitReconstructionKernel, an unlisted value throws before kernel is assigned.
          throw new System.NotImplementedException();
      }
    }
  }
}
