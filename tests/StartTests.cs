using UnityEngine;
using Xunit;

public class StartTests
{
	[Fact]
	public void StartShowsTheTitleScreenWithTheMenuMusicLooping()
	{
		using (var session = new Session())
		{
			session.Run("wait 1");
			Assert.True(GameObject.Find("Title Screen").activeInHierarchy);
			var music = Session.Find<AudioSource>("Menu Music");
			Assert.True(music.isPlaying && music.loop);
			Assert.Equal("music_menu", music.clip.name);
		}
	}
}
