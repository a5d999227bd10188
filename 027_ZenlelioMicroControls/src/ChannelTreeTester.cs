/*
 * Fills a ChannelTree with fixed sample data: two top-level tracks, then a third track holding two
 * channels. Each channel gets its own three-brush color list with one selected entry, plus a
 * wavelength range. Track 3 is added last, after its channels and laser lines are attached.
 */
namespace Zenlelio.Micro.Controls
{
  using System.Windows.Media;
  /// <summary>
  /// Dient ausschließlich der Testfähigkeit des ChannelTree.
  /// </summary>
  public class ChannelTreeTester
  {
    /// <summary>
    /// Initialisiert den ChannelTree
    /// </summary>
    public void Populate(ChannelTree channelTree)
    {
        // Track 3 and Ch 2 are both given this one list instance, so a change to it shows in both.
        LaserLineList lasers = new LaserLineList();
        lasers.Add(new LaserLineItem(458));
        lasers.Add(new LaserLineItem(488));
        lasers.Add(new LaserLineItem(633));

        // erstes Level
        ChannelItem channelTrack1 = new ChannelItem("Track 1", "This is Track 1", false, true);
        channelTree.Add(channelTrack1);
        ChannelItem channelTrack2 = new ChannelItem("Track 2", "This is Track 2", false, true);
        channelTree.Add(channelTrack2);
        // zweites Level
        ChannelItem channelTrack3 = new ChannelItem("Track 3", "This is Track 3", false, true);
        // Farbe Arrays
        ChannelColorList color = new ChannelColorList();
        color.Add(new ChannelColorItem(new SolidColorBrush(Colors.Red)));
        color.Add(new ChannelColorItem(new SolidColorBrush(Colors.Blue)));
        color.Add(new ChannelColorItem(new SolidColorBrush(Colors.Yellow)));

        // drittes Level
        color.SelectedItem = color[0];
        ChannelItem channel1 = new ChannelItem("Ch 1", "This is Channel 1", true, true);
        channel1.Colors = color;
        // Ch 1 spans 450 to 500, which takes in the 458 and 488 laser lines.
        channel1.WavelengthStart = 450;
        channel1.WavelengthEnd = 500;
        channelTrack3.SubService.Add(channel1);
        channelTrack3.LaserLines = lasers;

        // Wie oben, nochmal
        color = new ChannelColorList();
        // Ch 2 gets a fresh list so that selecting index 1 (Blue) here leaves Ch 1's selection at
        // index 0 (Red).
        color.Add(new ChannelColorItem(new SolidColorBrush(Colors.Red)));
        color.Add(new ChannelColorItem(new SolidColorBrush(Colors.Blue)));
        color.Add(new ChannelColorItem(new SolidColorBrush(Colors.Yellow)));

        // drittes Level
        color.SelectedItem = color[1];
        ChannelItem channel2 = new ChannelItem("Ch 2", "This is Channel 2", true, true);
        channel2.Colors = color;
        // Ch 2 spans 600 to 680, which takes in the 633 laser line.
        channel2.WavelengthStart = 600;
        channel2.WavelengthEnd = 680;
        channel2.LaserLines = lasers;

        channelTrack3.SubService.Add(channel2);

        // Items im Treeview
        channelTree.Add(channelTrack3);

    }
  }
}
