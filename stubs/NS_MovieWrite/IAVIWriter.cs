// Stand-in for the native movie writer NS_MovieWrite::IAVIWriter that CMovieWriterWrap (029) drives: it writes uncompressed AVI
// files (RIFF 'AVI ': one video stream of bottom-up BGR24 DIB frames, 'idx1' index), the plainest movie format that players read.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace NS_MovieWrite
{
    internal unsafe struct IAVIWriter
    {
        internal const int OK = 0, FileExists = 1, InvalidFormat = 2, CannotCreate = 3, NotInitialized = 4, OutOfMemory = 5;

        /// <summary>
        /// The class id of the uncompressed AVI writer, the one class offered here.
        /// </summary>
        internal static readonly Guid UncompressedAviClsId = new Guid("3d1f6a52-8c0e-4f7b-9a61-2b5e7c4d9f10");

        private const int MaxSize = 8192, MaxFrameDuration = 900000;

        private static readonly Dictionary<int, AviFile> writers = new Dictionary<int, AviFile>();
        private static int lastHandle;

        internal int Handle;

        /// <summary>
        /// The fill-frame callback: it draws the frame into info->Buffer and sets result->Filled.
        /// </summary>
        internal delegate void FillFrame(FillFrameCBInfo* info, FillFrameCBResult* result, void* userparam);

        internal static int GetWriterClassCount()
        {
            return 1;
        }

        internal static void GetWriterClassInfo(int index, Int_AVIWriterInfo* info)
        {
            info->ClsId = UncompressedAviClsId;
            Copy("AVI", info->WriterType, 32);
            Copy("AVI (uncompressed)", info->DisplayName, 64);
            Copy("avi", info->SuggestedExtension, 16);
            info->StandardSDFormats = 1;
            info->StandardHDFormats = 1;
            info->MinWidth = info->MinHeight = 1;
            info->MaxWidth = info->MaxHeight = MaxSize;
            info->MinFrameDuration = 1;
            info->MaxFrameDuration = MaxFrameDuration;
        }

        private static void Copy(string text, char* target, int room)
        {
            int i = 0;
            for (; i < text.Length && i < room - 1; i++)
                target[i] = text[i];
            target[i] = '\0';
        }

        /// <summary>
        /// Returns null for a class id that GetWriterClassInfo doesn't list.
        /// </summary>
        internal static IAVIWriter* Create(Guid clsid)
        {
            if (clsid != UncompressedAviClsId)
                return null;
            IAVIWriter* writer = (IAVIWriter*)Marshal.AllocHGlobal(sizeof(IAVIWriter));
            lock (writers)
            {
                writer->Handle = ++lastHandle;
                writers.Add(writer->Handle, new AviFile());
            }
            return writer;
        }

        private static AviFile Get(IAVIWriter* writer)
        {
            lock (writers)
                return writers[writer->Handle];
        }

        internal static string GetSuggestedExtension(IAVIWriter* writer)
        {
            return "avi";
        }

        /// <summary>
        /// Creates the file and writes its headers. Returns FileExists (and leaves the file alone) when it exists and
        /// may not be overwritten, InvalidFormat for a size or frame duration out of range, CannotCreate when the file
        /// can't be written.
        /// </summary>
        internal static int Initialize(IAVIWriter* writer, VideoBasicInfo* video, string fileName, bool overwrite)
        {
            if (video->Width < 1 || video->Width > MaxSize || video->Height < 1 || video->Height > MaxSize
                || video->FrameDuration < 1 || video->FrameDuration > MaxFrameDuration)
                return InvalidFormat;
            if (!overwrite && File.Exists(fileName))
                return FileExists;
            try
            {
                Get(writer).Open(fileName, *video);
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is ArgumentException || ex is NotSupportedException)
            {
                return CannotCreate;
            }
            return OK;
        }

        /// <summary>
        /// Stream times count in 1/27000000 s, FrameDuration * 300 for each frame. streamTimeNext is the time after
        /// the frames written so far; emptyFramesToAdd the number of whole frames between it and streamTime.
        /// </summary>
        internal static void GetStreamTimeAddInfo(IAVIWriter* writer, ulong streamTime, ulong* streamTimeNext, uint* emptyFramesToAdd)
        {
            AviFile file = Get(writer);
            ulong frameTime = (ulong)file.Video.FrameDuration * 300;
            *streamTimeNext = (ulong)file.FrameCount * frameTime;
            *emptyFramesToAdd = streamTime <= *streamTimeNext ? 0 : (uint)((streamTime - *streamTimeNext) / frameTime);
        }

        /// <summary>
        /// Writes emptyFramesToAdd empty frames (a player shows the frame before again), then one frame that the
        /// callback fills; a frame the callback leaves unfilled is written empty too.
        /// </summary>
        internal static int AddFrame(IAVIWriter* writer, uint emptyFramesToAdd, IntPtr fillFrameCB, void* userparam)
        {
            AviFile file = Get(writer);
            if (file.Stream == null)
                return NotInitialized;
            for (uint i = 0; i < emptyFramesToAdd; i++)
                file.WriteFrame(null);

            byte[] frame;
            IntPtr buffer;
            try
            {
                frame = new byte[file.FrameSize];
                buffer = Marshal.AllocHGlobal(file.FrameSize);
            }
            catch (OutOfMemoryException)
            {
                return OutOfMemory;
            }
            try
            {
                FillFrameCBInfo info;
                info.VideoInfo = file.Video;
                info.BitmapType = BitmapType.BGR24;
                info.Pitch = (uint)file.Pitch;
                info.PixelAspect = 1.0;
                info.Buffer = (void*)buffer;
                FillFrameCBResult result;
                result.Filled = 0;
                FillFrame fill = (FillFrame)Marshal.GetDelegateForFunctionPointer(fillFrameCB, typeof(FillFrame));
                fill(&info, &result, userparam);
                if (result.Filled == 0)
                {
                    file.WriteFrame(null);
                }
                else
                {
                    Marshal.Copy(buffer, frame, 0, frame.Length);
                    file.WriteFrame(frame);
                }
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }
            return OK;
        }

        /// <summary>
        /// Writes the index and the frame counts and closes the file; a writer that isn't open is left as it is.
        /// </summary>
        internal static void Close(IAVIWriter* writer)
        {
            Get(writer).Close();
        }

        internal static void Release(IAVIWriter* writer)
        {
            AviFile file;
            lock (writers)
            {
                file = writers[writer->Handle];
                writers.Remove(writer->Handle);
            }
            file.Close();
            Marshal.FreeHGlobal((IntPtr)writer);
        }

        private sealed class AviFile
        {
            private const uint KeyFrame = 0x10;

            private readonly List<uint[]> index = new List<uint[]>();
            private BinaryWriter writer;
            private long riffSize, totalFrames, streamLength, moviSize, moviStart;

            public FileStream Stream;
            public VideoBasicInfo Video;
            public int Pitch;
            public int FrameSize;
            public int FrameCount;

            public void Open(string fileName, VideoBasicInfo video)
            {
                Video = video;
                Pitch = (video.Width * 3 + 3) / 4 * 4;
                FrameSize = Pitch * video.Height;
                FrameCount = 0;
                index.Clear();
                Stream = new FileStream(fileName, FileMode.Create, FileAccess.Write);
                writer = new BinaryWriter(Stream, Encoding.ASCII);

                FourCC("RIFF");
                riffSize = Placeholder();
                FourCC("AVI ");
                FourCC("LIST");
                writer.Write(4u + 8 + 56 + 8 + 4 + 8 + 56 + 8 + 40);
                FourCC("hdrl");

                FourCC("avih");
                writer.Write(56u);
                writer.Write((uint)((long)video.FrameDuration * 1000000 / 90000));
                writer.Write((uint)Math.Min(uint.MaxValue, (long)FrameSize * 90000 / video.FrameDuration));
                writer.Write(0u);
                writer.Write(KeyFrame); // AVIF_HASINDEX
                totalFrames = Placeholder();
                writer.Write(0u);
                writer.Write(1u);
                writer.Write((uint)FrameSize);
                writer.Write(video.Width);
                writer.Write(video.Height);
                for (int i = 0; i < 4; i++)
                    writer.Write(0u);

                FourCC("LIST");
                writer.Write(4u + 8 + 56 + 8 + 40);
                FourCC("strl");
                FourCC("strh");
                writer.Write(56u);
                FourCC("vids");
                FourCC("DIB ");
                writer.Write(0u);
                writer.Write((ushort)0);
                writer.Write((ushort)0);
                writer.Write(0u);
                writer.Write((uint)video.FrameDuration); // dwScale / dwRate = seconds a frame
                writer.Write(90000u);
                writer.Write(0u);
                streamLength = Placeholder();
                writer.Write((uint)FrameSize);
                writer.Write(uint.MaxValue);
                writer.Write(0u);
                writer.Write((short)0);
                writer.Write((short)0);
                writer.Write((short)video.Width);
                writer.Write((short)video.Height);

                FourCC("strf");
                writer.Write(40u);
                writer.Write(40u);
                writer.Write(video.Width);
                writer.Write(video.Height); // positive: rows bottom-up
                writer.Write((ushort)1);
                writer.Write((ushort)24);
                writer.Write(0u); // BI_RGB
                writer.Write((uint)FrameSize);
                for (int i = 0; i < 4; i++)
                    writer.Write(0u);

                FourCC("LIST");
                moviSize = Placeholder();
                moviStart = Stream.Position;
                FourCC("movi");
            }

            /// <summary>
            /// Null writes an empty chunk: the frame before is shown again.
            /// </summary>
            public void WriteFrame(byte[] frame)
            {
                uint size = frame == null ? 0u : (uint)frame.Length;
                index.Add(new uint[] { frame == null ? 0u : KeyFrame, (uint)(Stream.Position - moviStart), size });
                FourCC("00db");
                writer.Write(size);
                if (frame != null)
                {
                    writer.Write(frame);
                    if (size % 2 == 1)
                        writer.Write((byte)0);
                }
                FrameCount++;
            }

            public void Close()
            {
                if (Stream == null)
                    return;
                Patch(moviSize, Stream.Position - moviSize - 4);
                FourCC("idx1");
                writer.Write((uint)(index.Count * 16));
                foreach (uint[] entry in index)
                {
                    FourCC("00db");
                    writer.Write(entry[0]);
                    writer.Write(entry[1]);
                    writer.Write(entry[2]);
                }
                Patch(riffSize, Stream.Position - 8);
                Patch(totalFrames, FrameCount);
                Patch(streamLength, FrameCount);
                writer.Dispose();
                writer = null;
                Stream = null;
            }

            private void FourCC(string code)
            {
                writer.Write(Encoding.ASCII.GetBytes(code));
            }

            private long Placeholder()
            {
                long position = Stream.Position;
                writer.Write(0u);
                return position;
            }

            private void Patch(long position, long value)
            {
                long end = Stream.Position;
                Stream.Position = position;
                writer.Write((uint)value);
                Stream.Position = end;
            }
        }
    }
}
