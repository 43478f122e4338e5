using UnityEngine;

public class DeathArea : BaseArea {
	public float extraKillRadius = -0.1f;
	public WalkyDude.DeathType deathType = WalkyDude.DeathType.DeathArea;

	void FixedUpdate() {
		for( int i = 0; i < ObjectRegistry.allCritters.Count; i++ ) {
			var item = ObjectRegistry.allCritters[ i ];
			if( item.enabled == false ) continue;

			// kill the object. they've broken the rules of the game, and are trying to cheat!
			bool inside = IsCircleTouching( item.xform.position, item.radius + item.deathAreaRadiusModifier + extraKillRadius );
			if( inside ) {
				item.Die( deathType, 1.0f );
			}
		}
	}

	protected override Color GetDefaultColor() {
		return Color.red;
	}
}
