/*
 * Tests how LogManager keeps its history and how a LogReceiver views it. Each test runs its body
 * through MainThread.Run and starts with Game.Reset, so entries, size, pending internal error and
 * engine state from earlier tests don't carry over. Messages reads newest first, while a
 * receiver's indexer counts from its oldest kept row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Valtavan.DebugLog;
using Xunit;

public class HistoryTests
{
	static string[] Messages(int count)
	{
		return LogManager.GetEntries(entry => true, count).Select(entry => entry.message).ToArray();
	}

	[Fact]
	public void HistoryGivesNewestFirstAndOverwritesItsOldest()
	{
		MainThread.Run(() =>
		{
			Game.Reset();
			LogManager.LogTest("m1");
			LogManager.LogTest("m2");
			LogManager.LogTest("m3");
			Assert.Equal(3, LogManager.count);
			// Asking for two of three entries gives the newest two, newest first.
			Assert.Equal(new[] { "m3", "m2" }, Messages(2));

			LogManager.Resize(2);
			LogManager.LogTest("m4");
			// After shrinking to two and logging m4, only m4 and m2 are held, and asking for ten
			// returns just those two.
			Assert.Equal(new[] { "m4", "m2" }, Messages(10));

			LogManager.Clear();
			Assert.Equal(0, LogManager.count);
		});
	}

	[Fact]
	public void FilterRefreshesEveryReceiver()
	{
		MainThread.Run(() =>
		{
			Game.Reset();
			var receiver = new LogReceiver(10, entry => true);
			LogManager.LogTest("a");
			UnityLog.LogCompileError("Assets/X.cs(1,1): error CS1002: ; expected");
			LogManager.LogTest("b");

			// Filter drops "a" from history, and the receiver, made before any entry was logged,
			// follows at once with two rows.
			LogManager.Filter(entry => entry.message != "a");
			Assert.Equal(2, LogManager.count);
			Assert.Equal(2, receiver.count);

			LogManager.ClearAllButCompilerMessages();
			// The compile error, tagged Compiler, is the only row left.
			Assert.Equal(1, receiver.count);
			Assert.Equal(LogTag.Compiler, receiver[0].tag);
			receiver.OnDestroy();
		});
	}

	[Fact]
	public void CallsFromAnotherThreadAreDropped()
	{
		MainThread.Run(() =>
		{
			Game.Reset();
			LogManager.LogTest("kept");
		});

		// These calls run on the test runner's thread, not MainThread, so none adds an entry, and
		// the Filter that rejects everything leaves "kept" in place.
		LogManager.LogTest("dropped");
		UnityLog.LogError(LogTag.System, "dropped");
		UnityLog.LogCompileError("Assets/X.cs(1,1): error CS1002: dropped");
		LogManager.Filter(entry => false);

		MainThread.Run(() => Assert.Equal(new[] { "kept" }, Messages(10)));
	}

	[Fact]
	public void ListenersHearOfNewEntries()
	{
		MainThread.Run(() =>
		{
			Game.Reset();
			var player = Game.Spawn("Hero");
			var heard = new List<string>();
			Action<LogEntry, UnityEngine.Object> listener = (entry, context) => heard.Add(entry.message + " from " + context.name);
			Action<LogEntry.Severity, string> subscriber = (severity, message) => heard.Add(severity + ": " + message);
			LogManager.logEntryReceived += listener;
			UnityLog.newLogEntry += subscriber;
			UnityLog.LogError(LogTag.GameLogic, "out of ammo", player);
			LogManager.logEntryReceived -= listener;
			UnityLog.newLogEntry -= subscriber;
			Assert.Contains("out of ammo from Hero", heard);
			Assert.Contains("Error: out of ammo", heard);

			// What a failing listener threw is handed over once; the entry is still kept.
			Action<LogEntry, UnityEngine.Object> failing = (entry, context) => { throw new InvalidOperationException("listener failed"); };
			LogManager.logEntryReceived += failing;
			LogManager.LogTest("t");
			LogManager.logEntryReceived -= failing;
			Assert.Equal("listener failed\n", LogManager.GetInternalError());
			Assert.Equal("", LogManager.GetInternalError());
			Assert.Equal("t", Game.Newest().message);
		});
	}

	[Fact]
	public void ReceiverCollapsesRepeatsAndKeepsTheNewest()
	{
		MainThread.Run(() =>
		{
			Game.Reset();
			var player = Game.Spawn("Hero");
			var receiver = new LogReceiver(2, entry => entry.tag == LogTag.GameLogic);
			int updates = 0;
			receiver.updated += (entry, context) => updates++;
			player.Update();
			player.Update();
			LogManager.LogTest("not game logic");
			// The two "moving" entries collapse into one row with one repeat, the LogTest entry
			// fails the GameLogic filter, and updated fires for each accepted entry, repeat
			// included.
			Assert.Equal(1, receiver.count);
			Assert.Equal(1, receiver.GetNumberOfRepeats(0));
			Assert.Equal(2, updates);

			receiver.collapseEqualEntries = false;
			// Turning collapsing off splits the row at once, without firing updated.
			Assert.Equal(2, receiver.count);
			player.FixedUpdate();
			// With room for two rows, "falling" pushes out the older "moving".
			Assert.Equal("moving", receiver[0].message);
			Assert.Equal("falling", receiver[1].message);

			receiver.isPaused = true;
			player.OnCollisionEnter();
			receiver.isPaused = false;
			receiver.OnDestroy();
			player.OnCollisionEnter();
			Assert.Equal("falling", receiver[1].message);
			// Neither the entry logged while paused nor the one after OnDestroy reached the
			// receiver: its last row and the update count are unchanged.
			Assert.Equal(3, updates);
		});
	}

	[Fact]
	public void ReceiverRebuildsFromHistory()
	{
		MainThread.Run(() =>
		{
			Game.Reset();
			LogManager.LogTest("a");
			LogManager.LogTest("b");
			LogManager.LogTest("c");
			var receiver = new LogReceiver(5, entry => entry.message != "b");
			// A receiver made after entries exist fills itself from history through its filter,
			// leaving out "b".
			Assert.Equal(2, receiver.count);
			var invalidated = new List<string>();
			receiver.indexInvalidated += (oldCount, newCount) => invalidated.Add(oldCount + ">" + newCount);

			receiver.SetFilter(entry => true);
			Assert.Equal(3, receiver.count);
			receiver.SetEntryCount(0);
			Assert.Equal(3, receiver.count);
			receiver.SetEntryCount(1);
			Assert.Equal("c", receiver[0].message);
			// SetEntryCount(0) changes nothing and raises no event; SetEntryCount(1) keeps only
			// the newest entry and reports the counts as 0 to 1.
			Assert.Equal(new[] { "2>3", "0>1" }, invalidated.ToArray());

			// A receiver without a filter holds nothing and lets later receivers hear of new entries.
			receiver.SetFilter(null);
			var later = new LogReceiver(5, entry => true);
			LogManager.LogTest("d");
			Assert.Equal(0, receiver.count);
			// The later receiver holds a to d, so the newest, "d", is at index 3.
			Assert.Equal("d", later[3].message);
			Assert.Equal("", LogManager.GetInternalError());
			later.OnDestroy();
			receiver.OnDestroy();
		});
	}
}
