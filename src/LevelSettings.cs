/*
 * Holds one per-level flag for whether the win sequence may be skipped; skipping is allowed by
 * default.
 */
using UnityEngine;

public class LevelSettings : MonoBehaviour
{
    public bool allowSkipWinSequence = true;
}
