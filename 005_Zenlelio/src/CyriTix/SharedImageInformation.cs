using System;
using System.Globalization;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;

using System.Text;
using Zenlelio.Micro;


namespace CyriTix
{
    /// <summary>
    /// Provides access to a named shared memory channel to be used to communicate data
    /// between processes when a given application or handler decides to implement
    /// this class. Only the bounds of the imageset and optional xml information will be shared, the (data) images themselves will not. 
    /// </summary>
    public class SharedImageInformation : IDisposable
    {
        /// <summary>
        /// Cached copy of the shared header; only refreshed under the mutex by InternalRefresh or
        /// set by InternalUpdateWriteAccessTime, so it can lag behind the other process.
        /// </summary>
        private DateTime lastWriteAccessTime;

        /// <summary>
        /// The number of write accesses on this channel
        /// </summary>
        private ulong writeAccessCounter;

        /// <summary>
        /// The number of imageset size changes (added/removed channels/slices/times etc.)
        /// </summary>
        private ulong imageStructureChangedCounter;

        /// <summary>
        /// Header layout: write time at 0, write counter at 8, structure counter at 16, each 8
        /// bytes. Both processes must agree on these offsets, so changing any of them breaks
        /// interop with partners built against the old layout.
        /// </summary>
        private const int AccessTimeOffset = 0;

        private const int AccessCounterOffset = 8;

        private const int ImageStructureChangedCounterOffset = 16;

        /// <summary>
        /// The bounds struct is written at 64 and must end before XmlOffset; growing
        /// SubsetBoundsStruct past 960 bytes would overlap the XML area.
        /// </summary>
        private const int BoundsOffset = 64;

        /// <summary>
        /// The XML string starts here and runs to the end of the mapping, so a 10000 byte channel
        /// leaves 8976 bytes for the length prefix and UTF-16 text.
        /// </summary>
        private const int XmlOffset = 1024;

        /// <summary>
        /// Equals XmlOffset: the smallest size Open accepts.
        /// </summary>
        public readonly int HeaderSize = XmlOffset;

        private MemoryMappedFile mappedFile;
        private MemoryMappedViewAccessor viewAccessor;
        private MemoryMappedViewStream mappedStream;

        private Mutex mutex;

        private bool isDisposed;

        /// <summary>
        /// View accessor for the underlying shared memory buffer.
        /// </summary>
        public MemoryMappedViewAccessor ViewAccessor
        {
            get
            {
                CheckDisposed();

                return this.viewAccessor;
            }
        }

        /// <summary>
        /// The last write access to the channel
        /// </summary>
        public DateTime LastWriteAccessTime
        {
            get
            {
                CheckDisposed();
                return this.lastWriteAccessTime;
            }
        }

        /// <summary>
        /// The number of write accesses to the channel
        /// </summary>
        public ulong WriteAccessCounter
        {
            get
            {
                CheckDisposed();
                return this.writeAccessCounter;
            }
        }

        /// <summary>
        /// The number of image structure changes on the channel
        /// </summary>
        public ulong ImageStructureChangedCounter
        {
            get
            {
                CheckDisposed();
                return this.imageStructureChangedCounter;
            }
        }

        /// <summary>
        /// The image subset bounds last read from or written to the channel
        /// </summary>

        public SubsetBounds Bounds
        {
            get
            {
                CheckDisposed();
                return this.boundsStruct.ToSubsetBounds();
            }
            
        }

        /// <summary>
        /// Opens a file sharing channel for the given name. The call does not block and does not wait for another partner
        /// to open or create a given communication channel. (Never use the same handle for sending and receiving messages.)
        /// </summary>
        /// <param name="fileName">The base file name</param>
        public void OpenForFile(string fileName)
        {
            FileInfo fileInfo = new FileInfo(fileName);

            // Default channel size of 10000 bytes; the file's full path becomes the channel name,
            // so two processes naming the same file share one channel.
            this.Open(fileInfo.FullName, 10000);
        }

