/*
 * Static logging entry points that receive the caller's member, file and line through
 * compiler-filled attributes. The exception overload of Debug broadcasts the exception through
 * MessagingCenter as an ErrorTrace message, then hands its text to the string overload.
 */
using System;
using System.Runtime.CompilerServices;
using Core.Utility.Messages;
using Xamarin.Forms;

namespace Core.Utility
{
	public static class Logger
	{
		public static Action<string, object[]> LogImplementation { get; set; }

		public static void Message(string format, params object[] args)
		{
		}

		public static void Debug(Exception e, [CallerMemberName]string caller = null, [CallerFilePath]string file = null, [CallerLineNumber]int line = 0)
		{
			// Delivered to subscribers registered for sender type Object and message name
			// "message".
			MessagingCenter.Send<Object, Message>(
				"Logger", "message", new Message() { Type = MessageType.ErrorTrace, Attachment = e });
			// Reading e.Message here means e must not be null.
			Debug(e.Message, caller, file, line);
		}

		public static void Debug(string message = "", [CallerMemberName]string caller = null, [CallerFilePath]string file = null, [CallerLineNumber]int line = 0)
		{
		}

		public static void TraceEnter([CallerMemberName]string caller = null, [CallerFilePath]string file = null, [CallerLineNumber]int line = 0)
		{
		}

		public static void TraceExit([CallerMemberName]string caller = null, [CallerFilePath]string file = null, [CallerLineNumber]int line = 0)
		{
		}
	}
}
