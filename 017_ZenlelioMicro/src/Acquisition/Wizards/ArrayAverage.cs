/*
 * Smooths a one-dimensional array with a centered moving-box average, repeated iStrength times;
 * the byte, int, float and double overloads share one algorithm. Each call clamps the window and
 * answers trivial cases with a plain copy. Each pass then averages the left edge over a growing
 * window, slides a running sum across the middle and averages the right edge over a shrinking
 * window. Passes alternate between the caller's output array and a per-type scratch buffer that
 * the instance keeps between calls. Input and output may be the same array.
 */
using System;
using Zenlelio.Micro.Diagnostics;

namespace Zenlelio.Micro.Acquisition.Wizards
{
    /// <summary>
    /// Port of ippiAverage_8u_C1R form Intel IPP 5.1
    /// </summary>
    public class ArrayAverage
    {
        /// <summary>
        /// One logger shared by all instances, obtained under the TIRFOffsetCalibrationFunction
        /// type.
        /// </summary>
        static readonly ILog2 Log = Log4NetWrapper.GetLogger(typeof(TIRFOffsetCalibrationFunction));

        /// <summary>
        /// Scratch buffers, one per element type, created on first need and reused by later calls
        /// on the same instance. They only grow, so they can be longer than the current line, and
        /// only the first Length entries matter.
        /// </summary>
        private byte[] _bTempBuf = null;
        private int[] _iTempBuf = null;
        private float[] _fTempBuf = null;
        private double[] _dTempBuf = null;

        /// <summary>
        /// Replaces the byte buffer only when it is missing or shorter than requested, keeping a
        /// longer one. It returns 0 on success, and any allocation failure is logged and then
        /// thrown again.
        /// </summary>
        private int PrepareTempBufByte(int iNumElements)
        {
            try
            {
                if (_bTempBuf == null || iNumElements > _bTempBuf.GetLength(0))
                {
                    _bTempBuf = new byte[iNumElements];
                }
            }
            catch (Exception e)
            {
                Log.Error("PrepareTempBufByte" + " failed: " + e.Message);
                throw e;
            }
            return 0;
        }

        /// <summary>
        /// Same growth rule as PrepareTempBufByte, applied to the int buffer.
        /// </summary>
        private int PrepareTempBufInt(int iNumElements)
        {
            try
            {
                if (_iTempBuf == null || iNumElements > _iTempBuf.GetLength(0))
                {
                    _iTempBuf = new int[iNumElements];
                }
            }
            catch (Exception e)
            {
                Log.Error("PrepareTempBufInt" + " failed: " + e.Message);
                throw e;
            }
            return 0;
        }

        /// <summary>
        /// Same growth rule as PrepareTempBufByte, applied to the float buffer.
        /// </summary>
        private int PrepareTempBufFloat(int iNumElements)
        {
            try
            {
                if (_fTempBuf == null || iNumElements > _fTempBuf.GetLength(0))
                {
                    _fTempBuf = new float[iNumElements];
                }
            }
            catch (Exception e)
            {
                Log.Error("PrepareTempBufFloat" + " failed: " + e.Message);
                throw e;
            }
            return 0;
        }

        /// <summary>
        /// Same growth rule as PrepareTempBufByte, applied to the double buffer.
        /// </summary>
        private int PrepareTempBufDouble(int iNumElements)
        {
            try
            {
                if (_dTempBuf == null || iNumElements > _dTempBuf.GetLength(0))
                {
                    _dTempBuf = new double[iNumElements];
                }
            }
            catch (Exception e)
            {
                Log.Error("PrepareTempBufDouble" + " failed: " + e.Message);
                throw e;
            }
            return 0;
        }

