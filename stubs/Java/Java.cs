// Stand-in for the Java.* namespaces of Mono.Android, which don't run here.
using System;

namespace Java.Lang
{
	public class Object
	{
	}

	/// <summary>Over System.Threading. The app's threads end with its process, as on a phone.</summary>
	public class Thread : Object
	{
		readonly System.Threading.Thread thread;

		public Thread(Action runHandler)
		{
			thread = new System.Threading.Thread(() => runHandler()) { IsBackground = true };
		}

		public void Start()
		{
			thread.Start();
		}

		public static void Sleep(long millis)
		{
			System.Threading.Thread.Sleep((int)millis);
		}
	}
}

namespace Java.IO
{
	public class File : Lang.Object
	{
		public File(string pathname)
		{
			Path = pathname;
		}

		public string Path { get; }
	}
}

namespace Java.Net
{
	public class URL : Lang.Object
	{
	}
}
