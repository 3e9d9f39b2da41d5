using System;
using System.Collections.Concurrent;
using System.Runtime.ExceptionServices;
using System.IO;
using System.Threading;
using UnityEngine;
using Valtavan.DebugLog;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// The game's main thread for the tests: LogManager takes entries only on the thread that created
/// it, and xunit moves tests between threads.
/// </summary>
public static class MainThread
{
	static readonly BlockingCollection<Action> work = new BlockingCollection<Action>();

	static MainThread()
	{
		// The thread reads its own reference to the queue: it must not wait for this type's initializer.
		var queue = work;
		var thread = new Thread(() => { foreach (var action in queue.GetConsumingEnumerable()) action(); });
		thread.IsBackground = true;
		thread.Start();
		Run(LogManager.Initialize);
	}

	public static void Run(Action action)
	{
		Exception error = null;
		using (var done = new ManualResetEventSlim())
		{
			work.Add(() =>
			{
				try { action(); }
				catch (Exception e) { error = e; }
				done.Set();
			});
			done.Wait();
		}
		if (error != null)
			ExceptionDispatchInfo.Capture(error).Throw();
	}
}

/// <summary>
/// The tests' part of the engine: its state before each test, a scene object and its screen.
/// </summary>
public static class Game
{
	public static void Reset()
	{
		LogManager.Clear();
		LogManager.Resize(LogManager.MaxEntries);
		LogManager.GetInternalError();
		Time.frameCount = 1;
		Time.fixedTime = 0f;
		Application.isPlaying = true;
		Application.isLoadingLevel = false;
		Application.dataPath = "/Project/Assets";
		Event.current = new Event();
	}

	public static Player Spawn(string name)
	{
		return new GameObject(name).AddComponent<Player>();
	}

	public static LogEntry Newest()
	{
		return LogManager.GetEntries(entry => true, 1)[0];
	}

	/// <summary>
	/// What the stand-in GUI drew, one line a draw call.
	/// </summary>
	public static string Draw(Action draw)
	{
		var screen = new StringWriter();
		var console = Console.Out;
		Console.SetOut(screen);
		try { draw(); }
		finally { Console.SetOut(console); }
		return screen.ToString();
	}
}

public class Player : MonoBehaviour
{
	public void Update() { UnityLog.Log(LogTag.GameLogic, "moving", this); }
	public void FixedUpdate() { UnityLog.LogWarning(LogTag.GameLogic, "falling", this); }
	public void OnCollisionEnter() { UnityLog.LogError(LogTag.GameLogic, "hit", this); }
	public void Greet() { UnityLog.Hello(LogTag.GameLogic, this); }
	public void Expect(UnityEngine.Object target) { UnityLog.Check(LogTag.GameLogic, target, this); }
	public string Describe() { return Caller(); }
	public static string Caller() { return UnityLog.methodName(); }
}
