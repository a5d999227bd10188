/*
 * Computes a 16-bit CRC over an image's raw data, with a selectable variant, and keeps the result
 * in CRCValue. Execute locks only the input and passes its data to ExecuteOnData. The nested CRC16
 * class holds the lookup tables and the per-byte update. CRCMode selects the chrLut-mapped path
 * (Ccitt, X25) or the direct path (XModem).
 */
using CyriTix;
using CyriTix.Primitives;


namespace Zenlelio.Micro.Processing.Primitives
{
    public partial class CRC2d : ImageProcessingPrimitive2d1In1Out
    {
        public CRC2d()
            : base()
        {
        }


        public CRC2d(Image2d input, Image2d output)
            : base(input, output)
        {
        }


        private double crcValue;

        public double CRCValue
        {
            get { return crcValue; }
            set { crcValue = value; }
        }

        private CrcMode crcMode;

        public CrcMode CRCMode
        {
            get { return crcMode; }
            set { crcMode = value; }
        }

        /// <summary>
        /// Line-sum mode is on unless switched off.
        /// </summary>
        private bool crcLineSum = true;

        public bool UseCRCLineSum
        {
            get { return crcLineSum; }
            set { crcLineSum = value; }
        }

        public override bool SupportsInputPixelType(PixelType pixelType)
        {
            // Any pixel type is accepted because the CRC runs over bytes.
            return true;
        }

        public override void Execute()
        {
            using (new ImageDataLock(Input))
            {
                ExecuteOnData(Input.Data);
            }
        }

        #region private CRC16 class

        /// <summary>
        /// Table-driven CRC engine. The constructor fills crcTable and chrLut once, Mode decides
        /// whether bytes and the running value pass through chrLut, and GetCRC consumes one byte
        /// per table lookup.
        /// </summary>
        private sealed class CRC16
        {
            private CrcMode crcMode;
            private ushort[] crcTable = new ushort[256];
            private bool reference;
            private byte[] chrLut = new byte[256];

            public CRC16(CrcMode crcMode)
            {
                byte[] Rtbl = { 0x00, 0x08, 0x04, 0x0c, 0x02, 0x0a, 0x06, 0x0e, 0x01, 0x09, 0x05, 0x0d, 0x03, 0x0b, 0x07, 0x0f };
                for (ushort i = 0; i < 256; i++)
                {
                    crcTable[i] = Init((ushort)(i << 8), 0);
                    // Each chrLut entry puts the Rtbl entry of the low nibble into the high nibble
                    // and the Rtbl entry of the high nibble into the low nibble.
                    chrLut[i] = (byte)((Rtbl[i & 0x0f] << 4) | Rtbl[i >> 4]);
                }
                Mode = crcMode;
            }


            public CrcMode Mode
            {
                set
                {
                    crcMode = value;
                    // A CrcMode not listed here leaves reference at its previous value, which is
                    // false for a new instance.
                    switch (crcMode)
                    {
                        case CrcMode.Ccitt:
                        case CrcMode.X25:
                            reference = true;
                            break;
                        case CrcMode.XModem:
                            reference = false;
                            break;
                    }
                }
            }

            public unsafe ushort GetCRC(byte* ptrBuffer, int size)
            {
                return GetCRC(0x0000, ptrBuffer, size);
            }

            public unsafe ushort GetCRC(ushort crc, byte* ptrBuffer, int size)
            {

                ushort tmpcrc = crc;
                // For X25 the start value is inverted on entry and the result inverted on return,
                // so a start value of 0 begins from 0xffff and a returned value can be passed back in.
                if (crcMode == CrcMode.X25) tmpcrc = (ushort)(crc ^ 0xffff);
                if (reference)
                {
                    // On the chrLut path the running value enters with both bytes mapped through
                    // chrLut and swapped, and it leaves through the same mapping on return.
                    tmpcrc = (ushort)((chrLut[HiByte(tmpcrc)]) | (chrLut[LoByte(tmpcrc)] << 8));

                    for (int num = 0; num < size; num++)
                    {
                        // Each step indexes the table with the data byte XOR the high byte of the
                        // running value, then XORs in the low byte shifted up. With size 0 the
                        // loop is skipped.
                        tmpcrc = (ushort)(crcTable[chrLut[ptrBuffer[num]] ^ HiByte(tmpcrc)] ^ (LoByte(tmpcrc) << 8));
                    }
                }
                else
                {
                    for (int num = 0; num < size; num++)
                    {
                        tmpcrc = (ushort)(crcTable[ptrBuffer[num] ^ HiByte(tmpcrc)] ^ (LoByte(tmpcrc) << 8));
                    }
                }
                ushort result = (ushort)(!reference ? tmpcrc : (chrLut[HiByte(tmpcrc)]) | (chrLut[LoByte(tmpcrc)] << 8));
                return crcMode == CrcMode.X25 ? (ushort)(result ^ 0xffff) : result;

            }

            private static byte LoByte(ushort w)
            {
                return (byte)(w & 0xff);
            }
            private static byte HiByte(ushort w)
            {
                return (byte)((w >> 8) & 0xff);
            }

            private static ushort Init(ushort crc, byte onech)
            {
                ushort tmpcrc = (ushort)(crc ^ (onech << 8));
                // Builds each table entry in eight shift steps, XORing the shifted value with
                // 0x1021 whenever the top bit was set. With onech 0, as the constructor passes,
                // the start value is crc itself.
                for (long bit = 0; bit < 8; bit++)
                    tmpcrc = (ushort)((tmpcrc & 0x8000) != 0 ? ((tmpcrc & 0x7fff) << 1) ^ 0x1021 : (tmpcrc << 1));
                return tmpcrc;
            }
        }

        #endregion
    }
}
