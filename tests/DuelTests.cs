/*
 * Drives a two-player duel from Program.Duel: the test plays the local player through key presses
 * and frames, and moves or toggles the remote player directly. It checks a saber hit on the other
 * player, joining to watch and P to play or leave, dummy and wall hits, one-point score decay and
 * arrow-key turning with K.
 */
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

public class DuelTests {
	/// <summary>
	/// Both players come from Program.Duel at the start of each test and are shared by the helpers
	/// below.
	/// </summary>
	NetworkPlayerController local, remote;

	// Both players joined (watching) and pressed P; the mouse points straight up.
	void BothPlaying() {
		(local, remote) = Program.Duel();
		// The camera stub's screen is 800 by 600, so (400, 600) is the middle of the top edge,
		// straight above the screen's centre.
		Input.mousePosition = new Vector3(400, 600, 0);
		Frames.Run(1);
		remote.CmdToggleActive();
		Tap(KeyCode.P);
		remote.CmdToggleActive();
	}

	/// <summary>
	/// Press and release each get a frame of their own, so the key is down for one whole frame and
	/// up before the next step.
	/// </summary>
	static void Tap(KeyCode key) {
		Input.Press(key);
		Frames.Run(1);
		Input.Release(key);
		Frames.Run(1);
	}

	/// <summary>
	/// The camera's target is the player while watching and the saber holder while playing, as
	/// JoiningWatchesAndPTogglesPlay checks.
	/// </summary>
	Transform Target => Camera.main.GetComponent<FollowObject>().playerTransform;

	[Fact]
	public void SaberHitOnTheOtherPlayerScoresAndSendsThemToWatch() {
		BothPlaying();
		float length = local.lightsaber.transform.localScale.y, size = Camera.main.orthographicSize;
		// Putting the remote holder on the local saber makes their colliders overlap in the next
		// physics step.
		remote.lightsaberHolder.transform.position = local.lightsaber.transform.position;
		Frames.Run(3);
		Assert.Equal(100, local.score);
		Assert.Equal(100, local.hiscore);
		Assert.False(remote.lightsaberHolder.activeSelf);
		// Compared through ToString, so the positions need only match as printed.
		Assert.Equal(new Vector3(-100, -1000, 0).ToString(), remote.lightsaberHolder.transform.position.ToString());
		Assert.Equal(0, remote.score);
		Assert.Equal("Score: 100", Object.FindObjectsOfType<Text>()[0].text);
		Assert.True(local.lightsaber.transform.localScale.y > length);
		Assert.True(local.lightsaberHolder.GetComponent<CapsuleCollider2D>().size.y > 2.56f);
		Assert.True(Camera.main.orthographicSize > size);
	}

	[Fact]
	public void JoiningWatchesAndPTogglesPlay() {
		(local, remote) = Program.Duel();
		Frames.Run(1);
		Assert.False(local.lightsaberHolder.activeSelf);
		Assert.Same(local.transform, Target);
		Tap(KeyCode.P);
		Assert.True(local.lightsaberHolder.activeSelf);
		Assert.True(local.follower.activeSelf);
		Assert.Same(local.lightsaberHolder.transform, Target);
		Vector3 spawn = local.lightsaberHolder.transform.position;
		Assert.InRange(spawn.x, -60, 60);
		Assert.InRange(spawn.y, -60, 60);
		// A nonzero score before the next P shows that leaving play resets it to 0.
		local.Networkscore = 50;
		Tap(KeyCode.P);
		Assert.Equal(0, local.score);
		Assert.False(local.lightsaberHolder.activeSelf);
		Assert.Equal(new Vector3(-100, -1000, 0).ToString(), local.lightsaberHolder.transform.position.ToString());
		Assert.Same(local.transform, Target);
	}

	[Fact]
	public void DummyHitScoresWithoutHiscoreAndWallHitTurnsThatWallOff() {
		BothPlaying();
		// The remote holder is moved far off so that only the dummy can be hit.
		remote.lightsaberHolder.transform.position = new Vector3(50, 50, 0);
		// Placed 1.5 units below the dummy; the hit must score but leave hiscore at 0, unlike a
		// hit on the other player.
		local.lightsaberHolder.transform.position = GameObject.Find("Dummy").transform.position - new Vector3(0, 1.5f, 0);
		Frames.Run(1);
		Assert.Equal(100, local.score);
		Assert.Equal(0, local.hiscore);
		Assert.True(remote.lightsaberHolder.activeSelf);

		local.lightsaberHolder.transform.position = new Vector3(20, 0, 0);
		// The wall is centred 1.5 units above the holder at (20, 0); the game is expected to
		// ignore collisions between this wall and the blade after the hit.
		Collider2D wall = Program.Make("Wall", null, "localPosition", new Vector3(20, 1.5f, 0), "tag", "Wall", typeof(BoxCollider2D)).GetComponent<Collider2D>();
		var blade = local.lightsaberHolder.GetComponent<CapsuleCollider2D>();
		Assert.False(Physics2D.GetIgnoreCollision(wall, blade));
		Frames.Run(1);
		Assert.True(Physics2D.GetIgnoreCollision(wall, blade));
		// The score may have decayed since the dummy hit, and the wall must not raise it above
		// 100.
		Assert.True(local.score <= 100);
	}

	[Fact]
	public void ScoreDecaysOneEveryFifthOfASecondDownToZero() {
		BothPlaying();
		local.Networkscore = 3;
		// 12 frames are 0.24 s, one decay step at 0.2 s; 50 more take one second, enough to bring
		// 2 to 0 and keep it there.
		Frames.Run(12);
		Assert.Equal(2, local.score);
		Frames.Run(50);
		Assert.Equal(0, local.score);
	}

	[Fact]
	public void KTurnsTheSaberWithTheArrowKeys() {
		BothPlaying();
		Input.Press(KeyCode.LeftArrow);
		Frames.Run(25);
		// Adding 1 and wrapping at 360 accepts 359 to 1 degrees: without K, LeftArrow leaves the
		// saber unturned.
		Assert.InRange((local.lightsaberHolder.transform.rotation.eulerAngles.z + 1) % 360, 0, 2);
		Tap(KeyCode.K);
		Assert.True(local.keyRotate);
		Frames.Run(25);
		Input.Release(KeyCode.LeftArrow);
		// With K on, the same half second of LeftArrow turns the saber about half a circle.
		Assert.InRange(local.lightsaberHolder.transform.rotation.eulerAngles.z, 170, 200);
	}
}
