/*
 * Shows the tower's health as heart images, one per HP point, using full or empty sprites. More
 * hearts are made by cloning the first one. SetTowerHealth grows the list as needed and hides
 * hearts beyond maxHP; FadeOutTowerHeartAtIndex empties a heart at once and fades a full copy over
 * it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class TowerHealthUI : MonoBehaviour
{
    public Transform towerHeartsParent;

    public Image towerHealthPortrait;
    public Image towerHealthHeart0;

    public Sprite emptyHeartSprite;

    public float fadeOutHeartDuration = 1f;

    protected List<Image> _heartImages;
    protected Sprite _fullHeartSprite;

    protected void InitTowerHealth(int maxHP)
    {
        // First call only: heart 0 becomes the template and its sprite the full sprite, and the
        // level's portrait replaces the default if one is set.
        if (_heartImages == null) {
            _heartImages = new List<Image>();
            _heartImages.Add(towerHealthHeart0);
            _fullHeartSprite = towerHealthHeart0.sprite;

            AreaLevelData.LevelData levelData = DataManager.Instance.currentGameData.GetCurrentLevelData();
            if (levelData.towerPortrait != null) {
                towerHealthPortrait.sprite = levelData.towerPortrait;
            }
        }
        
        Vector2 pos = _heartImages[_heartImages.Count - 1].rectTransform.anchoredPosition;
        while (_heartImages.Count < maxHP) {
            GameObject heartGO = Object.Instantiate(towerHealthHeart0.gameObject);
            Image heartImg = heartGO.GetComponent<Image>();
            _heartImages.Add(heartImg);
            // Names use the new list size, so the second heart is the template's name plus 2.
            heartGO.name = towerHealthHeart0.name + _heartImages.Count.ToString();
            heartImg.rectTransform.SetParent(towerHeartsParent, false);
            heartImg.rectTransform.anchoredPosition = pos;
            heartImg.sprite = _fullHeartSprite;
        }
    }

    public void SetVisible(bool isVisible)
    {
        GUIDisplayManager.SetUiActive(gameObject, isVisible);
    }

    public void SetTowerHealth(int currHP, int maxHP)
    {
        if (_heartImages == null || _heartImages.Count < maxHP) {
            InitTowerHealth(maxHP);
        }

        for (int i = 0; i < maxHP; ++i) {
            // Hearts below currHP are full: with currHP 2 and maxHP 4, hearts 0 and 1 are full and
            // 2 and 3 are empty.
            _heartImages[i].sprite = (i < currHP) ? _fullHeartSprite : emptyHeartSprite;
            _heartImages[i].gameObject.SetActive(true);
        }
        // Hearts left over from a larger maxHP are kept but hidden.
        for (int i = _heartImages.Count, n = maxHP; n < i; ++n) {
            // Deactivate extra hearts
            _heartImages[n].gameObject.SetActive(false);
        }
    }

    public void FadeOutTowerHeartAtIndex(int index)
    {
        Image heartImage = _heartImages[index];
        StartCoroutine(FadeOutTowerHeart(heartImage));
    }

    IEnumerator FadeOutTowerHeart(Image heartImage)
    {
        // The copy is made before the sprite change below, so it still shows the old sprite while
        // the original shows empty.
        GameObject copyGO = Object.Instantiate(heartImage.gameObject);
        RectTransform copyTransform = copyGO.GetComponent<RectTransform>();
        // Under its new parent the copy gets the original's size and world position, so it covers
        // the original.
        copyTransform.sizeDelta = heartImage.GetComponent<RectTransform>().sizeDelta;
        copyTransform.SetParent(transform, false);
        copyTransform.position = heartImage.transform.position;

        heartImage.sprite = emptyHeartSprite;

        Image heartCopy = copyGO.GetComponent<Image>();
        Color color = heartCopy.color;
        float timeElapsed = 0f;
        
        while (timeElapsed < fadeOutHeartDuration) {
            color.a = Mathf.Lerp(1f, 0f, timeElapsed / fadeOutHeartDuration);
			heartCopy.color = color;
            yield return null;
            timeElapsed += Time.deltaTime;
        }

        Destroy(copyGO);
    }
}
