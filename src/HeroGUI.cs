/*
 * Builds and updates a HUD of hero portraits, heart icons and weapon sprites. Extra portrait slots
 * are cloned from the single serialized background on demand and kept in three parallel lists
 * indexed by slot. UpdatePortraits lays the slots out from left to right and hides unused ones,
 * and it runs again whenever the player count changes. Hearts are cloned from heart0 up to the
 * requested count, and SetCurrentHealth picks each heart's sprite from health counted in quarters.
 * Init fills the lists lazily, called from Awake or from SetPortraitImage.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class HeroGUI : MonoBehaviour
{
    [Tooltip("When true, Player1's character is leftmost, followed by characters according to Player1's heroSwitchOrder, then inactive characters, and Player2's hero is rightmost. Otherwise, order is according to LevelManager.selectedHero and follower spacing is ignored.")]
    public bool portraitMatchesSwitchOrder;
    public bool useWeaponAsPortrait = true;
    public float inactivePortraitStartOffset = 80f;
    public float inactivePortraitSpacing = 60f;
    public float inactivePortraitScale = 1f;
    public float followPortraitStartOffset = 50f;
    public float followPortraitSpacing = 35f;
    public float followPortraitScale = 0.8f;
    public Color followColor = Color.white;
    public Color inactiveColor = Color.gray;
    public float followBgColorMultiplier = 0.5f;
    public Image portraitBg;
    public Image portrait;
    public Text portraitLabel;
    public Color portraitBgColorP1;
    public Color portraitBgColorP2;
    public GameObject heart0;
    public Transform heartsParent;

    public Sprite[] GUIHeartType = new Sprite[5];
    public SpriteRenderer[] weaponGUISpriteRender = new SpriteRenderer[2];
    public Sprite[] weaponGUISprite = new Sprite[2];

    private Color weaponGUIColor;

    /// <summary>
    /// The three portrait lists are parallel, so index i in each one refers to the same slot; slot
    /// 0 holds the serialized objects.
    /// </summary>
    private List<Image> _heartImages;
    private List<Image> _portraits;
    private List<Image> _portraitBGs;
    private List<Text> _portraitLabels;
    private int _totalHearts;
    private Vector3 _originalPortraitScale;

    /// <summary>
    /// Four health points per heart, one for each step in GUIHeartType from full (index 0) to empty
    /// (index 4).
    /// </summary>
    public static int kHealthPerHeart = 4;

    private void Awake()
    {
        if (_portraits == null)
            Init();
    }

    private void Init()
    {
        // If heart0 has no RectTransform, the component disables itself and leaves the lists
        // unset.
        RectTransform heart = heart0.GetComponent<RectTransform>();

        if (heart == null)
        {
            Debug.LogWarning("HeroGUI script on old UI. Disabling...");
            enabled = false;
            return;
        }
        
        _portraits = new List<Image> {portrait};
        _originalPortraitScale = portrait.transform.localScale;

        _portraitBGs = new List<Image> {portraitBg};

        _portraitLabels = new List<Text>() { portraitLabel };
    }

    void Start()
    {
        InputManager.S.PlayerCountChangedEvent += UpdatePortraits;
    }

    /// <summary>
    /// When the index is past the end of the lists, one new slot is cloned and appended. Callers
    /// must therefore pass consecutive indexes, or list positions and slot numbers will drift
    /// apart. A clone expects the portrait Image as the first child of the background and a Text
    /// somewhere below it.
    /// </summary>
    void SetPortraitImage(int portraitIndex, Hero hero, Vector2 pos, Color color, bool isFollower, bool isInactive)
    {
        if (_portraits == null)
            Init();

        Image portrait;
        Image portraitBG;
        Text label;
        if (portraitIndex >= _portraits.Count)
        {
            var newBg = Instantiate(portraitBg.gameObject) as GameObject;
            newBg.name = portraitBg.name + portraitIndex;
            newBg.transform.SetParent(portraitBg.transform.parent, false);
            newBg.transform.SetAsLastSibling();

            portraitBG = newBg.GetComponent<Image>();
            portrait = newBg.transform.GetChild(0).GetComponent<Image>();
            // Inactive children too: the HUD is hidden while a level loads and spawns its heroes.
            label = newBg.GetComponentInChildren<Text>(true);

            _portraitBGs.Add(portraitBG);
            _portraits.Add(portrait);
            _portraitLabels.Add(label);
        }
        else
        {
            portraitBG = _portraitBGs[portraitIndex];
            portrait = _portraits[portraitIndex];
            label = _portraitLabels[portraitIndex];
        }

        RectTransform t = portraitBG.rectTransform;
        t.anchoredPosition = pos;

        UpdateBgImage(portraitBG, hero);

        // Followers are drawn at followPortraitScale, inactive heroes at inactivePortraitScale and
        // the rest at the original size; with the defaults, a follower ends up at 0.8 times the
        // original scale.
        portrait.transform.localScale = (isFollower ? followPortraitScale : isInactive ? inactivePortraitScale : 1f) * _originalPortraitScale;

        // The label reads "P1" for playerIndex 0 and is hidden when playerIndex is -1, meaning no
        // player controls the hero.
        label.text = "P" + (hero.playerIndex + 1);
        label.gameObject.SetActive(hero.playerIndex > -1);

        if (useWeaponAsPortrait)
        {
            // A weapon colour type replaces the colour passed in; the inactive or follower tint is
            // then multiplied on top of it.
            EquipmentColor cc = hero.currentWeapon != null
                ? hero.currentWeapon.equipmentColor
                : null;
            if (cc != null && cc.colorType1 != EquipmentColor.ColorType.None)
                color = Singleton<DamageManager>.Instance.GetTintColor(cc.colorType1);
            
            if (isInactive)
                color *= inactiveColor;
            else if (isFollower)
                color *= followColor;
            
            portrait.color = color;
            portrait.sprite = hero.heroData.weaponIcon;
        }
        else
        {
            portrait.color = color;
            portrait.sprite = hero.heroData.icon;
        }

        portraitBG.gameObject.SetActive(true);
    }

    /// <summary>
    /// Assumes portrait slot i belongs to HeroManager.heroes[i], as in the non-switch-order layout.
    /// Only the focused hero's background stays enabled.
    /// </summary>
    public void FocusHeroPortrait(Hero focusHero)
    {
        int i = 0;
        var heroes = HeroManager.S.heroes;
        foreach (var hero in heroes)
        {
            bool isInFocus = hero == focusHero;
            Color color = isInFocus ? Color.white : inactiveColor;
            var portrait = _portraits[i];
            portrait.color = color;
            
            var portraitBG = _portraitBGs[i];
            portraitBG.color = portraitBgColorP1;
            portraitBG.enabled = isInFocus;
            i++;
        }
    }
    
    public void UpdatePortraits()
    {
        // When health is shared and P1's current hero does not report player index 0, the layout
        // is left unchanged.
        Hero heroP1 = GameManager.S.GetPlayerInfo(0).currHero;
        if (HeroManager.S.isHeroHealthShared && heroP1.playerIndex != 0)
            return;

        int i = 0;
        Vector2 pos;
        pos = portraitBg.rectTransform.anchoredPosition;
        List<Hero> followers = heroP1.followers;


        // Slot 0 is updated in place for P1's hero without going through SetPortraitImage, so its
        // background and label are left as they were. Followers take the first followerCount
        // entries of the switch order. For example, from x = 0 with two followers they sit at 50
        // and 85, the first inactive hero at 165 and the next at 225.
        if (portraitMatchesSwitchOrder)
        {
            portrait.sprite = useWeaponAsPortrait ? heroP1.heroData.weaponIcon : heroP1.heroData.icon;
            portrait.color = Color.white;
            portrait.transform.localScale = _originalPortraitScale;
            i++;

            int followerCount = followers != null ? followers.Count : 0;
            GameManager gm = GameManager.S;
            var playerInfo = gm.GetPlayerInfo(heroP1.playerIndex);
            var switchOrder = playerInfo.heroSwitchOrder;
            if (followerCount > 0)
            {
                for (int j = 0; j < followerCount; j++)
                {
                    var hero = switchOrder[j];

                    pos.x += (i == 1 ? followPortraitStartOffset : followPortraitSpacing);
                    SetPortraitImage(i, hero, pos, followColor, true, false);

                    i++;
                }
            }

            pos.x += inactivePortraitStartOffset;

            for (int j = followerCount; j < switchOrder.Count; j++)
            {
                var hero = switchOrder[j];

                SetPortraitImage(i, hero, pos, inactiveColor, false, true);
                pos.x += inactivePortraitSpacing;
                i++;

            }

            // In shared-health multiplayer, P2's current hero is added at the far right, after one
            // more start-offset gap.
            if (HeroManager.S.isHeroHealthShared
                && InputManager.S.IsMultiplayer())
            {
                var playerInfoP2 = gm.GetPlayerInfo(1);
                if (playerInfoP2 != null && playerInfoP2.currHero != null)
                {
                    pos.x += inactivePortraitStartOffset;
                    var hero = playerInfoP2.currHero;
                    SetPortraitImage(i, hero, pos, Color.white, false, false);
                    i++;
                }
            }
        }
        else
        {
            // In this mode, every hero in HeroManager order gets a slot starting from the original
            // position, spaced evenly by inactivePortraitStartOffset, and any follower or unplayed
            // hero is tinted inactive.
            var heroes = HeroManager.S.heroes;
            foreach (var hero in heroes)
            {
                bool isFollower = hero.IsFollowingOthers();
                bool isInactive = isFollower || hero.playerIndex < 0;
            Color color = isInactive ? inactiveColor : Color.white;
            SetPortraitImage(i, hero, pos, color, isFollower, isInactive);

            pos.x += inactivePortraitStartOffset;
            
                i++;
            }
        }

        // Finally, disable any remaining portrait objects
        while (i < _portraitBGs.Count)
            _portraitBGs[i++].gameObject.SetActive(false);
    }

    /// <summary>
    /// Uses the P1 colour for P1's hero or for anything following it, and the P2 colour otherwise.
    /// Followers are darkened on RGB only, so the default multiplier of 0.5 halves brightness and
    /// leaves alpha alone. The background is hidden for an unplayed hero that is not a follower.
    /// </summary>
    public void UpdateBgImage(Image bgImage, Hero hero)
    {
        bool isFollower = hero.IsFollowingOthers();

        // If follower's followHero is playerIndex 0, get P1 colors
        Color color = (hero.playerIndex == 0 || (isFollower && hero.followHero.playerIndex == 0))
            ? portraitBgColorP1
            : portraitBgColorP2;

        if (isFollower)
        {
            color.r *= followBgColorMultiplier;
            color.g *= followBgColorMultiplier;
            color.b *= followBgColorMultiplier;
        }

        bgImage.color = color;
        bgImage.enabled = isFollower || hero.playerIndex > -1;
    }

    /// <summary>
    /// A request for the same count as last time returns at once. Otherwise hearts are cloned from
    /// heart0 as needed, shown full, and any beyond the count are hidden, not destroyed.
    /// </summary>
    public void InitHealthGUI(int totalHearts)
    {
        if (_totalHearts == totalHearts)
            return;

        _totalHearts = totalHearts;

        if (_heartImages == null)
        {
            _heartImages = new List<Image> {heart0.GetComponent<Image>()};
        }

        for (int i = 0; i < totalHearts; i++)
        {
            if (i >= _heartImages.Count)
            {
                var newHeart = Instantiate(heart0) as GameObject;
                newHeart.name = heart0.name + _heartImages.Count;
                newHeart.transform.SetParent(heartsParent, false);
                _heartImages.Add(newHeart.GetComponent<Image>());
            }

            Image heart = _heartImages[i];
            heart.sprite = GUIHeartType[0];
            heart.enabled = true;
        }
        for (int i = totalHearts; i < _heartImages.Count; i++)
            _heartImages[i].enabled = false;
    }

    public void InitWeaponGUI(int maxCarriedWeapon)
    {
        if (weaponGUISpriteRender == null ||
                weaponGUISpriteRender.Length == 0)
            return;

        // The first renderer's colour is saved as the active-weapon colour that SwitchWeaponGUI
        // applies later. Renderers are disabled only at indexes greater than maxCarriedWeapon, so
        // the one at exactly that index stays on.
        weaponGUIColor = weaponGUISpriteRender[0].color;
        for (int i = 0; i < weaponGUISpriteRender.Length; i++)
        {
            if (i > maxCarriedWeapon)
                weaponGUISpriteRender[i].enabled = false;
        }
    }

    public void SetCurrentHealth(int health)
    {

        // Loops over every heart image in the list, including hidden ones. For example, health 10
        // gives hearts 0 and 1 full, heart 2 with sprite index 2 (half), and the remaining hearts
        // empty.
        int totalHearts = _heartImages.Count;
        int fullHearts = health / kHealthPerHeart; //always rounds down
        int partialHealth = health % kHealthPerHeart;

        for (int i = 0; i < totalHearts; i++)
        {
            if (i < fullHearts)
            {
                _heartImages[i].sprite = GUIHeartType[0];
            }
            else if (i == fullHearts)
            {
                _heartImages[i].sprite = GUIHeartType[4 - partialHealth];
            }
            else
            {
                _heartImages[i].sprite = GUIHeartType[4];
            }
        }
    }

    /// <summary>
    /// Relies on InitWeaponGUI having saved weaponGUIColor. The active weapon gets sorting order 5
    /// so it draws above the others, which get orders from 2 upward by index.
    /// </summary>
    public void SwitchWeaponGUI(int maxCarriedWeapon, int weaponNumber)
    {
        if (weaponGUISpriteRender == null ||
                weaponGUISpriteRender.Length == 0)
            return;

        for (int i = 0; i < maxCarriedWeapon; i++)
        {
            SpriteRenderer weaponGUISR = weaponGUISpriteRender[i];
            if (weaponNumber == i)
            { //active weapon, purple
                weaponGUISR.sprite = weaponGUISprite[i];
                weaponGUISR.sortingOrder = 5;
                weaponGUISR.color = weaponGUIColor;
            }
            else
            {//inactive weapon, white
                weaponGUISR.sprite = weaponGUISprite[i];
                weaponGUISR.sortingOrder = i + 2;
                weaponGUISR.color = Color.white;
            }
        }
    }
}
