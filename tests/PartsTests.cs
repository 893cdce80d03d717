/*
 * Starts the game host in a level, on the map or in a menu, drives it with text commands such as
 * wait, click and drag, and then reads scene components by name to check what individual level
 * parts, buttons and the map layout do. Each test opens a fresh Session in a using block, so its
 * data folder is removed afterwards. Session.Run asserts that no engine exceptions occurred after
 * each batch of commands, so a failing command fails the test at that step rather than later.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class PartsTests
{
	[Fact]
	public void TheLevelsPartsDoTheirWork()
	{
		// Twenty-one seconds of play let the level's parts settle before they are inspected; the
		// same session is driven further below, so its state carries across the steps.
		using (var session = new Session().Start("--start-in", "Level 1").Run("wait 21"))
		{
			// DefaultIfEmpty turns an empty trigger list into a single null, so an animator that
			// fired no trigger fails Assert.Contains instead of passing with nothing to check.
			foreach (var name in new[] { "Locomotive", "Carriage" })
				Assert.All(Session.Find<Animator>(name).triggers.DefaultIfEmpty(), t => Assert.Contains(t, new[] { "trigger_idle02", "trigger_idle03" }));
			// The third argument is the decimal precision, so the curve length must round to
			// 1.000.
			Assert.Equal(1, Session.Find<TrackCurve>("Tunnel Curve").Length, 3);
			var a = Session.Find<Wormhole>("Wormhole A");
			// Checking both directions requires the pairing to be mutual, not just one wormhole
			// pointing at the other.
			Assert.Same(a, Session.Find<Wormhole>("Wormhole B").Twin);
			Assert.Same(Session.Find<Wormhole>("Wormhole B"), a.Twin);

			var hold = Session.Find<HoldButton>("Speed Button");
			var seen = new List<string>();
			// The listeners record Down at the moment each event fires, so the expected list shows
			// it already true inside the down event and already false inside the up event.
			hold.onPointerDown.AddListener(() => seen.Add("down " + hold.Down));
			hold.onPointerUp.AddListener(() => seen.Add("up " + hold.Down));
			session.Run("click Speed Button");
			Assert.Equal(new[] { "down True", "up False" }, seen);

			// The rock plays its own squash sounds instead of the default ones; the door has none.
			seen.Clear();
			// Squashed targets are recorded by name in the order the two drags hit them; each drag
			// starts and ends on the same point and so acts as a tap.
			Session.Find<Squasher>("Level").onSquash.AddListener(t => seen.Add(t.name));
			session.Run("drag Level 544 552 544 552", "drag Level 1024 360 1024 360");
			Assert.Equal(new[] { "Rock 2,0", "Exit Door" }, seen);
			// Assert.Single fails on zero or on two matching lines, so exactly one of the two
			// squashes may have logged the default sound.
			Assert.Single(session.Log, l => l.Contains("piece_squash"));

			var beam = GameObject.Find("Exit Beam Mesh");
			// Open(0) starts the door opening directly; 0.2 seconds later the beam must be
			// mid-shrink, and after 0.7 seconds in total fully collapsed and deactivated.
			Session.Find<Door>("Exit Door").Open(0);
			session.Run("wait 0.2");
			Assert.InRange(beam.transform.localScale.y, 0.01f, 0.99f);
			session.Run("wait 0.5");
			Assert.False(beam.activeSelf);
			Assert.Equal(0, beam.transform.localScale.y);
		}
	}

	[Fact]
	public void TheStickersGetTheirNoiseTilt()
	{
		using (new Session().Start("--start-in", "Level 2").Run("wait 1"))
		{
			var position = GameObject.Find("Locomotive").transform.position;
			// The expected tilt: Perlin noise at the locomotive's x and z, which lies between 0
			// and 1, scaled to the range -20 to 20 degrees.
			float tilt = Mathf.PerlinNoise(position.x, position.z) * 40 - 20;
			// Rules out a tilt that rounds to zero, which would let unrotated stickers pass.
			Assert.NotEqual(0, tilt, 1);
			// DeltaAngle compares across the wrap, so an eulerAngles.z of 350 matches a tilt of
			// -10.
			foreach (var name in new[] { "sticker", "sticker2" })
				Assert.Equal(0, Mathf.DeltaAngle(GameObject.Find(name).transform.eulerAngles.z, tilt), 3);
		}
	}

	[Fact]
	public void TheMapFitsItsVisibleIcons()
	{
		// The expected size follows from the bounds in the comment below: 260 - (-60) = 320 plus
		// 100 on each side gives 520, and 460 - (-160) = 620 plus 200 gives 820.
		using (new Session().Save("profile_1", "\"completedLevels\":[0,1,2]").Start().Run("wait 1", "click Slot 1", "wait 4"))
		{
			// Levels 1 to 5 show: x -60 to 260 and y -160 to 460, with 100 padding, centred.
			Assert.Equal(new Vector2(520, 820), Session.Find<RectTransform>("Map").sizeDelta);
			Assert.Equal(new Vector2(-100, 150), Session.Find<RectTransform>("Level 1 Icon").anchoredPosition);
		}
	}

	[Theory]
	[InlineData("Android", true)]
	[InlineData("LinuxPlayer", false)]
	public void OnMobileAPressOnAButtonsOuterHitboxPressesIt(string platform, bool mobile)
	{
		using (var session = new Session().Save("profile_1", "\"completedLevels\":[0]").Start("--platform", platform).Run("wait 1", "click Slot 1", "wait 4", "click Menu Button", "wait 2"))
		{
			var menu = Object.FindObjectOfType<OptionsMenu>();
			var button = GameObject.Find("Open Settings").transform.position;
			string point = (int)button.x + " " + (int)(button.y - 35); // below the button, inside its hitbox
			// A drag that starts and ends at one point is a press; it lands 35 units below the
			// button's position, inside the larger hitbox but not on the button itself.
			session.Run("drag Options Menu " + point + " " + point, "wait 2");
			// On mobile the press opens the settings and the menu stays up; on the desktop player
			// it misses, and both values are false.
			Assert.Equal(mobile, menu.settings.interactable);
			Assert.Equal(mobile, menu.isActiveAndEnabled);
		}
	}
}
