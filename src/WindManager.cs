using UnityEngine;

/// <summary>
/// Turns the motion of the play box into wind on ropes and wobblers; things trail behind the motion.
/// </summary>
public class WindManager : MonoBehaviour
{
	public void ApplyWind (Vector3 velocity, float force, float maxForce) {
		Vector2 wind = -(Vector2)velocity * force;
		if (wind.magnitude > maxForce) wind = wind.normalized * maxForce;

		for (int i = 0; i < ObjectRegistry.ropes.Count; i++) {
			ObjectRegistry.ropes[i].ApplyWind(wind);
		}
		for (int i = 0; i < ObjectRegistry.wobblers.Count; i++) {
			ObjectRegistry.wobblers[i].ApplyWind(wind);
		}
	}
}
