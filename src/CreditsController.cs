/*
 * Runs the interactive credits scene, in which each credit block swings into view around a
 * rotating anchor, stays splittable for a fixed time, is cut automatically if the player has not
 * cut it, and then fades out. Cuts arrive through the split manager's OnPerformSplit event, where
 * each new piece gets a random impulse and torque and fades away. Cuts flagged as manual by
 * ValidateSplit add the number of deactivated meshes to the score. Load sets the static isGameEnd
 * before loading the scene. In that mode the blocks play once and the scene moves on to level
 * select; otherwise they loop forever with a high score and an exit button.
 */
using UnityEngine;
using System.Collections;
public class CreditsController : MonoBehaviour
{
    public GameObject[] stringBlocks;
    public Transform planetAnchor;
    public Transform blockCenter;
    public Camera cam;
    public DrunkMovement drunkMovement;
    public float startAngle = 90f;
    public float endAngle = -90f;
    public SuperSimpleTweenSettings slideInTween;
    public float delayBetweenBlocks = 10f;
    public GameObject exitButton;
    /// <summary>
    /// Static so the value set by Load survives the scene load and is read by Start and
    /// CreditsSequence. When true, the blocks play once and the exit button is hidden.
    /// </summary>
    public static bool isGameEnd = false;
    public bool testGameEnd;
    public bool testGameBonusUnlock;
    /// <summary>
    /// Reset for each block and set by OnPerformSplit. If it is still false when the block's time
    /// runs out, CreditsSequence calls DoRandomCut.
    /// </summary>
    bool hasDoneCut;
    /// <summary>
    /// Set by any player cut during the scene and passed to analytics when the end credits first
    /// finish.
    /// </summary>
    bool didManualCuts = false;

    public tk2dTextMesh scoreText;
    public tk2dTextMesh highScoreText;
    int score;
    /// <summary>
    /// Starts at 0 each time the scene loads, so the first nonzero loop score becomes the shown
    /// high score.
    /// </summary>
    int highScore;
    bool hasAchievement;

    public Transform cutPointA;
    public Transform cutPointB;
    public Transform cutPointC;
    public Transform cutPointD;

    public float initialWait = 1f;
    public bool skipFirstRotation = true;

    public RandomSettings forceRandom;
    public RandomSettings forceRandomZ;
    public RandomSettings forceJitterRandom;
    public RandomSettings torqueRandom;

    public static void Load(bool _isGameEnd)
    {
        isGameEnd = _isGameEnd;
        UnityEngine.SceneManagement.SceneManager.LoadScene(Scenes.CREDITS);
    }

    void Awake()
    {
        // Both texts stay hidden until UpdateScore or the end of a loop first shows them.
        scoreText.gameObject.SetActive(false);
        highScoreText.gameObject.SetActive(false);

        GameController.instance.enableCameraControllerOnStartup = false;

        hasAchievement = GameModel.instance.HasCreditsAchievement;

        // While a transition card is still playing, drunk movement is left off here, and
        // CreditsSequence begins it once the transition ends.
        if(!TransitionCard.isRunning)
            drunkMovement.enabled = true;
    }

    IEnumerator Start()
    {
        foreach (GameObject stringBlock in stringBlocks)
        {
            stringBlock.SetActive(false);
        }

        // Splits reported by the split manager are handled in OnPerformSplit, and every cut
        // offered through the input system passes ValidateSplit.
        GameController.instance.splitManager.OnPerformSplit += OnPerformSplit;
        GameController.instance.inputSystem.SplitValidateFunc = ValidateSplit;

        StartCoroutine(CreditsSequence());
        if(isGameEnd)
        {
            if(!GameModel.instance.HasWatchedCredits)
                AnalyticsTracker.OnStartEndCredits();

            Analytics.changeScreen("EndCredits");

            exitButton.gameObject.SetActive(false);
        }
        else
        {
            // The exit button is hidden at once and only fades in after the transition card
            // finishes.
            exitButton.FadeOutSprites(0, GoEaseType.ExpoOut);
            Analytics.changeScreen("Credits");
        }

        while(TransitionCard.isRunning) yield return null;

        if(!isGameEnd)
            exitButton.FadeInSprites(0.5f, GoEaseType.Linear);
    }

