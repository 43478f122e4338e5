/*
 * Drives a saucer through its level. LevelLoaded poses it, and LevelStartSequence or
 * LandingSequence flies it down to the position recorded in Awake. SetEnabled plays the split or
 * unsplit animation, which hides or shows the boarded ShippyDude critters. TakeoffSequence lifts
 * it off and then hands over to FlyOffSequence or the AR controller. While doResplit is true,
 * ResplitSequence copies the ship position into the SplittableMesh and exit area every frame, so
 * the split effect follows the moving ship. Engine audio is a single TatInstance: ToggleShipAudio
 * starts it once, and stops and clears it.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using Spine.Unity;
using Spine;

// flying saucer object 
public class Spaceship : MonoBehaviour
{
    //settings
    public bool skipIntroAnim;

	/// <summary>
	/// Cached in Awake and read by later methods and by SpaceshipWobbler.Init, so it is null until
	/// Awake has run.
	/// </summary>
	[NonSerialized]
	public Transform xform; 

    public SkeletonAnimation spineAnim;
    /// <summary>
    /// Its IsCut, UnsplitPosition and MarkDynamic drive the split visuals, and SetFlying switches
    /// its renderer's sortingOrder.
    /// </summary>
    public SplittableMesh splittableMesh;
    public ShakeyShip shakeyShip;

	/// <summary>
	/// Update moves the container to follow the split position while the mesh is cut. The wobbler
	/// rotates it, and it stays hidden from the start of a landing until the final approach ends.
	/// </summary>
	public Transform critterQuarters;
	public Transform critterQuartersContainer;

    /// <summary>
    /// Its canDudesEnter is cleared while a split or unsplit animation plays and is set again by
    /// _Test when that animation finishes.
    /// </summary>
    public CritterExitArea exitArea;
    /// <summary>
    /// Enabled only while ToggleShipAudio has engine audio on, and then given the engine instance.
    /// </summary>
    public RTPCSpeedModifier rtpcSpeedModifier;

	/// <summary>
	/// Set by SpaceshipStartPosition.Awake. When it is present, LevelLoaded places the ship there
	/// and LevelStartSequence runs no approach.
	/// </summary>
	[NonSerialized]
	public SpaceshipStartPosition startPosition;
	[NonSerialized]
    public LandingBeacon landingBeacon;

    /// <summary>
    /// Duration and ease of the tween to takeoffPointOne; the waits after that tween are half this
    /// duration each.
    /// </summary>
    public SuperSimpleTweenSettings firstLiftoffTween;
    /// <summary>
    /// Used only when skipFlyoutTransition ends the takeoff with a tween to takeoffPointTwo.
    /// </summary>
    public SuperSimpleTweenSettings secondLiftoffTween;

    public Vector3 firstLiftoffDelta = new Vector3(0, 10, 0);
    public Vector3 secondLiftoffDelta = new Vector3(0, 30, 0);

    /// <summary>
    /// Returned unchanged by GetCritterSlot.
    /// </summary>
    public Vector3 critterSlotOffset;
    public Vector3 critterSlotRandomOffset;
    /// <summary>
    /// Overwritten in Awake with the spine child's local position. ResplitSequence adds it to the
    /// ship position to get the mesh's unsplit position.
    /// </summary>
    public Vector3 shipLocalOffset;

    /// <summary>
    /// Applied by SetFlying(true); SetFlying(false) restores normalSortOrder, which Awake reads
    /// from the mesh renderer.
    /// </summary>
    public int flyingSortOrder; 
    /// <summary>
    /// Given to every boarded critter when flying starts; SetFlying never lowers it again.
    /// </summary>
    public int critterFlyingSortOrder;
    [NonSerialized]
    public int normalSortOrder;

    /// <summary>
    /// splitAnimName plays when SetEnabled disables the ship, unsplitAnimName when it enables it,
    /// and splitLoopAnimName loops once the split has finished.
    /// </summary>
    public string splitAnimName;
    public string unsplitAnimName;
    public string splitLoopAnimName;

	// positions
	private Vector3 landingPosition;
	/// <summary>
	/// Holds the container's local position from Awake, shifted by 0.03 in z in AR mode. Update
	/// applies it either locally or on top of the split position.
	/// </summary>
	private Vector3 quartersOffset; 
	// critters

	public float critterSlotWidth; 
	public float zOffsetPerCritter = 0.001f;
	[NonSerialized]
	public List<ShippyDude> shipDudes = new List<ShippyDude> ();
	// some vars

	public float disableHideTime = 0.4f;

	/// <summary>
	/// Landing position plus hoverOffset. With the default offset of (0,-1,0), a landing at (5,2,0)
	/// gives a hover point of (5,1,0). LandingSequence tweens here before the final approach, and
	/// LevelLoaded starts an intro landing here.
	/// </summary>
	public Vector3 HoverPosition
	{
		get
		{
			return landingPosition + hoverOffset;
		}
	}

    /// <summary>
    /// Disabled in Awake, during takeoff and while split. Re-enabled after landing, unsplitting or
    /// a restart.
    /// </summary>
    public SpaceshipWobbler wobbler;

    /// <summary>
    /// When true, TakeoffSequence calls SetFlying(true) halfway through the first liftoff tween
    /// rather than at its start.
    /// </summary>
    [Tooltip("Hack so that the ship doesn't change depth at the wrong time on levels where it's submerged.")]
    public bool mightBeSubmerged;
	/// <summary>
	/// Swaps the mesh between its flying and normal sort orders. Critters are raised only when
	/// flying starts and are not lowered here.
	/// </summary>
	public void SetFlying(bool val)
	{
        splittableMesh.meshRenderer.sortingOrder = val ? flyingSortOrder : normalSortOrder;

        if (val)
        {
            foreach (ShippyDude dude in shipDudes)
            {
                dude.spineAnim.GetComponent<MeshRenderer>().sortingOrder = critterFlyingSortOrder;
            }
        }
	}

    /// <summary>
    /// Whether the mesh was dynamic at Awake. If so, SetEnabled and _Test leave its dynamic flag
    /// alone instead of marking it dynamic for the animation and static afterwards.
    /// </summary>
    bool alwaysDynamic;
	/// <summary>
	/// Records the pose placed in the scene before anything moves the ship. The current position
	/// becomes landingPosition, and the current sort order and offsets become the baselines that
	/// other methods restore.
	/// </summary>
	protected void Awake()	
    {
        alwaysDynamic = splittableMesh.isDynamic;

        rtpcSpeedModifier.enabled = false;

        wobbler.enabled = false;

		xform = transform; 

        normalSortOrder = splittableMesh.GetComponent<MeshRenderer>().sortingOrder;

        shipLocalOffset = spineAnim.transform.localPosition;
        quartersOffset = critterQuartersContainer.transform.localPosition;

		landingPosition = transform.position;
		
		if (GameController.instance != null)
			GameController.instance.spaceship = this;         

    }

    private void Start()
    {
        if (ARController.IsARMode)
        {
            // Done in Start, after Awake has stored the base offset, so the AR shift is added on
            // top of it.
            quartersOffset.z += 0.03f;
        }
    }

	/// <summary>
	/// When the mesh is cut, the container goes to the split manager's mapped point for the mesh's
	/// unsplit position plus quartersOffset, so critters ride the visible cut pieces. Otherwise it
	/// sits at its local offset.
	/// </summary>
	private void Update()
	{
        if (critterQuartersContainer != null)
        {
            // position the critter quarters 
            if (splittableMesh.IsCut)
            {
                if (GameController.instance != null && splittableMesh != null)
                {
                    Vector3 unsplitPosition = splittableMesh.UnsplitPosition;
                    Vector3 targPosition = GameController.instance.splitManager.GetSplitPosition(unsplitPosition);

                    critterQuartersContainer.position = targPosition + quartersOffset;
                }
            }
            else
            {
                critterQuartersContainer.localPosition = quartersOffset;
            }
        }
	}

	// critter 
	public bool canDudesEnter = true; 

    /// <summary>
    /// Excites each boarded critter, starts engine audio asking for the bypass-fade sound, and
    /// plays the liftoff sound at the spine transform.
    /// </summary>
    [ContextMenu("start takeoff sound")]
    public void OnTakeoffBegin()
    {        
        foreach (ShippyDude dude in shipDudes)
            dude.GetPumped();        

        // bypassFade matters only if no engine instance exists yet and the game is not in AR mode.
        ToggleShipAudio(true, true);

        AudioLibrary.instance.saucerLiftoff.Play(spineAnim.transform);
    }

	/// <summary>
	/// Called at the end of FlyOffSequence; stops and clears the engine audio.
	/// </summary>
	public void OnTakeoffEnd()
	{
       
        ToggleShipAudio(false);
	}	

	public Vector3 GetCritterSlot()
	{
		return critterSlotOffset;
	}

	/// <summary>
	/// Each time a critter boards, the list is re-sorted and slots reassigned before every critter
	/// moves, so critters already aboard shift to make room. The wobbler then gets a tap.
	/// </summary>
	public void AddShippyDude(ShippyDude dude)
	{
		shipDudes.Add (dude);
        ReassignCritterSlots();
		AllCrittersToSlots();
        wobbler.GetTapped();
	}	

	/// <summary>
	/// Sorts by current local x, then spreads slots evenly from -critterSlotWidth to
	/// +critterSlotWidth. With a width of 2 and three critters the step is 4/2 = 2, giving slots
	/// -2, 0 and 2. A single critter gets 0, and an empty list assigns nothing because the loop
	/// never runs.
	/// </summary>
	public void ReassignCritterSlots()
	{
		shipDudes.Sort (ShipDudeSorter);

		// ignore actual width
		// evenly spread them
		float newSlotX; 
		float currX = -critterSlotWidth; 

		if (shipDudes.Count == 1)
		{
			currX = 0;
			newSlotX = 0; 
		}
		else
		{			
			float totalWidth = critterSlotWidth * 2; 
			newSlotX = (1f / (shipDudes.Count - 1)) * totalWidth; 
		}
	
		for (int i = 0; i < shipDudes.Count; i++)
		{
			shipDudes[i].slotPosition = currX;
			currX += newSlotX;
		}
	}
	public void AllCrittersToSlots()
	{
        foreach (ShippyDude shippyDude in shipDudes)
            shippyDude.MoveToSlot();
	}
    int ShipDudeSorter(ShippyDude dudeOne, ShippyDude dudeTwo)
    {
        // Orders by x, left to right.
        return dudeOne.transform.localPosition.x.CompareTo(dudeTwo.transform.localPosition.x);
    }
    
    /// <summary>
    /// Starts true. SetEnabled returns at once when asked for the state it already holds, and _Test
    /// reads this flag when the animation ends.
    /// </summary>
    bool _isEnabled = true;

	/// <summary>
	/// Switches the ship between split (disabled) and whole (enabled). Any running _Test or spark
	/// coroutine is stopped first so only one transition runs, and critters cannot enter the exit
	/// area until _Test finishes.
	/// </summary>
	public void SetEnabled(bool val)
	{
		if (_isEnabled == val)
			return;

        Debug.Log("SetEnabled " + val);

        if (testCoroutine != null)
            StopCoroutine(testCoroutine);

        if (disableSequence != null)
            StopCoroutine(disableSequence);

        _isEnabled = val;

		exitArea.canDudesEnter = false;

        if (!alwaysDynamic)
            splittableMesh.MarkDynamic(true, false);

		// replay whatever anim we are doing BUT include the whole animation so it looks like were pulling it apart from wherever we are currently?
		string currName = spineAnim.AnimationName;
		// Only track 0 is examined; with nothing playing, bonusTime is 0.
		TrackEntry currEntry = spineAnim.state.GetCurrent(0);

		float bonusTime; 

		if (currEntry != null)
		{
			// The fraction of the current animation still to play: with EndTime 2, Time 0.5 and
			// Duration 2 it is 0.75.
			bonusTime = ((currEntry.EndTime - currEntry.Time) / currEntry.Animation.Duration);
		}
		else
		{
            bonusTime =  0;
		}

		if (!val)
		{
			// demate the little dudes and give control back
			// start animation 
            spineAnim.PlayAnimation(splitAnimName, false, 2f);


            // overwrite
            if (currName == unsplitAnimName)
            {
                // Only when interrupting the unsplit animation does the split animation start at
                // that fraction. So an unsplit animation a quarter done starts the split three
                // quarters in, and the motion reverses from about where it was.
                var entry = spineAnim.state.GetCurrent(0);
                entry.Time = bonusTime * entry.Animation.Duration;
            }

			// disable wobbler
            wobbler.enabled = false;

            // The disable sound plays only if the ship is judged onscreen with a -0.1 margin. The
            // loop below plays regardless and is kept so enabling can stop it.
            if (GameController.instance.cameraController.IsPointOnscreen(xform.position, -0.1f))
            {
                spineAnim.SFXTrigger(AudioLibrary.instance.saucerDisable);
            }

            // start a loop sound
            disableAudioLoop = spineAnim.SFXTrigger(AudioLibrary.instance.saucerDisableLoop);
   
            // Spawns sparks until the next SetEnabled stops it.
            disableSequence = _DisableSequence();
            StartCoroutine( disableSequence );

			Haptics.Notification( TapticPlugin.NotificationFeedback.Warning );
		}
		else
		{
			// activate the dudes
			// start animation 
            spineAnim.PlayAnimation(unsplitAnimName, false, 1f);

            // overwrite
            if (currName == splitAnimName)
            {
                // Mirrors the disable case: interrupting the split animation starts the unsplit
                // animation at the matching fraction.
                var entry = spineAnim.state.GetCurrent(0);
                entry.Time = bonusTime * entry.Animation.Duration;
            }
			
            wobbler.enabled = true;
			// Critters come back at once because _Test hid them during the split.
			foreach (ShippyDude shippyDude in shipDudes) 
			{
			    shippyDude.gameObject.SetActive(true);
			}

            if (GameController.instance.cameraController.IsPointOnscreen(xform.position, -0.1f))
            {
                spineAnim.SFXTrigger(AudioLibrary.instance.saucerEnable);
            }

            // Stops the loop started on disable; the reference itself is kept.
            if (disableAudioLoop != null)
            {
                disableAudioLoop.Stop();
            }
		}

		// The second argument to _Test is true only when disabling, so critters are hidden only on
		// the way to the split.
		bool doResplit = !val;
        testCoroutine = _Test(true, doResplit);
		StartCoroutine(testCoroutine);
	}

    TatInstance disableAudioLoop;

    IEnumerator disableSequence;

    /// <summary>
    /// Random x and y offsets around the mesh's unsplit position where sparks appear;
    /// sparkRandomTime sets the wait between them.
    /// </summary>
    public RandomSettings sparkRandomTime;
    public RandomSettings sparkRandomX;
    public RandomSettings sparkRandomY;
    public GameObject sparkPrefab;

    /// <summary>
    /// Loops without end: it picks a random point near the unsplit position, 0.5 closer in z, and
    /// maps it through the split manager so the spark lands on the cut pieces. It then spawns the
    /// prefab with sparkSound and waits a random time. Only StopCoroutine in SetEnabled ends it.
    /// </summary>
    IEnumerator _DisableSequence()
    {
        while (true)
        {
            Vector3 randomPtOnShip = splittableMesh.UnsplitPosition + new Vector3(sparkRandomX.GetValue(), sparkRandomY.GetValue(), -0.5f);

            DebugUtil.DebugDrawCircle( randomPtOnShip, 1, Color.red, 0.3f );

            randomPtOnShip = GameController.instance.splitManager.GetSplitPosition(randomPtOnShip);
            DebugUtil.DebugDrawCircle(randomPtOnShip, 1, Color.yellow, 0.3f);

            GameObject spark = Instantiate(sparkPrefab, randomPtOnShip, Quaternion.identity);
            AudioLibrary.sfxPoint(sparkSound, randomPtOnShip);

            yield return new WaitForSeconds(sparkRandomTime.GetValue());
        }
    }

	/// <summary>
	/// Follows the track-0 entry captured at start until its time reaches EndTime, deactivating
	/// every critter once when the time passes disableHideTime if hideDudes is set. Enabling then
	/// returns a mesh that was not always dynamic to static; disabling starts the looping split
	/// animation. Either way, critters may enter the exit area again. With no entry on track 0 the
	/// wait is skipped.
	/// </summary>
	private IEnumerator _Test(bool doResplit, bool hideDudes) 
	{
		bool hasDisabled = false; 

		// whole animation 
		TrackEntry entry = spineAnim.state.GetCurrent(0);
		while ( entry != null && entry.Time < entry.EndTime) 
        {
			if (hideDudes)
			{
				if (!hasDisabled && entry.Time > disableHideTime)
				{
					hasDisabled = true; 

                    foreach (ShippyDude dude in shipDudes)
                        dude.gameObject.SetActive(false);
				}
			}
            	
            yield return null;
		}
		// end animation 

        if (_isEnabled)
        {
            // switching back on
            if (!alwaysDynamic)
            splittableMesh.MarkDynamic(false, false);
        }
        else
        {
            // switching off
            spineAnim.PlayAnimation(splitLoopAnimName, true, 1);
        }
 
		exitArea.canDudesEnter = true; 

		// Marks no transition as running.
		testCoroutine = null;
	}

	// takeoff
    IEnumerator testCoroutine;

	/// <summary>
	/// Static, so shared by every ship; TakeoffSequence resets it to false.
	/// </summary>
	public static bool flyOffAnyways = false; 
	public float takeoffPitch = 1f;

    /// <summary>
    /// Target of the first liftoff tween; takeoffPointTwo is used only on the skipFlyoutTransition
    /// path.
    /// </summary>
    public Transform takeoffPointOne;
    public Transform takeoffPointTwo;
    public bool skipFlyoutTransition;

	[Tooltip("How high off the ground the ship will be on final approach.")]
	public Vector3 hoverOffset = new Vector3(0, -1, 0);

    /// <summary>
    /// Waits 0.5 s, detaches from any moving platform, and makes the mesh static. It then starts
    /// audio and shaking, plays takeoff, and tweens to takeoffPointOne while switching sort order.
    /// Finally it either tweens to takeoffPointTwo and stops, or moves ship and follow target into
    /// a new ShipContainer and flies that off. The camera controller is disabled here and not
    /// re-enabled.
    /// </summary>
    public IEnumerator TakeoffSequence() 
	{
		flyOffAnyways = false;

        wobbler.enabled = false;

		// splittable mesh
		yield return new WaitForSeconds(0.5f);

		// destroy any stupid moving components
        if ( splittableMesh.movingPlatform != null)
        {
            // Removing the platform component and unparenting lets the ship tween in world space
            // from where it stands.
            Destroy(splittableMesh.movingPlatform);
            xform.parent = null;
        }

        splittableMesh.MarkDynamic(false, false);

        OnTakeoffBegin();

        shakeyShip.enabled = true;
        shakeyShip.BeginTween();

        spineAnim.state.SetAnimation(0, "takeoff", false, 1f);

        AudioLibrary.sfxPoint(AudioLibrary.instance.shipLegsRetract, xform);

        CameraController camController = GameController.instance.cameraController;
        camController.enabled = false;

        // The camera's parent is stored here and assigned back before the ship is reparented.
        Transform oldCameraTransformParent = camController.xform.parent;

        Vector3 basePos = shakeyShip.followTarget.position;

        // This tween and the two half-duration waits below last equally long, so later steps begin
        // as it ends.
        this.xform.TweenPosition(takeoffPointOne.position, firstLiftoffTween.duration, firstLiftoffTween.easeType);

        // hack so the submerged saucer has the right depth
        bool changeDepthMidway = mightBeSubmerged;
        if ( ! changeDepthMidway)
            SetFlying(true);

        yield return new WaitForSeconds(firstLiftoffTween.duration * 0.5f);

        if (changeDepthMidway)
            SetFlying(true);

        yield return new WaitForSeconds(firstLiftoffTween.duration * 0.5f);

        if (skipFlyoutTransition)
        {
            this.xform.TweenPosition(takeoffPointTwo.position, secondLiftoffTween.duration, secondLiftoffTween.easeType);
            yield break;
        }

        camController.xform.parent = oldCameraTransformParent;

        // instantiate a container
        GameObject shipContainer = new GameObject("ShipContainer");
        // Reparenting keeps world positions, so starting the container at the ShakeyShip position
        // lets the ship and follow target move with it from where they are.
        shipContainer.transform.position = this.shakeyShip.transform.position;

        // reparent the ship
        this.shakeyShip.transform.parent = shipContainer.transform;
        // and camera targ
        shakeyShip.followTarget.parent = shipContainer.transform;

        // In AR mode this coroutine waits for the AR ship controller's flyoff. Otherwise
        // FlyOffSequence is started on shakeyShip, and this coroutine returns at once.
        if (ARController.IsARMode)
        {
            yield return StartCoroutine( GameController.instance.arController.shipController.ARFlyOffSequence(shipContainer));

            yield break;
        }

        // do the flyoff thing
        shakeyShip.StartCoroutine(FlyOffSequence(shipContainer));
	}

    /// <summary>
    /// Added to the container's local position: with the defaults it moves 100 units along x over
    /// 2.5 s with sine-in easing, after a 1 s delay.
    /// </summary>
    public Vector3 flyoffOffset = new Vector3(100, 0, 0);
    public SuperSimpleTweenSettings flyoffTween = new SuperSimpleTweenSettings(2.5f, GoEaseType.SineIn);
    public SuperSimpleTweenSettings flyoffFadeOutTween = new SuperSimpleTweenSettings(2f, GoEaseType.SineIn);
    public float flyoffDelay = 1f;

    /// <summary>
    /// After flyoffDelay it fades the engine volume to zero and tweens the container. It waits for
    /// the tween, stops audio through OnTakeoffEnd, then destroys the container along with
    /// everything parented to it.
    /// </summary>
    public IEnumerator FlyOffSequence(GameObject shipContainer)
    {
        yield return new WaitForSeconds(this.flyoffDelay);
        
        // fade out
        if (audioInstance != null)
        {
            audioInstance.TweenVolume(0.0f, flyoffFadeOutTween.duration, flyoffFadeOutTween.easeType, false, 0f);
        }

        var tween = shipContainer.transform.TweenLocalPosition(shipContainer.transform.localPosition + flyoffOffset, flyoffTween.duration, flyoffTween.easeType);

        // Set false so a scene load does not kill the tween.
        tween.killOnSceneLoad = false;

        yield return new WaitForSeconds(flyoffTween.duration);
        OnTakeoffEnd();
        Destroy(shipContainer);
    }



    /// <summary>
    /// Linear fade of the engine instance to zero after the delay. It does nothing when no engine
    /// audio exists and leaves the instance set.
    /// </summary>
    public void FadeoutAudio(float duration, float delay)
    {
        if (audioInstance != null)
            audioInstance.TweenVolume(0f, duration, easeType: GoEaseType.Linear, playIfInactive: true, delay: delay);
    }


	// landing	
	public float landingGearDelay = 1f;

    /// <summary>
    /// Approach tween to HoverPosition, or to landingPosition when aborting. If
    /// landingTweenSettings is shorter than landingGearDelay, the second wait in
    /// _FinalApproachSequence ends at once.
    /// </summary>
    public SuperSimpleTweenSettings approachTweenSettings;
    public SuperSimpleTweenSettings landingTweenSettings;

	/// <summary>
	/// A dynamic mesh counts as a retry. A start position takes priority; otherwise a first load
	/// with intro moves the ship to HoverPosition. Such loads freeze the landing animation at its
	/// start with time scale 0, ready for the approach. Skipped intros and retries show the
	/// landing_bounce pose. Update and LateUpdate apply the pose at once.
	/// </summary>
	public void LevelLoaded(bool isRetry)
	{
        // must do this in case of runtime changes
        if (splittableMesh.isDynamic)
            isRetry = true;

		if (startPosition != null)
		{
			transform.position = startPosition.transform.position;
		}
        else if (!skipIntroAnim && !isRetry)
		{
			transform.position = this.HoverPosition;
		}

        if (skipIntroAnim)
        {
            spineAnim.state.SetAnimation(0, "landing_bounce", false, 1f);
            spineAnim.Update();
            spineAnim.LateUpdate();
        }
        else if (!isRetry)
		{
            spineAnim.state.SetAnimation(0, "landing", false, 0);
            var entry = spineAnim.state.Tracks.Items[0];
            entry.TimeScale = 0;
            spineAnim.Update();
			spineAnim.LateUpdate();
		}
		else
		{
            spineAnim.state.SetAnimation(0, "landing_bounce", false, 1f);
            spineAnim.Update();
            spineAnim.LateUpdate();
        }            
	}

    /// <summary>
    /// Stops engine audio with a 0.2 s fade.
    /// </summary>
    void OnDestroy()
    {
        if (audioInstance != null)
            audioInstance.Stop(0.2f);
    }

    public TatInstance audioInstance;
    /// <summary>
    /// Turning on creates an instance only if none exists. It picks the AR sound in AR mode, else
    /// the bypass-fade sound when asked, else the normal one, starts silent and ramps to full
    /// volume in 0.7 s. Turning off stops it with the global fade and clears it, so the next call
    /// creates a new one.
    /// </summary>
    public void ToggleShipAudio(bool val, bool bypassFade = false)
    {
        rtpcSpeedModifier.enabled = val;

        if (val)
        {
            if (audioInstance == null)
            {
                TatSoundObject soundObj = null;

                if (ARController.IsARMode)
                    soundObj = AudioLibrary.instance.saucerEngineAR;
                else if (bypassFade)
                    soundObj = AudioLibrary.instance.saucerEngineBypassFade;
                else
                    soundObj = AudioLibrary.instance.saucerEngine;

                audioInstance = soundObj.Play(spineAnim.transform);

                audioInstance.SetVolumeMultiplier(0f);
                audioInstance.TweenVolume(1f, 0.7f, GoEaseType.Linear, playIfInactive: true, delay: 0f);
            }

            // Rebound on every call that turns audio on, including when the instance already
            // existed.
            rtpcSpeedModifier.soundInstance = audioInstance;
        }
        else
        {
            if (audioInstance != null)
            {
                audioInstance.Stop(Globals.instance.rtpcFadeoutDefault);
                audioInstance = null;
            }
        }
    }

    /// <summary>
    /// When set, _LandingSequence glides straight to landingPosition with the approach settings,
    /// shows the critter quarters and ends, with no hover or final approach.
    /// </summary>
    [NonSerialized]
    public bool abortApproach = false;
    public TatSoundObject sparkSound;

    /// <summary>
    /// A skipped intro or a dynamic mesh only re-enables the wobbler. With no start position, the
    /// ship already sits at HoverPosition from LevelLoaded; the mesh follows it through
    /// ResplitSequence while the final approach runs. With a start position nothing happens here.
    /// </summary>
    public void LevelStartSequence()
    {
        if (skipIntroAnim)
        {
            LevelRestartSequence();

            return;
        }
    
        if (splittableMesh.isDynamic)
        {
            LevelRestartSequence();

            return;
        }

        if (startPosition == null)
        {
            // Stays disabled until the final approach re-enables it.
            exitArea.enabled = false;

            shakeyShip.enabled = true;
            shakeyShip.Scaler = 1;

            ToggleShipAudio(true);

            doResplit = true;
            StartCoroutine(ResplitSequence());
            StartCoroutine(_FinalApproachSequence());
        }
	}

	public void LevelRestartSequence()
	{
        wobbler.enabled = true;
    }

    /// <summary>
    /// Needs startPosition to be set.
    /// </summary>
    [ContextMenu("Do test landing")]
    void TestLandin_()
    {
        xform.position = startPosition.transform.position;
        LandingSequence();
    }

    /// <summary>
    /// The object is activated first because a coroutine cannot start on an inactive GameObject.
    /// </summary>
    public void LandingSequence()
	{
        gameObject.SetActive(true);

		StartCoroutine(_LandingSequence());
	}

	/// <summary>
	/// Waits a frame, starts engine audio and flying sort order, sets the landing animation, hides
	/// the critter quarters and closes the exit area. It then starts the resplit loop and flies to
	/// HoverPosition, or runs the AR fly-in, before finishing with _FinalApproachSequence.
	/// </summary>
	private IEnumerator _LandingSequence()
	{
        yield return null;

		// fly in here from the abyss of space

        ToggleShipAudio(true);

        SetFlying(true);

        // play landing anim

        spineAnim.state.SetAnimation(0, "landing", false, 0f);

        if (critterQuartersContainer != null)
            critterQuartersContainer.gameObject.SetActive(false);
        else
            Debug.LogError("critter quarters is null somehow. impossible!");
        exitArea.enabled = false;

        gameObject.SetActive(true);
        shakeyShip.enabled = true;
        shakeyShip.Scaler = 1;

        // set correct position
        doResplit = true;
        StartCoroutine(ResplitSequence());

        if (abortApproach)
        {
            xform.TweenPosition(landingPosition, approachTweenSettings.duration, approachTweenSettings.easeType);
            yield return new WaitForSeconds(approachTweenSettings.duration);

            critterQuartersContainer.gameObject.SetActive(true);
            yield break;
        }

        if (ARController.IsARMode)
        {
            // move ship container
            yield return StartCoroutine(GameController.instance.arController.shipController.ARLandingFlyIn());
        }
        else
        {

            xform.TweenPosition(HoverPosition, approachTweenSettings.duration, approachTweenSettings.easeType);
            yield return new WaitForSeconds(approachTweenSettings.duration);
        }

        yield return StartCoroutine(_FinalApproachSequence());
    }

    public void LandingAnim()
    {
        spineAnim.state.SetAnimation(0, "landing", false, 1f);
        AudioLibrary.sfxPoint(AudioLibrary.instance.shipLegsExtend, xform);
    }

    public void LandingBounceAnim()
    {
        spineAnim.state.SetAnimation(0, "landing_bounce", false, 1f);
        spineAnim.SFXTrigger(AudioLibrary.instance.saucerLand);
    }

    /// <summary>
    /// Tweens the shake scale to 0 and the position to landingPosition over
    /// landingTweenSettings.duration. Legs extend after landingGearDelay, and when the tween ends
    /// the ship drops to normal sort order and bounces. For example, a duration of 3 and a delay of
    /// 1 give legs at 1 s and touchdown at 3 s. After 0.3 s more, it stops shaking, shows critters,
    /// wobbles, stops audio, reopens the exit area and ends ResplitSequence.
    /// </summary>
    private IEnumerator _FinalApproachSequence()
    {
        // fly in close
        SetFlying(true);

        shakeyShip.Tween(0, landingTweenSettings.duration, landingTweenSettings.easeType);
        xform.TweenPosition(landingPosition, landingTweenSettings.duration, landingTweenSettings.easeType);

        yield return new WaitForSeconds(landingGearDelay);

        // play landing anim
        LandingAnim();

        yield return new WaitForSeconds(landingTweenSettings.duration - landingGearDelay);

        SetFlying(false);
        LandingBounceAnim();

        yield return new WaitForSeconds(0.3f); 

        shakeyShip.enabled = false;
        shakeyShip.ResetPosition();

        critterQuartersContainer.gameObject.SetActive(true);

        // start wobbling again
        wobbler.enabled = true;

        ToggleShipAudio(false);
        exitArea.enabled = true;
        exitArea.DynamicResplit();

        doResplit = false;
    }

	/// <summary>
	/// Loop flag for ResplitSequence; set true just before each start and false at the end of the
	/// final approach.
	/// </summary>
	bool doResplit; 
	/// <summary>
	/// Each frame the exit area gets the raw ship position, and the mesh gets that position plus
	/// shipLocalOffset, keeping the mesh's own z. The split is thus computed from where the ship is
	/// during tweens.
	/// </summary>
	private IEnumerator ResplitSequence()
	{
		while (doResplit) 
		{
			Vector3 targPos = transform.position;
			exitArea.unsplitPosition = targPos; 		

            targPos += shipLocalOffset;

			// calc unsplit position

			targPos.z = splittableMesh.transform.position.z;
			splittableMesh.UnsplitPosition = targPos; 

			yield return null;
		}
	}


}
