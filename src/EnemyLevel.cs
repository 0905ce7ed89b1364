using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The tower-defence run of a level. The waves come from the scene's SpawnManager and each wave's
/// enemies are spawned at their spawn points over the wave's time line. In a timed level (any
/// tdMode but TRIGGER) a player phase, which can be skipped, comes before every wave; in TRIGGER
/// mode waves start only through TryStartWave/TryStartNextWave. Enemies that reach a tower base
/// take tower health; at zero the level is lost, and after the last wave it is won.
/// </summary>
public class EnemyLevel : MonoBehaviour {

	/// <summary>
	/// One enemy of a wave; spawnTime is in seconds after the wave starts.
	/// </summary>
	[Serializable]
	public class WaveSpawnInfo {
		public string enemyName;
		public string spawnPointName;
		public float spawnTime;

		[NonSerialized]
		public GameObject _enemyPrefab;
		[NonSerialized]
		public Transform _spawnPoint;
	}

	/// <summary>
	/// A wave as SpawnManager.GenerateWave builds it; waveStartTime is the sum of the waves before.
	/// </summary>
	[Serializable]
	public class WaveInfo {
		public float waveStartTime;
		public List<WaveSpawnInfo> spawnInfos = new List<WaveSpawnInfo>();
	}

	public TDModes tdMode;

	[Tooltip("Seconds of player phase before each wave (not used in TRIGGER mode)")]
	public float playerPhaseTime = 30f;

	[Tooltip("When set, a player phase that runs out waits for TryStartNextWave")]
	public bool startWavesManually;

	public bool showEnemyIndicator = true;
	public bool showTowerHealthOnLevelStart = true;

	[Tooltip("Optional: shown while a skippable camera focus runs")]
	public GameObject skipUI;

	public event Action TowerDefenseStartedEvent;
	// wave index that started
	public event Action<int> WaveStartedEvent;
	// wave index that just ended; -1 before the first wave
	public event Action<int> PlayerPhaseStartEvent;

	protected Dictionary<string, SpawnPoint> spawnPointDic = new Dictionary<string, SpawnPoint>();
	protected List<WaveInfo> waves = new List<WaveInfo>();
	// enemies of the current wave spawned so far, and the wave's enemy count
	protected int spawnCounter;
	protected int waveEnemyAmount;
	// planned length of the whole run in seconds: the player phases and the waves
	protected float totalTime;

	protected SpawnManager spawnManager;
	protected EnemyLevelUI ui;

	List<TowerDefenseBase> _tdBases = new List<TowerDefenseBase>();
	List<TowerDefenseCinematic> _cinematics = new List<TowerDefenseCinematic>();
	List<Enemy> _waveEnemies = new List<Enemy>();
	List<SpawnPoint> _indicatedSpawnPoints = new List<SpawnPoint>();

	bool _isInitialized;
	bool _isTowerDefenseStarted;
	bool _isInBattle;
	bool _isInPlayerPhase;
	bool _isPlayingCinematics;
	bool _isFinished;
	bool _isPaused;
	int _waveIndex = -1;
	int _queuedWave = -1;
	float _waveTime;
	float _playerPhaseTimeElapsed;
	WaveInfo _currentWave;
	int _currTowerHP;
	int _maxTowerHP;

	public int waveIndex { get { return _waveIndex; } }
	public bool isTowerDefenseStarted { get { return _isTowerDefenseStarted; } }
	public bool isInBattle { get { return _isInBattle; } }
	public List<TowerDefenseBase> tdBases { get { return _tdBases; } }

	bool isTimedMode { get { return tdMode != TDModes.TRIGGER; } }

	/// <summary>
	/// With shared tower health this is the level's pool; otherwise the sum over the bases.
	/// </summary>
	public int currTowerHP {
		get {
			if (GameManager.S.isTowerHealthShared) {
				return _currTowerHP;
			}
			int hp = 0;
			foreach (TowerDefenseBase b in _tdBases) {
				hp += Mathf.Max(0, b.health.currHP);
			}
			return hp;
		}
	}

