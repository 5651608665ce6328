// Stand-in for Android's Android.Content, Android.Content.Res and Android.Content.PM (Mono.Android),
// which don't run here.
using System;
using System.IO;
using Android.Util;
using Stubs;

namespace Android.Content
{
	public class Context : Java.Lang.Object
	{
		public const string SensorService = "sensor";

		public Res.Resources Resources { get; } = new Res.Resources();
		public Res.AssetManager Assets { get; } = new Res.AssetManager();
	}
}

namespace Android.Content.Res
{
	public class Resources : Java.Lang.Object
	{
		public DisplayMetrics DisplayMetrics { get; } = new DisplayMetrics { WidthPixels = Phone.DisplayWidth, HeightPixels = Phone.DisplayHeight };
	}

	/// <summary>Reads the files that the APK carries under Assets, here the output's Assets folder.</summary>
	public class AssetManager : Java.Lang.Object
	{
		public Stream Open(string fileName)
		{
			return File.OpenRead(Path.Combine(AppContext.BaseDirectory, "Assets", fileName));
		}
	}
}

namespace Android.Content.PM
{
	public enum ScreenOrientation { Portrait = 1 }

	[Flags]
	public enum ConfigChanges { Keyboard = 0x10, KeyboardHidden = 0x20, Orientation = 0x80, ScreenSize = 0x400 }
}
