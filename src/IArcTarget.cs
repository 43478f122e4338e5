/*
 * Declares an object that can receive an arc, with a position and a transform.
 */
using UnityEngine;

public interface IArcTarget {
  Vector3 ArcPosition {
    get;
  }
  Transform ArcTransform {
    get;
  }
  bool CanReceiveArc ();
}
