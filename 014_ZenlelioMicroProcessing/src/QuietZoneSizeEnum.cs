/*
 * The size of the blank margin (quiet zone) that the barcode reader expects around a barcode.
 * Set on the reader through its QuietZoneSize property.
 */
namespace Zenlelio.Micro.Processing
{
    public enum QuietZoneSizeEnum
    {
        Normal,
    }
}
