/*
 * Shows the split preview line while a split is dragged, drives its sounds, then animates a cancel
 * or a commit. BeginPreviewing resets state and grows the line to full width. UpdateFoldLines
 * follows each drag update and feeds the smoothed rotation rate into the rotation sound.
 * EndPreviewing stops the sounds and runs the closing tween. On commit, the line's mask is swept,
 * then OnCompleteSplitAnim hides it and activates the current split's line. An optional swipe
 * animation can also play; in AR its path is re-projected every frame by Update.
 */
using UnityEngine;

public class SplitPreviewer : MonoBehaviour 
{
    public SplitManager splitManager;
    public float rotationSpeed = 2f;

    public float commitAlpha = 1f;
    public float commitWidth = 1f;

    public float previewLinePadding = 20f;

    public SmoothDampSettings soundParamSmoothing = new SmoothDampSettings(0.1f);
    public float angleSmoothing = 0.2f;
    public SuperSimpleTweenSettings activateTween;
    public SuperSimpleTweenSettings deactivateTween;
    public SuperSimpleTweenSettings commitTween;

    [Tooltip("Scales the rotate sound RTPC param. Rotation degree delta per frame will be scaled by this to make the rtpc value.")]
    public float rotateSoundScaler = 1f;
    
    private float currentAngle;
    private float rotationVelocity;
    private Vector2 origPreviewDimensions;
    public TornEdgeGeometry previewLine;
    public tk2dSlicedSprite splitAnimationLine;
    private TatInstance previewSound;
    private TatInstance rotationSound;
    
    float soundParam;
    float currentDeltaAngle;
    float deltaAngleVelo;
    void Awake()
    {
        // These inspector dimensions are the full size: the activate tween grows the line to them,
        // and the cancel tween shrinks it back to zero width.
        origPreviewDimensions = previewLine.dimensions;

        splitAnimationLine.gameObject.SetActive(false);
        previewLine.gameObject.SetActive(false);
    }

    public void BeginPreviewing(Vector3 from, Vector3 to)
    {
        // The angle uses from minus to, the same direction UpdateFoldLines uses.
        var n = (from - to).normalized;
        var angle = Extensions.VectorToRad(n);

        currentAngle = angle * Mathf.Rad2Deg;
        rotationVelocity = 0f;

        splitAnimationLine.gameObject.SetActive(false);
        previewLine.gameObject.SetActive(true);

        UpdatePreviewRotation(
            from,
            to
        );

        // Earlier tweens are killed so a running cancel tween can't shrink or deactivate the line
        // after it reappears.
        Go.killAllTweensWithTarget(previewLine);
        previewLine.Dimensions = origPreviewDimensions.SetX(0f);
        previewLine.MaskEndY = 1f;
        previewLine.Regenerate();

        Go.to(previewLine, 
            activateTween.duration, 
            activateTween.Config.vector2Prop("Dimensions", origPreviewDimensions));

        currentDeltaAngle = 0f;
        deltaAngleVelo = 0f;
        soundParam = 0f;
        soundParamSmoothing.Reset();

        // Seeding prevAngle makes the first rotation delta zero instead of a jump from the last
        // preview.
        prevAngle = currentAngle;

        if(!GameModel.instance.MuteSFX)
        {
            previewSound = AudioLibrary.sfx(AudioLibrary.instance.splitPreviewStart);
        }
        // The rotation sound follows MuteSFX too, and none is kept while muted.
        rotationSound = GameModel.instance.MuteSFX ? null : AudioLibrary.sfx(AudioLibrary.instance.splitRotateStart);
    }
    
    void UpdatePreviewRotation(Vector2 from, Vector2 to)
    {
        var diff = to - from;
        // A quarter-turn is added to the drag angle, and the line is pivoted at the start point.
        var deg = diff.VectorToDeg() + 90f;

        previewLine.transform.position = from;
        previewLine.transform.rotation = Quaternion.AngleAxis(deg, Vector3.forward);
    }

    void UpdateRotationDelta(float deltaDegrees)
    {
        deltaAngleVelo = MathUtil.FixVelo(deltaAngleVelo);
        // The delta is smoothed over angleSmoothing seconds. The sound input is its absolute value
        // times rotateSoundScaler, clamped: 5 degrees with a scaler of 0.1 gives 0.5, and 15
        // degrees gives 1.
        currentDeltaAngle = Mathf.SmoothDampAngle(
            currentDeltaAngle,
            deltaDegrees,
            ref deltaAngleVelo,
            angleSmoothing
        );

        var soundInput = 
                Mathf.Clamp01(Mathf.Abs(currentDeltaAngle) * rotateSoundScaler);
        if(rotationSound != null)
        {
            rotationSound.InputParameter01 = soundInput; 
        }
    }

    void UpdateSoundParams(float param)
    {
        TatRtpcDict.SetValue(AudioLibrary.instance.splitRotateParam, param);
    }

