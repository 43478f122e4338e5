using UnityEngine;

/// <summary>
/// Tuning for power connection distances. The padding values give hysteresis so links don't flicker
/// at the edge of range.
/// </summary>
[CreateAssetMenu(fileName = "PowerArcConfig", menuName = "SplitterCritters/PowerArcConfig", order = 5)]
public class PowerArcConfig : ScriptableObject
{
	[Tooltip("Everything that isn't a robocritter or a wireless node will use this radius")]
	public float defaultRadius = 5f;
	public float roboCritterRadius = 3f;
	public float wirelessNodeRadius = 3f;

	[Tooltip("To break a connection you must move the object this much farther away.")]
	public float disconnectPadding = 0.5f;

	[Tooltip("Dead critters must move this much farther away to break the connection.")]
	public float deadCritterPadding = 1f;

	public float critterInstaKillRadius = 1f;
	/// <summary>
	/// THis number just needs to be the HIGHEST out of any of the radius values. So it can optimize how it does the split-gap correction.
	/// </summary>
	[Tooltip("THis number just needs to be the HIGHEST out of any of the radius values. So it can optimize how it does the split-gap correction.")]
	public float splitCheckRadius = 6f;
}
