// Stand-in for CocosSharp, which doesn't run here: the game view, an Android view that shows a
// scene, and the touches that it hands to the scene's listeners.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Views;
using Stubs;

namespace CocosSharp
{
	public class CCGameView : View
	{
		CCScene scene;

		public CCGameView(Context context) : base(context) { }

		/// <summary>Raised once the view is laid out.</summary>
		public event EventHandler ViewCreated;

		public CCSizeI ViewSize => new CCSizeI(Phone.DisplayWidth, Phone.DisplayHeight);
		public CCSizeI DesignResolution { get; set; }
		public CCContentManager ContentManager => CCContentManager.SharedContentManager;

		public void RunWithScene(CCScene scene)
		{
			this.scene = scene;
		}

		internal override void OnLaidOut()
		{
			ViewCreated?.Invoke(this, EventArgs.Empty);
		}

		/// <summary>Screen pixels, from the top left, to the scene's points, from the bottom left.</summary>
		internal override bool TouchMoved(float x, float y)
		{
			if (scene == null)
				return false;
			CCPoint location = new CCPoint(x * DesignResolution.Width / ViewSize.Width, (ViewSize.Height - y) * DesignResolution.Height / ViewSize.Height);
			List<CCTouch> touches = new List<CCTouch> { new CCTouch(location) };
			foreach (CCEventListenerTouchAllAtOnce listener in scene.ListenersBelow().OfType<CCEventListenerTouchAllAtOnce>())
				listener.OnTouchesMoved?.Invoke(touches, new CCEvent());
			return true;
		}
	}

	public class CCEventListener
	{
	}

	public class CCEventListenerTouchAllAtOnce : CCEventListener
	{
		public Action<List<CCTouch>, CCEvent> OnTouchesMoved { get; set; }
	}

	public class CCTouch
	{
		public CCTouch(CCPoint location)
		{
			Location = location;
		}

		public CCPoint Location { get; }
	}

	public class CCEvent
	{
	}
}
