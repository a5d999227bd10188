/*
 * Stores a 2D camera image as a fixed 16-byte header followed by its raw pixel rows, and rebuilds
 * an image from those two parts, as the concrete codec for the camera-image pager base class. When
 * saving, GetHeaderData and GetSizeOfHeader supply the header and CopyData places the pixel bytes
 * after it. When reloading, GetSizeOfDataFromHeaderData reads the header to find how many data
 * bytes follow, and ReconstructObject allocates a new image and copies them back in. The header
 * offsets are fixed, so writing and reading must keep the same field order.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;

using CyriTix.Primitives;
using Zenlelio.Micro.Cameras.Primitives;

namespace Zenlelio.Micro.Acquisition.Processing
{
    public class ProcessingItemPagerImage2d : ProcessingItemPagerCameraImageStreamBase
    {
        public ProcessingItemPagerImage2d( string path )
            : base( path )
        {
        }

        protected override void GetHeaderData( CameraImageStream image, byte[] destBuffer, int offset )
        {
            Header header = new Header();
            header.Height = image.Height;
            header.Width = image.Width;
            // Pitch is stored as bytes per line rather than derived from width, because the data
            // size on reload is computed from it.
            header.Pitch = image.Image2d.GetBytesPerLine();
            header.PixelType = (int) image.PixelType;

            header.CopyToArray( destBuffer, offset );
        }

        protected override int GetSizeOfHeader()
        {
            return Header.SizeOfStruct;
        }
        protected override void CopyData( CameraImageStream imageStream, byte[] buffer, int offset )
        {
            Image2d image = imageStream.Image2d;

            // The raw pointer from GetDataBufferAtOffset is used only between BeginAccess and
            // EndAccess.
            image.BeginAccess();
            IntPtr dataBufferAtOffset = image.GetDataBufferAtOffset();
            // The destination index is the header size, so the pixel bytes land directly after the
            // 16-byte header in the buffer.
            Marshal.Copy( dataBufferAtOffset, buffer, GetSizeOfHeader(), GetSizeOfData( imageStream ) );
            image.EndAccess();
        }

        protected override int GetSizeOfDataFromHeaderData( byte[] headerData )
        {
            Header header = Header.GetFromArray( headerData, 0 );
            // For example, 1000 rows with a pitch of 4096 bytes gives 4,096,000 bytes of pixel
            // data to read after the header.
            return header.Height * header.Pitch;
        }
        protected override CameraImageStream ReconstructObject( byte[] headerData, byte[] data )
        {
            Header header = Header.GetFromArray( headerData, 0 );

            // The pixel type was stored as the integer value of the enum and is cast back here;
            // the buffer then receives all data.Length bytes saved at Height times Pitch.
            Image2d image = new Image2d( header.Width, header.Height, (Imaging.PixelType)header.PixelType );
            image.BeginAccess();
            IntPtr bufferPtr = image.GetDataBufferAtOffset();
            Marshal.Copy( data, 0, bufferPtr, data.Length ); 
            image.EndAccess();

            // Bits per pixel are not stored in the header; they are derived from the restored
            // pixel type.
            return new CameraImageStream( image, Imaging.PixelHelper.GetBitsPerPixel( image.PixelType ) );
        }

        private struct Header
        {
            /// <summary>
            /// Four 4-byte integers: Width at offset 0, Height at 4, PixelType at 8 and Pitch at
            /// 12.
            /// </summary>
            public const int SizeOfStruct = 16;

            public int Width;
            public int Height;
            public int PixelType;
            public int Pitch;

            /// <summary>
            /// BitConverter uses the machine's byte order, so the header is read back in the same
            /// byte order it was written on that machine.
            /// </summary>
            public static Header GetFromArray( byte[] data, int offset )
            {
                Header header = new Header();
                header.Width = BitConverter.ToInt32( data, offset );
                header.Height = BitConverter.ToInt32( data, offset + 4 );
                header.PixelType = BitConverter.ToInt32( data, offset + 8 );
                header.Pitch = BitConverter.ToInt32( data, offset + 12 );

                return header;
            }

            public void CopyToArray( byte[] dest, int offset )
            {
                Buffer.BlockCopy( BitConverter.GetBytes( Width ), 0, dest, offset + 0, 4 );
                Buffer.BlockCopy( BitConverter.GetBytes( Height ), 0, dest, offset + 4, 4 );
                Buffer.BlockCopy( BitConverter.GetBytes( PixelType ), 0, dest, offset + 8, 4 );
                Buffer.BlockCopy( BitConverter.GetBytes( Pitch ), 0, dest, offset + 12, 4 );
            }
        }
    }
}
