/*
 * How the positions of a single tile region array are laid out over its outline: their number,
 * the share of the outline's extent they spread over (centred), a pull towards the centre
 * (Bias > 0) or the border (Bias < 0), and whether they are placed at random or on a grid.
 */
using System.ComponentModel;

namespace Zenlelio.Micro.Acquisition
{
    public class SingleTileRegionArrayDistributionInfo : INotifyPropertyChanged
    {
        public SingleTileRegionArrayDistributionInfo()
        {
            Count = 10;
            Coverage = 1.0;
        }

        public uint Count { get; set; }

        /// <summary>
        /// The share (0..1] of the outline's width and height that the positions spread over.
        /// </summary>
        public double Coverage { get; set; }

        /// <summary>
        /// -1..1: positive values pull the positions towards the centre, negative towards the border.
        /// </summary>
        public double Bias { get; set; }

        public bool IsRandom { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Announces a change of <paramref name="propertyName"/> (views bound to it read it again).
        /// </summary>
        public void RaisePropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
