using Microsoft.Win32.SafeHandles;
using System;
using System.Diagnostics;
using System.Collections.Generic;

namespace Zenlelio.Micro.Processing.Primitives
{
    internal partial class MorphologyImplementation2d
    {
        #region For performance reasons kernels are inlined into methodes.
        private static unsafe partial class Gray2dKernel
        {
            private unsafe delegate void KernLeftRightByte (int index, byte* top, byte* mid, byte* bot, byte* result);
            private unsafe delegate void KernCenterByte    (int start, int stop, byte *top, byte *mid, byte *bot, byte *result);

            private unsafe delegate void KernLeftRightWord (int index, ushort* top, ushort* mid, ushort* bot, ushort* result);
            private unsafe delegate void KernCenterWord    (int start, int stop, ushort *top, ushort *mid, ushort *bot, ushort *result);

            private unsafe delegate void KernLeftRightFloat(int index, float* top, float* mid, float* bot, float* result);
            private unsafe delegate void KernCenterFloat   (int start, int stop, float *top, float *mid, float *bot, float *result);

            static Gray2dKernel()
            {
                leftRightBytes = new KernLeftRightByte[6, 2, 2]
			    {
				    { { new KernLeftRightByte (HorizMinLeftByte),  new KernLeftRightByte (HorizMinRightByte)  },
				      { new KernLeftRightByte (HorizMaxLeftByte),  new KernLeftRightByte (HorizMaxRightByte)  }, },
				    { { new KernLeftRightByte (Diag1MinLeftByte),  new KernLeftRightByte (Diag1MinRightByte)  },
				      { new KernLeftRightByte (Diag1MaxLeftByte),  new KernLeftRightByte (Diag1MaxRightByte)  }, },
				    { { new KernLeftRightByte (VertiMinLeftByte),  new KernLeftRightByte (VertiMinRightByte)  },
				      { new KernLeftRightByte (VertiMaxLeftByte),  new KernLeftRightByte (VertiMaxRightByte)  }, },
				    { { new KernLeftRightByte (Diag2MinLeftByte),  new KernLeftRightByte (Diag2MinRightByte)  },
				      { new KernLeftRightByte (Diag2MaxLeftByte),  new KernLeftRightByte (Diag2MaxRightByte)  }, },
				    { { new KernLeftRightByte (CrossMinLeftByte),  new KernLeftRightByte (CrossMinRightByte)  },
				      { new KernLeftRightByte (CrossMaxLeftByte),  new KernLeftRightByte (CrossMaxRightByte)  }, },
				    { { new KernLeftRightByte (SquarMinLeftByte),  new KernLeftRightByte (SquarMinRightByte)  },
				      { new KernLeftRightByte (SquarMaxLeftByte),  new KernLeftRightByte (SquarMaxRightByte)  }, },
			    };
                centerBytes = new KernCenterByte[6, 2]
			    {
				    { new KernCenterByte (HorizMinCenterByte), new KernCenterByte (HorizMaxCenterByte), },
				    { new KernCenterByte (Diag1MinCenterByte), new KernCenterByte (Diag1MaxCenterByte), },
				    { new KernCenterByte (VertiMinCenterByte), new KernCenterByte (VertiMaxCenterByte), },
				    { new KernCenterByte (Diag2MinCenterByte), new KernCenterByte (Diag2MaxCenterByte), },
				    { new KernCenterByte (CrossMinCenterByte), new KernCenterByte (CrossMaxCenterByte), },
				    { new KernCenterByte (SquarMinCenterByte), new KernCenterByte (SquarMaxCenterByte), },
			    };
                leftRightWords = new KernLeftRightWord[6, 2, 2]
			    {
				    { { new KernLeftRightWord (HorizMinLeftWord),  new KernLeftRightWord (HorizMinRightWord)  },
				      { new KernLeftRightWord (HorizMaxLeftWord),  new KernLeftRightWord (HorizMaxRightWord)  }, },
				    { { new KernLeftRightWord (Diag1MinLeftWord),  new KernLeftRightWord (Diag1MinRightWord)  },
				      { new KernLeftRightWord (Diag1MaxLeftWord),  new KernLeftRightWord (Diag1MaxRightWord)  }, },
				    { { new KernLeftRightWord (VertiMinLeftWord),  new KernLeftRightWord (VertiMinRightWord)  },
				      { new KernLeftRightWord (VertiMaxLeftWord),  new KernLeftRightWord (VertiMaxRightWord)  }, },
				    { { new KernLeftRightWord (Diag2MinLeftWord),  new KernLeftRightWord (Diag2MinRightWord)  },
				      { new KernLeftRightWord (Diag2MaxLeftWord),  new KernLeftRightWord (Diag2MaxRightWord)  }, },
				    { { new KernLeftRightWord (CrossMinLeftWord),  new KernLeftRightWord (CrossMinRightWord)  },
				      { new KernLeftRightWord (CrossMaxLeftWord),  new KernLeftRightWord (CrossMaxRightWord)  }, },
				    { { new KernLeftRightWord (SquarMinLeftWord),  new KernLeftRightWord (SquarMinRightWord)  },
				      { new KernLeftRightWord (SquarMaxLeftWord),  new KernLeftRightWord (SquarMaxRightWord)  }, },
			    };
                centerWords = new KernCenterWord[6, 2]
			    {
				    { new KernCenterWord (HorizMinCenterWord), new KernCenterWord (HorizMaxCenterWord), },
				    { new KernCenterWord (Diag1MinCenterWord), new KernCenterWord (Diag1MaxCenterWord), },
				    { new KernCenterWord (VertiMinCenterWord), new KernCenterWord (VertiMaxCenterWord), },
				    { new KernCenterWord (Diag2MinCenterWord), new KernCenterWord (Diag2MaxCenterWord), },
				    { new KernCenterWord (CrossMinCenterWord), new KernCenterWord (CrossMaxCenterWord), },
				    { new KernCenterWord (SquarMinCenterWord), new KernCenterWord (SquarMaxCenterWord), },
			    };
                leftRightFloats = new KernLeftRightFloat[6, 2, 2]
			    {
				    { { new KernLeftRightFloat (HorizMinLeftFloat),  new KernLeftRightFloat (HorizMinRightFloat)  },
				      { new KernLeftRightFloat (HorizMaxLeftFloat),  new KernLeftRightFloat (HorizMaxRightFloat)  }, },
				    { { new KernLeftRightFloat (Diag1MinLeftFloat),  new KernLeftRightFloat (Diag1MinRightFloat)  },
				      { new KernLeftRightFloat (Diag1MaxLeftFloat),  new KernLeftRightFloat (Diag1MaxRightFloat)  }, },
				    { { new KernLeftRightFloat (VertiMinLeftFloat),  new KernLeftRightFloat (VertiMinRightFloat)  },
				      { new KernLeftRightFloat (VertiMaxLeftFloat),  new KernLeftRightFloat (VertiMaxRightFloat)  }, },
				    { { new KernLeftRightFloat (Diag2MinLeftFloat),  new KernLeftRightFloat (Diag2MinRightFloat)  },
				      { new KernLeftRightFloat (Diag2MaxLeftFloat),  new KernLeftRightFloat (Diag2MaxRightFloat)  }, },
				    { { new KernLeftRightFloat (CrossMinLeftFloat),  new KernLeftRightFloat (CrossMinRightFloat)  },
				      { new KernLeftRightFloat (CrossMaxLeftFloat),  new KernLeftRightFloat (CrossMaxRightFloat)  }, },
				    { { new KernLeftRightFloat (SquarMinLeftFloat),  new KernLeftRightFloat (SquarMinRightFloat)  },
				      { new KernLeftRightFloat (SquarMaxLeftFloat),  new KernLeftRightFloat (SquarMaxRightFloat)  }, },
			    };
                centerFloats = new KernCenterFloat[6, 2]
			    {
				    { new KernCenterFloat (HorizMinCenterFloat), new KernCenterFloat (HorizMaxCenterFloat), },
				    { new KernCenterFloat (Diag1MinCenterFloat), new KernCenterFloat (Diag1MaxCenterFloat), },
				    { new KernCenterFloat (VertiMinCenterFloat), new KernCenterFloat (VertiMaxCenterFloat), },
				    { new KernCenterFloat (Diag2MinCenterFloat), new KernCenterFloat (Diag2MaxCenterFloat), },
				    { new KernCenterFloat (CrossMinCenterFloat), new KernCenterFloat (CrossMaxCenterFloat), },
				    { new KernCenterFloat (SquarMinCenterFloat), new KernCenterFloat (SquarMaxCenterFloat), },
			    };
            }
        };
        #endregion

