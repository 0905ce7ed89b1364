using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// HUD counter for one resource type: its icon and the amount held. It refreshes while enabled
/// whenever that resource changes; the count turns to the full colour at the wallet limit.
/// </summary>
public class ResourceUI : MonoBehaviour
{
    public ResourceTypes resourceType;
    public Image icon;
    public Text countText;

    void OnEnable()
    {
        DataManager.Instance.onResourceChanged += OnResourceChanged;
        Refresh();
    }

    void OnDisable()
    {
        if (DataManager.Instance != null)
        {
            DataManager.Instance.onResourceChanged -= OnResourceChanged;
        }
    }

    void OnResourceChanged(ResourceTypes changedType)
    {
        if (changedType == resourceType)
        {
            Refresh();
        }
    }

    public void SetResourceType(ResourceTypes newResourceType)
    {
        resourceType = newResourceType;
        icon.sprite = MenuManager.S.GetSpriteForResourceType(resourceType);
        Refresh();
    }

    public void Refresh()
    {
        DataManager dataManager = DataManager.Instance;
        if (dataManager.currentGameData == null)
        {
            return;
        }

        int amount = dataManager.GetResourceAmount(resourceType);
        countText.text = amount.ToString();

        // Only displayable resources are capped by the wallet, so only they can show as full.
        bool isFull = GUIDisplayManager.S.IsDisplayableResourceType(resourceType) && amount >= dataManager.currentGameData.walletSize;
        SetCountColor(MenuManager.S.GetResourceTextColor(resourceType, isFull));
    }

    public void SetCountColor(Color color)
    {
        countText.color = color;
    }
}