        /// <summary>
        /// Opens a sharing channel for the given channel name and size. The call does not block and does not wait for another partner
        /// to open or create a given communication channel. (Never use the same handle for sending and receiving messages.)
        /// </summary>
        /// <param name="name">The channel name</param>
        /// <param name="size">The size of the shared memory in bytes</param>
        public void Open(string name, int size)
        {
            CheckDisposed();

            if (name == null)
            {
                throw new ArgumentNullException("name");
            }

            // The lower bound keeps room for the whole fixed header; the upper bound rejects sizes
            // within 1024 of int.MaxValue, matching the message.
            if (size < SharedImageInformation.XmlOffset || size + (long)XmlOffset > int.MaxValue)
            {
                throw new ArgumentException
                    (
                    String.Format
                            (
                                CultureInfo.CurrentCulture,
                                "Size must be in the range {0:N0} .. {1:N0}",
                                SharedImageInformation.XmlOffset,
                                int.MaxValue - 1024
                            ),
                        "size"
                    );
            }

            // ensure valid name, should be FQN
            name = name.Replace('\\', '_').Replace(':', '_').ToUpperInvariant();

            // CreateOrOpen lets whichever process comes first create the mapping; a later opener
            // gets the existing one at its original size, so both sides should pass the same size.
            this.mappedFile = MemoryMappedFile.CreateOrOpen(name, size);

            // The mutex name is derived from the normalized channel name so every partner on the
            // same channel locks the same kernel object.
            this.mutex = new Mutex(false, name + "_Mutex");

            // The stream and the accessor are two views of the same memory: the stream carries the
            // XML, the accessor carries the fixed header fields.
            this.mappedStream = this.mappedFile.CreateViewStream(0, size);

            this.viewAccessor = this.mappedFile.CreateViewAccessor();

            // Loads the current header at once so LastWriteAccessTime and the counters reflect any
            // partner that wrote before this process opened.
            this.InternalRefresh();
        }

        /// <summary>
        /// Reads the messages from the shared access buffer IF AND ONLY IF
        /// a new access time has been reported
        /// </summary>
        public bool ReadIfRequired(DateTime lastCheckTime, IXPersistable persistableObject, Action<IXPersistable> postRead)
        {
            CheckDisposed();

            var result = false;

            string xml = null;
            bool hasMutex = false;
            try
            {
                // Try to get the mutex for a maximum of 100ms if it is not
                // available just skip the sharedinfo this time
                if (this.mutex.WaitOne(100))
                {
                    hasMutex = true;

                    this.InternalRefresh();

                    // Only a write newer than the caller's last check counts as new; times are
                    // stored as UTC from ToBinary, so lastCheckTime should be UTC too.
                    if (this.lastWriteAccessTime > lastCheckTime)
                    {
                        result = true;
                        // Bounds are read only when a newer write is seen, so Bounds keeps the
                        // previous value otherwise.
                        this.InternalReadBounds();
                        
                        // If an object to pull is provided, lets get it
                        if (persistableObject != null)
                        {


                            this.mappedStream.Seek(XmlOffset, SeekOrigin.Begin);
                            // BinaryReader.ReadString expects the 7-bit length prefix that
                            // BinaryWriter.Write(string) emits in Write, with the same Unicode
                            // encoding; both sides must change together.
                            var reader = new BinaryReader(this.mappedStream, Encoding.Unicode);
                            xml = reader.ReadString();


                        }

                    }
                }
            }
            finally
            {
                if (hasMutex)
                {
                    this.mutex.ReleaseMutex();

                }

            }

            // Parsing and the callback run after the mutex is released, so a slow
            // LoadFromXmlString or postRead never blocks the writer.
            try
            {
                // It is possible that the header information is not valid, i.e. a non-XML or an invalid metadata string into the shared memory
                // nothing to worry about, just skip over. At least do not use xml strings of less than 5 characters
                if (xml != null && xml.Length > 5)
                {
                    // Any exception here, including one thrown by postRead, is swallowed, and the
                    // method still reports true.
                    persistableObject.LoadFromXmlString(xml);

                    if( postRead != null )
                    {
                        postRead(persistableObject);
                    }
                }

            }
            catch (Exception)
            {
                // Not long enough xml string etc.
            }
            return result;
        }
       
