// Stand-in for Android's Android.App (Mono.Android), which doesn't run here.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Stubs;

namespace Android.App
{
	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ActivityAttribute : Attribute
	{
		public string Label { get; set; }
		public bool MainLauncher { get; set; }
		public string Icon { get; set; }
		public ScreenOrientation ScreenOrientation { get; set; }
		public ConfigChanges ConfigurationChanges { get; set; }
	}

	public class Activity : Context
	{
		static readonly XNamespace android = "http://schemas.android.com/apk/res/android";
		readonly List<View> views = new List<View>();

		public Window Window { get; } = new Window();

		protected virtual void OnCreate(Bundle savedInstanceState) { }
		protected virtual void OnPause() { }
		protected virtual void OnResume() { }
		protected virtual void OnDestroy() { }

		/// <summary>Inflates Resources/layout/&lt;name&gt;.axml, the name and ids taken from the app's Resource class.</summary>
		public void SetContentView(int layoutResID)
		{
			Type resource = GetType().Assembly.GetTypes().First(t => t.Name == "Resource" && t.GetNestedType("Layout") != null);
			string name = resource.GetNestedType("Layout").GetFields().First(f => (int)f.GetValue(null) == layoutResID).Name;
			XDocument layout = XDocument.Load(Path.Combine(AppContext.BaseDirectory, "Resources", "layout", name + ".axml"));
			views.Clear();
			foreach (XElement element in layout.Root.DescendantsAndSelf())
			{
				Type type = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(element.Name.LocalName)).First(t => t != null);
				View view = (View)Activator.CreateInstance(type, this);
				string id = (string)element.Attribute(android + "id");
				if (id != null)
					view.Id = (int)resource.GetNestedType("Id").GetField(id.Substring(id.IndexOf('/') + 1)).GetValue(null);
				views.Add(view);
			}
		}

		public void AddContentView(View view, ViewGroup.LayoutParams @params)
		{
			views.Add(view);
		}

		public View FindViewById(int id)
		{
			return views.FirstOrDefault(v => v.Id == id);
		}

		/// <summary>Posts to the UI thread's queue; never runs inline.</summary>
		public void RunOnUiThread(Action action)
		{
			// Android runs the action at once when RunOnUiThread is called on the UI thread, but
			// this stub queues it even then, so it runs only after the current action returns.
			Phone.Post(action);
		}

		public Java.Lang.Object GetSystemService(string name)
		{
			// Any name but the sensor service gives null here, where Android returns the matching
			// system service.
			return name == SensorService ? Phone.Sensors : null;
		}

		internal void PerformCreate()
		{
			OnCreate(null);
		}

		internal void LayOut()
		{
			foreach (View view in views.ToArray())
				view.OnLaidOut();
		}

		/// <summary>The topmost view that takes the touch gets it.</summary>
		internal void DispatchTouchMove(float x, float y)
		{
			for (int i = views.Count - 1; i >= 0 && !views[i].TouchMoved(x, y); i--)
			{
			}
		}
	}
}
