using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The relics the current game has found, opened from Dumb Kobo's answer: each collected relic's
/// name and description, and the count found out of all. Cancel closes it.
/// </summary>
public class RelicViewerUI : MonoBehaviour
{
    public Text relicsText;
    public Text progressText;

    protected bool _isClosing;

    /// <summary>
    /// The list is rebuilt every time the menu opens, so relics found since the last time show.
    /// </summary>
    void OnEnable()
    {
        _isClosing = false;
        DataManager dataManager = DataManager.Instance;
        DialogController dialog = DialogController.S;
        List<short> collectedRelics = dataManager.currentGameData.collectedRelics;
        List<Relic> relics = dataManager.relicData.relics;
        StringBuilder sb = new StringBuilder();
        int foundCount = 0;
        foreach (Relic relic in relics)
        {
            if (collectedRelics.Contains(relic.id))
            {
                foundCount++;
                sb.AppendLine(dialog.GetLocalizedText(relic.nameTextID));
                sb.AppendLine(dialog.GetLocalizedText(relic.descriptionTextID));
            }
        }
        relicsText.text = sb.ToString();
        progressText.text = string.Format(dialog.GetLocalizedText(dataManager.relicsProgressTextID), foundCount, relics.Count);
    }

    void Update()
    {
        // Input is ignored while the menu is transitioning out.
        if (_isClosing)
        {
            return;
        }

        if (InputManager.S.GetCancelButtonAnyPlayer())
        {
            _isClosing = true;
            MenuManager.S.CloseMenu(gameObject);
        }
    }
}
