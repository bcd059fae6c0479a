namespace SoundLibrary
{
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.IO;
	using System.Media;
	using System.Threading;
	using KPL.Extensibility;
	using KPL.Core.Libraries;
	using RuntimeLibrary;

	/// <summary>
	/// Provides a means of playing sounds, be they WAV files or other supported sound formats
	/// </summary>
	[Extension(true)]
	[NamespaceAlias("Sounds")]
	public class Sounds
	{

		/// <summary>
		/// The number of sounds that are currently active
		/// </summary>
		public static Int32 ActiveSounds
		{
			// ScheduledSounds is set to null by StopAllSounds and recreated only by Initialize, so
			// this count is only available while the subsystem is running. The lock is the same one
			// the cleanup thread takes.
			get
			{
				Int32 Result;

				lock (ScheduledSounds)
				{
					Result = ScheduledSounds.Count;
				}

				return Result;
			}
		}

		/// <summary>
		/// Loads a sound file into the Sound Object
		/// </summary>
		/// <param name="Filename">The path to the sound file to load</param>
		public static Sound LoadSound(String Filename)
		{
			Sound ReturnValue;

			ReturnValue = new Sound();

			ReturnValue.LoadFile(Filename);

			return ReturnValue;
		}

		/// <summary>
		/// Plays the specified sound file once
		/// </summary>
		/// <param name="Filename">The path to the sound file to play</param>
		public static void PlaySound(String Filename)
		{
			String FileToPlay = "";

			// A file name with no extension is treated as a WAV file.
			if (System.IO.Path.GetExtension(Filename) == "")
			{
				Filename += ".wav";
			}

			FileToPlay = MediaHelper.FindFile(Filename);

			if (!File.Exists(FileToPlay))
			{
				throw new Exception(ResourceStrings.GetFormattedMessage("Sound", "SoundFileNotFound", "The sound file '{0}' could not be found", new Object[] { Filename }));
			}

			// All callers share the single Player, so a second call before the first load
			// completes replaces the location that is loaded.
			Player.SoundLocation = FileToPlay;
			// Tag must be set before LoadAsync, because OnLoadCompleted reads it to choose between
			// looping and playing once.
			Player.Tag = false;

			Player.LoadAsync();
		}

		/// <summary>
		/// Plays the specified sound file repeatedly until the application is exited or all sounds are stopped
		/// </summary>
		/// <param name="Filename">The path to the sound file to play</param>
		public static void PlaySoundLoop(String Filename)
		{
			String FileToPlay = "";

			if (System.IO.Path.GetExtension(Filename) == "")
			{
				Filename += ".wav";
			}

			FileToPlay = MediaHelper.FindFile(Filename);

			if (!File.Exists(FileToPlay))
			{
				throw new Exception(ResourceStrings.GetFormattedMessage("Sound", "SoundFileNotFound", "The sound file '{0}' could not be found", new Object[] { Filename }));
			}

			Player.SoundLocation = FileToPlay;
			Player.Tag = true;

			Player.LoadAsync();
		}

		/// <summary>
		/// Attached to the shared Player in Initialize. It plays only when loading completed, and
		/// it loops only when Tag is exactly true. A null or false Tag plays the sound once.
		/// </summary>
		internal static void OnLoadCompleted(Object sender, System.ComponentModel.AsyncCompletedEventArgs e)
		{
			SoundPlayer Player = (SoundPlayer)sender;

			if (Player.IsLoadCompleted)
			{
				if (Player.Tag != null && (Boolean)Player.Tag)
				{
					Player.PlayLooping();
				}
				else
				{
					Player.Play();
				}
			}
		}

		#region Private Members

		/// <summary>
		/// Play and PlayLoop return without playing while ActiveSounds exceeds this. With the value
		/// 15, a sixteenth scheduled entry still allows one more sound, and the seventeenth does
		/// not.
		/// </summary>
		internal static Int32 MaxActiveSounds = 15;
		private static List<ScheduledSound> ScheduledSounds;
		internal static Thread CleanupThread;
		internal static SoundPlayer Player;
		internal static Boolean Running;

		static Sounds()
		{
			ProgramWindow.EnsureInstance();

			Initialize();
		}

		#region Member functions

		internal static Boolean IsRunning
		{
			get
			{
				return Running;
			}
		}

		/// <summary>
		/// Every Sound constructor calls this, so the Running guard makes repeated calls no-ops.
		/// After StopAllSounds clears Running, the next call rebuilds the list, the cleanup thread
		/// and the Player.
		/// </summary>
		internal static void Initialize()
		{
			if (Running)
			{
				return;
			}

			Running = true;
			StartCleanup();

			Player = new SoundPlayer();
			Player.LoadCompleted += OnLoadCompleted;
		}

		/// <summary>
		/// Shuts down the sound subsystem
		/// </summary>
		[Cleanup]
		[HiddenMember]
		public static void StopAllSounds()
		{
			// Running is cleared first so the cleanup loop exits at its next check. The thread
			// gets 250 ms to finish before it is aborted.
			Running = false;

			try
			{
				if (CleanupThread != null)
				{
					if (!CleanupThread.Join(250))
					{
						CleanupThread.Abort();
					}
				}
			}
			catch
			{
			}

			CleanupThread = null;

			if (ScheduledSounds != null)
			{
				lock (ScheduledSounds)
				{
					foreach (ScheduledSound entry in ScheduledSounds)
					{
						entry.Audio.ReleaseResources();
					}

					ScheduledSounds.Clear();

					// Once ScheduledSounds is null, Schedule releases each sound at once instead of
					// queueing it.
					ScheduledSounds = null;
				}
			}

			if (Player != null)
			{
				Player.Stop();
				Player.Dispose();
				Player = null;
			}
		}

		internal static void StartCleanup()
		{
			// 100 is only the initial capacity; the list grows past it.
			ScheduledSounds = new List<ScheduledSound>(100);
			CleanupThread = new Thread(CleanupLoop);

			// As a background thread it does not keep the process alive on exit.
			CleanupThread.IsBackground = true;
			CleanupThread.Start();
		}

		/// <summary>
		/// Pairs a sound with the clock time after which cleanup releases it even if it still
		/// reports playing. For example, scheduled at clock 10.0 with a TimeToLive of 2.5, it
		/// expires at 12.5.
		/// </summary>
		private struct ScheduledSound
		{
			public readonly Double ExpiryTime;
			public readonly Sound Audio;

			public ScheduledSound(Double TimeToLive, Sound sound)
			{
				this.ExpiryTime = HighResolutionClock.NowSeconds() + TimeToLive;
				this.Audio = sound;
			}
		}

		/// <summary>
		/// Polls about once per millisecond. TryEnter waits at most 1 ms so a held lock skips a
		/// pass instead of stalling. Entries are released when expired or no longer playing.
		/// </summary>
		internal static void CleanupLoop()
		{
			while (Running)
			{
				Thread.Sleep(1);

				if (!Running)
				{
					break;
				}

				if (!Monitor.TryEnter(ScheduledSounds, 1))
				{
					continue;
				}

				try
				{
					Double StartTime = HighResolutionClock.NowSeconds();

					// Walks backwards so RemoveAt does not shift entries not yet visited.
					for (Int32 Count = ScheduledSounds.Count - 1; Count >= 0; Count--)
					{
						Sound sound = ScheduledSounds[Count].Audio;

						if (ScheduledSounds[Count].ExpiryTime < StartTime || !sound.IsPlaying)
						{
							sound.ReleaseResources();

							ScheduledSounds.RemoveAt(Count);
						}

						// Each pass stops after 1 ms of work, and the remaining entries are
						// checked on later passes.
						if ((HighResolutionClock.NowSeconds() - StartTime) > 0.001)
						{
							break;
						}
					}
				}
				catch (Exception ex)
				{
					ErrorLogger.LogException(ex);
				}
				finally
				{
					Monitor.Exit(ScheduledSounds);
				}
			}
		}

		/// <summary>
		/// Called from Dispose. When the subsystem is stopped, the sound is released immediately
		/// instead of being queued.
		/// </summary>
		internal static void Schedule(Sound sound)
		{
			try
			{
				if (ScheduledSounds == null || CleanupThread == null)
				{
					sound.ReleaseResources();

					return;
				}

				lock (ScheduledSounds)
				{
					//Clears itself periodically
					ScheduledSounds.Add(new ScheduledSound(sound.GetTimeRemaining(), sound));
				}
			}
			catch (Exception ex)
			{
				ErrorLogger.LogException(ex);
			}
		}
		#endregion

		#endregion
	}
}
