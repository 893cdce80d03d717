/*
 * Checks where a title screen slot leads: a saved lastPlayed of 2 counts from zero and resumes
 * Level 3 when the save was left playing, or else opens the level select, and an empty slot starts
 * Level 1.
 */
using Xunit;

public class ContinueTests
{
	[Theory]
	[InlineData(true, "Level 3")]
	[InlineData(false, "Level Select")]
	public void ASlotResumesTheLastLevelWhenLeftPlayingElseTheLevelSelect(bool playing, string scene)
	{
		using (var session = new Session().Save("profile_2", "\"lastPlayed\":2,\"completedLevels\":[0]", playing).Start())
		{
			TitleScreen.forceMultipleSlots = true;
			session.Run("wait 1", "click Slot 2", "wait 8");
			Assert.True(Session.Loaded(scene));
			Assert.Equal("profile_2", UnityEngine.Object.FindObjectOfType<Profiles>().Current.id);
		}
	}

	[Fact]
	public void AFreshSlotStartsTheFirstLevel()
	{
		using (var session = new Session().Start())
		{
			session.Run("wait 1", "click Slot 1", "wait 8");
			Assert.True(Session.Loaded("Level 1"));
		}
	}
}
