/*
 * Each test gets a new temporary folder, created in the constructor and deleted with its contents
 * in Dispose, because xUnit builds a fresh instance of the class for every test. The wrapper's
 * enumerator is made through reflection, and the ClsId of the first writer class it lists is used
 * to create a writer. One test initializes and closes a writer, then reads back the RIFF and AVI
 * main headers. The other checks that an existing file raises IOException and is left unchanged,
 * and that an unknown class id gives null.
 */
using System;
using System.IO;
using System.Text;
using Xunit;
using Zenlelio.Micro.Interfaces;

namespace Tests.Native
{
    /// <summary>
    /// The movie writer wrapper (029) creates AVI movies of the size and frame rate it is set to.
    /// (Adding frames needs WPF bitmaps, which Mono lacks.)
    /// </summary>
    public class MovieWriterTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));

        public MovieWriterTests()
        {
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        // The enumerator that Zenlelio.Native.ClassFactory.CreateMovieWriterEnumerator hands out.
        private static IMovieWriterEnumerator Enumerator()
        {
            Type type = typeof(IMovieWriterEnumerator).Assembly.GetType("Zenlelio.Native.MovieWriter.CMovieWriterEnumerator", true);
            // The second argument lets Activator use a non-public constructor.
            return (IMovieWriterEnumerator)Activator.CreateInstance(type, true);
        }

        [Fact]
        public void AMovieIsCreatedAsAnAviOfTheChosenSizeAndFrameRate()
        {
            IMovieWriterEnumerator enumerator = Enumerator();
            MovieWriterClassInfo writerClass = enumerator.GetMovieWriterClasses()[0];
            string name = Path.Combine(folder, "movie." + writerClass.SuggestedExtension);
            using (IMovieWriter writer = enumerator.CreateInstance(writerClass.ClsId))
            {
                // 3600 / 90000 s a frame: 25 frames a second.
                writer.Initialize(new MovieWriterInitOptions { Width = 720, Height = 576, FrameDuration = 3600, FileName = name });
                writer.Close();
            }

            byte[] file = File.ReadAllBytes(name);
            Assert.Equal("RIFF", Encoding.ASCII.GetString(file, 0, 4));
            // The RIFF size field counts every byte after the first eight, the id and the size
            // itself.
            Assert.Equal(file.Length - 8, BitConverter.ToInt32(file, 4));
            Assert.Equal("AVI ", Encoding.ASCII.GetString(file, 8, 4));
            // ASCII decoding turns each byte into exactly one character, so the index found in the
            // string is also the byte offset of the chunk id.
            int avih = Encoding.ASCII.GetString(file).IndexOf("avih", StringComparison.Ordinal);
            // The header data starts eight bytes past "avih", after the chunk id and size; its
            // first field is microseconds per frame, 3600 / 90000 s = 40000 µs.
            Assert.Equal(40000, BitConverter.ToInt32(file, avih + 8));
            // Width and height sit 32 and 36 bytes into the header data, that is 40 and 44 past
            // the chunk id.
            Assert.Equal(720, BitConverter.ToInt32(file, avih + 40));
            Assert.Equal(576, BitConverter.ToInt32(file, avih + 44));
        }

        [Fact]
        public void AnExistingFileIsKeptUnlessItMayBeOverwritten()
        {
            IMovieWriterEnumerator enumerator = Enumerator();
            Guid clsid = enumerator.GetMovieWriterClasses()[0].ClsId;
            string name = Path.Combine(folder, "existing.avi");
            File.WriteAllText(name, "keep");

            using (IMovieWriter writer = enumerator.CreateInstance(clsid))
            {
                // The writer is refused at Initialize, before anything is written.
                Assert.Throws<IOException>(() => writer.Initialize(new MovieWriterInitOptions { Width = 8, Height = 8, FrameDuration = 3600, FileName = name }));
            }
            Assert.Equal("keep", File.ReadAllText(name));
            Assert.Null(enumerator.CreateInstance(Guid.NewGuid()));
        }
    }
}
