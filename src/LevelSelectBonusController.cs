/*
 * Decides whether the bonus planets on the level select screen still need their unlock reveal, and
 * runs the sequences that show them. NeedsUnlock reads GameModel flags, and GetUnrevealedPlanets
 * scans the Globals planet data. BonusUnlockSequence pops each unrevealed planet in turn, moves
 * the camera, writes the unlock and reveal flags, saves, and then calls ShowBonusLevels.
 * ShowBonusLevels registers the bonus planets with LevelSelectController and sets their markers.
 * PostCredits_MothershipApproach is a separate coroutine: it stages the camera and mothership,
 * waits for the transition card to finish, then tweens both.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class LevelSelectBonusController : MonoBehaviour 
{
	public CameraController cameraController;
	public LevelSelectController levelSelectController;
	public EndingSequence endingSequence;

	public Transform bonusPlanetContainer;

	/// <summary>
	/// Rebuilt by each ShowBonusLevels call from the LevelSelectPlanet children of
	/// bonusPlanetContainer, inactive ones included.
	/// </summary>
	[System.NonSerialized] public List<LevelSelectPlanet> bonusPlanets = new List<LevelSelectPlanet>();
	public SuperSimpleTweenSettings bonusPlanetPopTween = new SuperSimpleTweenSettings( 0.5f, GoEaseType.BackOut );
	/// <summary>
	/// Pause after each planet's pop in BonusUnlockSequence, on top of the pop duration. With the
	/// defaults each revealed planet takes 0.5 s + 0.3 s = 0.8 s, and the 0.25 s shrink back runs
	/// inside the 0.3 s pause.
	/// </summary>
	public float bonusPlanetDelayPerUnlock = 0.3f;
	public TatSound planetRevealSound;

	public SuperSimpleTweenSettings bonusPlanetZoomTween = new SuperSimpleTweenSettings( 1f, GoEaseType.SineInOut );

	/// <summary>
	/// Inspector settings for the post-credits shot: start and end transforms for the camera pan
	/// and the mothership, a field of view tween from cameraStartFoV to cameraTargetFoV, and how
	/// long the coroutine waits.
	/// </summary>
	[System.Serializable]
	public class PostCreditsRevealSettings
	{
		public TweenSettings panTween;
		public TweenSettings shipTween;
		public Transform panStart;
		public Transform panEnd;
		public Transform shipStart;
		public Transform shipEnd;
		public float cameraStartFoV = 80f;
		public float cameraTargetFoV = 130f;
		public SuperSimpleTweenSettings cameraFoVTween = new SuperSimpleTweenSettings( 3f, GoEaseType.Linear );
		/// <summary>
		/// Wait after the tweens start; it is not derived from the tween durations.
		/// </summary>
		public float duration = 5f;
	}

	public PostCreditsRevealSettings postCreditsShot;

    // Global

    // Unlock

    // Check this before running bonus controller
    public bool NeedsUnlock
    {
        // True in two cases: the last level is done but bonus levels are not yet unlocked, or
        // bonus levels are unlocked but at least one Bonus-type planet in the Globals data has no
        // revealed flag.
        get
        {
            // Model check
            if (GameModel.instance.HasCompletedLastLevel && !GameModel.instance.HasUnlockedBonusLevels)
            {
                Debug.Log("NeedsUnlock reason: has completed last level, but not unlocked bonus levels.");
                return true;
            }

            // Bonus planet controller has a whole system for managing what planets are and should be revealed
            if (GameModel.instance.HasUnlockedBonusLevels)
            {
                var unrevealedPlanets = GetUnrevealedPlanets();
                if (unrevealedPlanets.Count > 0)
                {
                    Debug.Log("NeedsUnlock reason: has completed last level, but not revealed (" + unrevealedPlanets.Count + ") planets: " + unrevealedPlanets[0]);
                    return true;
                }
            }

            // Anyway, all good
            return false;
        }
    }

    /// <summary>
    /// Returns the ids of Bonus-type planets in Globals.instance.planetData that GameModel does not
    /// mark as revealed, in data order. The list is empty when every one is revealed.
    /// </summary>
    public List<int> GetUnrevealedPlanets()
    {
        var unrevealedPlanets = new List<int>();
        foreach (var pd in Globals.instance.planetData)
        {
            if (pd.type == PlanetData.PlanetType.Bonus && !GameModel.instance.IsBonusPlanetRevealed(pd.id))
            {
                unrevealedPlanets.Add(pd.id);
            }
        }
        return unrevealedPlanets;
    }

	public void AwakeCheckBonusLevels()
	{
		ShowBonusLevels();
	}

	/// <summary>
	/// Activates the container, collects the bonus planets and appends them to
	/// levelSelectController.planets. For each planet it either unlocks network nodes from its
	/// alwaysUnlocked markers or sets every marker to Locked. A planet's nodes open when it is the
	/// AR planet or when bonus levels are unlocked.
	/// </summary>
	private void ShowBonusLevels()
	{
		bonusPlanetContainer.gameObject.SetActive(true);
		bonusPlanets = new List<LevelSelectPlanet>();
		// includeInactive is true, so planets still hidden before their reveal are found as well.
		bonusPlanetContainer.GetComponentsInChildren(true, bonusPlanets);

		// Make sure to add them for future checking.
		levelSelectController.planets.AddRange(bonusPlanets);

		foreach (var bonusPlanet in bonusPlanets)
		{
			bool unlockNodes = false;
			// Either is AR
			if (bonusPlanet == levelSelectController.ARPlanet)
			{
				unlockNodes = true;
			}

			// If the bonus levels have been unlocked
			if (GameModel.instance.HasUnlockedBonusLevels)
			{
				unlockNodes = true;
			}
			
			if (unlockNodes)
			{
				foreach (var levelMarker in bonusPlanet.levelMarkers)
				{

					// Only markers flagged alwaysUnlocked are passed to UnlockNetworkNodes; other
					// markers on an open planet are not touched here.
					if (levelMarker.alwaysUnlocked) {
						levelSelectController.UnlockNetworkNodes(levelMarker);
					}

				}
			}
			else
			{
				foreach (var levelMarker in bonusPlanet.levelMarkers)
				{
					levelMarker.SetStatus(LevelMarker.Status.Locked, 0f, GoEaseType.ExpoOut);
				}
			}
		}
	}

	/// <summary>
	/// Coroutine that reveals the unrevealed bonus planets one by one, aims the camera, then stores
	/// the unlock and saves before showing the levels.
	/// </summary>
	public IEnumerator BonusUnlockSequence()
	{

		// Local list, separate from the bonusPlanets field, which ShowBonusLevels rebuilds at the
		// end.
		List<LevelSelectPlanet> bonusPlanets = new List<LevelSelectPlanet>();
		bonusPlanetContainer.GetComponentsInChildren(true, bonusPlanets);

        // Planet Reveal Logic

        List<LevelSelectPlanet> planetsToReveal = new List<LevelSelectPlanet>();
		// The container is activated first so the planet objects set active below can appear.
		bonusPlanetContainer.gameObject.SetActive(true);
		foreach (var planet in bonusPlanets)
		{
            // Don't reveal the AR Easter egg planet here since it is not really a "bonus" planet
            if (planet == levelSelectController.ARPlanet)
			{
				continue;
			}

			// If not uncovered, add it to the pile
			if (!GameModel.instance.IsBonusPlanetRevealed(planet.id))
			{
				// Stays inactive until its turn in the pop loop.
				planetsToReveal.Add(planet);
			}
			else
			{
				// Force activate anyway
				planet.gameObject.SetActive(true);
			}
		}

		// Pop each planet and make it flap but only if needed
		foreach (var planet in planetsToReveal)
		{
			planet.gameObject.SetActive(true);
			// Scales up to 1.5 over the pop duration, then back to 1 in half that time.
			planet.transform.TweenLocalScale(1.5f, bonusPlanetPopTween.duration, bonusPlanetPopTween.easeType);
			planet.SFXTrigger(planetRevealSound);
			yield return new WaitForSeconds(bonusPlanetPopTween.duration);

			planet.transform.TweenLocalScale(1f, bonusPlanetPopTween.duration * 0.5f, bonusPlanetPopTween.easeType);

			yield return new WaitForSeconds(bonusPlanetDelayPerUnlock);
		}

        // Nicely fly to WIDE FOV
        Go.to(cameraController.cam, 1f, Go.GetConfig.floatProp("fieldOfView", cameraController.minFoV)
            .setEaseType(GoEaseType.SineInOut));

        // Fly to look at the guys

        LevelSelectPlanet zoomPlanet = null;
        // Aims at the first newly revealed planet. When nothing new was revealed, it aims at the
        // first entry of levelSelectController.planets, which must then be non-empty.
        if (planetsToReveal.Count > 0)
        {
            zoomPlanet = planetsToReveal[0];
        }
        else
        {
            zoomPlanet = levelSelectController.planets[0];
        }
		// The target comes from endingSequence.GetXYPos and levelSelectController.ApplyAutoZ. The
		// tween runs while the coroutine carries on with the saves below.
		cameraController.xform.TweenPosition(levelSelectController.ApplyAutoZ(endingSequence.GetXYPos(cameraController.xform, zoomPlanet.xform.position)), bonusPlanetZoomTween.duration, bonusPlanetZoomTween.easeType);

        // Unlock in all cases
        GameModel.instance.HasUnlockedBonusLevels = true;

		// Reveal planets
		foreach (var p in planetsToReveal)
		{
			// Flags are written only after the pop animations, and ForceSave stores them.
			// ShowBonusLevels then sees HasUnlockedBonusLevels as true and opens each bonus
			// planet's alwaysUnlocked markers.
			GameModel.instance.MarkBonusPlanetRevealed(p.id);
		}
		GameModel.instance.ForceSave();

		ShowBonusLevels();
		// Waiting for the zoom duration lets the camera tween finish before the caller resumes.
		yield return new WaitForSeconds(bonusPlanetZoomTween.duration);
	}

	/// <summary>
	/// Puts the camera, mothership and field of view at their start values while the transition
	/// card is still up. It then starts the field of view, ship and pan tweens together and waits
	/// postCreditsShot.duration.
	/// </summary>
	public IEnumerator PostCredits_MothershipApproach()
	{
		LevelSelectMothership mothership = endingSequence.mothershipController;

		// Put everything in position first
		endingSequence.MoveCamera(postCreditsShot.panStart.position);
		endingSequence.MoveObjectXY(mothership.transform, postCreditsShot.shipStart.position);
		cameraController.cam.fieldOfView = postCreditsShot.cameraStartFoV;

		// Wait for transition card
		while (TransitionCard.isRunning)
		{
			// Polls once per frame until TransitionCard.isRunning turns false.
			yield return null;
		}

		// Move
		Go.to(cameraController.cam, postCreditsShot.cameraFoVTween.duration, Go.GetConfig.floatProp("fieldOfView", postCreditsShot.cameraTargetFoV)
			.setEaseType(postCreditsShot.cameraFoVTween.easeType));
		mothership.transform.TweenPosition(endingSequence.GetXYPos(mothership.transform, postCreditsShot.shipEnd.position), postCreditsShot.shipTween);
		cameraController.xform.TweenPosition(endingSequence.GetXYPos(cameraController.xform, postCreditsShot.panEnd.position), postCreditsShot.panTween);

		yield return new WaitForSeconds(postCreditsShot.duration);
	}

}
