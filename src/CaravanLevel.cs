/*
 * The caravan hub level. On start it chooses which hero player one controls and loads the dialogue
 * database for a pending conversation. It then refreshes inactive shop and area-art objects before
 * running the base start. Music comes from the first override whose range matches progress,
 * otherwise from the area data's default. After the intro it either shows the top bar or removes
 * and starts the first queued conversation. If that conversation belongs to the last level,
 * loading the next scene follows when it ends.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using PixelCrushers.DialogueSystem;
using FMODUnity;

public class CaravanLevel : Level
{
    [Tooltip(
        "Player1 controls Clu in the Caravan with the exception of this range of levels where they control Bart instead")]
    public VisibilityRange bartControlRange;
    public GameObject shopsAnchor;
    public GameObject areaArtAnchor;

    [EventRef]
    public string ambSfx = "event:/ambience/caravan";

    public List<MusicOverride> musicOverrides;

    [Serializable]
    public class MusicOverride
    {
        public VisibilityRange levelRange;

        [EventRef]
        public string musicPath;
    }

    protected override void Start ()
    {
        var dm = DataManager.Instance;
        var currentGameData = dm.currentGameData;

        // Inside this range, Bart becomes the only selected hero.
        var heroOn = bartControlRange.IsVisible(currentGameData);
        if (heroOn)
        {
            LevelManager.S.selectedHero = new HeroTypes[] { HeroTypes.BART };
        }

        // A queued conversation turns off the walk-in, so the dialogue can start straight after
        // the intro.
        if (currentGameData.unlockedCaravanConversations.Count > 0)
        {
            charactersWalkIn = false;
            var conversationID = currentGameData.unlockedCaravanConversations[0];
            var dc = DialogController.S;
            if (!dc.IsConversationLoaded(conversationID))
            {
                // Level.InitLevel loads the current area's database; currentLevel has already moved
                // on, so a conversation of the area just left needs the previous one (none for 0).
                var areaIndex = currentGameData.currentLevel.areaIndex - 1;
                if (areaIndex > -1)
                {
                    var areaData = dm.areaLevelData.areaDatas[areaIndex];
                    if (areaData.dialogueDB != null)
                    {
                        dc.TryAddDatabase(areaData.dialogueDB);
                    }
                }
            }
        }

        if (areaArtAnchor != null)
        {
            // Passing true includes inactive children, which are exactly the ones handled below.
            var objVis = areaArtAnchor.GetComponentsInChildren<CaravanObjectVisibility>(true);
            foreach (var obj in objVis)
            {
                // Active objects run their own Start, which updates them. Inactive ones never get
                // Start, so they are updated here and can switch on.
                if (obj.gameObject.activeSelf)
                {
                    continue;
                }
                obj.UpdateVisibility(currentGameData);
            }
        }

        if (shopsAnchor != null)
        {
            var objVis = shopsAnchor.GetComponentsInChildren<CaravanObjectVisibility>(true);
            foreach (var obj in objVis)
            {
                if (obj.gameObject.activeSelf)
                {
                    continue;
                }
                obj.UpdateVisibility(currentGameData);
            }
        }

        base.Start();
    }

    protected override string GetMusicEvent ()
    {
        var dm = DataManager.Instance;
        var currentGameData = dm.currentGameData;
        // The list order decides the music, because the first matching override wins.
        foreach (var musicOverride in musicOverrides)
        {
            if (musicOverride.levelRange.IsVisible(currentGameData))
            {
                return musicOverride.musicPath;
            }
        }

        return dm.areaLevelData.caravanMusic;
    }

    protected override string GetAmbSfxEvent ()
    {
        return ambSfx;
    }

    protected override void OnIntroSequenceComplete ()
    {
        var dm = DataManager.Instance;
        var currentGameData = dm.currentGameData;

        if (currentGameData.unlockedCaravanConversations.Count == 0)
        {
            var topBarUI = MenuManager.S.GetTopBarUI();
            topBarUI.SetVisible(true);
            return;
        }

        var conversationID = currentGameData.unlockedCaravanConversations[0];
        // The conversation is removed from the queue before it starts, so each unlocked
        // conversation plays once.
        currentGameData.unlockedCaravanConversations.RemoveAt(0);

        DialogController.S.TryStartConversation(conversationID);

        var lastLevelData = dm.areaLevelData.GetLastLevelData();
        // The last level's conversation leads into the next scene and stops the music once it
        // ends.
        if (lastLevelData.unlockedCaravanConversation == conversationID)
        {
            DialogController.S.conversationEndedEvent += RollCreditsOnConversationEnded;
        }
    }

    private void RollCreditsOnConversationEnded ()
    {
        // Unsubscribes first, so this runs once even if more conversations end later.
        DialogController.S.conversationEndedEvent -= RollCreditsOnConversationEnded;
        gameManager.TryLoadNextScene();
        MusicManager.S.StopMusic();
    }
}
