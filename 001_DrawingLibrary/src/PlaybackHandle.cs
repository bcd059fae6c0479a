using System;
using System.IO;
using System.Media;
using System.Text;

/// <summary>
/// One loaded WAV file played through SoundPlayer. Whether it is still playing is worked out from
/// the start time and the duration read from the WAV header; a looping sound plays until freed.
/// Free stops it, and Play may start it again afterwards.
/// </summary>
internal class PlaybackHandle
{
	private readonly string FilePath;
	private readonly double Duration;
	private SoundPlayer Player;
	private double StartTime = -1;
	private bool Looping;

	internal PlaybackHandle(string path)
	{
		FilePath = path;
		Duration = ReadDuration(path);
	}

	/// <summary>
	/// Seconds of sound in a PCM WAV file: the size of the data chunk over the byte rate of the
	/// fmt chunk.
	/// </summary>
	internal static double ReadDuration(string path)
	{
		using (BinaryReader reader = new BinaryReader(File.OpenRead(path)))
		{
			if (Encoding.ASCII.GetString(reader.ReadBytes(4)) != "RIFF")
				throw new Exception(ResourceStrings.GetFormattedMessage("Sound", "InvalidWavFormat", "Only PCM-Format WAV files are supported", new Object[0]));
			reader.ReadInt32();
			if (Encoding.ASCII.GetString(reader.ReadBytes(4)) != "WAVE")
				throw new Exception(ResourceStrings.GetFormattedMessage("Sound", "InvalidWavFormat", "Only PCM-Format WAV files are supported", new Object[0]));

			int byteRate = 0;
			while (reader.BaseStream.Position + 8 <= reader.BaseStream.Length)
			{
				string chunk = Encoding.ASCII.GetString(reader.ReadBytes(4));
				int size = reader.ReadInt32();
				if (chunk == "fmt ")
				{
					reader.ReadInt16();
					reader.ReadInt16();
					reader.ReadInt32();
					byteRate = reader.ReadInt32();
					reader.BaseStream.Seek(size - 12 + (size & 1), SeekOrigin.Current);
				}
				else if (chunk == "data")
				{
					if (byteRate <= 0)
						break;
					long available = reader.BaseStream.Length - reader.BaseStream.Position;
					return Math.Min(size, available) / (double)byteRate;
				}
				else
				{
					reader.BaseStream.Seek(size + (size & 1), SeekOrigin.Current);
				}
			}
		}
		throw new Exception(ResourceStrings.GetFormattedMessage("Sound", "InvalidWavFormat", "Only PCM-Format WAV files are supported", new Object[0]));
	}

	internal bool IsPlaying()
	{
		if (StartTime < 0)
			return false;
		return Looping || HighResolutionClock.NowSeconds() - StartTime < Duration;
	}

	/// <summary>
	/// Seconds of playing left: the sound's duration before it starts, none once it has ended and
	/// as long as it keeps looping.
	/// </summary>
	internal double GetTimeRemaining()
	{
		if (StartTime < 0)
			return Duration;
		if (Looping)
			return double.MaxValue;
		return Math.Max(0, Duration - (HighResolutionClock.NowSeconds() - StartTime));
	}

	internal void Play()
	{
		Play(false);
	}

	internal void Play(bool loop)
	{
		Free();
		Player = new SoundPlayer(FilePath);
		Player.Load();
		Looping = loop;
		StartTime = HighResolutionClock.NowSeconds();
		if (loop)
			Player.PlayLooping();
		else
			Player.Play();
	}

	internal void Free()
	{
		if (Player != null)
		{
			Player.Stop();
			Player.Dispose();
			Player = null;
		}
		StartTime = -1;
		Looping = false;
	}
}
