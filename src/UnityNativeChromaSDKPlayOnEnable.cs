/*
 * Plays a named Chroma animation, looping if Loop is set, each time the component is enabled and
 * stops it on disable. It skips unsupported platforms by disabling itself, and it releases the SDK
 * on quit.
 */
using UnityEngine;
using ChromaSDK;

public class UnityNativeChromaSDKPlayOnEnable : MonoBehaviour
{
	/// <summary>
	/// Passed straight to PlayAnimationName to choose looped or one-shot playback.
	/// </summary>
	public bool Loop;
	public string AnimationName = string.Empty;
	private string _mAnimationName = string.Empty;

	private void OnEnable()
	{
		if (!UnityNativeChromaSDK.IsPlatformSupported())
		{
			enabled = false;
			return;
		}

		_mAnimationName = UnityNativeChromaSDK.GetAnimationNameWithExtension(AnimationName);
		UnityNativeChromaSDK.PlayAnimationName(_mAnimationName, Loop);
	}

	private void OnDisable()
	{
		UnityNativeChromaSDK.StopAnimationName(_mAnimationName);
	}

	private void OnApplicationQuit()
	{
		UnityNativeChromaSDK.Uninit();
	}
}
