/*
 * Scripts the final level. On start it disables camera zoom and input, marks the tutorial as
 * running, installs its own win sequence and cancels the critter's easter egg. It then waits a
 * frame plus the camera tween's wait time and polls until the artifact is aligned. Next it
 * disables input again, fades the pause button, and after shipDelay makes the spaceship abort its
 * approach and land. The installed win sequence only waits fadeoutDelay before running the
 * controller's fadeout win sequence.
 */
using UnityEngine;
using System.Collections;

public class EndingLevelController : MonoBehaviour
{
    public WalkyDude critter;
    public ArtifactController artifactController;
    public FollowTarget cameraFollower;
    public Transform critterWalkEnd;
    public string critterArriveAnim;
    public string critterIdleAnim;
    public string critterAlignAnim;
    public TweenSettings cameraTween;

    public float dudeSpeedMultipler = 2f;
    public float critterAppearDelay = 1f;
    public float shipDelay = 2f;
    public float critterToShipDelay = 2f;
    public float fadeoutDelay = 1.5f;

	void Awake()
	{
		
	}

    IEnumerator Start()
    {
		GameController.instance.cameraController.allowZoom = false;
		GameController.instance.tutorialRunning = true;
		GameController.instance.inputSystem.SetEnabled(false);

        // prevent easter egg from appearing
        GameController.instance.alternateWinSequence = AlternateWinSequence;
        critter.cancelEaster = true;

        GameController.instance.enableCameraControllerOnStartup = false;
        GameController.instance.enableInputOnStartup = true;
		GameController.instance.keepInputLocked = true;

		yield return null;

        yield return new WaitForSeconds(cameraTween.WaitTime);

        // Polls once per frame; if the artifact never aligns, the landing is never reached.
        while(!artifactController.aligned)
            yield return null;

		GameController.instance.inputSystem.SetEnabled(false);
		GameController.instance.FadeOutPauseButton(0.5f);

        yield return new WaitForSeconds(shipDelay);

        GameController.instance.spaceship.abortApproach = true;
        GameController.instance.spaceship.LandingSequence();
        yield return new WaitForSeconds(critterToShipDelay);
    }

    /// <summary>
    /// Waits two seconds, then plays critterIdleAnim on the critter with true as the second
    /// argument.
    /// </summary>
    IEnumerator OtherCritterAnim()
    {
        yield return new WaitForSeconds(2f);
        critter.playAnimState.PlayAnim(critterIdleAnim, true);
    }

    IEnumerator AlternateWinSequence()
    {
        GameController gc = GameController.instance;
        yield return new WaitForSeconds(fadeoutDelay);
        // Yielding on StartCoroutine makes this sequence end only when the fadeout sequence ends.
        yield return StartCoroutine(gc.FadeoutWinSequence());
    }
}
