/*
 * Drives the level-select screen's rate-the-game button and popup on chosen platforms, checking
 * the button's pulse, the popup's fade, what each answer does, and that the seen and hidden flags
 * persist in the progress file across a restart. OpenLevelSelect writes the saved progress, starts
 * the host for a platform and clicks through to level select. RateButton looks up the button on
 * whichever LevelSelect is current, so after a restart it is called again rather than kept.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class RateTheGameTests
{
	/// <summary>
	/// Completed levels 0, 1 and 2 count as a finished pack here; with only [0,1] the button stays
	/// hidden.
	/// </summary>
	const string PackDone = "\"completedLevels\":[0,1,2]";

	static Session OpenLevelSelect(string platform, string progress = PackDone)
	{
		// Slot 1 on the title screen opens profile_1, and after four seconds the level select is
		// showing.
		return new Session().Save("profile_1", progress).Start("--platform", platform).Run("wait 1", "click Slot 1", "wait 4");
	}

	static Button RateButton() { return Object.FindObjectOfType<LevelSelect>().rateTheGameButton; }

	[Fact]
	public void ThePopupFadesInAndOutAndLaterOrAPressElsewhereOnlyCloseIt()
	{
		using (var session = OpenLevelSelect("Android"))
		{
			Assert.True(RateButton().animator.GetBool("Pulsing"));
			// Opening the popup stops the pulse; 0.1 seconds in, the alpha must still be mid-fade.
			session.Run("click Rate The Game Button", "wait 0.1");
			var popup = Session.Find<RateTheGamePopup>("Rate The Game Popup");
			Assert.False(RateButton().animator.GetBool("Pulsing"));
			Assert.InRange(popup.group.alpha, 0.1f, 0.9f);
			session.Run("wait 1");
			Assert.Equal(1, popup.group.alpha);
			session.Run("click Rate Maybe Later", "wait 0.3");
			Assert.InRange(popup.group.alpha, 0.1f, 0.9f);
			// The drag on the Viewport is a tap outside the popup, the second way to close it
			// besides Maybe Later.
			session.Run("wait 1", "click Rate The Game Button", "wait 1", "drag Viewport 100 100 100 100", "wait 1");
			Assert.False(popup.gameObject.activeSelf);
			Assert.True(RateButton().interactable);
			// Both kinds of close mark the button as seen without hiding it, so after the restart
			// it is shown again but no longer pulses.
			Assert.Contains("\"hasSeenRateTheGameButton\":true,\"hideRateTheGameButton\":false", session.File("profile_1", "progress"));
			session.Start("--platform", "Android").Run("wait 1", "click Slot 1", "wait 4");
			Assert.True(RateButton().gameObject.activeSelf);
			Assert.False(RateButton().animator.GetBool("Pulsing"));
		}
	}

	[Theory]
	[InlineData("Rate Yes", "Android", "market://details?id=com.example.game")]
	[InlineData("Rate Yes", "IPhonePlayer", "itms-apps://itunes.apple.com/app/viewContentsUserReviews?id=100000000")]
	[InlineData("Rate No", "Android", null)]
	public void YesOpensTheStoreAndYesOrNoHidesTheButtonForGood(string answer, string platform, string address)
	{
		using (var session = OpenLevelSelect(platform))
		{
			session.Run("click Rate The Game Button", "wait 1", "click " + answer, "wait 1");
			// Substring(21) strips the 21-character "Application.OpenURL: " prefix;
			// SingleOrDefault gives null when no store was opened, which the No case expects, and
			// throws if more than one was.
			Assert.Equal(address, session.Log.Where(l => l.StartsWith("Application.OpenURL: ")).Select(l => l.Substring(21)).SingleOrDefault());
			// Once answered, the button neither reacts nor catches raycasts, and the restart below
			// shows it stays hidden.
			Assert.False(RateButton().interactable || RateButton().image.raycastTarget);
			Assert.False(Session.Find<LevelSelect>("Level Select").rateTheGamePopup.gameObject.activeSelf);
			session.Start("--platform", platform).Run("wait 1", "click Slot 1", "wait 4");
			Assert.False(RateButton().gameObject.activeSelf);
		}
	}

	[Theory]
	[InlineData("LinuxPlayer", PackDone)]
	[InlineData("Android", "\"completedLevels\":[0,1]")]
	public void TheButtonStaysHiddenOffMobileOrWithoutACompletedPack(string platform, string progress)
	{
		using (OpenLevelSelect(platform, progress))
		{
			Assert.False(RateButton().gameObject.activeSelf);
		}
	}
}
