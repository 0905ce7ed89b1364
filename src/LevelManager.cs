/*
 * Per-level MonoBehaviour that publishes itself through the static S. In Start it enables its
 * Level, finding a child Level if none is assigned, and it forwards respawn and late-load calls to
 * that Level. MoveToSavepoint steps the stored savepoint index with wraparound.
 * UnlockTemporarySkills adds unseen skill IDs. WindParams holds tunable wind settings.
 */
using System.Collections.Generic;
using UnityEngine;

// Holds data related to a particular level.
public class LevelManager : MonoBehaviour {

	[Tooltip("Replace selectedHero list with heroes currently in party (based on HeroData.unlockLevel)")]
	public bool automaticHeroSelection;
	public HeroTypes[] selectedHero = { HeroTypes.BART, HeroTypes.CLU };
	public Transform[] initialSpawnPointOverrides;
	[SkillID]
	public List<short> temporarySkills;
	public string overrideNextScene;
	public WindParams windParams;
	public bool endLevelOnInstantDeath = false;
	public Level level;
	public static LevelManager S = null;

	void Awake(){
		S = this;
	}

	void Start () {
		DataManager.Instance.SetTmpData();
		if(level == null){
			level = transform.GetComponentInChildren<Level>();
		}
		level.enabled = true;
	}

	public void MoveToSavepoint(int moveDirection) {
		if(GameManager.S.currentGameStatus == GameStatuses.CUT_SCENE){
			Debug.LogWarning("Can't respawn heroes during cutscenes");
			return;
		}
		var dm = DataManager.Instance;
		var loadSavePoint = dm.currentGameData.levelSavePoint;
		// Wraps both ways: with 3 savepoints, +1 from 2 gives 0 and -1 from 0 gives 2. Any other
		// direction respawns at the stored savepoint.
		if(moveDirection == 1){
			loadSavePoint = (loadSavePoint + 1) % level.savePoints.Count;
		}
		else if(moveDirection == -1){
			if(loadSavePoint == 0) loadSavePoint = level.savePoints.Count;
			loadSavePoint--;
		}
		level.RespawnHeroes(loadSavePoint);
	}

	public void LateLoadLevel(int savepointNumber) {
		level.LateLoadLevel(savepointNumber);
	}

	public void RespawnHeroes() {
		level.RespawnHeroes();
	}

	public void UnlockTemporarySkills(short[] skillsToUnlock) {
		bool changed = false;
		foreach (short newSkillId in skillsToUnlock) {
			if(!temporarySkills.Contains(newSkillId)){
				temporarySkills.Add(newSkillId);
				changed = true;
				Debug.Log(this + " added temporary skill " + InventoryManager.GetSkillIDToDataMap()[newSkillId].displayName);
			}
		}
		// Every hero's skills are reinitialised only when at least one new ID was added.
		if(changed) {
			List<Hero> heroes = HeroManager.S.heroes;
			foreach (Hero hero in heroes) {
				hero.InitializeSkills();
			}
		}
	}

	public short GetWeaponOverride(HeroTypes heroType) {
		var areaLevelData = GameManager.S.bonusLevelData;
		if(areaLevelData != null) {
			int index = System.Array.IndexOf(selectedHero, heroType);
			// Only the hero in the first selectedHero slot gets the bonus level's weapon. Every
			// other case returns 0.
			if(index == 0) {
				return areaLevelData.requiredWeaponID;
			}
		}
		return 0;
	}
}

[System.Serializable]
public class WindParams {
	public bool isWindEnabled = true;
	public float baseWindForce;
	public float windPeriod = 1f;
	public float windForceMultiplier = 10f;
}
