/*
 * Lays out a bar of input hints, where each display option becomes a button group under the left
 * or right anchor. Each group holds a localized description and one button per input action.
 * Groups, texts and buttons come from pools that are reused through index cursors and grown by
 * cloning. SetDisplayOptions rewinds the cursors, fills both sides and hides whatever is left
 * over. Showing and hiding go through uiTransition, and the chip and RP displays keep their own
 * visibility flags and can flash an alert color.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using Rewired;

public class BottomBarUI : MonoBehaviour
{
    public float showDuration = 1f;
    public GameObject chipGO;
    public GameObject rpGO;
    public List<GameObject> buttonGroups;
    public List<Text> descriptionTexts;
    public List<ButtonGUIControl> buttons;
    public List<ButtonGUIControl> buttonsWithLabels;
    public Transform leftAnchor;
    public Transform rightAnchor;
    public UITransition uiTransition;

    /// <summary>
    /// Kept so FadeInOut can stop a running fade and restart the hold timer, instead of letting two
    /// fades overlap.
    /// </summary>
    Coroutine fadeCoroutine;
    /// <summary>
    /// Pool cursors, where each counts the entries handed out since SetDisplayOptions last reset
    /// it; entries at or past the cursor get hidden.
    /// </summary>
    int buttonGroupIndex;
    int buttonWithLabelIndex;
    int buttonIndex;
    int descriptionIndex;
    /// <summary>
    /// Group template, emptied of children in Awake and kept inactive, so clones start as empty
    /// groups.
    /// </summary>
    GameObject buttonGroupPrefab;
    bool _isChipVisible = true;
    bool _isRpVisible = true;
    GameObject _lastVisibleSourceGO;

    void Awake()
    {
        // Clone the first button group for use instantiating new ones.
        buttonGroupPrefab = buttonGroups[0];
        Transform parent = transform;
        Transform prefabParent = buttonGroupPrefab.transform;
        // Moves every child of the first group out to this object, inactive, so the texts and
        // buttons it held stay in the pools; reparenting shrinks childCount, which ends the loop.
        while (prefabParent.childCount > 0)
        {
            Transform scaleTransform = prefabParent.GetChild(0);
            scaleTransform.gameObject.SetActive(false);
            scaleTransform.SetParent(parent, false);
        }
        buttonGroupPrefab.SetActive(false);
        // The template leaves the reusable list, so GetButtonGroup clones it only when every live
        // group is taken.
        buttonGroups.RemoveAt(0);
    }

    public void SetVisible(bool isVisible, GameObject sourceGO = null)
    {
        // If just turning on, with a new sourceGO, store it:
        if (isVisible && sourceGO != _lastVisibleSourceGO)
        {
            _lastVisibleSourceGO = sourceGO;
        }
        // Otherwise if going to off, only allow the request if it's from the same sourceGO...
        // This prevents multiple enable/disable calls from confusing state.
        else if (!isVisible && _lastVisibleSourceGO != null && sourceGO != _lastVisibleSourceGO)
        {
            // Example: A shows the bar, then B shows it, then A hides it; A's hide is dropped
            // because B is stored. The stored source is not cleared on hide, so hides from other
            // objects are also dropped until the next show.
            return;
        }
        uiTransition.SetActive(isVisible);
    }

    public void FadeInOut()
    {
        if (fadeCoroutine != null)
        {
            StopCoroutine(fadeCoroutine);
        }
        fadeCoroutine = StartCoroutine(DoFadeInOut());
    }

    IEnumerator DoFadeInOut()
    {
        SetVisible(true);
        // The showDuration wait starts only after the show transition ends, so the bar stays fully
        // shown that long. Both calls pass a null source, so a show with a non-null source in
        // between makes the final hide be dropped.
        while (uiTransition.IsTransitionInProgress())
        {
            yield return null;
        }
        yield return new WaitForSeconds(showDuration);
        SetVisible(false);
        fadeCoroutine = null;
    }

    public void SetDisplayOptions(List<BottomBarDisplayOption> leftAlignedOptions, List<BottomBarDisplayOption> rightAlignedOptions)
    {
        buttonGroupIndex = 0;
        buttonWithLabelIndex = 0;
        buttonIndex = 0;
        descriptionIndex = 0;

        SetDisplayOptions(leftAlignedOptions, leftAnchor);
        SetDisplayOptions(rightAlignedOptions, rightAnchor);

        // Anything not handed out this time, including leftovers from a longer earlier layout, is
        // deactivated.
        for (int i = buttonIndex; i < buttons.Count; i++)
        {
            buttons[i].gameObject.SetActive(false);
        }

        for (int i = buttonWithLabelIndex; i < buttonsWithLabels.Count; i++)
        {
            buttonsWithLabels[i].gameObject.SetActive(false);
        }

        for (int i = buttonGroupIndex; i < buttonGroups.Count; i++)
        {
            buttonGroups[i].SetActive(false);
        }

        for (int i = descriptionIndex; i < descriptionTexts.Count; i++)
        {
            descriptionTexts[i].gameObject.SetActive(false);
        }

        // Reapplying the stored flags also moves chip and RP to the end of their parents' child
        // order, which places them after the groups if they share an anchor.
        SetChipVisible(_isChipVisible);
        SetRpVisible(_isRpVisible);
    }

    void SetDisplayOptions(List<BottomBarDisplayOption> options, Transform parent)
    {
        bool isOptionsEmpty = (options == null || options.Count == 0);
        if (isOptionsEmpty)
        {
            return;
        }

        ButtonGUIManager buttonGUIManager = ButtonGUIManager.S;

        for (int i = 0, imax = options.Count; i < imax; i++)
        {
            BottomBarDisplayOption buttonDescription = options[i];
            GameObject buttonGroupGO = GetButtonGroup();

            Transform buttonGroupTransform = buttonGroupGO.transform;
            buttonGroupTransform.SetParent(parent, false);
            // A reused group may already sit under either anchor, so it is reparented and moved to
            // the end to follow the option order.
            buttonGroupTransform.SetAsLastSibling();

            Text descriptionText = GetDescriptionText();
            descriptionText.transform.SetParent(buttonGroupTransform, false);
            descriptionText.text = DialogController.S.GetLocalizedText(buttonDescription.textID);

            for (int iInput = 0; iInput < buttonDescription.inputActions.Length; iInput++)
            {
                // Actions after the first are joined by a '+' text, so a two-action option appends
                // button, '+', button in that order.
                if (iInput > 0)
                {
                    Text operatorText = GetDescriptionText();
                    operatorText.transform.SetParent(buttonGroupTransform, false);
                    operatorText.transform.SetAsLastSibling();
                    operatorText.text = "+";
                }

                ButtonGUIControl button = GetButton(buttonGUIManager, buttonDescription.inputActions[iInput]);
                button.SetInputAction(buttonDescription.inputActions[iInput]);
                button.transform.SetParent(buttonGroupTransform, false);
                button.transform.SetAsLastSibling();
                button.gameObject.SetActive(true);
            }
        }
    }

    GameObject GetButtonGroup()
    {
        // Fetch an existing button group if one exists
        GameObject buttonGO;
        if (buttonGroupIndex < buttonGroups.Count)
        {
            buttonGO = buttonGroups[buttonGroupIndex];
        }
        // Otherwise create a new one
        else
        {
            buttonGO = Instantiate(buttonGroupPrefab);
            buttonGO.name = "ButtonGroup" + buttonGroups.Count;
            buttonGroups.Add(buttonGO);
        }
        buttonGroupIndex++;
        buttonGO.SetActive(true);
        return buttonGO;
    }

    Text GetDescriptionText()
    {
        Text descriptionText;
        if (descriptionIndex < descriptionTexts.Count)
        {
            descriptionText = descriptionTexts[descriptionIndex];
        }
        else
        {
            //create new text
            GameObject cloneLabelGO = Instantiate(descriptionTexts[0].gameObject);
            cloneLabelGO.name = "DescriptionText" + descriptionIndex;
            descriptionText = cloneLabelGO.GetComponent<Text>();
            descriptionTexts.Add(descriptionText);
        }
        descriptionText.gameObject.SetActive(true);
        descriptionIndex++;
        return descriptionText;
    }

    ButtonGUIControl GetButton(ButtonGUIManager buttonGUIManager, InputActionID inputAction)
    {
        ButtonGUIControl button;

        if (buttonWithLabelIndex < buttonsWithLabels.Count)
        {
            button = buttonsWithLabels[buttonWithLabelIndex];
        }
        else
        {
            // Growth clones entry 0 of buttonsWithLabels. The clone is not activated here;
            // SetDisplayOptions activates it after parenting.
            ButtonGUIControl cloneTarget = buttonsWithLabels[0];
            GameObject cloneTargetGO = cloneTarget.gameObject;
            GameObject cloneButtonGO = Instantiate(cloneTargetGO);
            cloneButtonGO.name = cloneTargetGO.name + buttonWithLabelIndex;
            button = cloneButtonGO.GetComponent<ButtonGUIControl>();
            buttonsWithLabels.Add(button);
        }
        buttonWithLabelIndex++;
        return button;
    }

    public void SetChipVisible(bool isVisible)
    {
        _isChipVisible = isVisible;
        chipGO.transform.SetAsLastSibling();
        chipGO.SetActive(isVisible);
    }

    public void SetRpVisible(bool isVisible)
    {
        _isRpVisible = isVisible;
        rpGO.transform.SetAsLastSibling();
        rpGO.SetActive(isVisible);
    }

    public void FlashChip(float duration)
    {
        StartCoroutine(DoFlashResourceUI(duration, chipGO));
    }

    public void FlashRP(float duration)
    {
        StartCoroutine(DoFlashResourceUI(duration, rpGO));
    }

    /// <summary>
    /// Shows the alert color for duration seconds of scaled time, then restores the normal color
    /// for the resource type. Overlapping flashes each restore on their own timer.
    /// </summary>
    IEnumerator DoFlashResourceUI(float duration, GameObject uiGO)
    {
        MenuManager menuManager = MenuManager.S;
        ResourceUI resourceUI = uiGO.GetComponent<ResourceUI>();
        resourceUI.SetCountColor(menuManager.resourceColorAlert);

        yield return new WaitForSeconds(duration);

        Color textColor = menuManager.GetResourceTextColor(resourceUI.resourceType, false);
        resourceUI.SetCountColor(textColor);
    }
}
