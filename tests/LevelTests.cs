/*
 * Plays Level 1 through pointer, key, scroll and touch commands and checks what they do on the
 * grid, in the save and on the camera. Drags lay, turn and take up track, pass a wormhole and stop
 * at the rock and the locked exit. Drawings are saved for each level and restored on a restart.
 * The camera frames the level, pans, springs back and zooms. A press squashes a piece. Play starts
 * directly in Level 1 and waits seven seconds before any input.
 */
using System.Linq;
using UnityEngine;
using Xunit;

// Level 1: the train's row is y 2; the track end is at (0,2), a crossing at (3,2), the locked exit track at
// (6,2); a rock at (2,0); wormholes at (4,1) and (2,4). A tile (x,y) is at screen (352 + 96x, 552 - 96y).
public class LevelTests
{
	static Session Play(params string[] options)
	{
		return new Session().Start(new[] { "--start-in", "Level 1" }.Concat(options).ToArray()).Run("wait 7");
	}

	static Level Level { get { return Object.FindObjectOfType<Level>(); } }
	static Track At(int x, int y) { return Level.GetPieceAt<Track>(new Vector2i(x, y)); }
	static AutoSizeCamera Camera { get { return Object.FindObjectOfType<AutoSizeCamera>(); } }

	[Fact]
	public void ADragLaysTrackThroughTheCrossingUpToTheLockedExitAndItIsSavedAndRestored()
	{
		using (var session = Play())
		{
			// By the class's mapping, (352,360) is tile (0,2) and (1024,360) is tile (7,2). The
			// crossing at 3 and the locked exit at 6 keep their own types, so only x 0, 1, 2, 4
			// and 5 are checked as straight.
			session.Run("drag Level 352 360 1024 360", "wait 0.5");
			Assert.All(new[] { 0, 1, 2, 4, 5 }, x => Assert.Equal(TrackType.Straight, At(x, 2).type));
			Assert.Contains("\"levelStatesKeys\":[\"", session.File("profile_1", "progress"));
			// A second Start in the same session reopens Level 1, and (5,2) is read back as
			// straight.
			session.Start("--start-in", "Level 1").Run("wait 7");
			Assert.Equal(TrackType.Straight, At(5, 2).type);
		}
	}

	[Fact]
	public void EachLevelKeepsItsOwnDrawing()
	{
		using (var session = Play())
		{
			session.Run("drag Level 352 360 1024 360", "wait 0.5");
			session.Start("--start-in", "Level 3").Run("wait 7");
			// Level 3 opens without Level 1's drawing. After one drag there, the saved key list
			// holds exactly two keys, one for each level drawn in.
			Assert.Null(At(1, 2));
			session.Run("drag Level 352 360 544 360", "wait 0.5");
			Assert.Matches("\"levelStatesKeys\":\\[\"\\w+\",\"\\w+\"\\]", session.File("profile_1", "progress"));
		}
	}

	[Fact]
	public void DrawingTurnsCornersPassesAWormholeAndStopsAtTheRock()
	{
		using (var session = Play())
		{
			// The first drag runs from tile (0,2) to (0,1), giving two curves. The second runs
			// from (0,1) to (5,1) through the wormhole at (4,1).
			session.Run("drag Level 352 360 352 456", "drag Level 352 456 832 456", "wait 0.5");
			Assert.Equal(TrackType.Curved, At(0, 2).type);
			Assert.Equal(TrackType.Curved, At(0, 1).type);
			Assert.Equal(TrackType.Partial, At(4, 4).type); // out of the twin at (2,4)
			session.Run("drag Level 544 456 544 552", "wait 0.5"); // from the middle of the line up to the rock
			// (544,456) is tile (2,1) and (544,552) is the rock's tile (2,0), so no track is laid
			// on the rock and the end stays at (2,1).
			Assert.Null(At(2, 0));
			Assert.Equal(TrackType.Partial, At(2, 1).type);
		}
	}

	[Fact]
	public void DraggingBackTakesTrackUpAndTheArrowKeysExtendTheEndSavedWhenIdle()
	{
		using (var session = Play())
		{
			// The pointer goes from tile (0,2) to (4,2) and back to (1,2). The tiles it passes
			// over on the way back are taken up, leaving a partial end at (1,2).
			session.Run("drag Level 352 360 736 360", "drag Level 736 360 448 360", "wait 0.5");
			Assert.Equal(TrackType.Partial, At(1, 2).type);
			Assert.Null(At(2, 2));
			// Horizontal+ extends the end by one tile to (2,2). The four idle seconds before the
			// restart let that change be saved and read back.
			session.Run("key Horizontal+", "wait 4");
			session.Start("--start-in", "Level 1").Run("wait 7");
			Assert.Equal(TrackType.Partial, At(2, 2).type);
		}
	}

	[Fact]
	public void TheCameraFramesTheLevelPansAndSpringsBackAndZoomsAroundThePointer()
	{
		using (var session = Play())
		{
			// The camera starts at OptimalScale, compared to four decimal places.
			Assert.Equal(Camera.OptimalScale, Camera.Scale, 4);
			// A right drag moves Offset away from zero, and three seconds later it has sprung back
			// to a length under 1.
			session.Run("rdrag Level 640 360 340 200");
			Assert.NotEqual(Vector2.zero, Camera.Offset);
			session.Run("wait 3");
			Assert.True(Camera.Offset.magnitude < 1);
			// Zooming in at (1000,600), right of and below (640,360), shifts Offset positive in
			// both axes.
			session.Run("scroll 8 1000 600", "wait 1");
			Assert.True(Camera.Scale > Camera.OptimalScale);
			Assert.True(Camera.Offset.x > 0 && Camera.Offset.y > 0);
		}
	}

	[Fact]
	public void OnAPhoneTwoFingersPinch()
	{
		using (var session = Play("--platform", "Android"))
		{
			float before = Camera.Scale;
			session.Run("touch Level 540 360 740 360 340 360 940 360", "wait 1");
			Assert.True(Camera.Scale > before);
		}
	}

	[Fact]
	public void APressOnAPieceSquashesItWithItsDefaultSoundAndNoIndicator()
	{
		using (var session = Play())
		{
			var squashed = new System.Collections.Generic.List<Transform>();
			Level.GetComponent<Squasher>().onSquash.AddListener(squashed.Add);
			// A press that does not move, at (160,360), is tile (-2,2), where the locomotive is.
			session.Run("drag Level 160 360 160 360");
			Assert.Equal("Locomotive", squashed.Single().name);
			Assert.True(session.Printed("Audio Level: piece_squash"));
			Assert.False(GameObject.Find("Active Tile Indicator"));
			// (544,552) is the rock's tile (2,0). The rock is squashed as well, but piece_squash
			// is still logged only once.
			session.Run("drag Level 544 552 544 552");
			Assert.Equal(2, squashed.Count);
			Assert.Equal(1, session.Log.Count(line => line.Contains("piece_squash"))); // the rock plays its own
		}
	}
}
