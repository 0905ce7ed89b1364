/*
 * One slot of the character menu shows a hero's portrait, an outline for the player-controlled
 * hero or a follower, and, in ToggleCharacter mode, a state label. CharacterMenu assigns the hero
 * with SetHero, marks selection with SetSelected, and calls Refresh after follow changes.
 * ToggleFollowStay flips a non-player hero between following the given hero and staying.
 */
using UnityEngine;
using UnityEngine.UI;

public class CharacterMenuChoice : MonoBehaviour
{
    public SpriteRenderer spriteRenderer;
    public Image portrait;
    public _2dxFX_Outline portraitOutline;

    public TextMesh stateText;
    public GameObject selectedIcon;
    public Image highlightImage;

    protected Hero _hero;
    protected bool _showStateText;
    protected CharacterMenu _parentMenu;

    public Hero hero 
    {
        get { return _hero; }
    }

    public void SetHero(Hero hero, CharacterMenu parentMenu)
    {
        _hero = hero;
        _parentMenu = parentMenu;
        // Whether to show state text is fixed when the hero is assigned, from the parent's mode at
        // that moment.
        _showStateText = (parentMenu.mode == CharacterMenu.Mode.ToggleCharacter);

        Refresh();
    }

    public void Refresh()
    {
        var hasHero = _hero != null;
        var showStateText = hasHero && _showStateText;

        // Stays white, so only the sprite and visibility vary between slots.
        var heroColor = Color.white;
        Sprite portraitSprite = null;

        if (hasHero)
        {
            portraitSprite = _hero.heroData.icon;

            var isPlayerControlled = _hero.IsControlledByPlayer();
            var outlineColor = Color.clear;
            var stateColor = Color.white;
            var state = string.Empty;

            // In state mode, the player hero shows its player number with the leader outline, a
            // follower shows its leader's hero type with the follower outline, and any other hero
            // shows "Stay" with no outline; outside state mode, only the player hero is outlined.
            if (showStateText)
            {
                if (isPlayerControlled)
                {
                    state = "Player" + _hero.currentPlayer;
                    outlineColor = _parentMenu.leaderOutlineColor;
                }
                else if (_hero.IsFollowingOthers())
                {
                    state = "Follow\n" + _hero.followHero.GetHeroType();
                    outlineColor = _parentMenu.followerOutlineColor;
                }
                else
                {
                    state = "Stay";
                }
            }
            else if (isPlayerControlled)
            {
                outlineColor = _parentMenu.leaderOutlineColor;
            }

            if(stateText != null)
            {
                stateText.text = state;
                stateText.color = stateColor;
            }

            if(portraitOutline != null)
            {
                portraitOutline._ColorX = outlineColor;
                // A clear colour has zero alpha, so the outline component is switched off rather
                // than drawn transparent.
                portraitOutline.enabled = (outlineColor.a > 0.0f);
            }

            if(highlightImage != null)
            {
                // Highlight image to modulate the portrait colors.
                var heroHealthUI = MenuManager.S.GetTopBarUI().playerHealth;
                heroHealthUI.UpdateBgImage(highlightImage, _hero);
            }
        }
        else if (highlightImage != null)
        {
            // An empty slot hides the highlight.
            highlightImage.enabled = false;
        }

        // A SpriteRenderer, when assigned, is used in place of the portrait Image.
        if (spriteRenderer != null)
        {
            spriteRenderer.enabled = hasHero;
            spriteRenderer.color = heroColor;
            spriteRenderer.sprite = portraitSprite;
        }
        else
        {
            portrait.enabled = hasHero;
            portrait.color = heroColor;
            portrait.sprite = portraitSprite;
        }
    }

    public void SetSelected(bool isSelected)
    {
        if (stateText != null)
        {
            // The label appears only on the selected slot, and only in state mode.
            stateText.gameObject.SetActive(isSelected && _showStateText);
        }
        selectedIcon.SetActive(isSelected);
    }

    public void ToggleFollowStay(Hero currentHero)
    {
        // Leader can't be put to wait.
        if (_hero == null || _hero.IsControlledByPlayer()) { return; }

        if (_hero.IsFollowingOthers())
        {
            _hero.StopFollowing();
			MusicManager.S.PlayShot(HeroManager.S.sfxWait);
        }
        else
        {
            // Starts this hero following currentHero, the menu's own hero.
            currentHero.AddFollower(_hero, -1);
			MusicManager.S.PlayShot(HeroManager.S.sfxFollow);
        }

        // Redraws so the label and outline match the new follow state.
        Refresh();
    }
}
