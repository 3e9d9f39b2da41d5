using System;
using UnityEngine;

namespace Valtavan.DebugLog
{
	public static class UnityLog
	{
		public static string Header(LogTag tag)
		{
			return "f" + Time.frameCount + " " + tag + ": ";
		}

		//--------------------------------------------------

		public class AssertException : Exception
		{
			public AssertException(string message)
				: base(message)
			{
			}
		}

		public class ReleaseAssertException : Exception
		{
			public ReleaseAssertException(string message)
				: base(message)
			{
			}
		}

		//--------------------------------------------------

		public static event Action<LogEntry.Severity, string> newLogEntry;

		static UnityLog()
		{
			// Every entry LogManager takes, however it was logged, is passed on to newLogEntry.
			LogManager.logEntryReceived += delegate(LogEntry entry, UnityEngine.Object context)
			{
				if (newLogEntry != null)
					newLogEntry(entry.severity, entry.message);
			};
		}

		/// <summary>
		/// The default offset 1 skips the frame of this method, where the trace is taken, so frame 0
		/// is the caller; wrappers that add a call level must pass 2.
		/// </summary>
		public static void AddLogEntry(LogTag tag, string message, UnityEngine.Object context, LogEntry.Severity severity = LogEntry.Severity.Default, int stackOffset = 1)
		{
			var stackTrace = new System.Diagnostics.StackTrace(true);
			LogManager.Log(message, tag, severity, context, stackTrace, stackOffset);
		}

		//--------------------------------------------------

		public static void Hello(LogTag tag, int stackOffset = 1)
		{
			var stackTrace = new System.Diagnostics.StackTrace(true);
			LogManager.Log(string.Empty, tag, LogEntry.Severity.Default, null, stackTrace, stackOffset);
		}

		public static void Hello(LogTag tag, UnityEngine.Object context, int stackOffset = 1)
		{
			var stackTrace = new System.Diagnostics.StackTrace(true);
			LogManager.Log(string.Empty, tag, LogEntry.Severity.Default, GetContext(context), stackTrace, stackOffset);
		}

		//--------------------------------------------------

		public static void Log(LogTag tag, string message, int stackOffset = 1)
		{
			var stackTrace = new System.Diagnostics.StackTrace(true);
			LogManager.Log(message, tag, LogEntry.Severity.Default, null, stackTrace, stackOffset);
		}

		public static void Log(LogTag tag, string message, UnityEngine.Object context, int stackOffset = 1)
		{
			var stackTrace = new System.Diagnostics.StackTrace(true);
			LogManager.Log(message, tag, LogEntry.Severity.Default, GetContext(context), stackTrace, stackOffset);
		}

		//--------------------------------------------------

		public static void LogNotification(LogTag tag, string message, UnityEngine.Object context, int stackOffset = 1)
		{
			var stackTrace = new System.Diagnostics.StackTrace(true);
			LogManager.Log(message, tag, LogEntry.Severity.Notification, GetContext(context), stackTrace, stackOffset);
		}

		public static void LogNotification(LogTag tag, string message, int stackOffset = 1)
		{
			var stackTrace = new System.Diagnostics.StackTrace(true);
			LogManager.Log(message, tag, LogEntry.Severity.Notification, null, stackTrace, stackOffset);
		}

		//--------------------------------------------------

		public static void LogWarning(LogTag tag, string message, int stackOffset = 1)
		{
			var stackTrace = new System.Diagnostics.StackTrace(true);
			LogManager.Log(message, tag, LogEntry.Severity.Warning, null, stackTrace, stackOffset);
		}

		public static void LogWarning(LogTag tag, string message, UnityEngine.Object context, int stackOffset = 1)
		{
			var stackTrace = new System.Diagnostics.StackTrace(true);
			LogManager.Log(message, tag, LogEntry.Severity.Warning, GetContext(context), stackTrace, stackOffset);
		}

		//--------------------------------------------------

		public static void LogError(LogTag tag, string message, int stackOffset = 1)
		{
			var stackTrace = new System.Diagnostics.StackTrace(true);
			LogManager.Log(message, tag, LogEntry.Severity.Error, null, stackTrace, stackOffset);
		}

