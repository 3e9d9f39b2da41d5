/*
 * Builds one log record from a captured System.Diagnostics.StackTrace, from exception trace text
 * parsed by ExceptionStackTrace, or from compiler output, and keeps that source so later frame
 * queries can read it. The constructor takes the first frame after the offset as method name,
 * classifies the call as loading, physics, editor or other from Unity's Application state and the
 * frame names, and stamps frame counters. TryGetStackTraceSource, TryGetStackTraceMethodName and
 * DoesStackFrameHaveSource read the parsed exception frames when present and otherwise the
 * captured trace through GetStackFrame.
 */
using System;
using System.Diagnostics;
using UnityEngine;
using Debug = UnityEngine.Debug;
using StackTrace = System.Diagnostics.StackTrace;
using System.Text.RegularExpressions;

/// <summary>
/// Captured log entry
/// </summary>
public class LogEntry
{
	public string message;
	public LogTag tag;
	public Severity severity;
	public string contextName;
	public int contextID;
	public InvocationType invocationType;
	public string invocationInfo; // which type (and method) has the logging occurred in
	public string frameInfo;
	public long frameCount;		// true frame count where this logentry took place
	public long fixedFrameCount;// fixed frame count
	public string methodName; // contains full method name

	// compiler entries
	public string compileErrorFilename;
	public int compileErrorLineNumber;

	public int stackFrameCount;

	static readonly Regex compileErrorRegex = new Regex(@"(.*\.cs)\((\d+),\d+\): *(.*)");
	public static LogEntry CreateCompileErrorEntry(string message, LogEntry.Severity severity)
	{
		var entry = new LogEntry(message, LogTag.Compiler, severity, null, null, 0);

		Match match = compileErrorRegex.Match(message);
		if (match.Success)
		{
			entry.compileErrorFilename = match.Groups[1].Value;
			entry.compileErrorLineNumber = int.Parse(match.Groups[2].Value);
			entry.message = match.Groups[3].Value;
		}
		else
		{
			entry.message = " UNKNOWN ERROR FORMAT: '" + message + "'";
		}

		return entry;
	}

	public static LogEntry CreateExceptionEntry(string message, string exceptionStackTraceText)
	{
		var entry = new LogEntry(message, LogTag.System, LogEntry.Severity.Exception, null, null, 0);
		// Exception entries carry no captured trace, so all later frame queries go to these parsed
		// frames.
		entry.exceptionStackTrace = new ExceptionStackTrace(exceptionStackTraceText);
		entry.stackFrameCount = entry.exceptionStackTrace.frames.Count;
		// A trace text without a non-empty line gives no frames and an empty method name.
		entry.methodName = entry.stackFrameCount > 0 ? entry.exceptionStackTrace.frames[0].methodName : "";
		return entry;
	}

	public enum InvocationType
	{
		Other,
		LoadingLevel,
		FixedUpdate,
		Editor
	}

	public enum Severity
	{
		Spam,
		Default,
		Notification,
		Warning,
		Error,
		Exception
	}

	/// <summary>
	/// Used for StackTrace type logs, and the message originating from Debug.*(message) calls
	/// </summary>
	public LogEntry(string message, LogTag tag, LogEntry.Severity severity, UnityEngine.Object context, StackTrace stackTrace, int stackTraceOffset)
	{
		this.tag = tag;
		this.severity = severity;

		invocationType = InvocationType.Other;

		if (stackTrace != null)
		{
			this.stackTrace = stackTrace;
			this.stackTraceOffset = stackTraceOffset;
			// Frame counts and indexes from here on are relative to the offset, so frame 0 is the
			// first frame the caller asked to keep.
			stackFrameCount = stackTrace.FrameCount - stackTraceOffset;

			// first get the method name
			StackFrame stackFrame = GetStackFrame(0);
			// A frame in a compiler-generated type, such as a lambda's closure class, gives an
			// empty name, which with an empty message ends up as "[empty]".
			string frameMethodName = stackFrame.GetMethod().DeclaringType.GetCustomAttributes(typeof(System.Runtime.CompilerServices.CompilerGeneratedAttribute), false).Length > 0 ? "" :
				string.Format("{0}.{1}", stackFrame.GetMethod().DeclaringType.Name, stackFrame.GetMethod().Name);

			methodName = frameMethodName;

			// determine the invocation type
			if (UnityEngine.Application.isLoadingLevel)
			{
				invocationType = InvocationType.LoadingLevel;
			}
			else if (UnityEngine.Application.isPlaying)
			{
				var frames = stackTrace.GetFrames();
				// Every frame is checked, not just the first, so a log call made anywhere beneath
				// a FixedUpdate or OnCollision method counts as physics-timed.
				foreach (var frame in frames)
				{
					string methodCheck = frame.GetMethod().Name;

					if (methodCheck == "FixedUpdate" || methodCheck.IndexOf("OnCollision") > -1)
					{
						invocationType = InvocationType.FixedUpdate;
					}
				}
			}
			else
			{
				invocationType = InvocationType.Editor;
			}

			invocationInfo = frameMethodName;
		}
		else
		{
			methodName = "";
		}

		if (!object.ReferenceEquals(null, context))
		{
			contextName = GameObjectUtils.GetObjectInstanceName(context);
			contextID = context.GetInstanceID();
		}

		// Force default message be the same as methodName. This allows us to easily throw away error checking on methodName
		this.message = message == "" ? methodName : message;

		if (string.IsNullOrEmpty(this.message))
			this.message = "[empty]";

		// Invocations
		if (invocationType == InvocationType.FixedUpdate)
		{
			// The physics frame number is fixed time over step, rounded to nearest: 1.02 / 0.02
			// may come out just under 51, and adding 0.5 before truncating still gives 51.
			SetFrameCount((long)(0.5f + Time.fixedTime / Time.fixedDeltaTime));
			frameInfo = frameCount + " F";
		}
		else if (invocationType == InvocationType.Other)
		{
			SetFrameCount(Time.frameCount);
			frameInfo = frameCount.ToString();
		}
		else if (invocationType == InvocationType.Editor)
		{
			SetFrameCount(Time.frameCount);
			frameInfo = "Edit";
		}
		else if (invocationType == InvocationType.LoadingLevel)
		{
			SetFrameCount(Time.frameCount);
			frameInfo = "Load";
		}
		else
		{
			frameInfo = "";
		}
	}

