/*
 * Computes each output byte as an input byte times a mask byte divided by 255 (a 16-bit value
 * with a 16-bit mask: times the mask value divided by 65535), over whole images addressed through
 * per-row pointers. Execute first validates the images: all three must exist,
 * mask and output must match the input's width and height, input and mask must share a component
 * count, and the output must share the input's pixel type. It then locks the data of all three
 * images and runs the row loop. Rows are processed in parallel. How mask bytes map to input bytes
 * depends on the component byte widths of input and mask.
 */
using System;
using System.Threading.Tasks;
using CyriTix;
using CyriTix.Primitives;

namespace Zenlelio.Micro.Processing.Primitives
{
/// <summary>
/// Applies the <see cref="Mask" /> image on the <see cref="Input" /> image and puts the result to the <see cref="Output" />
/// image.
/// </summary>
[ParallelImageProcessingPrimitive]
public class ApplyMask2d : ImageProcessingPrimitive
{
    /// <summary>
    /// The input image.
    /// </summary>
    public Image2d Input { get; set; }

    /// <summary>
    /// The mask image.
    /// </summary>
    public Image2d Mask { get; set; }

    /// <summary>
    /// The output image.
    /// </summary>
    public Image2d Output { get; set; }

    /// <summary>
    /// Used only as the function name in the exceptions raised by CheckData.
    /// </summary>
    private string Name => ToString();

    /// <summary>
    /// Inherited from <see cref="ImageProcessingPrimitive" />.
    /// </summary>
    /// <remarks>
    /// The <see cref="Input" />, <see cref="Mask" /> and <see cref="Output" /> images must have the same size.
    /// The <see cref="Input" /> and <see cref="Output" /> images must have the same pixel type.
    /// In contrast, the pixel type of the <see cref="Mask" />
    /// image may differ from the one of the input image.<br />
    /// </remarks>
    public override void Execute()
    {
        var inputImage = Input;
        var maskImage = Mask;
        var outputImage = Output;
        
        // Checked first, so mismatched images throw before any data is locked.
        CheckData(inputImage, maskImage, outputImage);

        using (new ImageDataLock(inputImage, maskImage, outputImage))
        {
            ExecuteUnsafe(inputImage, maskImage, outputImage);
        }
    }

    /// <summary>
    /// Accepts every pixel type; compatibility between the images is enforced by CheckData instead.
    /// </summary>
    public override bool SupportsInputPixelType(PixelType pixelType) => true;

