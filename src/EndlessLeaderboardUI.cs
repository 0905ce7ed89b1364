/*
 * Score screen for endless mode. On enable, it loads saved rows from PlayerPrefs, stored as
 * newline-separated "name,score,waves" lines. If a game has ended, it scores the run from the
 * metrics and inserts the run into the list if it qualifies. It then renders four text columns
 * with the run highlighted. While a new entry exists, player 0's axis edits a three-letter name.
 * Confirm replays the level and cancel returns to the title; both go through Close, which writes
 * the entered name into the entry and saves the list.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class EndlessLeaderboardUI : MonoBehaviour
{
    public const string kScorePrefs = "EndlessModeScores";

    private class ScoreInfo
    {
        public string playerName;
        public int score;
        public int wavesCompleted;
    }

    public Text scoreText;
    public Text rankColumnText;
    public Text nameColumnText;
    public Text scoreColumnText;
    public Text waveColumnText;
    public Color highlightColor;

    public int numScoresToDisplay = 10;
    public int enemiesKilledPoints = 1;
    public int wavesCompletedPoints = 100;
    public int resourcePoints = 2;
    public int healthPoints = 10;
    public int buildingsPoints = 15;
    public int buildingsLostPoints = -10;
    public int healthLostPoints = -5;

    /// <summary>
    /// These letters are edited in place and copied into the new entry's name only in Close.
    /// </summary>
    private char[] enteredName = new char[] { 'A', 'A', 'A' };
    private bool isScoreSet;
    private bool isEnteringName;
    private ScoreInfo newScoreInfo;
    private int nameCharIdx;
    /// <summary>
    /// Rich-text color from highlightColor; for example, (1, 0.5, 0) gives 255, 127, 0, which is
    /// "#FF7F00".
    /// </summary>
    private string highlightColorHex;
    private List<ScoreInfo> _scores = new List<ScoreInfo>();
    private BottomBarUI _bottomBarUI;
    private TopBarUI _topBarUI;

    private void Awake()
    {
        highlightColorHex = string.Format("#{0:X2}{1:X2}{2:X2}",
            (int)(highlightColor.r * 255),
            (int)(highlightColor.g * 255),
            (int)(highlightColor.b * 255));
    }

    private void OnEnable()
    {
        var endlessScores = PlayerPrefs.GetString(kScorePrefs, string.Empty);
        if (endlessScores != string.Empty)
        {
            ParseScoresFromString(endlessScores);
        }

        // Scoring runs only after a game has ended, and isScoreSet stops a later enable from
        // adding the same run twice.
        if (GameManager.S != null && GameManager.S.endGameType != EndGameType.None)
        {
            UpdateScore();
        }

        if (MenuManager.S != null)
        {
            _topBarUI = MenuManager.S.GetTopBarUI();
            _topBarUI.gameObject.SetActive(false);
        }
    }

    private void OnDisable()
    {
        if (_bottomBarUI != null)
        {
            _bottomBarUI.SetVisible(false);
            _bottomBarUI = null;
        }

        if (_topBarUI != null)
        {
            _topBarUI.gameObject.SetActive(true);
            _topBarUI = null;
        }
    }

    private void UpdateScore()
    {
        if (isScoreSet)
            return;

        isScoreSet = true;
        var metricSet = Singleton<MetricsManager>.Instance.metricSet;
        // Each term uses the same formula as CalculateScore, so the logged parts add up to the
        // score.
        string pointsCalculation =
            "Score breakdown: " +
            "\nenemiesKilledPoints: " + (metricSet.tdEnemiesDefeated * enemiesKilledPoints) +
            "\nwaveCompletionPoints: " + (metricSet.wavesCompleted * wavesCompletedPoints) +
            "\nresourcePoints: " + ((metricSet.manaCollect + metricSet.bloomCollect + metricSet.chipCollected) * resourcePoints) +
            "\nhealthPoints: " + (Mathf.RoundToInt(metricSet.heartsCollected / (float)HeroGUI.kHealthPerHeart) * healthPoints) +
            "\nbuildingsPoints: " + (metricSet.structuresFused * buildingsPoints) +
            "\nbuildingsLostPoints: " + (metricSet.structuresDestroyed * buildingsLostPoints) +
            "\nhealthLostPoints: " + (Mathf.RoundToInt(Mathf.Abs(metricSet.heroHealth) / (float)HeroGUI.kHealthPerHeart) * healthLostPoints);

        Debug.Log(pointsCalculation);

        int scoresCount = _scores.Count;
        int newScore = CalculateScore();
        // A score qualifies when the list has room or it strictly beats the last displayed score;
        // a tie with the last entry does not qualify.
        if (scoresCount < numScoresToDisplay ||
            newScore > _scores[numScoresToDisplay - 1].score)
        {
            isEnteringName = true;
            newScoreInfo = new ScoreInfo();
            newScoreInfo.playerName = "AAA";
            newScoreInfo.score = newScore;
            newScoreInfo.wavesCompleted = metricSet.wavesCompleted;
            _scores.Add(newScoreInfo);
            // List.Sort is not stable, so the order among equal scores is not fixed.
            _scores.Sort(CompareScores);
            ++scoresCount;
            // A zero offset changes no letter; the call only redraws the name column with the
            // editable letters.
            UpdateName(Vector2.zero);
            scoreText.text = "New High Score!";
        }
        else
        {
            scoreText.text = string.Empty;
        }

        // Trims the list to the display size. For example, 10 saved rows plus a qualifying run
        // make 11, and the lowest row is removed.
        for (; scoresCount > numScoresToDisplay; --scoresCount)
        {
            _scores.RemoveAt(scoresCount - 1);
        }

        rankColumnText.text = string.Empty;
        nameColumnText.text = string.Empty;
        scoreColumnText.text = string.Empty;
        waveColumnText.text = string.Empty;
        for (int i = 0; i < scoresCount; ++i)
        {
            var score = _scores[i];
            // The new row is found by reference, not by value.
            bool isNewScore = score == newScoreInfo;
            rankColumnText.text += GetColorString(isNewScore, (i + 1) + "\n");
            nameColumnText.text += GetColorString(isNewScore, score.playerName + "\n");
            scoreColumnText.text += GetColorString(isNewScore, score.score + "\n");
            waveColumnText.text += GetColorString(isNewScore, score.wavesCompleted + "\n");
        }

        // If not in the top scores
        if (!isEnteringName)
        {
            rankColumnText.text += GetColorString(true, "-");
            nameColumnText.text += GetColorString(true, "You");
            scoreColumnText.text += GetColorString(true, newScore.ToString());
            waveColumnText.text += GetColorString(true, metricSet.wavesCompleted.ToString());
        }
    }

    private string GetColorString(bool useHighlightColor, string text)
    {
        if (useHighlightColor)
        {
            return "<color=" + highlightColorHex + ">" + text + "</color>";
        }
        return text;
    }

    private int CompareScores(ScoreInfo x, ScoreInfo y)
    {
        // The comparison is negated, so the list sorts highest score first.
        return -x.score.CompareTo(y.score);
    }

    private int CalculateScore()
    {
        var metricSet = Singleton<MetricsManager>.Instance.metricSet;
        int retVal = 0;
        retVal += metricSet.tdEnemiesDefeated * enemiesKilledPoints;
        retVal += metricSet.wavesCompleted * wavesCompletedPoints;
        retVal += (metricSet.manaCollect + metricSet.bloomCollect + metricSet.chipCollected) * resourcePoints;
        // heartsCollected / kHealthPerHeart is rounded to the nearest whole heart before being
        // multiplied.
        retVal += Mathf.RoundToInt(metricSet.heartsCollected / (float)HeroGUI.kHealthPerHeart) * healthPoints;
        retVal += (metricSet.structuresFused * buildingsPoints);
        retVal += (metricSet.structuresDestroyed * buildingsLostPoints);
        // With the default negative healthLostPoints, hero health in hearts lowers the score.
        // RoundToInt sends halves to the even number: 2.5 hearts counts as 2 and 3.5 as 4.
        retVal += Mathf.RoundToInt(Mathf.Abs(metricSet.heroHealth) / (float)HeroGUI.kHealthPerHeart) * healthLostPoints;
        return retVal;
    }    

    private void Update()
    {
        var inputManager = InputManager.S;
        // Confirm and cancel are checked before name editing, so they close the screen mid-entry
        // and save whatever letters are currently set.
        if (inputManager.GetConfirmButton())
        {
            PlayAgain();
        }
        else if (inputManager.GetCancelButton())
        {
            ReturnToTitle();
        }
        else if (isEnteringName)
        {
            // Only player 0 can edit the name.
            var axisRaw = inputManager.GetPlayerAxisOffset(0);
            UpdateName(axisRaw);
        }
    }

    private void UpdateName(Vector2 offset)
    {
        var currChar = enteredName[nameCharIdx];
        int charInt = currChar;
        int maxInt = enteredName.Length;
        // Vertical input changes the letter and takes priority over horizontal. Letters wrap: 'Z'
        // (90) plus 1 gives 91, which becomes 'A'; 'A' minus 1 gives 'Z'.
        if (offset.y != 0f)
        {
            charInt += (int)offset.y;
            if (charInt > 90)
            {
                charInt = 65; // 'A'
            }
            else if (charInt < 65)
            {
                charInt = 90; // 'Z'
            }
            enteredName[nameCharIdx] = (char)charInt;
        }
        else if (offset.x != 0f)
        {
            nameCharIdx += (int)offset.x;
            // The cursor is clamped to the name's length and does not wrap.
            nameCharIdx = Mathf.Min(maxInt - 1, Mathf.Max(0, nameCharIdx));
        }

        // Rebuilds the whole name column: the new entry's row shows the entered letters with the
        // cursor letter highlighted, and other rows show their saved names.
        string tempStr = string.Empty;
        var scoresCount = _scores.Count;
        for (int i = 0; i < scoresCount; ++i)
        {
            var score = _scores[i];
            if (score == newScoreInfo)
            {
                for (int j = 0; j < maxInt; ++j)
                {
                    bool isSelectedChar = j == nameCharIdx;
                    tempStr += GetColorString(isSelectedChar, enteredName[j].ToString());
                }
                tempStr += "\n";
            }
            else
            {
                tempStr += GetColorString(false, score.playerName + "\n");
            }
        }
        nameColumnText.text = tempStr;
    }

    private void Close()
    {
        // PlayerPrefs is rewritten only when a new entry was added.
        if (newScoreInfo != null)
        {
            newScoreInfo.playerName = new string(enteredName);
            PlayerPrefs.SetString(kScorePrefs, GetScoresString());
        }

        MenuManager.S.CloseMenu(gameObject);
        Destroy(gameObject);
    }    

    private void PlayAgain()
    {
        Close();
        DataManager.Instance.ReloadCurrentLevel();
    }

    private void ReturnToTitle()
    {
        Close();
        GameManager.S.ReturnMainMenu();
    }

    private string GetScoresString()
    {
        var result = string.Empty;
        foreach (var score in _scores)
        {
            // Each row ends with "\n", so the saved string also ends with one.
            result += score.playerName + "," + score.score + "," + score.wavesCompleted + "\n";
        }
        return result;
    }

    private void ParseScoresFromString(string str)
    {
        _scores.Clear();

        // The trailing newline leaves an empty last line, which the field-count check skips.
        string[] lines = str.Split('\n');
        foreach (var line in lines)
        {
            string[] vals = line.Split(',');
            // Lines that do not split into exactly three fields are skipped; int.Parse throws if a
            // numeric field does not parse.
            if (vals.Length == 3) // playerName, score, wavesCompleted
            {
                var score = new ScoreInfo();
                score.playerName = vals[0];
                score.score = int.Parse(vals[1]);
                score.wavesCompleted = int.Parse(vals[2]);
                _scores.Add(score);
            }
        }
    }
}
