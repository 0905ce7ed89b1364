/*
 * Runs in-game conversations on top of the Dialogue System and gives its sequences a set of scene
 * actions. The first instance to wake becomes the static S. It builds the dialog canvas, hands the
 * canvas's AegisDialogueUI to the DialogueSystemController on the same object, and indexes the
 * actor-name, font and colour tables. Scene setup calls RegisterFocusPoints and
 * RegisterConversationTriggers, then runs EnableConversationTriggers as a coroutine. That
 * coroutine activates the triggers and plays the OnStart intro conversations one after another,
 * waiting on any PreConversationSetup registered for a conversation. The Dialogue System's
 * conversation messages start and finish cutscenes, record played conversation IDs and raise this
 * class's events. The remaining methods move, spawn and turn characters at named focus points,
 * steer the camera, toggle objects, and serve language, localized text, fonts and RP rewards.
 */
using UnityEngine;
using UnityEngine.UI;
using PixelCrushers.DialogueSystem;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System;

public class DialogController : MonoBehaviour
{
	public const string languagePlayerPrefsKey = "Language";
    /// <summary>
    /// PlayerPrefs key that SetDialoguesEnabled writes as 1 for enabled and 0 for disabled.
    /// </summary>
    private const string kDialoguesEnabled = "dialoguesEnabled";
    /// <summary>
    /// Set by the first instance's Awake; any later instance returns from Awake before building a
    /// canvas or UI.
    /// </summary>
    public static DialogController S;
    protected GameManager gameManager;
    protected HeroManager heroManager;
    private GameMessage message;
    private DialogueSystemController m_dialogSystemController;
    public GameObject EmotePrefab;
    public GameObject startTDPrefab;
    public GameObject canvasPrefab;
    [LocalizedTextID]
    public string confirmTextID;
    [LocalizedTextID]
    public string cancelTextID;
    [LocalizedTextID]
    public string switchTextID;
    [LocalizedTextID]
    public string statsTextID;
    [LocalizedTextID]
    public string descriptionTextID;
    [LocalizedTextID]
    public string backTextID;
    [LocalizedTextID]
    public string selectTextID;
    [LocalizedTextID]
    public string openStoreTextID;
    [LocalizedTextID]
    public string customizeInputsTextID;
    [LocalizedTextID]
    public string returnToTitleTextID;
    [LocalizedTextID]
    public string continueTextID;
    [LocalizedTextID]
    public string skipTextID;
    [LocalizedTextID]
    public string loadingTextID;
    [LocalizedTextID]
    public string gainedRPTextID;
    [LocalizedTextID]
    public string checkpointTextID;
    /// <summary>
    /// Copied into _actorNameTextIDMap in Awake with Dictionary.Add, so each actorType may appear
    /// only once or Awake throws.
    /// </summary>
    public List<ActorNameTextID> actorNameTextIDs;
    /// <summary>
    /// Searched with List.Find in GetLocalizedOverrideName, so the first entry with a given nameKey
    /// wins.
    /// </summary>
    public List<OverrideNameTextID> overrideNameTextIDs;
    /// <summary>
    /// The first entry for an actor type wins; actors without an entry get the colour of the UI's
    /// first word bubble image.
    /// </summary>
    public List<OverrideWordBubbleColor> overrideWordBubbleColors;
    public List<LanguageInfo> availableLanguages;
    /// <summary>
    /// Each font in a group maps to the group's whole list, and the first pair in that list is the
    /// fallback for languages the list lacks.
    /// </summary>
    public List<LanguageFontGroup> languageFontGroups;
    private Canvas _canvas;
    public Canvas canvas { get { return _canvas; } }
    /// <summary>
    /// Maps child names under the anchor passed to RegisterFocusPoints to their transforms; every
    /// positioning, camera and toggle action looks names up here.
    /// </summary>
    protected Dictionary<string, Transform> focusPointDic = new Dictionary<string, Transform>();
    public List<DialogCutsceneAnimator> cutsceneAnimators = new List<DialogCutsceneAnimator>();
    List<DialogueDatabase> _loadedDatabases;
    /// <summary>
    /// Holds the matched trigger's alwaysRunSequence from conversation start until
    /// OnConversationEnd plays it and sets it back to null.
    /// </summary>
    string _conversationEndSequence;
    /// <summary>
    /// An ID is appended on every conversation start, so repeats can occur. It is cleared only on
    /// return to title, so level exits keep it, and it gates intro conversations.
    /// </summary>
    private List<int> _playedConversationIDs = new List<int>();
    /// <summary>
    /// Starts true on every load; SetDialoguesEnabled changes it and writes it to PlayerPrefs.
    /// </summary>
    private bool _dialoguesEnabled = true;
    public bool dialoguesEnabled { get { return _dialoguesEnabled; } }
    public float introConversationDelay = 0.5f;
    private List<ConversationTriggerPlus> _conversationTriggers = new List<ConversationTriggerPlus>();
    /// <summary>
    /// OnStart triggers in hierarchy order. Index 0 is the only one whose setup may start early and
    /// the only one CanPlayIntroConversation checks.
    /// </summary>
    private List<ConversationTriggerPlus> _introConversations = new List<ConversationTriggerPlus>();
    /// <summary>
    /// Non-null exactly while PlayIntroConversations runs; it is set when the coroutine starts and
    /// nulled at the coroutine's end.
    /// </summary>
    private Coroutine _introConvoCoroutine;
    private AegisDialogueUI _dialogUI;
    public AegisDialogueUI dialogUI { get { return _dialogUI; } }
    public DialogueSystemController DialogSystemController { get { return m_dialogSystemController; } }
    private Color _defaultWordBubbleColor;
    private List<TriggeredStartTD> _startTDTriggers;
    /// <summary>
    /// The options of the open response menu. They are kept until the next subtitle so
    /// OnConversationLine can tell that this subtitle follows a player choice.
    /// </summary>
    private Response[] _currResponses;
    private Dictionary<HeroTypes, string> _actorNameTextIDMap;
    /// <summary>
    /// Maps any font named in languageFontGroups to the list of per-language alternatives of its
    /// group.
    /// </summary>
    private Dictionary<Font, List<LanguageFontPair>> _fontToLanguageFontMap;
    public float minFastForwardTime = 0.5f;
    public float initialInputDelay = 0.5f;
    public event Action conversationStartedEvent;
    public event Action conversationEndedEvent;
    public event Action ResponseMenuOpenedEvent;
    public event Action ResponseSelectedEvent;

