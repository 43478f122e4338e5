/*
 * Shared asset holding the scale multipliers and tween settings that CommonButton uses for press,
 * release, hover-over and hover-out. The default (1, 1, 1) multipliers leave the size unchanged.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "SplitterCritters/Common Button Settings", fileName = "CommonButtonSettings", order = 3)]
public class CommonButtonSettings : ScriptableObject
{
    public Vector3      pressScale  = new Vector3(1.0f, 1.0f, 1.0f);
    public Vector3      hoverScale  = new Vector3(1.0f, 1.0f, 1.0f);
    public SuperSimpleTweenSettings pressTween;
    public SuperSimpleTweenSettings releaseTween;
    public SuperSimpleTweenSettings hoverOverTween;
    public SuperSimpleTweenSettings hoverOutTween;
}
