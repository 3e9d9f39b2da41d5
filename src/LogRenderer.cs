/*
 * Draws a LogReceiver's entries inside drawRect with Unity's immediate-mode GUI and reports which
 * entry, stack frame or context cell was clicked. RenderLogRange walks forward from a starting
 * index. It shows each unselected entry as its first line only, and the selected entry
 * word-wrapped in full, optionally followed by one row per stack frame. Each row has columns for
 * frame info, message, context and invocation info; a hidden column has zero width. Rows are
 * fontSize + 2 pixels high, so both the drawRect setter and SetFont recompute lineCount. One
 * GUIStyle is changed and reused for every drawing call.
 */
using System;
using UnityEngine;

public class LogRenderer
{
	/// <summary>
	/// These colours are drawn behind selected or highlighted rows by tinting GUI.color over a
	/// white texture.
	/// </summary>
	private static readonly Color backgroundColorSelected = new Color(35f / 255f, 76f / 255f, 37f / 255f, 1f);
	private static readonly Color backgroundColorHighlighted = new Color(30f / 255f, 26f / 255f, 114f / 255f, 1f);

	public delegate string LogEntryToString(LogEntry logEntry, bool isHighlighted);

	private GUIStyle style;
	private LogType type;
	private LogEntryToString entryToString;
	private Rect drawRectValue;

	/// <summary>
	/// Holds how many rows fit in drawRect; the two fill-rect render methods draw this many rows.
	/// </summary>
	public int lineCount;

	public string headline
	{
		get { return headlineValue; }
		set { headlineValue = value; }
	}

	public bool showInvocationInfo = true;
	public bool showFrameCount = true;
	public bool showContextInfo = true;
	public bool showCompileErrorFileInfo = true;

	public enum LogType
	{
		Text,
		Selectable
	}
	private Texture2D whiteTexture = null;
	public int fontSize = 12;
	private int fontOffsetX = 0;
	private int fontOffsetY = 0;
	private FontStyle fontStyleNormal = FontStyle.Normal;
	private FontStyle fontStyleSelected = FontStyle.Bold;
	private Font font = null;

	/// <summary>
	/// Holds the selected entry's computed message line count, plus its stack frame count when the
	/// trace is expanded, and is reset by each RenderLogRange call.
	/// </summary>
	public int extraLinesRendered = 0;
	/// <summary>
	/// These widths are recomputed by each RenderLogRange call that has entries, and RenderLogEntry
	/// reads them.
	/// </summary>
	private float fullWidth;
	private float frameInfoWidth;
	private float invocationInfoWidth;
	private float contextInfoWidth;
	private float textWidth;
	private string headlineValue;

	/// <summary>
	/// showCompileErrorLineNumber sets showCompileErrorFileInfo, which puts the file and line
	/// before compiler entries.
	/// </summary>
	public LogRenderer(string headline, LogType type = LogType.Text, bool showInvocationInfo = true, bool showFrameCount = true,
	                   bool showCompileErrorLineNumber = true, bool showContextInfo = true)
	{
		style = new GUIStyle();
		style.wordWrap = false;
		style.clipping = TextClipping.Clip;
		this.headline = headline;
		this.type = type;
		this.showFrameCount = showFrameCount;
		this.showInvocationInfo = showInvocationInfo;
		this.showCompileErrorFileInfo = showCompileErrorLineNumber;
		this.showContextInfo = showContextInfo;
		this.entryToString = delegate(LogEntry entry, bool isHighlighted)
		{
			if (isHighlighted)
				return ("hej" + "\n") + ("hej" + "\n") + "hej";
			else
				return entry.ToString();
		};
	}

	public Rect drawRect
	{
		get
		{
			return drawRectValue;
		}
		set
		{
			drawRectValue = value;
			// Setting the rect recomputes lineCount; assigning fontSize directly does not.
			UpdateLineCount();
		}
	}

	public void SetEntryToStringFunction(LogEntryToString newEntryToString)
	{
		entryToString = newEntryToString;
	}

	/// <summary>
	/// Draws untinted, with no background box, and discards the clicked-frame and context outputs.
	/// </summary>
	public int RenderLogFillDrawRectSimple(LogReceiver logReceiver, int firstIndex, int highlightIndex = -1, bool expandStackTrace = false)
	{
		int selectedFrameIndex;
		bool clickedContext;
		return RenderLogRange(logReceiver, firstIndex, lineCount, Color.white, out selectedFrameIndex, out clickedContext, highlightIndex, expandStackTrace);
	}