    [Serializable]
    public class ActorNameTextID
    {
        public HeroTypes actorType;
        [LocalizedTextID]
        public string textID;
    }

    [Serializable]
    public class OverrideNameTextID
    {
        public string nameKey;
        [LocalizedTextID]
        public string textID;
    }

    [Serializable]
    public class OverrideWordBubbleColor
    {
        public HeroTypes actorType;
        public Color color;
    }

    /// <summary>
    /// A saved preference goes through SetLanguage, which is a no-op when it already matches.
    /// Without a saved preference, the Dialogue System's current language is left as is and only
    /// logged.
    /// </summary>
    public void LoadPreferences(PlayerData playerData)
    {
        string language = string.Empty;

        if(!string.IsNullOrEmpty(playerData.prefLanguage))
        {
            language = playerData.prefLanguage;
            SetLanguage(language);
        } else
        {
			language = DialogueManager.DisplaySettings.localizationSettings.language;
            Debug.LogWarning("Language pref not set, using default " + language);
        }
    }

    /// <summary>
    /// Clears only the stored preference through DataManager; the language currently shown is
    /// unchanged.
    /// </summary>
    public static void ClearPreferences()
    {
        DataManager.Instance.SetLanguage(null);
    }

    void Awake()
    {
        if (S == null)
        {
            S = this;
        }
        else
        {
            return;
        }
        gameManager = GameManager.S;
        // The canvas is parented with worldPositionStays false, so it keeps the prefab's local
        // layout under this object.
        GameObject go = Instantiate(canvasPrefab);
        go.name = canvasPrefab.name;
        go.transform.SetParent(this.transform, false);
        _canvas = go.GetComponent<Canvas>();

        // The first IDialogueUI found under the canvas must be an AegisDialogueUI, or the cast
        // throws.
        _dialogUI = (AegisDialogueUI)go.GetComponentInChildren<IDialogueUI>();
        // Read before any override is applied, so the prefab's first word bubble colour becomes
        // the fallback in GetWordBubbleColor. The prefab must have at least one bubble image.
        _defaultWordBubbleColor = _dialogUI.wordBubbleImages[0].color;
        _startTDTriggers = new List<TriggeredStartTD>();

        m_dialogSystemController = base.gameObject.GetComponent<DialogueSystemController>();
        m_dialogSystemController.DialogueUI = (IDialogueUI)_dialogUI;

        _loadedDatabases = new List<DialogueDatabase>();
		// Records the initial database so TryAddDatabase never adds it to the master database a
		// second time.
		_loadedDatabases.Add(m_dialogSystemController.initialDatabase);

        _actorNameTextIDMap = new Dictionary<HeroTypes, string>();
        foreach (ActorNameTextID entry in actorNameTextIDs)
        {
            _actorNameTextIDMap.Add(entry.actorType, entry.textID);
        }

        _fontToLanguageFontMap = new Dictionary<Font, List<LanguageFontPair>>();
        foreach (LanguageFontGroup languageFontGroup in languageFontGroups)
        {
            foreach (LanguageFontPair languageFont in languageFontGroup.languageFonts)
            {
                // A font listed in two groups keeps only its first group's list. With group A {F,
                // G} and group B {F, H}, F maps to A's list and a warning is logged for B.
                if (_fontToLanguageFontMap.ContainsKey(languageFont.font))
                {
                    Debug.LogWarning("Font " + languageFont.font + " is already mapped to a language");
                    continue;
                }
                _fontToLanguageFontMap.Add(languageFont.font, languageFontGroup.languageFonts);
            }
        }
    }

    void Start()
    {
        // Read here, not in Awake: the HeroManager may wake after this object.
        heroManager = HeroManager.S;
        // Both handlers are removed in OnDestroy.
        gameManager.exitLevelEvent += OnExitLevel;
        gameManager.ReturnToTitleEvent += OnReturnToTitle;
    }

    void OnDestroy()
    {
        // gameManager is set only when this instance became S in Awake.
        if (gameManager != null)
        {
            gameManager.exitLevelEvent -= OnExitLevel;
            gameManager.ReturnToTitleEvent -= OnReturnToTitle;
        }
    }

    /// <summary>
    /// Drops per-level state: pending start-TD triggers, pre-conversation setups and the UI's
    /// actor-name overrides. Played conversation IDs are kept.
    /// </summary>
    private void OnExitLevel(string nextLevel)
    {
        _startTDTriggers.Clear();
        _preConversationSetups.Clear();
        _dialogUI.ClearActorNameOverrides();
    }

    private void OnReturnToTitle()
    {
        // This is the only place played IDs are forgotten, so intros already seen are skipped
        // again in later levels until the player returns to title.
        _playedConversationIDs.Clear();
    }

    public bool IsConversationActive()
    {
        return m_dialogSystemController.IsConversationActive;
    }

    public int GetLastConversationID()
    {
        return m_dialogSystemController.LastConversationID;
    }

    public bool HasConversationBeenPlayed(int conversationID)
    {
        return _playedConversationIDs.Contains(conversationID);
    }

