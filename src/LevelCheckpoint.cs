/*
 * Marks a save point. When a player-controlled hero, or Derpl's current hero, enters its trigger
 * outside a cutscene and matches any required hero type, its number is saved as the current save
 * point. On respawn, Level calls MoveToCheckpoint. That places any linked vehicle at the point
 * and, in single-player, switches player 1 to the trigger hero.
 */
using UnityEngine;

public class LevelCheckpoint : MonoBehaviour
{
	/// <summary>
	/// Level.InitCheckpoints overwrites this with the checkpoint's index in its savePoints list.
	/// </summary>
	public int checkPointNumber = 0;

	[Tooltip("When set, only triggerHeroType can respawn at this point")]
	public bool spawnTriggerHeroOnly = false;

	[Tooltip("Non-hero GameObject to also snap to this point, ex. Derpl")]
	public Transform vehicle;
	public Vector2 vehicleOffset;

	[Tooltip("When set, this point is only available in development builds")]
	public bool debugOnly = false;

	[Tooltip("Only this hero can trigger this checkpoint")]
	public HeroTypes triggerHeroType = HeroTypes.NONE;

	public virtual void MoveToCheckpoint() {
		GUIDebugMenuManager.LogColor("green", "Move to checkpoint "+name);

		// Only in single-player, and one frame later through GameManager.DelayOneFrame.
		if (spawnTriggerHeroOnly && triggerHeroType != HeroTypes.NONE && InputManager.S.playerCount == 1) {
			GameManager.S.DelayOneFrame(SwitchToTriggerHero);
		}

		if (vehicle != null) {
			// Derpl is moved through its own SetPosition; any other vehicle has its transform set
			// directly.
			Vector3 pos = transform.position + (Vector3)vehicleOffset;
			DerplControl derpl = vehicle.GetComponent<DerplControl>();
			if (derpl != null) {
				derpl.SetPosition(pos);
			} else {
				vehicle.position = pos;
			}
		}
	}

	void SwitchToTriggerHero() {
		GameManager.PlayerInfo p1Info = GameManager.S.GetPlayerInfo(0);
		Hero toSwitch = HeroManager.S.GetHero(triggerHeroType);
		// switch without bounce delay
		p1Info.currHero.SwitchCharacter(Directions.NONE, toSwitch, delayed: true);
	}

	void OnTriggerEnter2D(Collider2D other) {
		GameObject playerObj = other.gameObject;
		if (playerObj.tag != "Player") {
			return;
		}

		if (GameManager.S.currentGameStatus == GameStatuses.CUT_SCENE) {
			// don't allow saving in cut scene (ex. after dying in a minigame, trigger might be real close
			// to other character)
			return;
		}

		Hero hero = playerObj.GetComponent<Hero>();
		if (hero == null) {
			// also allow Derpl
			DestructibleDerpl derpl = playerObj.GetComponent<DestructibleDerpl>();
			if (derpl != null) {
				hero = derpl.derplController.GetCurrentHero();
			}
		}

		// NPCs and heroes not under player control never save.
		if (hero == null || hero.isNPC || !hero.IsControlledByPlayer()) {
			return;
		}

		if (triggerHeroType != HeroTypes.NONE && hero.GetHeroType() != triggerHeroType) {
			Debug.Log(gameObject.name+": ignoring trigger; "+playerObj.name+" is "+hero.GetHeroType()+", expected "+triggerHeroType);
			return;
		}

		DataManager dataManager = DataManager.Instance;

		// Re-entering the current checkpoint does nothing; checkpoint 0 saves silently with no
		// on-screen text.
		if (dataManager.currentGameData.levelSavePoint != checkPointNumber) {
			DialogController dialogController = DialogController.S;

			dataManager.SetCurrentSavepoint(checkPointNumber);
			dataManager.SetTmpData();
			if (checkPointNumber > 0) {
				string text = dialogController.GetLocalizedText(dialogController.checkpointTextID);
				MenuManager.S.GetSubtitleUI().FadeInOutTutorialText(text, 1f);
			}
			
			Debug.Log("Set check point to "+name);
		}
	}
}