	public int RenderLogFillDrawRect(LogReceiver logReceiver, int firstIndex, Color tint, out int selectedFrameIndex, out bool clickedContext, 
	                                 int highlightIndex = -1, bool expandStackTrace = false, long currentFixedFrame = int.MaxValue, bool beVerbose = false)
	{
		return RenderLogRange(logReceiver, firstIndex, lineCount, tint, out selectedFrameIndex, out clickedContext, highlightIndex, expandStackTrace, currentFixedFrame, beVerbose, true);
	}

	void UpdateLineCount()
	{
		// Example: a height of 200 with fontSize 12 gives (200 - 4) / 14 = 14 rows; the 4 matches
		// the starting yOffset in RenderLogRange.
		lineCount = ((int)drawRectValue.height - 4) / (fontSize + 2);
	}

	/// <summary>
	/// Returns the index of the last entry whose row or stack line was clicked in this call, or -1.
	/// selectedFrameIndex is -1 for a click on the entry row, the frame number for a click on a
	/// stack line, and 0 if nothing was clicked. The lineCount parameter shadows the field.
	/// </summary>
	public int RenderLogRange(LogReceiver logReceiver, int lineOffset, int lineCount, Color tintColor, out int selectedFrameIndex, out bool clickedContext,
	                          int selectedIndex = -1, bool expandStackTrace = false, long currentFixedFrame = int.MaxValue, bool beVerbose = false, bool drawBackgroundBox = false)
	{
		int output = -1;
		clickedContext = false;
		selectedFrameIndex = 0;

		// extra lines rendered
		extraLinesRendered = 0;

		Color prevColor;
		if (drawBackgroundBox)
		{
			// The 1x1 white texture is created on first use and shared with RenderLogEntry; its
			// colour comes from GUI.color.
			if (whiteTexture == null)
			{
				whiteTexture = new Texture2D(1, 1);
				whiteTexture.SetPixel(0, 0, Color.white);
				whiteTexture.Apply();
			}
			prevColor = GUI.color;
			// Only 2% of the tint is blended into the dark gray, so the box stays close to black.
			GUI.color = GetTintColorDrawTexture(tintColor);
			GUI.DrawTexture(drawRectValue, whiteTexture, ScaleMode.StretchToFill);
			GUI.color = prevColor;
		}

		// draw console thingy
		int yOffset = 4;
		// A headline pushes the rows down by fontSize pixels.
		if (headline != "")
		{
            style.normal.textColor = Color.white;
            style.fontStyle = FontStyle.Bold;
			GUI.Box(drawRect, headline, style);
			yOffset += fontSize;
		}
		style.fontStyle = fontStyleNormal;

		if (logReceiver.count > 0)
		{
			// render log messages
			LogEntry selectedEntry = null;
			int stackFrameCount = 0;
			int contextID = 0;

			// Sanitize 'selected index': The caller might send a bogus number. In that case we simply deselect the selection.
			if (selectedIndex >= logReceiver.count)
				selectedIndex = -1;

			if (selectedIndex != -1)
			{
				selectedEntry = logReceiver[selectedIndex];
				contextID = selectedEntry.contextID;
				extraLinesRendered += this.computeLineCount(selectedEntry.message);
				if (expandStackTrace)
				{
					stackFrameCount = selectedEntry.stackFrameCount;
					extraLinesRendered += stackFrameCount;
				}
			}

			fullWidth = drawRect.width - 10;

			if (showFrameCount)
			{
				frameInfoWidth = 80;
			}
			else
			{
				frameInfoWidth = 0;
			}
			if (showInvocationInfo)
			{
				invocationInfoWidth = 320;
			}
			else
			{
				invocationInfoWidth = 0;
			}
			if (showContextInfo)
			{
				contextInfoWidth = 360;
			}
			else
			{
				contextInfoWidth = 0;
			}

			// Example: a drawRect 1000 wide with all columns shown gives fullWidth 990 and
			// textWidth 990 - 320 - 360 - 80 - 10 = 220.
			textWidth = fullWidth - invocationInfoWidth - contextInfoWidth - frameInfoWidth - 10;
			int lastIndex = lineOffset + lineCount - 1;

			lineOffset = Mathf.Clamp(lineOffset, 0, logReceiver.count - 1);
			lineOffset = Mathf.Min(lineOffset, lastIndex);

			// Example: with lineOffset 95, lineCount 14 and 100 entries, lastIndex starts at 108
			// and is clamped to 99, and lineOffset stays 95, so five entries are drawn.
			lastIndex = Mathf.Clamp(lastIndex, lineOffset, logReceiver.count - 1);

			int line = 0;
			bool isSelected = false;
			bool isFuture = true;
			// n advances once per entry and line once per drawn row, so a selected entry that
			// spans several rows uses up more of the row budget.
			for (int n = lineOffset; line < lineCount && n <= lastIndex; )
			{
				isSelected = false;
				isFuture = false;

				LogEntry entr;

				if (n < 0 || n > logReceiver.count)
					entr = new LogEntry("LogRenderer internal error: n = " + n, LogTag.System, LogEntry.Severity.Error, null, null, 0);
				else
					entr = logReceiver[n];

				if (n == selectedIndex)
					isSelected = true;

				string logEntr = entr.message;
				int num_repeats = logReceiver.GetNumberOfRepeats(n);
                if (num_repeats > 0)
                {
                    logEntr = logEntr + " (x" + (num_repeats + 1) + ")";
                }

				// If preferences say so, slap the file and line number in front of compile errors
				if (showCompileErrorFileInfo == true && entr.tag == LogTag.Compiler)
				{
					logEntr = String.Format("{0}({1}): {2}", entr.compileErrorFilename, entr.compileErrorLineNumber, logEntr);
				}

				// Prepare font style and color
				FontStyle fontStyle = fontStyleNormal;
				// Entries from a fixed frame later than currentFixedFrame are drawn faded to 0.4
				// alpha.
				if (entr.fixedFrameCount > currentFixedFrame)
					isFuture = true;
				// Rows that share the selected entry's non-zero contextID are highlighted; with no
				// selection contextID stays 0 and no row is highlighted.
				bool isHighlighted = contextID != 0 && entr.contextID == contextID;

				Color col = SelectColor(isSelected, isHighlighted, entr);
				bool wasClicked = false;

				if (!isSelected)
				{
					// Just draw the first line of the log entry - we don't know the other lines so can't draw those
					int pos = logEntr.IndexOf('\n');
					string logEntrShort = logEntr;
					// The check is pos > 0, so a message that starts with a newline is kept whole.
					if (pos > 0)
						logEntrShort = logEntr.Substring(0, pos);

					if (RenderLogEntry(yOffset, line, 1, isSelected, isHighlighted, n, col, fontStyle, logEntrShort, entr.invocationInfo, entr.frameInfo, entr.contextName, entr.contextID, out wasClicked, isFuture))
					{
						output = n;
						selectedFrameIndex = -1;
						// The OR means clickedContext reports whether any context cell was clicked
						// across all rows.
						clickedContext |= wasClicked;
					}
					line++;
				}
				else
				{
					fontStyle = fontStyleSelected;
					style.wordWrap = true;

					// The row count comes from the raw message, without the repeat suffix or file
					// prefix that logEntr may carry.
					int lineCountMessageBody = computeLineCount(entr.message);
					if (RenderLogEntry(yOffset, line, lineCountMessageBody, isSelected, isHighlighted, n, col, fontStyle, logEntr, entr.invocationInfo, entr.frameInfo, entr.contextName, entr.contextID, out wasClicked, isFuture))
					{
						output = n;
						selectedFrameIndex = -1;
						clickedContext |= wasClicked;
					}
					line += lineCountMessageBody;
					// Word wrap is turned off again so that later rows are clipped to one line.
					style.wordWrap = false;

					// render stack frame?
					if (expandStackTrace)
					{

						fontStyle = fontStyleNormal;
						// Stack rows also stop at lineCount, so a long trace is cut off at the
						// bottom of the rect.
						for (int i = 0; i < stackFrameCount && line < lineCount; i++)
						{
							string ss;
							if (beVerbose)
							{
								string stackFrameFile = "";
								int stackFrameLineNumber = -1;
								entr.TryGetStackTraceSource(i, out stackFrameFile, out stackFrameLineNumber);
								ss = String.Format("{0} ({1} {2})", entr.TryGetStackTraceMethodName(i), stackFrameFile, stackFrameLineNumber.ToString());
							}
							else
							{
								ss = entr.TryGetStackTraceMethodName(i);
							}
							// Frames that have source are drawn brighter; multiplying a Color by a
							// float also scales its alpha.
							col = entr.DoesStackFrameHaveSource(i) ? Color.white * 0.8f : Color.white * 0.65f;
							if (RenderStackTraceLine(yOffset, line, isSelected, n, col, fontStyle, ss))
							{
								output = n;
								selectedFrameIndex = i;
							}
							line++;
						}
					}
				}
				n++;
			}
		}

		return output;
	}