	public int maxTowerHP {
		get {
			if (GameManager.S.isTowerHealthShared) {
				return _maxTowerHP;
			}
			int hp = 0;
			foreach (TowerDefenseBase b in _tdBases) {
				hp += b.health.maxHP;
			}
			return hp;
		}
	}

	protected virtual void Start () {
		Init();
	}

	/// <summary>
	/// Also run by StartTowerDefense, since a level enabled by a TDTrigger is started in the same
	/// call, before its Start.
	/// </summary>
	void Init () {
		if (_isInitialized) {
			return;
		}
		_isInitialized = true;

		spawnManager = SpawnManager.Instance;
		RegisterSpawnPoints();

		// Finite waves are made up front so totalTime is known (bosses time their path with it);
		// endless waves are made when they are reached.
		if (spawnManager == null) {
			Debug.LogWarning(this + ": no SpawnManager in the scene; there are no waves");
		} else {
			for (int i = 0; i < spawnManager.totalWaves; i++) {
				AddNextWave();
			}
		}

		ui = MenuManager.S.GetEnemyLevelUI();

		_maxTowerHP = DataManager.Instance.currentGameData.tdBaseHearts;
		_currTowerHP = _maxTowerHP;
		UpdateTowerHealthUI();
	}

	/// <summary>
	/// Makes every SpawnPoint in the scene known by name and to the SpawnManager, whatever order
	/// the Start calls run in.
	/// </summary>
	void RegisterSpawnPoints () {
		foreach (SpawnPoint sp in FindObjectsOfType<SpawnPoint>()) {
			spawnPointDic[sp.name] = sp;
			if (spawnManager != null) {
				spawnManager.RegisterSpawnPoint(sp);
			}
		}
	}

	void AddNextWave () {
		if (isTimedMode) {
			totalTime += playerPhaseTime;
		}
		waves.Add(spawnManager.GenerateWave(waves.Count, ref totalTime));
	}

	bool HasWave (int index) {
		if (spawnManager == null || index < 0) {
			return false;
		}
		// totalWaves < 1 is endless
		return spawnManager.totalWaves < 1 || index < waves.Count;
	}

	WaveInfo GetWave (int index) {
		if (spawnManager.totalWaves < 1) {
			if (waves.Count <= index) {
				RegisterSpawnPoints();
			}
			while (waves.Count <= index) {
				AddNextWave();
			}
		}
		return waves[index];
	}

	public int GetTotalWaves () {
		if (spawnManager != null && spawnManager.totalWaves > 0) {
			return spawnManager.totalWaves;
		}
		// endless: the waves reached so far
		return _waveIndex + 1;
	}

	int GetLastWaveIndex () {
		if (spawnManager != null && spawnManager.totalWaves > 0) {
			return spawnManager.totalWaves - 1;
		}
		return Mathf.Max(_waveIndex, _isInPlayerPhase ? _waveIndex + 1 : 0);
	}

	#region Tower defence run

	/// <summary>
	/// Starts the run; in a timed level the player phase before the first wave begins.
	/// </summary>
	public virtual void StartTowerDefense () {
		Init();
		if (_isTowerDefenseStarted) {
			return;
		}
		_isTowerDefenseStarted = true;
		Debug.Log(Time.frameCount + " " + name + ": tower defense started, mode " + tdMode + ", " + waves.Count + " waves, total time " + totalTime);

		// hearts bought since the level started count
		_maxTowerHP = DataManager.Instance.currentGameData.tdBaseHearts;
		_currTowerHP = _maxTowerHP;
		UpdateTowerHealthUI();
		ui.SetTowerHealthVisible(true);
		ui.SetWaveCountActive(true);
		ui.UpdateWaveText(_waveIndex + 1, GetLastWaveIndex());

		if (TowerDefenseStartedEvent != null) {
			TowerDefenseStartedEvent();
		}

		if (isTimedMode && !_isFinished) {
			StartPlayerPhase();
		}
	}

