using System;
using UnityEngine;
using Valtavan.DebugLog;
using Xunit;

public class RendererTests
{
	[Fact]
	public void RendererDrawsARowPerEntryInItsColumns()
	{
		MainThread.Run(() =>
		{
			Game.Reset();
			var player = Game.Spawn("Hero");
			Time.frameCount = 3;
			player.Update();
			player.Update();
			player.FixedUpdate();
			UnityLog.LogCompileError("Assets/X.cs(12,5): error CS0103: oops");
			var receiver = new LogReceiver(10, entry => true);
			var renderer = new LogRenderer("Log");
			renderer.drawRect = new Rect(0, 0, 1200, 200);
			Assert.Equal(14, renderer.lineCount);

			string screen = Game.Draw(() => renderer.RenderLogFillDrawRect(receiver, 0, Color.green, out int frame, out bool context));
			Assert.Contains("GUI.DrawTexture (0, 0, 1200, 200) RGBA(0.10, 0.12, 0.10, 1.00)", screen);
			Assert.Contains("GUI.Box (0, 0, 1200, 200) RGBA(1.00, 1.00, 1.00, 1.00) \"Log\"", screen);
			Assert.Contains("GUI.Label (10, 16, 80, 14) RGBA(0.90, 0.90, 0.90, 0.90) \"3\"", screen);
			// The two identical "moving" entries share a row marked (x2); the columns start at x
			// 10, 90, 520 and 880.
			Assert.Contains("GUI.Label (90, 16, 420, 14) RGBA(0.90, 0.90, 0.90, 0.90) \"moving (x2)\"", screen);
			Assert.Contains("GUI.Label (520, 16, 360, 14) RGBA(0.90, 0.90, 0.90, 0.90) \"Hero (" + GameObjectUtils.FormatInstanceID(player.gameObject.GetInstanceID()) + ")\"", screen);
			Assert.Contains("GUI.Label (880, 16, 320, 14) RGBA(0.90, 0.90, 0.90, 0.90) \"Player.Update\"", screen);
			Assert.Contains("GUI.Label (90, 30, 420, 14) RGBA(1.00, 1.00, 0.00, 1.00) \"falling\"", screen);
			// The warning is drawn yellow and the compile error in (1, 0.4, 0.2), on rows at y 30
			// and 44.
			Assert.Contains("GUI.Label (90, 44, 420, 14) RGBA(1.00, 0.40, 0.20, 1.00) \"Assets/X.cs(12): error CS0103: oops\"", screen);

			// Hidden columns are not drawn at all, and the text column moves to the left.
			var bare = new LogRenderer("", LogRenderer.LogType.Text, false, false, false, false);
			bare.drawRect = new Rect(0, 0, 1200, 200);
			screen = Game.Draw(() => bare.RenderLogFillDrawRectSimple(receiver, 0));
			Assert.DoesNotContain("Hero", screen);
			Assert.DoesNotContain("Player.Update", screen);
			Assert.DoesNotContain("\"3\"", screen);
			// Without a title the compile error, the third row, is at y 32 rather than 44, the
			// text spans the width less 10 on each side, and the file(line) part is not shown.
			Assert.Contains("GUI.Label (10, 32, 1180, 14) RGBA(1.00, 0.40, 0.20, 1.00) \"error CS0103: oops\"", screen);

			bare.SetFont(new Font { fontSize = 24 }, true);
			Assert.Equal(13, bare.lineCount);
			Assert.Equal("RGBA(0.65, 0.65, 0.65, 1.00)", LogRenderer.GetTintColorTextField(Color.white).ToString());
		});
	}

	[Fact]
	public void SelectedRowExpandsAndClicksAreReported()
	{
		MainThread.Run(() =>
		{
			Game.Reset();
			var player = Game.Spawn("Hero");
			player.Update();
			UnityLog.LogException("boom", "Player:Update () (at Assets/Scripts/Player.cs:12)\nGame:Tick () (at Assets/Scripts/Game.cs:40)");
			Time.fixedTime = 1f;
			player.OnCollisionEnter();
			var receiver = new LogReceiver(10, entry => true);
			var renderer = new LogRenderer("Log", LogRenderer.LogType.Selectable);
			renderer.drawRect = new Rect(0, 0, 1200, 200);
			int row = -1, frame = -1;
			bool context = false;

			// Row 1 selected and expanded: its two frames follow it; the click is on the second.
			Event.current.type = EventType.MouseDown;
			// Rows 0 and 1 take y 16 and 30 and the expanded frames 44 and 58, so y 63 hits frame
			// 1 and row 2 moves down to 72.
			Event.current.mousePosition = new Vector2(100, 63);
			string screen = Game.Draw(() => row = renderer.RenderLogFillDrawRect(receiver, 0, Color.white, out frame, out context, 1, true, 10, true));
			Assert.Equal(1, row);
			Assert.Equal(1, frame);
			Assert.Contains("\"Player:Update (/Project/Assets/Scripts/Player.cs 12)\"", screen);
			Assert.Contains("\"Game:Tick (/Project/Assets/Scripts/Game.cs 40)\"", screen);
			// Row 2 comes after fixed frame 10, so it is faded.
			Assert.Contains("GUI.Label (90, 72, 420, 14) RGBA(1.00, 0.40, 0.20, 0.40) \"hit\"", screen);

			// Row 0 selected: row 2 shares its context and is highlighted; the click is on row 2's context.
			Event.current.mousePosition = new Vector2(530, 49);
			screen = Game.Draw(() => row = renderer.RenderLogFillDrawRect(receiver, 0, Color.white, out frame, out context, 0));
			Assert.Equal(2, row);
			Assert.Equal(-1, frame);
			Assert.True(context);
			// The highlight of the row sharing the selected row's context starts one pixel below
			// it, at x 10.
			Assert.Contains("GUI.DrawTexture (10, 45, 1190, 14) RGBA(0.12, 0.10, 0.45, 1.00)", screen);

			var text = new LogRenderer("Log");
			text.drawRect = renderer.drawRect;
			// A renderer of the default type reports no click, though the mouse-down over row 2 is
			// still set.
			Assert.Equal(-1, text.RenderLogFillDrawRectSimple(receiver, 0));

			// A selected index past the end selects nothing.
			Event.current = new Event();
			screen = Game.Draw(() => renderer.RenderLogFillDrawRectSimple(receiver, 0, 5, true));
			// Index 5 is past the three rows, and no texture is drawn at all.
			Assert.DoesNotContain("GUI.DrawTexture", screen);
		});
	}
}
