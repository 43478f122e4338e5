using UnityEngine;

/// <summary>
/// Source object for an arc
/// </summary>
public interface IArcSource
{
    /// <summary>
    /// fromPoint must be assigned on every return, as C# requires for out parameters.
    /// </summary>
    bool CanArcTo(IArcTarget target, Vector3 pt,out Vector3 fromPoint);
}
