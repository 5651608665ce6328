/*
 * Provides numeric and 16-bit PCM helpers in YaMath, plus the launcher activity that wires the app
 * together. When the CocosSharp view is created, LoadGame builds the scene, links Field and
 * Player, prepares notes and buffers, overlays a Graph and registers for accelerometer events
 * before starting automatic play. Each accelerometer event smooths the reading over a short
 * history and updates the shared arrays A and dA and the magnitude amod. While can_play is set, it
 * also feeds the Graph and requests a redraw. The buffer helpers read byte arrays as interleaved
 * 16-bit samples, two bytes at a time.
 */
using System;
using Android.OS;
using Android.Widget;
using Android.App;
using System.Collections.Generic;
using CocosSharp;
using Android.Media.Session;
using Android.Graphics;
using Android.Views;
using Android.Content;
using Android.Content.PM;
using Android.Graphics.Drawables;
using Android.Views.InputMethods;
using Android.Hardware;
using Android.Media;
using Android.Net;
using System.IO;
using System.Diagnostics;
using Android.Runtime;
using System.Net.NetworkInformation;
using Android.Media.Projection;
using Android.Telecom;
using Android.Content.Res;
using Android.Graphics.Drawables.Shapes;
using System.Runtime;
using System.Runtime.CompilerServices;
using System.Threading;
namespace AutoMusic
{
	internal static class YaMath
	{
		/// <summary>
		/// Offset added to every sample the envelope routines write; nothing in this class assigns
		/// it, so it keeps its default of 0.
		/// </summary>
		static int max;


		/// <summary>
		/// koef is the fraction of the way from Index_start to Index_end, so (0, 10, 0, 4, 1) gives
		/// koef 0.25 and a result of 2.5. Without stay, an Index outside the range extrapolates;
		/// with stay, it returns the end value on that side.
		/// </summary>
		public static double Interpolate_Linear(double Value_start, double Value_end, double Index_start, double Index_end, double Index, bool stay = false)
		{
			double koef = (Index - Index_start) / (Index_end - Index_start);
			if (stay)
			{
				if (Index < Index_start)
				{
					return Value_start;
				}
				if (Index > Index_end)
				{
					return Value_end;
				}
			}
			return Value_start * (1 - koef) + Value_end * koef;
		}

		/// <summary>
		/// fi runs from −π/2 to π/2 across the range, so sin(fi)+1 goes from 0 to 2 and the result
		/// eases from Value_start to Value_end with zero slope at both ends. For (0, 1, 0, 100,
		/// 50), fi is 0 and the result is 0.5; at Index 25 the result is about 0.146.
		/// </summary>
		public static double Interpolate_Harmonic(double Value_start, double Value_end, double Index_start, double Index_end, double Index, bool stay = false)
		{
			double di = Index_end - Index_start;
			double dv = Value_end - Value_start;
			double div = Index - Index_start;
			double fi = Math.PI * (div / di - 0.5);
			if (stay)
			{
				if (Index < Index_start)
				{
					return Value_start;
				}
				if (Index > Index_end)
				{
					return Value_end;
				}
			}
			return (Value_start + dv / 2 * (Math.Sin(fi) + 1));
		}


		/// <summary>
		/// Index_start maps to Value_start because log 1 = 0, and Index_end maps to Value_end. For
		/// (0, 10, 0, 9, 2) the result is 10·ln3/ln10 ≈ 4.77.
		/// </summary>
		public static double Interpolate_Logarithmic(double Value_start, double Value_end, double Index_start, double Index_end, double Index)
		{
			double koef = (Value_end - Value_start) / Math.Log(Index_end - Index_start + 1);
			return Value_start + koef * Math.Log(Index - Index_start + 1);
		}

