/*
 * Holds an ordered list of ZiplShape objects and reads or writes it in an OLE stream. The layout
 * is an integer, a string, another integer, a count and one object token per shape. Reading
 * appends to the list without clearing it.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Zenlelio.Micro.Win32.Storage;
using Zenlelio.Micro.Interfaces;

namespace CyriTix.Codecs
{
   [StructLayout(LayoutKind.Sequential, Pack = 0), ComVisible(false)]
   internal class ZiplShapes : List<ZiplShape>,
      IOleSerializable,
      IGetPersistenceGuid
   {
      #region Methods (3) 

      // Public Methods (2) 

      public void ReadFromOleStream(OleStream stream, OleStorage parentStorage)
      {
         // The three header values are read and ignored; unlike ZiplLayers, no header object sits
         // between them.
         stream.ReadIntegerToken();
         stream.ReadStringToken();
         stream.ReadIntegerToken();
         int count = stream.ReadIntegerToken();
         for (int i = 0; i < count; i++)
         {
            ZiplShape shape = new ZiplShape();
            stream.ReadObjectToken(shape, parentStorage);
            this.Add(shape);
         }
      }

      public int WriteToOleStream(OleStream stream, OleStorage parentStorage)
      {
         int bytes = stream.WriteIntegerToken(0x10001004);
         bytes += stream.WriteStringToken("key");
         bytes += stream.WriteIntegerToken(0x20001);

         int count = this.Count;
         bytes += stream.WriteIntegerToken(count);
         // Every shape is written as a streamed object tagged with this one fixed GUID, not under
         // a named entry in the parent storage.
         Guid guid = new Guid("f6977547-21ff-11d2-bec0-006008493c9b");
         for (int i = 0; i < count; ++i)
         {
            ZiplShape shape = this[i];
            bytes += stream.WriteStreamedObjectToken(shape, guid);
         }
         return bytes;
      }

      #endregion Methods

      #region Methods (1) 

      // Private Methods (1) 

      Guid IGetPersistenceGuid.GetGuid()
      {
         return new Guid(0x2cb87eb1, 0xcce5, 0x11d3, 0x80, 0x4d, 0, 0x60, 8, 0x49, 60, 0x9b);
      }

      #endregion Methods
   }
}
