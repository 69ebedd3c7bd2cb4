/*
 * Logs each message with two timings in milliseconds: Global, running since the class was first
 * used, and Local, which each Log call restarts, so Local measures the time since the previous
 * log.
 */
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace Core.Utility
{
	public static class Performance
	{
		public static Stopwatch Global = Stopwatch.StartNew();
		public static Stopwatch Local = Stopwatch.StartNew();

		public static void Log(string message)
		{
			Logger.Message($"{message}: {Global.ElapsedMilliseconds} {Local.ElapsedMilliseconds}");
			Local.Restart();
		}

		public static void LogEnter(string message){
			Log ($"{message} - enter");
		}

		public static void LogExit(string message){
			Log ($"{message} - exit");
		}

		public static void LogMethodCall([CallerMemberName] string method = "")
		{
			Log(method);
		}

	}
}