        #region Cumulative pixel sum only
            #region Define callbacks and helpers

                #region Base class
                abstract class LineCallBack
                {
                    public enum Trigger
                    {
                        Pending,
                        OneShot,
                        TwoShotFirst,
                        TwoShotSecond,
                        // First, inner and last sweep of a hit-or-miss sequence round.
                        HitMissFirst,
                        HitMissLast,
                        Normal
                    }

                    public bool IsSingleImage { get; set; }
                    public bool Converge { get; set; }

                    protected Trigger TriggerMode { get; set; }

                    public virtual void SetTrigger(Trigger trigger)
                    {
                    }

                    public virtual void FinishIteration()
                    {
                    }
                }
                #endregion

                #region GrayLineCallBack class
                class GrayLineCallBack : LineCallBack
                {
                    EmbdPtr auxiliaryInput;
                    int borderSize;

                    int x0l;		// Left  x-margin to sum over (border may be excluded).
                    int x1l;		// Right x-margin to sum over (border may be excluded).
                    int y0l;		// Top    line to sum over.
                    int y1l;		// Bottom line to sum over.

                    bool differentPixels;

                    long inputSumLong;
                    long outputSumLong;

                    double inputSumDouble;
                    double outputSumDouble;

                    // ====================================================

                    public GrayLineCallBack()
                    {
                        TriggerMode = Trigger.Pending;
                    }

