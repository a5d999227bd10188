/*
 * Holds the acquisition rectangle and its four parts for the ROI panel's spin boxes. Each part
 * setter rebuilds the rectangle, keeps it inside the control's FrameMaxSelectionRect, pushes it to
 * FrameSelectionRect and raises change notifications. That push runs the control's
 * FrameRect_Changed, which assigns Rectangle again with the same value, and the equality check
 * stops the loop. Nothing happens until the control sets ControlROI.
 */
using System;
using System.Windows;
using System.Windows.Threading;

namespace Zenlelio.Micro.Devices.Cameras.Controls
{
  public class CameraAcquisitionROIViewModel : BindableObject
  {
    private System.Windows.Rect rectangle;
    private double rectWidth;
    private double rectHeight;
    private double rectLeft;
    private double rectTop;
    /// <summary>
    /// The timer is created with the view model, so it ticks on the dispatcher of the thread that
    /// constructed it.
    /// </summary>
    private DispatcherTimer timerEndChange = new DispatcherTimer();

    public CameraAcquisitionROIControl ControlROI { get; set; }

    public System.Windows.Rect Rectangle
    {
      get
      {
        return this.rectangle;
      }
      set
      {
        // Rect.Empty is still stored, but the early return below leaves the parts unchanged and
        // raises no notifications.
        if (this.ControlROI == null || !(this.rectangle != value))
          return;
        this.rectangle = value;
        if (value == System.Windows.Rect.Empty)
          return;
        this.rectWidth = this.rectangle.Width;
        this.rectHeight = this.rectangle.Height;
        this.rectLeft = this.rectangle.Left;
        this.rectTop = this.rectangle.Top;
        this.ControlROI.FrameSelectionRect = this.rectangle;
        this.OnPropertyChanged("Rectangle");
        this.OnPropertyChanged("RectWidth");
        this.OnPropertyChanged("RectHeight");
        this.OnPropertyChanged("RectLeft");
        this.OnPropertyChanged("RectTop");
      }
    }

    public double RectWidth
    {
      get
      {
        return this.rectWidth;
      }
      set
      {
        if (this.ControlROI == null || this.rectangle == System.Windows.Rect.Empty || this.rectWidth == value)
          return;
        // Disabling and re-enabling the timer restarts its interval, so Tick fires only 500 ms
        // after the last edit.
        this.timerEndChange.IsEnabled = false;
        double x1 = this.rectangle.X;
        double x2 = x1;
        // This shifts the rectangle left by whatever it overhangs the right edge. With a maximum
        // rectangle of X 0 and width 2048, an X of 1500 and a new width of 1000 give 452, so X
        // becomes 1048.
        double overhang = x1 + value - this.ControlROI.FrameMaxSelectionRect.Width - this.ControlROI.FrameMaxSelectionRect.X;
        if (overhang > 0.0)
          x2 = x1 - overhang;
        this.rectangle = new System.Windows.Rect(x2, this.rectangle.Top, value, this.rectangle.Height);
        this.rectWidth = value;
        this.ControlROI.FrameSelectionRect = this.rectangle;
        this.rectLeft = x2;
        this.OnPropertyChanged("Rectangle");
        this.OnPropertyChanged("RectWidth");
        this.OnPropertyChanged("RectLeft");
        this.timerEndChange.IsEnabled = true;
      }
    }

    public double RectHeight
    {
      get
      {
        return this.rectHeight;
      }
      set
      {
        if (this.ControlROI == null || this.rectangle == System.Windows.Rect.Empty || this.rectHeight == value)
          return;
        this.timerEndChange.IsEnabled = false;
        double y1 = this.rectangle.Y;
        double y2 = y1;
        // Same as RectWidth, but vertical: an overhang past the bottom edge moves the top up by
        // that amount.
        double overhang = y1 + value - this.ControlROI.FrameMaxSelectionRect.Height - this.ControlROI.FrameMaxSelectionRect.Y;
        if (overhang > 0.0)
          y2 = y1 - overhang;
        this.rectangle = new System.Windows.Rect(this.rectangle.Left, y2, this.rectangle.Width, value);
        this.rectHeight = value;
        this.ControlROI.FrameSelectionRect = this.rectangle;
        this.rectTop = y2;
        this.OnPropertyChanged("Rectangle");
        this.OnPropertyChanged("RectHeight");
        this.OnPropertyChanged("RectTop");
        this.timerEndChange.IsEnabled = true;
      }
    }

    public double RectLeft
    {
      get
      {
        return this.rectLeft;
      }
      set
      {
        if (this.ControlROI == null || this.rectangle == System.Windows.Rect.Empty || this.rectLeft == value)
          return;
        this.timerEndChange.Stop();
        this.timerEndChange.IsEnabled = false;
        double currentWidth = this.rectangle.Width;
        double width = currentWidth;
        // Moving the left edge shrinks the width instead of shifting the rectangle. With a maximum
        // width of 2048, a width of 1000 and a new left of 1500 give 452, so the width becomes
        // 548.
        double overhang = currentWidth + value - this.ControlROI.FrameMaxSelectionRect.Width - this.ControlROI.FrameMaxSelectionRect.X;
        if (overhang > 0.0)
          width = currentWidth - overhang;
        this.rectangle = new System.Windows.Rect(value, this.rectangle.Y, width, this.rectangle.Height);
        this.ControlROI.FrameSelectionRect = this.rectangle;
        this.rectLeft = value;
        this.rectWidth = width;
        this.OnPropertyChanged("Rectangle");
        this.OnPropertyChanged("RectLeft");
        this.OnPropertyChanged("RectWidth");
        this.timerEndChange.IsEnabled = true;
      }
    }

    public double RectTop
    {
      get
      {
        return this.rectTop;
      }
      set
      {
        if (this.ControlROI == null || this.rectangle == System.Windows.Rect.Empty || this.rectTop == value)
          return;
        this.timerEndChange.IsEnabled = false;
        double currentHeight = this.rectangle.Height;
        double height = currentHeight;
        // Moving the top edge shrinks the height by any overhang past the bottom of the maximum
        // rectangle.
        double overhang = currentHeight + value - this.ControlROI.FrameMaxSelectionRect.Height - this.ControlROI.FrameMaxSelectionRect.Y;
        if (overhang > 0.0)
          height = currentHeight - overhang;
        this.rectangle = new System.Windows.Rect(this.rectangle.X, value, this.rectangle.Width, height);
        this.ControlROI.FrameSelectionRect = this.rectangle;
        this.rectTop = value;
        this.rectHeight = height;
        this.OnPropertyChanged("Rectangle");
        this.OnPropertyChanged("RectTop");
        this.OnPropertyChanged("RectHeight");
        this.timerEndChange.IsEnabled = true;
      }
    }

    public CameraAcquisitionROIViewModel()
    {
      // The interval is 500 ms: days, hours, minutes and seconds are zero.
      this.timerEndChange.Interval = new TimeSpan(0, 0, 0, 0, 500);
      this.timerEndChange.Tick += new EventHandler(this.TimerEndChange_Tick);
      this.timerEndChange.IsEnabled = false;
    }

    /// <summary>
    /// Only the part setters enable the timer, and they first check ControlROI, so it is set here.
    /// The rectangle is re-read from the control and reapplied; it changes nothing unless
    /// FrameSelectionRect was changed elsewhere in the meantime.
    /// </summary>
    private void TimerEndChange_Tick(object sender, EventArgs e)
    {
      this.timerEndChange.IsEnabled = false;
      this.Rectangle = this.ControlROI.FrameSelectionRect;
    }
  }
}
