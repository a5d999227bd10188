/*
 * Renders one channel of an image document, or a ratio image when ChannelId is negative. Before
 * drawing, it checks whether the sub-block at the current time point has data, and for ratio
 * images whether it carries the ratio-calculated tag. If not, it moves the accessor's StartT back
 * to the last valid time point and passes the accessor to the channel. It then draws with a
 * single-channel copy of the display setting, or with the base renderer when no channel applies.
 */
namespace Zenlelio.Micro.Processing.ViewModels
{
  using System.Windows;
  using System.Windows.Media;

  using Zenlelio.Micro.Graphics;
  using CyriTix;
  using CyriTix.View;
  using CyriTix.ViewModels;

  public class ImageChannelViewModel : Image2dViewModel
  {
    /// <summary>
    /// The default of -1 selects the ratio path and makes GetRenderDisplaySetting return null.
    /// </summary>
    private int channelId = -1;

    public int ChannelId
    {
      get
      {
        return this.channelId;
      }

      set
      {
        this.channelId = value;
      }
    }

    public bool HasEmptyContent { get; set; }

    /// <summary>
    /// Render the element content.
    /// </summary>
    /// <param name="drawingContext">The current drawing context to draw to.</param>
    /// <param name="renderContext">Context for rendering.</param>
    protected override void RenderCore(DrawingContext drawingContext, RenderContext renderContext)
    {
      ImageDocument document = this.Data as ImageDocument;
      if (document == null)
      {
        return;
      }

      // Falls back only when the accessor exists and the current time point has no usable data.
      if ((this.CurrentImageAccessor != null) && !this.GetValidSubBlock(document, this.ChannelId, this.CurrentImageAccessor.Bounds.StartT))
      {
        this.CurrentImageAccessor.Bounds.StartT = this.GetLastValidSubBlockStartT(document, this.CurrentImageAccessor.Bounds.StartT);

        if ((this.DisplaySetting.Channels.Count > 0) && (this.ChannelId < this.DisplaySetting.Channels.Count))
        {
          // A negative ChannelId maps to channel 0 when the accessor is handed to the display
          // setting.
          int channelIndex = this.ChannelId >= 0 ? this.ChannelId : 0;
          this.DisplaySetting.Channels[channelIndex].SetCurrentImageAccessor(this.CurrentImageAccessor);
        }
      }

      DisplaySetting displaySetting = this.GetRenderDisplaySetting();
      if (displaySetting != null)
      {
        this.RenderWithDisplaySetting(drawingContext, renderContext, displaySetting);
      }
      else
      {
        base.RenderCore(drawingContext, renderContext);
      }
    }

    private DisplaySetting GetRenderDisplaySetting()
    {
      if ((this.DisplaySetting == null) || this.channelId < 0 || this.channelId >= this.DisplaySetting.Channels.Count)
      {
        return null;
      }

      // Merge and selection are changed on the copy from Clone, not on the view model's own
      // DisplaySetting.
      DisplaySetting displaySetting = this.DisplaySetting.Clone();
      displaySetting.MergeChannels = false;
      displaySetting.SelectedChannel = displaySetting.Channels[this.channelId];
      return displaySetting;
    }

    private bool GetValidSubBlock(ImageDocument imageDocument, int channelIndex, int timeIndex)
    {
      int checkIndex = channelIndex >= 0 ? channelIndex : 0;

      ImageSubBlock subBlock = PhysiologyHelper.GetImageSubBlock(imageDocument, checkIndex, timeIndex);
      if (subBlock != null && subBlock.DataSize > 0)
      {
        // A ratio view (ChannelId below 0) also needs the ratio-calculated tag, so a frame that
        // has data but no computed ratio still counts as invalid.
        if ((this.ChannelId < 0) && !subBlock.Metadata.Tags.Contains(PhysiologyHelper.TagRatioIsCalculated))
        {
          return false;
        }

        return true;
      }

      return false;
    }

    private int GetLastValidSubBlockStartT(ImageDocument imageDocument, int currentTimeIndex)
    {
      int lastValidIndex = currentTimeIndex;
      int useChannel = (this.ChannelId < 0) ? 0 : this.ChannelId;

      // The search scans downward from the time point before the current one. For example, from
      // StartT 5 with frame 4 empty and frame 3 valid, it returns 3. If no earlier frame is valid,
      // it returns 0.
      while (--lastValidIndex >= 0)
      {
        if (this.GetValidSubBlock(imageDocument, useChannel, lastValidIndex))
        {
          return lastValidIndex;
        }
      }

      return 0;
    }
  }
}
