/*
 * Aims and fires an automatic turret. Each Update rebuilds the target list from the registry's
 * friendly and enemy critters. It keeps those within targetRange whose linecast hits nothing on
 * raycastLayerMask. It keeps the current target while that target stays in the list, otherwise it
 * takes the first entry, then turns the aimer toward it and calls Fire along the aimer's up axis.
 * Fire applies the cooldown and takes bullets from the game controller's pool.
 */
using UnityEngine;
using System.Collections.Generic;

public class Turret : MonoBehaviour
{
    public Transform aimer;
    public float aimerRotateSpeed = 20;
    public float targetRange = 2;
    public float cooldownPerShot = .5f;
    public float cooldownTime;
    public float randomSpread = 0.5f;
    public float muzzleLength = 0.5f;
    public LayerMask raycastLayerMask;

    Vector3 selfPos;

    /// <summary>
    /// Rebuilt from scratch every frame by FindTargets, friendly critters first and then enemies,
    /// so targets[0] is a critter whenever both kinds are enabled and one qualifies.
    /// </summary>
    List<MonoBehaviour> targets = new List<MonoBehaviour>();
    /// <summary>
    /// One slot is enough, because TrackTarget only needs to know whether anything on the mask lies
    /// between turret and target.
    /// </summary>
    RaycastHit2D[] raycastResults = new RaycastHit2D[1];

    public bool targetEnemies = true;
	public bool targetCritters = true;
    MonoBehaviour currentTarget;

    void Start ()
    {

	}

	void Update ()
    {
        selfPos = transform.position;
        FindTargets();

        // Check current target is valid
        if (!targets.Contains(currentTarget)) {
            currentTarget = null;
        }

        if (currentTarget == null && targets.Count > 0) {
            currentTarget = targets[0];
        }

        // Debug draw all targets
        for (int i = 0; i < targets.Count; ++i)
        {
            Debug.DrawLine(selfPos, targets[i].transform.position, Color.red);
        }

        if (currentTarget != null)
        {
            Vector3 targetPos = currentTarget.transform.position;
            Debug.DrawLine(selfPos, targetPos, Color.green);
            // Atan2 gives the angle measured from +x, and subtracting 90 degrees points the
            // aimer's up axis (+y) at the target instead; a target straight above gives 90 - 90 =
            // 0, so no rotation.
            Quaternion newRotation = Quaternion.AngleAxis(Mathf.Atan2(targetPos.y - selfPos.y, targetPos.x - selfPos.x) * Mathf.Rad2Deg - 90, Vector3.forward);
            // Turns at most aimerRotateSpeed degrees per second, so the aimer can lag behind a
            // moving target.
            aimer.transform.localRotation = Quaternion.RotateTowards(aimer.transform.localRotation, newRotation, Time.deltaTime * aimerRotateSpeed);

            // Fires along where the aimer points now, not at the target itself, so shots can go
            // wide while it is still turning; Fire's cooldown limits the rate.
            Fire(aimer.transform.up);
        }
	}

    void FindTargets()
    {
        targets.Clear();

        if (targetCritters)
        {
            for (int i = 0; i < ObjectRegistry.friendlyCritters.Count; ++i)
            {
                TrackTarget(ObjectRegistry.friendlyCritters[i]);
            }
        }

        if (targetEnemies)
        {
            for (int i = 0; i < ObjectRegistry.enemyCritters.Count; ++i)
            {
                TrackTarget(ObjectRegistry.enemyCritters[i]);
            }
        }
    }

    public void TrackTarget(MonoBehaviour target)
    {
        Vector3 tPos = target.transform.position;
        float dist = Vector3.Distance(selfPos, tPos);

        if (dist > targetRange)
        {
            return;
        }

        if (Physics2D.LinecastNonAlloc(selfPos, tPos, raycastResults, raycastLayerMask.value) > 0)
        {
            return;
        }

        targets.Add(target);
    }

    public bool Fire(Vector2 direction)
    {
        if (cooldownTime > Time.time)
            return false;
        
        // The cooldown is set before the pool check, so a call that finds no pool still starts it.
        cooldownTime = Time.time + cooldownPerShot;
       
        // Randomize the spread a little bit
        direction = (direction.VectorToRad() + Random.Range(-randomSpread, randomSpread)).RadToVector();

        if (GameController.instance.bulletPool != null)
        {
            var bullet = GameController.instance.bulletPool.GetObject<Bullet>();
            // Spawns the bullet muzzleLength units out from the turret along the spread direction.
            bullet.transform.position = transform.position + (Vector3)(direction * muzzleLength);
            bullet.Init(direction);

            return true;
        }

        return false;
    }

    public void OnDrawGizmosSelected()
    {
        DebugUtil.DebugDrawCircle(transform.position, targetRange, Color.red);

    }
}