        /// <summary>
        /// Writes to the communication channel and notifies the partner of this information
        /// </summary>
        /// <param name="bounds">The subset bounds to send to the partner (may be null)</param>
        /// <param name="persistableObject">The object to send to the partner as xml (may be null)</param>
        public void Write(SubsetBounds bounds, IXPersistable persistableObject)
        {
            CheckDisposed();

            // Try to aquire the global mutex for a maximum of 100ms if it is not
            // available just skip the command this time.
            if (this.mutex.WaitOne(100))
            {
                try
                {
                    // The time and counter are updated before the payload, but readers also hold
                    // the mutex, so they never see the new time with a half-written payload.
                    this.InternalUpdateWriteAccessTime();

                    if (bounds != null)
                    {
                        this.InternalWriteBounds(bounds);
                    }

                    // If a custom object should be written, serialize as XML and 
                    // write to the shared memory
                    if (persistableObject != null)
                    {
                        // The shared information must be completing independent of the current
                        // reference CPP frontend. Always write xml information with invariant name etc formatting!

                        string xml = persistableObject.GetUnformattedXmlString("temp");
                        // The length prefix plus UTF-16 text must fit between XmlOffset and the end
                        // of the mapping, otherwise nothing is written and the old XML stays intact.
                        int byteCount = Encoding.Unicode.GetByteCount(xml);
                        int prefixSize = 1;
                        for (int n = byteCount; n >= 0x80; n >>= 7)
                        {
                            prefixSize++;
                        }

                        if ((long)byteCount + prefixSize > this.mappedStream.Length - XmlOffset)
                        {
                            throw new InvalidOperationException("The XML string does not fit into the shared memory channel.");
                        }

                        this.mappedStream.Seek(XmlOffset, SeekOrigin.Begin);
                        var writer = new BinaryWriter(this.mappedStream, Encoding.Unicode);
                        // A new XML string overwrites the old one from XmlOffset; bytes past its
                        // end stay from earlier writes but are ignored because of the length
                        // prefix.
                        writer.Write(xml);

                    }

                }
                finally
                {
                    this.mutex.ReleaseMutex();
                }
            }
        }

        /// <summary>
        /// Writes to the communication channel that the image structure (sizes of subimages) have changed and notifies
        /// the partner of this information. In other words the total image stack sizes have changed.
        /// </summary>
        public void NotifyImageStructureChanged()
        {
            CheckDisposed();

            // Try to aquire the global mutex for a maximum of 100ms if it is not
            // available just skip the command this time.
            if (this.mutex.WaitOne(100))
            {
                try
                {
                    this.InternalUpdateWriteAccessTime();

                    this.InternalUpdateStructureChangedCounter();

                }
                finally
                {
                    this.mutex.ReleaseMutex();
                }
            }

        }

        /// <summary>
        /// Disposes and closes shared info channel
        /// </summary>
        public void Close()
        {
            // Close is idempotent: a second call, or Dispose after Close, does nothing.
            if (this.isDisposed == false)
            {
                // A channel never opened has a null mappedFile and is only marked disposed here.
                if (this.mappedFile != null)
                {
                    this.mappedStream.Close();
                    this.viewAccessor.Dispose();
                    this.mappedFile.Dispose();

                    this.mutex.Dispose();

                    this.viewAccessor = null;
                    this.mappedStream = null;
                    this.mappedFile = null;

                    this.mutex = null;
                }

                this.isDisposed = true;

            }
        }

        /// <summary>
        /// Cleans up the needed memory resources, closes memory mapped files
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
        }

