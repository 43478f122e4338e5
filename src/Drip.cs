/*
 * A falling drop that acts on its first collision. It spawns a splash at the first contact point
 * and, when killDudes is set, kills a WalkyDude it hits. It then hands itself back to its Dripper,
 * or destroys itself if it was spawned without one.
 */
using UnityEngine;

public class Drip : MonoBehaviour {

    public GameObject splashPrefab;

    public bool killDudes = true;
    [System.NonSerialized]
    public Dripper dripper;

    void OnCollisionEnter2D(Collision2D collision) {
        if (splashPrefab != null) {
            Instantiate(splashPrefab, collision.contacts[0].point, Quaternion.identity);
        }

        if (killDudes) {
            var dude = collision.collider.GetComponent<WalkyDude>();
            if (dude != null) {
                dude.Die(WalkyDude.DeathType.Drip);
            }
        }

        if (dripper != null) {
            dripper.ReturnDrip(this);
        } else {
            Destroy(this.gameObject);
        }
    }
}
