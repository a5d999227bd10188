/*
 * Plays a named wave sound through one reused SoundPlayer. Play(name) stores the name in Sound,
 * stops any current sound, loads and plays. Load first tries a file path resolved against the
 * working directory, then falls back to an application resource in the Sounds folder. It reloads
 * only when the name differs from the last one loaded. Dispose releases the player and sets the
 * field to null.
 */
using System;
using System.IO;
using System.Media;
using System.Windows;

namespace Zenlelio.Micro.ViewModels
{
    public class SoundManager : IDisposable
    {
        /// <summary>
        /// Name last passed to the player; comparing it with sound lets repeated plays of the same
        /// name skip reloading.
        /// </summary>
        private string currentSound;
        private SoundPlayer player = new SoundPlayer();
        private string sound = "ringin.wav";

        public string Sound
        {
            get { return sound; }
            set { sound = value; }
        }

        public void Play(string soundName)
        {
            Sound = soundName;
            Play();
        }

        public void Load()
        {
            if (sound != currentSound)
            {
                // Recorded before the lookup and cleared again when the sound could not be found,
                // so such a name is retried on later loads with the same name.
                currentSound = sound;
                // Releases the stream of the previously loaded resource sound, if any.
                Stream oldStream = player.Stream;
                player.Stream = null;
                if (oldStream != null)
                {
                    oldStream.Dispose();
                }
                // A relative name such as the default is resolved against the current working
                // directory.
                string fullPath = Path.GetFullPath(Sound);
                if (File.Exists(fullPath))
                {
                    player.SoundLocation = Path.GetFullPath(Sound);
                }
                else
                {
                    try
                    {
                        // Fallback when no such file exists: the sound is read as a resource from
                        // the Sounds folder of the resources component.
                        Uri uri = new Uri("Zenlelio.Micro.Resources;component/Sounds/" + sound, UriKind.RelativeOrAbsolute);
                        Stream stream = System.Windows.Application.GetResourceStream(uri).Stream;
                        player.Stream = stream;
                    }
                    catch (Exception exception) when (exception is ArgumentException || exception is IOException)
                    {
                       // e.g. embedded resources not found
                       currentSound = null;
                       player.SoundLocation = string.Empty;
                       return;
                    }
                }

                // Loads synchronously, so the data is ready before Play starts.
                player.Load();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Only the managed player is released; a call with disposing false has nothing to
            // free.
            if (disposing)
            {
                if (player != null)
                {
                    if (player.Stream != null)
                    {
                        player.Stream.Dispose();
                    }
                    player.Dispose();
                    player = null;
                }
            }
        }
        
        private void Play()
        {
            // Stops any sound still playing so the new one replaces it instead of overlapping.
            player.Stop();
            Load();
            player.Play();
        }
    }
}
