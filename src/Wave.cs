/*
 * Synthesises 16-bit PCM at 44100 Hz, interleaved over nchan channels, and supplies periodic
 * waveform shapes and a frequency-based gain. SineWave sums one scaled sine per pitch into each
 * frame and copies it to both channels in stereo.
 */
using System;
using System.Linq;
using System.Text;

namespace AutoMusic
{
	public static class Wave
	{
		public static int sr = 44100;
		public static int nchan = 2;
		static Int16 max = 16384;
		public static byte[] SineWave(int dur, double[] pitch, double[] ampl, int phase = 0)
		{
			// Whole frames only, so the last frame written fits the buffer.
			int buffLength = (int)(0.001 * sr * dur) * 2 * nchan;
			int nfreq = pitch.Length;
			double[] period = new double[nfreq];

			for (int i = 0; i < nfreq; i++)
			{
				// The period is measured in bytes because j steps through bytes: 441 Hz gives
				// 2·2·44100/441 = 400 bytes, or 100 frames.
				period[i] = 2 * nchan * sr / pitch[i];
			}
			byte[] buffer = new byte[buffLength];
			Int16 sample;
			for (int j = 0; j < buffLength; j += 2 * nchan)
			{
				sample = 0;
				for (int i = 0; i < nfreq; i++)
				{
					// Each partial peaks at ampl·16384, half of the 16-bit range; phase is an
					// offset in bytes.
					sample += (Int16)(ampl[i] * max * Math.Sin(2 * Math.PI * (j + phase) / period[i]));
				}
				byte[] buff = BitConverter.GetBytes(sample);
				buffer[j] = buff[0];
				buffer[j + 1] = buff[1];
				if (nchan == 2)
				{
					buffer[j + 2] = buff[0];
					buffer[j + 3] = buff[1];
				}
			}
			return buffer;
		}
		public static double Sin_Triangle(double i, double T)
		{
			double ans = 0;
			double T4 = T / 4;
			while (T > 0 && i > T) i -= T;
			// Within one period the value rises 0→1, falls to 0, then repeats, so it stays in [0,
			// 1]; T = 8 and i = 3 give 0.5.
			if (i <= T4)
				ans = i / (T4);
			else if (i <= 2 * T4)
				ans = 1 - ((i - T4) / (T4));
			else if (i <= 3 * T4)
				ans = (i - (2 * T4)) / (T4);
			else
				ans = 1 - ((i - (3 * T4)) / (T4));
			return ans;
		}
		public static double Sin_Tooth(double i, double T)
		{
			double ans = 0;
			double T2 = T / 2;
			while (T > 0 && i > T) i -= T;
			if (i <= T2)
				ans = i / T2;
			else
				ans = -1 + (i - T2) / T2;
			return ans;
		}
		public static double Sin_Rectangle(double i, double T)
		{
			double ans = 0;
			double T4 = T / 4;
			while (T > 0 && i > T) i -= T;
			if (i <= 2 * T4)
				ans = 1;
			else
				ans = -1;
			return ans;
		}

		public static double Pow_from_Freq(double freq, double alpha)
		{
			// Gain is 1 up to 60 Hz and decays exponentially above that: alpha 0.01 at 160 Hz
			// gives e^−1 ≈ 0.37.
			return Math.Min(Math.Exp(-alpha * (freq - 60)), 1);
		}
	}
}
