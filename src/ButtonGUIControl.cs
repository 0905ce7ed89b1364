using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows the button a player presses for an input action: the glyph sprite, or a blank button with
/// the key name written on it. UI buttons use an Image and Text, world-space hints a SpriteRenderer
/// and TextMesh; whichever are set are updated. The glyph is refreshed when controllers change.
/// </summary>
public class ButtonGUIControl : MonoBehaviour
{
    public Image buttonImage;
    public Text buttonText;
    public SpriteRenderer buttonSprite;
    public TextMesh buttonTextMesh;

    protected InputActionID _inputAction;
    protected int _playerIndex;
    protected bool _isActionSet;

    void OnEnable()
    {
        if (InputManager.S != null)
        {
            InputManager.S.ControllerChangedEvent += Refresh;
        }
        if (_isActionSet)
        {
            Refresh();
        }
    }

    void OnDisable()
    {
        if (InputManager.S != null)
        {
            InputManager.S.ControllerChangedEvent -= Refresh;
        }
    }

    public void SetInputAction(InputActionID inputAction, int playerIndex = 0)
    {
        _inputAction = inputAction;
        _playerIndex = playerIndex;
        _isActionSet = true;
        Refresh();
    }

    protected void Refresh()
    {
        Sprite sprite;
        string text;
        ButtonGUIManager.S.GetButtonSpriteAndText(_inputAction, _playerIndex, out sprite, out text);

        bool hasText = !string.IsNullOrEmpty(text);
        if (buttonImage != null)
        {
            buttonImage.sprite = sprite;
        }
        if (buttonSprite != null)
        {
            buttonSprite.sprite = sprite;
        }
        if (buttonText != null)
        {
            buttonText.text = hasText ? text : string.Empty;
            buttonText.gameObject.SetActive(hasText);
        }
        if (buttonTextMesh != null)
        {
            buttonTextMesh.text = hasText ? text : string.Empty;
            buttonTextMesh.gameObject.SetActive(hasText);
        }
    }
}