    public void EndPreviewing(float timeScaler = 1f, bool wasCancelled = false)
    {
        // Nothing is done when the preview line is missing or destroyed.
        if(previewLine == null)
        {
            return;
        }

        if(previewSound != null)
        {
            previewSound.Stop(0.3f);
        }
        if(rotationSound != null)
        {
            rotationSound.Stop(0.3f);
        }

        // Tweens on all three targets are killed so only the closing tween below drives the lines.
        Go.killAllTweensWithTarget(splitAnimationLine.transform);
        Go.killAllTweensWithTarget(splitAnimationLine);
        Go.killAllTweensWithTarget(previewLine);
        
        if(wasCancelled)
        {
            Go.to(previewLine, deactivateTween.duration, 
                deactivateTween.Config.vector2Prop("Dimensions", origPreviewDimensions.SetX(0f))
                .onComplete(DeactivateLine));
        }
        else
        {
                // lastStart and lastEnd come from the most recent UpdateFoldLines call.
                var dir = (lastEnd - lastStart).normalized;
                var point = (lastEnd + lastStart)*0.5f;

                if(useOldCommitAnim)
                {
                    // The swipe starts at the point GetViewportIntersectionPoint returns for the
                    // midpoint and the reversed drag direction. It ends swipeAnimDistance further
                    // along the drag.
                    Vector2 viewportPoint = MathUtil.GetViewportIntersectionPoint(point, -dir, GameController.instance.gameCamera);
                    
                    var startPoint = viewportPoint;
                    var endPoint = startPoint + (dir * swipeAnimDistance);

                    if(GameController.instance.arController != null)
                    {                    
                        // In AR the swipe follows the fixed commit screen positions through the UI
                        // camera instead of the drag. lastStart and lastEnd are overwritten so
                        // OldCommitAnimAR orients the line along this path.
                        var uiCam = GameController.instance.uiCamera;
                        startPoint = uiCam.ScreenToWorldPoint(commitStartScreenPos);
                        endPoint = uiCam.ScreenToWorldPoint(commitEndScreenPos);

                        splitAnimationLine.gameObject.layer = Layers.UI_INT;

                        dir = (endPoint - startPoint).normalized;
                        point = (endPoint + startPoint)*0.5f;
                        viewportPoint = MathUtil.GetViewportIntersectionPoint(point, -dir, uiCam);

                        startPoint = viewportPoint;
                        endPoint = startPoint + (dir * swipeAnimDistance);

                        lastStart = startPoint;
                        lastEnd = endPoint;

                        // The same screen positions are also mapped onto the main plane, so Update
                        // can re-project the path as the camera moves.
                        oldCommitWorldStart = GameController.instance.arController.ScreenToMainPlane(commitStartScreenPos);
                        oldCommitWorldEnd = GameController.instance.arController.ScreenToMainPlane(commitEndScreenPos);
                        updateOldCommitLine = true;
                        OldCommitAnimAR(startPoint, endPoint);
                    }
                    else
                    {
                        OldCommitAnim(startPoint, endPoint);
                    }
                }

                // The mask sweeps from 0.8 to -0.2, a span of 1.
                var startY = 0.2f;
                previewLine.MaskEndY = 1f - startY;
                Go.to(previewLine, 
                    commitTween.duration, 
                    commitTween.Config.floatProp("MaskEndY", -startY)
                    .onComplete(OnCompleteSplitAnim));
        }
    }

    void Update()
    {
        // Each frame, the world points go through the game camera to the screen, then through the
        // UI camera. The line is lerped along the path by the tweener's 0 to 1 value, and
        // following stops once that value reaches 1.
        if(updateOldCommitLine)
        {
            var uiCam = GameController.instance.uiCamera;
            var gameCam = GameController.instance.GameCamera;
            Vector2 startPoint = uiCam.ScreenToWorldPoint(gameCam.WorldToScreenPoint(oldCommitWorldStart));
            Vector2 endPoint = uiCam.ScreenToWorldPoint(gameCam.WorldToScreenPoint(oldCommitWorldEnd));

            var dir = (endPoint - startPoint).normalized;
            var point = (endPoint + startPoint)*0.5f;
            Vector2 viewportPoint = MathUtil.GetViewportIntersectionPoint(point, -dir, uiCam);

            startPoint = viewportPoint;
            endPoint = startPoint + (dir * swipeAnimDistance);
            
            splitAnimationLine.transform.position = Vector3.Lerp(startPoint, endPoint, arSplitTweener.value);
            splitAnimationLine.transform.rotation = Quaternion.AngleAxis((endPoint - startPoint).VectorToRad() * Mathf.Rad2Deg + 90f, Vector3.forward);

            if(arSplitTweener.value >= 1f)
            {
                updateOldCommitLine = false;
            }
        }
    }
    public bool useOldCommitAnim;


    public Color animStartColor;
    public Color animEndColor;
    
