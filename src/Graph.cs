/*
 * Draws four scrolling polylines over the app's view from accelerometer data. Coords keeps N = 500
 * points per row, with the newest at index 0, and every update shifts older points one slot toward
 * the end. UpdateGraph moves rows 0–2 right by dt·tm and sets their newest point from a value
 * offset from H. UpdateGraphics then replaces every row's newest point with a position near
 * lines[i] and pushes older points down. OnDraw joins consecutive points and draws a matching
 * vertical segment at lines[i].
 */
using System;

using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Android.Graphics.Drawables;
using Android.Graphics.Drawables.Shapes;
using Java.Net;
using Java.IO;

namespace AutoMusic
{
	public class Graph : View
	{
		private readonly ShapeDrawable[,] _shape;

		/// <summary>
		/// Indexed [point, axis, row]: axis 0 is x and axis 1 is y, both in pixels.
		/// </summary>
		private int[,,] Coords;

		private int size = 5;
		/// <summary>
		/// Lines 2 and 3 share a colour.
		/// </summary>
		private const int nvert = 16, m = 4;
		private int N = 500;
		private int currMaj, currMin;
		private int[] MajorVert = new int[nvert];
		private int[] MinorVert = new int[nvert];
		private int[] lines;
		/// <summary>
		/// Baseline y for rows 0–2 in UpdateGraph; a row index above 2 runs past the end of this
		/// array.
		/// </summary>
		private int[] H = new int[] { 80, 280, 480 };
		/// <summary>
		/// Scroll speed in pixels per millisecond: dt = 20 ms moves points (int)(20·0.4) = 8 px per
		/// update.
		/// </summary>
		double tm = 0.4;
		private Paint[,] paints;
		private Paint[] bordp;
		private Paint[] vertp;
		private int nlast = 0;
		private int width, height;
		public Graph(Context context)
			: base(context)
		{
			DisplayMetrics displaymetrics = Resources.DisplayMetrics;
			height = displaymetrics.HeightPixels;
			width = displaymetrics.WidthPixels;
			paints = new Paint[m, size];
			lines = new int[m];
			for (int i = 0; i < m; i++)
			{
				for (int j = 0; j < size; j++)
				{
					paints[i, j] = new Paint();
					paints[i, j].SetStyle(Android.Graphics.Paint.Style.Fill);
					// Integer division gives widths 1, 1, 2, 2, 3 for j = 0..4; OnDraw only uses j
					// = 4.
					paints[i, j].StrokeWidth = 1 + j / 2;
					if (i == 0)
						paints[0, j].SetARGB(255, 255, 255, 0);
					else if (i == 1)
					{
						paints[1, j].SetARGB(255, 0, 255, 255);
					}
					else
						paints[i, j].SetARGB(255, 255, 0, 255);
				}
			}
			bordp = new Paint[m];
			for (int i = 0; i < m; i++)
			{
				bordp[i] = new Paint();
				bordp[i].SetStyle(Android.Graphics.Paint.Style.Stroke);
				bordp[i].StrokeWidth = 2 * (3 - i);
			}
			bordp[0].SetARGB(150, 255, 255, 255);
			bordp[1].SetARGB(100, 255, 255, 255);
			bordp[2].SetARGB(100, 255, 255, 255);
			Coords = new int[N, 2, m];
			vertp = new Paint[2];
			for (int i = 0; i < 2; i++)
			{
				vertp[i] = new Paint();
				vertp[i].SetStyle(Android.Graphics.Paint.Style.Stroke);
				vertp[i].StrokeWidth = 5;	
			}
			vertp[0].SetARGB(200, 250, 170, 100);
			vertp[1].SetARGB(200, 170, 250, 100);
		}
		protected override void OnDraw(Canvas canvas)
		{ 
			for (int j = 0; j < N - 1; j++)
			{
				for (int i = 0; i < m; i++)
				{
					// Each row is drawn in its own colour; the second segment repeats the same y
					// span at the row's fixed x, lines[i].
					canvas.DrawLine(Coords[j, 0, i], Coords[j, 1, i], Coords[j + 1, 0, i], Coords[j + 1, 1, i], paints[i, 4]);
					canvas.DrawLine(lines[i], Coords[j, 1, i], lines[i], Coords[j + 1, 1, i], paints[i, 4]);
				}
			}
		}

