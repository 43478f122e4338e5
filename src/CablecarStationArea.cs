/*
 * While active, each physics step scans the registered critters. Any critter that is enabled,
 * alive, on this background layer, on the ground, touching the area and accepted by the cablecar
 * is sent to ride.
 */
using UnityEngine;

public class CablecarStationArea : BaseArea {

	public Cablecar cablecar;
	public bool active;
	public BackgroundLayer backgroundLayer;

	public bool forceWalkDirection;
	public WalkyDude.Direction walkDirection;

	void FixedUpdate() {

		if ( !active ) {
			return;
		}

		for ( int i = 0; i < ObjectRegistry.allCritters.Count; i++ ) {
			WalkyDude critter = ObjectRegistry.allCritters[i];

			if ( !critter.enabled ) {
				continue;
			}

			if ( critter.isDead ) {
				continue;
			}

			if ( critter.backgroundLayerIndex != backgroundLayer.layerIndex ) {
				continue;
			}

			if ( !critter.isOnGround ) {
				continue;
			}

			// Circle test using the critter's position and radius.
			bool inside = IsCircleTouching( critter.xform.position, critter.radius );
			if ( inside && cablecar.CanDudeRide( critter ) ) {
				cablecar.SendCritter( critter );
			}
		}
	}

	protected override Color GetDefaultColor() {
		return Color.red;
	}
}