		/// <summary>
		/// The result grows as exp(c·(Index − Index_start)) − 1, with c chosen so that the full
		/// range adds |dv|; the sign of dv sets the direction. For (0, −7, 0, 3, 1), c = ln8/3 and
		/// the result is −(2 − 1) = −1; at Index 3 it reaches −7.
		/// </summary>
		public static double Interpolate_Exponential(double Value_start, double Value_end, double Index_start, double Index_end, double Index)
		{
			double di = Index_end - Index_start;
			double dv = Value_end - Value_start;
			return ((Math.Exp(Math.Log(Math.Abs(dv) + 1) / di * (Index - Index_start))) - 1) * Math.Sign(dv) + Value_start;
		}

		/// <summary>
		/// Lengths are compared first, then each element with exact ==, so values differing only by
		/// rounding, or any NaN, make the arrays unequal.
		/// </summary>
		public static bool ArraysEqual_D(double[] Ar1, double[] Ar2)
		{
			if (Ar1.Length != Ar2.Length)
				return false;
			for (int i = 0; i < Ar1.Length; i++)
				if (Ar1[i] != Ar2[i])
					return false;
			return true;
		}

		/// <summary>
		/// count 0 means the whole array. With a non-zero shift_source, count must be given so that
		/// shift_source + count stays within Input; for example, shift 2 with count 3 copies
		/// Input[2..4].
		/// </summary>
		public static bool[] CopyBoolArray(bool[] Input, int shift_source = 0, int count = 0)
		{
			if (count == 0)
				count = Input.Length;
			bool[] temp = new bool[count];
			for (int i = 0; i < count; i++)
				temp[i] = Input[i + shift_source];
			return temp;
		}
		/// <summary>
		/// Draws random indexes and redraws any already taken, so every index is used exactly once
		/// and the result is a permutation of Input. Redraws become more frequent as fewer indexes
		/// remain; an empty Input gives an empty result.
		/// </summary>
		public static int[] ShuffleArray(int[] Input, Random rand)
		{
			int length = Input.Length;
			int[] answer = new int[length];
			int[] chosen_num = new int[length];
			for (int i = 0; i < length; i++)
			{
				int r = 0;
				bool repeat = false;
				do
				{
					repeat = false;
					r = rand.Next(0, length);
					for (int j = 0; j < i; j++)
					{
						if (chosen_num[j] == r)
							repeat = true;
					}
				} while (repeat);
				chosen_num[i] = r;
				answer[i] = Input[r];
			}

			return answer;
		}


		/// <summary>
		/// E[0] is used as psi, E[1] as theta and the negated E[2] as phi. Zero angles give the
		/// identity matrix, because every diagonal term is a product of cosines and every other
		/// term contains a sine.
		/// </summary>
		public static double[,] DCosines_from_Euler(float[] E)
		{
			double[,] Dcs = new double[3, 3];
			double psi = E[0];
			double theta = E[1];
			double phi = -E[2];
			Dcs[0, 0] = Math.Cos(theta) * Math.Cos(phi);
			Dcs[0, 1] = Math.Cos(psi) * Math.Sin(phi) + Math.Sin(psi) * Math.Sin(theta) * Math.Cos(phi);
			Dcs[0, 2] = Math.Sin(psi) * Math.Sin(phi) - Math.Cos(psi) * Math.Sin(theta) * Math.Cos(phi);
			Dcs[1, 0] = -Math.Cos(theta) * Math.Sin(phi);
			Dcs[1, 1] = Math.Cos(psi) * Math.Cos(phi) - Math.Sin(psi) * Math.Sin(theta) * Math.Sin(phi);
			Dcs[1, 2] = Math.Sin(psi) * Math.Cos(phi) + Math.Cos(psi) * Math.Sin(theta) * Math.Sin(phi);
			Dcs[2, 0] = Math.Sin(theta);
			Dcs[2, 1] = -Math.Sin(psi) * Math.Cos(theta);
			Dcs[2, 2] = Math.Cos(psi) * Math.Cos(theta);
			return Dcs;
		}

		/// <summary>
		/// {3, 4} gives 5, the square root of the dot product 25.
		/// </summary>
		public static double len(double[] vec)
		{
			return Math.Sqrt(YaMath.Scalar(vec, vec));
		}

