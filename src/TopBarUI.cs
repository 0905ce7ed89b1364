/*
 * Drives the top bar: player and tower health, portraits, shoulder-button hints and a resource
 * panel. Resource entries are kept in a map by type, seeded with the template ResourceUI; an entry
 * is cloned from that template the first time its type has displayable save data, and later
 * updates refresh or hide it. Updates come from DataManager's resource-changed event, subscribed
 * in Start, and from a full pass whenever the panel is turned on.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class TopBarUI : MonoBehaviour
{
    public GameObject portraitsAnchor;
    public HeroGUI playerHealth;
    public TowerHealthUI towerHealth;

    public GameObject resourcesPanel;
    public ResourceUI resourceUI;

    public GameObject leftShoulder;
    public GameObject rightShoulder;

    public Image leftShoulderIcon;
    public Image rightShoulderIcon;

    /// <summary>
    /// One ResourceUI per type; entries are added but never removed, only deactivated.
    /// </summary>
    Dictionary<ResourceTypes, ResourceUI> _resourceUIMap = new Dictionary<ResourceTypes, ResourceUI>();

    void Awake()
    {
        _resourceUIMap.Add(resourceUI.resourceType, resourceUI);
        leftShoulder.SetActive(false);
        rightShoulder.SetActive(false);
        portraitsAnchor.SetActive(false);
        resourcesPanel.SetActive(false);
        playerHealth.gameObject.SetActive(false);
        towerHealth.gameObject.SetActive(false);
    }

    void Start()
    {
        DataManager.Instance.onResourceChanged += OnResourceChanged;
    }

    void OnResourceChanged(ResourceTypes resourceType)
    {
        // Changes to types GUIDisplayManager does not list as displayable are ignored.
        if (GUIDisplayManager.S.IsDisplayableResourceType(resourceType)) {
            UpdateResourceUI(DataManager.Instance.currentGameData, resourceType);
        }
    }

    public void UpdateResourcesPanel()
    {
        List<ResourceTypes> displayableResourceTypes = GUIDisplayManager.S.displayableResourceTypes;
        GameData currentGameData = DataManager.Instance.currentGameData;
        for (int i = displayableResourceTypes.Count, n = 0; n < i; ++n)
        {
            ResourceTypes rt = displayableResourceTypes[n];
            UpdateResourceUI(currentGameData, rt);
        }
    }

    void UpdateResourceUI(GameData currentGameData, ResourceTypes rt)
    {
        ResourceUI rUI = _resourceUIMap.ContainsKey(rt) ? _resourceUIMap[rt] : null;
        ResourceSaveData resourceData = currentGameData.GetResourceSaveData(rt);
        // A type is shown only when its save data exists and is marked displayable; otherwise an
        // existing entry is hidden and none is created.
        bool active = resourceData != null && resourceData.isDisplayable;

        if (active) {
            // A missing entry is created on first need; an existing one is refreshed to show the
            // current value.
            if (rUI == null) {
                rUI = AddNewResourceUI(rt);
            }
            else {
                rUI.Refresh();
            }
        }

        if (rUI != null) {
            rUI.gameObject.SetActive(active);
        }
    }

    ResourceUI AddNewResourceUI(ResourceTypes resourceType)
    {
        GameObject resourceUIGO = resourceUI.gameObject;
        // Cloning the template gives new entries its layout and components; SetParent with false
        // keeps the clone's local values under the panel.
        GameObject copyGO = Object.Instantiate(resourceUIGO);
        copyGO.name = resourceType.ToString();
        copyGO.transform.SetParent(resourcesPanel.transform, false);
        
        ResourceUI newResourceUI = copyGO.GetComponent<ResourceUI>();
        newResourceUI.SetResourceType(resourceType);
        // Registering the clone makes later updates and alerts for this type reuse it.
        _resourceUIMap.Add(resourceType, newResourceUI);
        
        return newResourceUI;
    }

    public void SetResourcesPanelActive(bool isActive)
    {
        // The full refresh runs only when an inactive panel is being turned on.
        if (!resourcesPanel.activeSelf && isActive) {
            UpdateResourcesPanel();
        }
        GUIDisplayManager.SetUiActive(resourcesPanel, isActive);
    }

    public void ShowNoResourceAlert(ResourceTypes resourceType, float duration)
    {
        // Types without an entry show no alert.
        if (_resourceUIMap.ContainsKey(resourceType))
        {
            ResourceUI rUI = _resourceUIMap[resourceType];
            StartCoroutine(NoResourceAlert(rUI, duration));
        }
    }

    IEnumerator NoResourceAlert(ResourceUI rUI, float duration)
    {
        MenuManager menuManager = MenuManager.S;
        // The count takes the alert color for duration seconds, then the normal color MenuManager
        // gives for this type.
        rUI.SetCountColor(menuManager.resourceColorAlert);

        yield return new WaitForSeconds(duration);

        Color textColor = menuManager.GetResourceTextColor(rUI.resourceType, false);
        rUI.SetCountColor(textColor);
    }

    public void ShowShoulderButtons(Sprite leftSprite, Sprite rightSprite)
    {
        leftShoulderIcon.sprite = leftSprite;
        rightShoulderIcon.sprite = rightSprite;
        GUIDisplayManager.SetUiActive(leftShoulder, true);
        GUIDisplayManager.SetUiActive(rightShoulder, true);
    }

    public void HideShoulderButtons()
    {
        GUIDisplayManager.SetUiActive(leftShoulder, false);
        GUIDisplayManager.SetUiActive(rightShoulder, false);
    }

    public void SetHealthUIActive(bool isActive)
    {
        GUIDisplayManager.SetUiActive(playerHealth.gameObject, isActive);
    }

    public void SetPortraitsActive(bool isActive)
    {
        GUIDisplayManager.SetUiActive(portraitsAnchor, isActive);
    }

    /// <summary>
    /// Tower health and shoulder buttons are left as they are.
    /// </summary>
    public void SetVisible(bool isVisible)
    {
        SetHealthUIActive(isVisible);
        SetPortraitsActive(isVisible);
        SetResourcesPanelActive(isVisible);
    }
}
