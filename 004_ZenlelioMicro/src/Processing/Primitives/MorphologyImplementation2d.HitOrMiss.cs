/*
 * Decides convergence of a hit-or-miss sequence by counting set pixels in packed binary lines
 * before and after a pass. SetLookaheadGeometryForCompare must run first: SetTrigger(TwoShotFirst)
 * reads the geometry it stores to get the row range and the word masks. During the first shot
 * DoInOutPair sums the set bits of each input line in that range, and during the second shot those
 * of each output line. IsConverged compares the two totals. The single-shot mode throws
 * everywhere, and bits are counted with a 16-bit lookup table built on first use.
 */
#region Using namespace

using System;

#endregion

namespace Zenlelio.Micro.Processing.Primitives
{
    internal partial class MorphologyImplementation2d
    {
        private unsafe class HitOrMissLineCallBack : BinaryLineCallBack
        {
            /// <summary>
            /// Null until SetLookaheadGeometryForCompare runs; SetTrigger(TwoShotFirst) passes it
            /// to SetGeometryParameters.
            /// </summary>
            WorkArea2dGeometry lookaheadGeometry;

            /// <summary>
            /// Built on the first CountOnBits call; entry v holds the number of set bits in v, for
            /// v from 0 to 65535.
            /// </summary>
            byte[] bitCountTable16;

            /// <summary>
            /// Row range and word masks copied from the lookahead geometry; bits outside the masks
            /// are never counted.
            /// </summary>
            int y0;
            int y1;
            int firstValidWord;
            int lastValidWord;
            uint firstMask;
            uint lastMask;
            /// <summary>
            /// The totals are long although each line count is an int, so sums over many rows do
            /// not overflow int.
            /// </summary>
            long inputCount;
            long outputCount;

            public HitOrMissLineCallBack()
            {
                // Stays Pending until SetTrigger picks a shot. In Pending mode DoInOutPair counts
                // nothing and IsConverged returns false.
                TriggerMode = Trigger.Pending;
            }

            /// <summary>
            /// Each shot clears only its own total, so the input total survives into the second
            /// shot for the comparison. Only TwoShotFirst reloads the geometry, so both shots of a
            /// pass count over the same rows and columns.
            /// </summary>
            public override void SetTrigger(Trigger trigger)
            {
                HasConverged = true;
                // A sequence round counts before its first sweep and after its last one.
                TriggerMode = trigger == Trigger.HitMissFirst ? Trigger.TwoShotFirst : trigger == Trigger.HitMissLast ? Trigger.TwoShotSecond : trigger == Trigger.Normal ? Trigger.Pending : trigger;

                switch (TriggerMode)
                {
                    case Trigger.OneShot:
                        throw new ArgumentException("Trigger");

                    case Trigger.TwoShotFirst:
                        SetGeometryParameters(lookaheadGeometry);

                        inputCount = 0;
                        break;

                    case Trigger.TwoShotSecond:
                        outputCount = 0;

                        break;
                }

                return;
            }

            /// <summary>
            /// Lines outside y0..y1 are ignored. The first shot counts the line it reads; the
            /// second shot counts the line it has written.
            /// </summary>
            public override void DoInOutPair(int y, uint* input, uint* output)
            {
                switch (TriggerMode)
                {
                    case Trigger.OneShot:
                        {
                            throw new ArgumentException("Trigger");
                        }

                    case Trigger.TwoShotFirst:
                        {
                            if (y >= y0 && y <= y1)
                            {
                                inputCount += HitOrMissCountTheOnPixels(input);
                            }

                            break;
                        }

                    case Trigger.TwoShotSecond:
                        {
                            if (y >= y0 && y <= y1)
                            {
                                outputCount += HitOrMissCountTheOnPixels(output);
                            }

                            break;
                        }
                }

                return;
            }

