// Stand-in for Android's Android.OS (Mono.Android), which doesn't run here.
namespace Android.OS
{
	public class Bundle : Java.Lang.Object
	{
	}

	public class Vibrator : Java.Lang.Object
	{
	}

	public static class Environment
	{
		public static Java.IO.File DataDirectory { get; } = new Java.IO.File("/data");
	}

	public static class Process
	{
		public static int MyPid()
		{
			return System.Environment.ProcessId;
		}

		public static void KillProcess(int pid)
		{
			// The stub exits with code 0 for its own process, where Android kills the process
			// outright.
			if (pid == MyPid())
				System.Environment.Exit(0);
			System.Diagnostics.Process.GetProcessById(pid).Kill();
		}
	}
}