	public static Color GetTintColorDrawTexture(Color tintColor)
	{
		// Example: a pure red tint gives (0.118, 0.098, 0.098).
		return Color.Lerp(new Color(0.1f, 0.1f, 0.1f), tintColor, 0.02f);
	}

	public static Color GetTintColorTextField(Color tintColor)
	{
		// Example: a pure red tint gives (0.65, 0.35, 0.35).
		return Color.Lerp(new Color(0.5f, 0.5f, 0.5f), tintColor, 0.3f);
	}

	public void SetFont(Font newFont, bool useBold)
	{
		// A null font falls back to the skin's label font at size 12 with no offsets.
		if (newFont == null)
		{
			this.font = GUI.skin.label.font;
			this.fontSize = 12;
			this.fontOffsetX = 0;
			this.fontOffsetY = 0;
		}
		else
		{
			this.font = newFont;
			// Example: a font of size 24 gives fontSize 13, which makes rows 15 pixels high.
			this.fontSize = (newFont.fontSize / 2) + 1;
			this.fontOffsetX = -1;
			// These offsets move only the highlight background, not the labels.
			this.fontOffsetY = -2;
		}
		fontStyleNormal = FontStyle.Normal;
		fontStyleSelected = useBold ? FontStyle.Bold : FontStyle.Normal;
		// Rows take the new font's height, so the row capacity of drawRect changes with it.
		UpdateLineCount();
	}

