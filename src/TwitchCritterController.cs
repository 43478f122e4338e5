/*
 * Attaches a name tag to a walking critter and tracks every enabled tag in a static list. SetData
 * binds it to a WalkyDude, sets the follow target to that dude's brent transform and shows the
 * name in upper case. The Start coroutine holds off alpha updates until the intro and tutorial
 * finish, blanking the tag while the tutorial runs. After that, Update eases the tag's alpha
 * toward nametagIdleAlpha. CorrectOverlap pushes other tags below this one when their bounds
 * intersect.
 */
using Chronos;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;

public class TwitchCritterController : MonoBehaviour
{
    public WalkyDude dude;
    public FollowTarget followTarget;
    public TestChatBubble chatBubble;
    public tk2dTextMesh nametag;
    private bool mouseAlpha;
    public string name;
    private MeshRenderer _nametagRenderer;
    private Transform xform;
    private Vector3 origNametagPos;
    private float nametagTargetAlpha = 1f;
    public float nametagIdleAlpha = 0.3f;
    public float mouseInnerDistance = 1;
    public float mouseOuterDistance = 5;
    public SmoothDampSettings alphaSmooth = new SmoothDampSettings(0.3f);
    /// <summary>
    /// OnEnable and OnDisable keep this list limited to enabled controllers, and CorrectOverlap
    /// scans it.
    /// </summary>
    public static List<TwitchCritterController> controllers = new List<TwitchCritterController>();

    void Awake()
    {
        xform = transform;
        _nametagRenderer = nametag.GetComponent<MeshRenderer>();
        origNametagPos = _nametagRenderer.transform.localPosition;
    }

    IEnumerator Start()
    {
        mouseAlpha = false;
        while (GameController.instance.introSequenceRunning || GameController.instance.tutorialRunning)
        {
            // Every frame of the tutorial resets the tag to fully transparent.
            if (GameController.instance.tutorialRunning)
            {
                nametagTargetAlpha = 0f;
                nametag.Alpha = 0f;
            }
            yield return null;
        }
        mouseAlpha = true;
    }

    public void SetData(WalkyDude dude, string name)
    {
        this.dude = dude;
        transform.position = dude.transform.position;
        followTarget.target = dude.brent.transform;
        nametag.text = name.ToUpperInvariant();
        this.name = name;
    }

    void Update()
    {
        if (mouseAlpha)
        {
            Camera cam = GameController.instance.cameraController.cam;
            Vector2 mousePointViewport = cam.ScreenToViewportPoint(Input.mousePosition);

            Vector2 critterPointViewport = cam.WorldToViewportPoint(xform.position);

            nametagTargetAlpha = nametagIdleAlpha;
            nametag.Alpha = alphaSmooth.GetValue(nametag.Alpha, nametagTargetAlpha);
        }
    }

    void OnEnable()
    {
        controllers.Add(this);
    }

    void OnDisable()
    {
        controllers.Remove(this);
    }

    /// <summary>
    /// Undoes CorrectOverlap moves by restoring the local position recorded in Awake.
    /// </summary>
    public void ResetPosition()
    {
        _nametagRenderer.transform.localPosition = origNametagPos;
    }

    public void CorrectOverlap(int numIterations = 0)
    {
        // Recursion stops after ten passes, which bounds the work when moves keep causing new
        // overlaps.
        if (numIterations == 10)
            return;

        Bounds myBounds = _nametagRenderer.bounds;
        DebugUtil.DebugDrawRect(myBounds.center, myBounds.size, Color.red, 0f);

        foreach (var other in controllers)
        {
            if (other == this)
                continue;

            Bounds otherBounds = other._nametagRenderer.bounds;
            if (myBounds.Intersects(otherBounds))
            {
                // The other tag moves down so its top sits 0.1 below this tag's bottom. With this
                // tag's min y at 2.0 and the other's max y at 2.5, it moves by -0.6.
                other._nametagRenderer.transform.Translate(0f, myBounds.min.y - otherBounds.max.y - 0.1f, 0f, Space.World);
                
                // recalculate bounds
                myBounds = _nametagRenderer.bounds;
                CorrectOverlap(numIterations + 1);
                // The recursive call rescans every tag, so this loop stops after the first move.
                break;
            }
        }
    }
}