    #region DialogueSystem
    /// <summary>
    /// Inactive children are included, and the anchor itself is excluded. Children sharing a name
    /// overwrite each other, so the last one in GetComponentsInChildren order is kept.
    /// </summary>
    public void RegisterFocusPoints(Transform focusPointAnchor)
    {
        focusPointDic.Clear();
        Transform[] children = focusPointAnchor.GetComponentsInChildren<Transform>(true);
        foreach (Transform child in children)
        {
            if (child != focusPointAnchor)
            {
                focusPointDic[child.name] = child;
            }
        }
    }

    public void RegisterPreConversationSetup(PreConversationSetup setup)
    {
        // Every setup is stored; the first intro conversation's setup starts at once and is waited
        // on in EnableConversationTriggers, any other runs later from TryStartConversation.
        int index = _introConversations.FindIndex(ctp => ctp.conversationID == setup.conversationID);
        if (index == 0 && _dialoguesEnabled && !HasConversationBeenPlayed(setup.conversationID))
        {
            StartCoroutine(setup.PreConversationSequence());
        }
        _preConversationSetups.Add(setup);
    }

    /// <summary>
    /// Matches the trigger by conversation title, taking the first match. Only enter and exit
    /// triggers pass their own transform as the cutscene focus, so OnStart intros start a cutscene
    /// with a null focus.
    /// </summary>
    public void OnConversationStart(Transform actor)
    {
        string conversationName = m_dialogSystemController.LastConversationStarted;
        int conversationID = m_dialogSystemController.LastConversationID;
		GUIDebugMenuManager.LogColor("cyan", "OnConversationStart " + conversationName + ", conversationID " + conversationID);
        Transform focusTarget = null;
        ConversationTriggerPlus trigger = _conversationTriggers.Find(t => t.conversation == conversationName);
        if (trigger != null)
        {
            _conversationEndSequence = trigger.alwaysRunSequence;
            if (trigger.trigger == DialogueTriggerEvent.OnTriggerEnter || trigger.trigger == DialogueTriggerEvent.OnTriggerExit)
            {
                focusTarget = trigger.transform;
            }
        }

        // The cutscene is skipped while a menu is open; OnConversationEnd applies the same check
        // before finishing it.
        if (!MenuManager.S.isMenuOpen)
        {
            gameManager.StartCutScene(focusTarget);
        }
        _playedConversationIDs.Add(conversationID);

        if (conversationStartedEvent != null)
            conversationStartedEvent();
    }

    /// <summary>
    /// A non-null _currResponses means a menu was just shown, so this subtitle is the result of a
    /// choice. id is the index of the response whose destination is this entry, or -1 if none
    /// matches.
    /// </summary>
    public void OnConversationLine(Subtitle subtitle)
    {
        if (_currResponses != null)
        {
            int id = Array.FindIndex(_currResponses, r => r.destinationEntry == subtitle.dialogueEntry);
            // Cleared at once so the confirm sound and ResponseSelectedEvent fire once per choice
            // and not on the lines that follow.
            _currResponses = null;
            Debug.Log("Chose response " + id);
            MusicManager musicManager = MusicManager.S;
            musicManager.PlayShot(musicManager.sfx_confirm);

            if (ResponseSelectedEvent != null)
                ResponseSelectedEvent();
        }
    }

    public void OnConversationEnd(Transform actor)
    {
        if (!MenuManager.S.isMenuOpen)
        {
            gameManager.FinishCutScene();
        }
        // Plays the sequence captured at start; TryPlaySequence ignores null or empty strings, so
        // a conversation without a matched trigger plays nothing here.
        TryPlaySequence(_conversationEndSequence);
        _conversationEndSequence = null;
        _currResponses = null;

        if (conversationEndedEvent != null)
            conversationEndedEvent();
    }

    void OnConversationResponseMenu(Response[] responses)
    {
        _currResponses = responses;

        if (ResponseMenuOpenedEvent != null)
            ResponseMenuOpenedEvent();
    }
    #endregion DialogueSystem

    #region Character Actions

    /// <summary>
    /// The cases are tried in order. A KoboCompanion is placed directly after the end game and
    /// otherwise put into TD mode; a Hero is stopped and repositioned. Any other existing character
    /// is just moved. A missing one whose type name is not in HeroTypes is fetched with GetNPC, and
    /// one whose type name is in HeroTypes is spawned as a hero.
    /// </summary>
    public void HeroSpawn(string heroTypeString, string focusPointName, string characterName, string direction = null)
    {
        if (!focusPointDic.ContainsKey(focusPointName))
        {
            Debug.LogWarning("Could not find focus point named " + focusPointName);
            return;
        }
        Transform focusPoint = focusPointDic[focusPointName];
        // An empty character name falls back to the type string, so HeroSpawn(t, p) looks up and
        // spawns a character named t.
        if (string.IsNullOrEmpty(characterName))
        {
            characterName = heroTypeString;
        }
        CutsceneCharacter character = GetCutsceneCharacter(characterName);
        KoboCompanion kobo = character as KoboCompanion;
        if (kobo != null)
        {
            if (GameManager.S.GetEndGameResult() != EndGameType.None)
                kobo.transform.position = focusPoint.position;
            else
                kobo.SetTdMode(focusPoint);
            // Returns before the facing step, so direction is ignored for the Kobo companion.
            return;
        } else
        {
            Hero hero = character as Hero;
            if (hero == null)
            {
                MonoBehaviour mb = character as MonoBehaviour;
                if (mb != null)
                {
                    mb.transform.position = focusPoint.position;
                }
                else
                {
                    Type heroTypeEnum = typeof(HeroTypes);
                    // Enum.IsDefined with a string is case-sensitive, so a name differing only in
                    // case is treated as an NPC type.
                    if (!Enum.IsDefined(heroTypeEnum, heroTypeString))
                    {
                        character = heroManager.GetNPC(heroTypeString, characterName);
                        mb = character as MonoBehaviour;
                        if (mb != null)
                        {
                            mb.transform.position = focusPoint.position;
                        }
                        else
                        {
                            Debug.LogError("No hero or NPC prefab exists with type: " + heroTypeString);
                            return;
                        }
                    }
                    // Still null only when heroTypeString names a HeroTypes member, because the
                    // NPC path either sets character or returns.
                    if (character == null)
                    {
                        HeroTypes hType = (HeroTypes)(Enum.Parse(heroTypeEnum, heroTypeString));
                        character = heroManager.SpawnHero(hType, focusPoint.position, characterName, true);
                    }
                }
            }
            else
            {
                hero.StopFollowing();
                hero.StopMovement();
                hero.SetPosition(focusPoint.position);
            }
        }
        // direction must match a Directions member name exactly, or Enum.Parse throws.
        if (character != null && direction != null)
        {
            Directions d = (Directions)Enum.Parse(typeof(Directions), direction);
            character.FaceDirection(d);
        }
    }