                    public GrayLineCallBack(EmbdPtr auxiliaryInput, int borderSize)
                    {
                        this.auxiliaryInput = auxiliaryInput;
                        this.borderSize = borderSize;

                        TriggerMode = Trigger.Pending;
                    }

                    public override void SetTrigger(Trigger trigger)
                    {
                        TriggerMode = trigger;

                        switch(TriggerMode)
                        {
                            case Trigger.OneShot:
                                differentPixels = false;
                                break;

                            case Trigger.TwoShotFirst:
                                inputSumLong = 0;
                                inputSumDouble = 0;
                                break;

                            case Trigger.TwoShotSecond:
                                outputSumLong = 0;
                                outputSumDouble = 0;
                                break;

                            case Trigger.Pending:
                                break;
                        }
                    }

                    public void SetGeometryForOctagonInputCompareSum(WorkArea2dGeometry geometry)
                    {
                        int x0l, x1l, y0l, y1l;
                        WorkArea2dGeometry myGeometry = geometry.CloneForGray();
                        bool[] dead;

                        myGeometry.GetNewSweepGeometry(out x0l, out x1l, out y0l, out y1l, out dead);

                        this.x0l = x0l;
                        this.x1l = x1l;
                        this.y0l = y0l;
                        this.y1l = y1l;
                    }

