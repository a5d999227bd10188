/*
 * Plays a named WAV sound, ringin.wav by default: Play stops any current sound, loads the named
 * one if needed and starts it asynchronously through SoundPlayer.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Media;
using System.Windows;

namespace Zenlelio.Micro.Resources
{
	public class SoundHelper
	{
		SoundPlayer player = new SoundPlayer();
		string sound = "ringin.wav";
		string currentSound;

		public string Sound
		{
			get { return sound; }
			set { sound = value; }
		}

		void Play()
		{
			player.Stop();
			Load();
			player.Play();
		}

		public void Play(string sound)
		{
			Sound = sound;
			Play();
		}

		public void Load()
		{
			// Reloads only when the name changes, and currentSound is set before loading, so a
			// name that failed to load is not retried until another name is used.
			if (sound != currentSound)
			{
				currentSound = sound;

				// The name is first resolved as a file against the current directory; if no file
				// is there, it is read from the application resources under sounds/.
				string soundpath = Path.GetFullPath(Sound);
				if (File.Exists(soundpath))
				{
					player.SoundLocation = Path.GetFullPath(Sound);
				}
				else
				{
					try
					{
						Uri uriSound = new Uri("Zenlelio.Micro;component/sounds/" + sound, UriKind.RelativeOrAbsolute);
						Stream streamInfo = System.Windows.Application.GetResourceStream(uriSound).Stream;
						player.Stream = streamInfo;
					}
					catch (System.Exception ex)
					{
                        Trace.WriteLine("Sound " + currentSound + "not found " + ex.Message);
					}
				}
				player.Load();
			}
		}
	}
}