		/// <summary>
		/// fi lies in [0, 2π): Acos alone only covers [0, π], so points below the centre use 2π −
		/// Acos. For example, (0, −1) around the origin gives r = 1 and fi = 3π/2; a point equal to
		/// the centre gives a NaN angle.
		/// </summary>
		public static double[] Radial_Coords(double x, double y, double xc, double yc)
		{
			double r = Math.Sqrt((x - xc) * (x - xc) + (y - yc) * (y - yc));
			double fi;
			if (y - yc >= 0)
				fi = Math.Acos((x - xc) / r);
			else
				fi = 2 * Math.PI - Math.Acos((x - xc) / r);
			return new double[] { r, fi };
		}

		public static double[] Cartesian_Coords(double R, double fi, double xc, double yc)
		{
			double x = xc + R * Math.Cos(fi);
			double y = yc + R * Math.Sin(fi);
			return new double[] { x, y };
		}


		/// <summary>
		/// Returns the cosine of the angle, dot product over the product of lengths; {1, 0} and {1,
		/// 1} give about 0.707. A length mismatch returns −999 and a zero-length vector returns 0.
		/// </summary>
		public static double Angle_Vec(double[] vec1, double[] vec2)
		{
			double answer = 0;
			if (vec1.Length != vec2.Length)
				return -999;
			double l1 = 0, l2 = 0;
			for (int i = 0; i < vec1.Length; i++)
			{
				l1 += vec1[i] * vec1[i];
				l2 += vec2[i] * vec2[i];
			}
			if (l1 * l2 == 0)
				return 0;
			answer = Scalar(vec1, vec2) / Math.Sqrt(l1 * l2);
			return answer;
		}

		/// <summary>
		/// Returns −99 when the lengths differ; the float overload below does the same.
		/// </summary>
		public static double Scalar(double[] v1, double[] v2)
		{
			double answer = 0;
			if (v1.Length != v2.Length)
				return -99;
			for (int i = 0; i < v1.Length; i++)
				answer += v1[i] * v2[i];
			return answer;
		}

		public static float Scalar(float[] v1, float[] v2)
		{
			float answer = 0;
			if (v1.Length != v2.Length)
				return -99;
			for (int i = 0; i < v1.Length; i++)
				answer += v1[i] * v2[i];
			return answer;
		}


		/// <summary>
		/// 88.2 bytes per ms is 22050 Hz × 2 channels × 2 bytes / 1000. It is rounded down to a
		/// 4-byte frame, so 10 ms gives 880 bytes.
		/// </summary>
		public static byte[] Fast_Envelope(byte[] e_buf, int attack, int release, int L, int size)
		{
			if (e_buf == null)
				return null;
			int n_att_bytes = (int)(attack * 88.2 / 4) * 4;
			int n_r_bytes = (int)(release * 88.2 / 4) * 4;
			byte[] temp = new byte[size];
			byte[] ans_att = new byte[n_att_bytes];
			byte[] ans_r = new byte[n_r_bytes];
			// Attack: each sample in the first n_att_bytes is scaled by an eased ramp from 0 to 1.
			// Preconditions: e_buf holds at least L bytes, and n_att_bytes + n_r_bytes ≤ L ≤ size.
			for (int i = 0; i < n_att_bytes; i += 2)
			{
				byte[] buff = new byte[] { e_buf[i], e_buf[i + 1] };
				double koef = YaMath.Interpolate_Harmonic(0, 1, 0, n_att_bytes, i);
				buff = BitConverter.GetBytes((Int16)(BitConverter.ToInt16(buff, 0) * koef + max));

				ans_att[i] = buff[0];
				ans_att[i + 1] = buff[1];
			}
			// Release covers bytes from L − n_r_bytes to L − 2, easing from 1 down to 0 at byte L
			// − 4, and the sample at L − 2 is forced to 0. A release of 5 gives n_r_bytes =
			// (int)110.25·4 = 440.
			for (int i = L - n_r_bytes; i < L - 1; i += 2)
			{
				byte[] buff = new byte[] { e_buf[i], e_buf[i + 1] };
				double koef = 1;
				koef *= YaMath.Interpolate_Harmonic(1, 0, L - n_r_bytes, L - 4, i);
				if (i > L - 4)
					koef = 0;
				buff = BitConverter.GetBytes((Int16)(BitConverter.ToInt16(buff, 0) * koef + max));

				ans_r[i - (L - n_r_bytes)] = buff[0];
				ans_r[i - (L - n_r_bytes) + 1] = buff[1];
			}

			// temp is zeroed, then receives the shaped attack, the unchanged middle of e_buf and
			// the shaped release; bytes from L up to size stay silent.
			System.Array.Clear(temp, 0, size);
			Buffer.BlockCopy(ans_att, 0, temp, 0, n_att_bytes);
			Buffer.BlockCopy(e_buf, n_att_bytes, temp, n_att_bytes, L - n_att_bytes - n_r_bytes);
			Buffer.BlockCopy(ans_r, 0, temp, L - n_r_bytes, n_r_bytes);

			return temp;
		}