        /// <summary>
        /// Box average of one of line
        /// </summary>
        /// <param name="InpBuffer">Pointer to the input vector</param>
        /// <param name="OutBuffer">Output vector</param>
        /// <param name="iAveLen">Averaging length</param>
        /// <param name="iStrength">Averaging strength</param>
        public int BoxAverage(byte[] InpBuffer, ref byte[] OutBuffer, int iAveLen, int iStrength)
        {
            // Returns -1 only for a null input and 0 in every other case; an empty input returns
            // before OutBuffer is touched, so OutBuffer may stay null.
            if (InpBuffer == null)
            {
                Log.Warn("No input array is given");
                return -1;
            }
            int Length = InpBuffer.GetLength(0);
            if (Length <= 0)
            {
                return 0;
            }

            // OutBuffer is passed by ref so a replacement array reaches the caller. Once it is
            // replaced it can no longer be the same array as InpBuffer, which turns an in-place
            // request into a normal copy-out.
            if (OutBuffer == null || Length != OutBuffer.GetLength(0))
            {
                OutBuffer = new byte[Length];
            }


            // The window is capped at half the line, and Left is its half-width, so the full
            // window holds 2*Left+1 samples. For example, Length 10 with iAveLen 7 clamps to 5,
            // giving Left 2 and a 5-sample window; iAveLen 3 gives Left 1 and a 3-sample window.
            if (iAveLen >= Length / 2)
            {
                iAveLen = Length / 2;
            }
            int Left = iAveLen / 2;

            // There is nothing to average when the line has at most two samples, iAveLen is below
            // 2 so Left is 0, or no passes are asked for. The output is then an exact copy of the
            // input, or untouched when both arguments are the same array.
            if ((Length <= 2) || (Left < 1) || (iStrength == 0))
            {
                if (InpBuffer != OutBuffer)
                {
                    InpBuffer.CopyTo(OutBuffer, 0);    // make a copy before returning

                }
                return 0;
            }
            // Scratch is needed whenever a pass cannot write directly into OutBuffer: several
            // passes alternate through it, and a single in-place pass must not overwrite samples
            // the running sum still reads. It is requested at 1.5 times Length (15 for a line of
            // 10), though only Length entries are used.
            if (iStrength > 1 || InpBuffer == OutBuffer)
            {
                if (PrepareTempBufByte((int)(((float)Length) * 1.5)) < 0)
                {
                    return -1;
                }
            }

            int j = 0;
            int i = 0;
            int Sum = 0;
            int RightBnd = 0;
            int Right = 0;
            int Count = 0;
            int LeftBnd = 0;
            int L = 0;
            int N = 0;

            byte[] src = InpBuffer;
            byte[] dst = OutBuffer;

            for (int iter = 0; iter < iStrength; iter++)
            {
                // With a single pass, input is read and output written, or scratch is written when
                // both are the same array.
                if (iStrength <= 1)
                {
                    src = InpBuffer;
                    dst = OutBuffer;
                    if (InpBuffer == OutBuffer)
                    {
                        dst = _bTempBuf;
                    }
                }
                else if (iStrength % 2 == 0)
                {
                    // With an even pass count, the first pass goes from input to scratch. Odd
                    // passes then go from scratch to output and later even passes from output to
                    // scratch. The last pass is odd, so the result ends in the output; with 2
                    // passes, input goes to scratch, then scratch to output.
                    if (iter == 0)
                    {
                        src = InpBuffer;
                        dst = _bTempBuf;
                    }
                    else if (iter % 2 == 0)
                    {
                        src = OutBuffer;
                        dst = _bTempBuf;
                    }
                    else
                    {
                        src = _bTempBuf;
                        dst = OutBuffer;
                    }
                }
                else
                {
                    // With an odd count and separate arrays, passes run input to output, output to
                    // scratch, scratch to output, and so on, ending in the output. With a shared
                    // array they start input to scratch and alternate the other way, so the last
                    // pass ends in scratch and is copied back after the loop. For 3 shared passes:
                    // in to scratch, scratch to out, out to scratch.
                    if (iter == 0)
                    {
                        src = InpBuffer;
                        dst = OutBuffer;
                        if (InpBuffer == OutBuffer)
                        {
                            dst = _bTempBuf;
                        }
                    }
                    else if (iter % 2 == 0)
                    {
                        if (InpBuffer == OutBuffer)
                        {
                            src = OutBuffer;
                            dst = _bTempBuf;
                        }
                        else
                        {
                            src = _bTempBuf;
                            dst = OutBuffer;
                        }
                    }
                    else
                    {
                        if (InpBuffer == OutBuffer)
                        {
                            src = _bTempBuf;
                            dst = OutBuffer;
                        }
                        else
                        {
                            src = OutBuffer;
                            dst = _bTempBuf;
                        }
                    }
                }

                // Left edge: dst[j] is the mean of src[0..j+Left], a window growing from Left+1 to
                // 2*Left+1 samples. Each edge sum is recomputed from zero, and the last one,
                // covering src[0..2*Left], stays in Sum for the middle loop.
                N = Left + 1;
                //First left element(s)
                j = 0;
                while (j <= Left)
                {
                    Sum = 0;
                    for (i = 0; i < N; i++)
                    {
                        Sum += src[i];
                    }
                    dst[j] = (byte)(Sum / N);
                    j++;
                    N++;
                }
                // Middle: each step adds the sample entering on the right (R) and subtracts the
                // one leaving on the left (L) instead of summing again. L starts at 0 and R at
                // 2*Left+1, which turns the leftover src[0..2*Left] sum into src[1..2*Left+1], the
                // window centered on position Left+1. This depends on the left-edge loop running
                // immediately before.
                LeftBnd = Left + 1;
                RightBnd = Length - Left;
                N = 2 * Left + 1;
                L = LeftBnd - Left - 1;
                int R = LeftBnd + Left;
                //Middle elements
                j = LeftBnd;
                while (j < RightBnd)
                {
                    Sum += (src[R] - src[L]);
                    // Integer division truncates; a mean of bytes never exceeds 255, so the cast
                    // back to byte cannot wrap.
                    dst[j] = (byte)(Sum / N);
                    j++;
                    L += 1;
                    R += 1;
                }
                //Last right element(s)
                Count = Length - Left;
                // Right edge: dst[j] is the mean of src[j-Left..Length-1], starting at 2*Left
                // samples and shrinking by one per step, with Right as the divisor. For Length 10
                // and Left 2, dst[0..2] average 3, 4 and 5 samples and dst[3..7] average 5. dst[8]
                // averages src[6..9] over 4, and dst[9] averages src[7..9] over 3.
                N = Count - Left;
                Right = Length - N;
                j = Count;
                while (j < Length)
                {
                    Sum = 0;
                    for (i = N; i < Length; i++)
                    {
                        Sum += src[i];
                    }
                    dst[j] = (byte)(Sum / Right);
                    j++;
                    N += 1;
                    Right -= 1;
                }
            }

            // Only the in-place case with one or an odd number of passes finishes in scratch, so
            // only then is the result copied back sample by sample.
            if (iStrength <= 1 || iStrength % 2 == 1)
            {
                if (InpBuffer == OutBuffer)
                {
                    for (int K = 0; K < Length; K++)
                    {
                        OutBuffer[K] = _bTempBuf[K];
                    }
                }
            }
            return 0;
        }


