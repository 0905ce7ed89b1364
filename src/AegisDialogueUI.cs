using UnityEngine;
using UnityEngine.UI;
using PixelCrushers.DialogueSystem;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

/// <summary>
/// The game's dialogue UI. Every line is shown in one word bubble (the npcSubtitle controls),
/// tinted with the speaker's word bubble colour and named with the speaker's localized or
/// overridden name. The confirm button continues once the input delays have passed and continue
/// is enabled; while a continue override is set, continue calls it instead of advancing the
/// conversation. Responses are listed in the response menu and picked with up/down and confirm.
/// The bottom bar options show while the player can continue or choose.
/// The database's actor IDs are HeroTypes values; an actor's tag is its HeroTypes name.
/// </summary>
public class AegisDialogueUI : MonoBehaviour, IDialogueUI
{
    [Serializable]
    public class SubtitleControls
    {
        public GameObject panel;
        public Text portraitName;
        public Text line;
    }

    [Serializable]
    public class ResponseMenuControls
    {
        public GameObject panel;
        public List<Text> buttons = new List<Text>();
        public Color normalColor = Color.white;
        public Color selectedColor = Color.yellow;
    }

    [Serializable]
    public class DialogueControls
    {
        public GameObject panel;
        public SubtitleControls npcSubtitle = new SubtitleControls();
        public ResponseMenuControls responseMenu = new ResponseMenuControls();
    }

    public DialogueControls dialogue = new DialogueControls();
    public List<Image> wordBubbleImages = new List<Image>();
    public BottomBarDisplayOptions bottomBarDisplayOptions;
    public Text alertText;
    public float alertDuration = 2f;
    // [em1]text[/em1] is shown in emphasisColors[0], [em2] in emphasisColors[1], and so on.
    public List<Color> emphasisColors = new List<Color>();

    public event EventHandler<SelectedResponseEventArgs> SelectedResponseHandler;

    static readonly Regex s_emphasisTag = new Regex(@"\[em(\d)\](.*?)\[/em\1\]", RegexOptions.Singleline);

    private Subtitle _subtitle;
    private Response[] _responses;
    private int _selectedResponse;
    private float _openTime;
    private float _shownTime;
    private bool _continueEnabled = true;
    private Action _continueOverride;
    private Dictionary<string, string> _actorNameOverrides = new Dictionary<string, string>();
    private Coroutine _alertCoroutine;

    #region IDialogueUI
    public void Open()
    {
        _openTime = Time.unscaledTime;
        dialogue.panel.SetActive(true);
    }

    public void Close()
    {
        _subtitle = null;
        _responses = null;
        dialogue.npcSubtitle.panel.SetActive(false);
        dialogue.responseMenu.panel.SetActive(false);
        dialogue.panel.SetActive(false);
        UpdateBottomBar();
    }

    public void ShowSubtitle(Subtitle subtitle)
    {
        _subtitle = subtitle;
        _shownTime = Time.unscaledTime;
        int actorID = subtitle.speakerInfo.id;
        SubtitleControls controls = dialogue.npcSubtitle;
        controls.portraitName.text = GetActorDisplayName(actorID);
        controls.line.text = subtitle.formattedText.text;
        ApplySubtitleTextFormatting(controls);
        Color bubbleColor = DialogController.S.GetWordBubbleColor((HeroTypes)actorID);
        foreach (Image image in wordBubbleImages)
        {
            image.color = bubbleColor;
        }
        controls.panel.SetActive(true);
        UpdateBottomBar();
    }

    public void HideSubtitle(Subtitle subtitle)
    {
        _subtitle = null;
        dialogue.npcSubtitle.panel.SetActive(false);
        UpdateBottomBar();
    }

    public void ShowResponses(Subtitle subtitle, Response[] responses, float timeout)
    {
        _responses = responses;
        _shownTime = Time.unscaledTime;
        List<Text> buttons = dialogue.responseMenu.buttons;
        if (responses.Length > buttons.Count)
        {
            Debug.LogWarning(name + ": " + responses.Length + " responses but only " + buttons.Count + " buttons");
        }
        for (int i = 0; i < buttons.Count; i++)
        {
            bool used = (i < responses.Length);
            buttons[i].gameObject.SetActive(used);
            if (used) buttons[i].text = GetFormattedString(responses[i].formattedText.text);
        }
        SelectResponse(0);
        dialogue.responseMenu.panel.SetActive(true);
        UpdateBottomBar();
    }

    public void HideResponses()
    {
        _responses = null;
        dialogue.responseMenu.panel.SetActive(false);
        UpdateBottomBar();
    }

    /// <summary>Shows the message in the alert text for alertDuration seconds of real time.</summary>
    public void ShowAlert(string message)
    {
        if (_alertCoroutine != null) StopCoroutine(_alertCoroutine);
        alertText.text = GetFormattedString(message);
        alertText.gameObject.SetActive(true);
        _alertCoroutine = StartCoroutine(HideAlertDelayed());
    }
    #endregion IDialogueUI

    private System.Collections.IEnumerator HideAlertDelayed()
    {
        yield return new WaitForSecondsRealtime(alertDuration);
        alertText.gameObject.SetActive(false);
        _alertCoroutine = null;
    }

