namespace SoundLibrary
{
	using System;
	using System.IO;
	using System.Threading;
	using KPL.Extensibility;
	using KPL.Core.Libraries;

	/// <summary>
	/// Represents a sound that can be played using the Sounds object
	/// </summary>
	[Extension]
	[NamespaceAlias("Sounds")]
	public class Sound : IDisposable
	{
		/// <summary>
		/// Creates a new sound object
		/// </summary>
		public Sound()
		{
			// StopAllSounds may have shut the subsystem down, so each constructor restarts it.
			Sounds.Initialize();
		}

		/// <summary>
		/// Creates a new sound object and loads a file
		/// </summary>
		/// <param name="SoundFile">The path to the sound to load</param>
		public Sound(String SoundFile)
		{
			Sounds.Initialize();

			LoadFile(SoundFile);
		}

		/// <summary>
		/// Destroys a sound object
		/// </summary>
		~Sound()
		{
			((IDisposable)this).Dispose();
		}

		/// <summary>
		/// Shuts down the sound subsystem
		/// </summary>
		[HiddenMember]
		[Cleanup]
		public static void Shutdown()
		{
			Sounds.StopAllSounds();
		}

		/// <summary>
		/// Tells us whether or not this sound is still playing
		/// </summary>
		public Boolean IsPlaying
		{
			get
			{
				// Yields the rest of the time slice on every query, which lets callers poll this
				// in a tight loop.
				Thread.Sleep(0);

				if (Playback == null)
				{
					return false;
				}

				return Playback.IsPlaying();
			}
		}

		/// <summary>
		/// Loads a sound file into the sound object
		/// </summary>
		/// <param name="Filename">The path to the sound file to load</param>
		public void LoadFile(String Filename)
		{
			// The previous buffer is freed first, so if the new file is rejected, Playback stays
			// null.
			Stop();
			
			Filename = Filename.Trim();

			String Extension = System.IO.Path.GetExtension(Filename);

			if (Extension == "")
			{
				Filename += ".wav";
			}
			else
			{
				// The extension comparison ignores case; anything other than .wav throws.
				if (String.Compare(Extension, ".wav", true) != 0)
				{
					throw new Exception(ResourceStrings.GetFormattedMessage("Sound", "InvalidWavFormat", "Only PCM-Format WAV files are supported", new Object[0]));
				}
			}

			string filePath = MediaHelper.FindFile(Filename, true, false);

			if (filePath == "" || !File.Exists(filePath))
			{
				throw new Exception(ResourceStrings.GetFormattedMessage("Sound", "SoundFileNotFound", "The sound file '{0}' could not be found", new Object[] { Filename }));
			}

			// Only the file name is kept. When Play reloads, LoadFile runs the search through
			// MediaHelper.FindFile again.
			this.SourceFile = System.IO.Path.GetFileName(filePath);
			Playback = new PlaybackHandle(filePath);
		}

		/// <summary>
		/// The filename which has been loaded into this soundObject
		/// </summary>
		public String Filename
		{
			get
			{
				return SourceFile;
			}
		}

		/// <summary>
		/// After Stop, Playback is null, so the sound is loaded again from SourceFile. A loaded
		/// sound is freed before it restarts.
		/// </summary>
		private void Reload()
		{
			if (Playback == null)
			{
				if (!String.IsNullOrEmpty(SourceFile))
				{
					LoadFile(SourceFile);
				}
				else
				{
					throw new Exception(ResourceStrings.GetFormattedMessage("Sound", "Filenotloaded", "No sound file has been loaded", new Object[0]));
				}
			}
			else
			{
				Playback.Free();
			}
		}

		/// <summary>
		/// Plays the sound object once 
		/// </summary>
		public void Play()
		{
			Reload();


			// Over the limit, the sound is silently not played.
			if (Sounds.ActiveSounds > Sounds.MaxActiveSounds)
			{
				return;
			}

			Playback.Play();
			Thread.Sleep(0);
		}

		/// <summary>
		/// Plays the sound object repeatedly until the program is ended or the sound is stopped
		/// </summary>
		public void PlayLoop()
		{
			Reload();

			if (Sounds.ActiveSounds > Sounds.MaxActiveSounds)
			{
				return;
			}

			Playback.Play(true);
			Thread.Sleep(0);
		}

		/// <summary>
		/// Stops playing and destroys the sound object's buffers
		/// </summary>
		public void Stop()
		{
			try
			{
				if (Playback != null)
				{
					Playback.Free();
					Playback = null;
				}
			}
			catch (Exception ex)
			{
				ErrorLogger.LogException(ex);
			}
		}

		internal Double GetTimeRemaining()
		{
			if (Playback == null)
			{
				return 0;
			}

			return Playback.GetTimeRemaining();
		}

		internal void ReleaseResources()
		{
			try
			{
				// Suppressed before Stop so the finalizer does not hand an already released sound
				// back to Schedule.
				System.GC.SuppressFinalize(this);

				Stop();
			}
			catch (Exception ex)
			{
				ErrorLogger.LogException(ex);
			}
		}

		/// <summary>
		/// Does not stop the sound. It hands the sound to the cleanup thread, which releases it
		/// once it stops playing or its expiry passes. The finalizer also goes through here.
		/// </summary>
		void IDisposable.Dispose()
		{
			try
			{
				if (Playback != null)
				{
					Sounds.Schedule(this);
				}
			}
			catch (Exception ex)
			{
				ErrorLogger.LogException(ex);
			}
		}

		#region Private Members

		internal String SourceFile;
		internal PlaybackHandle Playback;

		#endregion
	}
}