                    unsafe public void DoInOutPair(int x0, int x1, int y, byte* input, byte* output)
                    {
                        switch(TriggerMode)
                        {
                            case Trigger.OneShot:
                                {
                                    byte* aux = ((EmbdPPtr8)auxiliaryInput).ReadGet(y - borderSize) - borderSize;
                                    for(int x = x0; x <= x1; x++)
                                    {
                                        output[x] = Math.Min(output[x], aux[x]);
                                        differentPixels = differentPixels || (output[x] != input[x]);
                                    }
                                }
                                break;

                            case Trigger.TwoShotFirst:
                                if(y < y0l || y > y1l)
                                    return;

                                for(int x = x0l; x <= x1l; x++)
                                    inputSumLong += input[x];
                                break;

                            case Trigger.TwoShotSecond:
                                {
                                    byte* aux = ((EmbdPPtr8)auxiliaryInput).ReadGet(y - borderSize) - borderSize;
                                    for(int x = x0; x <= x1; x++)
                                    {
                                        output[x] = Math.Min(output[x], aux[x]);
                                        outputSumLong += output[x];
                                    }
                                }
                                break;

                            case Trigger.Pending:
                                break;
                        }
                    }

                    unsafe public void DoInOutPair(int x0, int x1, int y, ushort* input, ushort* output)
                    {
                        switch(TriggerMode)
                        {
                            case Trigger.OneShot:
                                {
                                    ushort* aux = ((EmbdPPtr16)auxiliaryInput).ReadGet(y - borderSize) - borderSize;
                                    for(int x = x0; x <= x1; x++)
                                    {
                                        output[x] = Math.Min(output[x], aux[x]);
                                        differentPixels = differentPixels || (output[x] != input[x]);
                                    }
                                }
                                break;

                            case Trigger.TwoShotFirst:
                                if(y < y0l || y > y1l)
                                    return;					// Skip line.

                                for(int x = x0l; x <= x1l; x++)
                                    inputSumLong += input[x];
                                break;

                            case Trigger.TwoShotSecond:
                                {
                                    ushort* aux = ((EmbdPPtr16)auxiliaryInput).ReadGet(y - borderSize) - borderSize;
                                    for(int x = x0; x <= x1; x++)
                                    {
                                        output[x] = Math.Min(output[x], aux[x]);
                                        outputSumLong += output[x];
                                    }
                                }
                                break;

                            case Trigger.Pending:
                                break;
                        }
                    }

                    unsafe public void DoInOutPair(int x0, int x1, int y, float* input, float* output)
                    {
                        switch(TriggerMode)
                        {
                            case Trigger.OneShot:
                                {
                                    float* aux = ((EmbdPPtrFloat)auxiliaryInput).ReadGet(y - borderSize) - borderSize;
                                    for(int x = x0; x <= x1; x++)
                                    {
                                        output[x] = Math.Min(output[x], aux[x]);
                                        differentPixels = differentPixels || (output[x] != input[x]);
                                    }
                                }
                                break;

                            case Trigger.TwoShotFirst:
                                if(y < y0l || y > y1l)
                                    return;					// Skip line.

                                for(int x = x0l; x <= x1l; x++)
                                    inputSumDouble += input[x];
                                break;

                            case Trigger.TwoShotSecond:
                                {
                                    float* aux = ((EmbdPPtrFloat)auxiliaryInput).ReadGet(y - borderSize) - borderSize;
                                    for(int x = x0; x <= x1; x++)
                                    {
                                        output[x] = Math.Min(output[x], aux[x]);
                                        outputSumDouble += output[x];
                                    }
                                }
                                break;

                            case Trigger.Pending:
                                break;
                        }
                    }

                    public bool IsConverged()
                    {
                        bool ret = false;
                        switch(TriggerMode)
                        {
                            case Trigger.OneShot:
                                ret = !differentPixels;
                                break;

                            case Trigger.TwoShotSecond:
                                if(auxiliaryInput is EmbdPPtrFloat)
                                    ret = (outputSumDouble == inputSumDouble);
                                else
                                    ret = (outputSumLong == inputSumLong);
                                break;

                            case Trigger.Pending:
                                break;
                        }

                        return ret;
                    }
                }
                #endregion

                #region BinaryLineCallBack class
                abstract class BinaryLineCallBack : LineCallBack
                {
                    protected int X0t { get; set; }
                    protected int X1t { get; set; }

                    protected int Y0t { get; set; }
                    protected int Y1t { get; set; }

