/*
 * Registers itself as the ship's start position and deactivates the exit area.
 */
using UnityEngine;

public class SpaceshipStartPosition : MonoBehaviour
{
	void Awake()
	{
		GameController.instance.spaceship.startPosition = this; 
	}

	void Start()
	{
		GameController.instance.exitArea.gameObject.SetActive (false);
	}
}
