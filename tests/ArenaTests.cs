/*
 * Runs the single-player arena from Program.Arena with one player controller at a time and steps
 * the engine frame by frame through Frames.Run. It checks that a saber hit on the dummy scores
 * 100, lengthens the saber, widens the camera and then decays, that the earlier controllers move
 * straight up for W, and that the random scripts pick sprites from their own arrays.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

// The engine stand-in keeps one scene and one network per process, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public static class Frames {
	/// <summary>
	/// Each frame advances the engine by deltaTime, 0.02 s by default, so 50 frames make one second
	/// of game time.
	/// </summary>
	public static void Run(int count, float deltaTime = 0.02f) {
		for (int i = 0; i < count; i++) Engine.Frame(deltaTime);
	}
}

public class ArenaTests {
	[Fact]
	public void SaberOnTheDummyScoresGrowsTheSaberAndCameraThenDecays() {
		GameObject player = Program.Arena(typeof(PlayerController));
		Transform saber = player.GetComponentInChildren<GenericLightsaberScript>().transform;
		Frames.Run(1);
		float length = saber.localScale.y, size = Camera.main.orthographicSize;
		Input.Press(KeyCode.D);
		// Holds D for at most 50 frames and stops as soon as any score appears, so the test
		// doesn't depend on the exact frame of the hit.
		for (int i = 0; i < 50 && ScoreManager.score == 0; i++) Frames.Run(1);
		Input.Release(KeyCode.D);
		Assert.Equal(100, ScoreManager.score);
		Frames.Run(1);
		Assert.Equal("Score: 100", Object.FindObjectsOfType<Text>()[0].text);
		Assert.True(saber.localScale.y > length);
		Assert.True(Camera.main.orthographicSize > size);
		// After the hit, 21 frames at 0.02 s are 0.42 s, so the range 97 to 99 allows for one to
		// three decay steps of one point each.
		Frames.Run(20);
		Assert.InRange(ScoreManager.score, 97, 99);
	}

	[Theory]
	[InlineData(typeof(ObjectController))]
	[InlineData(typeof(CopyofObjectController))]
	[InlineData(typeof(PlayerMotor))]
	public void EarlierControllersMoveUpForW(Type controller) {
		GameObject player = Program.Arena(controller);
		Input.Press(KeyCode.W);
		Frames.Run(10);
		Assert.True(player.transform.position.y > 0.5f);
		// The precision argument compares to three decimal places: W must move straight up, with
		// no sideways drift.
		Assert.Equal(0, player.transform.position.x, 3);
	}

	[Fact]
	public void RandomLooksPickASpriteOfTheirArrays() {
		GameObject player = Program.Arena(typeof(PlayerMotor));
		var character = GameObject.Find("Follower").GetComponent<RandomCharacterScript>();
		var saber = player.GetComponentInChildren<RandomLightsaberScript>();
		Assert.Contains(character.ChctrSprRend.sprite, character.ChctrSprites);
		Assert.Contains(saber.lghtSprRend.sprite, saber.lghtSprites);
	}
}
