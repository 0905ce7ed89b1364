/*
 * A one-shot level trigger that either starts a pending conversation or, if there is none, plays a
 * replay sequence or starts tower defense from triggeredWave, and then deactivates itself. Start
 * fires OnStart triggers at once and hooks the tower-defense start event. When that event fires,
 * alwaysRunSequence plays and triggers with wave 0 switch off. OnTriggerEnter2D filters what
 * entered by target type, or by hero type and player control. It then rejects entries while an
 * unrelated conversation is active or after the game has ended. It binds the enemy level, advances
 * the save point if allowed, and fires.
 */
using PixelCrushers.DialogueSystem;
using System;
using UnityEngine;
using UnityEngine.UI;

public class TDTrigger : MonoBehaviour
{
    /// <summary>
    /// Passed to StartTowerDefense. A value of 0 means this trigger deactivates as soon as tower
    /// defense begins.
    /// </summary>
    public int triggeredWave;
    /// <summary>
    /// The save point to move to. It is used only when it is ahead of the current one and is a
    /// valid index into the level's savePoints.
    /// </summary>
    public int checkPointNumber;

    [HideInInspector] public EnemyLevel bindEnemyLevel;

    [ConversationID]
    public int conversationID;

    [TextArea(2, 5)]
    public string replaySequence;

    [TextArea(2, 5)]
    public string alwaysRunSequence;

    /// <summary>
    /// Set in Start only when the conversation has not been played yet. OnTriggerEnter2D uses it to
    /// let entries through while that same conversation is running.
    /// </summary>
    private string conversationTitle;

    [Tooltip("Only this hero can trigger this object")]
    public HeroTypes lockHeroType = HeroTypes.NONE;

    [Tooltip("Must have Targetable component with this targetType")]
    public ViewFieldTargetType lockTargetType = ViewFieldTargetType.None;

    public DialogueTriggerEvent triggerType = DialogueTriggerEvent.None;
    
        void Start()
        {
            var dialog = DialogController.S;
            // A conversation is pending when its ID is positive, dialogues are enabled and it has
            // not been played.
            var hasUnplayedDialog = conversationID > 0 && dialog.dialoguesEnabled && !dialog.HasConversationBeenPlayed(conversationID);

            // let normal trigger handle it
            if (!hasUnplayedDialog && triggerType == DialogueTriggerEvent.OnStart)
            {
                DoTrigger();
            }
            else if (hasUnplayedDialog)
            {
                conversationTitle = DialogController.S.TryGetConversationTitle(conversationID);
                
                Debug.LogWarning("Conversation (" + conversationTitle + ") will start TD instead of TDTrigger");
                if (triggerType == DialogueTriggerEvent.OnStart)
                {
                    // With an OnStart trigger, the pending conversation plays instead of DoTrigger
                    // and the object switches off at once.
                    dialog.TryStartConversation(conversationID);
                    gameObject.SetActive(false);
                }
                else if (triggerType != DialogueTriggerEvent.OnTriggerEnter)
                {
                    // OnTriggerEnter is handled by OnTriggerEnter2D. Any other trigger type with a
                    // pending conversation only logs this warning.
                    Debug.LogWarning(this + " does not support conversations using trigger " + triggerType);
                }
            }

            var em = EnemyLevelManager.S;
            if (em != null)
            {
                // Runs the handler now if tower defense has already begun; otherwise it waits for
                // the event. The handler unsubscribes itself, so it runs once.
                if (em.enemyLevel.isTowerDefenseStarted)
                {
                    OnTowerDefenseStarted();
                }
                else
                {
                    em.enemyLevel.TowerDefenseStartedEvent += OnTowerDefenseStarted;
                }
            }
        }

        private void OnTowerDefenseStarted()
        {
            var em = EnemyLevelManager.S;
            var enemyLevel = em.enemyLevel;
            enemyLevel.TowerDefenseStartedEvent -= OnTowerDefenseStarted;

            if (!string.IsNullOrEmpty(alwaysRunSequence))
            {
                Debug.Log("running alwaysRunSequence: " + alwaysRunSequence);
                DialogueManager.PlaySequence(alwaysRunSequence);
            }

            if (triggeredWave == 0)
            {
                gameObject.SetActive(false);
            }
        }