	/// <summary>
	/// Starts wave targetWave, starting the run first if needed (in a timed level the player phase
	/// then leads into that wave). Waves already played are declined; in TRIGGER mode a wave asked
	/// for during a battle starts when the battle ends.
	/// </summary>
	public bool TryStartWave (int targetWave) {
		if (_isFinished || GameManager.S.GetEndGameResult() != EndGameType.None) {
			return false;
		}

		if (!_isTowerDefenseStarted) {
			_waveIndex = targetWave - 1;
			StartTowerDefense();
			if (isTimedMode) {
				return true;
			}
		}

		if (targetWave <= _waveIndex || !HasWave(targetWave)) {
			Debug.Log(name + ": not starting wave " + targetWave + "; current wave " + _waveIndex + ", total " + GetTotalWaves());
			return false;
		}

		if (_isInBattle || _isPlayingCinematics) {
			if (isTimedMode) {
				return false;
			}
			_queuedWave = Mathf.Max(_queuedWave, targetWave);
			return true;
		}

		StartWave(targetWave);
		return true;
	}

	public bool TryStartNextWave () {
		return TryStartWave(_waveIndex + 1);
	}

	void StartWave (int index) {
		EndPlayerPhase();

		_waveIndex = index;
		_currentWave = GetWave(index);
		_currentWave.spawnInfos.Sort(CompareSpawnTime);
		spawnCounter = 0;
		waveEnemyAmount = _currentWave.spawnInfos.Count;
		_waveTime = 0f;
		_waveEnemies.Clear();
		_isInBattle = true;

		ShowSpawnIndicators(_currentWave);

		ui.SetTimebarActive(false);
		ui.SetWaveCountActive(true);
		ui.UpdateWaveText(_waveIndex, GetLastWaveIndex());
		ui.ShowEnemyPhaseHint();

		Debug.Log(Time.frameCount + " " + name + ": wave " + index + " started, " + waveEnemyAmount + " enemies");
		if (WaveStartedEvent != null) {
			WaveStartedEvent(index);
		}
	}

	int CompareSpawnTime (WaveSpawnInfo x, WaveSpawnInfo y) {
		return x.spawnTime.CompareTo(y.spawnTime);
	}

	void Update () {
		if (_isPaused || _isFinished) {
			return;
		}

		if (_isInPlayerPhase) {
			UpdatePlayerPhase();
		} else if (_isInBattle) {
			UpdateWave();
		}
	}

	void UpdateWave () {
		_waveTime += Time.deltaTime;

		List<WaveSpawnInfo> spawnInfos = _currentWave.spawnInfos;
		while (_isInBattle && spawnCounter < waveEnemyAmount && spawnInfos[spawnCounter].spawnTime <= _waveTime) {
			WaveSpawnInfo info = spawnInfos[spawnCounter];
			spawnCounter++;
			TryGenerateWaveEnemy(info);
		}

		// The wave ends when all its enemies have spawned and none of the TD enemies is left.
		if (_isInBattle && spawnCounter >= waveEnemyAmount && CountAliveEnemies() == 0) {
			EndWave();
		}
	}

