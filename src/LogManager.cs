/*
 * Keeps one shared ring buffer of log entries, capped at MaxEntries, and notifies listeners when
 * entries arrive or when the buffer is filtered. Each static writer first checks that it runs on
 * the thread that constructed the manager and drops the call otherwise. It then checks that the
 * singleton instance exists. AddNewEntry appends the entry and raises logEntryReceived. An
 * exception in that step is caught, and its message is stored for GetInternalError. Filter raises
 * updated afterwards so that views holding copies can rebuild them.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;
using System.Diagnostics;
using Debug = UnityEngine.Debug;

public class LogManager : LogSingleton<LogManager>
{
	public const int MaxEntries = 50000;
	private CircularBuffer<LogEntry> entries;
	public static event Action<LogEntry, UnityEngine.Object> logEntryReceived;
	private static string internalError = string.Empty;
	/// <summary>
	/// This field is static, so a second construction replaces the thread that IsMainThread
	/// compares against.
	/// </summary>
	private static System.Threading.Thread unityThread;

	public static event Action updated;

	public LogManager()
	{
		// The constructing thread is captured so that IsMainThread can later recognise it.
		unityThread = Thread.CurrentThread;
		entries = new CircularBuffer<LogEntry>(LogManager.MaxEntries);
	}

	public static void Log(string message, LogTag tag, LogEntry.Severity severity, UnityEngine.Object context, StackTrace stackTrace, int stackTraceOffset)
	{
		// Calls from other threads are dropped, not queued, so those messages are lost.
		if (!IsMainThread()) return;
		if (instance != null)
		{
			LogEntry entry = new LogEntry(message, tag, severity, context, stackTrace, stackTraceOffset);
			AddNewEntry(entry, context);
		}
	}

	public static void LogException(string message, string exceptionStackTraceText)
	{
		if (!IsMainThread()) return;
		if (instance != null)
		{
			AddNewEntry(LogEntry.CreateExceptionEntry(message, exceptionStackTraceText), null);
		}
	}
	
	public static void LogCompileError(string message, LogEntry.Severity severity)
	{
		if (!IsMainThread()) return;
		if (instance != null)
		{
			AddNewEntry(LogEntry.CreateCompileErrorEntry(message, severity), null);
		}
	}


	public static void ClearAllButCompilerMessages()
	{
		Filter(delegate(LogEntry entry) { return entry.tag == LogTag.Compiler; });
	}

	public static void Filter(Predicate<LogEntry> filter)
	{
		if (!IsMainThread()) return;
		if (instance != null)
		{
			instance.entries.Filter(filter);

			if (updated != null)
				updated();
		}
	}
	
	public static void LogTest(string message)
	{
		Log(message, LogTag.System, LogEntry.Severity.Spam, null, null, 0);
	}

	public static List<LogEntry> GetEntries(Predicate<LogEntry> predicate, int count)
	{
		if (instance != null)
			return instance.entries.FindAllLIFO(predicate, count);
		else
			return new List<LogEntry>();
	}

	public static int count { get { return instance.entries.count; } }

	public static void Clear()
	{
		if (instance != null)
			instance.entries.Clear();
	}

	public static void Resize(int newCapacity)
	{
		if (instance != null)
			instance.entries.Resize(newCapacity);
	}

	static bool IsMainThread()
	{
		// Compares by reference against the thread captured in the constructor.
		return unityThread == System.Threading.Thread.CurrentThread;
	}
	
	static void AddNewEntry(LogEntry newEntry, UnityEngine.Object context)
	{
		try
		{
			instance.entries.AddAndOverwrite(newEntry);

			// Listeners are invoked in order, and an exception in one skips the rest; that
			// exception is caught below, like a buffer failure.
			if (logEntryReceived != null)
				logEntryReceived(newEntry, context);
		}
		catch (Exception e)
		{
			string message = e.Message;
			// Messages accumulate one per line, and a null message is recorded as "<null>".
			internalError += (message != null ? message : "<null>") + "\n";
		}
	}

	public static string GetInternalError()
	{
		// The text is read and then reset, so each recorded error is returned by only one call.
		string internalError_ = internalError;
		internalError = string.Empty;
		return internalError_;
	}
}
