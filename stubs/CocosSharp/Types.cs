// Stand-in for CocosSharp, which doesn't run here: its value types.
using System;

namespace CocosSharp
{
	public struct CCPoint
	{
		public static readonly CCPoint Zero = new CCPoint(0, 0);
		public static readonly CCPoint AnchorMiddle = new CCPoint(0.5f, 0.5f);
		public static readonly CCPoint AnchorMiddleBottom = new CCPoint(0.5f, 0);

		public float X, Y;

		public CCPoint(float x, float y)
		{
			X = x;
			Y = y;
		}

		/// <summary>Makes this a unit vector and returns the length it had.</summary>
		public float Normalize()
		{
			float length = MathF.Sqrt(X * X + Y * Y);
			if (length > 0)
			{
				X /= length;
				Y /= length;
			}
			return length;
		}

		public static CCPoint operator +(CCPoint a, CCPoint b) => new CCPoint(a.X + b.X, a.Y + b.Y);
		public static CCPoint operator -(CCPoint a, CCPoint b) => new CCPoint(a.X - b.X, a.Y - b.Y);
		public static CCPoint operator *(CCPoint a, float k) => new CCPoint(a.X * k, a.Y * k);
	}

	public struct CCSize
	{
		public float Width, Height;

		public CCSize(float width, float height)
		{
			Width = width;
			Height = height;
		}
	}

	public struct CCSizeI
	{
		public int Width, Height;

		public CCSizeI(int width, int height)
		{
			Width = width;
			Height = height;
		}
	}

	public struct CCRect
	{
		public CCPoint Origin;
		public CCSize Size;

		public CCRect(float x, float y, float width, float height)
		{
			Origin = new CCPoint(x, y);
			Size = new CCSize(width, height);
		}

		public bool ContainsPoint(CCPoint point)
		{
			return point.X >= Origin.X && point.X <= Origin.X + Size.Width && point.Y >= Origin.Y && point.Y <= Origin.Y + Size.Height;
		}
	}

	public struct CCColor3B
	{
		public byte R, G, B;

		public CCColor3B(byte red, byte green, byte blue)
		{
			R = red;
			G = green;
			B = blue;
		}
	}

	public struct CCColor4B
	{
		public static readonly CCColor4B Red = new CCColor4B(255, 0, 0, 255);
		public static readonly CCColor4B Magenta = new CCColor4B(255, 0, 255, 255);
		public static readonly CCColor4B Blue = new CCColor4B(0, 0, 255, 255);
		public static readonly CCColor4B Yellow = new CCColor4B(255, 255, 0, 255);
		public static readonly CCColor4B Gray = new CCColor4B(128, 128, 128, 255);
		public static readonly CCColor4B LightGray = new CCColor4B(211, 211, 211, 255);

		public byte R, G, B, A;

		public CCColor4B(byte red, byte green, byte blue, byte alpha)
		{
			R = red;
			G = green;
			B = blue;
			A = alpha;
		}

		/// <summary>The colour the fraction amount of the way from value1 to value2.</summary>
		public static CCColor4B Lerp(CCColor4B value1, CCColor4B value2, float amount)
		{
			byte mix(byte a, byte b) => (byte)(a + (b - a) * amount);
			return new CCColor4B(mix(value1.R, value2.R), mix(value1.G, value2.G), mix(value1.B, value2.B), mix(value1.A, value2.A));
		}
	}

	public struct CCColor4F
	{
		public float R, G, B, A;

		public CCColor4F(float red, float green, float blue, float alpha)
		{
			R = red;
			G = green;
			B = blue;
			A = alpha;
		}
	}

	public struct CCBlendFunc
	{
		/// <summary>Source alpha onto the destination, added.</summary>
		public static readonly CCBlendFunc Additive = new CCBlendFunc(0x0302, 1);

		public int Source, Destination;

		public CCBlendFunc(int source, int destination)
		{
			Source = source;
			Destination = destination;
		}
	}
}
