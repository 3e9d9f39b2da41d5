/*
 * Splits exception trace text on '\n' and turns each non-empty line into a frame with method name,
 * file and line, matched first against the "(at file.cs:line)" form and otherwise against the bare
 * leading name.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

// Parses exception stacktraces, one frame per line
internal class ExceptionStackTrace
{
	static Regex exceptionSyntax1Regex = new Regex(@"(\S*).*\(at (.*\.cs):(\d+)");
	static Regex exceptionSyntax2Regex = new Regex(@"(\S*)"); // just method name

	public class ExceptionStackFrame
	{
		public ExceptionStackFrame(string line)
		{
			Match match = exceptionSyntax1Regex.Match(line);
			if (match.Success)
			{
				methodName = match.Groups[1].Value;
				lineNumber = int.Parse(match.Groups[3].Value);
				filename = match.Groups[2].Value;
			}
			else
			{
				match = exceptionSyntax2Regex.Match(line);
				if (match.Success)
				{
					methodName = match.Groups[1].Value;
					lineNumber = 0;
					filename = "";
				}
				else
				{
					methodName = " UNKNOWN ERROR FORMAT: '" + line + "'";
				}
			}
		}

		public string filename;
		public int lineNumber;
		public string methodName;
	}

	public ExceptionStackTrace(string text)
	{
		frames = new List<ExceptionStackFrame>();

		var lines = text.Split('\n');
		foreach (var line in lines)
		{
			if (line.Length > 0)
				frames.Add(new ExceptionStackFrame(line));
		}
	}

	public List<ExceptionStackFrame> frames;
}
