/*
 * Contract for a volume image held as Image2d slices reached by index. Its size, pixel type and
 * border are set through Initialize, and AllocateMemory then backs it with memory. It is
 * disposable, so holders end its life through Dispose.
 */
using System;
using System.Windows;
using Zenlelio.Micro;
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Reflection;


namespace Zenlelio.Micro.Processing.Components
{
  public interface IImageXd : IDisposable
  {
    // general volume properties
    PixelType PixelType { get; }
    int Width { get; }
    int Height { get; }
    int Depth { get; }
    Image3dBorder Border { get; }


    // memory management
    bool IsMemoryAllocated { get; }

    // Image2d slice access
    [NotNull]
    Image2d this[int index] { get; }

    void Initialize(int width, int height, int depth, PixelType pixelType, Image3dBorder border);
    void AllocateMemory();
  }
}
