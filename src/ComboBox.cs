using UnityEngine;

/// <summary>
/// Immediate-mode drop-down list: a button showing the current choice that opens the list of
/// entries below it; clicking an entry selects it and closes the list. Call List from OnGUI each
/// frame.
/// </summary>
public class ComboBox
{
    private int _selectedItemIndex;
    private bool _isListOpen;

    public ComboBox(int selectedItemIndex)
    {
        _selectedItemIndex = selectedItemIndex;
    }

    public int GetSelectedItemIndex()
    {
        return _selectedItemIndex;
    }

    /// <summary>
    /// Draws the combo box at rect and returns the selected index. The list opens below rect, one
    /// rect height per entry; null entries are drawn blank. listStyle is not applied: entries are
    /// drawn with the default button style.
    /// </summary>
    public int List(Rect rect, string buttonText, GUIContent[] listContent, GUIStyle listStyle)
    {
        if (GUI.Button(rect, buttonText))
        {
            _isListOpen = !_isListOpen;
        }

        if (_isListOpen)
        {
            for (int i = 0; i < listContent.Length; i++)
            {
                Rect itemRect = new Rect(rect.x, rect.y + rect.height * (i + 1), rect.width, rect.height);
                string itemText = listContent[i] != null ? listContent[i].text : string.Empty;
                if (GUI.Button(itemRect, itemText))
                {
                    _selectedItemIndex = i;
                    _isListOpen = false;
                }
            }
        }

        return _selectedItemIndex;
    }
}