    void OnGameEndLoop()
    {
        // Analytics and the saved watched flag are only written the first time the end credits
        // complete; the transition to level select happens every time.
        if(!GameModel.instance.HasWatchedCredits)
        {
            AnalyticsTracker.OnFinishEndCredits(didManualCuts);
            GameModel.instance.HasWatchedCredits = true;
            GameModel.instance.ForceSave();
        }
        SceneAudio.instance.FadeOut(true);
        TransitionCard.BasicDirection(TransitionCard.Dir.Right, cam, delegate() {
            LevelSelectController.LoadForPostCredits();
        });
    }

    bool wasManualCut = false;

    bool ValidateSplit(Vector2 start, Vector2 end)
    {
        // Accepts every cut and marks it as manual. DoRandomCut clears wasManualCut right before
        // its own split so that the automatic cut scores nothing.
        didManualCuts = true;
        wasManualCut = true;
        return true;
    }

    void Update()
    {
        // In end-credits mode the exit button is deactivated, so Escape does nothing there. The
        // exiting check stops a second exit from starting.
        if(Input.GetKeyDown(KeyCode.Escape) && exitButton.activeInHierarchy && !exiting)
        {
            OnClickBack();
        }
    }

    void FadeSplitChunk(SplitMesh chunk)
    {
        StartCoroutine(FadeSequence(chunk));
    }

    /// <summary>
    /// Lowers every vertex alpha by 13 per pass, once every 0.3 seconds, then returns the piece to
    /// the cutter. A pass stops as soon as one vertex is at alpha 13 or below. A vertex starting at
    /// 255 drops to 8 after 19 passes, so the piece is returned on the 20th pass, about 5.7 seconds
    /// in.
    /// </summary>
    IEnumerator FadeSequence(SplitMesh chunk)
    {
        // # of frames * interval
        const float interval = 0.3f;
        const int iterations = 20;
        const byte decrementAmount = 13;

        for(int i = 0; i < iterations; ++i)
        {
            if(!chunk.meshRenderer.enabled)
                break; // destroyed or w/e 

            bool done = false;
            var colors = chunk.meshBuilder.colors;
            for(int j = 0; j < colors.Count; ++j)
            {
                var k = colors[j];
                if(k.a <= decrementAmount)
                {
                    k.a = 0;
                    done = true;
                    break;
                }
                k.a -= decrementAmount;
                colors[j] = k;
            }

            if(done)
            {
                GameController.instance.splitManager.splitter.cutter.ReturnSplitMesh(chunk);
                yield break;
            }

            chunk.meshBuilder.UpdateColors();

            yield return new WaitForSeconds(interval);
        }

        // Reached only if no vertex got low enough within 20 passes; the piece is returned anyway.
        GameController.instance.splitManager.splitter.cutter.ReturnSplitMesh(chunk);
    }

    public class SplitChild
    {
        public SplitMesh mesh;
        public float createdTime;
    }

    FastList<SplitChild> splitChildren = new FastList<SplitChild>(32);

