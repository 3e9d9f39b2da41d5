/*
 * Tests what each logging call records: caller, context, frame, severity and message, and how
 * exception stack text and compiler messages are parsed. Each test runs on MainThread after
 * Game.Reset, which sets frame 1, play mode and dataPath /Project/Assets, and reads the latest
 * entry with Game.Newest.
 */
using System;
using System.Linq;
using UnityEngine;
using Valtavan.DebugLog;
using Xunit;

public class LoggingTests
{
	[Fact]
	public void GameCodeLogsItsCallerContextAndFrame()
	{
		MainThread.Run(() =>
		{
			Game.Reset();
			var player = Game.Spawn("Hero");
			Time.frameCount = 7;
			player.Update();
			var entry = Game.Newest();
			Assert.Equal(LogTag.GameLogic, entry.tag);
			Assert.Equal(LogEntry.Severity.Default, entry.severity);
			Assert.Equal("moving", entry.message);
			Assert.Equal("Player.Update", entry.invocationInfo);
			Assert.Equal("Player.Update", entry.methodName);
			Assert.Equal("Hero", entry.contextName);
			// The context passed is the Player component, but the entry holds its GameObject's
			// name and instance ID.
			Assert.Equal(player.gameObject.GetInstanceID(), entry.contextID);
			Assert.Equal("7", entry.frameInfo);

			player.Greet();
			Assert.Equal("Player.Greet", Game.Newest().message);

			// A destroyed object counts as null, and the entry names the method that called Check.
			var target = new GameObject("Target");
			UnityEngine.Object.DestroyImmediate(target);
			player.Expect(target);
			Assert.Equal("null check failed", Game.Newest().message);
			Assert.Equal("Player.Expect", Game.Newest().invocationInfo);

			UnityLog.LogNotification(LogTag.System, "n");
			UnityLog.LogWarning(LogTag.System, "w");
			UnityLog.LogError(LogTag.System, "e");
			UnityLog.AddLogEntry(LogTag.System, "a", null, LogEntry.Severity.Exception);
			LogManager.LogTest("t");
			// Newest first: LogTest records Spam, and AddLogEntry records the severity it is
			// given.
			Assert.Equal(new[] { LogEntry.Severity.Spam, LogEntry.Severity.Exception, LogEntry.Severity.Error, LogEntry.Severity.Warning, LogEntry.Severity.Notification },
				LogManager.GetEntries(entry_ => true, 5).Select(entry_ => entry_.severity).ToArray());
		});
	}

	[Fact]
	public void FrameInfoTellsWhereAnEntryWasMade()
	{
		MainThread.Run(() =>
		{
			Game.Reset();
			var player = Game.Spawn("Hero");
			Time.fixedTime = 1.02f;
			player.FixedUpdate();
			// 1.02 over the stub's fixedDeltaTime of 0.02 is fixed step 51, marked F; the
			// collision entry, with fixedTime unchanged, gets the same label.
			Assert.Equal("51 F", Game.Newest().frameInfo);
			player.OnCollisionEnter();
			Assert.Equal("51 F", Game.Newest().frameInfo);

			Application.isPlaying = false;
			player.Update();
			Assert.Equal("Edit", Game.Newest().frameInfo);
			Application.isLoadingLevel = true;
			player.Update();
			// isPlaying is still false, yet a loading level gives Load rather than Edit.
			Assert.Equal("Load", Game.Newest().frameInfo);
		});
	}

	[Fact]
	public void ExceptionListsItsFramesUnderTheProjectRoot()
	{
		MainThread.Run(() =>
		{
			Game.Reset();
			UnityLog.LogException("NullReferenceException: boom", "Player:Update () (at Assets/Scripts/Player.cs:12)\nGame.Tick\n");
			var entry = Game.Newest();
			Assert.Equal(LogEntry.Severity.Exception, entry.severity);
			Assert.Equal("Player:Update", entry.methodName);
			Assert.EndsWith("NullReferenceException: boom [ 0]\r\n - Player:Update /Project/Assets/Scripts/Player.cs 12\r\n - Game.Tick /Project/ 0",
				entry.ToStringWithFullStackTrace());

			UnityLog.LogException("OutOfMemoryException", "");
			Assert.Equal("OutOfMemoryException", Game.Newest().message);
			// Empty stack text leaves the message as given and methodName empty.
			Assert.Equal("", Game.Newest().methodName);
		});
	}

