// Stand-in for Android's smaller namespaces (Mono.Android), which don't run here.
namespace Android.Runtime
{
	public static class ResourceIdManager
	{
		/// <summary>The ids that aapt gave stay as they are.</summary>
		public static void UpdateIdValues() { }
	}
}

namespace Android.Util
{
	public class DisplayMetrics : Java.Lang.Object
	{
		public int WidthPixels { get; set; }
		public int HeightPixels { get; set; }
	}
}

namespace Android.Net
{
	public class ConnectivityManager : Java.Lang.Object
	{
	}
}

namespace Android.Telecom
{
	public class TelecomManager : Java.Lang.Object
	{
	}
}

namespace Android.Widget
{
	public class TextView : Android.Views.View
	{
		public TextView(Android.Content.Context context) : base(context) { }
	}
}