    /// <summary>
    /// The NPC must already exist; nothing is spawned, and either lookup failing only logs a
    /// warning.
    /// </summary>
    public void SetNpcPosition(string npcName, string focusPointName)
    {
        CutsceneCharacter character = HeroManager.S.TryGetNPC(npcName);
        MonoBehaviour mb = character as MonoBehaviour;
        if (mb == null)
        {
            Debug.LogWarning("Could not find NPC named " + npcName);
            return;
        }
        if (!focusPointDic.ContainsKey(focusPointName))
        {
            Debug.LogWarning("Could not find focus point named " + focusPointName);
            return;
        }
        mb.transform.position = focusPointDic[focusPointName].position;
    }

    #endregion Character Actions

    #region Hero

    /// <summary>
    /// The target is looked up as a cutscene character first and then as a scene object by name. An
    /// existing trigger child named after the prefab is reused, so a second call rebinds it to the
    /// new conversation. An unknown title stores -1.
    /// </summary>
    public void AddStartTDTrigger(string targetName, string conversationName)
    {
        GameObject go = null;
        CutsceneCharacter target = GetCutsceneCharacter(targetName);
        if (target != null)
        {
            // Cutscene characters are assumed to be MonoBehaviours here.
            go = ((MonoBehaviour)target).gameObject;
        } else
        {
            go = GameObject.Find(targetName);
        }
        if (go == null)
        {
            Debug.LogError("Cannot add startTDTrigger because '" + targetName + "' could not be found");
            return;
        }
        string startTargetName = startTDPrefab.name;
        Transform targetStartTrigger = go.transform.Find(startTargetName);
        if (targetStartTrigger == null)
        {
            GameObject newTarget = Instantiate(startTDPrefab);
            newTarget.name = startTargetName;
            targetStartTrigger = newTarget.transform;
            targetStartTrigger.SetParent(go.transform, false);
            Debug.Log("Add new startTD trigger to " + go.name);
        }
        TriggeredStartTD startTD = targetStartTrigger.GetComponent<TriggeredStartTD>();
        startTD.conversationID = TryGetConversationID(conversationName);
        Debug.Log("Set startTD trigger for " + go.name + " to conversation '" + conversationName + "' (id:" + startTD.conversationID + ")");
        // Subscribes only when the list is empty, giving one OnTDStarted subscription per batch of
        // triggers, however many are added.
        if (_startTDTriggers.Count == 0)
        {
            EnemyLevelManager.S.enemyLevel.TowerDefenseStartedEvent += OnTDStarted;
        }
        _startTDTriggers.Add(startTD);
    }

    protected void OnTDStarted()
    {
        // Unsubscribes before disabling, and DisableStartTDTriggers empties the list, so the next
        // AddStartTDTrigger subscribes again.
        EnemyLevelManager.S.enemyLevel.TowerDefenseStartedEvent -= OnTDStarted;
        DisableStartTDTriggers();
    }

    public void DisableStartTDTriggers()
    {
        // The count is taken before Clear so the log reports how many were deactivated; the
        // objects are deactivated, not destroyed.
        int count = _startTDTriggers.Count;
        foreach (var startTD in _startTDTriggers)
        {
            startTD.gameObject.SetActive(false);
        }
        _startTDTriggers.Clear();
        Debug.Log("Disabled " + count + " startTD triggers");
    }

    public void HeroInput(string a_strHero, MessageTypes inputName)
    {
        Hero hero = heroManager.GetHero(a_strHero);
        // Status goes from IN_DIALOG to MOVING before the message is translated. Afterwards it is
        // set back to IN_DIALOG for non-NPC heroes only; NPC heroes keep whatever status the
        // message left.
        if (hero.heroStatus == PlayerStatus.IN_DIALOG)
        {
            hero.heroStatus = PlayerStatus.MOVING;
        }
        message = new GameMessage();
        message.mType = inputName;
        hero.TranslateMessage(message, true);
        if (!hero.IsNPC())
        {
            hero.heroStatus = PlayerStatus.IN_DIALOG;
        }
    }

    public void HeroFunction(string a_strHero, string functionName, Directions faceDirection)
    {
        Hero hero = heroManager.GetHero(a_strHero);
        hero.FaceDirection(faceDirection);
        // Unity's Invoke calls the named parameterless method on the hero component after this
        // call returns, not inside it.
        hero.Invoke(functionName, 0f);
    }