	private bool RenderLogEntry(int yOffset, int line, int lineCount, bool isSelected, bool isHighlighted, int n, Color color, FontStyle fontStyle, string lineText, string methodInfoText, string frameInfoText, string contextName, int contextID, 
	                            out bool clickedContext, bool isFuture = false)
	{
		bool clicked = false;
		clickedContext = false;

		// The shared style keeps whatever font, font style and colour the last row set.
		style.fontStyle = fontStyle;
		style.font = this.font;
		if (isHighlighted)
		{
			style.normal.textColor = Color.white * 0.2f;			
		}
		else
		{
			style.normal.textColor = Color.black;
		}
		string contextNameAndInstanceID = String.Empty; 
		if (showContextInfo)
		{
			if (contextName != null)
                contextNameAndInstanceID = String.Format("{0} ({1})", contextName, GameObjectUtils.FormatInstanceID(contextID));
		}

		// draw background for selected effect
		if (isSelected || isHighlighted)
		{
			Color prevColor = GUI.color;
			if (isSelected)
			{
				GUI.color = backgroundColorSelected;
			}
			else if (isHighlighted)
			{
				GUI.color = backgroundColorHighlighted;
			}

			if (whiteTexture == null)
			{
				whiteTexture = new Texture2D(1, 1);
				whiteTexture.SetPixel(0, 0, Color.white);
				whiteTexture.Apply();
			}
			Rect bgRect = new Rect(drawRect.x + 10 + fontOffsetX, drawRect.y + line * (fontSize + 2) + yOffset + 1  + fontOffsetY, fullWidth, (fontSize + 2) * lineCount);
			GUI.DrawTexture(bgRect, whiteTexture, ScaleMode.StretchToFill);

			GUI.color = prevColor;
		}

		// This first pass draws each column in dark text, shifted one pixel right and down; the
		// second pass below draws it again in the row colour, which gives a drop shadow.
		GUI.Label(new Rect(drawRect.x + 10 + 1 + frameInfoWidth, drawRect.y + line * (fontSize + 2) + yOffset + 1, textWidth, (fontSize + 2)), lineText, style);

		if (showInvocationInfo)
			GUI.Label(new Rect(drawRect.x + 10 + 1 + fullWidth - invocationInfoWidth, drawRect.y + line * (fontSize + 2) + yOffset + 1, invocationInfoWidth, (fontSize + 2)), methodInfoText, style);
		if (showContextInfo)
			GUI.Label(new Rect(drawRect.x + 10 + 1 + fullWidth - invocationInfoWidth - contextInfoWidth, drawRect.y + line * (fontSize + 2) + yOffset + 1, contextInfoWidth, (fontSize + 2)), contextNameAndInstanceID, style);
		if (showFrameCount)
			GUI.Label(new Rect(drawRect.x + 10 + 1, drawRect.y + line * (fontSize + 2) + yOffset + 1, frameInfoWidth, (fontSize + 2)), frameInfoText, style);


		if (isFuture)
			style.normal.textColor = new Color(color.r, color.g, color.b, 0.4f);
		else
			style.normal.textColor = color;
		
		Rect rect_LogText = new Rect(drawRect.x + 10 + frameInfoWidth, drawRect.y + line * (fontSize + 2) + yOffset, textWidth, (fontSize + 2) * lineCount);
		if (RenderLine(lineText, rect_LogText, style, isSelected))
			clicked = true;

		// For future entries the side columns use a fixed faded light gray instead of the row
		// colour.
		if (showInvocationInfo || showContextInfo || showFrameCount)
		{
			if (isFuture)
				style.normal.textColor = new Color(0.8f, 0.8f, 0.8f, 0.4f);
			else
				style.normal.textColor = color;

			if (showInvocationInfo)
			{
				Rect rect_LogText2 = new Rect(drawRect.x + 10 + fullWidth - invocationInfoWidth, drawRect.y + line * (fontSize + 2) + yOffset, invocationInfoWidth, (fontSize + 2));
				if (RenderLine(methodInfoText, rect_LogText2, style, isSelected))
					clicked = true;
			}

			if (showContextInfo)
			{
				Rect rect_LogText3 = new Rect(drawRect.x + 10 + fullWidth - invocationInfoWidth - contextInfoWidth, drawRect.y + line * (fontSize + 2) + yOffset, contextInfoWidth, (fontSize + 2));
				// Only the context cell sets clickedContext; a click on any other RenderLine cell
				// counts as a row click.
				if (RenderLine(contextNameAndInstanceID, rect_LogText3, style, isSelected))
				{
					clicked = true;
					clickedContext = true;
				}
			}
			if (showFrameCount)
			{
				Rect rect_LogText4 = new Rect(drawRect.x + 10, drawRect.y + line * (fontSize + 2) + yOffset, frameInfoWidth, (fontSize + 2));
				// The frame column uses a plain label, so clicking it is not reported.
				GUI.Label(rect_LogText4, frameInfoText, style);
			}
		}
		return clicked;
	}

