/*
 * Points from this object to the LaserOutlet it stands for.
 */
using UnityEngine;

public class LaserOutletTarget : MonoBehaviour {
    public LaserOutlet outlet;
}
