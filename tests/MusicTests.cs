/*
 * Music and sounds go through MusicManager and FMOD's RuntimeManager, whose list of created
 * instances the tests search by event path. After a restart, a track plays at the saved music
 * volume. A new track replaces the one before it, and an impact picks its event by the tag of the
 * surface it hits.
 */
using FMOD.Studio;
using FMODUnity;
using UnityEngine;
using Xunit;

/// <summary>Music and sound through MusicManager and the FMOD stand-in, from the title scene.</summary>
public class MusicTests : GameTest {
    static EventInstance Instance(string path) {
        // FindLast takes the newest instance of a path, so a fresh play is found ahead of older
        // ones.
        return RuntimeManager.Instances.FindLast(i => i.Path == path);
    }

    static float Volume(EventInstance instance) {
        float volume, final;
        // getVolume gives both the set volume and the final one; only the set volume is returned.
        instance.getVolume(out volume, out final);
        return volume;
    }

    [Fact]
    public void AHitOfAHerosWeaponPlaysTheImpactSoundOfTheSurfaceItHits() {
        HeroWorld.Play(false);
        EnemySoldierSpear1 enemy = CombatWorld.Enemy<EnemySoldierSpear1>(new Vector2(4f, 1f), 50);
        // The Metal tag matches the metal impact event asserted below, and that event must have
        // been created exactly once for the one hit.
        enemy.tag = "Metal";
        Engine.RunFrames(2);
        Pad.Tap(InputActionID.Attack);                       // Clu's shot
        Object.FindObjectOfType<Projectile>().SendMessage("OnTriggerEnter2D", enemy.bodyCollider);
        Assert.Single(RuntimeManager.Instances.FindAll(i => i.Path == "event:/impact/attack_bullet_metal"));
    }

    [Fact]
    public void TitleMusicKeepsTheSavedVolumeAndGivesWayToLevelMusicAndLandingSounds() {
        TitleScene.SetUp();
        Engine.RunFrames(2);
        MusicManager.S.SetMusicVolume(0.25f);              // as the settings panel does, then saves
        // The volume is saved so that the restart below, over the same save folder, reads 0.25
        // back.
        DataManager.Instance.SavePlayerData();

        Engine.Reset();                                     // restart over the same save folder
        TitleScene.SetUp();
        Engine.RunFrames(2);
        EventInstance title = Instance("event:/music/mus_title");
        PLAYBACK_STATE state;
        title.getPlaybackState(out state);
        Assert.Equal(PLAYBACK_STATE.PLAYING, state);
        Assert.Equal(0.25f, Volume(title));
        MusicManager.S.PlayMusic("event:/music/mus_title"); // the track already playing is not restarted
        Assert.Same(title, Instance("event:/music/mus_title"));

        MusicManager.S.PlayMusic("event:/music/mus_level1"); // as Level.InitLevel does
        // Starting another track leaves the title's instance invalid, and the new track takes the
        // same 0.25.
        Assert.False(title.isValid());
        Assert.Equal(0.25f, Volume(Instance("event:/music/mus_level1")));

        // This is read before the landing so that the assert can tell a new one-shot from one made
        // earlier.
        EventInstance earlier = Instance("event:/impact/item_small_metal");
        GameObject ground = new GameObject("Ground") { tag = "Metal", layer = Layers.Ground };
        GameObject item = new GameObject("Item");
        item.transform.position = new Vector3(0, 2, 0);
        PlayItemLandSFX landing = item.AddComponent<PlayItemLandSFX>();
        landing._rigidbody = item.AddComponent<Rigidbody2D>();
        landing._rigidbody.velocity = new Vector2(0, -3);
        item.SendMessage("OnCollisionEnter2D", new Collision2D(ground.AddComponent<BoxCollider2D>(), item.AddComponent<BoxCollider2D>()));
        EventInstance shot = Instance("event:/impact/item_small_metal");
        Assert.True(shot != null && shot != earlier);
        Engine.RunFrames(70);                                // a one-shot of unknown length is cut after a second
        Assert.False(shot.isValid());
    }
}
