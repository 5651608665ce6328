// Stand-in for Android's Android.Graphics (Mono.Android), which doesn't run here. There is no
// renderer: a Canvas records what is drawn on it.
using System.Collections.Generic;

namespace Android.Graphics
{
	public class Paint : Java.Lang.Object
	{
		public sealed class Style
		{
			public static readonly Style Fill = new Style(), Stroke = new Style();
		}

		public Style PaintStyle { get; private set; } = Style.Fill;
		public float StrokeWidth { get; set; }
		/// <summary>
		/// Starts at 0, which is fully transparent, where a new Android Paint starts opaque black.
		/// </summary>
		public int Color { get; private set; }

		public void SetStyle(Style style)
		{
			PaintStyle = style;
		}

		public void SetARGB(int a, int r, int g, int b)
		{
			Color = a << 24 | r << 16 | g << 8 | b;
		}
	}

	public class Canvas : Java.Lang.Object
	{
		public List<(float StartX, float StartY, float StopX, float StopY, Paint Paint)> Lines { get; } = new List<(float, float, float, float, Paint)>();

		public void DrawLine(float startX, float startY, float stopX, float stopY, Paint paint)
		{
			Lines.Add((startX, startY, stopX, stopY, paint));
		}
	}
}

namespace Android.Graphics.Drawables
{
	public class ShapeDrawable : Java.Lang.Object
	{
	}
}

namespace Android.Graphics.Drawables.Shapes
{
	public class OvalShape : Java.Lang.Object
	{
	}
}