        /// <summary>
        /// Box average of one of line
        /// </summary>
        /// <param name="InpBuffer">Pointer to the input vector</param>
        /// <param name="OutBuffer">Output vector</param>
        /// <param name="iAveLen">Averaging length</param>
        /// <param name="iStrength">Averaging strength</param>
        public int BoxAverage(int[] InpBuffer, ref int[] OutBuffer, int iAveLen, int iStrength)
        {
            // Same checks, clamping, scratch handling and buffer rotation as the byte overload,
            // using the int scratch buffer.
            if (InpBuffer == null)
            {
                Log.Warn("No input array is given");
                return -1;
            }

            int Length = InpBuffer.GetLength(0);
            if (Length <= 0)
            {
                return 0;
            }

            if (OutBuffer == null || Length != OutBuffer.GetLength(0))
            {
                OutBuffer = new int[Length];
            }


            if (iAveLen >= Length / 2)
            {
                iAveLen = Length / 2;
            }
            int Left = iAveLen / 2;

            if ((Length <= 2) || (Left < 1) || (iStrength == 0))
            {
                if (InpBuffer != OutBuffer)
                {
                    InpBuffer.CopyTo(OutBuffer, 0);    // make a copy before returning

                }
                return 0;
            }
            if (iStrength > 1 || InpBuffer == OutBuffer)
            {
                // Scratch is sized like the byte case, 1.5 times Length.
                if (PrepareTempBufInt((int)(((float)Length) * 1.5)) < 0)
                {
                    return -1;
                }
            }

            int j = 0;
            int i = 0;
            // The running sum is a double here, so summing many large ints cannot overflow an int.
            // Whole numbers stay exact in it while the sums stay below 2^53.
            double Sum = 0;
            int RightBnd = 0;
            int Right = 0;
            int Count = 0;
            int LeftBnd = 0;
            int L = 0;
            int N = 0;

            int[] src = InpBuffer;
            int[] dst = OutBuffer;

            for (int iter = 0; iter < iStrength; iter++)
            {
                if (iStrength <= 1)
                {
                    src = InpBuffer;
                    dst = OutBuffer;
                    if (InpBuffer == OutBuffer)
                    {
                        dst = _iTempBuf;
                    }
                }
                else if (iStrength % 2 == 0)
                {
                    if (iter == 0)
                    {
                        src = InpBuffer;
                        dst = _iTempBuf;
                    }
                    else if (iter % 2 == 0)
                    {
                        src = OutBuffer;
                        dst = _iTempBuf;
                    }
                    else
                    {
                        src = _iTempBuf;
                        dst = OutBuffer;
                    }
                }
                else
                {
                    if (iter == 0)
                    {
                        src = InpBuffer;
                        dst = OutBuffer;
                        if (InpBuffer == OutBuffer)
                        {
                            dst = _iTempBuf;
                        }
                    }
                    else if (iter % 2 == 0)
                    {
                        if (InpBuffer == OutBuffer)
                        {
                            src = OutBuffer;
                            dst = _iTempBuf;
                        }
                        else
                        {
                            src = _iTempBuf;
                            dst = OutBuffer;
                        }
                    }
                    else
                    {
                        if (InpBuffer == OutBuffer)
                        {
                            src = _iTempBuf;
                            dst = OutBuffer;
                        }
                        else
                        {
                            src = OutBuffer;
                            dst = _iTempBuf;
                        }
                    }
                }

                N = Left + 1;
                //First left element(s)
                j = 0;
                while (j <= Left)
                {
                    Sum = 0;
                    for (i = 0; i < N; i++)
                    {
                        Sum += src[i];
                    }
                    // The int cast truncates toward zero, so for example a mean of -7/3 gives -2
                    // and 7/3 gives 2.
                    dst[j] = (int)(Sum / N);
                    j++;
                    N++;
                }
                LeftBnd = Left + 1;
                RightBnd = Length - Left;
                N = 2 * Left + 1;
                L = LeftBnd - Left - 1;
                int R = LeftBnd + Left;
                //Middle elements
                j = LeftBnd;
                while (j < RightBnd)
                {
                    // The entering and leaving samples are subtracted as ints before being added
                    // to the double sum.
                    Sum += (src[R] - src[L]);
                    dst[j] = (int)(Sum / N);
                    j++;
                    L += 1;
                    R += 1;
                }
                //Last right element(s)
                Count = Length - Left;
                N = Count - Left;
                Right = Length - N;
                j = Count;
                while (j < Length)
                {
                    Sum = 0;
                    for (i = N; i < Length; i++)
                    {
                        Sum += src[i];
                    }
                    dst[j] = (int)(Sum / Right);
                    j++;
                    N += 1;
                    Right -= 1;
                }
            }

            // The copy back from scratch is needed only for the in-place case with one or an odd
            // number of passes.
            if (iStrength <= 1 || iStrength % 2 == 1)
            {
                if (InpBuffer == OutBuffer)
                {
                    for (int K = 0; K < Length; K++)
                    {
                        OutBuffer[K] = _iTempBuf[K];
                    }
                }
            }
            return 0;
        }

