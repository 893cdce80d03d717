/*
 * Runs the game in demo mode through Session commands and checks the idle auto reset. On the level
 * select, a still pointer leads to a countdown prompt, then to cleared progress and the title
 * screen. A click or a pointer move cancels the countdown, and the title screen on its own never
 * counts down. Demo opens a saved profile with one completed level through Slot 1.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class AutoResetTests
{
	static Session Demo()
	{
		return new Session().Save("profile_1", "\"completedLevels\":[0]").Start("--demo").Run("wait 1", "click Slot 1", "wait 4");
	}

	static int Prompts(Session session) { return session.Log.Count(l => l.Contains("demo_auto_reset_prompt")); }

	[Fact]
	public void AStillPointerCountsDownTheLastSecondsThenClearsTheProgressAndShowsTheTitle()
	{
		using (var session = Demo())
		{
			// No prompt is logged 2.5 seconds after Demo returns, but 0.7 seconds later the text
			// reads 3, so the countdown starts inside that window.
			session.Run("wait 2.5");
			Assert.Equal(0, Prompts(session));
			session.Run("wait 0.7");
			var text = Session.Find<UnityEngine.UI.Text>("Auto Reset Text");
			Assert.Equal("Resetting in 3", text.text);
			session.Run("wait 2");
			Assert.Equal("Resetting in 1", text.text);
			// A prompt is logged for each number shown (3, 2 and 1), which makes three after two
			// more seconds.
			Assert.Equal(3, Prompts(session));
			session.Run("wait 1");
			Assert.False(text.gameObject.activeSelf);
			Assert.True(GameObject.Find("Title Screen"));
			Assert.False(Session.Loaded("Level Select"));
			Assert.Contains("\"completedLevels\":[]", session.File("profile_1", "progress"));
		}
	}

	[Theory]
	[InlineData("click Menu Button")]
	[InlineData("scroll 0 100 100")] // the pointer moves
	public void AClickOrAMoveCancelsTheCountdown(string command)
	{
		using (var session = Demo())
		{
			session.Run("wait 3.5", command);
			Assert.False(GameObject.Find("Auto Reset Text"));
			session.Run("wait 6");
			Assert.True(Session.Loaded("Level Select"));
			Assert.Equal(1, Prompts(session));
		}
	}

	[Fact]
	public void AnUntouchedTitleScreenNeverResets()
	{
		using (var session = new Session().Start("--demo").Run("wait 12"))
		{
			Assert.Equal(0, Prompts(session));
		}
	}
}