		/// <summary>
		/// Attack and release lengths are given in bytes here, unlike the milliseconds taken by
		/// Fast_Envelope.
		/// </summary>
		public static byte[] Add_Envelope(byte[] e_buf, int attack_bytes, int release_bytes, float vol_mult, double pan = 0)
		{
			if (e_buf == null)
				return null;
			int L = e_buf.Length;
			byte[] ans = new byte[L];
			for (int i = 0; i < L - 1; i += 2)
			{
				byte[] buff = new byte[] { e_buf[i], e_buf[i + 1] };
				Int16 sample = BitConverter.ToInt16(buff, 0);
				double koef = YaMath.Interpolate_Harmonic(0, 1, 0, attack_bytes, i);
				if (i > attack_bytes)
					koef = 1;
				// Within the last release_bytes bytes the gain is multiplied by an eased ramp from
				// 1 to 0 that ends at byte L.
				if (i > L - release_bytes)
				{
					koef *= YaMath.Interpolate_Harmonic(1, 0, L - release_bytes, L, i);
					if (i >= L)
						koef = 0;
				}
				koef *= vol_mult;
				// Panning assumes stereo frames of 4 bytes. A positive pan scales the sample at
				// offset 0 of each frame and a negative pan the one at offset 2, leaving the other
				// side untouched; pan 0.3 scales the first sample by 0.7.
				if (pan != 0)
				{
					if (pan > 0)
					{
						if (i % 4 == 0)
							koef *= 1 - pan;
					}
					else if (pan < 0 && i % 4 == 2)
						koef *= 1 + pan;
				}
				buff = BitConverter.GetBytes((Int16)(sample * koef + max));
				ans[i] = buff[0];
				ans[i + 1] = buff[1];
			}

			return ans;
		}

		/// <summary>
		/// Only Waves[0] is checked for null, so every entry must be non-null, and the shortest
		/// length should be even because each step reads two bytes.
		/// </summary>
		public static byte[] AddWaves(byte[][] Waves, int attack_bytes, int release_bytes, float vol_mult)
		{
			double alpha = 0.95;
			if (Waves[0] == null)
				return null;

			int nw = Waves.Length;
			// Dividing by nw^0.95 rather than nw keeps the mix slightly louder than an average.
			// With 4 waves nsum ≈ 3.73, so four equal full-scale samples sum to about 1.07 of full
			// scale and are clipped.
			double nsum = Math.Pow(nw, alpha);
			int min_length = Waves[0].Length;
			for (int i = 1; i < nw; i++)
			{
				if (Waves[i].Length < min_length)
					min_length = Waves[i].Length;
			}
			byte[] ans = new byte[min_length];
			for (int i = 0; i < min_length; i += 2)
			{
				int sample = 0;
				double koef = YaMath.Interpolate_Harmonic(0, 1, 0, attack_bytes, i);
				if (i > attack_bytes)
					koef = 1;
				if (i > min_length - release_bytes)
				{
					koef *= YaMath.Interpolate_Harmonic(1, 0, min_length - release_bytes, min_length, i);
					if (i >= min_length)
						koef = 0;
				}
				koef *= vol_mult;
				for (int j = 0; j < nw; j++)
				{
					byte[] buff = new byte[] { Waves[j][i], Waves[j][i + 1] };
					// Each term is truncated to Int16 before summing; the sum is clipped to the
					// 16-bit range below, so loud input does not wrap around.
					sample += (Int16)(BitConverter.ToInt16(buff, 0) * koef / nsum);
				}

				byte[] bytes = BitConverter.GetBytes((Int16)Math.Max(Int16.MinValue, Math.Min(Int16.MaxValue, sample)));
				ans[i] = bytes[0];
				ans[i + 1] = bytes[1];
			}
			return ans;
		}

