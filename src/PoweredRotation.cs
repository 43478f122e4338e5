/*
 * When its switch changes, tweens target's local rotation toward rotation degrees about z, passing
 * isRelative to the tween, stepped in FixedUpdate with the configured duration and easing.
 */
using UnityEngine;

public class PoweredRotation : Switchable
{
    public Transform target;
    public float rotation;
    public bool isRelative;
    public SuperSimpleTweenSettings tweenSettings;

    public override void OnSwitchChanged()
    {
        Go.to(target, tweenSettings.duration,
            Go.GetConfig.localRotation(Quaternion.AngleAxis(rotation, Vector3.forward), isRelative)
            .setUpdateType(GoUpdateType.FixedUpdate)
            .setEaseType(tweenSettings.easeType)
        );
    }
}