                    protected int FirstValidWord { get; set; }
                    protected int FirstValidBit { get; set; }

                    protected int LastValidWord { get; set; }
                    protected int LastValidBit { get; set; }

                    protected uint FirstMask { get; set; }
                    protected uint LastMask { get; set; }

                    protected bool HasConverged { get; set; }
                    protected bool HasConvergedFirst { get; set; }
                    protected bool HasConvergedSecond { get; set; }

                    public abstract unsafe void DoInOutPair(int y, uint* input, uint* output);
                    public abstract bool IsConverged();

                    // ====================================================

                    public BinaryLineCallBack()
                    {
                        this.TriggerMode = Trigger.Pending;
                    }

                    public void SetTargetRectangle(WorkArea2dGeometry geometry)
                    {
                        int width, height, borderWidth;
                        geometry.GetSize(out width, out height, out borderWidth);

                        X0t = borderWidth;
                        X1t = borderWidth + width - 1;

                        Y0t = borderWidth;
                        Y1t = borderWidth + height - 1;
                    }

                    public void SetLineMargins(PackedLineDescriptor descriptor)
                    {
                        int wv0, wv1, bv0, bv1;
                        
                        descriptor.FirstAndLastWordAndBit(out wv0, out bv0, out wv1, out bv1);
                        FirstValidWord = wv0; FirstValidBit = bv0;
                        LastValidWord = wv1;  LastValidBit = bv1;
                        
                        UpdateCompareMasks();
                    }

                    public virtual void SetLookaheadGeometryForCompare(int iterations, WorkArea2dGeometry geometry)
                    {
                    }

                    static protected void MakeCompareMasks(int firstValidBit, int lastValidBit, out uint firstMask, out uint lastMask)
                    {
                        firstMask = 0;
                        lastMask = 0;

                        uint kern = (1U << (31 - firstValidBit));

                        for(int i = firstValidBit; i < WSIZE; i++)
                        {
                            firstMask |= kern;			// Add bit.
                            kern >>= 1;					// Next bit.								
                        }

                        kern = (1U << (31 - lastValidBit));

                        for(int i = lastValidBit; i >= 0; i--)
                        {
                            lastMask |= kern;			// Add bit.
                            kern <<= 1;					// Next bit.								
                        }			
                    }

                    private void UpdateCompareMasks()
                    {
                        uint first, last;
                        MakeCompareMasks(FirstValidBit, LastValidBit, out first, out last);

                        FirstMask = first;
                        LastMask = last;
                    }
                }
                #endregion

                #region UltErodeLineCallBack class
                partial class UltErodeLineCallBack : BinaryLineCallBack
                {
                    TmSparseImagePoints savedPointsUpper;
                    TmSparseImagePoints savedPointsLower;

                    TmSparseImagePoints savedPointsFirstShot;
                    TmSparseImagePoints savedPointsSecondShot;

                    TmSparseImagePoints topPointsOfPreviousLeap;
                    List<ushort[]> maximumPointsList;
                    List<ushort[]> plateauPointsList;
                    List<ushort[]> bigsidePointsList;
                    List<ushort[]> debugSavedUpperPointsList;
 
                    public UltErodeLineCallBack()
                    {
                        TriggerMode = Trigger.Pending;

                        maximumPointsList = new List<ushort[]>();
                        plateauPointsList = new List<ushort[]>();
                        bigsidePointsList = new List<ushort[]>();
                        debugSavedUpperPointsList = new List<ushort[]>();
                    }

                    public override void SetTrigger(Trigger trigger)
                    {
                        TriggerMode = trigger;

                        switch(TriggerMode)
                        {
                            case Trigger.OneShot:
                                HasConverged = true;
                                savedPointsUpper = new TmSparseImagePoints();
                                break;

                            case Trigger.TwoShotFirst:
                                HasConvergedFirst = true;
                                savedPointsFirstShot = new TmSparseImagePoints();
                                break;

                            case Trigger.TwoShotSecond:
                                HasConvergedSecond = true;
                                savedPointsSecondShot = new TmSparseImagePoints();
                                break;

                            case Trigger.Pending:
                                break;
                        }
                    }

