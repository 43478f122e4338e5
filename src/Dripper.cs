/*
 * Spawns drips at its own position on a timer: the first after initialDelay, then each after a new
 * interval drawn from spawnRate. Each drip is linked back here, and ReturnDrip destroys it.
 */
using UnityEngine;

public class Dripper : MonoBehaviour {

    public GameObject dripPrefab;

    public RandomSettings spawnRate = new RandomSettings(3, 3);
    float countdown;
    public float initialDelay = 3;

    Transform xform;
    void Awake() {
        xform = transform;
    }

    void Start() {
        countdown = initialDelay;
    }

    void Update() {
        countdown -= Time.deltaTime;
        if (countdown <= 0) {
            // Any overshoot is discarded rather than carried over: a countdown of -0.01 is
            // replaced by a fresh spawnRate value without subtracting the 0.01.
            countdown = spawnRate.GetValue();
            SpawnDrip();
        }
    }

    public void SpawnDrip() {
        GameObject obj = Instantiate(dripPrefab, xform.position, Quaternion.identity);
        // Activating the instance makes the drip run even if the prefab is saved inactive.
        obj.SetActive(true);
        Drip drip = obj.GetComponent<Drip>();
        drip.dripper = this;
    }

    public void ReturnDrip(Drip drip) {
        Destroy(drip.gameObject);
    }
}