        /// <summary>
        /// Box average of one of line
        /// </summary>
        /// <param name="InpBuffer">Pointer to the input vector</param>
        /// <param name="OutBuffer">Output vector</param>
        /// <param name="iAveLen">Averaging length</param>
        /// <param name="iStrength">Averaging strength</param>
        public int BoxAverage(float[] InpBuffer, ref float[] OutBuffer, int iAveLen, int iStrength)
        {
            // Same flow as the byte overload, but with a float running sum and plain division, so
            // no truncation to whole numbers takes place.
            if (InpBuffer == null)
            {
                Log.Warn("No input array is given");
                return -1;
            }
            int Length = InpBuffer.GetLength(0);
            if (Length <= 0)
            {
                return 0;
            }

            if (OutBuffer == null || Length != OutBuffer.GetLength(0))
            {
                OutBuffer = new float[Length];
            }

            if (iAveLen >= Length / 2)
            {
                iAveLen = Length / 2;
            }
            int Left = iAveLen / 2;

            if ((Length <= 2) || (Left < 1) || (iStrength == 0))
            {
                if (InpBuffer != OutBuffer)
                {
                    InpBuffer.CopyTo(OutBuffer, 0);    // make a copy before returning
                }
                return 0;
            }
            if (iStrength > 1 || InpBuffer == OutBuffer)
            {
                if (PrepareTempBufFloat((int)(((float)Length) * 1.5)) < 0)
                {
                    return -1;
                }
            }

            int j = 0;
            int i = 0;
            // The middle loop updates this float sum incrementally along the whole line, while the
            // edge loops recompute it from zero. Middle values can therefore differ in the last
            // bits from a fresh sum over the same window.
            float Sum = 0;
            int RightBnd = 0;
            int Right = 0;
            int Count = 0;
            int LeftBnd = 0;
            int L = 0;
            int N = 0;

            float[] src = InpBuffer;
            float[] dst = OutBuffer;

            for (int iter = 0; iter < iStrength; iter++)
            {
                if (iStrength <= 1)
                {
                    src = InpBuffer;
                    dst = OutBuffer;
                    if (InpBuffer == OutBuffer)
                    {
                        dst = _fTempBuf;
                    }
                }
                else if (iStrength % 2 == 0)
                {
                    if (iter == 0)
                    {
                        src = InpBuffer;
                        dst = _fTempBuf;
                    }
                    else if (iter % 2 == 0)
                    {
                        src = OutBuffer;
                        dst = _fTempBuf;
                    }
                    else
                    {
                        src = _fTempBuf;
                        dst = OutBuffer;
                    }
                }
                else
                {
                    if (iter == 0)
                    {
                        src = InpBuffer;
                        dst = OutBuffer;
                        if (InpBuffer == OutBuffer)
                        {
                            dst = _fTempBuf;
                        }
                    }
                    else if (iter % 2 == 0)
                    {
                        if (InpBuffer == OutBuffer)
                        {
                            src = OutBuffer;
                            dst = _fTempBuf;
                        }
                        else
                        {
                            src = _fTempBuf;
                            dst = OutBuffer;
                        }
                    }
                    else
                    {
                        if (InpBuffer == OutBuffer)
                        {
                            src = _fTempBuf;
                            dst = OutBuffer;
                        }
                        else
                        {
                            src = OutBuffer;
                            dst = _fTempBuf;
                        }
                    }
                }

                N = Left + 1;
                //First left element(s)
                j = 0;
                while (j <= Left)
                {
                    Sum = 0;
                    for (i = 0; i < N; i++)
                    {
                        Sum += src[i];
                    }
                    dst[j] = Sum / N;
                    j++;
                    N++;
                }
                LeftBnd = Left + 1;
                RightBnd = Length - Left;
                N = 2 * Left + 1;
                L = LeftBnd - Left - 1;
                int R = LeftBnd + Left;
                //Middle elements
                j = LeftBnd;
                while (j < RightBnd)
                {
                    // The leaving sample is subtracted from the entering one first, and the
                    // difference is then added to the running total.
                    Sum += (src[R] - src[L]);
                    dst[j] = Sum / N;
                    j++;
                    L += 1;
                    R += 1;
                }
                //Last right element(s)
                Count = Length - Left;
                N = Count - Left;
                Right = Length - N;
                j = Count;
                while (j < Length)
                {
                    Sum = 0;
                    for (i = N; i < Length; i++)
                    {
                        Sum += src[i];
                    }
                    dst[j] = Sum / Right;
                    j++;
                    N += 1;
                    Right -= 1;
                }
            }

            // The copy back from scratch is needed only for the in-place case with one or an odd
            // number of passes.
            if (iStrength <= 1 || iStrength % 2 == 1)
            {
                if (InpBuffer == OutBuffer)
                {
                    for (int K = 0; K < Length; K++)
                    {
                        OutBuffer[K] = _fTempBuf[K];
                    }
                }
            }

            return 0;
        }


