// Stand-in for Android's Android.Media (Mono.Android), which doesn't run here. The phone's speaker
// is a WAV file (Stubs.Phone.Speaker).
using System;
using System.Diagnostics;
using System.IO;
using Stubs;

namespace Android.Media
{
	public enum Stream { Music = 3 }

	public enum ChannelOut { Stereo = 12 }

	public enum Encoding { Pcm16bit = 2 }

	public enum AudioTrackMode { Static, Stream }

	public enum PlayState { Stopped = 1, Playing = 3 }

	/// <summary>
	/// A stream track of 16-bit stereo PCM. Write appends to the speaker's WAV file and, like a
	/// track whose buffer is full, blocks until the audio played since Play leaves room for it, so
	/// wall-clock time follows the audio written.
	/// </summary>
	public class AudioTrack : Java.Lang.Object
	{
		const int frameBytes = 4;
		readonly int sampleRate, bufferSizeInBytes;
		readonly FileStream speaker;
		readonly Stopwatch clock = new Stopwatch();
		long written;

		public AudioTrack(Stream streamType, int sampleRateInHz, ChannelOut channelConfig, Encoding audioFormat, int bufferSizeInBytes, AudioTrackMode mode)
		{
			sampleRate = sampleRateInHz;
			this.bufferSizeInBytes = bufferSizeInBytes;
			speaker = new FileStream(Phone.Speaker, FileMode.Create, FileAccess.Write, FileShare.Read);
			BinaryWriter header = new BinaryWriter(speaker);
			header.Write("RIFF"u8.ToArray()); header.Write(36); header.Write("WAVEfmt "u8.ToArray());
			header.Write(16); header.Write((short)1); header.Write((short)2); header.Write(sampleRate);
			header.Write(sampleRate * frameBytes); header.Write((short)frameBytes); header.Write((short)16);
			header.Write("data"u8.ToArray()); header.Write(0);
			header.Flush();
		}

		public PlayState PlayState { get; private set; } = PlayState.Stopped;
		public int BufferSizeInFrames => bufferSizeInBytes / frameBytes;
		public float Volume { get; private set; } = 1;

		public void SetVolume(float volume)
		{
			Volume = volume;
		}

		public void Play()
		{
			PlayState = PlayState.Playing;
			clock.Start();
		}

		public void Stop()
		{
			PlayState = PlayState.Stopped;
			clock.Stop();
		}

		public int Write(byte[] audioData, int offsetInBytes, int sizeInBytes)
		{
			speaker.Write(audioData, offsetInBytes, sizeInBytes);
			written += sizeInBytes;
			speaker.Position = 4;
			speaker.Write(BitConverter.GetBytes((int)(36 + written)));
			speaker.Position = 40;
			speaker.Write(BitConverter.GetBytes((int)written));
			speaker.Seek(0, SeekOrigin.End);
			speaker.Flush();
			while (PlayState == PlayState.Playing && written - (long)(clock.Elapsed.TotalSeconds * sampleRate) * frameBytes > bufferSizeInBytes)
				System.Threading.Thread.Sleep(1);
			return sizeInBytes;
		}
	}
}

namespace Android.Media.Session
{
	public class MediaSession : Java.Lang.Object
	{
	}
}

namespace Android.Media.Projection
{
	public class MediaProjection : Java.Lang.Object
	{
	}
}