	/// <summary>
	/// Spawns one wave enemy at its spawn point; returns null when nothing is spawned.
	/// </summary>
	protected virtual GameObject TryGenerateWaveEnemy (WaveSpawnInfo currentWaveInfo) {
		SpawnPoint spawnPoint;
		spawnPointDic.TryGetValue(currentWaveInfo.spawnPointName, out spawnPoint);
		GameObject prefab = currentWaveInfo._enemyPrefab;
		if (prefab == null || spawnPoint == null) {
			Debug.LogWarning(name + ": can't spawn " + currentWaveInfo.enemyName + " at " + currentWaveInfo.spawnPointName);
			return null;
		}

		GameObject newEnemy = Instantiate(prefab, spawnPoint.transform.position, Quaternion.identity);
		newEnemy.name = prefab.name;

		Enemy enemy = newEnemy.GetComponentInChildren<Enemy>();
		if (enemy != null) {
			// set before the enemy's Start, where it registers as a TD enemy
			enemy.SetIsSpawnedForTD(true);
			enemy.SetDirection(spawnPoint.direction);

			// later waves are tougher and faster
			int healthStat = spawnManager.GetEnemyHealthStat(_waveIndex);
			if (healthStat > 0 && enemy.destructible != null && enemy.destructible.health != null) {
				Health health = enemy.destructible.health;
				health.maxHP += healthStat;
				health.SetHP(health.maxHP);
			}
			float speedStat = spawnManager.GetEnemySpeedStat(_waveIndex);
			if (speedStat > 0) {
				enemy.SetSpeedByRate(1f + speedStat);
			}

			if (showEnemyIndicator) {
				enemy.AddTDIndicator();
			}
			enemy.OnInstantiatedFromSpawner();
			_waveEnemies.Add(enemy);
		}

		Singleton<MetricsManager>.Instance.metricSet.tdEnemiesSpawned++;
		return newEnemy;
	}

	/// <summary>
	/// Counts this wave's spawns (which register with EnemyLevelManager only in their Start) and
	/// the other TD enemies, such as ones spawned by enemies.
	/// </summary>
	int CountAliveEnemies () {
		int count = 0;
		foreach (Enemy e in _waveEnemies) {
			if (e != null && !e.isDead) {
				count++;
			}
		}
		EnemyLevelManager em = EnemyLevelManager.S;
		if (em != null) {
			foreach (Enemy e in em.tdEnemies) {
				if (e != null && !e.isDead && !_waveEnemies.Contains(e)) {
					count++;
				}
			}
		}
		return count;
	}

	public void OnEnemiesChanged () {
		if (ui != null) {
			ui.SetEnemyCount(CountAliveEnemies());
		}
	}

	void EndWave () {
		_isInBattle = false;
		HideSpawnIndicators();
		Singleton<MetricsManager>.Instance.metricSet.wavesCompleted++;
		Debug.Log(Time.frameCount + " " + name + ": wave " + _waveIndex + " ended");

		StartCoroutine(EndWaveSequence(_waveIndex));
	}

	/// <summary>
	/// Plays the cinematics cued for the end of this wave, then goes on: a queued wave, the win
	/// after the last wave, or the next player phase.
	/// </summary>
	IEnumerator EndWaveSequence (int endedWave) {
		_isPlayingCinematics = true;
		List<TowerDefenseCinematic> cinematics = _cinematics.FindAll(c => c != null && c.cinematicCue == CinematicCue.EndOfWave && c.waveIndex == endedWave);
		cinematics.Sort((x, y) => x.order.CompareTo(y.order));
		foreach (TowerDefenseCinematic cinematic in cinematics) {
			yield return StartCoroutine(cinematic.CinematicCoroutine());
		}
		_isPlayingCinematics = false;

		if (_isFinished || GameManager.S.GetEndGameResult() != EndGameType.None) {
			yield break;
		}

		if (_queuedWave > _waveIndex && HasWave(_queuedWave)) {
			int queued = _queuedWave;
			_queuedWave = -1;
			StartWave(queued);
		} else if (!HasWave(_waveIndex + 1)) {
			FinishTowerDefense();
		} else if (isTimedMode) {
			StartPlayerPhase();
		} else {
			ui.UpdateWaveText(_waveIndex, GetLastWaveIndex());
		}
	}

	public void RegisterCinematic (TowerDefenseCinematic cinematic) {
		if (!_cinematics.Contains(cinematic)) {
			_cinematics.Add(cinematic);
		}
	}