		/// <summary>
		/// Reads from buff and writes into a copy, so every crossfade step sees the original
		/// samples.
		/// </summary>
		public static byte[] SmearEnds(byte[] buff, int nchan)
		{
			int Length = buff.Length;
			byte[] temp = new byte[Length];
			Buffer.BlockCopy(buff, 0, temp, 0, Length);
			// The window is a quarter of the buffer, rounded down to a multiple of 8 bytes, so it
			// never reaches the midpoint regions: Length 4000 gives 4000/32·8 = 1000 bytes.
			int nsmear = Length / 32 * 8;
			for (int i = 0; i < nsmear; i += 2)
			{
				byte[] b = new byte[] { buff[i], buff[i + 1] };
				Int16 start1 = BitConverter.ToInt16(b, 0);
				b[0] = buff[Length - nsmear + i];
				b[1] = buff[Length - nsmear + i + 1];
				Int16 end1 = BitConverter.ToInt16(b, 0);
				b[0] = buff[Length / 2 - nsmear + i];
				b[1] = buff[Length / 2 - nsmear + i + 1];
				Int16 start2 = BitConverter.ToInt16(b, 0);
				b[0] = buff[Length / 2 + i];
				b[1] = buff[Length / 2 + i + 1];
				Int16 end2 = BitConverter.ToInt16(b, 0);
				double koef = 0;
				koef = YaMath.Interpolate_Harmonic(0, 1, 0, nsmear, i);
				// At i = 0 the head takes the sample at the midpoint and the tail keeps its own.
				// By the end of the window the head is back to its own samples and the tail
				// approaches the samples just before the midpoint. The buffer's end therefore
				// joins its start the way the two halves of the middle join.
				start1 = (Int16)(koef * start1 + (1 - koef) * end2);
				end1 = (Int16)(koef * start2 + (1 - koef) * end1);
				b = BitConverter.GetBytes(start1);
				temp[i] = b[0];
				temp[i + 1] = b[1];
				b = BitConverter.GetBytes(end1);
				temp[Length - nsmear + i] = b[0];
				temp[Length - nsmear + i + 1] = b[1];
			}

			return temp;
		}

		/// <summary>
		/// Returns byte offsets {start, pos_end} whose samples match in level and slope; the buffer
		/// must exceed 20000·nchan bytes for the forward scan.
		/// </summary>
		public static int[] SearchEnds(byte[] buff, int nchan)
		{
			int L = buff.Length;
			Int16 s_min = Int16.MaxValue;
			int slope_end = 0, pos_end = 0;
			byte[] b = new byte[] { buff[L - 2], buff[L - 1] };
			Int16 end2 = BitConverter.ToInt16(b, 0);
			// Scans the last 2000·nchan bytes backwards in steps of 2·nchan for the quietest
			// sample. end2 holds the sample one step later, so slope_end is the rise from the
			// chosen sample to its successor.
			for (int i = L - 4 * nchan; i >= L - 2000 * nchan; i -= 2 * nchan)
			{
				b[0] = buff[i];
				b[1] = buff[i + 1];
				Int16 start2 = BitConverter.ToInt16(b, 0);
				if (Math.Abs(start2) < s_min)
				{
					s_min = Math.Abs(start2);
					slope_end = end2 - start2;
					pos_end = i;
				}
				end2 = start2;
			}
			int min_sum = int.MaxValue;
			int start = 0;
			b[0] = buff[0];
			b[1] = buff[1];
			Int16 end1 = BitConverter.ToInt16(b, 0);
			int delta_val;
			for (int i = 2 * nchan; i < 20000 * nchan; i += 2 * nchan)
			{
				b[0] = buff[i];
				b[1] = buff[i + 1];
				Int16 start1 = BitConverter.ToInt16(b, 0);
				delta_val = start1 - end1;
				// Across the first 20000·nchan bytes, keeps the sample whose value is nearest
				// s_min and whose rise from the previous step is nearest slope_end, adding both
				// errors.
				if (Math.Abs(start1 - s_min) + Math.Abs(delta_val - slope_end) < min_sum)
				{
					min_sum = Math.Abs(start1 - s_min) + Math.Abs(delta_val - slope_end);
					start = i;
				}
				end1 = start1;
			}
			return new int[] { start, pos_end };
		}

	}

