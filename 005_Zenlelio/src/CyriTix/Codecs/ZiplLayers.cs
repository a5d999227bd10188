/*
 * Holds an ordered list of ZiplLayer objects and reads or writes it as a token sequence in an OLE
 * stream. The sequence is a header of an integer, a string, an object and another integer, then a
 * count and one object token per layer. ReadFromOleStream appends to the list without clearing it,
 * and both methods pass the parent storage through to each layer.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Zenlelio.Micro.Win32.Storage;
using Zenlelio.Micro.Interfaces;

namespace CyriTix.Codecs
{
   [StructLayout(LayoutKind.Sequential, Pack = 0), ComVisible(false)]
   internal class ZiplLayers : List<ZiplLayer>,
      IOleSerializable,
      IGetPersistenceGuid
   {
      #region Methods (3) 

      // Public Methods (2) 

      public void ReadFromOleStream(OleStream stream, OleStorage parentStorage)
      {
         // The header values and the header object are read and thrown away; the object is parsed
         // into a ZiplShape that is never kept, and only the count that follows is used.
         stream.ReadIntegerToken();
         stream.ReadStringToken();
         ZiplShape shape = new ZiplShape();
         stream.ReadObjectToken(shape, parentStorage);
         stream.ReadIntegerToken();
         int count = stream.ReadIntegerToken();
         for (int i = 0; i < count; i++)
         {
            ZiplLayer layer = new ZiplLayer();
            stream.ReadObjectToken(layer, parentStorage);
            Add(layer);
         }

      }

      public int WriteToOleStream(OleStream stream, OleStorage parentStorage)
      {
         int bytes = stream.WriteIntegerToken(0x10001004);
         bytes += stream.WriteStringToken("key");
         bytes += stream.WriteObjectNULLToken();
         bytes += stream.WriteIntegerToken(0x20001);

         int count = this.Count;
         bytes += stream.WriteIntegerToken(count);
         for (int i = 0; i < count; ++i)
         {
            ZiplLayer layer = this[i];
            // Each layer is stored under a name built from its index, e.g. the third layer as
            // Item(2).
            string name = string.Format("Item({0})", i);
            bytes += stream.WriteStoredObjectToken(layer, name, parentStorage);
         }
         return bytes;
      }

      #endregion Methods

      #region Methods (1) 

      // Private Methods (1) 

      Guid IGetPersistenceGuid.GetGuid()
      {
         return new Guid(0xf6977724, 0x21ff, 0x11d2, 0xbe, 0xc0, 0, 0x60, 8, 0x49, 60, 0x9b);
      }

      #endregion Methods
   }
}
