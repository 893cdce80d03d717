/*
 * Checks three ways into the credits and the way back from each. The credits open from the menu's
 * About submenu, from the title screen reached by switching profile, and from a running level.
 * Each path ends with the Credits Back Button loading the level select and unloading the Credits
 * scene. The menu path also checks the music crossfade and the options menu sliding up, and the
 * level path checks the camera blend and the train leaving through the exit.
 */
using UnityEngine;
using Xunit;

public class CreditsTests
{
	[Fact]
	public void CreditsFromTheMenuCrossfadeTheMusicSlideTheMenuAwayAndGoBackToTheLevelSelect()
	{
		using (var session = new Session().Save("profile_1", "\"completedLevels\":[]").Start().Run("wait 1", "click Slot 1", "wait 4", "click Menu Button", "wait 1"))
		{
			session.Run("click Open About", "wait 1.5", "click Credits Button", "wait 1");
			// One second into the change the menu music is between silent and full. Two seconds
			// later it is 0, and the credits music has been logged with its 1.5 second delay.
			Assert.InRange(Session.Find<AudioSource>("Menu Music").volume, 0.01f, 0.99f);
			Assert.True(((RectTransform)GameObject.Find("Options Menu").transform).anchoredPosition.y > 100);
			session.Run("wait 2");
			Assert.True(session.Printed("Audio Credits Music: music_credits after 1.5s"));
			Assert.Equal(0, Session.Find<AudioSource>("Menu Music").volume);
			Assert.False(Session.Loaded("Level Select"));
			session.Run("click Credits Back Button", "wait 3");
			Assert.True(Session.Loaded("Level Select"));
			Assert.False(Session.Loaded("Credits"));
			// Returning to the level select brings the menu music back to full volume.
			Assert.Equal(1, Session.Find<AudioSource>("Menu Music").volume);
		}
	}

	[Fact]
	public void CreditsFromTheTitleScreenEndTheirTransitionSoTheWayBackRuns()
	{
		using (var session = new Session().Save("profile_1", "\"completedLevels\":[]").Start().Run("wait 1", "click Slot 1", "wait 4", "click Menu Button", "wait 1", "click Open Progress", "wait 1.5", "click Switch Profile", "wait 2"))
		{
			// ShowCredits is called directly on FatController while the title screen is showing.
			Object.FindObjectOfType<FatController>().ShowCredits();
			session.Run("wait 2");
			Assert.True(Session.Loaded("Credits"));
			session.Run("click Credits Back Button", "wait 3");
			Assert.True(Session.Loaded("Level Select"));
			Assert.False(Session.Loaded("Credits"));
		}
	}

	[Fact]
	public void CreditsFromALevelTakeTheTrainOutThroughTheOpenedExitDoorAndBlendTheCameras()
	{
		using (var session = new Session().Save("profile_1", "\"completedLevels\":[0]").Start().Run("wait 1", "click Slot 1", "wait 4", "click Level 2 Icon", "wait 8"))
		{
			var locomotive = GameObject.Find("Locomotive");
			var beam = GameObject.Find("Exit Beam Mesh");
			var levelCamera = Session.Find<Camera>("Level Camera");
			Object.FindObjectOfType<FatController>().ShowCredits();
			session.Run("wait 1");
			var blend = Session.Find<BlendCamera>("Credits Camera");
			Assert.Same(levelCamera, blend.from);
			Assert.InRange(blend.transform.eulerAngles.x, 41, 89); // between the level camera's 90 and the rig's 40
			// The locomotive now belongs to the Credits scene, which is why it is still active
			// after Level 2 has been unloaded.
			Assert.Equal("Credits", locomotive.scene.name);
			session.Run("wait 1");
			// A second later the exit beam mesh is inactive, so the train's way out is open.
			Assert.False(beam.activeInHierarchy);
			session.Run("wait 15");
			Assert.False(Session.Loaded("Level 2"));
			Assert.True(locomotive.activeInHierarchy);
			Assert.True(locomotive.transform.position.x > 20); // along the credits curve
			session.Run("click Credits Back Button", "wait 3");
			Assert.True(Session.Loaded("Level Select"));
			Assert.False(Session.Loaded("Credits"));
		}
	}
}