		public static void LogError(LogTag tag, string message, UnityEngine.Object context, int stackOffset = 1)
		{
			var stackTrace = new System.Diagnostics.StackTrace(true);
			LogManager.Log(message, tag, LogEntry.Severity.Error, GetContext(context), stackTrace, stackOffset);
		}

		//--------------------------------------------------

		public static void LogException(string message, string stackTraceText, int stackOffset = 2)
		{
			LogManager.LogException(message, stackTraceText);
		}

		public static void LogCompileError(string message)
		{
			LogManager.LogCompileError(message, LogEntry.Severity.Error);
		}

		//--------------------------------------------------
		// message optional here

		public static void Check(LogTag tag, bool condition, Func<string> messageFunc, UnityEngine.Object context)
		{
			if (!condition)
				LogWarning(tag, messageFunc != null ? messageFunc() : "check failed", context, 2);
		}

		public static void Check(LogTag tag, UnityEngine.Object objectThatShouldNotBeNull, UnityEngine.Object context)
		{
			if (objectThatShouldNotBeNull == null)
				LogWarning(tag, "null check failed", context, 2);
		}

		//--------------------------------------------------
		// message optional here

		public static void ReleaseAssert(LogTag tag, bool condition, Func<string> messageFunc, UnityEngine.Object obj)
		{
			if (!condition)
			{
				string msg = messageFunc != null ? messageFunc() : "release assertion failed";
				LogError(tag, msg, obj, 2);

				// Pauses the editor before throwing, so the state at failure can be inspected.
				UnityEngine.Debug.Break();
				throw new ReleaseAssertException(msg);
			}
		}

		//--------------------------------------------------
		// message optional here

		public static void Assert(LogTag tag, bool condition, Func<string> messageFunc, UnityEngine.Object context, ErrorHandling errorHandling)
		{
			if (!condition)
			{
				string msg = messageFunc != null ? messageFunc() : "assertion failed";
				// The error is logged before the behaviour is disabled and before the throw, so it
				// is recorded even if the exception is caught.
				LogError(tag, msg, context, 2);
				if (errorHandling == ErrorHandling.Disable)
				{
					// try to retrieve scripting object from context, so we can disable it
					var behaviour = context as MonoBehaviour;
					if (behaviour != null)
					{
						behaviour.enabled = false;
					}
				}

				// Throws in both modes; Leave only skips disabling the behaviour.
				throw new AssertException(msg);
			}
		}

		public static void Assert(LogTag tag, UnityEngine.Object objectThatShouldNotBeNull, UnityEngine.Object context, ErrorHandling errorHandling)
		{
			if (objectThatShouldNotBeNull == null)
			{
				string msg = "null assertion failed";
				if (errorHandling == ErrorHandling.Disable)
					msg += ", shutting down [" + GameObjectUtils.GetObjectInstanceName(context) + "]";
				LogError(tag, msg, context, 2);

				if (errorHandling == ErrorHandling.Disable)
				{
					// try to retrieve scripting object from context, so we can disable it
					var behaviour = context as MonoBehaviour;
					if (behaviour != null)
					{
						behaviour.enabled = false;
					}
				}

				throw new AssertException(msg);
			}
		}

		// convenience since many MonoBehaviours are used as their context
		static UnityEngine.Object GetContext(UnityEngine.Object context)
		{
			var mb = context as MonoBehaviour;
			// Log entries for a MonoBehaviour are keyed to its GameObject, so its name and
			// instance ID are those of the object.
			if (mb != null)
				return mb.gameObject;

			return context;
		}

		/// <summary>
		/// Returns the method name, or an empty string if the frame belongs to a compiler generated type (ie () => {} passed as Func et all).
		/// </summary>
		/// <param name="frameIndex">Stack frame to pick up</param>
		public static string methodName(int frameIndex = 2)
		{
			// Default 2 targets the caller of the method that called this one; a frame index past
			// the stack end returns null and the next line throws.
			var stackFrame = new System.Diagnostics.StackTrace(true).GetFrame(frameIndex);
			// check to see if the method is in an anonymous type
			return stackFrame.GetMethod().DeclaringType.GetCustomAttributes(typeof(System.Runtime.CompilerServices.CompilerGeneratedAttribute), false).Length > 0 ? "" :
				string.Format("{0}.{1}", stackFrame.GetMethod().DeclaringType.Name, stackFrame.GetMethod().Name);
		}

	}
}
