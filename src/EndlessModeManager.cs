/*
 * Runs endless mode. Awake loads the endless GameData before any Start runs. Start creates the
 * hidden reward UI, sets the leaderboard as the end-game screen, and starts tower defense through
 * Invoke rather than inline. After chosen waves end, the level pauses while the reward UI is open,
 * and closing it resumes play and starts the next wave.
 */
using UnityEngine;

public class EndlessModeManager : MonoBehaviour
{
	public GameObject rewardUiPrefab;
	/// <summary>
	/// Must be at least 1, since it is used as a modulo. With 3, rewards follow ended wave indices
	/// 0, 3 and 6, which are waves 1, 4 and 7.
	/// </summary>
	public int rewardPhaseWaveFrequency = 1;
	public bool activateOnStart = true;

	private EndlessRewardUI _rewardUI;
	private EnemyLevel _enemyLevel;

	void Awake()
	{
		DataManager.Instance.LoadEndlessModeData();
	}

	void Start()
	{
		GameObject rewardUiInstance = Instantiate(rewardUiPrefab);
		_rewardUI = rewardUiInstance.GetComponent<EndlessRewardUI>();
		rewardUiInstance.SetActive(false);

		GameManager.S.SetEndGameScreen(MenuType.Leaderboard);

		if (activateOnStart) {
			Invoke("StartEndlessMode", 0);
		}
	}

	public void StartEndlessMode()
	{
		GameManager.S.ResetLevelStartTime();

		_enemyLevel = EnemyLevelManager.S.enemyLevel;
		Debug.Log(Time.frameCount + " StartEndlessMode, enemyLevel " + _enemyLevel);
		
		// Subscribed before StartTowerDefense so the first phase event is not missed.
		_enemyLevel.PlayerPhaseStartEvent += OnPlayerPhaseStart;
		_enemyLevel.StartTowerDefense();
	}

	private void OnPlayerPhaseStart(int waveEndedIndex)
	{
		// A negative index is never a reward phase.
		bool isRewardPhase = waveEndedIndex > -1 && waveEndedIndex % rewardPhaseWaveFrequency == 0;
		if (waveEndedIndex > -1) {
			Debug.Log(Time.frameCount + " Wave " + (waveEndedIndex+1) + " ended, isRewardPhase " + isRewardPhase);
		}
		if (isRewardPhase) {
			if (_rewardUI.CanShow()) {
				_enemyLevel.SetPaused(true);
				MenuManager.S.enemyLevelUI.SetCombatUiVisible(false);
				// Set to true while the reward UI is open; OnRewardUIClosed starts the next wave
				// itself, then clears the flag.
				_enemyLevel.startWavesManually = true;
				_rewardUI.Show(OnRewardUIClosed);
			} else {
				Debug.LogWarning("Can't show reward phase because there aren't enough rewards left. Did you use the 'unlock all' cheat?");
				_enemyLevel.startWavesManually = false;
			}

		} else {
			_enemyLevel.startWavesManually = false;
		}
	}

	/// <summary>
	/// Undoes the pause and the hidden combat UI from the reward phase in the same order.
	/// </summary>
	private void OnRewardUIClosed()
	{
		_enemyLevel.SetPaused(false);
		MenuManager.S.enemyLevelUI.SetCombatUiVisible(true);
		_enemyLevel.TryStartNextWave();
		_enemyLevel.startWavesManually = false;
	}
}