	private bool RenderLine(string lineText, Rect rect, GUIStyle style, bool isSelected = false)
	{
		bool clicked = false;
		GUI.Label(rect, lineText, style);
		// Clicks are reported only by Selectable renderers, and only for a MouseDown event inside
		// the rect.
		if (type == LogType.Selectable)
		{
			if (rect.Contains(Event.current.mousePosition) && Event.current.type == EventType.MouseDown)
			{
				clicked = true;
			}
		}
		return clicked;
	}

    /// <summary>
    /// Stack lines start 10 pixels further right than entry text and use the same two-pass shadow
    /// drawing.
    /// </summary>
    private bool RenderStackTraceLine(int yOffset, int line, bool isHighlighted, int n, Color color, FontStyle fontStyle, string lineText)
    {
        bool clicked = false;

        style.fontStyle = fontStyle;
        style.normal.textColor = Color.black;
        GUI.Label(new Rect(drawRect.x + frameInfoWidth + 20 + 1, drawRect.y + line * (fontSize + 2) + yOffset + 1, drawRect.width - 10, (fontSize + 2)), lineText, style);
        style.normal.textColor = color;
        Rect rect = new Rect(drawRect.x + frameInfoWidth + 20, drawRect.y + line * (fontSize + 2) + yOffset, drawRect.width - 10, (fontSize + 2));
        if (RenderLine(lineText, rect, style, false))
            clicked = true;
        return clicked;
    }

	private static Color SelectColor(bool isSelected, bool isHighlighted, LogEntry entry)
	{
	    Color col;
	    
	    switch (entry.severity)
	    {
	        case LogEntry.Severity.Exception:
	            col = new Color(1.0f, 0.4f, 0.8f);
				break;
			case LogEntry.Severity.Error:
	            col = new Color(1.0f, 0.4f, 0.2f);
				break;
			case LogEntry.Severity.Warning:
	            col = Color.yellow;
				break;
			case LogEntry.Severity.Notification:
	            col = Color.green;
				break;
			case LogEntry.Severity.Default:
	            col = Color.white * 0.9f;
				break;
			case LogEntry.Severity.Spam:
	            col = new Color(0.62f, 0.62f, 0.77f); // blue-gray
				break;
			// Any severity not listed above is drawn gray.
			default:
	            col = Color.gray;
                break;
	    }

		// Example: a selected Warning row turns yellow (1,1,0,1) into (1.3,1.3,0.3,1.3), because
		// the sum is not clamped here.
		if (isSelected)
			col += (Color.white * 0.3f);
		else if (isHighlighted)
			col += (Color.white * 0.4f);

		return col;
	}

	private int computeLineCount(string message)
	{
		// The height that CalcHeight gives at textWidth is divided by fontSize + 1 and rounded;
		// for example, a height of 39 with fontSize 12 gives 3.
		return Mathf.RoundToInt(style.CalcHeight(new GUIContent(message), this.textWidth) / (fontSize + 1));
	}
}