    /// <summary>
    /// Returns false when the destination or the character is unknown. A Hero leaves the DNA door
    /// state and stops conversation animations before pathing. Any other character is treated as an
    /// NPC, and the callback is handed on in both cases.
    /// </summary>
    public bool HeroMove(string heroName, string destinationName, Action onReachDestinationCallback)
    {
        if (!focusPointDic.ContainsKey(destinationName))
        {
            Debug.LogError("HeroMove: unknown destinationName '" + destinationName + "'");
            return false;
        }
        Transform destination = focusPointDic[destinationName];
        CutsceneCharacter character = GetCutsceneCharacter(heroName);
        if (character == null)
        {
            Debug.LogWarning("Could not find hero or NPC named " + heroName);
            return false;
        }
        Hero hero = character as Hero;
        if (hero != null)
        {
            hero.SetIsInsideDnaDoor(false);
            hero.StopConvoAnimations();
            hero.SetDestination(destination, 0f, onReachDestinationCallback);
        } else {
            NPC npc = character as NPC;
            npc.WalkTo(destination, onReachDestinationCallback);
        }
        return true;
    }

    public void HeroTeleport(string characterName, string destinationName)
    {
        CutsceneCharacter character = GetCutsceneCharacter(characterName);
        // destinationName must be registered; the indexer throws KeyNotFoundException otherwise.
        Transform destination = focusPointDic[destinationName];
        Hero hero = character as Hero;
        if (hero != null)
        {
            hero.SetPosition(destination.position);
            return;
        }
        MonoBehaviour mb = character as MonoBehaviour;
        if (mb != null)
        {
            // Non-hero characters are unparented before moving, so the new position is not tied to
            // their former parent.
            mb.transform.SetParent(null);
            mb.transform.position = destination.position;
        }
    }

    public void HeroTurn(string characterName, Directions direction)
    {
        CutsceneCharacter character = GetCutsceneCharacter(characterName);
        character.FaceDirection(direction);
    }

    /// <summary>
    /// Each character turns toward the other's transform; if either name is not found, neither
    /// turns.
    /// </summary>
    public void HeroFace(string hero1, string hero2)
    {
        CutsceneCharacter character1 = GetCutsceneCharacter(hero1);
        CutsceneCharacter character2 = GetCutsceneCharacter(hero2);
        if (character1 != null && character2 != null)
        {
            character1.FaceTarget(((MonoBehaviour)character2).transform);
            character2.FaceTarget(((MonoBehaviour)character1).transform);
        }
    }

    public void SetDummyRepairTarget(string heroName, bool hasTarget)
    {
        CutsceneCharacter character = GetCutsceneCharacter(heroName);
        HeroBart bart = character as HeroBart;
        if (bart != null)
        {
            bart.SetDummyRepairTarget(hasTarget);
        }
    }

    /// <summary>
    /// NONE returns null at once. Otherwise heroes are searched before NPCs.
    /// </summary>
    public CutsceneCharacter GetCutsceneCharacter(HeroTypes heroType)
    {
        if (heroType == HeroTypes.NONE)
        {
            return null;
        }
        Hero hero = heroManager.GetHero(heroType);
        if (hero != null)
        {
            return hero;
        }
        return heroManager.TryGetNPC(heroType);
    }

    public CutsceneCharacter GetCutsceneCharacter(string characterName)
    {
        // A hero wins when a name matches both a hero and an NPC.
        Hero hero = heroManager.GetHero(characterName);
        if (hero != null)
        {
            return hero;
        }
        return heroManager.TryGetNPC(characterName);
    }

    public void HeroEmote(string a_strHero, EmoteObject.EmoteType a_emoteType)
    {
        Hero hero = heroManager.GetHero(a_strHero);
        // A fresh emote instance is created on each call and attached to the hero before its
        // animation starts.
        GameObject go = Instantiate(EmotePrefab);
        hero.AttachEmote(go);
        go.GetComponent<EmoteObject>().PlayAnim(a_emoteType);
    }
    #endregion Hero

    #region Camera
    public void CameraFocus(string focusPoint, float focusTime, bool snap, Action callback)
    {
        if (!focusPointDic.ContainsKey(focusPoint))
        {
            Debug.LogError("FocusPoint " + focusPoint + " not found");
            return;
        }
        CameraManager cm = CameraManager.S;
        // Any focus still in progress is cancelled first, so the new focus does not compete with
        // it.
        if (cm.cameraStatus != CameraStatuses.NORMAL)
        {
            cm.CancelCameraFocus();
        }
        Transform focusPointTransform = focusPointDic[focusPoint];
        // Snapping moves the active camera onto the point before the focus starts, so the focus
        // begins already at the target.
        if (snap)
        {
            CameraMain activeCam = CameraManager.S.GetActiveCamera();
            activeCam.SetPoi(focusPointTransform.gameObject);
            activeCam.SnapToPoiPos();
        }
		cm.CameraFocus(new CameraFocusData { focusPoint = focusPointTransform, focusTime = focusTime, focusPointCallback = callback }, false);
    }
    #endregion Camera

    #region Animation
    public void PlayCutscene(int a_iCutsceneIndex)
    {
        // The index must be within cutsceneAnimators. The end callback is registered before
        // playback starts, and the continue button is redirected to PlayAnim until OnCutsceneEnd
        // restores it.
        DialogCutsceneAnimator anim = cutsceneAnimators[a_iCutsceneIndex];
        anim.gameObject.SetActive(true);
        anim.RegisterCallback(OnCutsceneEnd);
        anim.PlayAnim();

        _dialogUI.OverrideContinueFunction(anim.PlayAnim);
    }

    public void OnCutsceneEnd()
    {
        _dialogUI.ResetContinueOverride();
    }
    #endregion Animation

    #region Game Object
    public void SetGameObjectActive(string goName, bool isActive)
    {
        // Focus points are checked first because GameObject.Find only returns active objects, so
        // an inactive focus point can be reactivated only through the dictionary.
        if (focusPointDic.ContainsKey(goName))
        {
            focusPointDic[goName].gameObject.SetActive(isActive);
            Debug.Log("Set focus point " + goName + " active: " + isActive);
            return;
        }
        var go = GameObject.Find(goName);
        if (go == null)
        {
            Debug.LogWarning("Can't find gameObject named " + goName);
            return;
        }
        go.SetActive(isActive);
        Debug.Log("Set " + goName + " active: " + isActive);
    }

