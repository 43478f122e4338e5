/*
 * Acts as the level exit. Each frame, while the area is unsplit and open, it sends each enabled
 * friendly critter that stands inside, shares its background layer and may enter the ship to
 * ReachExit. The enabled state is mirrored onto the spaceship.
 */
using UnityEngine;

public class CritterExitArea : BaseArea {
	public Spaceship spaceship;
	public int backgroundLayerIndex;

	public bool canDudesEnter = true;

	protected override void Awake() {
		base.Awake();

		// Registers itself as the controller's exit area, replacing any exit set earlier.
		GameController.instance.exitArea = this;
	}

	void Start() {

	}

	void Update() {
		// a little optimization. When no splits are happening, we can only count dudes that are not inside this area yet
		if( numSplits > 0 || canDudesEnter == false ) {
			return;
		}

		for( int i = 0; i < ObjectRegistry.friendlyCritters.Count; i++ ) {
			var critter = ObjectRegistry.friendlyCritters[ i ];
			if( critter.enabled == false ) continue;

			if( critter.backgroundLayerIndex != backgroundLayerIndex ) {
				continue;
			}
			if( critter.canEnterShip == false ) {
				continue;
			}

			bool inside = IsPointInside( critter.xform.position );
			if( inside ) {
				critter.ReachExit( this );
			}
		}
	}

	/// <summary>
	/// Forwards to the spaceship only when the value actually changes.
	/// </summary>
	public override void SetEnabled( bool val ) {
		bool wasEnabled = _isEnabled;
		base.SetEnabled( val );
		if( val == wasEnabled ) return;

		spaceship.SetEnabled( val );
	}

	protected override Color GetDefaultColor() {
		return Color.white;
	}
}
