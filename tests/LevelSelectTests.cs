/*
 * Opens the level select through Slot 1 of a saved profile and checks how it shows progress. It
 * covers each icon's locked, unlocked or completed state and star, and which packs and connection
 * lines show or fade. It also checks zooming and panning the scroll view and the animation after a
 * level is completed. Finally it checks where clicking an icon, pressing Cancel or using the Back
 * Button leads. The tests count icons from one, and Icon subtracts one because GetIcon takes a
 * zero-based index.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

public class LevelSelectTests
{
	static LevelIcon Icon(int level) { return Object.FindObjectOfType<LevelSelect>().GetIcon(level - 1); }

	static Session OpenLevelSelect(string progress, params string[] options)
	{
		// The progress fragment is saved before Start, and the level select is reached after one
		// second, a click on Slot 1 and four more seconds.
		return new Session().Save("profile_1", progress).Start(options).Run("wait 1", "click Slot 1", "wait 4");
	}

	[Fact]
	public void IconsShowTheirStateFromTheProgressThroughEachGate()
	{
		// The saved lists count levels from zero, so [0,1] are Levels 1 and 2, and [2] is Level
		// 3's secondary exit.
		using (OpenLevelSelect("\"completedLevels\":[0,1],\"completedSecondaryLevels\":[2]"))
		{
			Assert.Equal(LevelIconState.Completed, Icon(1).state);
			// Level 3 counts as Completed through its secondary exit alone, but it gets the white
			// star rather than the yellow one.
			Assert.Equal(LevelIconState.Completed, Icon(3).state);
			Assert.Equal(LevelIconState.Unlocked, Icon(4).state); // Or: level 2 is enough
			Assert.Equal(LevelIconState.Unlocked, Icon(6).state); // Secondary: level 3's secondary exit
			Assert.Equal(LevelIconState.Locked, Icon(5).state);
			Assert.True(GameObject.Find("Pack 3 Name"));
			// The line from Level 4 to Level 5 is dashed, unlike the line between two completed
			// levels.
			Assert.True(Session.Find<LevelConnectionLine>("Line 4-5").Dashed);
			Assert.False(Session.Find<LevelConnectionLine>("Line 1-2").Dashed);
			Assert.Equal("Yellow Star", Icon(1).animator.runtimeAnimatorController.name);
			Assert.Equal("White Star", Icon(3).animator.runtimeAnimatorController.name); // only its secondary exit done
		}
	}

	[Fact]
	public void PacksWithoutAVisibleLevelAreHidden()
	{
		using (OpenLevelSelect("\"completedLevels\":[]"))
		{
			Assert.True(GameObject.Find("Pack 1 Name"));
			// With nothing completed only the first pack shows, and a later pack's name and icons
			// stay inactive.
			Assert.False(GameObject.Find("Pack 2 Name"));
			Assert.False(GameObject.Find("Level 4 Icon"));
		}
	}

	[Fact]
	public void OnTheFirstShowOnlyLinesToAHiddenOrBonusPackFade()
	{
		using (OpenLevelSelect("\"completedLevels\":[]"))
		{
			var inside = Session.Find<LevelConnectionLine>("Line 1-2");
			Assert.False(inside.FadeLeft || inside.FadeRight);
			Assert.True(Session.Find<LevelConnectionLine>("Line 3-6").FadeRight);
		}
	}

	[Fact]
	public void TheWheelZoomsAndTheZoomIsSaved()
	{
		using (var session = OpenLevelSelect("\"completedLevels\":[0,1,2]"))
		{
			var scroll = Object.FindObjectOfType<ScrollRectWithZoom>();
			float before = scroll.scale;
			// A wheel delta of 0 at the screen point (640,360) leaves the scale unchanged, and a
			// delta of 3 zooms in.
			session.Run("scroll 0 640 360", "wait 1");
			Assert.Equal(before, scroll.scale);
			session.Run("scroll 3 640 360", "wait 1");
			Assert.True(scroll.scale > before);
			// Only the first four characters of the invariant-culture scale are matched, so a
			// scale of 1.2345 is found as "1.23" in the saved levelSelectScale however many digits
			// the save writes.
			Assert.Contains("\"levelSelectScale\":" + scroll.scale.ToString(System.Globalization.CultureInfo.InvariantCulture).Substring(0, 4), session.File("profile_1", "progress"));
		}
	}

	[Fact]
	public void APanCutOffByTheMenuLeavesTheNextDragPanning()
	{
		using (var session = OpenLevelSelect("\"completedLevels\":[0,1,2]"))
		{
			var scroll = Object.FindObjectOfType<ScrollRectWithZoom>();
			// A drag is begun by hand on the scroll view, and the menu is then opened and closed
			// with Cancel before the drag ends. The next real drag from (640,360) to (400,360)
			// must still move the content.
			var press = new PointerEventData(EventSystem.current) { pointerId = -1, button = PointerEventData.InputButton.Left, position = new Vector2(640, 360) };
			scroll.OnInitializePotentialDrag(press);
			scroll.OnBeginDrag(press);
			session.Run("key Cancel", "wait 1", "key Cancel", "wait 1");
			Vector2 before = scroll.content.anchoredPosition;
			session.Run("drag Scroll View 640 360 400 360");
			Assert.NotEqual(before, scroll.content.anchoredPosition);
		}
	}

	[Fact]
	public void AJustCompletedLevelAnimatesAndANewPackFadesInWithItsSound()
	{
		using (var session = new Session().Save("profile_1", "\"completedLevels\":[0]").Start().Run("wait 1", "click Slot 1", "wait 4", "click Level 3 Icon", "wait 8"))
		{
			// Level 3 is marked completed while it is open (index 2 counts from zero), so going
			// back plays the new-completion sequence.
			Object.FindObjectOfType<Progress>().Complete(2);
			session.Run("click Back Button", "wait 1");
			// Right after returning, Level 4's icon is still inactive. It appears within four more
			// seconds, and the new pack sound is logged.
			Assert.False(Icon(4).gameObject.activeSelf);
			session.Run("wait 4");
			Assert.True(Icon(4).gameObject.activeSelf);
			Assert.True(session.Printed("levelselect_unlocked_new_pack"));
		}
	}

	[Theory]
	[InlineData("LinuxPlayer")]
	[InlineData("Android")]
	public void CancelOpensTheMenuOrQuitsOnAndroid(string platform)
	{
		using (var session = OpenLevelSelect("\"completedLevels\":[]", "--platform", platform))
		{
			session.Run("key Cancel", "wait 1");
			// On Android, Cancel requests a quit and opens no menu, while on desktop it opens the
			// options menu instead.
			Assert.Equal(platform == "Android", Engine.QuitRequested);
			Assert.Equal(platform != "Android", (bool)GameObject.Find("Options Menu"));
		}
	}

	[Fact]
	public void AnUnlockedIconOpensItsLevelAndALockedOneDoesNothing()
	{
		using (var session = OpenLevelSelect("\"completedLevels\":[0,1]"))
		{
			session.Run("click Level 5 Icon", "wait 2");
			// Clicking a locked icon must not log "No active object". It also logs no open sound
			// and loads no level.
			Assert.False(session.Printed("No active object"));
			Assert.False(session.Printed("levelselect_open_level") || Session.Loaded("Level 5"));
			session.Run("click Level 2 Icon", "wait 3");
			Assert.True(session.Printed("levelselect_open_level"));
			Assert.True(Session.Loaded("Level 2"));
			Assert.False(Session.Loaded("Level Select"));
		}
	}

	[Fact]
	public void BackFromALevelHidesTheTrainsInTheirTunnelsAndUnloadsTheLevel()
	{
		using (var session = OpenLevelSelect("\"completedLevels\":[0]"))
		{
			// Half a second after Back the locomotive is gone but Level 2 is still loaded. Level 2
			// unloads within two more seconds, and its icon is shown again.
			session.Run("click Level 2 Icon", "wait 8", "click Back Button", "wait 0.5");
			Assert.False(GameObject.Find("Locomotive"));
			Assert.True(Session.Loaded("Level 2"));
			session.Run("wait 2");
			Assert.False(Session.Loaded("Level 2"));
			Assert.True(Icon(2).gameObject.activeInHierarchy);
		}
	}
}