	/// <summary>
	/// Stops the timers and spawning; enemies keep moving.
	/// </summary>
	public void SetPaused (bool isPaused) {
		_isPaused = isPaused;
	}

	public void SetSkipUIVisible (bool isVisible) {
		if (skipUI != null) {
			skipUI.SetActive(isVisible);
		}
	}

	#endregion

	#region Player phase

	void StartPlayerPhase () {
		_isInPlayerPhase = true;
		_playerPhaseTimeElapsed = 0f;

		foreach (TowerDefenseBase b in _tdBases) {
			if (b != null) {
				b.SetSkipPlayerPhaseTriggerEnabled(true, this);
			}
		}

		if (HasWave(_waveIndex + 1)) {
			ShowSpawnIndicators(GetWave(_waveIndex + 1));
		}

		ui.SetTimebarActive(true);
		UpdatePlayerPhaseUI();
		ui.ShowPlayerPhaseHint();

		Debug.Log(Time.frameCount + " " + name + ": player phase after wave " + _waveIndex + ", " + playerPhaseTime + "s");
		if (PlayerPhaseStartEvent != null) {
			PlayerPhaseStartEvent(_waveIndex);
		}
	}

	void UpdatePlayerPhase () {
		_playerPhaseTimeElapsed += Time.deltaTime;
		UpdatePlayerPhaseUI();

		if (GetPlayerPhaseTimeRemaining() <= 0f && !startWavesManually && HasWave(_waveIndex + 1)) {
			StartWave(_waveIndex + 1);
		}
	}

	void UpdatePlayerPhaseUI () {
		if (playerPhaseTime > 0f) {
			ui.SetTimeBarValue(Mathf.Min(_playerPhaseTimeElapsed, playerPhaseTime), playerPhaseTime);
		}
		ui.UpdateWaveText(_waveIndex + 1, GetLastWaveIndex(), GetPlayerPhaseTimeRemaining());
	}

	void EndPlayerPhase () {
		if (!_isInPlayerPhase) {
			return;
		}
		_isInPlayerPhase = false;
		foreach (TowerDefenseBase b in _tdBases) {
			if (b != null) {
				b.SetSkipPlayerPhaseTriggerEnabled(false, this);
			}
		}
	}

	public bool IsInPlayerPhase () {
		return _isInPlayerPhase;
	}

	public float GetPlayerPhaseTimeRemaining () {
		if (!_isInPlayerPhase) {
			return 0f;
		}
		return Mathf.Max(0f, playerPhaseTime - _playerPhaseTimeElapsed);
	}

	/// <summary>
	/// Ends the player phase at once and starts the next wave.
	/// </summary>
	public void SkipPlayerPhase () {
		if (_isInPlayerPhase && HasWave(_waveIndex + 1)) {
			StartWave(_waveIndex + 1);
		}
	}

	#endregion

	#region Spawn point indicators

	/// <summary>
	/// Points an arrow at each spawn point the wave uses, tinted with the colour most of its
	/// enemies there carry.
	/// </summary>
	void ShowSpawnIndicators (WaveInfo wave) {
		HideSpawnIndicators();
		if (!showEnemyIndicator) {
			return;
		}

		Dictionary<SpawnPoint, Dictionary<EquipmentColor.ColorType, int>> colorCounts = new Dictionary<SpawnPoint, Dictionary<EquipmentColor.ColorType, int>>();
		foreach (WaveSpawnInfo info in wave.spawnInfos) {
			SpawnPoint sp;
			if (!spawnPointDic.TryGetValue(info.spawnPointName, out sp)) {
				continue;
			}
			Dictionary<EquipmentColor.ColorType, int> counts;
			if (!colorCounts.TryGetValue(sp, out counts)) {
				counts = new Dictionary<EquipmentColor.ColorType, int>();
				colorCounts.Add(sp, counts);
			}
			EquipmentColor equipColor = info._enemyPrefab != null ? info._enemyPrefab.GetComponentInChildren<EquipmentColor>() : null;
			EquipmentColor.ColorType colorType = equipColor != null ? equipColor.colorType1 : EquipmentColor.ColorType.None;
			if (colorType == EquipmentColor.ColorType.None) {
				colorType = EquipmentColor.ColorType.NORMAL;
			}
			int n;
			counts.TryGetValue(colorType, out n);
			counts[colorType] = n + 1;
		}

		foreach (KeyValuePair<SpawnPoint, Dictionary<EquipmentColor.ColorType, int>> pair in colorCounts) {
			EquipmentColor.ColorType dominantColor = EquipmentColor.ColorType.NORMAL;
			int best = 0;
			foreach (KeyValuePair<EquipmentColor.ColorType, int> count in pair.Value) {
				if (count.Value > best) {
					best = count.Value;
					dominantColor = count.Key;
				}
			}
			pair.Key.AddTDIndicator(dominantColor);
			_indicatedSpawnPoints.Add(pair.Key);
		}
	}