    public Vector3 animStartScale;
    public Vector3 animEndScale;
    public float offsetDistance = 5f;
    public float animDuration = 1f;
    public GoEaseType colorEaseType;
    public GoEaseType positionEaseType;
    public GoEaseType scaleEaseType;
    public float swipeAnimDistance = 10f;
    public Vector3 commitStartScreenPos;
    public Vector3 commitEndScreenPos;
    Vector3 oldCommitWorldStart;
    Vector3 oldCommitWorldEnd;

    GameObject arSplitContainer = null;
    bool updateOldCommitLine = false;
    SimpleTweener arSplitTweener;
    void OldCommitAnimAR(Vector2 startPoint, Vector2 endPoint)
    {
        // Created once and reused. The animation line is moved under it, keeping its old parent,
        // zero local offset and no rotation.
        if(arSplitContainer == null)
        {
            arSplitContainer = new GameObject("ARSplitContainer");
            var arXform = arSplitContainer.transform;
            arXform.parent = splitAnimationLine.transform.parent;
            arXform.localPosition = Vector3.zero;
            arXform.localRotation = Quaternion.identity;

            splitAnimationLine.transform.parent = arXform;
        }

        splitAnimationLine.gameObject.SetActive(true);
        
        splitAnimationLine.transform.position = startPoint;
        splitAnimationLine.transform.rotation = Quaternion.AngleAxis((lastEnd - lastStart).VectorToRad() * Mathf.Rad2Deg + 90f, Vector3.forward);
        
        splitAnimationLine.color = animStartColor;
        splitAnimationLine.scale = animStartScale;

        // Position is not tweened here; Update reads this tweener's value to place the line.
        arSplitTweener = SimpleTweener.Tween(0f, 1f, animDuration, positionEaseType);

        splitAnimationLine.TweenColor(animEndColor, animDuration, colorEaseType);
        splitAnimationLine.TweenScale(animEndScale, animDuration, scaleEaseType);
    }
    
    void OldCommitAnim(Vector2 startPoint, Vector2 endPoint)
    {
        splitAnimationLine.gameObject.SetActive(true);
        splitAnimationLine.transform.position = startPoint;
        splitAnimationLine.transform.rotation = Quaternion.AngleAxis((lastEnd - lastStart).VectorToRad() * Mathf.Rad2Deg + 90f, Vector3.forward);

        splitAnimationLine.color = animStartColor;
        splitAnimationLine.scale = animStartScale;
        
        Extensions.TweenPosition(splitAnimationLine.transform, endPoint, animDuration, 
            positionEaseType,
            null, GoUpdateType.Update);
        splitAnimationLine.TweenColor(animEndColor, animDuration, colorEaseType);
        splitAnimationLine.TweenScale(animEndScale, animDuration, scaleEaseType);
    }

    void OnCompleteSplitAnim(AbstractGoTween tween)
    {
        DeactivateLine(tween);
        
        // Activates the visuals of whichever split SplitManager reports as current, if it has any.
        var split = GameController.instance.splitManager.CurrentSplit;
        if(split != null && split.lineVisuals != null)
        {
            split.lineVisuals.Activate();
        }
    }

    void DeactivateLine(AbstractGoTween tween)
    {
        if(previewLine != null)
        {
            previewLine.gameObject.SetActive(false);
        }
        splitAnimationLine.gameObject.SetActive(false);
    }
    
    public Vector2 GetEasedDir()
    {
        // currentAngle is in degrees and follows from minus to, so the result points from the end
        // of the latest drag toward its start.
        return (currentAngle * Mathf.Deg2Rad).RadToVector ().normalized;
    }

    Vector2 lastStart;
    Vector2 lastEnd;
    Vector3 prevStart;
    Vector3 prevEnd;
    float prevAngle;

    public void UpdateFoldLines(Vector2 from, Vector2 to, float minFoldSize = 0f)
    {
        previewLine.gameObject.SetActive(true);

        var f = from - to;
        f.Normalize();
        var rad = f.VectorToRad();
        currentAngle = rad * Mathf.Rad2Deg;
            
        // The difference wraps around, so a turn from 359 to 1 degree gives -2 rather than 358.
        UpdateRotationDelta(Mathf.DeltaAngle(currentAngle, prevAngle));

        lastStart = from;
        lastEnd = to;

        // Both ends are pulled inward. From (0,0) to (100,0) with padding 20 gives (20,0) and
        // (80,0).
        prevStart = from - (f * previewLinePadding);
        prevEnd = to + (f * previewLinePadding);

        prevAngle = currentAngle;

        UpdatePreviewRotation(
            from,
            to
        );
    }

    void OnDestroy()
    {
        // Tweens still targeting these objects are killed so none outlive them.
        Go.killAllTweensWithTarget(splitAnimationLine.transform);
        Go.killAllTweensWithTarget(splitAnimationLine);
        Go.killAllTweensWithTarget(previewLine);
    }
}
