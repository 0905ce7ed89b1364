using ChromaSDK;
using UnityEngine;
using Xunit;

/// <summary>Razer Chroma lighting through RazerChromaManager, the Play* components and the SDK stand-in.</summary>
public class ChromaTests : GameTest {
    const string Keyboard = "RazerChroma/RazerGreen_Keyboard.chroma";

    /// <summary>The first key colour of the animation's first frame, as the SDK stand-in keeps it.</summary>
    static int KeyColor(string animation) {
        return UnityNativeChromaSDK.StandInFrameColor(animation, 0, 0);
    }

    [Fact]
    public void PlayerOneColourLightsTheKeyboardAndAFlashFadesBackToIt() {
        TitleScene.SetUp();                                  // InputManager adds the RazerChromaManager
        Engine.RunFrames(2);

        HeroManager.S.SetPlayerColor(0, Color.blue);
        HeroManager.S.SetPlayerColor(1, Color.green);       // only player one drives the lighting
        Assert.Equal(UnityNativeChromaSDK.ToBGR(Color.blue), KeyColor(Keyboard));
        Assert.True(UnityNativeChromaSDK.IsPlaying(Keyboard));

        Singleton<RazerChromaManager>.Instance.FlashColor(Color.red, 0.2f);   // as DamageManager's vignette does
        Assert.Equal(UnityNativeChromaSDK.ToBGR(Color.red), KeyColor(Keyboard));
        // This assumes 30 frames outlast the 0.2-second flash, so the keyboard has faded back to
        // player one's colour.
        Engine.RunFrames(30);
        Assert.Equal(UnityNativeChromaSDK.ToBGR(Color.blue), KeyColor(Keyboard));
    }

    [Fact]
    public void PlayComponentsPlayAndStopTheirAnimationsWithTheirObject() {
        // The effect files: one second long each.
        foreach (string name in new[] { "Chroma/Hit.chroma", "Chroma/Burst.chroma" }) {
            // A single frame lasting 1 second with five key colours gives each of these animations
            // its one-second length.
            UnityNativeChromaSDK.UpdateFrame(UnityNativeChromaSDK.GetAnimation(name), 0, 1f, new int[5]);
        }
        GameObject effect = new GameObject("Effect");
        // The object starts inactive, so OnEnable runs only after Loop and AnimationName are set
        // below.
        effect.SetActive(false);
        UnityNativeChromaSDKPlayOnEnable onEnable = effect.AddComponent<UnityNativeChromaSDKPlayOnEnable>();
        onEnable.Loop = true;
        // The component gets the name without the .chroma extension, while the checks below look
        // it up with the extension.
        onEnable.AnimationName = "Chroma/Glow";
        effect.SetActive(true);
        Assert.True(UnityNativeChromaSDK.IsPlaying("Chroma/Glow.chroma"));
        effect.SetActive(false);
        Assert.False(UnityNativeChromaSDK.IsPlaying("Chroma/Glow.chroma"));

        GameObject burst = new GameObject("Burst");
        burst.SetActive(false);
        UnityNativeChromaSDKPlayAndDeactivate once = burst.AddComponent<UnityNativeChromaSDKPlayAndDeactivate>();
        once.AnimationName = "Chroma/Burst";
        once.Activate();
        // The check relies on 30 frames lasting less than the one-second Burst animation and 70
        // frames lasting more.
        Engine.RunFrames(30);
        Assert.True(once.enabled && UnityNativeChromaSDK.IsPlaying("Chroma/Burst.chroma"));
        Engine.RunFrames(40);
        Assert.False(once.enabled);                          // switched itself off when the animation ended

        GameObject hit = new GameObject("Hit");
        hit.AddComponent<UnityNativeChromaSDKPlayOnDestroy>().AnimationName = "Chroma/Hit";
        Assert.False(UnityNativeChromaSDK.IsPlaying("Chroma/Hit.chroma"));
        Object.Destroy(hit);
        // Object.Destroy takes effect at the end of the frame, so a frame must run before the
        // destroy hook can start its animation.
        Engine.RunFrames(1);
        Assert.True(UnityNativeChromaSDK.IsPlaying("Chroma/Hit.chroma"));
    }
}
