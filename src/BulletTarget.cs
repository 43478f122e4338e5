/*
 * Keeps a health value that each bullet reduces by its damage. At zero or below, Die invokes OnDie
 * if it is set, and otherwise deactivates the object. Bullet reads recoilScaler to size its
 * knockback.
 */
using UnityEngine;

public class BulletTarget : MonoBehaviour {

    public float health = 10;
    public float recoilScaler = 1f;

    public void HitByBullet(Bullet bullet) {
        health -= bullet.damage;
        if (health <= 0) {
            Die();
        }
    }

    public System.Action OnDie;
    public void Die() {
        if (OnDie != null) {
            OnDie.Invoke();
        } else {
            gameObject.SetActive(false);
        }
    }
}
