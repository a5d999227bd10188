/*
 * Serializes a layer's shape collection to and from OLE stream tokens: writing emits an integer,
 * the name "Default", the shapes as a stored object and a count of 1, while reading skips two
 * tokens and loads fresh shapes.
 */
using System;
using System.Runtime.InteropServices;
using Zenlelio.Micro.Win32.Storage;
using Zenlelio.Micro.Interfaces;
using CyriTix;

namespace CyriTix.Codecs
{
    internal class ZiplLayer : IOleSerializable, IGetPersistenceGuid
    {
        private ZiplShapes shapes = null;
        private int        flags = 0;

        /// <summary>
        /// Lazy creation means callers never get null, even after the setter assigned null.
        /// </summary>
        public ZiplShapes Shapes { get { if (shapes == null) { shapes = new ZiplShapes(); } return shapes; } set { shapes = value; } }
        public Int32      Flags { get { return (flags);} set {this.flags = value;} }

        #region IOleSerializable Members

        public  void ReadFromOleStream( OleStream stream, OleStorage parentStorage )
        {
            // The integer and string values are read only to advance the stream and are discarded.
            stream.ReadIntegerToken();
            stream.ReadStringToken();
            shapes = new ZiplShapes();
            stream.ReadObjectToken(shapes, parentStorage);
        }

        public int WriteToOleStream( OleStream stream, OleStorage parentStorage )
        {
            int bytesWritten = 0;
            bytesWritten += stream.WriteIntegerToken(0x10002007);
            bytesWritten += stream.WriteStringToken("Default");
            // Goes through the Shapes property, not the field, so a collection exists before it is
            // written.
            bytesWritten += stream.WriteStoredObjectToken(Shapes, "Shapes", parentStorage);
            int numshapes = 1;
            bytesWritten += stream.WriteIntegerToken(numshapes);
            return bytesWritten;
        }
        #endregion
        #region IGetPersistenceGuid Member
        Guid IGetPersistenceGuid.GetGuid()
        {
            return new Guid(0xF6977722, 0x21FF, 0x11D2, 0xBE, 0xC0, 0x00, 0x60, 0x08, 0x49, 0x3C, 0x9B);
        }
        #endregion
    }
}
