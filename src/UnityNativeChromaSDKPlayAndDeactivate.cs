/*
 * Plays a named Chroma animation when enabled and turns itself off once it stops playing.
 * Disabling stops the animation. Activate re-enables every such component on the object and
 * activates it. The SDK is initialised in Awake and released on quit.
 */
using UnityEngine;
using ChromaSDK;

public class UnityNativeChromaSDKPlayAndDeactivate : MonoBehaviour
{
	public string AnimationName = string.Empty;
	private string _mAnimationName = string.Empty;

	public void Activate()
	{
		// Every sibling component is enabled so each one restarts its animation through OnEnable.
		UnityNativeChromaSDKPlayAndDeactivate[] components = gameObject.GetComponents<UnityNativeChromaSDKPlayAndDeactivate>();
		foreach (UnityNativeChromaSDKPlayAndDeactivate component in components)
		{
			component.enabled = true;
		}

		gameObject.SetActive(true);
	}

	private void OnEnable()
	{
		if (!UnityNativeChromaSDK.IsPlatformSupported())
		{
			enabled = false;
			return;
		}

		// The resolved name is stored so that OnDisable and the playing check refer to the same
		// animation.
		_mAnimationName = UnityNativeChromaSDK.GetAnimationNameWithExtension(AnimationName);
		UnityNativeChromaSDK.PlayAnimationName(_mAnimationName);
	}

	private void OnDisable()
	{
		UnityNativeChromaSDK.StopAnimationName(_mAnimationName);
	}

	private void FixedUpdate()
	{
		// Polled each physics step; disabling the component here runs OnDisable, which stops the
		// animation.
		if (!UnityNativeChromaSDK.IsPlaying(_mAnimationName))
		{
			enabled = false;
		}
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
