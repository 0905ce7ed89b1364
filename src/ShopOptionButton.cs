/*
 * Shows a shop option's state: SetAvailable swaps the label between its original text and
 * UNAVAILABLE, and SetColor recolors icon, button and label together and shows or hides the label.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Rewired;

public class ShopOptionButton : MonoBehaviour
{
    public Image icon;
    public Image button;
    public Text label;

    [System.NonSerialized]
    public List<ShopItem> shopItems;

    string _initialLabelText;

    public void SetAvailable(bool isAvailable)
    {
        // The original text is captured on the first call, so later calls can restore it after it
        // has been replaced.
        if (_initialLabelText == null) {
            _initialLabelText = label.text;
        }
        label.text = isAvailable ? _initialLabelText : "UNAVAILABLE";
    }

    public void SetColor(Color iconColor, Color buttonColor, bool isLabelVisible)
    {
        icon.color = iconColor;
        button.color = buttonColor;
        label.color = buttonColor;
        label.gameObject.SetActive(isLabelVisible);
    }
}
