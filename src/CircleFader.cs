/*
 * Drives a circular-wipe fader by animating its material's innerRadius and TargetPoint shader
 * properties. FadeOut tweens Radius from maxRange down to 0, closing the circle, and FadeIn tweens
 * it from 0 back up to maxRange. The Transform overloads also re-aim TargetPoint on every tween
 * update, so the circle follows a moving object. Each fade first activates the object and kills
 * tweens targeting this component, so a new fade replaces one still running. The tween drives
 * Radius by name, so that property's setter is what writes each value into the material.
 */
using DarkTonic.MasterAudio;
using System;
using UnityEngine;

public class CircleFader : MonoBehaviour
{
    public Material faderMaterial;
    public SimpleTweenSettings fadeOutTween;
    public SimpleTweenSettings fadeInTween;
    public Camera uiCamera;
    public Camera worldCamera;
    /// <summary>
    /// Shader property IDs are looked up once in Awake and used by the Radius and TargetPoint
    /// setters.
    /// </summary>
    private int innerRadiusProp;
    private int targetPointProp;
    public float maxRange = 1000f;
    public bool setTargetPoint = true;
    [SerializeField]
    private float _radius;
    [SerializeField]
    private Vector2 _targetPoint;
    
    private void Awake()
    {
        innerRadiusProp = Shader.PropertyToID("innerRadius");
        targetPointProp = Shader.PropertyToID("TargetPoint");

        // The cloned material gives this fader its own copy, so changing radius and target point
        // does not change other renderers that share the original asset.
        faderMaterial = new Material(faderMaterial);
        GetComponent<Renderer>().sharedMaterial = faderMaterial;

        // Re-assigning the serialized radius runs the setter, which pushes the inspector value
        // into the new material copy.
        Radius = Radius;
        TargetPoint = TargetPoint;
        TargetPoint = transform.position;
    }

    public float Radius
    {
        get
        {
            return _radius;
        }
        set
        {
            _radius = value;
            faderMaterial.SetFloat(innerRadiusProp, _radius);
        }
    }

    public Vector2 TargetPoint
    {
        get { return _targetPoint; }
        set
        {
            _targetPoint = value;
            // When setTargetPoint is false the field still updates, but the shader keeps its
            // previous target.
            if (setTargetPoint)
            {
                faderMaterial.SetVector(targetPointProp, _targetPoint);
            }
        }
    }

    public void FadeOut(bool timescaled = true, System.Action onComplete = null)
    {
        Radius = maxRange;

        gameObject.SetActive(true);
        Go.killAllTweensWithTarget(this);

        // floatProp animates the Radius property by its string name, so renaming that property
        // would stop the fade from reaching the material.
        var config = fadeOutTween.Config.floatProp("Radius", 0f).setEaseType(GoEaseType.SineOut);
        if (onComplete != null)
        {
            config.onComplete(x => onComplete());
        }

        if (!timescaled)
        {
            // With timescaled false the fade keeps advancing while Time.timeScale is 0.
            config.setUpdateType( GoUpdateType.TimeScaleIndependentUpdate );
        }

        Go.to(this, fadeOutTween.duration, config);
    }

    public void FadeOut(Transform targetTransform, bool disableOnComplete = false)
    {
        Radius = maxRange;

        gameObject.SetActive(true);
        Go.killAllTweensWithTarget(this);

        var config = fadeOutTween.Config.floatProp("Radius", 0f).setEaseType(GoEaseType.SineOut);

        if (disableOnComplete)
        {
            config.onComplete(OnCompleteDisable);
        }

        // With a null transform the circle stays centred on whatever TargetPoint already holds.
        if (targetTransform != null)
        {
            config.onUpdate((x) => {
                if(worldCamera != null && uiCamera != null)
                {
                    // With both cameras set, the target's world position is mapped into viewport
                    // coordinates and then into the UI camera's space. For example, a target at
                    // viewport (0.5, 0.5) lands at the UI camera's centre.
                    Vector3 viewportPoint = worldCamera.WorldToViewportPoint(targetTransform.position);
                    TargetPoint = uiCamera.ViewportToWorldPoint(viewportPoint);
                }
                else
                {
                    TargetPoint = targetTransform.position;
                }

            });
        }

        Go.to(this, fadeOutTween.duration, config);
    }

    public void FadeIn( bool timescaled = true )
    {
        gameObject.SetActive(true);
        Radius = 0f;
        Go.killAllTweensWithTarget(this);

        // This overload always deactivates the object when the circle is fully open, while the
        // Transform overload makes that optional.
        var config = fadeInTween.Config.floatProp("Radius", maxRange).onComplete(OnCompleteDisable).setEaseType(GoEaseType.SineIn);
        if (!timescaled)
        {
            config.setUpdateType(GoUpdateType.TimeScaleIndependentUpdate);
        }

        Go.to(this, fadeInTween.duration, config);
    }

    public void FadeIn(Transform targetTransform, bool deactivateOnFinish = true)
    {
        gameObject.SetActive(true);
        Radius = 0f;
        Go.killAllTweensWithTarget(this);

        var config = fadeInTween.Config.floatProp("Radius", maxRange);
        if (deactivateOnFinish)
        {
            config.onComplete(OnCompleteDisable);
        }

        if (targetTransform != null)
        {
            config.onUpdate((x) => {
                if (worldCamera != null && uiCamera != null)
                {
                    Vector3 viewportPoint = worldCamera.WorldToViewportPoint(targetTransform.position);
                    TargetPoint = uiCamera.ViewportToWorldPoint(viewportPoint);
                }
                else
                {
                    TargetPoint = targetTransform.position;
                }
            });
        }

        Go.to(this, fadeInTween.duration, config);
    }

    void OnCompleteDisable(AbstractGoTween t)
    {
        gameObject.SetActive(false);
    }
}