    #region Input
    /// <summary>
    /// Input is read while no menu is open, once initialInputDelay has passed since the
    /// conversation opened and minFastForwardTime since the line or menu was shown.
    /// </summary>
    void Update()
    {
        if (_subtitle == null && _responses == null) return;
        MenuManager menuManager = MenuManager.S;
        InputManager inputManager = InputManager.S;
        DialogController dialogController = DialogController.S;
        if (inputManager == null || (menuManager != null && menuManager.isMenuOpen)) return;
        float now = Time.unscaledTime;
        if (now - _openTime < dialogController.initialInputDelay || now - _shownTime < dialogController.minFastForwardTime) return;

        if (_responses != null)
        {
            if (inputManager.IsDirectionTriggered(0, InputActionID.Up))
            {
                SelectResponse(_selectedResponse - 1);
            }
            else if (inputManager.IsDirectionTriggered(0, InputActionID.Down))
            {
                SelectResponse(_selectedResponse + 1);
            }
            else if (inputManager.GetConfirmButton())
            {
                Response response = _responses[_selectedResponse];
                if (SelectedResponseHandler != null) SelectedResponseHandler(this, new SelectedResponseEventArgs(response));
            }
        }
        else if (inputManager.GetConfirmButtonAnyPlayer())
        {
            OnContinue();
        }
    }

    /// <summary>Wraps around; only the responses that have a button can be chosen.</summary>
    private void SelectResponse(int index)
    {
        int count = Mathf.Min(_responses.Length, dialogue.responseMenu.buttons.Count);
        if (count == 0) return;
        _selectedResponse = ((index % count) + count) % count;
        for (int i = 0; i < count; i++)
        {
            ResponseMenuControls menu = dialogue.responseMenu;
            menu.buttons[i].color = (i == _selectedResponse) ? menu.selectedColor : menu.normalColor;
        }
    }

    /// <summary>
    /// Refused while continue is disabled. An override takes the place of advancing the
    /// conversation.
    /// </summary>
    public void OnContinue()
    {
        if (!_continueEnabled) return;
        if (_continueOverride != null)
        {
            _continueOverride();
            return;
        }
        if (SelectedResponseHandler != null) SelectedResponseHandler(this, new SelectedResponseEventArgs(null));
    }

    public void SetContinueEnabled(bool enabled)
    {
        _continueEnabled = enabled;
        UpdateBottomBar();
    }

    public void OverrideContinueFunction(Action continueFunction)
    {
        _continueOverride = continueFunction;
    }

    public void ResetContinueOverride()
    {
        _continueOverride = null;
    }

    private void UpdateBottomBar()
    {
        bool show = (_subtitle != null && _continueEnabled) || _responses != null;
        if (bottomBarDisplayOptions.enabled != show) bottomBarDisplayOptions.enabled = show;
    }
    #endregion Input

    #region Speech Bubble
    public void SetSpeechBubbleVisible(bool visible)
    {
        dialogue.npcSubtitle.panel.SetActive(visible);
    }

    public void OverrideActorName(string actorTag, string nameKey)
    {
        _actorNameOverrides[actorTag] = nameKey;
    }

    public void ResetActorName(string actorTag)
    {
        _actorNameOverrides.Remove(actorTag);
    }

    public void ClearActorNameOverrides()
    {
        _actorNameOverrides.Clear();
    }

    /// <summary>
    /// An override is localized through the override name text IDs, or shown as given; otherwise
    /// the actor's localized name, else the override name text of its tag (so an NPC actor, whose
    /// ID is no HeroTypes value, is named by an override name entry keyed by its ID), else the tag.
    /// </summary>
    private string GetActorDisplayName(int actorID)
    {
        HeroTypes actorType = (HeroTypes)actorID;
        string actorTag = actorType.ToString();
        DialogController dialogController = DialogController.S;
        string nameKey;
        if (_actorNameOverrides.TryGetValue(actorTag, out nameKey))
        {
            return dialogController.GetLocalizedOverrideName(nameKey) ?? nameKey;
        }
        return dialogController.GetLocalizedActorName(actorType) ?? dialogController.GetLocalizedOverrideName(actorTag) ?? actorTag;
    }
    #endregion Speech Bubble

    #region Formatting
    /// <summary>
    /// Replaces [var=name] tags with Lua variables and [emN]...[/emN] with the Nth emphasis colour;
    /// a null string gives an empty one.
    /// </summary>
    public string GetFormattedString(string rawText)
    {
        string text = FormattedText.Parse(rawText).text;
        return s_emphasisTag.Replace(text, m =>
        {
            int index = m.Groups[1].Value[0] - '1';
            if (index < 0 || index >= emphasisColors.Count) return m.Groups[2].Value;
            Color c = emphasisColors[index];
            string hex = string.Format("#{0:X2}{1:X2}{2:X2}", (int)(255 * c.r), (int)(255 * c.g), (int)(255 * c.b));
            return "<color=" + hex + ">" + m.Groups[2].Value + "</color>";
        });
    }

    public void ApplySubtitleTextFormatting(SubtitleControls controls)
    {
        controls.line.text = GetFormattedString(controls.line.text);
    }
    #endregion Formatting
}