    /// <summary>
    /// Shows the blocks one after another, forever or once in end-credits mode. Each block is
    /// parented to planetAnchor at blockCenter and shown with splitting off. It is rotated in,
    /// detached, and left splittable for delayBetweenBlocks seconds. If nothing cut it, it is cut
    /// automatically, then frozen and faded out.
    /// </summary>
    IEnumerator CreditsSequence()
    {
        yield return new WaitForSeconds(initialWait);

        while(true)
        {
            foreach(GameObject block in stringBlocks)
            {
                // The anchor is zeroed before the block is parented and placed at blockCenter.
                // Setting startAngle afterwards swings the block around the anchor, and the tween
                // then turns the anchor to endAngle.
                planetAnchor.localRotation = Quaternion.Euler(0, 0, 0);
                block.transform.rotation = Quaternion.identity;

                block.transform.parent = planetAnchor;
                block.transform.position = blockCenter.position;
                block.FadeSprites(1f, 0, GoEaseType.ExpoOut);
                block.SetActive(true);

                foreach(SplittableMesh splittable in block.GetComponentsInChildren<SplittableMesh>())
                {
                    // Renderers are visible but splitting stays off until the block has finished
                    // moving in.
                    splittable.enabled = false;
                    splittable.meshRenderer.enabled = true;
                }

                hasDoneCut = false;

                while(TransitionCard.isRunning) yield return null;

                if(!drunkMovement.enabled)
                {
                    drunkMovement.begin(1f, 1f);
                }

                GameController.instance.inputSystem.SetEnabled(true, true);

                // The first block of the scene appears without the swing; only later blocks rotate
                // in.
                if(!skipFirstRotation)
                {
                    planetAnchor.localRotation = Quaternion.Euler(0, 0, startAngle);
                    Go.to(planetAnchor, slideInTween.duration, new GoTweenConfig().rotation(new Vector3(0, 0, endAngle), false).setEaseType(slideInTween.easeType));

                    yield return new WaitForSeconds(slideInTween.duration);
                }
                else
                {
                    skipFirstRotation = false;
                }

                block.transform.parent = null;

                foreach(SplittableMesh splittable in block.GetComponentsInChildren<SplittableMesh>())
                {
                    splittable.enabled = true;
                }

                yield return new WaitForSeconds(delayBetweenBlocks);

                // wait until splitting is done
                while(GameController.instance.inputSystem.IsSplitting)
                {
                    yield return null;
                }

                // Do a split for me
                if(!hasDoneCut)
                {
                    // Gives the automatic cut's pieces 1.5 seconds to fly off before the block
                    // fades.
                    DoRandomCut();

                    yield return new WaitForSeconds(1.5f);
                }

                foreach(SplittableMesh splittable in block.GetComponentsInChildren<SplittableMesh>())
                {
                    // Only meshes still visible are changed: splitting is turned off so no cut
                    // lands during the fade-out.
                    if(splittable.meshRenderer.enabled)
                    {
                        splittable.enabled = false;
                        splittable.meshRenderer.enabled = true;
                    }
                }

                // fade out the block
                block.FadeSprites(0, 0.5f, GoEaseType.ExpoOut);
                yield return new WaitForSeconds(0.5f);
            }

            // exit the loop or keep going
            if(!CreditsLoop()) 
            {
                // CreditsLoop returns false only in end-credits mode, so after one pass and a 3
                // second pause the scene hands over to OnGameEndLoop and the coroutine ends.
                yield return new WaitForSeconds(3f);
                OnGameEndLoop();
                break;
            }

            //show the high score after the loop is done
            if(score > highScore && score > 0)
            {
                // For example, a loop scored 12 with highScore 0 sets and pops in 12; a later loop
                // scoring 9 leaves it unchanged.
                highScore = score;
                highScoreText.text = highScore.ToString();
                highScoreText.gameObject.SetActive(true);
                highScoreText.scale = Vector3.zero;
                highScoreText.TweenScale(0.5f, 0.5f, GoEaseType.BackOut);
            }

            if(score > 0)
            {
                score = 0;
                UpdateScore();
            }
        }
    }

    bool CreditsLoop()
    {
        if(isGameEnd)
        {
            return false;
        }

        return true;
    }

    void UpdateScore()
    {
        // The first appearance pops in from zero scale. Later updates kill any running tween and
        // restart the pop from 0.4, so tweens from repeated scores do not stack.
        if(!scoreText.gameObject.activeInHierarchy)
        {
            scoreText.gameObject.SetActive(true);
            scoreText.scale = Vector3.zero;
        }
        else
        {
            scoreText.scale = new Vector3(0.4f, 0.4f, 0.4f);
        }

        Go.killAllTweensWithTarget(scoreText);

        scoreText.TweenScale(0.5f, 0.5f, GoEaseType.BackOut);

        scoreText.text = score.ToString();

        // Strictly above the threshold: with the default 100, a score of 101 unlocks the
        // achievement. hasAchievement stops it from being sent again.
        if(!hasAchievement && score > achievementThreshold)
        {
            Achievements.CREDITS_GAME.Progress(100);
            hasAchievement = true;
            GameModel.instance.HasCreditsAchievement = true;
        }
    }

    public SuperSimpleTweenSettings scoreTween = new SuperSimpleTweenSettings(.3f, GoEaseType.Linear);

