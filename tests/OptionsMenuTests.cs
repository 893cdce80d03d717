/*
 * Opens the options menu from the level select and checks each part of it. It covers the submenus
 * and how they close, the arc layout and its joining lines, and settings that are written to the
 * config and applied. It also covers entries that differ by platform, and progress actions that
 * unlock levels, switch profile or clear the save. A menu or submenu counts as open when its
 * CanvasGroup is interactable. The last test quits and restarts with screen selector options.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class OptionsMenuTests
{
	static Session OpenMenu(string progress = "\"completedLevels\":[]", params string[] options)
	{
		return new Session().Save("profile_1", progress).Start(options).Run("wait 1", "click Slot 1", "wait 4", "click Menu Button", "wait 1");
	}

	static bool Open(string group) { return Session.Find<CanvasGroup>(group).interactable; }

	/// <summary>
	/// Each row gives the commands that open a submenu, that submenu's group, the group it makes
	/// uninteractable, and the command that closes it. The open commands are split on '|' and run
	/// in order, each followed by a 1.5 second wait.
	/// </summary>
	[Theory]
	[InlineData("click Open Settings", "Settings", "Save And Quit Header", "click Open Settings")]
	[InlineData("click Open About", "About", "Save And Quit Header", "click Options Menu")]
	[InlineData("click Open Progress", "Progress Options", "Save And Quit Header", "key Cancel")]
	[InlineData("click Open Progress|click Open Clear Progress", "Clear Progress", "Other Progress Options", "click Open Clear Progress")]
	public void ASubmenuOpensAndClosesByItsButtonAClickOutsideOrCancel(string open, string group, string hidden, string close)
	{
		using (var session = OpenMenu())
		{
			foreach (var command in open.Split('|')) session.Run(command, "wait 1.5");
			Assert.True(Open(group));
			Assert.False(Open(hidden));
			session.Run(close, "wait 1.5");
			Assert.False(Open(group));
			Assert.True(Open(hidden));
		}
	}

	[Theory]
	[InlineData("click Close Menu Button")]
	[InlineData("click Options Menu")]
	[InlineData("key Cancel")]
	public void TheMenuClosesByItsButtonAClickOutsideOrCancel(string close)
	{
		using (var session = OpenMenu())
		{
			Assert.True(Open("Options Menu"));
			// Every way of closing destroys the Options Menu object and makes the Buttons group
			// interactable again.
			session.Run(close, "wait 1");
			Assert.False(GameObject.Find("Options Menu"));
			Assert.True(Open("Buttons"));
		}
	}

	[Fact]
	public void TheOptionsAreLaidOutOnTheirArcAndJoinedByTheirLines()
	{
		using (OpenMenu())
		{
			var about = (RectTransform)GameObject.Find("Open About").transform;
			var settings = (RectTransform)GameObject.Find("Open Settings").transform;
			// Four options 40 degrees apart from 30 put About at 70 degrees, so x = 300 × cos 70°
			// ≈ 102.6. Settings at 30 degrees gets y = −200 × sin 30° = −100, so the arc's
			// horizontal radius is 300 and its vertical radius 200.
			Assert.Equal(300 * Mathf.Cos(70 * Mathf.Deg2Rad), about.anchoredPosition.x, 2); // four options from 30 degrees, 40 apart
			Assert.Equal(-200 * Mathf.Sin(30 * Mathf.Deg2Rad), settings.anchoredPosition.y, 2);
			var line = (RectTransform)GameObject.Find("About To Settings").transform;
			// The joining line sits at the midpoint between the two options, and its width equals
			// the distance between them.
			Assert.Equal((Vector2)(about.position + settings.position) / 2, (Vector2)line.position);
			Assert.Equal(Vector2.Distance(about.position, settings.position), line.sizeDelta.x, 2);
		}
	}

	[Fact]
	public void SettingsChangeTheConfigAreSavedAndTakeEffect()
	{
		using (var session = OpenMenu())
		{
			// The toggles are written at once, but 0.3 seconds after the sliders move the config
			// still holds musicVolume 1.0. The new volumes appear only after another 0.3 seconds
			// and the click that closes Settings.
			session.Run("click Open Settings", "wait 1.5", "click Reduce Motion", "click Full Screen", "slide Music Volume 0.3", "slide Sounds Volume 0.6", "wait 0.3");
			Assert.Contains("\"reduceMotion\":true", session.File("config"));
			Assert.Contains("\"musicVolume\":1.0", session.File("config"));
			Assert.True(Screen.fullScreen);
			session.Run("wait 0.3", "click Open Settings");
			Assert.Contains("\"musicVolume\":0.3,\"soundsVolume\":0.6", session.File("config"));
			Assert.Equal(0.3f, Session.Find<AudioSource>("Menu Music").volume, 3);
			// The submenu close sound plays once, already at the new sounds volume of 0.6.
			Assert.True(session.Printed("menu_close_submenu once at volume 0.6"));
		}
	}

	[Theory]
	[InlineData("LinuxPlayer")]
	[InlineData("Android")]
	public void AllowPortraitIsShownOnMobileOnlyAndTurnsPortraitRotationOn(string platform)
	{
		using (var session = OpenMenu("\"completedLevels\":[]", "--platform", platform))
		{
			// On desktop the Allow Portrait object does not exist, so portrait autorotation stays
			// off. On Android the click enables it and saves allowPortrait.
			session.Run("click Open Settings", "wait 1.5", "click Allow Portrait");
			bool mobile = platform == "Android";
			Assert.Equal(mobile, (bool)GameObject.Find("Allow Portrait"));
			Assert.Equal(mobile, Screen.autorotateToPortrait);
			Assert.True(!mobile || session.File("config").Contains("\"allowPortrait\":true"));
		}
	}

	[Fact]
	public void AnOuterHitboxPressOnMobileDoesNotCloseTheSubmenu()
	{
		using (var session = OpenMenu("\"completedLevels\":[]", "--platform", "Android"))
		{
			// On Android the press on the menu background lands on Rate The Game's larger hitbox,
			// so the About submenu stays open instead of closing.
			session.Run("click Open About", "wait 1.5", "click Options Menu", "wait 1.5");
			Assert.True(session.Printed("Application.OpenURL: market://")); // Rate The Game's hitbox is under the press
			Assert.True(Open("About"));
		}
	}

	[Fact]
	public void UnlockAllLevelsRedrawsTheMapAtOnce()
	{
		using (var session = OpenMenu())
		{
			// Level 5 is checked with no wait after the click, so the map must be redrawn at once.
			// The flag is also saved to the progress.
			session.Run("click Open Progress", "wait 1.5", "click Unlock All Levels");
			Assert.Equal(LevelIconState.Unlocked, Session.Find<LevelIcon>("Level 5 Icon").state);
			Assert.Contains("\"unlockAllLevels\":true", session.File("profile_1", "progress"));
		}
	}

	[Fact]
	public void SwitchProfileShowsTheTitleScreenWhereAnotherSlotOpensAnotherSave()
	{
		using (var session = OpenMenu())
		{
			session.Run("click Open Progress", "wait 1.5", "click Switch Profile", "wait 2");
			Assert.True(GameObject.Find("Title Screen"));
			session.Run("click Slot 2", "wait 6");
			Assert.Equal("profile_2", Object.FindObjectOfType<Profiles>().Current.id);
			Assert.True(File.Exists(Path.Combine(session.Data, "profile_2", "progress")));
		}
	}

	[Fact]
	public void ClearProgressAfterYesStartsAFreshSaveIgnoringTheOldIdsThenTheTitleScreen()
	{
		using (var session = OpenMenu("\"completedLevels\":[0,1],\"ignored\":[3]"))
		{
			// After Yes, the ignored list keeps its old 3 and gains 5, while completedLevels is
			// emptied and the title screen shows.
			session.Run("click Open Progress", "wait 1.5", "click Open Clear Progress", "wait 1.5", "click Yes Clear Progress", "wait 2");
			Assert.True(GameObject.Find("Title Screen"));
			var progress = session.File("profile_1", "progress");
			Assert.Contains("\"ignored\":[3,5]", progress);
			Assert.Contains("\"completedLevels\":[]", progress);
		}
	}

	[Theory]
	[InlineData("LinuxPlayer", "platform=pc", null)]
	[InlineData("Android", "platform=android", "market://details?id=com.example.game")]
	[InlineData("IPhonePlayer", "platform=ios", "itms-apps://itunes.apple.com/app/viewContentsUserReviews?id=100000000")]
	public void MoreGamesAndRateTheGameOpenTheirAddresses(string platform, string moreGames, string rate)
	{
		using (var session = OpenMenu("\"completedLevels\":[]", "--platform", platform))
		{
			session.Run("click Open About", "wait 1.5", "click More Games", "click Rate The Game");
			Assert.True(session.Printed("Application.OpenURL: http://www.publisher.example/games/more/?" + moreGames));
			// Desktop opens only the More Games address, while each mobile platform also opens its
			// rating address.
			Assert.Equal(rate == null ? 1 : 2, session.Log.Count(line => line.StartsWith("Application.OpenURL"))); // no Rate The Game on desktop
			Assert.True(rate == null || session.Printed("Application.OpenURL: " + rate));
		}
	}

	[Theory]
	[InlineData(true)]
	[InlineData(false)]
	public void AchievementsOnAndroidSignInWhenNeededThenShowTheList(bool signedIn)
	{
		// The config is written before Save and Start, so the game starts with shouldLogIn false.
		var session = new Session();
		Directory.CreateDirectory(session.Data);
		File.WriteAllText(Path.Combine(session.Data, "config"), "{\"shouldLogIn\":false}");
		using (session.Save("profile_1", "\"completedLevels\":[]").Start(signedIn ? new[] { "--platform", "Android", "--signed-in" } : new[] { "--platform", "Android" }))
		{
			session.Run("wait 1", "click Slot 1", "wait 4", "click Menu Button", "wait 1", "click Open Achievements", "wait 0.5");
			// Only a session started with --signed-in prints the unlocked list and saves
			// shouldLogIn as true after Open Achievements. Without that option neither happens.
			Assert.Equal(signedIn, session.Printed("Achievements unlocked: none"));
			Assert.Equal(signedIn, session.File("config").Contains("\"shouldLogIn\":true"));
		}
	}

	[Fact]
	public void SaveAndQuitEndsTheHostAndARestartAnswersTheScreenSelector()
	{
		using (var session = OpenMenu())
		{
			// Save And Quit requests a quit. A second Start with the screen selector option and a
			// 1920x1080 screen prints that size and reaches the title screen.
			session.Run("click Save And Quit");
			Assert.True(Engine.QuitRequested);
			session.Start("-show-screen-selector", "--screen", "1920x1080");
			Assert.True(session.Printed("Screen selector: 1920 x 1080"));
			Assert.True(GameObject.Find("Title Screen"));
		}
	}
}
