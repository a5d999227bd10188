/*
 * Pages images to disk as one file per image in a private folder and loads them back by numeric
 * id. AddToQueue wraps each write in a task that a single long-running consumer runs in order.
 * Each write puts header and pixel data into one buffer, names the file after a new id from an
 * interlocked counter, writes it asynchronously and reports the id through the caller's callback.
 * Load reads the header first to learn the data size, then the data, and passes both to
 * ReconstructObject. Derived classes define the byte format through the abstract members. Dispose
 * stops the consumer, waits for it and deletes the folder with all its files.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using Zenlelio.Micro.Cameras.Primitives;
using CyriTix;
using CyriTix.Primitives;

namespace Zenlelio.Micro.Acquisition.Processing
{
    /// <summary>
    /// Applies paging to items of PagingAndThresholdingCollectionStrategy.
    /// </summary>
    /// <remarks>
    /// This interface abstracts from data types, i.e. whether an data type is paged at all depends on its implementation.
    /// However, this class is free of any memory mapped files/paging (not at all) functionality.
    /// This has to be implemented in concrete derived classes.
    /// </remarks>
    /// <typeparam name="tImageType"> </typeparam>
    public abstract class ProcessingItemPager<tImageType> : IDisposable where tImageType : class
    {
        /// <summary>
        /// Indicates the invalid id for pagers.
        /// </summary>
        public const int InvalidId = 0;
        /// <summary>
        /// Folder unique to this instance, built from a new GUID; all page files live in it and
        /// Dispose deletes it recursively.
        /// </summary>
        private readonly string path;
        /// <summary>
        /// The consumer task started in the constructor; Dispose waits on it and then clears it.
        /// </summary>
        private Task task;
        /// <summary>
        /// Last id handed out; only changed through Interlocked, so concurrent writes get distinct
        /// ids.
        /// </summary>
        private int counter;

        /// <summary>
        /// Number of asynchronous writes started and not yet finished by WrittenCallback.
        /// </summary>
        private int pendingWrites;

        /// <summary>
        /// Write tasks in arrival order; CompleteAdding in Dispose ends the consumer's loop.
        /// </summary>
        private BlockingCollection<Task> taskQueue = new BlockingCollection<Task>();

        /// <summary>
        /// Constructs a new <see cref="ProcessingItemPager"/>.
        /// </summary>
        protected ProcessingItemPager()
            : this(null)
        {
        }

        /// <summary>
        /// Constructs a new <see cref="ProcessingItemPager"/>
        /// </summary>
        /// <param name="path">The path where to store the paging file. If none is provided a temporary file will be created.</param>
        protected ProcessingItemPager(string path)
        {
            // A null or empty path means the swap folder, and then the system temp folder, are
            // tried instead.
            var createdSubFolder = CreateSubFolder(path);
            if (string.IsNullOrEmpty(createdSubFolder))
            {
                throw new IOException("Temp-Path is invalid or cannot be accessed.");
            }
            this.path = createdSubFolder;

            // The consumer is started only after the folder exists, since every task it runs
            // writes into that folder; LongRunning asks for a dedicated thread instead of tying up
            // a pool thread for the pager's lifetime.
            task = Task.Factory.StartNew(Consume, TaskCreationOptions.LongRunning);
        }

        /// <summary>
        /// Destructor.
        /// </summary>
        ~ProcessingItemPager()
        {
            // The finalizer does the same work as Dispose: it completes the queue, waits for the
            // consumer and deletes the folder.
            Dispose(false);
        }

        /// <summary>
        /// Path where the cache files resides.
        /// </summary>
        /// <value>String value of path name.</value>
        public string Path
        {
            get { return path; }
        }

        /// <summary>
        /// Performs object clean up.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }


        /// <summary>
        /// Write an item to disk. Will do some locking in WritePagingFile.
        /// </summary>
        /// <param name="image">The image data.</param>
        /// <param name="savingDoneAction">The completetion callback.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>A unique id.</returns>
        public void AddToQueue(tImageType image, Action<int> savingDoneAction, CancellationToken cancellationToken)
        {
            // The task is only created here and not started; the consumer thread runs it. The id
            // reaches the caller through savingDoneAction once the file is written, not as a
            // return value.
            var t = new Task(() => TaskFunc(image, savingDoneAction, cancellationToken), cancellationToken);
            // Once Dispose has completed or cleared the queue, adding throws.
            taskQueue.Add(t);
        }

        /// <summary>
        /// Removes a file from the paging file.
        /// </summary>
        /// <param name="id"></param>
        public void RemoveFile(int id)
        {
            try
            {
                // Errors while deleting are swallowed, so RemoveFile gives no sign when a file is
                // locked or cannot be removed.
                File.Delete(NumberToFileName(id));
            }
            catch (IOException) { }
            catch (NotSupportedException) { }
            catch (UnauthorizedAccessException) { }
            catch (ArgumentException) { }
        }

        /// <summary>
        /// Loads the image data from the paging file via the provided id.
        /// </summary>
        /// <param name="id">The id for the image to load.</param>
        /// <returns>The image data.</returns>
        public tImageType Load(int id)
        {
            try
            {
                byte[] headerBytes;
                byte[] dataBytes;
                // FileShare.ReadWrite lets the file be opened even while another handle on it is
                // still open.
                using (var fs = new FileStream(NumberToFileName(id), FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    // The header is read first because its contents tell how many data bytes
                    // follow it in the file.
                    int headerSize = GetSizeOfHeader();
                    headerBytes = new byte[headerSize];
                    fs.Read(headerBytes, 0, headerSize);
                    int dataSize = GetSizeOfDataFromHeaderData(headerBytes);
                    dataBytes = new byte[dataSize];
                    fs.Read(dataBytes, 0, dataSize);
                    fs.Close();
                }
                // Turning the bytes back into an object is left to the derived class, which must
                // read the same layout its GetHeaderData and CopyData wrote.
                return ReconstructObject(headerBytes, dataBytes);
            }
            catch (IOException) { return null; }
        }

        /// <summary>
        /// Performs the object clean up
        /// </summary>
        /// <param name="disposing">Indicates wether to clean up unmanaged and managed resources (true) or only unmanaged resources (false).</param>
        protected void Dispose(bool disposing)
        {
            // Completing the queue lets the consumer run every write already queued and then leave
            // its loop, so the Wait below returns after the last queued task has run.
            if (taskQueue != null)
            {
                taskQueue.CompleteAdding();
            }

            if (task != null)
            {
                task.Wait();
                SpinWait.SpinUntil(() => Volatile.Read(ref pendingWrites) == 0);
                task = null;
            }
            // Cleared so that a second Dispose, for example the finalizer after an explicit call,
            // skips the queue and the task.
            taskQueue = null;

            if (!string.IsNullOrEmpty(path))
            {
                try
                {
                    // Recursive delete removes every page file that is still there; I/O and access
                    // errors are ignored.
                    Directory.Delete(path, true);
                }
                catch (IOException) { }
                catch (UnauthorizedAccessException) { }
            }
        }

        /// <summary>
        /// Called internaly to Write header data into a external byte array.
        /// </summary>
        /// <param name="image">The image object.</param>
        /// <param name="destBuffer">The target buffer to write to.</param>
        /// <param name="offset">An offset in the target buffer.</param>
        protected abstract void GetHeaderData(tImageType image, byte[] destBuffer, int offset);
        /// <summary>
        /// GettA value that defines the size of the complete header data. This has to cover all indormation to describe the object sufficiently.
        /// </summary>
        /// <returns></returns>
        protected abstract int GetSizeOfHeader();

        /// <summary>
        /// Gets the size of the storage needed for the given image.
        /// </summary>
        /// <param name="image">The image data.</param>
        /// <returns></returns>
        protected abstract int GetSizeOfData(tImageType image);

        /// <summary>
        /// Called internaly to write image data into a external byte array.
        /// </summary>
        /// <param name="buffer">The target buffer to write to.</param>
        /// <param name="offset">An offset in the target buffer.</param>
        /// <param name="imageStream">The data to write as image data.</param>
        protected abstract void CopyData(tImageType imageStream, byte[] buffer, int offset);

        /// <summary>
        /// Gets the size from a header data to know how much to read from a file
        /// </summary>
        /// <param name="headerData">The header data to query</param>
        /// <returns>The size</returns>
        /// <see cref="GetSizeOfData(IProcessingItem)"/>
        protected abstract int GetSizeOfDataFromHeaderData(byte[] headerData);

        /// <summary>
        /// Constructs an image object from the given header data and image data.
        /// </summary>
        /// <param name="headerData">The header data to create the image from.</param>
        /// <param name="data">The image data to create the image from.</param>
        /// <returns>The image object for the given header data and image data.</returns>
        protected abstract tImageType ReconstructObject(byte[] headerData, byte[] data);

        /// <summary>
        /// A simple helper class for the WrittenCallbackData
        /// </summary>
        /// <remarks>This class is used for the internal write-buffer-to-file callback provided by the NET BeginWrite method (is called when the blocks are written to the file). This is used to properly dispose the file stream.</remarks>
        private class WrittenCallbackData
        {
            /// <summary>
            /// The id given to the callback once this entry's file has been written.
            /// </summary>
            private readonly int uniqueId;
            private readonly Action<int> savingDoneAction;
            /// <summary>
            /// Carried to the callback so that the callback can end the write and dispose the
            /// stream it belongs to.
            /// </summary>
            private readonly FileStream fileStream;

            public WrittenCallbackData(FileStream fileStream, int uniqueId, Action<int> savingDoneAction)
            {
                this.fileStream = fileStream;

                this.uniqueId = uniqueId;
                this.savingDoneAction = savingDoneAction;
            }
            /// <summary>
            /// Gets the unique Id for the pagiung entry.
            /// </summary>
            /// <value>a valid id (&gt; ProcessingItemPager.InvalidId).</value>
            public int UniqueId
            {
                get { return uniqueId; }
            }

            /// <summary>
            /// Gets the action to be performed after writing the item is done.
            /// </summary>
            /// <value>An action.</value>
            public Action<int> SavingDoneAction
            {
                get { return savingDoneAction; }
            }

            public FileStream FileStream
            {
                get { return fileStream; }
            }
        }


        private static string CreateSubFolder(string pathToCreateFolderIn)
        {
            // Empty input falls back to the swap folder from MemoryManager.
            if (string.IsNullOrEmpty(pathToCreateFolderIn))
            {
                pathToCreateFolderIn = MemoryManager.GetSwapFolder();
            }

            // A new GUID per pager keeps instances that share a base folder from mixing their
            // files.
            var folderName = Guid.NewGuid().ToString();
            var folderPath = System.IO.Path.Combine(pathToCreateFolderIn, folderName);
            if (DoesDirectoryExistOrCanBeCreated(folderPath))
            {
                return folderPath;
            }
            else
            {
                // If the first location cannot be used, the same folder name is tried under the
                // system temp path; a null result makes the constructor throw.
                folderPath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), folderName);
                if (DoesDirectoryExistOrCanBeCreated(folderPath))
                {
                    return folderPath;
                }
            }
            return null;
        }

        private static bool DoesDirectoryExistOrCanBeCreated(string folderPath)
        {
            // An existing folder is accepted as it is, without checking whether it can be written
            // to.
            if (Directory.Exists(folderPath))
            {
                return true;
            }

            try
            {
                Directory.CreateDirectory(folderPath);
                return true;
            }
            catch (IOException) { }
            catch (UnauthorizedAccessException) { }
            catch (ArgumentException) { }
            catch (NotSupportedException) { }

            // Any of the four caught exception types counts as "cannot be created" instead of
            // being passed on.
            return false;
        }

        private void TaskFunc(tImageType image, Action<int> savingDoneAction, CancellationToken cancellationToken)
        {
            FileStream fs = null;
            try
            {
                // write into the file
                var sizeOfHeader = GetSizeOfHeader();
                // Layout is the header at byte 0 followed directly by the data; for the camera pager
                // with 100 rows of 2048 bytes this gives 32 + 204800 = 204832 bytes.
                var completeSize = sizeOfHeader + GetSizeOfData(image);
                byte[] dataToSave = new byte[completeSize];
                GetHeaderData(image, dataToSave, 0);
                CopyData(image, dataToSave, sizeOfHeader);

                // The id is drawn only after the buffer is built, just before the file is created.
                var uniqueId = GetUniqueNumber();
                // FileMode.Create overwrites any file left under this id; the final true opens the
                // stream for asynchronous I/O, so BeginWrite returns without waiting for the disk and
                // the consumer can move on.
                fs = new FileStream(NumberToFileName(uniqueId), FileMode.Create, FileAccess.Write, FileShare.Read, 65535, true);
                // The write is only started here; the stream, id and callback travel in the state
                // object to WrittenCallback, which ends it.
                fs.BeginWrite(dataToSave, 0, completeSize, WrittenCallback, new WrittenCallbackData(fs, uniqueId, savingDoneAction));
                Interlocked.Increment(ref pendingWrites);
            }
            catch (Exception)
            {
                if (fs != null)
                {
                    fs.Dispose();
                }
                savingDoneAction(InvalidId);
            }
        }

        private void WrittenCallback(IAsyncResult asyncResult)
        {
            var callbackData = (WrittenCallbackData)asyncResult.AsyncState;
            var uniqueId = callbackData.UniqueId;
            // EndWrite completes the write; the stream is disposed and the id, or InvalidId if the
            // write failed, reported only after it returns.
            try
            {
                callbackData.FileStream.EndWrite(asyncResult);
            }
            catch (IOException)
            {
                uniqueId = InvalidId;
            }
            finally
            {
                callbackData.FileStream.Dispose();
            }

            try
            {
                // This may run on an I/O completion thread rather than the consumer thread, so the
                // caller's callback must be thread-safe.
                callbackData.SavingDoneAction(uniqueId);
            }
            finally
            {
                Interlocked.Decrement(ref pendingWrites);
            }
        }

        private void Consume()
        {
            // Blocks until a task is queued or adding is completed; tasks run one at a time in the
            // order they were added.
            foreach (var task in taskQueue.GetConsumingEnumerable())
            {
                try
                {
                    if (!task.IsCanceled)
                    {
                        // RunSynchronously executes the write on this consumer thread; the disk
                        // write itself then continues asynchronously.
                        task.RunSynchronously();
                    }

                }
                catch (InvalidOperationException) { } //not a normal case but ignore this because perhabs the task was canceled and the filestream is closed

            }
        }

        private string NumberToFileName(int i)
        {
            // For example id 7 becomes "7.dat" inside this pager's folder.
            var name = string.Format("{0}.dat", i);
            return System.IO.Path.Combine(Path, name);
        }

        private int GetUniqueNumber()
        {
            var newValue = Interlocked.Increment(ref counter);
            // After the counter wraps past int.MaxValue through negative values it reaches 0,
            // which equals InvalidId and is skipped, so 0 is never handed out; the first id issued
            // is 1.
            while (newValue == InvalidId)
            {
                newValue = Interlocked.Increment(ref counter);
            }

            return newValue;
        }

    }

    /// <summary>
    /// Applies paging to items of PagingAndThresholdingCollectionStrategy.
    /// </summary>
    /// <remarks>This class is a specialized version of ProcessingItemPager where the tImageType parameter is a CameraImageStream (only the header and GetSizeOfData is fine tuned).</remarks>
    public abstract class ProcessingItemPagerCameraImageStreamBase : ProcessingItemPager<CameraImageStream>
    {
        /// <see cref="ProcessingItemPager{tImageType}.ProcessingItemPager()" />
        protected ProcessingItemPagerCameraImageStreamBase(string path)
            : base(path)
        {
        }

        /// <see cref="ProcessingItemPager{tImageType}.GetSizeOfData(IProcessingItem)" />
        protected override int GetSizeOfData(CameraImageStream image)
        {
            // Data size is rows times bytes per line; for example 1024 rows of 2048 bytes give
            // 2097152 bytes.
            return image.Image2d.Height * image.Image2d.GetBytesPerLine();
        }
    }

    /// <summary>
    /// Applies paging to items of PagingAndThresholdingCollectionStrategy.
    /// </summary>
    /// <remarks>This class is a specialized version of ProcessingItemPager where the tImageType parameter is a CameraImageStream.</remarks>
    public class ProcessingItemPagerCameraImageStream : ProcessingItemPagerCameraImageStreamBase
    {
        /// <summary>
        /// Constructs a new <see cref="ProcessingItemPager"/>
        /// </summary>
        /// <param name="path">The path where to store the paging file. If none is provided a temporary file will be created.</param>
        public ProcessingItemPagerCameraImageStream(string path)
            : base(path)
        {
        }

        /// <see cref="ProcessingItemPager.GetHeaderData(byte[], IProcessingItem, int)" />
        protected override void GetHeaderData(CameraImageStream image, byte[] destBuffer, int offset)
        {
            // Pitch is stored from GetBytesPerLine, so on load height times pitch gives the same
            // byte count that GetSizeOfData gave when writing.
            var header = new Header
            {
                Height = image.Height,
                Width = image.Width,
                Pitch = image.Image2d.GetBytesPerLine(),
                PixelType = (int)image.PixelType,
                ValidBits = image.ValidBits,
                ImageOrientation = image.DataOrientation,
                AcquisitionTime = image.AcquisitionTime,
            };
            header.CopyToArray(destBuffer, offset);
        }

        /// <see cref="ProcessingItemPager.GetSizeInBytes(IProcessingItem)" />
        protected override int GetSizeOfHeader()
        {
            // The camera header is always the fixed 32 bytes written by Header.CopyToArray.
            return Header.SizeOfStruct;
        }
        /// <see cref="ProcessingItemPager.CopyItemData(IProcessingItem, byte[], int)" />
        protected override void CopyData(CameraImageStream imageStream, byte[] buffer, int offset)
        {
            var image2d = imageStream.Image2d;
            // BeginAccess and EndAccess bracket the use of the raw buffer pointer.
            image2d.BeginAccess();
            var dataBuffer = image2d.GetDataBufferAtOffset();
            // Copies GetSizeOfData bytes from the image's buffer into the array starting at
            // Header.SizeOfStruct, directly after the 32-byte header.
            Marshal.Copy(dataBuffer, buffer, Header.SizeOfStruct, GetSizeOfData(imageStream));
            image2d.EndAccess();
        }

        /// <see cref="ProcessingItemPager.GetSizeOfDataFromHeaderData(byte[])" />
        protected override int GetSizeOfDataFromHeaderData(byte[] headerData)
        {
            int height, pitch;
            // Only height and pitch are decoded, since their product is the exact number of data
            // bytes that were written.
            Header.GetHeightAndPitchFromArray(headerData, 0, out height, out pitch);
            return height * pitch;
        }

        /// <see cref="ProcessingItemPager.ReconstructObject(byte[], byte[])" />
        protected override CameraImageStream ReconstructObject(byte[] headerData, byte[] data)
        {
            var header = Header.GetFromArray(headerData, 0);
            // The new image is built from width, height and pixel type; the copy below takes
            // data.Length bytes, which is the stored height times pitch.
            var newImage2d = new Image2d(header.Width, header.Height, (PixelType)header.PixelType);
            newImage2d.BeginAccess();
            var buffer = newImage2d.GetDataBufferAtOffset();
            Marshal.Copy(data, 0, buffer, data.Length);
            newImage2d.EndAccess();

            // Bits per pixel come from the pixel type, while valid bits, orientation and
            // acquisition time are restored from the header.
            var cameraImageStream = new CameraImageStream(newImage2d, PixelHelper.GetBitsPerPixel(newImage2d.PixelType))
            {
                ValidBits = header.ValidBits,
                DataOrientation = header.ImageOrientation,
                AcquisitionTime = header.AcquisitionTime,
            };

            return cameraImageStream;
        }

        /// <summary>
        /// Small helper struct to store header information
        /// </summary>
        /// <remarks>
        /// This is a value compatible to a .NET struct that provides some helper functions. Instances can be created from external byte arrays, or stored into them.
        /// The struct allows easy modification of the header.
        /// </remarks>
        private struct Header
        {
            /// <summary>
            /// Indicates the size of the struct in bytes.
            /// </summary>
            public const int SizeOfStruct = 32;

            /// <summary>
            /// Width of the image.
            /// </summary>
            /// <value>Width as integer.</value>
            public int Width;

            /// <summary>
            /// Height of the image.
            /// </summary>
            /// <value>Height as integer.</value>
            public int Height;

            /// <summary>
            /// PixelType of the image.
            /// </summary>
            /// <value>PixelType enumeration.</value>
            public int PixelType;

            /// <summary>
            /// Pitch of the image
            /// </summary>
            /// <value>Pitch value as integer.</value>
            public int Pitch;

            /// <summary>
            /// Valid bits per pixel.
            /// </summary>
            /// <value>BitDepth value as integer.</value>
            public int ValidBits;

            /// <summary>
            /// ImageOrientation of the image.
            /// </summary>
            /// <value>ImageOrientation enumeration.</value>
            public ImageOrientation ImageOrientation;

            /// <summary>
            /// Acquisition time of the image.
            /// </summary>
            /// <value>DateTime.</value>
            public DateTime? AcquisitionTime;

            /// <summary>
            /// Helper function for external byte array to access internal fields
            /// </summary>
            /// <param name="data">The external byte array.</param>
            /// <param name="offset">The offset in the external array.</param>
            public static Header GetFromArray(byte[] data, int offset)
            {
                // Reads the layout written by CopyToArray: six 32-bit values at offsets 0, 4, 8,
                // 12, 16 and 20 (width, height, pixel type, pitch, valid bits, orientation) and an
                // 8-byte date at 24, 32 bytes in all.
                var header = new Header();
                header.Width = BitConverter.ToInt32(data, offset);
                header.Height = BitConverter.ToInt32(data, offset + 4);
                header.PixelType = BitConverter.ToInt32(data, offset + 8);
                header.Pitch = BitConverter.ToInt32(data, offset + 12);
                header.ValidBits = BitConverter.ToInt32(data, offset + 16);
                header.ImageOrientation = (ImageOrientation)BitConverter.ToInt32(data, offset + 20);
                long binaryDate = BitConverter.ToInt64(data, offset + 24);
                // A stored 0 stands for no acquisition time, matching what CopyToArray writes for
                // a null value.
                if (binaryDate == 0)
                {
                    header.AcquisitionTime = null;
                }
                else
                {
                    // FromBinary reverses ToBinary, so the DateTimeKind of the saved time is
                    // restored too.
                    header.AcquisitionTime = DateTime.FromBinary(binaryDate);
                }
                return header;
            }

            /// <summary>
            /// Gets the height and pitch from an external array.
            /// </summary>
            /// <param name="data">The external byte array.</param>
            /// <param name="offset">The offset in the external array.</param>
            /// <param name="height">The height value within the external array.</param>
            /// <param name="pitch">The pitch value within the external array. </param>
            /// <remarks>
            /// This is a much faster operation then <see cref="GetFromArray"/> that can be used when storage sizes for distinct images comprises all information to know
            /// when finished with converting the header data.
            /// </remarks>
            public static void GetHeightAndPitchFromArray(byte[] data, int offset, out int height, out int pitch)
            {
                // Offsets 4 and 12 are height and pitch in the same layout as GetFromArray and
                // CopyToArray.
                height = BitConverter.ToInt32(data, offset + 4);
                pitch = BitConverter.ToInt32(data, offset + 12);
            }

            /// <summary>
            /// Stores the properties into an external array.
            /// </summary>
            /// <param name="dest">The external array.</param>
            /// <param name="offset">The offset in the external array.</param>
            public void CopyToArray(byte[] dest, int offset)
            {
                // BitConverter uses the machine's byte order, so the files use the byte order of
                // the machine that wrote them.
                Buffer.BlockCopy(BitConverter.GetBytes(Width), 0, dest, offset, 4);
                Buffer.BlockCopy(BitConverter.GetBytes(Height), 0, dest, offset + 4, 4);
                Buffer.BlockCopy(BitConverter.GetBytes(PixelType), 0, dest, offset + 8, 4);
                Buffer.BlockCopy(BitConverter.GetBytes(Pitch), 0, dest, offset + 12, 4);
                Buffer.BlockCopy(BitConverter.GetBytes(ValidBits), 0, dest, offset + 16, 4);
                Buffer.BlockCopy(BitConverter.GetBytes((int)ImageOrientation), 0, dest, offset + 20, 4);
                // ToBinary keeps the DateTimeKind; null is written as 0, which GetFromArray reads
                // back as no time.
                var binaryDate = AcquisitionTime.HasValue ? AcquisitionTime.Value.ToBinary() : 0;
                Buffer.BlockCopy(BitConverter.GetBytes(binaryDate), 0, dest, offset + 24, 8);
            }
        }
    }
}
