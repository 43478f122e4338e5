/*
 * Plays start, loop and stop sounds for a moving object by checking its position each LateUpdate.
 * Moving past a threshold starts the sounds once. Staying still for more than NUM_STOP_FRAMES
 * frames stops them, so brief pauses do not cut the loop. While the loop plays and the config asks
 * for it, a cloned SoundSpeedModifier updates the loop from the position. Muting silences the loop
 * and skips the start and stop one-shots.
 */
using UnityEngine;

public class MovingPlatformAudio : MonoBehaviour {

	/// <summary>
	/// This is compared with a squared 2D distance, so the real threshold is about 0.0316 units of
	/// movement per frame.
	/// </summary>
	private const float MINIMUM_MOVE_DIST = 0.001f;
	private const int NUM_STOP_FRAMES = 4;

	public MovingPlatformAudioLibrary audioConfig;

	public bool debugLog = false;

	Transform xform;
	Vector3 lastPosition;

	SoundSpeedModifier audioSpeedModifier;

	TatInstance loopSound;
	bool isStarted = false;
	int stoppedFrames;

	void Awake()
	{
		xform = transform;

		if (audioConfig != null 
			&& audioConfig.loopSFX != null)
		{
			// A clone gives each platform its own modifier state instead of sharing the asset's.
			audioSpeedModifier = audioConfig.speedModifier.Clone();
		}
	}

	// Use this for initialization
	void Start ()
	{
		lastPosition = xform.position;
	}

	bool _isMuted;
	public bool IsMuted
	{
		get
		{
			return _isMuted;
		}
		set
		{
			if (_isMuted != value)
			{
				if (loopSound != null)
				{
					// The loop volume is only touched when the muted state actually changes.
					loopSound.SetVolumeMultiplier(value ? 0f : 1f);
				}
			}
			_isMuted = value;
		}
	}

	void LateUpdate()
	{
		Vector3 pos = xform.position;

		// The cast to Vector2 drops z, so pure depth motion does not count as moving.
		if (((Vector2)(pos - lastPosition)).sqrMagnitude > MINIMUM_MOVE_DIST)
		{
			if (!isStarted)
			{
				isStarted = true;
				StartSFX();
			}
			stoppedFrames = 0;
		}
		else
		{
			stoppedFrames++;
			// With NUM_STOP_FRAMES at 4, the sounds stop on the fifth still frame in a row.
			if (stoppedFrames > NUM_STOP_FRAMES && isStarted)
			{
				isStarted = false;
				StopSFX();
			}
		}

		if (loopSound != null && audioConfig.useModifier)
		{
			audioSpeedModifier.Update(pos, loopSound);
		}

		lastPosition = pos;
	}

	public void StartSFX()
	{
		if (debugLog)
		{
			Debug.Log("StartSFX " + name, this);
		}
		// Returning while a loop exists stops a second loop from stacking on the first.
		if (audioConfig == null || loopSound != null)
			return;

		if (audioConfig.startSFX != null && !IsMuted)
		{
			this.SFXTrigger(audioConfig.startSFX);
		}

		if (audioConfig.loopSFX != null)
		{
			loopSound = this.SFXTriggerTracked(audioConfig.loopSFX);

			if (audioConfig.useModifier)
			{
				audioSpeedModifier.Init(xform.position);
			}

			if (loopSound != null)
			{
				if (IsMuted)
				{
					loopSound.SetVolumeMultiplier(0f);
				}
			}
		}
	}

	public void StopSFX()
	{
		if (debugLog)
		{
			Debug.Log("StopSFX " + name, this);
		}
		if (audioConfig == null)
			return;

		if (audioConfig.stopSFX != null && !IsMuted)
		{
			this.SFXTrigger(audioConfig.stopSFX);
		}

		if (loopSound != null)
		{
			if (audioConfig.useModifier)
			{
				audioSpeedModifier.Reset();
			}
			// The loop fades out over the global default time instead of cutting off.
			loopSound.Stop(Globals.instance.rtpcFadeoutDefault);
			loopSound = null;
		}
	}

	public void Impact()
	{
		this.SFXTrigger(audioConfig.impactSFX);
	}
}