	void HideSpawnIndicators () {
		foreach (SpawnPoint sp in _indicatedSpawnPoints) {
			if (sp != null) {
				sp.RemoveTDIndicator();
			}
		}
		_indicatedSpawnPoints.Clear();
	}

	#endregion

	#region Tower bases

	public void RegisterTower (TowerDefenseBase tdBase) {
		if (!_tdBases.Contains(tdBase)) {
			_tdBases.Add(tdBase);
		}
	}

	public void AddTowerHealth (int amount) {
		_currTowerHP = Mathf.Min(_currTowerHP + amount, _maxTowerHP);
		UpdateTowerHealthUI();
	}

	/// <summary>
	/// Takes shared tower health; returns true when none is left.
	/// </summary>
	public bool SubtractTowerHealth (int damage) {
		int prevHP = _currTowerHP;
		_currTowerHP = Mathf.Max(0, _currTowerHP - damage);
		Singleton<MetricsManager>.Instance.metricSet.baseDamage += prevHP - _currTowerHP;

		if (ui != null) {
			for (int i = _currTowerHP; i < prevHP; i++) {
				ui.FadeOutTowerHeartAtIndex(i);
			}
		}
		return _currTowerHP <= 0;
	}

	void UpdateTowerHealthUI () {
		MenuManager.S.GetTopBarUI().towerHealth.SetTowerHealth(_currTowerHP, _maxTowerHP);
	}

	/// <summary>
	/// A base that has run out of health ends the level in a loss, unless it has already ended.
	/// </summary>
	public void TryEndGame (TowerDefenseBase tdBase, DestructibleEnemy enemy) {
		GameManager gm = GameManager.S;
		if (gm.GetEndGameResult() != EndGameType.None) {
			return;
		}

		Debug.Log(Time.frameCount + " " + name + ": " + tdBase.name + " destroyed by " + enemy.name);
		gm.EndGame();
		// the base still blows up with the enemy that destroyed it
		tdBase.DoExplosion(enemy);
	}

	/// <summary>
	/// Called by GameManager when the lost level's results are shown.
	/// </summary>
	public void LoseLevel () {
		StopTowerDefense();
	}

	/// <summary>
	/// Ends the run in a win.
	/// </summary>
	public virtual void FinishTowerDefense () {
		GameManager gm = GameManager.S;
		if (_isFinished || gm.GetEndGameResult() != EndGameType.None) {
			return;
		}

		StopTowerDefense();
		Debug.Log(Time.frameCount + " " + name + ": tower defense finished after wave " + _waveIndex);
		gm.BeatGame();
		gm.FadeOutAndShowResults();
	}

	protected virtual void StopTowerDefense () {
		EndPlayerPhase();
		_isInBattle = false;
		_isFinished = true;
		_queuedWave = -1;
		HideSpawnIndicators();
		if (ui != null) {
			ui.SetTimebarActive(false);
		}
	}

	#endregion
}