	/// <summary>
	/// Compares tag, severity, context and message only, so entries from different frames or call
	/// sites with the same text count as equal.
	/// </summary>
	public bool Equals(LogEntry other)
	{
		if (other == null)
			return false;

		return
			tag == other.tag &&
			severity == other.severity &&
			contextID == other.contextID &&
			message == other.message;
	}

	public override string ToString()
	{
		if (tag == LogTag.Compiler)
		{
			return string.Format("Compile error in {0}({1}): {2}", compileErrorFilename, compileErrorLineNumber, message);
		}
		else
		{
			return string.Format("{0}: {1} [{2} {3:X}]", invocationInfo, message, contextName, contextID);
		}
	}

	public string ToStringWithFullStackTrace()
	{
		string str = ToString();
		for (int i = 0; i < stackFrameCount; ++i)
		{
			str += string.Format("\r\n - {0}", TryGetStackTraceMethodName(i));

			string filename;
			int lineNumber;
			if (TryGetStackTraceSource(i, out filename, out lineNumber))
			{
				str += string.Format(" {0} {1}", filename, lineNumber);
			}
		}
		return str;
	}

	public bool TryGetStackTraceSource(int index, out string filename, out int lineNumber)
	{
		bool success = false;
		filename = null;
		lineNumber = -1;

		if (exceptionStackTrace == null)
		{
			var frame = GetStackFrame(index);
			if (frame != null)
			{
				filename = frame.GetFileName();
				lineNumber = frame.GetFileLineNumber();

				if (filename != null && filename.Length > 0)
					success = true;
			}
		}
		else
		{
			if (index < exceptionStackTrace.frames.Count)
			{
				var frame = exceptionStackTrace.frames[index];
				string dataPath = UnityEngine.Application.dataPath;
				// Drops the last seven characters of Application.dataPath, the length of
				// "/Assets", so the project-relative exception file name is joined to the project
				// folder.
				string dataSubPath = dataPath.Substring(0, dataPath.Length - 7);
				filename = string.Format("{0}/{1}", dataSubPath, frame.filename);
				lineNumber = frame.lineNumber;
				// Here success holds for any in-range index, even for a frame parsed without a
				// file name.
				success = true;
			}
		}

		if (!success)
		{
			filename = "Unknown file";
			lineNumber = 0;
		}

		return success;
	}

	public string TryGetStackTraceMethodName(int index)
	{
		string methodName = null;

		if (exceptionStackTrace == null)
		{
			var frame = GetStackFrame(index);
			if (frame != null)
			{
				var method = frame.GetMethod();
				// Returns null when the index has no frame; for captured frames the name is
				// Type:Method, with a colon rather than the dot used for methodName.
				methodName = method.DeclaringType.Name + ":" + method.Name;
			}
		}
		else
		{
			if (index < exceptionStackTrace.frames.Count)
				methodName = exceptionStackTrace.frames[index].methodName;
		}

		return methodName;
	}

	public bool DoesStackFrameHaveSource(int index)
	{
		bool hasSource = false;

		if (exceptionStackTrace == null)
		{
			var frame = GetStackFrame(index);
			if (frame != null)
			{
				if (!string.IsNullOrEmpty(frame.GetFileName()))
					hasSource = true;
			}
		}
		else
		{
			// Parsed exception frames report source for every index, in range or not.
			hasSource = true;
		}

		return hasSource;
	}

	#region private

	private ExceptionStackTrace exceptionStackTrace;

	private StackTrace stackTrace; // stackframes are zero based, where 0 is the place where a log method has been called
	private int stackTraceOffset;  // starting stackframe for this log entry 

	private StackFrame GetStackFrame(int index)
	{
		if (stackTrace == null)
			return null;
		return stackTrace.GetFrame(index + stackTraceOffset);
	}

	void SetFrameCount(long newFrameCount)
	{
		frameCount = newFrameCount;
		// Both counters are set together, so even non-physics entries record the fixed step they
		// fell in.
		fixedFrameCount = (long)(0.5f + Time.fixedTime / Time.fixedDeltaTime);
	}

	#endregion
}
