/*
 * Holds a static bit-count helper and four delegate types marked for unmanaged function pointers
 * with the Cdecl calling convention, used to call native routines that work on 2d and 3d float
 * images. The 2d delegates take a raw float pointer, two sizes, two strides and three integer
 * options and return an int count; NumberDelegate3d returns a 64-bit count, and NumberDelegate3d2
 * takes a managed float array marshalled in and out and returns a float pointer. Memory behind an
 * image pointer must stay valid and unmoved for the whole native call.
 */
namespace Zenlelio.Micro.Analyzing.Processing.Primitives
{
  using System;
  using System.Runtime.InteropServices;

  /// <content>
  /// IDL code.
  /// </content>
  public partial class MorphologicalReconstruction
  {
    /// <summary>
    /// Count set bits
    /// </summary>
    /// <param name="val">32-bit value</param>
    /// <returns>Number of set bits in the val.</returns>
    private static int CountSetBits(UInt32 val)
    {
      // Counts set bits in parallel: each step adds neighbouring fields into fields twice as wide,
      // so after five steps the word holds the total.
      UInt32 count;
      count = val;
      // Adds each pair of adjacent bits into a 2-bit field; the pair 11 becomes 10 (two) and 01
      // stays one.
      count = (count & 0x55555555) + ((count & 0xaaaaaaaa) >> 1);
      // Adds neighbouring 2-bit counts into 4-bit fields, each at most 4.
      count = (count & 0x33333333) + ((count & 0xcccccccc) >> 2);
      // Adds neighbouring nibbles so each byte holds its own count, at most 8.
      count = (count & 0x0f0f0f0f) + ((count & 0xf0f0f0f0) >> 4);
      // Adds neighbouring bytes into 16-bit halves.
      count = (count & 0x00ff00ff) + ((count & 0xff00ff00) >> 8);
      // Adds the two halves into the final count from 0 to 32; for example 0xFF000001 ends as 9.
      count = (count & 0x0000ffff) + ((count & 0xffff0000) >> 16);
      // The count never exceeds 32, so the cast to int cannot overflow.
      return (int)count;
    }

    /// <summary>
    /// Pack the image block by union the connectivity flags
    /// at the boundary into the high 4 bits.
    /// Connectivity bits are: Wx^2+Ex^2+Ny^2+Sy^2.
    /// </summary>
    /// <param name="image">the image to pack (pointer to real data)</param>
    /// <param name="nx">size of X dimension of image</param>
    /// <param name="ny">size of Y dimension of image</param>
    /// <param name="vdx">stride (offset) to adress vdx dimension, normally x + (y*nx)</param>
    /// <param name="vdy">stride (offset) to adress vdy dimension, normally x + (y*nx)</param>
    /// <param name="cnx">the value of two pixels with touching borders</param>
    /// <param name="org">get original value</param>
    /// <param name="pad">pad value with this value</param>
    /// <returns>Number of used tiles</returns>
    [UnmanagedFunctionPointerAttribute(CallingConvention.Cdecl)]
    internal unsafe delegate int NumberDelegate2d(float *image, int nx, int ny, int vdx, int vdy, int cnx, int org, int pad);

    /// <summary>
    /// From IDL library MRVOLUME
    /// Counting component id set tiles
    /// </summary>
    /// <param name="image">image to insert to work.</param>
    /// <param name="nx">width of <paramref name="image"/></param>
    /// <param name="ny">length of <paramref name="image"/></param>
    /// <param name="vdx">not documented.</param>
    /// <param name="vdy">not documented.</param>
    /// <param name="cnx">not documented.</param>
    /// <param name="org">use original value (does not work socket 64bit).</param>
    /// <param name="pad">value for padding area.</param>
    /// <returns>number of tiles that are not pading tiles</returns>
    [UnmanagedFunctionPointerAttribute(CallingConvention.Cdecl)]
    internal unsafe delegate int NumberDelegate2d2(float *image, int nx, int ny, int vdx, int vdy, int cnx, int org, int pad);

    /// <summary>
    /// Pack the image block
    /// </summary>
    /// <param name="image">the image to pack</param>
    /// <param name="nx">size of X dimension of image</param>
    /// <param name="ny">size of Y dimension of image</param>
    /// <param name="nz">size of Z dimension of image</param>
    /// <param name="cnx">not documented</param>
    /// <param name="org">get original value</param>
    /// <param name="pad">pad value with this value</param>
    /// <returns>number of tiles that are not pading tiles</returns>
    [UnmanagedFunctionPointerAttribute(CallingConvention.Cdecl)]
    internal unsafe delegate Int64 NumberDelegate3d(float *image, Int32 nx, Int32 ny, Int32 nz, Int32 cnx, Int32 org, Int32 pad);

    /// <summary>
    /// From IDL library MRVOLUME
    /// </summary>
    /// <param name="connID">input and out image. Was a SInt32 array before.</param>
    /// <param name="nx">size of X dimension of image</param>
    /// <param name="ny">size of Y dimension of image</param>
    /// <param name="nz">size of Z dimension of image</param>
    /// <param name="org">if > 0 the original values are used as label value</param>
    /// <param name="pad">padd this value</param>
    /// <returns><paramref name="connID"/></returns>
    [UnmanagedFunctionPointerAttribute(CallingConvention.Cdecl)]
    internal unsafe delegate float *NumberDelegate3d2([InAttribute()][OutAttribute()] float[] connID, Int32 nx, Int32 ny, Int32 nz, Int32 org, Int32 pad);
  }
}