	[Fact]
	public void CompilerMessageGivesFileLineAndMessage()
	{
		MainThread.Run(() =>
		{
			Game.Reset();
			UnityLog.LogCompileError("Assets/X.cs(12,5): error CS0103: The name 'speed' does not exist");
			var entry = Game.Newest();
			Assert.Equal("Assets/X.cs", entry.compileErrorFilename);
			Assert.Equal(12, entry.compileErrorLineNumber);
			// The column, 5, is dropped from the text; file and line are kept.
			Assert.Equal("Compile error in Assets/X.cs(12): error CS0103: The name 'speed' does not exist", entry.ToString());

			UnityLog.LogCompileError("error: no file here");
			// Text without the file(line,col) form is wrapped in a marker that starts with a
			// space.
			Assert.Equal(" UNKNOWN ERROR FORMAT: 'error: no file here'", Game.Newest().message);
		});
	}

	[Fact]
	public void ChecksWarnAndAssertsThrow()
	{
		MainThread.Run(() =>
		{
			Game.Reset();
			var player = Game.Spawn("Hero");
			UnityLog.Check(LogTag.GameLogic, true, () => "unseen", player);
			UnityLog.Check(LogTag.GameLogic, false, () => "low fuel", player);
			// A passing Check records nothing; the failing one records a Warning with the lambda's
			// text.
			Assert.Equal(1, LogManager.count);
			Assert.Equal(LogEntry.Severity.Warning, Game.Newest().severity);
			Assert.Equal("low fuel", Game.Newest().message);

			Assert.Throws<UnityLog.AssertException>(() => UnityLog.Assert(LogTag.GameLogic, false, () => "lost", player, Valtavan.DebugLog.ErrorHandling.Leave));
			Assert.True(player.enabled);
			Assert.Equal(LogEntry.Severity.Error, Game.Newest().severity);
			Assert.Throws<UnityLog.AssertException>(() => UnityLog.Assert(LogTag.GameLogic, null, player, Valtavan.DebugLog.ErrorHandling.Disable));
			// Both Asserts throw and log an Error; Disable also clears the context's enabled flag,
			// Leave does not.
			Assert.False(player.enabled);
			Assert.Equal("null assertion failed, shutting down [Hero]", Game.Newest().message);

			string screen = Game.Draw(() => Assert.Throws<UnityLog.ReleaseAssertException>(() => UnityLog.ReleaseAssert(LogTag.GameLogic, false, null, player)));
			Assert.Contains("Debug.Break", screen);
			// With a null message, ReleaseAssert logs a default text and calls Debug.Break, whose
			// stub line Game.Draw catches.
			Assert.Equal("release assertion failed", Game.Newest().message);
			Assert.Equal(LogEntry.Severity.Error, Game.Newest().severity);
		});
	}

	[Fact]
	public void HelpersNameFramesCallersAndObjects()
	{
		MainThread.Run(() =>
		{
			Game.Reset();
			Time.frameCount = 7;
			Assert.Equal("f7 GameLogic: ", UnityLog.Header(LogTag.GameLogic));

			var player = Game.Spawn("Hero");
			Assert.Equal("Player.Describe", player.Describe());
			// methodName names the caller of the method calling it, so Caller reports Describe;
			// called from the test's lambda it gives an empty string.
			Assert.Equal("", Player.Caller());

			var gone = new GameObject("Gone");
			UnityEngine.Object.DestroyImmediate(gone);
			Assert.Equal("[null <N/A>]", GameObjectUtils.GetObjectInstanceName(null));
			Assert.Equal("[Destroyed GameObject]", GameObjectUtils.GetObjectInstanceName(gone));
			Assert.Equal("Hero", GameObjectUtils.GetObjectInstanceName(player));
			// Instance IDs format as uppercase hexadecimal: 255 gives FF.
			Assert.Equal("FF", GameObjectUtils.FormatInstanceID(255));
		});
	}
}
