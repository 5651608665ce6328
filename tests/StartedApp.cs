using System;
using System.IO;
using System.Linq;
using AutoMusic;
using CocosSharp;
using Stubs;
using Xunit;

// The game runs in real time; no other test runs beside it.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AutoMusic.Tests
{
	/// <summary>
	/// AutoMusic started as the host starts it, with tone samples in place of the placeholders, run
	/// until the dot's first hit and on until the parts that the hit raised come in.
	/// </summary>
	public sealed class StartedApp
	{
		public const int BytesPerSecond = 22050 * 4;
		public readonly MainActivity Game;
		public readonly string Speaker = Path.Combine(Path.GetTempPath(), "automusic-tests.wav");

		/// <summary>Audio written before the first hit, and when the first tact after it began.</summary>
		public readonly long BytesBeforeHit, BytesAtNextTact;
		public readonly int[] Hit;
		public readonly CCColor3B[] RowColors;
		public readonly bool[] RowVisible, LabelsVisible;
		public readonly int[] IntensityAtHit, IntensityAtNextTact;

		public StartedApp()
		{
			PutToneSamples();
			Phone.Speaker = Speaker;
			Game = (MainActivity)Phone.Launch(typeof(MainActivity).Assembly);
			RunUntil(() => Game.layer?.player != null, 30);
			GameLayer layer = Game.layer;
			for (DateTime end = DateTime.UtcNow.AddSeconds(20); layer.last_collistion[0] == -1 && DateTime.UtcNow < end;)
			{
				BytesBeforeHit = AudioBytes;
				// Taken before the hit: the audio thread may start the next tact before the loop sees it.
				IntensityAtHit = Game.field.Intensity.ToArray();
				Phone.Run(TimeSpan.FromMilliseconds(10));
			}
			Hit = layer.last_collistion.ToArray();
			int row = Math.Max(0, Hit[0]);
			RowColors = Enumerable.Range(0, 4).Select(t => layer.pitems[row, t].Color).ToArray();
			RowVisible = Enumerable.Range(0, 4).Select(t => layer.pitems[row, t].Visible).ToArray();
			LabelsVisible = Enumerable.Range(0, 4).Select(t => layer.pnums[row, t].Visible).ToArray();
			RunUntil(() => !Game.field.Intensity.SequenceEqual(IntensityAtHit), 10);
			BytesAtNextTact = AudioBytes;
			IntensityAtNextTact = Game.field.Intensity.ToArray();
		}

		public long AudioBytes => new FileInfo(Speaker).Length - 44;

		/// <summary>Runs the UI thread until the condition holds or the time is up; returns whether it held.</summary>
		public static bool RunUntil(Func<bool> condition, double seconds)
		{
			DateTime end = DateTime.UtcNow.AddSeconds(seconds);
			while (!condition() && DateTime.UtcNow < end)
				Phone.Run(TimeSpan.FromMilliseconds(10));
			return condition();
		}

		public short[] Samples(long fromByte, long toByte)
		{
			using FileStream wav = new FileStream(Speaker, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
			byte[] bytes = new byte[toByte - fromByte];
			wav.Position = 44 + fromByte;
			wav.ReadExactly(bytes);
			short[] samples = new short[bytes.Length / 2];
			Buffer.BlockCopy(bytes, 0, samples, 0, bytes.Length);
			return samples;
		}

		/// <summary>0.05 s of tone a letter of the sample set's name, so that sets can be told apart.</summary>
		public static int ToneBytes(string set)
		{
			return 4400 * set.Length;
		}

		/// <summary>A 440 Hz tone near full scale, as a real sample is, for every sample file that the app ships.</summary>
		static void PutToneSamples()
		{
			string sounds = Path.Combine(AppContext.BaseDirectory, "Assets", "Content", "Sounds");
			foreach (string file in Directory.GetFiles(sounds, "*.wav", SearchOption.AllDirectories))
			{
				int bytes = ToneBytes(Path.GetFileName(Path.GetDirectoryName(file)));
				using BinaryWriter wav = new BinaryWriter(File.Create(file));
				wav.Write("RIFF"u8.ToArray()); wav.Write(36 + bytes); wav.Write("WAVEfmt "u8.ToArray());
				wav.Write(16); wav.Write((short)1); wav.Write((short)2); wav.Write(22050); wav.Write(BytesPerSecond);
				wav.Write((short)4); wav.Write((short)16); wav.Write("data"u8.ToArray()); wav.Write(bytes);
				for (int i = 0; i < bytes / 4; i++)
				{
					short sample = (short)(32000 * Math.Sin(2 * Math.PI * 440 * i / 22050));
					wav.Write(sample);
					wav.Write(sample);
				}
			}
		}
	}
}
