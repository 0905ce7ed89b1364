/*
 * Keeps the game's persistent data and the game state in use during play, as a single instance
 * that survives scene loads. At Start it asks SaveLoad for PlayerData, which holds the preferences
 * and the list of save slots, and passes the preferences on to the other managers. Slot loads,
 * checkpoints and the caravan restore point all replace the current GameData through
 * SetCurrentGameData, which raises DataLoadedEvent. Play time is counted from the moment of the
 * last load, and Save writes it back. When a level scene is started without a prior load, the code
 * builds GameData for that scene and replays the progress that should come before it.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Xml.Serialization;
using System;
using UnityEngine.SceneManagement;

public class DataManager : MonoBehaviour
{
	//Player Prefs Keys
	const string kAutoSavePref = "AutoSave";

	public AreaLevelData areaLevelData;
	public SharedHeroData sharedHeroData;
	public ShopData shopData;
	public RelicData relicData;
	[LocalizedTextID]
	public string savingTextID;
	[LocalizedTextID]
	public string relicsProgressTextID;
	[LocalizedTextID]
	public string normalDifficultyTextID;
	[LocalizedTextID]
	public string hardDifficultyTextID;
	[LocalizedTextID]
	public string insaneDifficultyTextID;

	/// <summary>
	/// Set by the first Awake; any later instance removes its own component.
	/// </summary>
	private static DataManager _instance;
	/// <summary>
	/// After the first assignment, SetCurrentGameData updates this same object through CopyFrom
	/// rather than swapping in a new reference.
	/// </summary>
	private GameData _currentGameData;

	private GameData tmpGameData; // _currentGameData at the start of the level
	private GameData _caravanGameData; // _currentGameData at start of caravan visit

	public bool autoSaveOnLevelComplete = true;

	/// <summary>
	/// Only used by the diagnostic log in Save, to show the time since the previous load or save.
	/// </summary>
	private float _lastLoadOrSaveTime;
	/// <summary>
	/// Game time is this value plus Time.time minus _initialLoadTime: a slot loaded at 3600 s and
	/// saved 90 s later stores 3690 s.
	/// </summary>
	private float _initialGameTimeOnLoad;
	private float _initialLoadTime;
	/// <summary>
	/// Only read by log messages.
	/// </summary>
	private DateTime _initialLoadDate;

	/// <summary>
	/// Null until the SaveLoad callback runs; the preference setters, EraseSlot and CopySlotTo read
	/// it without a null check.
	/// </summary>
	private PlayerData _playerData;

	public static DataManager Instance
	{
		get
		{
			return _instance;
		}
	}

	public GameData currentGameData
	{
		get { return _currentGameData; }
	}

	public event Action<ResourceTypes> onResourceChanged;
	public event System.Action DataLoadedEvent; // Called after level is loaded, when scene is switched from Title, Caravan, or other level
	public event System.Action DataSavedEvent; // When the player hits save in the pause menu
	public event System.Action SecondaryWeaponUnlockedEvent;

	/// <summary>
	/// Destroy(this) removes only the duplicate component, not its GameObject.
	/// </summary>
	void Awake()
	{
		if (_instance != null)
		{
			Destroy(this);
		}
		else
		{
			// don't destroy game manager instances inside scene hierarchy
			if (gameObject.transform.parent == null) {
				DontDestroyOnLoad(this);
			}
			_instance = this;
		}
	}

	void Start()
	{
		// The result arrives through OnPlayerDataLoaded rather than as a return value.
		SaveLoad.LoadPlayerData(OnPlayerDataLoaded);

		// if were playing in testing mode without loading from title screen
		GameManager gm = GameManager.S;
		// Covers a level scene opened directly: there is no loaded game, a GameManager exists and
		// the title screen is not active.
		if (_currentGameData == null && gm != null && !TitleScreen.isTitleScreenActive) {
			GenerateGameDataForCurrentLevel();
		}

		if (gm != null) {
			gm.ReturnToTitleEvent += OnReturnToTitle;
		}
	}

	/// <summary>
	/// MusicManager, DialogController, InputManager and CameraManager must already exist when this
	/// callback runs.
	/// </summary>
	private void OnPlayerDataLoaded(PlayerData playerData)
	{
		_playerData = playerData;
		autoSaveOnLevelComplete = _playerData.prefAutoSave;

		MusicManager.S.LoadPreferences(_playerData);
		DialogController.S.LoadPreferences(_playerData);
		InputManager.S.LoadPreferences(_playerData);
		CameraManager.S.LoadPreferences(_playerData);
	}

	/// <summary>
	/// Like the other preference setters, it writes PlayerData to disk only when the value actually
	/// changes.
	/// </summary>
	public void SetAutoSaveEnabled(bool enable)
	{
		if (autoSaveOnLevelComplete != enable) {
			Debug.Log("AutoSave " + (enable ? "enabled" : "disabled"));
			autoSaveOnLevelComplete = enable;
			_playerData.prefAutoSave = enable;
			SaveLoad.Save(_playerData);
		}
	}

	public void SetLanguage(string language)
	{
		if (_playerData.prefLanguage != language) {
			_playerData.prefLanguage = language;
			SaveLoad.Save(_playerData);
		}

	}

	public void SetCameraMode(CameraMode mode)
	{
		if (_playerData.prefCameraMode != mode) {
			Debug.Log("CameraMode changed: " + mode);
			_playerData.prefCameraMode = mode;
			SaveLoad.Save(_playerData);
		}
	}

	public void SetRumbleEnabled(bool enabled)
	{
		if (_playerData.prefRumbleEnabled != enabled) {
			Debug.Log("Rumble " + (enabled ? "enabled" : "disabled"));
			_playerData.prefRumbleEnabled = enabled;
			SaveLoad.Save(_playerData);
		}
	}

	public List<GameData> savedGames
	{
		get {
			return playerData.savedGames;
		}
	}

	public PlayerData playerData
	{
		get {
			return _playerData;
		}
	}

	/// <summary>
	/// Pads the slot list with empty placeholders until slotIndex is valid, giving each one its own
	/// index as fileNumber; saving to slot 3 with one slot adds slots 1, 2 and 3. Then it stamps
	/// the game data, updates the level and play time, and copies it into the slot.
	/// </summary>
	public void Save(int slotIndex, GameData gameData)
	{
		List<GameData> savedGamesList = _playerData.savedGames;
		while (savedGamesList.Count <= slotIndex) {
			GameData newGameData = new GameData();
			newGameData.fileNumber = savedGamesList.Count;
			newGameData.isEmpty = true;
			savedGamesList.Add(newGameData);
		}

		gameData.fileNumber = slotIndex;
		gameData.isEmpty = false;
		
		string sceneName = SceneManager.GetActiveScene().name;
		AreaLevelID areaLevelID = areaLevelData.GetAreaLevelIDFromSceneName(sceneName);
		// If the active scene maps to no level, the stored currentLevel is kept.
		if (areaLevelID != AreaLevelID.None) {
			gameData.currentLevel = areaLevelID;
		}

		// update game time to be total time
		float currTime = Time.time;
		float timeSinceLastSave = currTime - _lastLoadOrSaveTime;
		float gameTimePrev = gameData.gameTime;
		float timeSinceLoad = currTime - _initialLoadTime;
		// Adds up the total time since the last load instead of the time since the last save, so
		// repeated saves do not count the same seconds twice.
		gameData.gameTime = _initialGameTimeOnLoad + timeSinceLoad;
		Debug.Log("<color=blue>Save</color> _initialGameTimeOnLoad " + _initialGameTimeOnLoad +
			", _lastLoadOrSaveTime " + _lastLoadOrSaveTime + ", currTime " + currTime + ", timeSinceLastSave " + timeSinceLastSave +
			", timeSinceLoad " + timeSinceLoad + "\ngameTimePrev " + gameTimePrev + "(" + GetFormattedTimeString(gameTimePrev) +
			"), gameTimeCurr " + gameData.gameTime + "(" + GetFormattedTimeString(gameData.gameTime) +
			")\ncurrDate " + DateTime.Now.ToLongTimeString() + ", loadDate " + _initialLoadDate.ToLongTimeString());
		_lastLoadOrSaveTime = currTime;

		// The slot entry is updated in place through CopyFrom rather than replaced with the
		// gameData reference.
		savedGamesList [slotIndex].CopyFrom (gameData);
		GUIDebugMenuManager.LogColor("green", "Saved data to slot " + slotIndex);

		SaveLoad.Save(_playerData);

		MenuManager.S.GetSubtitleUI().FadeInOutTutorialText(DialogController.S.GetLocalizedText(savingTextID), 1);
		if (DataSavedEvent != null) {
			DataSavedEvent();
		}
	}

	public string GetGameTimeString()
	{
		float timeSinceLoad = Time.time - _initialLoadTime;					
		float gameTime = _initialGameTimeOnLoad + timeSinceLoad;
		return GetFormattedTimeString(gameTime);
	}

	/// <summary>
	/// Shows hours and minutes with any seconds dropped. TotalHours is floored, so hours can go
	/// past 24: 3725 s gives "01:02" and 90000 s gives "25:00".
	/// </summary>
	public static string GetFormattedTimeString(float timeInSeconds)
	{
	    TimeSpan zeroTimeOffset = new TimeSpan(0, 0, (int)timeInSeconds);
		return string.Format("{0:00}:{1:00}", Mathf.FloorToInt((float)zeroTimeOffset.TotalHours), zeroTimeOffset.Minutes);
	}

	public string GetDifficultyDisplayName(DifficultyMode difficultyMode)
	{
		switch (difficultyMode) {
		case DifficultyMode.Insane:
			return DialogController.S.GetLocalizedText(insaneDifficultyTextID);
		case DifficultyMode.Hard:
			return DialogController.S.GetLocalizedText(hardDifficultyTextID);
		case DifficultyMode.Normal:
		// Any value not matched above falls back to the Normal text.
		default:
			return DialogController.S.GetLocalizedText(normalDifficultyTextID);
		}
	}

	/// <summary>
	/// Expects current game data to be loaded, because it passes _currentGameData to Save without
	/// checking it.
	/// </summary>
	public void SaveCurrentGameToSlot(int slotIndex) {
		Save(slotIndex, _currentGameData);
	}

	public void SaveCurrentGame()
	{
		if (_currentGameData == null) {
			Debug.LogWarning("Can't save: no data loaded");
			return;
		}
		// A negative fileNumber marks data that belongs to no slot: generated test data, or
		// endless mode data loaded without a slot index.
		if (_currentGameData.fileNumber < 0) {
			Debug.LogWarning("Can't auto-save GameData that's been generated for testing");
			return;
		}
		Save(_currentGameData.fileNumber, _currentGameData);
	}

	public void SavePlayerData()
	{
		if (_playerData == null) {
			Debug.LogWarning("Can't save: no data loaded");
			return;
		}
		GUIDebugMenuManager.LogColor("green", "Saved data for playerID " + _playerData.playerID);
		SaveLoad.Save(_playerData);
	}

	/// <summary>
	/// Only flags the slot as empty and leaves its contents in place; slotIndex must already exist.
	/// </summary>
	public void EraseSlot(int slotIndex)
	{
		_playerData.savedGames [slotIndex].isEmpty = true;
		SaveLoad.Save(_playerData);
	}

	/// <summary>
	/// Pads the target slot the same way Save does, but srcSlot must already exist. Unlike Save, it
	/// leaves play time alone and does not raise DataSavedEvent.
	/// </summary>
	public void CopySlotTo(int srcSlot, int targetSlot)
	{
		List<GameData> savedGamesList = _playerData.savedGames;
		while (savedGamesList.Count <= targetSlot) {
			GameData newGameData = new GameData ();
			newGameData.fileNumber = savedGamesList.Count;
			newGameData.isEmpty = true;
			savedGamesList.Add(newGameData);
		}

		GameData srcGameData = savedGamesList[srcSlot];
		GameData eraseGameData = savedGamesList[targetSlot];
		eraseGameData.CopyFrom(srcGameData);

		eraseGameData.fileNumber = targetSlot;
		eraseGameData.isEmpty = false;

		SaveLoad.Save (_playerData);
		MenuManager.S.GetSubtitleUI ().FadeInOutTutorialText (DialogController.S.GetLocalizedText(savingTextID), 1);
	}

	/// <summary>
	/// Snapshot that ResetToTmpData returns to. It reuses the same object after the first call, and
	/// needs _currentGameData to be set.
	/// </summary>
	public void SetTmpData()
	{
		// keep as last secret level start
		if (tmpGameData == null) {
			tmpGameData = new GameData (_currentGameData);
		} else {
			tmpGameData.CopyFrom(_currentGameData);
		}

		Singleton<MetricsManager>.Instance.SetCheckpoint();

		GUIDebugMenuManager.LogColor("green", "Set check point");
	}

	public void SetCaravanRestorePoint() {
		if (_currentGameData != null) {
			// A new copy is made each time, so later changes to the current data do not reach the
			// restore point.
			_caravanGameData = new GameData(_currentGameData);
		}
	}

	/// <summary>
	/// slotIndex overwrites the copied fileNumber. The default of -1 makes SaveCurrentGame refuse
	/// to write the data. DataLoadedEvent fires on every call.
	/// </summary>
	private void SetCurrentGameData(GameData sourceData, int slotIndex = -1) {
		if (_currentGameData == null) {
			_currentGameData = new GameData(sourceData);
		} else {
			_currentGameData.CopyFrom(sourceData);
		}
		_currentGameData.fileNumber = slotIndex;

		if (DataLoadedEvent != null) {
			DataLoadedEvent();
		}
	}

	/// <summary>
	/// Needs SetTmpData to have been called since the last return to title, because OnReturnToTitle
	/// nulls tmpGameData.
	/// </summary>
	public void ResetToTmpData()
	{
		SetCurrentGameData(tmpGameData, tmpGameData.fileNumber);
	}

	/// <summary>
	/// Tries three sources in order: the caravan snapshot, then the slot on disk that the current
	/// data came from, then data generated for the active scene.
	/// </summary>
	public void ResetToCaravanRestorePoint()
	{
		if (_caravanGameData != null) {
			GUIDebugMenuManager.LogColor("green", "Setting game data to caravan restore point");
			SetCurrentGameData(_caravanGameData, _caravanGameData.fileNumber);
		} else if (_currentGameData != null && _currentGameData.fileNumber > -1 && _currentGameData.fileNumber < _playerData.savedGames.Count) {
			int slotIndex = _currentGameData.fileNumber;
			GameData slotData = _playerData.savedGames[slotIndex];
			SetCurrentGameData(slotData, slotIndex);
			GUIDebugMenuManager.LogColor("yellow", "Caravan restore point not found; restoring game data from slot " + slotIndex);
		} else {
			// likely just testing from caravan scene in editor
			GUIDebugMenuManager.LogColor("red", "Caravan restore point not found and no saved data (testing scene in editor); regenerating game data for current level");
			GenerateGameDataForCurrentLevel();
		}
	}

	/// <summary>
	/// Also resets the play time baselines, so time counts onward from the template's own gameTime.
	/// </summary>
	public void ResetToInitialData(int slotIndex = -1)
	{
		GameData initialData = GameDataObject.LoadInitialGameData();
		SetCurrentGameData(initialData, slotIndex);

		// save starting game time to track when we save
		_initialGameTimeOnLoad = _currentGameData.gameTime;
		_initialLoadTime = Time.time;
		_lastLoadOrSaveTime = Time.time;
		_initialLoadDate = DateTime.Now;
		Debug.Log("<color=blue>ResetToInitialData</color> slot " + slotIndex + ", _lastLoadOrSaveTime " + _lastLoadOrSaveTime +
			", _initialGameTimeOnLoad " + _initialGameTimeOnLoad + "(" + GetFormattedTimeString(_initialGameTimeOnLoad) +
			"), date " + _initialLoadDate.ToLongTimeString());
	}

	/// <summary>
	/// Clears every snapshot so a later session cannot restore to data from this one.
	/// </summary>
	void OnReturnToTitle()
	{
		_currentGameData = null;
		tmpGameData = null;
		_caravanGameData = null;
		InventoryManager.ResetEquippableWeapons();
	}

	/// <summary>
	/// No slot index is passed, so fileNumber becomes -1 and SaveCurrentGame will not store this
	/// data. The time baselines are not reset here.
	/// </summary>
	public void LoadEndlessModeData()
	{
		Debug.Log("Load Endless Mode Data");
		GameData endlessModeData = GameDataObject.LoadEndlessModeGameData();
		SetCurrentGameData(endlessModeData);
	}

	/// <summary>
	/// Returns false for an empty or out-of-range slot without touching the current data. Without
	/// PlayerData it generates data for the active scene instead. After loading, it picks a scene:
	/// area 0 level 0 directly, the next level directly when the level before it skips the caravan,
	/// and the caravan scene otherwise.
	/// </summary>
	public bool TryLoadLevelFromSlot(int slotIndex)
	{
		// special case for testing directly scene in the editor
		if (_playerData == null) {
			GenerateGameDataForCurrentLevel();
		} else if (slotIndex > -1 && slotIndex < _playerData.savedGames.Count) {
			Debug.Log("Set current gameData to slot " + slotIndex + " and load");
			GameData gameDataForSlot = _playerData.savedGames [slotIndex];
			if (gameDataForSlot.isEmpty) {
				Debug.LogWarning("Slot " + slotIndex + " is empty");
				return false;
			}
			SetCurrentGameData(gameDataForSlot, slotIndex);
		} else {
			Debug.LogWarning("Slot " + slotIndex + " does not exist");
			return false;
		}

		// save starting game time to track when we save
		_initialGameTimeOnLoad = _currentGameData.gameTime;
		_initialLoadTime = Time.time;
		_lastLoadOrSaveTime = Time.time;
		_initialLoadDate = DateTime.Now;
		Debug.Log("<color=blue>TryLoadLevelFromSlot</color> slot " + slotIndex + ", _lastLoadOrSaveTime " + _lastLoadOrSaveTime +
			", _initialGameTimeOnLoad " + _initialGameTimeOnLoad + "(" + GetFormattedTimeString(_initialGameTimeOnLoad) +
			"), date " + _initialLoadDate.ToLongTimeString());

		string sceneName = null;
		if (_currentGameData.nextLevel.areaIndex == 0 && _currentGameData.nextLevel.levelIndex == 0) {
			sceneName = areaLevelData.GetSceneNameFromAreaLevelID(_currentGameData.nextLevel);
		} else {
			AreaLevelData.LevelData prevLevel = areaLevelData.GetPreviousLevel(_currentGameData.nextLevel);
			// for cutscene levels that go from levelIndex 0 to 1
			if (prevLevel != null && prevLevel.skipCaravan) {
				// Forces currentLevel to nextLevel so it matches the scene about to load.
				if (_currentGameData.currentLevel != _currentGameData.nextLevel) {
					Debug.LogWarning("TryLoadLevelFromSlot skipCaravan prevLevel " + prevLevel.levelName + ", nextLevel " + _currentGameData.nextLevel +
						", currentLevel " + _currentGameData.currentLevel);
					_currentGameData.currentLevel = _currentGameData.nextLevel;
				}
				sceneName = areaLevelData.GetSceneNameFromAreaLevelID(_currentGameData.nextLevel);
			} else {
				sceneName = areaLevelData.caravanSceneName;
			}
		}
		GameManager.S.LoadLevel(sceneName);

		return true;
	}

	/// <summary>
	/// Follows the same rules TryLoadLevelFromSlot uses to pick a scene. Past the early returns it
	/// needs _currentGameData to be set.
	/// </summary>
	public bool IsReturnToCaravanAvailable()
	{
		bool inCaravan = LevelManager.S != null && LevelManager.S.level is CaravanLevel;
		// check if already in caravan or in demo level
		if (inCaravan || GameManager.S.isDemoLevel) {
			return false;
		}

		// always show if bonus level
		if (GameManager.S.bonusLevelData != null) {
			return true;
		}

		// possibly beginning of the game
		if (_currentGameData.nextLevel.areaIndex == 0 && _currentGameData.nextLevel.levelIndex == 0) {
			return false;
		}

		// hide if skipcaravan is on for the last level we beat
		AreaLevelData.LevelData prevLevel = areaLevelData.GetPreviousLevel(_currentGameData.nextLevel);
		if (prevLevel != null && prevLevel.skipCaravan) {
			return false;
		}
		return true;
	}

	/// <summary>
	/// Loads the level stored in the game data, whereas ReloadCurrentLevel reloads whichever scene
	/// is active.
	/// </summary>
	public void LoadCurrentLevel()
	{
		string sceneName = Instance.areaLevelData.GetSceneNameFromAreaLevelID(_currentGameData.currentLevel);
		GameManager.S.LoadLevel(sceneName);
	}

	public void ReloadCurrentLevel()
	{
		Scene scene = SceneManager.GetActiveScene();
		GameManager.S.LoadLevel(scene.name);
	}

	public bool IsAreaLevelLocked(AreaLevelID areaLevelID)
	{
		return currentGameData.IsAreaLevelLocked(areaLevelID);
	}

	public void SetCurrentAreaObjectLog(AreaLevelID areaNumber, int objectNumber)
	{
		LevelSaveData levelSaveData = currentGameData.GetLevelSaveData(areaNumber);
		// objectNumber must be a valid index into that level's areaObjectLog.
		levelSaveData.areaObjectLog[objectNumber] = true;
	}

	public void SetCurrentSavepoint(int savePoint)
	{
		currentGameData.levelSavePoint = savePoint;
	}

	public HeroSaveData GetHeroSaveData(HeroTypes heroType)
	{
		var heros = currentGameData.heroSaveDatas;
		// List.Find returns null when no entry has this hero type.
		return heros.Find(h => h.heroType == heroType);
	}

	/// <summary>
	/// A resource that has never been set reads as 0.
	/// </summary>
	public int GetResourceAmount(ResourceTypes resourceType)
	{
		ResourceSaveData resourceData = currentGameData.GetResourceSaveData(resourceType);
		if (resourceData != null) {
			return resourceData.amount;
		}
		return 0;
	}

	/// <summary>
	/// Creates the entry on first use. Once set, isDisplayable is never cleared here, even if the
	/// amount later drops to 0. onResourceChanged fires even when the amount is unchanged.
	/// </summary>
	public void SetResourceAmount(ResourceTypes resourceType, int amount)
	{
		ResourceSaveData resourceData = currentGameData.GetResourceSaveData(resourceType);
		if (resourceData == null) {
			resourceData = new ResourceSaveData();
			resourceData.resourceType = resourceType;
			currentGameData.resourceDatas.Add(resourceData);
		}

		resourceData.amount = amount;
		// mark displayable once the amount is positive
		if (amount > 0) {
			resourceData.isDisplayable = true;
		}
		if (onResourceChanged != null) {
			onResourceChanged(resourceType);
		}
	}

	public void OnSecondaryWeaponUnlocked()
	{
		if (SecondaryWeaponUnlockedEvent != null) {
			SecondaryWeaponUnlockedEvent();
		}
	}

	private void GenerateGameDataForCurrentLevel()
	{
		Scene activeScene = SceneManager.GetActiveScene();
		string sceneName = activeScene.name;
		GenerateGameDataForLevel(sceneName);
	}

	/// <summary>
	/// Starts from the initial data with fileNumber -1 and takes currentLevel and nextLevel from
	/// the scene name. It then replays earlier progress: level rewards, shop purchases and an
	/// equipped weapon for each hero.
	/// </summary>
	public void GenerateGameDataForLevel(string sceneName)
	{
		Debug.Log("Generating test/demo GameData for scene: " + sceneName);
		const int fileNumber = -1;
		ResetToInitialData(fileNumber);

		// get nextLevel and currentLevel from scene name
		areaLevelData.GetAreaLevelIDFromSceneName(sceneName, ref _currentGameData.currentLevel, ref _currentGameData.nextLevel);
		AreaLevelID currentID = _currentGameData.currentLevel;

		// At the very first level nothing came before, so shop unlocks and weapon equipping are
		// skipped as well.
		if (currentID.areaIndex == 0 && currentID.levelIndex == 0) {
			return;
		}

		// unlock shops for every previous level
		List<AreaLevelData.AreaData> areaDatas = areaLevelData.areaDatas;
		for (int i = 0; i <= currentID.areaIndex; i++) {
			List<AreaLevelData.LevelData> levelDatas = areaDatas [i].levelDatas;
			for (int j = 0; j < levelDatas.Count; j++) {
				// For current level (1,2), this covers every level of area 0 plus levels 0 and 1
				// of area 1.
				if (i < currentID.areaIndex || j < currentID.levelIndex) {
					LevelSaveData levelData = _currentGameData.GetLevelSaveData (new AreaLevelID (i, j));
					_currentGameData.UnlockRewardsForLevelData (levelData, levelDatas [j]);
				}
			}
		}

		// don't update shop items if this is a test scene
		if (SceneManager.GetActiveScene().name.Contains("Test")) {
			Debug.Log("Skipping shop item unlocks for test scene");
		} else {
			string searchStack = string.Empty;

			List<Shop> shops = shopData.shops;
			foreach (Shop shop in shops) {
				string categoryStack = string.Empty;
				List<ShopItem> itemsForSale = shop.itemsForSale;
				foreach (ShopItem shopItem in itemsForSale) {

					bool unlocked = _currentGameData.IsShopItemPurchaseable (shopItem.id);
					// An item is skipped only when it is not already purchasable and its unlock
					// level is still locked after the rewards above.
					if (!unlocked && _currentGameData.IsAreaLevelLocked(shopItem.unlockLevel)) {
						continue;
					}

					// Each upgrade item that qualifies raises its stat once.
					if (shopItem is ShopHeartUpgrade) {
						// perma heart upgrades
						currentGameData.totalHearts += 1;
					} else if (shopItem is ShopWalletUpgrade) {
						// wallet upgrade levels
						currentGameData.walletSize += (shopItem as ShopWalletUpgrade).walletSizeIncrease;
					} else if (shopItem is ShopTDBaseHeartUpgrade) {
						// tdBaseHealth upgrades
						currentGameData.tdBaseHearts += 1;
					} else {
						InventoryItem itemData = shopItem.GetItemData();
						if (itemData == null) {
							Debug.LogWarning(shopItem.GetDisplayName() + ": null itemData");
							// An item with no item data is skipped entirely, so it is not recorded
							// as purchased.
							continue;
						}

						// add any purchased skills and weapons
						if (shopItem is ShopSkill && !currentGameData.unlockedSkills.Contains(itemData.id)) {
							currentGameData.unlockedSkills.Add(itemData.id);
						} else if (shopItem is ShopWeapon && !currentGameData.unlockedWeapons.Contains(itemData.id)) {
							currentGameData.unlockedWeapons.Add(itemData.id);
						}
					}

					// Every item that reaches this point counts as purchased, upgrades included.
					currentGameData.purchasedShopItems.Add(shopItem.id);
					categoryStack += "\n        Unlocked " + shopItem.GetDisplayName();
				}

				if (!string.IsNullOrEmpty(categoryStack)) {
					searchStack += "\n    " + shop.displayName + ":" + categoryStack;
				}
			}

			if (!string.IsNullOrEmpty(searchStack)) {
				Debug.Log("Items unlocked by shops:" + searchStack);
			}
		}

		List<HeroSaveData> heroSaveDatas = _currentGameData.heroSaveDatas;
		foreach (HeroSaveData heroSaveData in heroSaveDatas) {
			List<WeaponData> weapons = InventoryManager.GetEquippableWeapons(heroSaveData.heroType);
			// Equips the last entry in each hero's equippable list, so that list must not be
			// empty.
			int weaponIndex = weapons.Count - 1;
			heroSaveData.equippedWeapon = weapons [weaponIndex].id;
		}
	}

	/// <summary>
	/// Static, so one value is shared by all code rather than held by each component.
	/// </summary>
	public static bool isFusionEnabled = true;
}