    /// <summary>
    /// Works on raw bytes through row pointers, so all three images must stay locked for the whole
    /// call.
    /// </summary>
    private static unsafe void ExecuteUnsafe(Image2d input, Image2d mask, Image2d output)
    {
        var rowCount = input.Height;

        var inputImg = (byte**) input.GetDataLines();
        var maskImg = (byte**) mask.GetDataLines();
        var outputImg = (byte**) output.GetDataLines();

        // Component bit width shifted right by 3 gives bytes: 8-bit components give 1, 16-bit
        // components give 2.
        var componentByteCountInput = CyriTix.PixelHelper.GetComponentBitCount(input.PixelType) >> 3;
        var componentByteCountMask = CyriTix.PixelHelper.GetComponentBitCount(mask.PixelType) >> 3;
        var inputWidthInBytes = input.WidthInBytes;
        var maskWidthInBytes = mask.WidthInBytes;

        Action<int> bodyProcessRow = (rowIndex) =>
        {
            var pIn = inputImg[rowIndex];
            var pMask = maskImg[rowIndex];
            var pOut = outputImg[rowIndex];

            // Equal component widths: every input byte is paired with a mask byte.
            if (componentByteCountInput == componentByteCountMask)
            {
                // we need a 1:n mask
                if (componentByteCountMask == 1)
                {
                  // With 1-byte components the inner loop runs once, so each output byte is the
                  // input byte times the mask byte at the same offset, over 255. For example,
                  // input 200 with mask 128 gives 25600 / 255 = 100 in integer division; mask 255
                  // keeps the value and mask 0 clears it.
                  unsafe
                  {
                    for (int i = 0; i < inputWidthInBytes; i+=componentByteCountMask)
                    {
                      var byteval = *(pMask + i);
                      for (int j = 0; j < componentByteCountInput; j++)
                      {
                        pOut[i + j] = (byte)((pIn[i + j]* byteval) / 255);
                      }
                    }
                  }
                }
                else
                {
                  unsafe
                  {
                    // Wider components: a 16-bit value is scaled as one number by the mask value at
                    // the same offset; other widths scale each byte by the mask byte at the same
                    // offset.
                    for (int i = 0; i < inputWidthInBytes; i+=componentByteCountMask)
                    {
                      if (componentByteCountMask == 2)
                      {
                        var wordval = *(ushort*)(pMask + i);
                        *(ushort*)(pOut + i) = (ushort)((*(ushort*)(pIn + i) * (uint)wordval) / 65535);
                        continue;
                      }
                      for (int j = 0; j < componentByteCountInput; j++)
                      {
                        var byteval = *(pMask + i+j);
                        pOut[i + j] = (byte)((pIn[i + j]* byteval) / 255);
                      }
                    }
                  }                    
                }

            }
            else
            {
                // ok,  we do not have properly differing bbp
                var inputMask = false;
                var byteCountInput = componentByteCountInput;
                var byteCountMask = componentByteCountMask;
                // After the swap, byteCountInput holds the wider and
                // byteCountMask the narrower component width, and inputMask records that
                // the mask was the wider one.
                if (byteCountInput < byteCountMask)
                {
                    var tmp = byteCountInput;
                    byteCountInput = byteCountMask;
                    byteCountMask = tmp;
                    inputMask = true;
                }

                // The narrower side has 1-byte components: both branches below step by the wider
                // width and scale every byte of a step by a single mask byte.
                if (byteCountMask == 1)
                {
                    if (inputMask)
                    {
                      unsafe
                      {
                        for (int i = 0; i < inputWidthInBytes; i += byteCountInput)
                        {
                          var byteval = *(pMask + i);

                          for (int j = 0; j < byteCountInput; j++)
                          {
                            pOut[i + j] = (byte)((pIn[i + j]* byteval) / 255);
                          }
                        }
                      }
                    }
                    else
                    {
                        // greyscale input, rgb mask
                        unsafe
                        {
                          for (int i = 0; i < inputWidthInBytes; i += byteCountInput)
                          {
                            var byteval = *(pMask + i / byteCountInput);

                            for (int j = 0; j < byteCountInput; j++)
                            {
                              pOut[i + j] = (byte)((pIn[i + j]* byteval) / 255);
                            }
                          }
                        }
                    }
                }
                else
                {
                  // Both widths exceed 1 byte: the loop steps by the narrower width and scales
                  // each byte by the mask byte at the same offset.
                  unsafe
                  {
                    for (int i = 0; i < inputWidthInBytes; i += byteCountMask)
                    {
                      for (int j = 0; j < byteCountMask; j++)
                      {
                        var byteval = *(pMask + i + j);
                        pOut[i + j] = (byte)((pIn[i + j]* byteval) / 255);
                      }
                    }
                  }
                }
            }
        };

        // Parallel.For returns only after every row from 0 to Height − 1 has been processed.
        Parallel.For(0, rowCount, bodyProcessRow);
    }

    /// <summary>
    /// Throws on the first rule broken, checked in this order: missing images, mask size against
    /// the input, component counts of input and mask, output size, then output pixel type. The
    /// mask's pixel type may differ from the input's as long as its component count matches.
    /// </summary>
    private void CheckData(Image2d input, Image2d mask, Image2d output)
    {
        if (input == null)
        {
            throw ProcessingExceptionHelper.MissingInput(Name);
        }
        if (mask == null)
        {
            throw ProcessingExceptionHelper.MissingInput(Name, 1);
        }
        if (output == null)
        {
            throw ProcessingExceptionHelper.MissingOutput(Name);
        }

        if (input.Width != mask.Width)
        {
            throw ProcessingExceptionHelper.WrongInputSize(Name, ImageDimension.X, mask.Width, input.Width,1);
        }
        if (input.Height != mask.Height)
        {
            throw ProcessingExceptionHelper.WrongInputSize(Name, ImageDimension.Y, mask.Height, input.Height,1);
        }

        if (PixelHelper.GetComponentCount(input.PixelType) != PixelHelper.GetComponentCount(mask.PixelType))
        {
            throw ProcessingExceptionHelper.MixedInputImageTypes(1, Name);
        }

        if (input.Width != output.Width)
        {
            throw ProcessingExceptionHelper.WrongOutputSize(Name, ImageDimension.X, output.Width, input.Width,0);
        }
        if (input.Height != output.Height)
        {
            throw ProcessingExceptionHelper.WrongOutputSize(Name, ImageDimension.Y, output.Height, input.Height,0);
        }

        if (output.PixelType != input.PixelType)
        {
            throw ProcessingExceptionHelper.WrongOutputPixelType(Name, output.PixelType, input.PixelType);
        }
    }
}
} 