        void OnTriggerEnter2D(Collider2D other)
        {
            // Ignores physics callbacks that arrive while the component or its GameObject is
            // inactive.
            if (!isActiveAndEnabled)
            {
                return;
            }

            var otherGO = other.gameObject;
            // Once a target type is set, the hero-type and player-control checks are skipped
            // entirely.
            if (lockTargetType != ViewFieldTargetType.None)
            {
                var t = other.GetComponent<Targetable>();
                if (t == null)
                {
                    return;
                }
                
                if (t.targetType != lockTargetType)
                {
                    Debug.Log(gameObject.name + ": ignoring trigger; " + otherGO.name + " is " + t.targetType + ", expected " + lockTargetType);
                    return;
                }
            }
            else
            {
                var h = otherGO.GetComponent<Hero>();
                if (h == null)
                {
                    return;
                }

                var heroType = h.GetHeroType();
                if (lockHeroType != HeroTypes.NONE && heroType != lockHeroType)
                {
                    Debug.Log(gameObject.name + ": ignoring trigger; " + otherGO.name + " is " + heroType + ", expected " + lockHeroType);
                    return;
                }

                // With no hero lock, only a hero that the player controls can fire the trigger.
                if (lockHeroType == HeroTypes.NONE && !h.IsControlledByPlayer())
                {
                    Debug.Log(gameObject.name + ": ignoring trigger; " + otherGO.name + " is not controlled by player");
                    return;
                }
            }

            var dialog = DialogController.S;
            // While a conversation is active, the entry is ignored unless this trigger has its own
            // conversation and that conversation is the one running. With conversationID 0, it is
            // always ignored during any conversation.
            if (dialog.IsConversationActive() &&
                (conversationID == 0 || dialog.DialogSystemController.LastConversationStarted != conversationTitle)
                )
            {
                Debug.Log(gameObject.name + ": ignoring trigger, another conversation is active (" + dialog.DialogSystemController.LastConversationStarted + ")");
                return;
            }

            var gm = GameManager.S;

            if (gm.GetEndGameResult() != EndGameType.None)
            {
                return;
            }

            var em = EnemyLevelManager.S;
            if (em != null && bindEnemyLevel != null)
            {
                em.AssignEnemyLevel(bindEnemyLevel);
            }

            var dm = DataManager.Instance;
            // Example: current save point 1, checkPointNumber 3, and 5 save points gives 3, which
            // is set and stored. checkPointNumber 5 would be out of range and is skipped.
            if (dm.currentGameData.levelSavePoint < checkPointNumber && checkPointNumber < LevelManager.S.level.savePoints.Count)
            {
                dm.SetCurrentSavepoint(checkPointNumber);
                dm.SetTmpData();
            }


            // Worked out again here because the conversation may have been played since Start.
            var trig = conversationID > 0 && dialog.dialoguesEnabled && !dialog.HasConversationBeenPlayed(conversationID);
            if (!trig)
            {
                Debug.Log(Time.frameCount + " <color=green>" + name + " activated by " + otherGO.name + "</color>");
                DoTrigger();
            }
            else
            {
                Debug.Log("<color=cyan>StartTD conversation " + conversationTitle + "</color>");
                dialog.TryStartConversation(conversationID);
                gameObject.SetActive(false);
            }
        }

        private void DoTrigger()
        {
            // A replay sequence replaces starting tower defense; only one of the two happens.
            if (!string.IsNullOrEmpty(replaySequence))
            {
                Debug.Log("running dialogue replay sequence: " + replaySequence);
                DialogueManager.PlaySequence(replaySequence);
            }
            else
            {
                var em = EnemyLevelManager.S;
                if (em != null)
                {
                    em.StartTowerDefense(triggeredWave);
                }
            }
            // Deactivating makes the trigger one-shot in either branch.
            gameObject.SetActive(false);
        }
}
