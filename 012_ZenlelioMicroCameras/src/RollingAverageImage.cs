/*
 * Holds the settings and state for a rolling average of camera images: the number of images in the
 * window, the current averaged image and a running count. Reset drops the averaged image and
 * zeroes the count so that averaging restarts.
 */
using Zenlelio.Micro.Cameras.Primitives;
using Zenlelio.Micro.Diagnostics;

namespace Zenlelio.Micro.Cameras
{
  public class RollingAverageImage
  {
    //Number of images considered for the rolling average
    private uint imageCount = 5;
    //Image containing the rolling average data
    private CameraImageStream averageImage = null;
    private static readonly ILog2 log =
      Log4NetWrapper.GetLogger(typeof(RollingAverageImage));

    public RollingAverageImage()
    { 
    }

    public uint ImageCount
    {
      get
      {
        return this.imageCount;
      }

      set
      {
        // Values of 0 and 1 are ignored and the previous window size is kept, so the window is
        // always at least 2.
        if (value > 1)
        {
          this.imageCount = value;
        }
      }
    }

    public CameraImageStream AverageImage
    {
      get
      {
        return this.averageImage;
      }
    }

    private uint currentCount = 0;

    public void Reset()
    {
      this.averageImage = null;
      this.currentCount = 0;
    }

    
    #region Image Combining Methods

    /// <summary>
    /// Adds a frame to the rolling average: the average moves towards the frame by 1/n, n counting the frames
    /// added so far up to ImageCount (a frame of another size or pixel type restarts the average).
    /// </summary>
    public void Add(CameraImageStream image)
    {
      if (this.averageImage == null || this.averageImage.Width != image.Width || this.averageImage.Height != image.Height || this.averageImage.PixelType != image.PixelType)
      {
        this.averageImage = new CameraImageStream(image);
        this.currentCount = 1;
        return;
      }

      if (this.currentCount < this.imageCount)
      {
        this.currentCount++;
      }

      this.averageImage.Average(image, this.currentCount);
    }

    #endregion

  }
}
