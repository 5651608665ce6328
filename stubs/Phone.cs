// Stand-in for the phone that Android and CocosSharp run on, which doesn't run here: the host's side
// of the stand-ins. It starts the launcher activity, runs the UI thread's queue, hands the app the
// touches and sensor readings of a screen and sensors, and tells the host what the views drew.
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Reflection;
using Android.App;
using Android.Graphics;
using Android.Hardware;
using Android.Views;

namespace Stubs
{
	public static class Phone
	{
		public const int DisplayWidth = 1080, DisplayHeight = 1920;

		/// <summary>The WAV file that stands for the speaker.</summary>
		public static string Speaker = "speaker.wav";

		/// <summary>Raised on the UI thread each time a view has drawn itself.</summary>
		public static event Action<View, Canvas> Drawn;

		internal static readonly SensorManager Sensors = new SensorManager();
		static readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
		static Activity activity;

		/// <summary>Starts the activity marked MainLauncher; its views are laid out once OnCreate has returned.</summary>
		public static Activity Launch(Assembly app)
		{
			Type launcher = app.GetTypes().First(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
			activity = (Activity)Activator.CreateInstance(launcher);
			activity.PerformCreate();
			Post(activity.LayOut);
			return activity;
		}

		/// <summary>Runs the UI thread's queue on the calling thread, one action at a time, for the given time.</summary>
		public static void Run(TimeSpan time)
		{
			System.Diagnostics.Stopwatch watch = System.Diagnostics.Stopwatch.StartNew();
			for (TimeSpan left = time; left > TimeSpan.Zero; left = time - watch.Elapsed)
			{
				if (queue.TryTake(out Action action, left))
					action();
			}
		}

		/// <summary>A finger moving on the screen at (x, y), in pixels from the top left.</summary>
		public static void TouchMove(float x, float y)
		{
			Post(() => activity.DispatchTouchMove(x, y));
		}

		/// <summary>An accelerometer reading, in m/s² along the phone's axes.</summary>
		public static void Accelerometer(float x, float y, float z)
		{
			Post(() => Sensors.Deliver(SensorType.Accelerometer, new[] { x, y, z }));
		}

		internal static void Post(Action action)
		{
			queue.Add(action);
		}

		internal static void OnDrawn(View view, Canvas canvas)
		{
			Drawn?.Invoke(view, canvas);
		}
	}
}