	/// <summary>
	/// Listing ScreenSize, Orientation and keyboard changes makes Android deliver them to the
	/// running activity instead of recreating it.
	/// </summary>
	[Activity(Label = "AutoMusic", MainLauncher = true, Icon = "@drawable/ic_launcher", ScreenOrientation = ScreenOrientation.Portrait, ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation | ConfigChanges.KeyboardHidden | ConfigChanges.Keyboard)]
	public class MainActivity : Activity, ISensorEventListener
	{
		public CCGameView gameView;
		public GameLayer layer;
		public Graph graph;
		/// <summary>
		/// Number of samples averaged by the accelerometer filter (nhist_sm) and by Sensor_process
		/// (nhist).
		/// </summary>
		private const int nhist_sm = 9;
		private const int nhist = 9;
		private const int dtau = 23;
		/// <summary>
		/// Milliseconds between handled accelerometer events; Sensor_process also reads it to
		/// project angles forward.
		/// </summary>
		private double dt;
		public double amod;
		private SensorManager SensorManager;
		private Java.Lang.Thread stream_reader;
		public Vibrator myVib;
		public Field field;
		public Player player;
		public bool can_play;
		public float whit;

		private Stopwatch watch = new Stopwatch();
		/// <summary>
		/// Shared with Graph and Sensor_process: OnSensorChanged stores smoothed acceleration / 10
		/// here (about 0.98 on an axis carrying gravity), while Sensor_process overwrites it with
		/// cosine-shaped orientation values.
		/// </summary>
		public double[] A = new double[3];
		/// <summary>
		/// dA is 80 times the change in A: an axis dropping from 9.8 to 4.9 m/s² moves A from 0.98
		/// to 0.49 and gives dA = 39.2.
		/// </summary>
		public double[] dA = new double[3];
		/// <summary>
		/// Three float triples read by Sensor_process: gravity at byte 0, magnetic field at 12 and
		/// gyroscope at 24.
		/// </summary>
		private byte[] sens = new byte[36];
		private float[] grav = new float[3];
		private float[] magn = new float[3];
		private float[] gyro = new float[3];
		private float[,] grav_hist = new float[3, nhist];
		private float[,] magn_hist = new float[3, nhist];
		private float[,] gyro_hist = new float[3, nhist];
		private float[] acc_smart = new float[3];
		private float[,] acc_smart_hist = new float[3, nhist_sm];
		private float[] accm_hist = new float[nhist_sm];
		private float[] var_hist = new float[nhist_sm];
		public int last_proj = -1;
		public bool metron = true;
		public double min_dur = 70;
		public double max_dur = 120;
		public int curr_t = -1;
		public Random rand = new Random();
		private string filename = System.IO.Path.Combine(Android.OS.Environment.DataDirectory.Path, "real.txt");
		private static readonly object SyncLock = new object();

		private delegate double func(double x);

		/// <summary>
		/// Setup continues in LoadGame once ViewCreated fires, because it needs the view's size.
		/// </summary>
		protected override void OnCreate(Bundle bundle)
		{
			base.OnCreate(bundle);
			Window.SetFlags(WindowManagerFlags.Fullscreen, WindowManagerFlags.Fullscreen);
			SetContentView(Resource.Layout.Main);
			gameView = (CCGameView)FindViewById(Resource.Id.GameView);
			gameView.ViewCreated += LoadGame;
		}

