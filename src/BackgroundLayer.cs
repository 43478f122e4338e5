/*
 * Sets up one background layer. Awake builds a plane at the layer's depth. Start takes the global
 * collider query system when none is assigned, or gives the assigned one the global split manager,
 * and then applies tintColor to every listed critter, terrain and sprite.
 */
using UnityEngine;
using System.Collections.Generic;
using Ferr;

public class BackgroundLayer : MonoBehaviour 
{
	public int layerIndex = 1;
	public float z = 10;

	public ColliderQuerySystem colliderQuerySystem;


	public LayerMask physicsLayer;
	public LayerMask critterLayer;
	public Color tintColor;
	
	public List<WalkyDude> critters = new List<WalkyDude>();
	public List<Ferr2DT_PathTerrain> terrains = new List<Ferr2DT_PathTerrain>();
	public List<tk2dSprite> sprites = new List<tk2dSprite>();

	[System.NonSerialized]
	public Plane plane;

	void Awake()
	{
		// All three points share z, so the plane lies parallel to XY at depth z.
		plane = new Plane(new Vector3(1, 0, z), new Vector3(0,1,z), new Vector3(0, 0, z));
	}

	void Start() 
	{
		if(colliderQuerySystem == null)
		{
			colliderQuerySystem = GameController.instance.colliderQuerySystem;
		}
		else
		{
			colliderQuerySystem.splitManager = GameController.instance.splitManager;
		}
		
		UpdateTints();
	}

	[ContextMenu("Update Tints")]
	private void UpdateTints()
	{
		foreach(WalkyDude dude in critters)
		{
			if(dude == null)
			{
				continue;
			}

			// Critters whose skeleton is not yet built are skipped instead of being tinted.
			if(dude.brent.skeleton != null)
			{
				dude.brent.Color = tintColor;
			}
		}

		foreach(Ferr2DT_PathTerrain terrain in terrains)
		{
			if(terrain == null)
			{
				continue;
			}

			// The Build call is skipped when the terrain already has the tint.
			if(terrain.vertexColor != tintColor)
			{
				terrain.vertexColor = tintColor;
				terrain.Build(true);
			}
		}

		foreach(tk2dSprite sprite in sprites)
		{
			if(sprite == null)
			{
				continue;
			}

			sprite.color = tintColor;
		}
	}
}
