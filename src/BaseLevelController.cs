/*
 * Serializable level record that holds a scene reference, a private level name, an index and a
 * test-level flag.
 */
using UnityEngine;

using System;
using Ferr;

[Serializable]
public class BaseLevelController : UnityEngine.Object 
{
	public UnityEngine.Object scene;
	
	[SerializeField]
	private string levelName;
	[HideInInspector]
	public int index;
	
	public bool isTestLevel;
}