    /// <summary>
    /// GetComponent with a string looks a component up by type name. ParticleSystem, Renderer and
    /// Rigidbody2D are handled before the Behaviour cast because they are not Behaviours: emission,
    /// renderer visibility and physics simulation are toggled instead.
    /// </summary>
    public void SetComponentEnabled(string goName, string componentName, bool enabled)
    {
        GameObject go = GameObject.Find(goName);
        if (go == null)
        {
            Debug.LogWarning("Can't find gameObject named " + goName);
            return;
        }
        Component component = go.GetComponent(componentName);
        ParticleSystem ps = component as ParticleSystem;
        if (ps != null)
        {
            // The emission module is a struct, but in Unity setting enabled on the copy still
            // changes the particle system.
            ParticleSystem.EmissionModule emission = ps.emission;
            emission.enabled = enabled;
            Debug.Log("Set " + ps + " emission enabled: " + enabled);
            return;
        }
        Renderer r = component as Renderer;
        if (r != null)
        {
            r.enabled = enabled;
            Debug.Log("Set " + goName + " " + componentName + " enabled: " + enabled);
            return;
        }
        Rigidbody2D rb = component as Rigidbody2D;
        if (rb != null)
        {
            rb.simulated = enabled;
            Debug.Log("Set " + goName + " " + componentName + " enabled: " + enabled);
            return;
        }
        Behaviour b = component as Behaviour;
        if (b == null)
        {
            Debug.LogWarning(goName + " doesn't have " + componentName + " or it can't be enabled/disabled");
            return;
        }
        b.enabled = enabled;
        Debug.Log("Set " + goName + " " + componentName + " enabled: " + enabled);
    }

    #endregion Game Object

    #region Conversation

	public void TryAddDatabase(DialogueDatabase dd)
    {
        // The local list stops the same database from being added to the master database twice.
        if (!_loadedDatabases.Contains(dd))
        {
            _loadedDatabases.Add(dd);
            DialogueManager.AddDatabase(dd);
        }
    }

    public bool IsConversationLoaded(int conversationID)
    {
		// MasterDatabase merges every database added so far, so the ID is found only once its
		// database is loaded.
		Conversation conversation = DialogueManager.MasterDatabase.GetConversation(conversationID);
        return (conversation != null);
    }

    public string TryGetConversationTitle(int conversationID)
    {
		Conversation conversation = DialogueManager.MasterDatabase.GetConversation(conversationID);
        if (conversation == null)
        {
            Debug.LogWarning("Could not find conversationID " + conversationID + " in currently loaded databases");
            return null;
        }
        return conversation.Title;
    }

    public int TryGetConversationID(string conversationTitle)
    {
		Conversation conversation = DialogueManager.MasterDatabase.GetConversation(conversationTitle);
        if (conversation == null)
        {
            Debug.LogWarning("Could not find conversationTitle '" + conversationTitle + "' in currently loaded databases");
            // -1 is the not-found value; AddStartTDTrigger stores it as-is.
            return -1;
        }
        return conversation.id;
    }

    public void TryStartConversation(int conversationID)
    {
        // Unknown IDs are logged by TryGetConversationTitle and dropped here.
        string conversationTitle = TryGetConversationTitle(conversationID);
        if (conversationTitle == null)
        {
            return;
        }
        TryStartConversation(conversationID, conversationTitle);
    }

    public void TryStartConversation(int conversationID, string title)
    {
        // With a setup registered for this ID, the conversation starts only after the setup's
        // sequence completes. The setup stays registered, so each later start of the same ID runs
        // it again.
        PreConversationSetup setup = _preConversationSetups.Find(s => s.conversationID == conversationID);
        if (setup != null)
        {
            StartCoroutine(SetupAndStartConversation(setup, title));
            return;
        }
        DialogSystemController.StartConversation(title);
    }

    #endregion Conversation

	#region Intro Conversations
	/// <summary>
	/// Filled by RegisterPreConversationSetup and cleared on level exit. The first intro's setup is
	/// removed by EnableConversationTriggers once it is ready.
	/// </summary>
	List<PreConversationSetup> _preConversationSetups = new List<PreConversationSetup>();

    IEnumerator PlayIntroConversations()
    {
        // The count is captured once, and each intro either plays or has only its
        // alwaysRunSequence played immediately. A played intro gets its end sequence through
        // OnConversationEnd.
        int count = _introConversations.Count;
        for (int i = 0; i < count; i++)
        {
            var trigger = _introConversations[i];
			// Unity's null check is also true for destroyed trigger objects.
			if (trigger == null)
			{
				continue;
			}
            bool playConversation = (_dialoguesEnabled && !HasConversationBeenPlayed(trigger.conversationID));
            if (playConversation)
            {
                TryStartConversation(trigger.conversationID, trigger.conversation);
                // Waits for the conversation to become active first, because a setup coroutine can
                // delay the start; without this, the next loop would exit at once.
                while (!IsConversationActive())
                {
                    yield return null;
                }
                while (IsConversationActive())
                {
                    yield return null;
                }
            }
            else
            {
                TryPlaySequence(trigger.alwaysRunSequence);
            }
        }
        // Clearing the list makes CanPlayIntroConversation false afterwards, so intros do not
        // replay.
        _introConversations.Clear();
        _introConvoCoroutine = null;
    }

    public bool IsPlayingIntroConversations()
    {
        return (_introConvoCoroutine != null);
    }

    IEnumerator SetupAndStartConversation(PreConversationSetup setup, string title)
    {
        // Yielding the nested enumerator makes this coroutine wait for the whole setup sequence.
        yield return setup.PreConversationSequence();
        DialogSystemController.StartConversation(title);
    }
    #endregion

