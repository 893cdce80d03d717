/*
 * Calls Level's track methods directly on Level 1 and checks what they return and leave on the
 * grid. Connect extends or turns a track end and lays a new end, and Disconnect shrinks it back.
 * Both refuse a blocked, locked or off-grid move and change nothing. FindPath returns the shortest
 * unblocked route within a step limit, or null. Each test starts a fresh session in Level 1 and
 * waits one second first.
 */
using System.Linq;
using UnityEngine;
using Xunit;

// Level's track rules, on Level 1 (see LevelTests): the end at (0,2) points left into the locked tunnel mouth.
public class LevelRulesTests
{
	static Level Level { get { return Object.FindObjectOfType<Level>(); } }
	static Track At(int x, int y) { return Level.GetPieceAt<Track>(new Vector2i(x, y)); }
	static Session Play() { return new Session().Start("--start-in", "Level 1").Run("wait 1"); }

	[Fact]
	public void ConnectTurnsEndsIntoStraightsAndCurvesAndLaysNewEnds()
	{
		using (Play())
		{
			// Connecting (0,2) to the right makes it straight and lays a new end at (1,2) that
			// points left, back toward it.
			Assert.True(Level.Connect(new Vector2i(0, 2), Vector2i.right));
			Assert.Equal(TrackType.Straight, At(0, 2).type);
			Assert.Equal(Vector2i.left, At(1, 2).direction);
			// Up lowers y here: connecting (1,2) up bends it into a curve and lays the new end at
			// (1,1), which points down.
			Assert.True(Level.Connect(new Vector2i(1, 2), Vector2i.up));
			Assert.Equal(TrackType.Curved, At(1, 2).type);
			Assert.True(At(1, 2).Connected(Vector2i.left) && At(1, 2).Connected(Vector2i.up));
			Assert.Equal(Vector2i.down, At(1, 1).direction);
			// Both connects form one undo group, and pushing again straight away returns false.
			Assert.True(Level.PushUndoGroup());
			Assert.False(Level.PushUndoGroup());
		}
	}

	[Theory]
	[InlineData(1, 0, 1, 0)]  // into the rock
	[InlineData(0, 0, 0, -1)] // off the grid
	[InlineData(6, 1, 0, 1)]  // into the locked exit track from the side
	[InlineData(4, 0, 0, 1)]  // through the wormhole out past the grid's edge
	public void ConnectRefusesAndChangesNothing(int x, int y, int dx, int dy)
	{
		using (Play())
		{
			// Tracks are counted before and after to show that a refused connect adds or removes
			// nothing.
			int tracks = Level.Pieces.Count(p => p is Track);
			Assert.False(Level.Connect(new Vector2i(x, y), new Vector2i(dx, dy)));
			Assert.Equal(tracks, Level.Pieces.Count(p => p is Track));
			Assert.Equal(TrackType.Partial, At(0, 2).type);
		}
	}

	[Fact]
	public void AWormholeLinksToTheTileBeyondItsTwinAndACrossingKeepsItsShape()
	{
		using (Play())
		{
			// Going right from (3,1) enters the wormhole at (4,1). The new end appears at (3,4),
			// just past the twin at (2,4), and points left back at it, while (3,1) still reports a
			// link to (4,1).
			Assert.True(Level.Connect(new Vector2i(3, 1), Vector2i.right));
			Assert.Equal(Vector2i.left, At(3, 4).direction);
			Assert.True(Level.IsConnected(new Vector2i(3, 1), new Vector2i(4, 1)));
			Assert.True(Level.Connect(new Vector2i(2, 2), Vector2i.right));
			Assert.True(Level.Disconnect(new Vector2i(2, 2), Vector2i.right));
			// Laying and then removing a track through (3,2) leaves the crossing there as it was.
			Assert.Equal(TrackType.Crossing, At(3, 2).type);
			Assert.Null(At(2, 2));
		}
	}

	[Fact]
	public void DisconnectShrinksTracksAndRefusesLockedOrMissingLinks()
	{
		using (Play())
		{
			Level.Connect(new Vector2i(0, 2), Vector2i.right);
			// Left of (0,2) is the locked tunnel mouth, and (1,2) has no upward link, so both
			// calls fail.
			Assert.False(Level.Disconnect(new Vector2i(0, 2), Vector2i.left));
			Assert.False(Level.Disconnect(new Vector2i(1, 2), Vector2i.up));
			Assert.True(Level.Disconnect(new Vector2i(0, 2), Vector2i.right));
			Assert.Null(At(1, 2));
			Assert.Equal(TrackType.Partial, At(0, 2).type);
			Assert.Equal(Vector2i.left, At(0, 2).direction);
		}
	}

	[Fact]
	public void FindPathTakesTheShortestFreeWayOrNone()
	{
		using (Play())
		{
			var path = Level.FindPath(new Vector2i(1, 0), new Vector2i(3, 0), 4).ToList();
			Assert.Equal(4, path.Count); // around the rock
			Assert.Equal(new Vector2i(3, 0), path.Last());
			// The detour around the rock needs four steps, so a limit of 3 gives null rather than
			// a shorter path.
			Assert.Null(Level.FindPath(new Vector2i(1, 0), new Vector2i(3, 0), 3));
			Assert.True(Level.IsBlocked(new Vector2i(2, 0)) && Level.IsBlocked(new Vector2i(-1, 0)) && !Level.IsBlocked(new Vector2i(3, 2)));
		}
	}
}