		protected override void OnPause()
		{
			base.OnPause();
		}

		protected override void OnResume()
		{
			base.OnResume();
		}

		public void OnAccuracyChanged(Sensor sensor, SensorStatus accuracy)
		{
		}

		/// <summary>
		/// Calls OnDestroy directly and then kills the app's own process.
		/// </summary>
		public void EndGame()
		{
			OnDestroy();
			Android.OS.Process.KillProcess(Android.OS.Process.MyPid());
		}

		public void Stop_Playing()
		{
			can_play = false;
		}

		public void Resume_Playing()
		{
			can_play = true;
		}

		public void OnResult(Java.Lang.Object raw)
		{
		}

		public void M_Touch(object sender, EventArgs args)
		{
		}

		private void LoadGame(object sender, EventArgs e)
		{
			// If the sender is not a CCGameView the scene is skipped, but the audio setup below
			// still runs.
			gameView = sender as CCGameView;
			if (gameView != null)
			{
				List<string> searchPaths = new List<string>() { "Fonts", "Sounds" };
				CCSizeI viewSize = gameView.ViewSize;
				int viewWidth = viewSize.Width;
				int viewHeight = viewSize.Height;
				// The design resolution equals the real view size, so scene units match pixels.
				gameView.DesignResolution = new CCSizeI(viewWidth, viewHeight);
				searchPaths.Add("Images/Hd");
				CCSprite.DefaultTexelToContentSizeRatio = 2f;
				gameView.ContentManager.SearchPaths = searchPaths;
				CCScene gameScene = new CCScene(gameView);
				layer = new GameLayer(this);
				gameScene.AddLayer(layer, 0, 0);
				gameView.RunWithScene(gameScene);
			}
			// Field and Player are linked to each other and to the activity before the music
			// loads. The steps then run in this order: load music 0, calculate notes, prepare
			// single notes, wait 2 s on this thread, build buffers.
			field = new Field(this);
			player = new Player(field);
			player.game = this;
			field.player = player;
			field.Load_Music(0);
			player.Calculate_Notes();
			player.Initialize_Single_Notes();
			Java.Lang.Thread.Sleep(2000);
			player.Initialize_buffers();
			// rand.Next(5, 65) yields 5..64, so with the default bounds hum_dur lies between
			// (int)(70 + 50·0.05) = 72 and (int)(70 + 50·0.64) = 102.
			player.hum_dur = (int)(min_dur + (max_dur - min_dur) * rand.Next(5, 65) * 0.01);
			graph = new Graph(this);
			AddContentView(graph, new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent));
			SensorManager = (SensorManager)GetSystemService(SensorService);
			SensorManager.RegisterListener(this, SensorManager.GetDefaultSensor(SensorType.Accelerometer), SensorDelay.Game);
			can_play = true;
			player.Play_Automatic();
		}

