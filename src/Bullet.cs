/*
 * A pooled projectile that flies in a straight line during physics steps and is listed in
 * ObjectRegistry.bullets while enabled. After it is taken from the pool, Init sets its heading,
 * start point and lifetime. FixedUpdate then moves it and linecasts over its recent path. The
 * first enabled BulletTarget it hits is pushed and damaged; the first default-layer collider makes
 * it explode. Expiry and Explode hand the object back to GameController's bullet pool.
 */
using UnityEngine;

public class Bullet : MonoBehaviour {

    Transform xform;
    GameObject gameObj;

    public float damage = 1;
    public float speed = 5;
    public LayerMask raycastLayerMask;

    public float maxLifetime = 4;

    void Awake() {
        xform = transform;
        gameObj = gameObject;
    }

    Vector3 direction;
    Vector3 lastPos;

    float lifetime;
    /// <summary>
    /// The sprite is turned about Z to face the heading; for example, direction (0,1) gives Atan2 =
    /// π/2, which is 90 degrees. The vector is stored as given, so its length also scales how far
    /// the bullet moves each step.
    /// </summary>
    public void Init(Vector2 direction) {
        xform.localRotation = Quaternion.AngleAxis(Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg, Vector3.forward);

        this.direction = direction;
        // Movement adds up in lastPos instead of reading the transform back each step.
        lastPos = xform.position;
        lifetime = maxLifetime;
    }

    void OnEnable() {
        ObjectRegistry.bullets.Add(this);
    }

    void OnDisable() {
        ObjectRegistry.bullets.Remove(this);
    }

    RaycastHit2D[] results = new RaycastHit2D[4];
    void FixedUpdate() {
        lifetime -= Time.fixedDeltaTime;
        // An expired bullet is pooled and neither moves nor tests hits this step.
        if (lifetime < 0) {
            ReturnToPool();
            return;
        }

        Vector3 offset = direction * speed * Time.fixedDeltaTime;
        lastPos += offset;
        xform.position = lastPos;

        // Doubling the offset makes the cast segment twice one step's travel, ending at the new
        // position. For example, a unit direction at speed 5 with a 0.02 s step moves 0.1 and
        // casts back over 0.2.
        offset *= 2;

        // Results holds 4 hits; the first target or wall hit stops the bullet.
        int hits = Physics2D.LinecastNonAlloc(lastPos - offset, lastPos, results, raycastLayerMask.value);
        if (hits > 0) {
            for (int i = 0; i < hits; i++) {
                RaycastHit2D result = results[i];
                BulletTarget other = result.collider.GetComponent<BulletTarget>();
                if (other != null) {
                    // A disabled target is skipped and the loop goes on to later hits; colliders
                    // without a BulletTarget on other layers are skipped too.
                    if (other.enabled) {
                        if (other.recoilScaler > 0) {
                            Rigidbody2D body = other.GetComponent<Rigidbody2D>();
                            if (body != null) {
                                // The impulse runs along the travel direction and is scaled by the
                                // target's recoilScaler.
                                body.AddForce(direction * other.recoilScaler, ForceMode2D.Impulse);
                            }
                        }
                        other.HitByBullet(this);
                        Explode(result.point, Color.red);
                        break;
                    }
                } else if (result.collider.gameObject.layer == Layers.DEFAULT_INT) {
                    Explode(result.point, Color.white);
                    break;
                }
            }
        }
        Debug.DrawLine(lastPos - offset, lastPos, Color.magenta);
    }

    public void Explode(Vector3 pt, Color color) {
        // With no explosion pool, nothing happens here and the bullet keeps flying until its
        // lifetime runs out.
        if (GameController.instance.explosionPool != null) {
            Explosion ex = GameController.instance.explosionPool.GetObject<Explosion>();
            ex.Init(pt, color);
            ReturnToPool();
        }
    }

    public void ReturnToPool() {
        GameController.instance.bulletPool.PutObject(gameObj);
    }
}
