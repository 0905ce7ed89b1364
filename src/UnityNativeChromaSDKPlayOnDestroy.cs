/*
 * Plays a named Chroma animation once, when the object is destroyed, on platforms that support it.
 * The SDK is initialised in Awake and released on quit.
 */
using UnityEngine;
using ChromaSDK;

public class UnityNativeChromaSDKPlayOnDestroy : MonoBehaviour
{
	public string AnimationName = string.Empty;

	private void OnDestroy()
	{
		if (!UnityNativeChromaSDK.IsPlatformSupported())
		{
			enabled = false;
			return;
		}

		// The configured name is resolved to its file name with extension before playing.
		string animationName = UnityNativeChromaSDK.GetAnimationNameWithExtension(AnimationName);
		UnityNativeChromaSDK.PlayAnimationName(animationName);
	}

	private void Awake()
	{
		UnityNativeChromaSDK.Init();
	}

	private void OnApplicationQuit()
	{
		UnityNativeChromaSDK.Uninit();
	}
}