		/// <summary>
		/// Endless loop that runs about every 5 ms, turning the bytes in sens into
		/// orientation-based values in A.
		/// </summary>
		private void Sensor_process()
		{
			while (true)
			{
				Java.Lang.Thread.Sleep(5);
				for (int i = 0; i < 3; i++)
				{
					gyro[i] = 0;
					grav[i] = 0;
					magn[i] = 0;
				}
				// Descending j shifts each history one slot older and adds slots 1..nhist−1 to the
				// average. The next loop stores and adds slot 0, so each average covers all nhist
				// samples.
				for (int j = nhist - 1; j > 0; j--)
				{
					for (int i = 0; i < 3; i++)
					{
						grav_hist[i, j] = grav_hist[i, j - 1];
						magn_hist[i, j] = magn_hist[i, j - 1];
						gyro_hist[i, j] = gyro_hist[i, j - 1];
						grav[i] += grav_hist[i, j] / nhist;
						magn[i] += magn_hist[i, j] / nhist;
						gyro[i] += gyro_hist[i, j] / nhist;
					}
				}
				for (int i = 0; i < 3; i++)
				{
					grav_hist[i, 0] = BitConverter.ToSingle(sens, 4 * i);
					magn_hist[i, 0] = BitConverter.ToSingle(sens, 12 + 4 * i);
					gyro_hist[i, 0] = BitConverter.ToSingle(sens, 24 + 4 * i);
					grav[i] += grav_hist[i, 0] / nhist;
					magn[i] += magn_hist[i, 0] / nhist;
					gyro[i] += gyro_hist[i, 0] / nhist;
				}
				float[] rotation = new float[9];
				float[] orientation = new float[3];
				SensorManager.GetRotationMatrix(rotation, gyro, grav, magn);
				SensorManager.GetOrientation(rotation, orientation);
				// Each A value blends 95% of the angle projected ahead by dt·gyro/1000 with 5% of
				// the current angle.
				float alpha = 0.05f;

				// half_wave is cos(x/2), so an azimuth or roll of 0 gives 1 and ±π gives 0.
				// full_wave is cos(x) and maps a pitch in −π/2..π/2 onto 0..1.
				func half_wave = (double x) => Math.Sin(x / 2 + Math.PI / 2);
				double prev = half_wave(-orientation[0]);
				double next = half_wave(-orientation[0] + dt * gyro[2] * 0.001);
				A[2] = (1 - alpha) * next + alpha * prev;
				prev = half_wave(orientation[2]);
				next = half_wave(orientation[2] + dt * gyro[1] * 0.001);
				A[1] = (1 - alpha) * next + alpha * prev;

				func full_wave = (double x) => Math.Sin(x + Math.PI / 2);
				prev = full_wave(-orientation[1]);
				next = full_wave(-orientation[1] + dt * gyro[0] * 0.001);
				A[0] = (1 - alpha) * next + alpha * prev;
			}
		}

		public void OnSensorChanged(SensorEvent e)
		{
			if (e.Sensor.Type == SensorType.Accelerometer)
			{
				// The descending shift keeps the nine latest readings with the newest at index 0;
				// each axis is then their plain mean.
				for (int j = nhist_sm - 1; j >= 1; j--)
				{
					for (int i = 0; i < 3; i++)
					{
						acc_smart_hist[i, j] = acc_smart_hist[i, j - 1];
					}
				}
				acc_smart_hist[0, 0] = e.Values[0];
				acc_smart_hist[1, 0] = e.Values[1];
				acc_smart_hist[2, 0] = e.Values[2];
				for (int i = 0; i < 3; i++)
				{
					acc_smart[i] = 0;
					for (int j = 0; j < nhist_sm; j++)
					{
						acc_smart[i] += acc_smart_hist[i, j] / nhist_sm;
					}
				}
				amod = 0;
				for (int i = 0; i < 3; i++)
				{
					amod += acc_smart[i] * acc_smart[i];
				}
				// Length of the smoothed acceleration vector, about 9.8 while the device is at
				// rest.
				amod = Math.Sqrt(amod);
				// Graph updates happen only while playing; LoadGame creates graph before it registers
				// this listener.
				if (can_play)
				{
					for (int i = 0; i < 3; i++)
					{
						dA[i] = Math.Abs(80 * (acc_smart[i] / 10d - A[i]));
						A[i] = acc_smart[i] / 10d;
					}
					// The stopwatch is created unstarted, so the first dt is 0; Restart then times
					// each later interval.
					dt = watch.ElapsedMilliseconds;
					watch.Restart();
					// Rows 0–2 take A·100 as pixel offsets from their baselines; UpdateGraphics
					// runs afterwards and sets each row's newest point itself.
					graph.UpdateGraph((int)(A[0] * 100), dt, 0);
					graph.UpdateGraph((int)(A[1] * 100), dt, 1);
					graph.UpdateGraph((int)(A[2] * 100), dt, 2);
					graph.UpdateGraphics(dt, player.t_self, A);
					// Android requires Invalidate to be called on the UI thread, so it is posted
					// there.
					RunOnUiThread(() =>
					{
						graph.Invalidate();
					});
				}
			}
		}
	}
}
