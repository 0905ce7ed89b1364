/*
 * Labels a build spot on screen with an item name, an optional fusion note and a resource icon.
 */
using UnityEngine;
using UnityEngine.UI;

public class BuildAreaUI : MonoBehaviour
{
    public RectTransform rectTransform;
    public Text label;
    public Image icon;
    [LocalizedTextID]
    public string fusionTextID;
    public Color defaultTextColor = Color.white;
    public Color fusionTextColor = Color.green;
    public Color invalidTextColor = Color.red;

    void Awake()
    {
        rectTransform.anchoredPosition = Vector2.zero;
    }

    public void SetPosition(Vector3 worldPosition, Camera cam)
    {
        // Viewport coordinates run from 0 to 1, so pinning both anchors there with a zero
        // anchoredPosition puts the pivot on that point. For example, (0.5, 0.25) is centred and a
        // quarter of the way up.
        Vector2 viewPosition = cam.WorldToViewportPoint(worldPosition);
        rectTransform.anchorMin = viewPosition;
        rectTransform.anchorMax = viewPosition;
        gameObject.SetActive(true);
    }

    public void SetItem(PlaceItemSkill item, ResourceTypes resourceType, bool isFusion, bool isInvalid)
    {
        label.text = item.GetDisplayName() + (isFusion ? "\n" + DialogController.S.GetLocalizedText(fusionTextID) : string.Empty);
        // Invalid wins over fusion, which wins over default.
        label.color = (isInvalid) ? invalidTextColor : (isFusion) ? fusionTextColor : defaultTextColor;
        icon.sprite = MenuManager.S.GetSpriteForResourceType(resourceType);
    }
}
