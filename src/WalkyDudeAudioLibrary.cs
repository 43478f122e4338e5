/*
 * Groups the sound objects played for critter actions into a single asset, created from the
 * editor's create menu, with headed sections for jumping, enemy and killer critters.
 */
using System;
using UnityEngine;
using System.Diagnostics.CodeAnalysis;
using Random = UnityEngine.Random;



[CreateAssetMenu(fileName = "DudeSoundLibrary", menuName = "SplitterCritters/DudeSoundLibrary", order = 5)]
public class WalkyDudeAudioLibrary : ScriptableObject
{
    public TatSoundObject die;
    public TatSoundObject celebrate;
    public TatSoundObject getup;
    public TatSoundObject teeter;

    public TatSoundObject critterSpashSmall;
    public TatSoundObject critterSpashBig;
    public TatSoundObject critterSwim;
    public TatSoundObject hop;

    public TatSoundObject footstep;
    [Header("Jumping Dudes")]
    public TatSoundObject jump;
    public TatSoundObject land;

    [Header("Enemy Dudes")]
    public TatSoundObject chompSmall;
    public TatSoundObject chompBig;
    public TatSoundObject chompHit;

    [Header("Killer Dudes")]
    public TatSoundObject killEnemy;
}
