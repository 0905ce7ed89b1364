using FMOD.Studio;
using FMODUnity;
using UnityEngine;

/// <summary>
/// Marked obsolete and holds only fields; the live audio code is in MusicManager.
/// </summary>
[System.Obsolete]
/** MusicManager is a singleton object and is backed by a unity gameobject
 *  to track and manage all the background musics in the game.
 */
public class MusicManagerOld : MonoBehaviour {

    /** unity static pointer to the instantiated singleton */
    public static MusicManagerOld S;

    GameManager gameManager;
    public AudioClip startMusic;
    private EventInstance currentMusic;
    //  volume is regular sound effect volume except for voice
    public float sfxVolumn = .5f;

    //  Audio Sources for cross-fade
    public AudioSource as1;
    public AudioSource as2;

    private float volume;
    private float cfStartTime;
    private float cfDuration;
    private bool isCrossFadingAS1;
    private bool isCrossFadingAS2;
}
