/*
 * Frequency-domain filter that combines each Z slice with a number of neighbouring slices above
 * and below it. Each combination is weighted by a plane of a 3D transfer function that is centred
 * on its middle plane. The strengths are normalised by the zero-frequency values of those planes,
 * and Sharpness sets a width term for the slice's own term.
 */
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Processing;
using System;

namespace Zenlelio.Micro.Processing.Primitives
{
    public class NearestNeighbour3d : Convolution3d
    {
        public NearestNeighbour3d(Image3dBorder margin) : base(margin)
        {

        }

        public int NumberOfNeighbours { get; set; }
        public double Strength { get; set; }
        public double Sharpness { get; set; }
        public Gray64ComplexFloatPixel[] ZeroFrequencies { get; set; }

        /// <summary>
        /// With XYZ tiling the whole volume is processed at once, because every slice reads its Z
        /// neighbours. The output is cleared and both images are locked first, and other tilings go
        /// to the base class.
        /// </summary>
        public override void Execute()
        {
            if (TilingDimension != ProcessingDimensions.XYZ)
                base.Execute();
            else
            {
                Output.Clear();
                using (new ImageDataLock(Input, Output))
                    ExecuteOnData(Input.Data, Output.Data);
            }
        }

        public override void ExecuteOnData(Image3dData inputData, Image3dData outputData) 
        {
            // Under XYZ tiling with no transfer function, nothing is written.
            if (TilingDimension != ProcessingDimensions.XYZ || TransferFunction == null)
            {
                if (TilingDimension != ProcessingDimensions.XYZ)
                    base.ExecuteOnData(inputData, outputData);
                return;
            }

            using (var tfLock = new ImageDataLock(TransferFunction)) 
            {
                // The neighbour count is capped at half the TF depth so plane indices stay in
                // range. This changes the property itself. With Depth 7, tfHalf is 3, so 5
                // neighbours becomes 3 and the arrays of 7 cover planes 0 to 6.
                int tfHalf = TransferFunction.Depth / 2;
                NumberOfNeighbours = Math.Min(NumberOfNeighbours, tfHalf);

                // Strength is shared equally among the neighbours, and each share is divided by
                // the zero-frequency value of its TF plane. ZeroFrequencies is indexed like the TF
                // planes.
                var perNeighbourStrength = new Gray64ComplexFloatPixel((float)(Strength / (float)NumberOfNeighbours));
                var leftrightStrengths = new Gray64ComplexFloatPixel[2 * NumberOfNeighbours + 1];
                var leftrightImages = new Image2dData[2 * NumberOfNeighbours + 1];

                for (int i = 0; i < leftrightImages.Length; i++)
                {
                    leftrightImages[i] = TransferFunction[i + tfHalf - NumberOfNeighbours].Data;
                    leftrightStrengths[i] = perNeighbourStrength / ZeroFrequencies[i + tfHalf - NumberOfNeighbours];
                }
                var selfImage = TransferFunction[tfHalf].Data;
                var uniformStrength = new Gray64ComplexFloatPixel(1f) / ZeroFrequencies[tfHalf];

                // A Sharpness of 0.5 gives 4, and zero or a negative value gives 1e6.
                var sigmaSquare = (float)(Sharpness <= 0 ? 1e6 : 1f / (Sharpness * Sharpness));

                for (int slice = 0; slice < inputData.depth; slice++)
                {
                    var outslice = outputData.GetImage2dDataSlice(slice);
                    var inslice = inputData.GetImage2dDataSlice(slice);
                    for (int n = 0; n < NumberOfNeighbours; n++)
                    {
                        var leftStrength = leftrightStrengths[n];
                        var rightStrength = leftrightStrengths[leftrightImages.Length - n - 1];

                        var delta = n + 1;
                        var left = slice - delta;
                        var right = slice + delta;

                        // Edges are mirrored: at slice 0 with delta 1 the missing left neighbour
                        // becomes slice 1, and at the last slice the missing right neighbour
                        // becomes the left one.
                        if (left < 0) left = right;
                        if (right > inputData.depth - 1) right = left;
                        left = Math.Min(Math.Max(left, 0), inputData.depth - 1);
                        right = Math.Min(Math.Max(right, 0), inputData.depth - 1);

                        var leftSlice = inputData.GetImage2dDataSlice(left);
                        var rightSlice = inputData.GetImage2dDataSlice(right);

                        // Neighbour pair n takes its TF planes and strengths from the mirrored
                        // array positions n and Length-1-n.
                        var leftTfSlice = leftrightImages[n];
                        var rightTfSlice = leftrightImages[leftrightImages.Length - n - 1];

                        DFTDomainNumerics.OperandNeighbourSum(inslice, outslice, leftSlice, rightSlice, leftTfSlice, rightTfSlice, leftStrength, rightStrength, TFIsPolar, BlockContext.GetTileContext());
                    }
                    // After the neighbour terms, the slice's own term is applied with the centre
                    // TF plane and the inverse of its zero-frequency value.
                    DFTDomainNumerics.OperandNearestNeighbour(inslice, outslice, selfImage, uniformStrength, sigmaSquare, TFIsPolar, BlockContext.GetTileContext());
                }
            }
        }

    }
}
