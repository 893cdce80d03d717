/*
 * Starts the host on a fresh data folder with different command-line options and checks what
 * start-up does: the title screen and looping menu music, the language choice, Android sign-in
 * with its first cloud save, the full-screen resolution rule, and starting straight into a level
 * with the default profile.
 */
using System.IO;
using UnityEngine;
using Xunit;

public class StartTests
{
	[Fact]
	public void StartShowsTheTitleScreenWithTheMenuMusicLooping()
	{
		using (var session = new Session().Start())
		{
			session.Run("wait 1");
			Assert.True(GameObject.Find("Title Screen").activeInHierarchy);
			var music = Session.Find<AudioSource>("Menu Music");
			Assert.True(music.isPlaying && music.loop);
			Assert.Equal("music_menu", music.clip.name);
		}
	}

	[Theory]
	[InlineData("French", null, SystemLanguage.French)]
	[InlineData("Korean", null, SystemLanguage.English)]
	[InlineData("French", SystemLanguage.Japanese, SystemLanguage.Japanese)]
	public void TheLanguageIsTheSavedOneElseTheSystemsIfSupportedElseTheDefault(string system, SystemLanguage? saved, SystemLanguage expected)
	{
		using (var session = new Session())
		{
			if (saved != null)
			{
				Directory.CreateDirectory(session.Data);
				// The saved language is stored as the enum's integer, and in the third case it
				// wins over the --language system setting.
				File.WriteAllText(Path.Combine(session.Data, "config"), "{\"language\":" + (int)saved + "}");
			}
			// Korean is not supported, so it falls back to English, while French is taken as is.
			session.Start("--language", system);
			Assert.Equal(expected, Object.FindObjectOfType<FatController>().strings.language);
		}
	}

	[Fact]
	public void OnAndroidSignedInTheStartSignsInSavesTheChoiceAndSynchronises()
	{
		using (var session = new Session().Start("--platform", "Android", "--signed-in"))
		{
			session.Run("wait 1");
			// Signing in at start stores the choice in the config and writes the first cloud
			// autosave.
			Assert.Contains("\"shouldLogIn\":true", session.File("config"));
			Assert.True(session.Printed("GooglePlayGameServices.OnSave status: Success"));
			Assert.True(File.Exists(session.Data + ".cloud/autosave"));
		}
	}

	[Fact]
	public void AWideFullScreenIsHalvedOnceAndRemembered()
	{
		using (var session = new Session().Start("--screen", "2560x1440", "--fullscreen"))
		{
			session.Run("wait 1");
			// The wide full screen is halved to 1280 on the first run; starting again with the
			// same options keeps 2560, so the halving is remembered and not repeated.
			Assert.Equal(1280, Screen.width);
			session.Start("--screen", "2560x1440", "--fullscreen").Run("wait 1");
			Assert.Equal(2560, Screen.width);
		}
	}

	[Fact]
	public void StartedInALevelTheDefaultProfileOpensAndTheLevelPlays()
	{
		using (var session = new Session().Start("--start-in", "Level 1"))
		{
			session.Run("wait 7");
			var progress = Object.FindObjectOfType<Progress>();
			Assert.True(progress.Loaded);
			Assert.Equal("profile_1", Object.FindObjectOfType<Profiles>().Current.id);
			// GameObject.Find gives null when no active object has the name, and Unity turns a
			// null object into false.
			Assert.False(GameObject.Find("Title Screen"));
			Assert.True(Session.Find<Build>("Level").enabled);
		}
	}
}