                    public override void FinishIteration()
                    {
                        switch(TriggerMode)
                        {
                            case Trigger.OneShot:
                                savedPointsUpper.TerminateNewLines();
                                break;

                            case Trigger.TwoShotFirst:
                                savedPointsFirstShot.TerminateNewLines();
                                break;

                            case Trigger.TwoShotSecond:
                                savedPointsSecondShot.TerminateNewLines();
                                HasConverged = HasConvergedFirst && HasConvergedSecond;
                                savedPointsUpper = savedPointsFirstShot.Merge(savedPointsSecondShot);
                                break;

                            case Trigger.Pending:
                                break;
                        }

                        if(TriggerMode != Trigger.TwoShotFirst)
                        {
                            // Save for debugging.
                            debugSavedUpperPointsList.Add(savedPointsUpper.GetRawData());

                            // Process leap.
                            if(topPointsOfPreviousLeap != null)
                            {
                                savedPointsLower = topPointsOfPreviousLeap;
                                topPointsOfPreviousLeap = null;
                            }

                            if(savedPointsLower != null)
                            {
                                int width = X1t - X0t + 1;
                                int height = Y1t - Y0t + 1;

                                TmSparseImagePoints plateauPoints;
                                TmSparseImagePoints bigsidePoints;
                                TmSparseImagePoints maximumPoints = savedPointsLower.ComputeMaximumPointsAndSidePlateauPoints(savedPointsUpper,
                                                                                                                               width, height,
                                                                                                                               out plateauPoints,
                                                                                                                               out bigsidePoints);

                                // Accumulate debugging information.
                                maximumPointsList.Add(maximumPoints.GetRawData());
                                plateauPointsList.Add(plateauPoints.GetRawData());
                                bigsidePointsList.Add(bigsidePoints.GetRawData());
                            }

                            savedPointsLower = savedPointsUpper;
                            savedPointsUpper = null;
                        }
                    }

                    unsafe public override void DoInOutPair(int y, uint* input, uint* output)
                    {
                        switch(TriggerMode)
                        {
                            case Trigger.Pending:
                                break;

                            case Trigger.OneShot:
                            case Trigger.TwoShotFirst:
                            case Trigger.TwoShotSecond:
                                UltimateErosionHandling(y, input, output);
                                break;
                        }
                    }

                    public void SetTopPointsOfPreviousLeap(ushort[] topPoints)
                    {
                        topPointsOfPreviousLeap = topPoints == null ? null : new TmSparseImagePoints(topPoints);
                    }

                    public ushort[] GetTopPointsOfPreviousLeap()
                    {
                        return savedPointsLower.GetRawData();
                    }

                    unsafe public TmSparseImagePoints ExtractSolidPoints(ReWritable2dBuffer rewritable2dBuffer,
                                                                         WorkArea2dGeometry geometry)
                    {
                        TmSparseImagePoints points = new TmSparseImagePoints();

                        // ------------------------------------------------

                        PackedLineDescriptor descriptor;
                        EmbdPtr[] outputLines = rewritable2dBuffer.GetOutputLines();

                        int wl0, wl1;
                        geometry.GetPackedLineRangeDescriptor(out wl0, out wl1, out descriptor);

                        int bv0, bv1;
                        descriptor.GetFirstAndLastValidPixel(out bv0, out bv1);

                        SetLineMargins(descriptor);

                        // ------------------------------------------------

                        for(int y = wl0; y <= wl1; y++)
                        {
                            points.OpenNewLine(y - wl0);

                            SavePositionsOfLine(((EmbdPtrPackedBin)outputLines[y]).Get(),
                                                bv0, bv1,
                                                ref points);

                            points.CloseNewLine();
                        }
                        points.TerminateNewLines();

                        return points;
                    }
                }
                #endregion
            #endregion
        #endregion
    }
}