        /// <summary>
        /// Box average of one of line
        /// </summary>
        /// <param name="InpBuffer">Pointer to the input vector</param>
        /// <param name="OutBuffer">Output vector</param>
        /// <param name="iAveLen">Averaging length</param>
        /// <param name="iStrength">Averaging strength</param>
        public int BoxAverage(double[] InpBuffer, ref double[] OutBuffer, int iAveLen, int iStrength)
        {
            // Same flow as the float overload, with double precision in the samples, the running
            // sum and the division.
            if (InpBuffer == null)
            {
                Log.Warn("No input array is given");
                return -1;
            }
            int Length = InpBuffer.GetLength(0);
            if (Length <= 0)
            {
                return 0;
            }

            if (OutBuffer == null || Length != OutBuffer.GetLength(0))
            {
                OutBuffer = new double[Length];
            }

            if (iAveLen >= Length / 2)
            {
                iAveLen = Length / 2;
            }
            int Left = iAveLen / 2;

            if ((Length <= 2) || (Left < 1) || (iStrength == 0))
            {
                if (InpBuffer != OutBuffer)
                {
                    InpBuffer.CopyTo(OutBuffer, 0);    // make a copy before returning
                }
                return 0;
            }
            if (iStrength > 1 || InpBuffer == OutBuffer)
            {
                if (PrepareTempBufDouble((int)(((float)Length) * 1.5)) < 0)
                {
                    return -1;
                }
            }

            int j = 0;
            int i = 0;
            double Sum = 0;
            int RightBnd = 0;
            int Right = 0;
            int Count = 0;
            int LeftBnd = 0;
            int L = 0;
            int N = 0;

            double[] src = InpBuffer;
            double[] dst = OutBuffer;

            for (int iter = 0; iter < iStrength; iter++)
            {
                if (iStrength <= 1)
                {
                    src = InpBuffer;
                    dst = OutBuffer;
                    if (InpBuffer == OutBuffer)
                    {
                        dst = _dTempBuf;
                    }
                }
                else if (iStrength % 2 == 0)
                {
                    if (iter == 0)
                    {
                        src = InpBuffer;
                        dst = _dTempBuf;
                    }
                    else if (iter % 2 == 0)
                    {
                        src = OutBuffer;
                        dst = _dTempBuf;
                    }
                    else
                    {
                        src = _dTempBuf;
                        dst = OutBuffer;
                    }
                }
                else
                {
                    if (iter == 0)
                    {
                        src = InpBuffer;
                        dst = OutBuffer;
                        if (InpBuffer == OutBuffer)
                        {
                            dst = _dTempBuf;
                        }
                    }
                    else if (iter % 2 == 0)
                    {
                        if (InpBuffer == OutBuffer)
                        {
                            src = OutBuffer;
                            dst = _dTempBuf;
                        }
                        else
                        {
                            src = _dTempBuf;
                            dst = OutBuffer;
                        }
                    }
                    else
                    {
                        if (InpBuffer == OutBuffer)
                        {
                            src = _dTempBuf;
                            dst = OutBuffer;
                        }
                        else
                        {
                            src = OutBuffer;
                            dst = _dTempBuf;
                        }
                    }
                }

                // As in the other overloads, the last left-edge sum carries over into the sliding
                // middle loop.
                N = Left + 1;
                //First left element(s)
                j = 0;
                while (j <= Left)
                {
                    Sum = 0;
                    for (i = 0; i < N; i++)
                    {
                        Sum += src[i];
                    }
                    dst[j] = Sum / N;
                    j++;
                    N++;
                }
                LeftBnd = Left + 1;
                RightBnd = Length - Left;
                N = 2 * Left + 1;
                L = LeftBnd - Left - 1;
                int R = LeftBnd + Left;
                //Middle elements
                j = LeftBnd;
                while (j < RightBnd)
                {
                    Sum += (src[R] - src[L]);
                    dst[j] = Sum / N;
                    j++;
                    L += 1;
                    R += 1;
                }
                //Last right element(s)
                Count = Length - Left;
                N = Count - Left;
                Right = Length - N;
                j = Count;
                while (j < Length)
                {
                    Sum = 0;
                    for (i = N; i < Length; i++)
                    {
                        Sum += src[i];
                    }
                    dst[j] = Sum / Right;
                    j++;
                    N += 1;
                    Right -= 1;
                }
            }
            // The copy back from scratch is needed only for the in-place case with one or an odd
            // number of passes.
            if (iStrength <= 1 || iStrength % 2 == 1)
            {
                if (InpBuffer == OutBuffer)
                {
                    for (int K = 0; K < Length; K++)
                    {
                        OutBuffer[K] = _dTempBuf[K];
                    }
                }
            }
            return 0;
        }
    }

}
