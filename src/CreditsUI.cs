/*
 * Plays the end credits. After the curtain fades and any level load finishes, the music starts and
 * staff entries scroll upward. A final credit then fades in and holds until the music ends, a
 * results panel waits for a confirm press, and the game returns to the main menu. Each entry uses
 * its prepared RectTransform when one is set and a pooled prefab text otherwise; TryAddCredits
 * places entries below the last one, and UpdateScroll moves them up, retiring or adding them as
 * they pass the edges.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using System;

public class CreditsUI : MonoBehaviour
{
    [Serializable]
    public struct StaffData
    {
        public string title;
        [TextArea(1,10)]
        public string name;
        public RectTransform rectTransform;
    }

    public RectTransform rootTransform;
    public Text textPrefab;
    public float scrollSpeed = 10;
    public List<StaffData> staffCredits;
    public CanvasGroup finalCredit;
    [FMODUnity.EventRef]
    public string musicEvent = "event:/music/mus_credits";
    public float finalCreditFade = 2f;
    public GameObject finalResultsRoot;
    public Text finalResultsTextLeft;
    public Text finalResultsTextRight;

    [LocalizedTextID]
    public string finalResultsTextLeftID;

    /// <summary>
    /// _topY is the top edge of the first active entry and _bottomY the bottom edge of the last
    /// one, in anchored y; entries start at -_screenHeight and move up toward 0.
    /// </summary>
    float _screenHeight;
    float _topY;
    float _bottomY;
    List<RectTransform> _currCredits;
    List<GameObject> _textPool;
    /// <summary>
    /// Next staffCredits entry to place; entries are placed once each, in list order.
    /// </summary>
    int _creditIndex;

    void Start()
    {
        _screenHeight = rootTransform.sizeDelta.y;
        _currCredits = new List<RectTransform>();
        _textPool = new List<GameObject>();
        textPrefab.text = string.Empty;
        foreach (StaffData staff in staffCredits)
        {
            if (staff.rectTransform != null)
            {
                staff.rectTransform.gameObject.SetActive(false);
            }
        }
        finalCredit.gameObject.SetActive(false);
        TitleScreen.bonusArtFlag = true;
        StartCoroutine(RollCredits());
    }

    IEnumerator RollCredits()
    {
        float startTime = Time.time;
        yield return GUIDisplayManager.S.endCurtain.DefaultFadeOut();
        while (GameManager.S.IsLoadingLevel())
        {
            yield return null;
        }

        MusicManager.S.PlayMusic(musicEvent);
        float musicLength = MusicManager.S.GetEventLength(musicEvent);
        float musicStartTime = Time.time;

        // Both edges start on the line -_screenHeight, so the first entry's top sits there.
        _topY = _bottomY = -_screenHeight;
        _creditIndex = 0;
        TryAddCredits();
        yield return UpdateScroll();

        finalCredit.alpha = 0;
        finalCredit.gameObject.SetActive(true);
        yield return FadeCanvasGroup(finalCredit, finalCreditFade, 0, 1);
        // Minutes since the coroutine began, used only in the log line.
        float timeElapsed = (Time.time - startTime) / 60;
        float musicTimeElapsed = Time.time - musicStartTime;
        float musicRemaining = musicLength - musicTimeElapsed;
        GUIDebugMenuManager.LogColor("red", "Done, timeElapsed " + timeElapsed + "m, " + "musicRemaining " + musicRemaining + "s");
        // If the scroll outlasted the music, the final credit fades out straight away.
        if (musicRemaining > 0)
        {
            yield return new WaitForSeconds(musicRemaining);
        }
        yield return FadeCanvasGroup(finalCredit, finalCreditFade, 1, 0);
        yield return ShowFinalResults();
        GameManager.S.ReturnMainMenu();
    }

    IEnumerator FadeCanvasGroup(CanvasGroup canvasGroup, float duration, float startAlpha, float endAlpha)
    {
        float fadeElapsed = 0;
        // A zero duration skips the loop. The final assignment lands exactly on endAlpha, even
        // when the last frame stopped short of it.
        while (fadeElapsed < duration)
        {
            canvasGroup.alpha = Mathf.Lerp(startAlpha, endAlpha, fadeElapsed / duration);
            yield return null;
            fadeElapsed += Time.deltaTime;
        }
        canvasGroup.alpha = endAlpha;
    }

    void TryAddCredits()
    {
        int numCredits = staffCredits.Count;
        PoolManager poolManager = PoolManager.S;
        while (_creditIndex < numCredits)
        {
            StaffData staff = staffCredits[_creditIndex];
            _creditIndex++;
            RectTransform rect = staff.rectTransform;
            if (rect != null)
            {
                //we have a fully rendered one, use it instead:
                _currCredits.Add(rect);
                Vector2 pos = new Vector2(0, _bottomY);
                rect.anchoredPosition = pos;
            }
            else
            {
                //must use the prefab:
                GameObject textGO = poolManager.GetObject(textPrefab.gameObject, Vector3.zero);
                textGO.name = staff.title;
                _textPool.Add(textGO);
                rect = textGO.GetComponent<RectTransform>();
                // Only pooled texts are reparented here; prepared rects keep their own parent.
                rect.SetParent(transform, false);
                _currCredits.Add(rect);
                Text text = textGO.GetComponent<Text>();
                text.text = "<i>" + staff.title + "</i>\n\n" + staff.name + "\n\n";
                Vector2 pos2 = new Vector2(0, _bottomY);
                rect.anchoredPosition = pos2;
            }
            rect.gameObject.SetActive(true);
            // Forces a layout pass so that the new text's height is current before it advances
            // _bottomY.
            Canvas.ForceUpdateCanvases();
            _bottomY -= rect.rect.height;
            // Stops once the running bottom passes the start line, so from a fresh start one entry
            // is placed per call. With a screen 600 high and an entry 100 high, _bottomY ends at
            // -700.
            if (_bottomY < -_screenHeight)
            {
                break;
            }
        }
    }
    IEnumerator UpdateScroll()
    {
        int totalCredits = staffCredits.Count;
        // Ends when the bottom edge of the last placed entry reaches 0. Once every entry is
        // placed, nothing more is removed, and the remaining entries scroll until then.
        while (_bottomY < 0)
        {
            yield return null;
            int numRects = _currCredits.Count;
            float deltaY = scrollSpeed * Time.deltaTime;
            for (int i = 0; i < numRects; i++)
            {
                RectTransform rect = _currCredits[i];
                Vector2 anchoredPosition = rect.anchoredPosition;
                anchoredPosition.y += deltaY;
                rect.anchoredPosition = anchoredPosition;
            }
            _topY += deltaY;
            _bottomY += deltaY;

            // Each frame does at most one removal or one addition.
            if (_creditIndex < totalCredits)
            {
                RectTransform topRect = _currCredits[0];
                // newTopY is the top entry's bottom edge. A 100-high first entry starting at -600
                // passes 0 after 700 units of scroll, which takes 70 seconds at speed 10.
                float newTopY = _topY - topRect.rect.height;
                if (newTopY > 0)
                {
                    _topY = newTopY;
                    topRect.gameObject.SetActive(false);
                    _currCredits.RemoveAt(0);
                    // Only pooled texts go back to PoolManager; prepared rects are only
                    // deactivated.
                    if (_textPool.Contains(topRect.gameObject))
                    {
                        _textPool.Remove(topRect.gameObject);
                        PoolManager.S.PutObject(textPrefab.gameObject, topRect.gameObject);
                    }
                }
                else
                {
                    RectTransform bottomRect = _currCredits[_currCredits.Count - 1];
                    float newBottomY = bottomRect.anchoredPosition.y - bottomRect.rect.height;
                    // More entries are added once the last entry's bottom edge rises above
                    // -_screenHeight.
                    if (newBottomY > -_screenHeight)
                    {
                        TryAddCredits();
                    }
                }
            }
        }
    }

    IEnumerator ShowFinalResults()
    {
        MetricsManager metricsManager = MetricsManager.Instance;
        DataManager dataManager = DataManager.Instance;
        GameData gameData = dataManager.currentGameData;
        GameMetrics gameMetrics = gameData.gameMetrics;
        finalResultsTextLeft.text = DialogController.S.GetLocalizedText(finalResultsTextLeftID);
        // Builds the right column with one value per line: difficulty, play time, builds, fusions,
        // enemies, resources, purchases over total, relics over total, retries.
        var sb = GUIDebugMenuManager.GetStringBuilder();
        sb.Append(dataManager.GetDifficultyDisplayName(gameData.trophyDifficulty));
        sb.Append("\n" + dataManager.GetGameTimeString());
        sb.Append("\n" + gameMetrics.buildCount);
        sb.Append("\n" + gameMetrics.fusionCount);
        sb.Append("\n" + gameMetrics.enemyCount);
        sb.Append("\n" + gameMetrics.resourceCount);
        sb.AppendFormat("\n{0} / {1}", metricsManager.GetPurchaseCount(), metricsManager.GetTotalShopItems());
        sb.AppendFormat("\n{0} / {1}", gameData.collectedRelics.Count, dataManager.relicData.relics.Count);
        sb.Append("\n" + gameMetrics.retryCount);
        finalResultsTextRight.text = sb.ToString();

        UITransition transition = GUIDisplayManager.SetUiActive(finalResultsRoot, true);
        if (transition != null)
        {
            while (transition.IsTransitionInProgress())
            {
                yield return null;
            }
        }
        // Checks each frame for a confirm press from any player once the panel is fully shown; the
        // loop also ends if this component is disabled.
        while (enabled)
        {
            yield return null;
            InputManager inputManager = InputManager.S;
            if (inputManager.GetConfirmButtonAnyPlayer())
            {
                break;
            }
        }
        GUIDisplayManager.SetUiActive(finalResultsRoot, false);
        // Waits on the transition returned when showing before control returns and ReturnMainMenu
        // runs.
        if (transition != null)
        {
            while (transition.IsTransitionInProgress())
            {
                yield return null;
            }
        }
    }
}
