// Stand-in for Android's Android.Views (Mono.Android), which doesn't run here.
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Stubs;

namespace Android.Views
{
	public class View : Java.Lang.Object
	{
		public View(Context context)
		{
			Context = context;
		}

		public Context Context { get; }
		/// <summary>
		/// Starts at 0, where an Android view starts at NO_ID, -1, so a lookup of id 0 can find a
		/// view that was given no id.
		/// </summary>
		public int Id { get; set; }
		public Resources Resources => Context.Resources;

		/// <summary>Has the view drawn on the UI thread, as the next frame would.</summary>
		public void Invalidate()
		{
			Phone.Post(() =>
			{
				Canvas canvas = new Canvas();
				OnDraw(canvas);
				Phone.OnDrawn(this, canvas);
			});
		}

		protected virtual void OnDraw(Canvas canvas) { }

		internal virtual void OnLaidOut() { }

		/// <summary>Returns whether the view took the touch.</summary>
		internal virtual bool TouchMoved(float x, float y)
		{
			return false;
		}
	}

	public abstract class ViewGroup : View
	{
		protected ViewGroup(Context context) : base(context) { }

		public class LayoutParams : Java.Lang.Object
		{
			public const int MatchParent = -1;

			public LayoutParams(int width, int height)
			{
				Width = width;
				Height = height;
			}

			public int Width { get; }
			public int Height { get; }
		}
	}

	public enum WindowManagerFlags { Fullscreen = 0x400 }

	public class Window : Java.Lang.Object
	{
		public WindowManagerFlags Flags { get; private set; }

		public void SetFlags(WindowManagerFlags flags, WindowManagerFlags mask)
		{
			Flags = (Flags & ~mask) | (flags & mask);
		}
	}
}

namespace Android.Views.InputMethods
{
	public class InputMethodManager : Java.Lang.Object
	{
	}
}