    #region Conversation Triggers
    /// <summary>
    /// GetComponentsInChildren without includeInactive finds only active triggers. Every found
    /// trigger is deactivated until EnableConversationTriggers, so none can fire earlier.
    /// </summary>
    public void RegisterConversationTriggers(Transform anchor)
    {
        _conversationTriggers.Clear();
        _introConversations.Clear();
        ConversationTriggerPlus[] triggers = anchor.GetComponentsInChildren<ConversationTriggerPlus>();
        foreach (var ct in triggers)
        {
            bool isIntroConvo = (ct.trigger == DialogueTriggerEvent.OnStart);
            if (isIntroConvo)
            {
                _introConversations.Add(ct);
                // Only the first intro's setup is started here, and only if it is already
                // registered, enabled and not yet played.
                bool firstIntroConvo = (_introConversations.Count == 1);
                bool playConversation = (_dialoguesEnabled && firstIntroConvo && !HasConversationBeenPlayed(ct.conversationID));
                if (playConversation)
                {
                    var setup = _preConversationSetups.Find(s => s.conversationID == ct.conversationID);
                    if (setup != null)
                    {
                        StartCoroutine(setup.PreConversationSequence());
                    }
                }
            }
            _conversationTriggers.Add(ct);
            ct.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Must be run as a coroutine. Triggers are reactivated first; intros follow only when
    /// CanPlayIntroConversation allows, after introConversationDelay seconds when that is positive.
    /// </summary>
    public IEnumerator EnableConversationTriggers()
    {
        _conversationTriggers.ForEach(t => t.gameObject.SetActive(true));
        if (CanPlayIntroConversation())
        {
            if (introConversationDelay > 0)
            {
                yield return new WaitForSeconds(introConversationDelay);
            }
            // Waits for the first intro conversation's setup, if any, so the coroutine does not
            // begin while that setup's pre-conversation sequence is still running. Having run, it
            // is dropped, so TryStartConversation does not run it a second time.
            PreConversationSetup nextSetup = _preConversationSetups.Find(s => s.conversationID == _introConversations[0].conversationID);
            if (nextSetup != null)
            {
                while (!nextSetup.isReady) yield return null;
                _preConversationSetups.Remove(nextSetup);
            }
			_introConvoCoroutine = StartCoroutine(PlayIntroConversations());
        }
    }

    /// <summary>
    /// Decides for the whole list from its first entry. When that one was already played,
    /// PlayIntroConversations is not started, so later intros and their alwaysRunSequences do not
    /// run.
    /// </summary>
    public bool CanPlayIntroConversation()
    {
        return (_dialoguesEnabled && _introConversations.Count > 0 && !HasConversationBeenPlayed(_introConversations[0].conversationID));
    }
    #endregion Conversation Triggers

    #region Variables

    public void TryPlaySequence(string sequence)
    {
        if (!string.IsNullOrEmpty(sequence))
        {
            // Null or empty sequences are skipped silently.
            Debug.Log(name + ": Playing sequence: " + sequence);
			DialogueManager.PlaySequence(sequence);
        }
    }
    #endregion Variables

    #region Settings

    public void SetDialoguesEnabled(bool dialoguesEnabled)
    {
        // Returns early on an unchanged value, so PlayerPrefs is written only on a real change.
        if (_dialoguesEnabled == dialoguesEnabled) { return; }
        _dialoguesEnabled = dialoguesEnabled;

        int enabled = (dialoguesEnabled) ? 1 : 0;
        PlayerPrefs.SetInt(kDialoguesEnabled, enabled);

        // Disabling mid-conversation stops the running conversation instead of letting it finish.
        if (!dialoguesEnabled && m_dialogSystemController.IsConversationActive)
        {
            Debug.LogWarning("Dialogues currently disabled; skipping " + m_dialogSystemController.LastConversationStarted);
            m_dialogSystemController.StopConversation();
        }
    }

    public void SetFastForwardEnabled(bool enabled)
    {
        _dialogUI.SetContinueEnabled(enabled);
    }

    public void SetLanguage(string language)
    {
		// A no-op when the language is unchanged, so nothing is persisted and nothing is
		// refreshed.
		if (DialogueManager.DisplaySettings.localizationSettings.language == language)
		{
			return;
		}
		Debug.Log("<color=green>Changed language to " + language + "</color>");
		DialogueManager.SetLanguage(language);
		DataManager.Instance.SetLanguage(language);
		// FindObjectsOfType returns only active objects, so inactive localized texts are not
		// refreshed here.
		foreach (LocalizeUIText localizeText in FindObjectsOfType<LocalizeUIText>())
		{
			localizeText.LocalizeText();
		}
		foreach (LocalizeUITextMulti localizeTextMulti in FindObjectsOfType<LocalizeUITextMulti>())
		{
			localizeTextMulti.LocalizeText();
		}
    }

    /// <summary>
    /// Applies the region language only when player data exists and has no saved preference;
    /// returns true if applied. SetLanguage saves the choice, so after the first success later
    /// calls return false.
    /// </summary>
    public bool TrySetLanguageForRegion(string language)
    {
        PlayerData pd = DataManager.Instance.playerData;
        if (pd != null && string.IsNullOrEmpty(pd.prefLanguage))
        {
            SetLanguage(language);
            return true;
        }
        return false;
    }

    public string GetLanguage()
    {
        return (DialogueManager.DisplaySettings.localizationSettings.language);
    }

    public Rewired.UI.ControlMapper.LanguageData GetRewiredLanguageData()
    {
        string currLanguage = GetLanguage();
        // The entry is matched on its languageCode against the current Dialogue System language.
        var info = availableLanguages.Find(i => (i.languageCode == currLanguage));
        return info.rewiredLanguageData;
    }

    public string GetLocalizedJoystickName(Rewired.Joystick joystick)
    {
        string controllerTextID = InputManager.S.GetControllerTextID(joystick);
        // The joystick's own name is used only when the controller has no text ID; a text ID
        // missing from the table yields null.
        if (controllerTextID != null)
        {
            return GetLocalizedText(controllerTextID);
        }
        return joystick.name;
    }

    public string GetActionDisplayName(InputActionID inputActionID)
    {
        int index = Array.FindIndex(InputManager.S.actionLocalizedTexts, t => t.actionID == inputActionID);
        if (index > -1)
        {
            var actionLocalizedText = InputManager.S.actionLocalizedTexts[index];
            return GetLocalizedText(actionLocalizedText.textID);
        }
        // Null means the action has no localized text entry; GetAxisActionDisplayName then also
        // returns null.
        return null;
    }

    public string GetAxisActionDisplayName(InputActionID inputActionID, bool isPositive)
    {
        string displayName = GetActionDisplayName(inputActionID);
        if (displayName != null)
        {
            InputManager inputManager = InputManager.S;
            // Only the four axis actions get a suffix. With action text A and right text R,
            // Horizontal with isPositive true yields "A R", while false uses the left text.
            switch (inputActionID)
            {
                case InputActionID.Horizontal:
                case InputActionID.UIHorizontal:
                    displayName = displayName + " " + GetLocalizedText((isPositive) ? inputManager.axisRightTextID : inputManager.axisLeftTextID);
                    break;
                case InputActionID.Vertical:
                case InputActionID.UIVertical:
                    displayName = displayName + " " + GetLocalizedText((isPositive) ? inputManager.axisUpTextID : inputManager.axisDownTextID);
                    break;
            }
        }
        return displayName;
    }

    public string GetElementDisplayName(Rewired.Joystick joystick, Rewired.ActionElementMap aem)
    {
        if (joystick != null)
        {
            // The raw element name is returned when there is no joystick or no text ID for the
            // element.
            string textID = InputManager.S.GetControllerElementTextID(joystick, aem.elementIdentifierId);
            if (textID != null)
            {
                return GetLocalizedText(textID);
            }
        }
        return aem.elementIdentifierName;
    }

    public string GetPlayerDisplayName(int playerID)
    {
        // 0 maps to player one; any other ID, negative ones included, maps to player two.
        return GetLocalizedText((playerID == 0) ? InputManager.S.player1TextID : InputManager.S.player2TextID);
    }

    /// <summary>
    /// Returns null when the localized text table is missing or lacks the field, so callers must
    /// handle null.
    /// </summary>
    public string GetLocalizedText(string fieldName)
    {
        LocalizedTextTable ltt = DialogueManager.DisplaySettings.localizationSettings.localizedText;
        if (ltt != null && ltt.ContainsField(fieldName))
        {
            return ltt[fieldName];
        }
        return null;
    }

    public string GetLocalizedActorName(HeroTypes actorID)
    {
        if (_actorNameTextIDMap.ContainsKey(actorID))
        {
            // Null for actor types without a configured text ID.
            return GetLocalizedText(_actorNameTextIDMap[actorID]);
        }
        return null;
    }

    public string GetLocalizedOverrideName(string nameKey)
    {
        var entry = overrideNameTextIDs.Find(v => v.nameKey == nameKey);
        if (entry != null)
        {
            return GetLocalizedText(entry.textID);
        }
        return null;
    }

    /// <summary>
    /// A mapped font is swapped for its group's font in the current language, or the group's first
    /// font when that language has none. Unmapped fonts are returned unchanged. For a group [F(en),
    /// G(ja)] with the language ja, F becomes G; with fr, it becomes F.
    /// </summary>
    public Font GetFontForText(Font currentFont)
    {
        if (_fontToLanguageFontMap.ContainsKey(currentFont))
        {
            string currLanguage = GetLanguage();
            var languageFonts = _fontToLanguageFontMap[currentFont];
            var entry = languageFonts.Find(f => f.languageCode == currLanguage);
            if (entry != null)
            {
                return entry.font;
            }
            else
            {
                // Revert to default language font.
                return languageFonts[0].font;
            }
        }
        return currentFont;
    }

    public Color GetWordBubbleColor(HeroTypes actorType)
    {
        int id = overrideWordBubbleColors.FindIndex(x => x.actorType == actorType);
        return (id > -1) ? overrideWordBubbleColors[id].color : _defaultWordBubbleColor;
    }

    /// <summary>
    /// Ignored while replaying a beaten level. Otherwise the RP goes into the resource pool and the
    /// running dialogRP total, and the metrics receive that total: with dialogRP 10 and rpAmount 5,
    /// 15 is reported. The sound, the temporary save and the alert follow.
    /// </summary>
    public void AddRP(int rpAmount)
    {
        DataManager dataManager = DataManager.Instance;
        if (dataManager.currentGameData.IsReplayingCurrentLevel())
        {
            Debug.LogWarning("Ignoring AddRP(" + rpAmount + ") because player has already beaten this level");
            return;
        }
        dialogUI.bottomBarDisplayOptions.enabled = false;
        gameManager.AddResourceAmount(ResourceTypes.RP, rpAmount);
        dataManager.currentGameData.dialogRP += rpAmount;
        Singleton<MetricsManager>.Instance.OnRpEarnedFromDialog(dataManager.currentGameData.dialogRP);
        MusicManager musicManager = MusicManager.S;
        musicManager.PlayShot(musicManager.sfx_earnDialogRP);

        dataManager.SetTmpData();

        // The gained-RP text must resolve, and its format placeholder 0 receives the amount;
        // string.Format throws on a null format.
        string origText = GetLocalizedText(gainedRPTextID);
        string alertText = string.Format(origText, rpAmount);
		DialogueManager.ShowAlert(alertText);
    }
    #endregion Settings
}
