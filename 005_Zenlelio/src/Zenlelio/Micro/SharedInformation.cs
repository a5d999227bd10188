#region Using Directives

using System;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Text;
using System.Threading;

#endregion

namespace Zenlelio.Micro
{
    [Obsolete("Replaced by SharedImageInformation")]
    public class SharedInformation
    {
        #region ReadDelegate

        // This code delegate read and unlocks mutex 
        public delegate void ReadDelegate(IXPersistable persistableObject);

        #endregion

        private DateTime accessTime;
        private MemoryMappedFile mappedFile;
        private MemoryMappedViewStream mappedStream;
        private Mutex mutex;

        public DateTime AccessTime
        {
            get
            {
                return accessTime;
            }
        }

        public void Open(string name, int size)
        {
            mappedFile = MemoryMappedFile.CreateOrOpen(name, size);
            // The mutex name is derived from the map name, so every process that opens the same
            // name shares the same lock.
            mutex = new Mutex(false, name + "_Mutex");

            mappedStream = mappedFile.CreateViewStream(0, size);
        }

        // Read methods loads information from memory. After that it releases the lock
        public void Read(IXPersistable persistableObject)
        {
            string xmlString = null;
            // Waiting is capped at 100 ms; on timeout nothing is read and the object is left
            // unchanged.
            if (mutex.WaitOne(100))
            {
                try
                {
                    mappedStream.Seek(0, SeekOrigin.Begin);
                    var reader = new BinaryReader(mappedStream, Encoding.Unicode);
                    // The layout is 8 bytes of ticks followed by a length-prefixed UTF-16 string,
                    // matching Write.
                    long fileTicks = (long) reader.ReadUInt64();
                    // The ticks are stored from UtcNow, but the DateTime is built with an unspecified
                    // kind.
                    accessTime = new DateTime(fileTicks);
                    xmlString = reader.ReadString();
                }
                finally
                {
                    mutex.ReleaseMutex();
                }
            }

            // Short strings are ignored, so zeroed memory that reads as an empty string loads
            // nothing.
            if (xmlString != null && xmlString.Length > 5)
            {
                persistableObject.LoadFromXmlString(xmlString);
            }
        }

        // Method to load information from shared memory
        // Before loading data we lock mutex
        // after loading data we call readDelegate to allow caller do something with loaded information
        // and only after we unlock memory.
        public void Read(IXPersistable persistableObject, ReadDelegate readDelegate)
        {
            if (mutex.WaitOne(100))
            {
                try
                {
                    // The inner Read takes the same mutex again; a Mutex is reentrant for its owning
                    // thread, so this nests instead of blocking.
                    Read(persistableObject);
                    if (readDelegate != null)
                    {
                        readDelegate(persistableObject);
                    }
                }
                finally
                {
                    mutex.ReleaseMutex();
                }
            }
        }

        // Method to write some information to shared memory
        // We serialize objects to xmlStrings and then push xml to memory.
        // At this moment dataTime("now") is also pushed
        // We use Mutex to lock memory while we are writing.
        public void Write(IXPersistable persistableObject)
        {
            // The XML is built before locking, so the mutex is held only for the copy into memory.
            string xmlString = persistableObject.GetUnformattedXmlString("temp");
            if (mutex.WaitOne(100))
            {
                try
                {
                    mappedStream.Seek(0, SeekOrigin.Begin);
                    var writer = new BinaryWriter(mappedStream, Encoding.Unicode);
                    accessTime = DateTime.UtcNow;
                    writer.Write(AccessTime.Ticks);
                    // The string must fit in the size given to Open along with the 8-byte header, or
                    // the view stream throws.
                    writer.Write(xmlString);
                }
                finally
                {
                    mutex.ReleaseMutex();
                }
            }
        }

        public void Close()
        {
            if (mappedFile == null)
            {
                return;
            }
            mappedStream.Close();
            mappedFile.Dispose();
            mutex.Dispose();
            mappedStream = null;
            mappedFile = null;
            mutex = null;
        }
    }
}