		public void UpdateGraph(double val, double dt, int k)
		{
			// Walking from the tail lets each slot copy its predecessor before that predecessor is
			// overwritten.
			for (int i = N - 1; i >= 1; i--)
			{
				Coords[i, 1, k] = Coords[i - 1, 1, k];
				Coords[i, 0, k] = Coords[i - 1, 0, k] + (int)(dt * tm);
			}
			Coords[0, 0, k] = 5;
			Coords[0, 1, k] = H[k] + (int)val;

			if (k == 0)
			{
				for (int j = 0; j < nvert; j++)
				{
					MajorVert[j] += (int)(dt * tm);
				}
				for (int j = 0; j < nvert; j++)
				{
					MinorVert[j] += (int)(dt * tm);
				}
			}
		}

		/// <summary>
		/// The parameter hides the field N: 0 advances the major marker ring and any other value
		/// the minor one. Each ring wraps over 16 slots and resets its newly current slot to 0.
		/// </summary>
		public void UpdateLine(int N)
		{
			if (N == 0)
			{
				currMaj++;
				currMaj %= nvert;
				MajorVert[currMaj] = 0;
				return;
			}

			currMin++;
			currMin %= nvert;
			MinorVert[currMin] = 0;
		}

		public void UpdateGraphics(double dt, double time, double[] A)
		{
			double k = 0.4;
			for (int i = 0; i < m; i++)
			{


				int[] P = LineCoords(i, 0, dt, time);
				Coords[0, 0, i] = P[0];
				Coords[0, 1, i] = P[1];
				// Rows are spaced 0.5 + 0.16·height apart and shifted by A[2]·width/2. With height
				// 2000, width 1000 and A[2] = 0.5, row 1 sits at (int)(320.5 + 250) = 570.
				lines[i] = (int)(i * (0.5 + 0.8 * height / 5d) + A[2] * width / 2d);


				for (int j = N - 1; j >= 1; j--)
				{
					Coords[j, 0, i] = Coords[j - 1, 0, i];
					Coords[j, 1, i] = Coords[j - 1, 1, i] + (int)(tm * dt);

					// k = 0.4 marks the outer 40% on each side: with width 1000, points left of
					// 400 or right of 600 are remapped through Interpolate_Harmonic. With stay
					// set, that function returns Value_start when Index is below Index_start.
					if (Coords[j, 0, i] < k * width)
					{
						double width1 = (int)YaMath.Interpolate_Harmonic(0, 4, k * width, k * width / 2, Coords[j, 0, i], true);
						Coords[j, 0, i] = (int)YaMath.Interpolate_Harmonic(Coords[j, 0, i], 0, 0, N - 1, (int)(j * width1), true);
					}
					if (Coords[j, 0, i] > (1 - k) * width)
					{
						double width1 = (int)YaMath.Interpolate_Harmonic(0, 4, (1 - k) * width, (1 - k * 0.5) * width, Coords[j, 0, i], true);
						Coords[j, 0, i] = (int)YaMath.Interpolate_Harmonic(Coords[j, 0, i], width, 0, N - 1, (int)(j * width1), true);
					}
				}
			}
		}

		private int[] LineCoords(int nline, int ndot, double dt, double time)
		{
			int[] ans = new int[2];
			// The newest point sways ±width/40 around the row's x as time changes (25 px at width
			// 1000) and always starts at y = 0.
			ans[0] = (int)(Math.Sin(time / 100) * width / 40) + lines[nline];
			ans[1] = 0;
			return ans;
		}
	}
}
