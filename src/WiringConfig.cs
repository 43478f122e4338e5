/*
 * Holds the nodes, prefabs and wire list for a wiring setup, plus a flag for simulating the wires;
 * it has no behaviour of its own.
 */
using UnityEngine;
using System.Collections.Generic;

[ExecuteInEditMode]
public class WiringConfig : MonoBehaviour {
    public GameObject startNode;
    public Transform endNodeContainer;
    public GameObject endNode;
    public GameObject wirePrefab;
    public GameObject wireNodePrefab;
    public GameObject ropeAnchorPrefab;
    public List<PowerWire> wires = new List<PowerWire>();
    public bool simulateWires = true;
}