            /// <summary>
            /// Only the totals are compared, so a pass that moves set pixels without changing their
            /// number also counts as converged. Calling this before the second shot throws.
            /// </summary>
            public override bool IsConverged()
            {
                var isConverged = false;

                switch (TriggerMode)
                {
                    case Trigger.OneShot:
                    case Trigger.TwoShotFirst:
                        throw new ArgumentException("Trigger");

                    case Trigger.TwoShotSecond:
                        isConverged = outputCount == inputCount;
                        break;
                }

                return isConverged;
            }

            public override void SetLookaheadGeometryForCompare(int iterations, WorkArea2dGeometry geometry)
            {
                lookaheadGeometry = geometry.LookaheadIterations(iterations);
                return;
            }

            /// <summary>
            /// Converts the geometry into first and last valid rows, words and bits.
            /// MakeCompareMasks turns the two bit positions into masks; the bit numbers themselves
            /// are not kept.
            /// </summary>
            void SetGeometryParameters(WorkArea2dGeometry geometry)
            {
                int y0;
                int y1;
                PackedLineDescriptor packedLineDescriptor;

                geometry.GetPackedLineRangeDescriptor(out y0, out y1, out packedLineDescriptor);
                this.y0 = y0;
                this.y1 = y1;

                int firstValidWord;
                int firstValidBit;
                int lastValidWord;
                int lastValidBit;

                packedLineDescriptor.FirstAndLastWordAndBit(out firstValidWord, out firstValidBit, out lastValidWord, out lastValidBit);
                this.firstValidWord = firstValidWord;
                this.lastValidWord = lastValidWord;

                uint firstMask;
                uint lastMask;
                MakeCompareMasks(firstValidBit, lastValidBit, out firstMask, out lastMask);
                this.firstMask = firstMask;
                this.lastMask = lastMask;

                return;
            }

            /// <summary>
            /// Masks clear bits outside the valid columns in the first and last words, and both
            /// masks apply when those are the same word. Zero words skip the table lookup.
            /// </summary>
            int HitOrMissCountTheOnPixels(uint* line)
            {
                var count = 0;

                uint tmp;
                if (lastValidWord == firstValidWord)
                {
                    tmp = line[firstValidWord] & firstMask & lastMask;

                    if (tmp != 0)
                    {
                        count += CountOnBits(tmp);
                    }
                }
                else
                {
                    tmp = line[firstValidWord] & firstMask;
                    if (tmp != 0)
                    {
                        count += CountOnBits(tmp);
                    }

                    for (int index = firstValidWord + 1; index < lastValidWord; ++index)
                    {
                        tmp = line[index];

                        if (tmp != 0)
                        {
                            count += CountOnBits(tmp);
                        }
                    }

                    tmp = line[lastValidWord] & lastMask;
                    if (tmp != 0)
                    {
                        count += CountOnBits(tmp);
                    }
                }

                return count;
            }

            /// <summary>
            /// Looks up the low and high 16 bits separately. Example: for 0x00010003 the low half
            /// 0x0003 gives 2, the high half 0x0001 gives 1, so the result is 3.
            /// </summary>
            int CountOnBits(uint packedWord)
            {
                if (bitCountTable16 == null)
                {
                    var size = 1 << 16;
                    bitCountTable16 = new byte[size];

                    for (var value = 0; value < size; ++value)
                    {
                        int onBits = 0;
                        var mask = (uint)1;

                        for (var i = 0; i < 16; ++i)
                        {
                            onBits += (value & mask) == 0 ? 0 : 1;
                            mask <<= 1;
                        }

                        bitCountTable16[value] = (byte)onBits;
                    }
                }

                var onBitsInWord = 0;
                var compareMask = (uint)0xFFFF;
                var valueWord = packedWord;
                for (var wordCount = 0; wordCount < 2; ++wordCount)
                {
                    onBitsInWord += bitCountTable16[valueWord & compareMask];
                    valueWord >>= 16;
                }

                return onBitsInWord;
            }
        }
    }
}
