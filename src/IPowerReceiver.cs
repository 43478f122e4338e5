using UnityEngine;

/// <summary>
/// represents an object that receives power (battery power)
/// </summary>
public interface IPowerReceiver
{
	/// <summary>
	/// true gives the receiver power; false removes it.
	/// </summary>
	void SetPower (bool val);
}