    void DoRandomCut()
    {
        var instance = GameController.instance;

        // top and bottom
        Vector3 cutMargin = new Vector3(Random.Range(-10f, 10f), (Random.value < 0.5f) ? 10f : -10f, 0f);

        // The cut line runs through blockCenter, with an x offset random in -10..10 and a y offset
        // of 10 or -10. For example, margin (4, 10, 0) around center (0, 0, 0) gives endpoints
        // (-4, -10) and (4, 10), a steep line across the block.
        Vector3 cutA = blockCenter.position - cutMargin;
        Vector3 cutB = blockCenter.position + cutMargin;

        // The previewer is started and its fold lines set before Split, then ended afterwards, so
        // the automatic cut shows a preview like a player cut.
        instance.splitManager.previewer.BeginPreviewing(cutA, cutB);
        instance.splitManager.previewer.UpdateFoldLines(cutA, cutB, 0f);

        wasManualCut = false;
        instance.splitManager.Split(cutA, cutB);
        instance.splitManager.previewer.EndPreviewing(1f, false);
    }

    public int achievementThreshold = 100;

    /// <summary>
    /// Each created piece is launched and faded, and manual cuts add the count of deactivated
    /// meshes to the score. The SplitData is then marked used and put back in its pool, so it must
    /// not be kept after this returns.
    /// </summary>
    void OnPerformSplit(SplitData splitData)
    {
        // always process the meshes while we're in this scene
        foreach(SplitMesh createdMesh in splitData.createdMeshes)
        {
            // Pieces in the left list are pushed against the split tangent, the others along it.
            bool isLeft = splitData.leftList.Contains(createdMesh.splittableMesh);

            ProcessMesh(createdMesh, splitData, isLeft);
        }

        if(wasManualCut)
        {
            score += splitData.deactivatedMeshes.Count;
            UpdateScore();
        }

        splitData.IsUsed = true;

        GameController.instance.splitManager.splitter.ResetSplitStack();
        GlobalPools.splitDataPool.PutObject(splitData);

        hasDoneCut = true;
    }

    void ProcessMesh(SplitMesh splitMesh, SplitData data, bool isLeft)
    {
        if(splitMesh == null)
            return;

        // A Rigidbody is added if the piece has none. It inherits the parent object's velocity and
        // spin when the parent has a body; otherwise it starts at rest.
        Rigidbody rb = splitMesh.GetComponent<Rigidbody>();

        if(rb == null)
            rb = splitMesh.gameObject.AddComponent<Rigidbody>();

        Rigidbody thisRigidbody = splitMesh.parentObject.GetComponent<Rigidbody>();



        if(thisRigidbody != null)
        {
            rb.velocity = thisRigidbody.velocity;
            rb.angularVelocity = thisRigidbody.angularVelocity;
        }
        else
        {
            rb.velocity = Vector3.zero;
            rb.angularVelocity = Vector3.zero;
        }

        rb.useGravity = false;

        // The impulse is the tangent, flipped for the left side and scaled by forceRandom, plus
        // random x/y jitter and a random z push. For example, tangent (1, 0, 0) on the left side
        // with forceRandom 3 gives (-3, 0, 0) before jitter.
        Vector3 addVelocity = data.tangent * (isLeft ? -1 : 1);

        addVelocity *= forceRandom.GetValue();
        addVelocity += new Vector3(forceJitterRandom.GetValue(), forceJitterRandom.GetValue(), 0f);
        
        addVelocity.z += forceRandomZ.GetValue();

        rb.AddForce(addVelocity, ForceMode.Impulse);

        rb.AddRelativeTorque(new Vector3(0, 0, RandTorque), ForceMode.Impulse);

        FadeSplitChunk(splitMesh);
    }

    public float RandTorque { get { return torqueRandom.GetValue() * ((UnityEngine.Random.value < 0.5f) ? -1f : 1f); } }

    void OnCreateSplitMesh(SplitMesh splitMesh)
    {

    }
    // PANELS

    bool exiting = false;
    
    /// <summary>
    /// exiting stops a second click or Escape from starting another transition.
    /// </summary>
    public void OnClickBack()
    {
        if(exiting)
            return;

        exiting = true;

        ExitSequence(delegate() {
            LevelSelectController.LoadToFurthestLevel(false);
        });
    }

    /// <summary>
    /// Input is turned off first so no cut starts during the transition. The transition card calls
    /// onComplete when it finishes.
    /// </summary>
    void ExitSequence(System.Action onComplete)
    {
        // disable input
        GameController.instance.inputSystem.SetEnabled(false, true);

        SceneAudio.instance.FadeOut(true);

        TransitionCard.Basic(onComplete);
    }
}
