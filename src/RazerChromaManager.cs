using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using ChromaSDK;

/// <summary>
/// Drives Chroma keyboard lighting from player 0's colour, with short flashes that fade back to it.
/// </summary>
public class RazerChromaManager : Singleton<RazerChromaManager> {

    /// <summary>
    /// About 30 updates a second; also used as the frame duration given to UpdateFrame.
    /// </summary>
    const float kUpdateInterval = 0.033f;

    public string staticColorAnimPrefix = "RazerChroma/RazerGreen";

    Color _playerColor;
    Coroutine _flashCoroutine = null;
    Dictionary<UnityNativeChromaSDK.Device, int[]> _deviceColorsMap = null;

    protected override void Awake() {
        // On unsupported platforms the component is disabled and base.Awake is skipped, so
        // Instance stays null there.
        if (UnityNativeChromaSDK.IsPlatformSupported()) {
            base.Awake();
            DontDestroyOnLoad(this.gameObject);
            UnityNativeChromaSDK.Init();
            GUIDebugMenuManager.LogColor("green", "RazerChroma init");
        } else {
            enabled = false;
            GUIDebugMenuManager.LogColor("yellow", "RazerChroma platform is not supported");
        }
    }

    void Start() {
        HeroManager.S.PlayerColorChangedEvent += OnPlayerColorChanged;
    }

    void OnApplicationQuit() {
        UnityNativeChromaSDK.Uninit();
    }

    void OnPlayerColorChanged(int playerID, Color color) {
        // Only the first player's colour drives the lighting.
        if (playerID == 0) {
            _playerColor = color;
            SetColorAll(color);
        }
    }

    public void FlashColor(Color color, float duration) {
        // A new flash replaces any running one, so two fades never fight over the colour.
        if (_flashCoroutine != null) {
            StopCoroutine(_flashCoroutine);
        }
        _flashCoroutine = StartCoroutine(FlashColorCoroutine(color, duration));
    }

    IEnumerator FlashColorCoroutine(Color color, float duration) {
        SetColorAll(color);
        WaitForSeconds updateInterval = new WaitForSeconds(kUpdateInterval);
        float startTime = Time.time;
        float timeElapsed = 0;
        while (timeElapsed < duration) {
            yield return updateInterval;
            timeElapsed = Time.time - startTime;
            // The fade target is read on every step, so a player colour change during a flash is
            // followed. timeElapsed/duration goes past 1 on the last step and Lerp clamps it,
            // ending exactly on the player colour.
            Color currColor = Color.Lerp(color, _playerColor, timeElapsed / duration);
            SetColorAll(currColor);
        }
    }

    void SetColorAll(Color color) {
        // NOTE: Seems like the full color effect is executed even if the color doesn't change between calls,
        //       which can sometimes be an extremely expensive spam shared across all animation resources.

        int bgrColor = UnityNativeChromaSDK.ToBGR(color);

        // Walks every device type from ChromaLink up to MAX, so each call costs one animation
        // update per device.
        for (UnityNativeChromaSDK.Device device = UnityNativeChromaSDK.Device.ChromaLink; device < UnityNativeChromaSDK.Device.MAX; device++) {
            // NOTE: Image2ChromaSDK only auto-generates 7-color and pulse effects.
            //      Color change with one ChromaSDK.GetAnimation creates a new temp resource with default black color and caches it;
            //      must explicitly close to refresh cache resource and play new color.

            string staticColorAnim = staticColorAnimPrefix + "_" + device + ".chroma";
            // Closing before GetAnimation is what makes the new colour show instead of the cached
            // one.
            UnityNativeChromaSDK.CloseAnimationName(staticColorAnim);
            int animId = UnityNativeChromaSDK.GetAnimation(staticColorAnim);
            // A negative id means no animation exists for that device and the device is skipped.
            if (animId >= 0) {
                int[] colorsArray = GetDeviceColorsArray(device);
                for (int i = 0, length = colorsArray.Length; i < length; i++) {
                    colorsArray[i] = bgrColor;
                }
                UnityNativeChromaSDK.UpdateFrame(animId, 0, kUpdateInterval, colorsArray);
                //Use safe method in case of race condition across animation loops.
                UnityNativeChromaSDK.PluginPlayAnimationLoop(animId, false);
                //Note: Do not CloseAnimationId(animId); caches leak internally until the App is closed
            }
        }
    }

    /// <summary>
    /// One colour buffer per device, created once and reused for every later update.
    /// </summary>
    int[] GetDeviceColorsArray(UnityNativeChromaSDK.Device device) {
        if (_deviceColorsMap == null) {
            _deviceColorsMap = new Dictionary<UnityNativeChromaSDK.Device, int[]>();
        }
        int[] colors;
        if (!_deviceColorsMap.ContainsKey(device)) {
            colors = UnityNativeChromaSDK.CreateColors(device);
            _deviceColorsMap.Add(device, colors);
        } else {
            colors = _deviceColorsMap[device];
        }
        return colors;
    }
}
