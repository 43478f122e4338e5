/*
 * Slides a top and a bottom bar in from the UI camera's screen edges and back out. Init anchors
 * each bar at that camera's upper or lower centre and stores those positions as bases.
 * Activate(true) moves the top bar down and the bottom bar up by moveDistance. Activate(false)
 * returns both bars to their bases.
 */
using UnityEngine;
using DarkTonic.MasterAudio;

public class CinematicBars : MonoBehaviour
{
    public Transform topBar;
    public Transform bottomBar;
    public float moveDistance = 1f;
    private Vector3 topBasePos;
    private Vector3 bottomBasePos;
    public SuperSimpleTweenSettings activateTween;
    public SuperSimpleTweenSettings deactivateTween;

    private void Start()
    {
        Init(GameController.instance.uiCamera);
    }

    public void Init(Camera uiCamera)
    {
        var pos = topBasePos = tk2dCameraAnchor.GetAnchoredPosition(uiCamera, tk2dBaseSprite.Anchor.UpperCenter);
        topBar.position = pos;

        pos = bottomBasePos = tk2dCameraAnchor.GetAnchoredPosition(uiCamera, tk2dBaseSprite.Anchor.LowerCenter);
        bottomBar.position = pos;
    }

    public void Activate(bool val)
    {
        SuperSimpleTweenSettings tweenSettings = val ? activateTween : deactivateTween;

        Go.to(topBar, tweenSettings.duration, tweenSettings.Config.position(topBasePos + new Vector3(0, -(val ? moveDistance : 0), 0)));
        // Only the closing tween gets a completion handler, so the object deactivates after the
        // bottom bar is back at its base.
        Go.to(bottomBar, tweenSettings.duration, tweenSettings.Config.position(bottomBasePos + new Vector3(0, val ? moveDistance : 0, 0)).onComplete(val ? null : new System.Action<AbstractGoTween>(OnComplete)));
    }

    void OnComplete(AbstractGoTween tween)
    {
        gameObject.SetActive(false);
    }
}
