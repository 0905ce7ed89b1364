using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Persistent owner of the GUI camera, its screen anchors and the end curtain; shows and hides UI
/// panels through their UITransition, and holds the resource display settings.
/// </summary>
public class GUIDisplayManager : MonoBehaviour
{
	public static GUIDisplayManager S;

	public Camera guiCamera;
	public CurtainUI endCurtain;

	[Header("Anchors")]
	public Transform anchorUpperLeft;
	public Transform anchorUpperCenter;
	public Transform anchorUpperRight;
	public Transform anchorMiddleLeft;
	public Transform anchorMiddleCenter;
	public Transform anchorMiddleRight;
	public Transform anchorLowerLeft;
	public Transform anchorLowerCenter;
	public Transform anchorLowerRight;

	[Header("Resources")]
	[Tooltip("Resource types shown in the top bar; their amounts are capped at the wallet size.")]
	public List<ResourceTypes> displayableResourceTypes = new List<ResourceTypes>();
	public float noResourceAlertDuration = 1f;

	[Tooltip("Lowest alpha of a resource pickup blinking before it disappears.")]
	public float resourceFadeAlpha = 0.2f;
	[Tooltip("Blink period factor at the start of the fade; it shrinks to the end value so the blinking speeds up.")]
	public float resourceFadeStartFreq = 0.1f;
	public float resourceFadeEndFreq = 0.02f;

	void Awake()
	{
		if (S != null)
		{
			Destroy(gameObject);
			return;
		}
		if (transform.parent == null)
		{
			DontDestroyOnLoad(gameObject);
		}
		S = this;
	}

	void OnDestroy()
	{
		if (S == this)
		{
			S = null;
		}
	}

	/// <summary>
	/// Shows or hides a UI object. An object with a UITransition slides/fades in or out (using
	/// slideParams when given, else its own) and the transition is returned so callers can wait on
	/// it; any other object is switched at once and null is returned.
	/// </summary>
	public static UITransition SetUiActive(GameObject uiGO, bool isActive, UITransition.SlideParams slideParams = null)
	{
		UITransition transition = uiGO.GetComponent<UITransition>();
		if (transition == null)
		{
			uiGO.SetActive(isActive);
			return null;
		}

		UITransition.SlideParams currSlideParams = slideParams != null ? slideParams : transition.slideParams;
		if (isActive)
		{
			transition.TransitionIn(currSlideParams);
		}
		else
		{
			transition.TransitionOut(currSlideParams);
		}
		return transition;
	}

	Transform GetAnchor(CameraAnchorTypes anchorType)
	{
		switch (anchorType)
		{
			case CameraAnchorTypes.UPPER_LEFT: return anchorUpperLeft;
			case CameraAnchorTypes.UPPER_CENTER: return anchorUpperCenter;
			case CameraAnchorTypes.UPPER_RIGHT: return anchorUpperRight;
			case CameraAnchorTypes.MIDDLE_LEFT: return anchorMiddleLeft;
			case CameraAnchorTypes.MIDDLE_RIGHT: return anchorMiddleRight;
			case CameraAnchorTypes.LOWER_LEFT: return anchorLowerLeft;
			case CameraAnchorTypes.LOWER_CENTER: return anchorLowerCenter;
			case CameraAnchorTypes.LOWER_RIGHT: return anchorLowerRight;
			default: return anchorMiddleCenter;
		}
	}

	/// <summary>
	/// Parents a GUI element to the screen anchor of the given type at localPosition, so it keeps
	/// its place on screen.
	/// </summary>
	public void AttachGUI(Transform guiTransform, CameraAnchorTypes anchorType, Vector3 localPosition)
	{
		guiTransform.SetParent(GetAnchor(anchorType), false);
		guiTransform.localPosition = localPosition;
	}

	public bool IsDisplayableResourceType(ResourceTypes resourceType)
	{
		return displayableResourceTypes.Contains(resourceType);
	}

	/// <summary>
	/// Flashes the counter of a resource the player cannot afford: Chip and RP counters in the
	/// bottom bar, the other types in the top bar.
	/// </summary>
	public void ShowNoResourceAlert(ResourceTypes resourceType)
	{
		MenuManager menuManager = MenuManager.S;
		// A menu that holds the bottom bar keeps its hints: only the counter flashes.
		bool fade = !menuManager.isMenuOpen && !menuManager.IsShopActive();
		if (resourceType == ResourceTypes.Chip)
		{
			if (fade) menuManager.FadeInOutChipUI();
			menuManager.GetBottomBarUI().FlashChip(noResourceAlertDuration);
		}
		else if (resourceType == ResourceTypes.RP)
		{
			if (fade) menuManager.FadeInOutRpUI();
			menuManager.GetBottomBarUI().FlashRP(noResourceAlertDuration);
		}
		else
		{
			menuManager.GetTopBarUI().ShowNoResourceAlert(resourceType, noResourceAlertDuration);
		}
	}
}
