/*
 * The kernel of CRC2d: the CRC16 of the selected mode over the raw bytes of every line of the
 * input (Width * bytes per pixel, borders left out). In line-sum mode every line gets its own CRC
 * and CRCValue is their sum, so that the values of strips add up to the value of the whole plane;
 * otherwise one CRC runs on from line to line.
 */
using CyriTix;
using CyriTix.Primitives;

namespace Zenlelio.Micro.Processing.Primitives
{
    public partial class CRC2d
    {
        private unsafe void ExecuteOnData(Image2dData inputData)
        {
            var crc16 = new CRC16(crcMode);
            byte** lines = (byte**)inputData.dataLines;
            int size = inputData.Width * inputData.GetBytesPerPixel();
            if (crcLineSum)
            {
                double sum = 0;
                for (int y = 0; y < inputData.Height; y++)
                {
                    sum += crc16.GetCRC(lines[y], size);
                }
                crcValue = sum;
            }
            else
            {
                ushort crc = 0;
                for (int y = 0; y < inputData.Height; y++)
                {
                    crc = crc16.GetCRC(crc, lines[y], size);
                }
                crcValue = crc;
            }
        }
    }
}
