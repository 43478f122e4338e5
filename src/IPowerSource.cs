using UnityEngine;

/// <summary>
/// represents an object that outputs power (battery receiver)
/// </summary>
public interface IPowerSource
{
	/// <summary>
	/// Polled for the current state; this interface has no change notification.
	/// </summary>
	bool HasPower();
}
