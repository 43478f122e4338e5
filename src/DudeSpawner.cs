/*
 * After startDelay, repeatedly spawns walkers from a prefab at this position and tracks them in
 * spawnList. Each cycle waits while a positive maxLivingDudes cap is reached, then while the
 * spawner is switched off or unpowered, then spawnRate seconds. Update prunes dead or destroyed
 * walkers, which frees room under the cap.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class DudeSpawner : MonoBehaviour
{
	public GameObject prefab;
	[Tooltip("if non-zero, spawner will only spawn this many dudes.")]
	public int maxLivingDudes;
	public float spawnRate = 1f;
	public float startDelay = 4f;
	public List<WalkyDude> spawnList = new List<WalkyDude>();

	IEnumerator Start()
	{
		yield return new WaitForSeconds(startDelay);

		while(true)
		{
			if(maxLivingDudes > 0)
			{
				while(spawnList.Count >= maxLivingDudes)
				{
					yield return null;
				}
			}

			// don't spawn if not powered
			while(!Switchable.IsSwitchedOn(this) || !Powered.HasPower(this))
			{
				yield return null;
			}

			// Power and switch state are checked only before this delay, not again before Spawn.
			yield return new WaitForSeconds(spawnRate);

			Spawn();
		}
	}

	void Update()
	{
		for(int i = 0; i < spawnList.Count; i++)
		{
			WalkyDude dude = spawnList[i];
			if(dude.isDead || dude == null)
			{
				spawnList.RemoveAt(i);
				// Step back so the element shifted into slot i is checked on the next pass.
				i--;
			}
		}
	}

	void Spawn()
	{
		GameObject go = Object.Instantiate(prefab, transform.position, Quaternion.identity);
		go.SetActive(true);
		WalkyDude dude = go.GetComponent<WalkyDude>();

		dude.restartLevelOnDeath = false;

		dude.BeginLevel();
		spawnList.Add(dude);
	}
}
