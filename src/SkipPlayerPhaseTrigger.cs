/*
 * Offers to skip the player phase for chips. When triggered in game with no other conversation
 * active, it turns the remaining phase time into a chip cost, pauses the enemy level, and passes
 * the cost to Lua as item_cost. It then starts a confirmation conversation. When that ends, it
 * unpauses and reads the Lua "response" variable. True drops the chips and skips the phase; false
 * resets the trigger.
 */
using PixelCrushers.DialogueSystem;
using UnityEngine;

public class SkipPlayerPhaseTrigger : TriggeredObject {
    // show a confirmation dialog before chipping in skip of player phase
    [ConversationID]
	public int conversationID;
	public DialogueDatabase dialogueDatabase;

	// each second in player phase costs this many chips
	public float timeToChipConversion = 1f;

	public Vector2 bounceForceMin = new Vector2(-5f, 10f);
	public Vector2 bounceForceMax = new Vector2(5f, 15f);

	/// <summary>
	/// True from the start of the conversation until it ends; blocks repeat triggers in between.
	/// </summary>
	bool _isShowingDialogue;
	int _chipAmount;
	EnemyLevel _enemyLevel;

	void OnEnable() {
		if (dialogueDatabase != null) {
			DialogController.S.TryAddDatabase(dialogueDatabase);
		}
		ResetTrigger();
		// Cached here; DoTrigger and OnConversationEnded use it.
		_enemyLevel = EnemyLevelManager.S.enemyLevel;
	}

	public override void DoTrigger() {
		if (_isShowingDialogue || GameManager.S.currentGameStatus != GameStatuses.IN_GAME) {
			return;
		}

		DialogController dialogController = DialogController.S;
		if (dialogController.IsConversationActive()) {
			Debug.Log(gameObject.name+": ignoring trigger, another conversation is active ("+dialogController.DialogSystemController.LastConversationStarted+")");
			return;
		}

		float remainingTime = _enemyLevel.GetPlayerPhaseTimeRemaining();
		// Example: 12.4 seconds at a rate of 1 gives 12 chips; 0.4 seconds rounds to 0 and the
		// trigger returns without pausing.
		_chipAmount = Mathf.RoundToInt(remainingTime * timeToChipConversion); //Convert seconds left to chips

		if (_chipAmount < 1) {
			// no chips to drop; nothing to do here
			return;
		}

		_enemyLevel.SetPaused(true);
		_isShowingDialogue = true;

        DialogueLua.SetVariable("item_cost", _chipAmount);
        dialogController.TryStartConversation(conversationID);

		// The handler removes itself when called, so each accepted trigger handles exactly one
		// conversation end.
		dialogController.conversationEndedEvent += OnConversationEnded;
		base.DoTrigger();
	}

	void OnConversationEnded() {
		_isShowingDialogue = false;
		_enemyLevel.SetPaused(false);
		DialogController.S.conversationEndedEvent -= OnConversationEnded;

		PixelCrushers.DialogueSystem.Lua.Result result = DialogueLua.GetVariable("response");
		bool responseIsTrue = result.AsBool;
		if (responseIsTrue) {
			SkipPlayerPhaseAndDropChip();
		} else {
			ResetTrigger();
		}
	}

	void SkipPlayerPhaseAndDropChip() {
		// drop resourcebag
		MenuManager menuManager = MenuManager.S;
		Vector3 spawnPos = transform.position;

		int remainingChipAmount = _chipAmount;
		// Uses the largest pile that leaves more than zero, strictly above 25 or 10. Example: 37
		// drops 25, 10, 1, 1; exactly 25 drops 10, 10 and five 1s.
		while (remainingChipAmount > 0) {
			if (remainingChipAmount > 25) {
				DropChipAt(menuManager.chipPrefab25, spawnPos);
				remainingChipAmount -= 25;
			} else if (remainingChipAmount > 10) {
				DropChipAt(menuManager.chipPrefab10, spawnPos);
				remainingChipAmount -= 10;
			} else {
				DropChipAt(menuManager.chipPrefab1, spawnPos);
				remainingChipAmount--;
			}
		}
		
		_enemyLevel.SkipPlayerPhase();
	}

	void DropChipAt(GameObject prefab, Vector3 spawnPos) {
		// Pickups come from the pool, and a Resource is told its prefab so it can return itself.
		GameObject pickup = PoolManager.S.GetObject(prefab, spawnPos);
		Resource resource = pickup.GetComponent<Resource>();
		if (resource != null) {
			// allow Resource to handle pool return; ex. ChipResource for magneting to player
			resource.SetPoolPrefab(prefab);
		}

		// Each axis gets its own random value between the min and max bounce force.
		Vector2 force = new Vector2(
			Random.Range(bounceForceMin.x, bounceForceMax.x),
			Random.Range(bounceForceMin.y, bounceForceMax.y)
		);
		pickup.GetComponent<Rigidbody2D>().velocity = force;
	}
}
