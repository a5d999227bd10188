/*
 * Computes a weighted divergence of the normalised gradient of a float 3D image. A private
 * Gradient3d subclass first produces a three-component gradient vector for every voxel, and each
 * vector is then scaled to near unit length. The three components are split into separate images,
 * and each is differentiated along one axis. The three results are summed and multiplied by half
 * of Weight into Output. One gradient instance is reused for all four passes, and its Dimension is
 * changed between calls.
 */
using System;
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Processing;

namespace Zenlelio.Micro.Processing.Primitives 
{
    public class Divergence3d : ImageProcessingPrimitive3d1In1Out
{
    public Divergence3d()
    {
        this.gradient = new Divergence3d.GradientWithBorder();
        // With the default Weight of 1, the sum of the three derivatives is scaled by 0.5.
        this.Weight = 1;
    }

    public double Weight { get; set; } 

    public unsafe override void Execute()
    {
        // Holds the per-voxel gradient vectors and is disposed when Execute returns.
        using (Image3d image3d = new Image3d()) 
        {
        
         this.gradient.ExecuteSite = this.ExecuteSite;
         this.gradient.Dimension = ProcessingDimensions.XYZ;
            
         // With Dimension Xyz, the helper initialises image3d itself as a cleared three-component
         // float image.
         this.gradient.Execute(this.Input, image3d);

         using (new ImageDataLock(image3d, this.Output))
         {
         for (int i = 0; i < image3d.Depth; i++)
        {
            Image2dData dataSlice = image3d.Data.GetImage2dDataSlice(i);
             // Treats each slice buffer as one contiguous run of pixels, counted from its byte
             // size.
             int pixelCount = dataSlice.BufferSize / image3d.Data.GetBytesPerPixel();
            Bgr96FloatPixel* dataBuffer = (Bgr96FloatPixel*)dataSlice.GetDataBuffer();
            for (int j = 0; j < pixelCount; j++)
            {
                float blue = dataBuffer[j].Blue;
                float green = dataBuffer[j].Green;
                float red = dataBuffer[j].Red;
                // The small constant keeps the root above zero: a zero gradient gives norm
                // sqrt(1e-6) = 0.001 and stays (0,0,0), and (3,4,0) gives about 5, so it becomes
                // (0.6,0.8,0).
                float norm = (float) Math.Sqrt((double) ((((blue * blue) + (green * green)) + (red * red)) + 1E-06f));
                dataBuffer[j].Blue /= norm;
                dataBuffer[j].Green /= norm;
                dataBuffer[j].Red /= norm;
            }
        }
            using (Image3d im1 = new Image3d(),
                       im2 = new Image3d(),
                       im3 = new Image3d(),
                       channelZ = new Image3d(),
                       channelY = new Image3d(),
                       channelX = new Image3d())
            {
            // The channel written to im1 is differentiated along Z, im2 along Y and im3 along X.
            new SplitChannels().Execute(image3d, im3, im2, im1, PixelType.Gray32Float);

            // The helper initialises its own output only for Xyz, so each single-axis output is
            // laid out from its channel first.
            channelZ.InitializeFrom(im1);
            this.gradient.Dimension = ProcessingDimensions.Z;
                
            this.gradient.Execute(im1, channelZ);


            channelY.InitializeFrom(im2);
            this.gradient.Dimension = ProcessingDimensions.Y;
                    
            this.gradient.Execute(im2, channelY);


            channelX.InitializeFrom(im3);
            this.gradient.Dimension = ProcessingDimensions.X;
           
            this.gradient.Execute(im3, channelX);

            using (new ImageDataLock(channelZ, channelY, channelX))
            {
                // For example, a Weight of 2 gives a per-voxel result equal to the plain sum of
                // the three derivatives.
                float weight = (float)this.Weight * .5f;

                for (int i = 0; i < image3d.Depth; i++)
                {
                    Image2dData slice0 = channelZ.Data.GetImage2dDataSlice(i);
                    int length = slice0.BufferSize / channelZ.Data.GetBytesPerPixel();
                    float* image3dAt0 = (float*)slice0.GetDataBuffer();

                    Image2dData slice1 = channelY.Data.GetImage2dDataSlice(i);
                    float* image3dAt1 = (float*)slice1.GetDataBuffer();

                    Image2dData slice2 = channelX.Data.GetImage2dDataSlice(i);
                    float* image3dAt2 = (float*)slice2.GetDataBuffer();

                    // Output is indexed with the same per-slice length as channelZ, so it must
                    // share that layout.
                    float* outp = (float*)this.Output.Data.GetImage2dDataSlice(i).GetDataBuffer();

                    for (int k = 0; k < length; k++)
                    {
                        outp[k] = (image3dAt0[k] + image3dAt1[k] + image3dAt2[k]) * weight;
                    }
                }
            }
        }
         }
            // Detaches the execute site once all passes are done, so the reused helper does not
            // hold on to it.
            this.gradient.ExecuteSite = null;
        }
    }

    public override bool SupportsInputPixelType(PixelType pixelType)
    {
        return pixelType == PixelType.Gray32Float;
    }

    public override Image3dBorder GetBorder3d()
    {
        // Asks for a one-voxel border filled in Repeat mode around the input.
        return new Image3dBorder(1, BorderMode.Repeat);
    }


    private Divergence3d.GradientWithBorder gradient;
    private class GradientWithBorder : Gradient3d
    {
        public override void Execute()
        {
            // Only the full vector gradient needs this preparation; single-axis calls rely on the
            // caller having initialised Output.
            if (this.Dimension == ProcessingDimensions.XYZ)
            {
                base.Output.InitializeFrom(base.Input, Image3dInitializeModes.Clear, PixelType.Bgr96Float);
                using (new ImageDataLock(base.Output))
                {
                    Int32Box bounds = new Int32Box(0, 0, 0, base.Input.Width, base.Input.Height, base.Input.Depth);
                    // The interior box spans the input, and the border box starts one voxel before
                    // it and is two voxels larger on each axis, giving FillBorders the one-voxel
                    // shell around the interior.
                    Int32Box borders = new Int32Box(-1, -1, -1, base.Input.Width + 2, base.Input.Height + 2, base.Input.Depth + 2);
                    FillBorders.Execute(base.Output.Data, borders, bounds, false);
                }
            }
            using (new ImageDataLock(new Image3d[] {
                            base.Input,
                            base.Output}))
            {
                // Both images stay locked while the inherited gradient routine reads the input and
                // writes the output.
                base.ExecuteOnData(base.Input.Data, base.Output.Data);
            }
        }
    }
}
}
