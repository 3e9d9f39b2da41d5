// Plays the engine's part for the library, as a game would: a MonoBehaviour logs frame by frame,
// a receiver collects the entries, and a renderer draws them on the stand-in's screen (stdout).
using System;
using UnityEngine;
using Valtavan.DebugLog;

public class Player : MonoBehaviour
{
	public void FixedUpdate()
	{
		if (Time.frameCount == 1)
			UnityLog.LogNotification(LogTag.GameLogic, "landed", this);
	}

	public void Update()
	{
		UnityLog.Log(LogTag.GameLogic, "moving", this);
		if (Time.frameCount == 3)
		{
			UnityLog.LogWarning(LogTag.GameLogic, "low health", this);
			UnityLog.LogError(LogTag.GameLogic, "out of ammo", this);
		}
	}
}

public static class Program
{
	public static void Main()
	{
		LogManager.Initialize();
		var receiver = new LogReceiver(100, entry => true);

		Application.isPlaying = true;
		var player = new GameObject("Player").AddComponent<Player>();
		for (int frame = 1; frame <= 3; frame++)
		{
			Time.frameCount = frame;
			Time.fixedTime = frame * Time.fixedDeltaTime;
			player.FixedUpdate();
			player.Update();
		}

		UnityLog.LogException("NullReferenceException: Object reference not set to an instance of an object",
			"Player:Update () (at Assets/Scripts/Player.cs:12)\nGame:Tick () (at Assets/Scripts/Game.cs:40)\n");
		UnityLog.LogCompileError("Assets/Scripts/Enemy.cs(7,13): error CS0103: The name 'speed' does not exist in the current context");

		for (int i = 0; i < receiver.count; i++)
			Console.WriteLine("[{0}] x{1} {2}", i, receiver.GetNumberOfRepeats(i) + 1, receiver[i].ToStringWithFullStackTrace());

		// Click the message of the second row while the exception's row is selected and expanded.
		var renderer = new LogRenderer("Log", LogRenderer.LogType.Selectable);
		renderer.drawRect = new Rect(0, 0, 1200, 200);
		Event.current.type = EventType.MouseDown;
		Event.current.mousePosition = new Vector2(100, 16 + 14 + 5);
		int selectedFrameIndex;
		bool clickedContext;
		int clicked = renderer.RenderLogFillDrawRect(receiver, 0, Color.green, out selectedFrameIndex, out clickedContext, 4, true);
		Console.WriteLine("clicked row {0}, stack frame {1}, context {2}", clicked, selectedFrameIndex, clickedContext);
	}
}
