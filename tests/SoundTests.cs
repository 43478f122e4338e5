using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using static Setup;

// Music and sound effects through SceneAudio, TatMusic and the Tat sound pool on the example's level.
public class SoundTests
{
	static AudioSource Playing(AudioClip clip)
	{
		return Array.Find(UnityEngine.Object.FindObjectsOfType<AudioSource>(), s => s.clip == clip && s.isPlaying);
	}

	static AudioSource Music()
	{
		return TatManager.Instance.GetComponent<AudioSource>();
	}

	// The level's WorldBGM track starts through SceneAudio; a walking critter's footstep event plays at its feet.
	[Fact]
	public void LevelMusicStartsAndWalkingCrittersStepAudibly()
	{
		Load();
		var step = ScriptableObject.CreateInstance<TatSound>();
		step.clips = new[] { new AudioClip { length = 0.2f } };
		ObjectRegistry.friendlyCritters[0].soundConfig.footstep = step;
		AudioSource heard = null;
		for (int i = 0; i < 300 && heard == null; i++) {
			EngineHost.Frame();
			heard = Playing(step.clips[0]);
		}

		Assert.NotNull(heard);
		Assert.Contains(ObjectRegistry.friendlyCritters, c => c.isOnGround && Vector2.Distance(c.transform.position, heard.transform.position) < 0.1f);
		Assert.Equal(MusicSoundBank.TrackList.World1, TatMusic.Instance.currentLevel);
		Assert.Same(TatMusic.Instance.bank.GetClip(MusicSoundBank.TrackList.World1), Music().clip);
		Assert.True(Music().isPlaying);
		Assert.Equal(1f, Music().volume);
		Assert.Empty(EngineHost.Errors);
	}

	// A second WorldBGM replaces the first, whose destruction leaves the new one in place.
	[Fact]
	public void ASecondWorldBGMStaysTheInstance()
	{
		Load();
		WorldBGM second = null;
		EngineHost.Build(() => second = Layouts.Make<WorldBGM>("WorldBGM2"));
		EngineHost.Frame();
		Assert.Same(second, WorldBGM.instance);
	}

	// A death fades the effects out for the restart but not the music, which plays on into the new attempt.
	[Fact]
	public void RestartFadesOnlyTheEffectsAndTheMusicPlaysOn()
	{
		Load();
		EngineHost.Run(2f);
		AudioClip track = Music().clip;
		ObjectRegistry.friendlyCritters[0].Die(WalkyDude.DeathType.DeathArea);
		EngineHost.Run(3.2f);
		Assert.Equal(0f, TatGroupFader.Instance.SFXVolume);
		Assert.Equal(1f, Music().volume);
		EngineHost.Run(2f);

		Assert.True(GameController.instance.IsRetry);
		Assert.Equal(1f, TatGroupFader.Instance.SFXVolume);
		Assert.Same(track, Music().clip);
		Assert.True(Music().isPlaying);
	}

	// Music muted in the settings stays silent through a scene's fade-in.
	[Fact]
	public void MutedMusicStaysSilentThroughTheFadeIn()
	{
		Load(Scenes.TITLE);
		GameModel.instance.MuteMusic = true;
		AudioLibrary.UpdateMute();
		SceneManager.LoadScene(Scenes.LEVELSIMPLEINTRO);
		EngineHost.Run(1f);

		Assert.True(Music().isPlaying);
		Assert.Equal(0f, Music().volume);
		Assert.Equal(1f, TatGroupFader.Instance.SFXVolume);
	}

	// With the effects muted, aiming a cut starts no rotation sound.
	[Fact]
	public void MutedEffectsKeepTheAimedCutSilent()
	{
		Load();
		TatSound rotate = Sound(true);
		AudioLibrary.instance.splitRotateStart = rotate;
		GameModel.instance.MuteSFX = true;
		Drag(new Vector2(0f, 3f), new Vector2(0f, -3f), -1f);
		Assert.True(GameController.instance.inputSystem.splitState.IsValid);
		Assert.Null(Playing(rotate.clips[0]));
	}

	static TatSound Sound(bool loop = false)
	{
		var sound = ScriptableObject.CreateInstance<TatSound>();
		sound.clips = new[] { new AudioClip { length = 0.5f } };
		sound.loop = loop;
		return sound;
	}

	// A moving platform starts its loop as it sets off, feeds it its speed, knocks at the waypoint and stops the loop once still.
	[Fact]
	public void MovingPlatformLoopsWhileItMovesAndStopsWhenItHalts()
	{
		Load();
		var sounds = ScriptableObject.CreateInstance<MovingPlatformAudioLibrary>();
		sounds.startSFX = Sound();
		sounds.loopSFX = Sound(true);
		sounds.stopSFX = Sound();
		sounds.impactSFX = Sound();
		sounds.useModifier = true;
		sounds.speedModifier = new SoundSpeedModifier { scaler = 10f, smooth = true, smoothTimeAccel = 0.1f };
		WaypointMover mover = null;
		EngineHost.Build(() => {
			mover = Layouts.Make<WaypointMover>("Platform");
			mover.gameObject.AddComponent<MovingPlatformAudio>().audioConfig = sounds;
			mover.loop = false;
			mover.distancePerSecond = 3f;
			mover.waypoints.Add(Layouts.Make<MovingPlatformWaypoint>("End"));
			mover.waypoints[0].transform.position = new Vector3(6f, 0f);
			mover.waypoints[0].hasImpact = true;
		});
		EngineHost.Run(0.4f);
		Assert.NotNull(Playing(sounds.startSFX.clips[0]));
		Assert.InRange(Playing(sounds.loopSFX.clips[0]).GetComponent<TatInstance>().InputParameter01, 0.4f, 0.6f);
		Assert.Null(Playing(sounds.stopSFX.clips[0]));
		EngineHost.Run(1.7f);
		Assert.NotNull(Playing(sounds.impactSFX.clips[0]));
		Assert.NotNull(Playing(sounds.stopSFX.clips[0]));
		EngineHost.Run(0.6f);
		Assert.Null(Playing(sounds.loopSFX.clips[0]));
		Assert.Empty(EngineHost.Errors);
	}

	// On a win the ship's engine loop starts with the takeoff, its input follows the ship's speed, and it stops after.
	[Fact]
	public void ShipEngineFollowsTheShipsSpeedOnTakeoff()
	{
		Load();
		TatSound engine = Sound(true);
		AudioLibrary.instance.saucerEngineBypassFade = engine;
		EngineHost.Run(3f);
		GameController.instance.spaceship.rtpcSpeedModifier.scaler = 10f;
		GameController.instance.WinLevel();
		EngineHost.Run(2.5f);
		RTPCSpeedModifier rtpc = GameController.instance.spaceship.rtpcSpeedModifier;
		Assert.InRange(rtpc.value, 0.5f, 1f);
		Assert.Equal(rtpc.value, Playing(engine.clips[0]).GetComponent<TatInstance>().InputParameter01);
		EngineHost.Run(2.5f);
		Assert.Null(Playing(engine.clips[0]));
		Assert.Empty(EngineHost.Errors);
	}
}
