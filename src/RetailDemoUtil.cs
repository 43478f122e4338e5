/*
 * Unity component that switches its own GameObject off on awake.
 */
using UnityEngine;

public class RetailDemoUtil : MonoBehaviour
{
    private static RetailDemoUtil instance;
    public float resetTime = 10f;

    void Awake()
    {
        // Once inactive, the object gets no further per-frame Unity callbacks.
        gameObject.SetActive(false);
    }
}