        /// <summary>
        /// Cleans up the needed memory resources, closes memory mapped files
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            this.Close();
        }

        /// <summary>
        /// Re-read access time information and access time/stamp
        /// </summary>
        private void InternalRefresh()
        {
            ulong l;

            this.viewAccessor.Read(AccessTimeOffset, out l);

            // An all-zero header, as in a freshly created mapping, decodes to DateTime.MinValue,
            // so any real lastCheckTime is later and nothing is read.
            this.lastWriteAccessTime = DateTime.FromBinary((long)l);
            this.writeAccessCounter = this.viewAccessor.ReadUInt64(AccessCounterOffset);
            this.imageStructureChangedCounter = this.viewAccessor.ReadUInt64(ImageStructureChangedCounterOffset);

        }

        /// <summary>
        /// Sets the current time into the shared memory.
        /// </summary>
        private void InternalUpdateWriteAccessTime()
        {
            this.lastWriteAccessTime = DateTime.UtcNow;
            this.viewAccessor.Write(AccessTimeOffset, (ulong)this.lastWriteAccessTime.ToBinary());
            // Local counter is incremented before writing, and it was refreshed only at Open or in
            // ReadIfRequired; a writer that never reads may write a stale count.
            this.writeAccessCounter++;
            this.viewAccessor.Write(AccessCounterOffset, this.writeAccessCounter);
        }

        /// <summary>
        /// Updates the counter per channel about number of times the sizes of images within the channel have changed, i.e. number
        /// of channels, slices, number of times within one channel has chnaged.
        /// </summary>
        private void InternalUpdateStructureChangedCounter()
        {
            this.imageStructureChangedCounter++;
            this.viewAccessor.Write(ImageStructureChangedCounterOffset, this.imageStructureChangedCounter);
        }

        /// <summary>
        /// Memory image of the bounds in shared memory; field order and types define the binary
        /// layout shared with partners, so do not reorder or retype fields.
        /// </summary>
        private struct SubsetBoundsStruct
        {
            private bool validX;
            private bool validY;

            private bool validZ;
            private bool validC;
            private bool validT;
            private bool validS;
            private bool validR;
            private bool validH;
            private bool validB;
            private bool validM;
            private bool validV;
            private bool validI;

            private Int32 startX;
            private Int32 sizeX;

            private Int32 startY;
            private Int32 sizeY;

            private Int32 startC;
            private Int32 sizeC;

            private Int32 startZ;
            private Int32 sizeZ;

            private Int32 startT;
            private Int32 sizeT;

            private Int32 startS;
            private Int32 sizeS;

            private Int32 startR;
            private Int32 sizeR;

            private Int32 startI;
            private Int32 sizeI;

            private Int32 startH;
            private Int32 sizeH;

            private Int32 startB;
            private Int32 sizeB;

            private Int32 startM;
            private Int32 sizeM;

            private Int32 startV;
            private Int32 sizeV;

            /// <summary>
            /// Return the stored bounds into a more generic/understandable format
            /// </summary>
            /// <returns></returns>
            public SubsetBounds ToSubsetBounds()
            {
                // X and Y are always copied; the other dimensions only when their valid flag is
                // set, otherwise marked invalid on the result.
                var subset = new SubsetBounds();

                subset.StartX = this.startX;
                subset.SizeX = this.sizeX;
                subset.StartY = this.startY;
                subset.SizeY = this.sizeY;

                if (this.validC)
                {
                    subset.StartC = this.startC;
                    subset.SizeC = this.sizeC;

                }
                else
                {
                    subset.ValidC = false;
                }

                if (this.validZ)
                {
                    subset.StartZ = this.startZ;
                    subset.SizeZ = this.sizeZ;

                }
                else
                {
                    subset.ValidZ = false;
                }

                if (this.validT)
                {
                    subset.StartT = this.startT;
                    subset.SizeT = this.sizeT;

                }
                else
                {
                    subset.ValidT = false;
                }

                if (this.validS)
                {
                    subset.StartS = this.startS;
                    subset.SizeS = this.sizeS;

                }
                else
                {
                    subset.ValidS = false;
                }

                if (this.validR)
                {
                    subset.StartR = this.startR;
                    subset.SizeR = this.sizeR;

                }
                else
                {
                    subset.ValidR = false;
                }

                if (this.validH)
                {
                    subset.StartH = this.startH;
                    subset.SizeH = this.sizeH;

                }
                else
                {
                    subset.ValidH = false;
                }

                if (this.validB)
                {
                    subset.StartB = this.startB;
                    subset.SizeB = this.sizeB;

                }
                else
                {
                    subset.ValidB = false;
                }
                
                if (this.validM)
                {
                    subset.StartM = this.startM;
                    subset.SizeM = this.sizeM;

                }
                else
                {
                    subset.ValidM = false;
                }
               
                if (this.validV)
                {
                    subset.StartV = this.startV;
                    subset.SizeV = this.sizeV;

                }
                else
                {
                    subset.ValidV = false;
                }

                if (this.validI)
                {
                    subset.StartI = this.startI;
                    subset.SizeI = this.sizeI;

                }
                else
                {
                    subset.ValidI = false;
                }

                return subset;
            }

            public void Initialize(SubsetBounds bounds)
            {
                this.startX = bounds.StartX;
                this.sizeX = bounds.SizeX;

                this.startY = bounds.StartY;
                this.sizeY = bounds.SizeY;

                this.validX = bounds.ValidX;
                this.validY = bounds.ValidY;
                
                this.validC = bounds.ValidC;
                this.validZ = bounds.ValidZ;
                this.validT = bounds.ValidT;

                this.validS = bounds.ValidS;
                this.validR = bounds.ValidR;
                this.validH = bounds.ValidH;
                this.validB = bounds.ValidB;
                this.validM = bounds.ValidM;
                this.validV = bounds.ValidV;
                this.validI = bounds.ValidI;

                // Start and size of an invalid dimension are left as they were, so stale values
                // can stay in shared memory behind a false flag.
                if (this.validC)
                {
                    this.startC = bounds.StartC;
                    this.sizeC = bounds.SizeC;

                }

                if (this.validZ)
                {
                    this.startZ = bounds.StartZ;
                    this.sizeZ = bounds.SizeZ;

                }

                if (this.validT)
                {
                    this.startT = bounds.StartT;
                    this.sizeT = bounds.SizeT;

                }

                if (this.validS)
                {
                    this.startS = bounds.StartS;
                    this.sizeS = bounds.SizeS;

                }

                if (this.validR)
                {
                    this.startR = bounds.StartR;
                    this.sizeR = bounds.SizeR;

                }

                if (this.validH)
                {
                    this.startH = bounds.StartH;
                    this.sizeH = bounds.SizeH;

                }
                
                if (this.validB)
                {
                    this.startB = bounds.StartB;
                    this.sizeB = bounds.SizeB;

                }
                
                if (this.validM)
                {
                    this.startM = bounds.StartM;
                    this.sizeM = bounds.SizeM;

                }
                
                if (this.validV)
                {
                    this.startV = bounds.StartV;
                    this.sizeV = bounds.SizeV;

                }
                
                if (this.validI)
                {
                    this.startI = bounds.StartI;
                    this.sizeI = bounds.SizeI;

                }
            }
        }

        /// <summary>
        /// Reads the subset bounds and updates the bounds struct in memory
        /// </summary>
        private void InternalReadBounds()
        {
            // Reads raw struct bytes; a layout mismatch with the writer yields garbage bounds
            // rather than an error.
            this.viewAccessor.Read(BoundsOffset, out this.boundsStruct);
            
        }

        /// <summary>
        /// writes the subset bounds to shared memory.
        /// </summary>
        /// <param name="bounds"></param>
        private void InternalWriteBounds(SubsetBounds bounds)
        {
            this.boundsStruct.Initialize(bounds);

            this.viewAccessor.Write(BoundsOffset, ref this.boundsStruct);
        }


        /// <summary>
        /// Subset bounds as stored in the shared memory
        /// </summary>
        private SubsetBoundsStruct boundsStruct;

        private void CheckDisposed()
        {
            if (this.isDisposed == true)
            {
                throw new ObjectDisposedException("SharedImageInformation");
            }

        }
    }
}
