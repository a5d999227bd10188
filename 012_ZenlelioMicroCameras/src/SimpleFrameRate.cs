/*
 * Measures frames per second over windows of at least FrameRateDelay milliseconds. Start zeroes
 * the rate and count and restarts the stopwatch. Each NextFrameArrived counts a frame and, once
 * the window has elapsed, computes the rate and opens a new window. FrameRate keeps its previous
 * value between windows.
 */
using Zenlelio.Micro.Diagnostics;

namespace Zenlelio.Micro.Cameras
{
  public class SimpleFrameRate
  {
    private long frameRateDelay = 2000;
    private double frameRate = 0;
    private long frameCount = 0;
    private StopwatchTracer frameTime = new StopwatchTracer();

    public double FrameRate
    {
      get
      {
        return this.frameRate;
      }
    }

    public long FrameRateDelay
    {
      get
      {
        return this.frameRateDelay;
      }

      set
      {
        // Delays under 1000 ms are ignored, so each window lasts at least one second.
        if (value >= 1000)
        {
          this.frameRateDelay = value;
        }
      }
    }

    public void Start()
    {
      this.frameRate = 0;

      this.frameCount = 0;

      this.frameTime.Restart();
    }

    public void NextFrameArrived()
    {
      this.frameCount++;

      double elapsed = this.frameTime.ElapsedMilliseconds;
      if (elapsed >= this.frameRateDelay)
      {
        if (elapsed > 0)
        {
          // Example: 50 frames counted when 2000 ms have elapsed gives 50 * 1000 / 2000 = 25
          // frames per second.
          this.frameRate = (this.frameCount * 1000.0) / elapsed;
        }
        
        this.frameCount = 0;

        this.frameTime.Restart();
      }
    }
  }
}
