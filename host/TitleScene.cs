// The title scene, written out as its scene file would hold it: the objects that start the game
// (the managers), the title screen, and the prefabs the managers carry into every level (the
// menus MenuManager opens, the HUD, the heroes, the pools' parts). Every object is built inactive
// with its fields filled, then woken, as a scene load does. Blank Images stand in for art; Texts
// hold the labels.
using System;
using System.Collections.Generic;
using System.Reflection;
using PixelCrushers.DialogueSystem;
using Rewired.UI.ControlMapper;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Builds the title scene and every prefab its managers use, all as static helpers that return the
/// object or component they made so the caller can wire it into fields. Nothing here activates a
/// root; SetUp collects the roots and wakes them together. Root, Child, Label, Add and
/// DescriptionPanel are public and are also used outside SetUp.
/// </summary>
public static class TitleScene {
    /// <summary>
    /// Program registers this scene with SetUp as its set-up and loads it first. The two names
    /// below are registered next to it and become the levelToLoad of the Tutorial and Endless title
    /// options.
    /// </summary>
    public const string Name = "TitleScreen";
    public const string TutorialScene = "Tutorial";
    public const string EndlessScene = "Endless";

    /// <summary>
    /// The title, the menus and the popups take their cursor, plain and locked colours from these
    /// three. Program's screen print adds a hex colour mark to any text that is not pure white, so
    /// options in Selected or Locked print with a mark and options in Unselected print bare.
    /// </summary>
    static readonly Color Selected = Color.yellow;
    static readonly Color Unselected = Color.white;
    static readonly Color Locked = Color.gray;
    /// <summary>
    /// A single font object for the whole process. Every Label gets it, and the language font group
    /// in Managers pairs it with "en", so English labels and localized English text share the same
    /// font.
    /// </summary>
    static readonly Font Sans = new Font { name = "Sans" };   // the text font asset: the labels carry it

    /// <summary>The scene's set-up (registered with SceneManager by Program).</summary>
    public static void SetUp() {
        Layers.Init();   // a scene file holds its objects' layers as the project's numbers: read them before any prefab is built
        // Assets (prefabs) are not scene objects: they sit under an inactive holder that stays loaded.
        GameObject prefabs = Root("Prefabs");
        // Root leaves the holder inactive and SetUp never activates it, so the components on every
        // prefab under it stay asleep. Surviving scene loads keeps the prefabs alive after the
        // title scene is left, because the manager fields and registered resource paths still
        // point at them.
        UnityEngine.Object.DontDestroyOnLoad(prefabs);
        WeaponPrefabs(prefabs.transform);   // before the weapon data that name them load
        ItemPrefabs(prefabs.transform);     // before the skill data that name them load
        EnemyPrefabs(prefabs.transform);    // before the wave data that name them load

        // Woken in this order: DialogController keeps HeroManager.S from its Awake.
        List<GameObject> roots = new List<GameObject>();
        // Each builder returns an inactive root with its fields filled, and builds the prefabs it
        // refers to under the holder as it goes. The list order is the wake order: the GameManager
        // root, built next, carries DialogController.
        roots.Add(HeroManagerObject(prefabs.transform));
        roots.Add(Managers(prefabs.transform));
        roots.Add(MenuManagerObject(prefabs.transform));
        roots.Add(GuiDisplay());
        roots.Add(ButtonGlyphs());
        roots.Add(DLCManagerObject());
        roots.Add(CameraManagerObject());
        // Appends the title screen canvas and its camera, so they wake after every manager root.
        TitleScreenObject(roots);
        // Activating a root wakes the components on it and on every self-active object below it.
        // Child leaves each child self-active, so the only things still asleep after this are the
        // prefabs and the objects switched off on purpose: the dialogue panels, the settings
        // panels and Bart's swing trigger.
        foreach (GameObject go in roots) go.SetActive(true);
    }

    // Managers --------------------------------------------------------------------------------

    static GameObject Managers(Transform prefabs) {
        // A single root carries the core managers as components. The pool manager and the dialogue
        // manager sit on two child objects and wake with it.
        GameObject go = Root("GameManager");
        // Rewired's manager wakes first: the game's InputManager reads its players in Awake.
        Rewired.InputManager rewired = Add<Rewired.InputManager>(go);
        // One Rewired action is created per InputActionID value, with the enum's integer as the
        // action id and its name as the action name. This lets the integer casts in Program and in
        // the keyboard map below address the same actions.
        foreach (InputActionID id in Enum.GetValues(typeof(InputActionID))) {
            rewired.userData.actions.Add(new Rewired.InputAction((int)id, id.ToString()));
        }
        // The keyboard's default UI map (category 1); the bottom bar names its keys.
        Rewired.KeyboardMap ui = new Rewired.KeyboardMap(InputManager.kCategoryUI, 0);
        // Return, Escape and Tab are bound to UISubmit, UICancel and UIToggle in the UI category.
        // The key code's integer serves as the element id, and each binding is on the positive
        // pole.
        ui.ReplaceOrCreateElementMap(new Rewired.ElementAssignment((int)KeyCode.Return, (int)InputActionID.UISubmit, Rewired.Pole.Positive));
        ui.ReplaceOrCreateElementMap(new Rewired.ElementAssignment((int)KeyCode.Escape, (int)InputActionID.UICancel, Rewired.Pole.Positive));
        ui.ReplaceOrCreateElementMap(new Rewired.ElementAssignment((int)KeyCode.Tab, (int)InputActionID.UIToggle, Rewired.Pole.Positive));
        rewired.userData.defaultMaps.Add(ui);
        GameManager gm = Add<GameManager>(go);
        gm.characterJumpControll = true; // as the prefab sets it: the heroes may jump
        // One settings entry per difficulty, in Normal, Hard, Insane order. Each keeps its
        // constructor's values except for the difficulty it names.
        foreach (DifficultyMode mode in new[] { DifficultyMode.Normal, DifficultyMode.Hard, DifficultyMode.Insane }) {
            DifficultySettings settings = new DifficultySettings();
            settings.difficulty = mode;
            gm.difficultySettings.Add(settings);
        }
        InputManager input = Add<InputManager>(go);
        // These TextIDs, like every other TextID in this file, are keys of the form Group/Key that
        // the components look up.
        input.controllerConnectedTextID = "Input/ControllerConnected";
        input.player1TextID = "Input/Player1";
        input.player2TextID = "Input/Player2";
        MusicManager music = Add<MusicManager>(go);
        foreach (FieldInfo f in typeof(MusicManager).GetFields()) {   // the interface sounds (sfx_cursorUpLeft: event:/ui/cursor_up_left) and the jingles
            // Worked example: a field named music_mainTheme becomes music_main_Theme after the
            // regex, then music_main_theme in lower case. Cutting six characters gives main_theme,
            // removing underscores gives maintheme, and the result is event:/music/mus_maintheme.
            // The regex only splits a lower-case letter followed by a capital, so a run of
            // capitals stays together.
            string name = System.Text.RegularExpressions.Regex.Replace(f.Name, "([a-z])([A-Z])", "$1_$2").ToLowerInvariant();
            // The prefix is tested on the field's own name. Cutting after "sfx_" or "music_" still
            // works on the converted name, because the conversion adds no underscore inside those
            // prefixes. Every field with either prefix must be a string, since SetValue with a
            // string throws on any other type. Fields with neither prefix keep their values.
            if (f.Name.StartsWith("sfx_")) f.SetValue(music, "event:/ui/" + name.Substring(4));
            if (f.Name.StartsWith("music_")) f.SetValue(music, "event:/music/mus_" + name.Substring(6).Replace("_", ""));
        }
        music.itemLandingImpacts.Add(new ItemLandingSFX { itemSize = ImpactAttackSize.Medium });   // the landing sounds
        music.attackImpacts.Add(new ImpactAttackSFX { attackType = ImpactAttackType.Bullet });   // the heroes' weapons' hit sounds
        Add<PlatformManager>(go);
        // The trophies: each hero's is earned on first switching to them in the first level, or once
        // the party holds two characters (the character count each sets on switching).
        MetricsManager metrics = Add<MetricsManager>(go);
        // Both trophies use the same rule: stat_character_count must reach 2. Only the achievement
        // named differs between the two entries.
        foreach (AchievementName trophy in new[] { AchievementName.UNLOCK_CHARACTER_BART, AchievementName.UNLOCK_CHARACTER_CLU }) {
            metrics.trophyRequirements.Add(new TrophyRequirement { achievementName = trophy, statName = StatName.stat_character_count, requiredStat = 2 });
        }
        DataManager data = Add<DataManager>(go);
        data.areaLevelData = AreaLevelData.GetReference();
        // Each asset is loaded from its Resources path. A path that finds nothing leaves the field
        // null, because Resources.Load returns null in that case.
        data.sharedHeroData = Resources.Load<SharedHeroData>("Data/Heroes/SharedHeroData");
        data.shopData = Resources.Load<ShopData>("Data/ShopData");
        data.relicData = Resources.Load<RelicData>("Data/RelicData");
        data.savingTextID = "SaveSlots/Saving";
        data.relicsProgressTextID = "SaveSlots/RelicsProgress";
        data.normalDifficultyTextID = "Difficulty/Normal";
        data.hardDifficultyTextID = "Difficulty/Hard";
        data.insaneDifficultyTextID = "Difficulty/Insane";

        // The pool manager is on a child of the GameManager root, so it wakes with that root. The
        // prefabs it is given are built under the holder and stay asleep until the pool copies
        // them.
        PoolManager pool = Add<PoolManager>(Child("PoolManager", go.transform));
        SkipPlayerPhaseTrigger skip = HeroTriggerPrefab<SkipPlayerPhaseTrigger>("SkipPlayerPhaseTrigger", prefabs);   // the offer at a tower base to skip the player phase
        skip.conversationID = 40;   // TD/SkipPlayerPhase: yes or no
        pool.skipPlayerPhaseTrigger = skip.gameObject;
        // The arrow, the input hint and the battle text are built as bare objects under the holder
        // and then given their game component. Each component's renderer field points at the
        // renderer on the same object.
        pool.enemyArrowIndicator = Child("EnemyArrow", prefabs, typeof(SpriteRenderer));
        Add<EnemyIndicator>(pool.enemyArrowIndicator).arrowRender = pool.enemyArrowIndicator.GetComponent<SpriteRenderer>();
        pool.inputHintPrefab = Child("InputHint", prefabs, typeof(SpriteRenderer));
        Add<ButtonGUIControl>(pool.inputHintPrefab).buttonSprite = pool.inputHintPrefab.GetComponent<SpriteRenderer>();
        pool.battleTextPrefab = Child("BattleText", prefabs, typeof(TextMesh), typeof(MeshRenderer), typeof(Rigidbody2D));
        pool.battleTextPrefab.GetComponent<MeshRenderer>().material = new Material((Shader)null);
        pool.fxBlood = Effect("FxBlood", prefabs);
        pool.fxCrit = Effect("FxCrit", prefabs);
        pool.fxShield = Effect("FxShield", prefabs);
        Add<Rigidbody>(pool.fxShield);                                      // the shield puff rises
        pool.fxStun = Child("FxStun", prefabs, typeof(SpriteRenderer));     // the stars over a stunned head
        pool.fxResourcePickup = Effect("FxResourcePickup", prefabs);

        // The Dialogue System controller and DialogController share one child object, so both wake
        // with the GameManager root, which comes after HeroManager's root.
        GameObject dialogue = Child("Dialogue Manager", go.transform);
        DialogueSystemController dsc = Add<DialogueSystemController>(dialogue);
        dsc.initialDatabase = Resources.Load<DialogueDatabase>("Dialogue/DialogueDatabase");
        dsc.displaySettings.localizationSettings.language = "en";
        dsc.displaySettings.localizationSettings.localizedText = Resources.Load<LocalizedTextTable>("Dialogue/LocalizedText");
        DialogController dc = Add<DialogController>(dialogue);
        // The canvas, the emote and the start-TD prompt are built here under the holder, before
        // the controller holding them wakes.
        dc.canvasPrefab = DialogueCanvas(prefabs);
        dc.EmotePrefab = EmotePrefab(prefabs);
        dc.startTDPrefab = HeroTriggerPrefab<TriggeredStartTD>("StartTDTrigger", prefabs).gameObject;   // the prompt a conversation puts on a character
        dc.confirmTextID = "Menu/Confirm";
        dc.cancelTextID = "Menu/Cancel";
        dc.switchTextID = "Menu/Switch";
        dc.statsTextID = "Menu/Stats";
        dc.descriptionTextID = "Menu/Description";
        dc.backTextID = "Menu/Back";
        dc.selectTextID = "Menu/Select";
        dc.openStoreTextID = "Menu/OpenStore";
        dc.customizeInputsTextID = "Menu/CustomizeInputs";
        dc.returnToTitleTextID = "Menu/ReturnToTitle";
        dc.continueTextID = "Menu/Continue";
        dc.skipTextID = "Menu/Skip";
        dc.loadingTextID = "Menu/Loading";
        dc.gainedRPTextID = "Dialogue/GainedRP";
        dc.checkpointTextID = "Menu/Checkpoint";
        // One actor-name key per listed hero, taken from the enum name: BART gets "Actor/BART".
        // DLCManagerObject names its entries with the same keys.
        foreach (HeroTypes actor in new[] { HeroTypes.BART, HeroTypes.CLU, HeroTypes.KOBO, HeroTypes.KAIIM, HeroTypes.ZULA }) {
            dc.actorNameTextIDs.Add(new DialogController.ActorNameTextID { actorType = actor, textID = "Actor/" + actor });
        }
        // Two selectable languages, identified by code. The font group below pairs the same two
        // codes with fonts.
        dc.availableLanguages.Add(new LanguageInfo { languageCode = "en", displayName = "English" });
        dc.availableLanguages.Add(new LanguageInfo { languageCode = "jp", displayName = "日本語" });
        dc.languageFontGroups.Add(new LanguageFontGroup { languageFonts = new List<LanguageFontPair> {   // the text font, one a language
            new LanguageFontPair { languageCode = "en", font = Sans },
            new LanguageFontPair { languageCode = "jp", font = new Font { name = "SansJP" } } } });
        return go;
    }

    /// <summary>A one-shot particle effect the pools play: a short burst of half-second particles.</summary>
    static GameObject Effect(string name, Transform prefabs) {
        // MainModule is a struct whose setters write straight through to the particle system, so
        // setting values on this local copy changes the component.
        GameObject go = Child(name, prefabs, typeof(ParticleSystem));
        ParticleSystem.MainModule main = go.GetComponent<ParticleSystem>().main;
        // Emission lasts 0.1 s and each particle lives 0.5 s, so the last particles are gone about
        // 0.6 s after the effect starts.
        main.duration = 0.1f;
        main.startLifetime = 0.5f;
        return go;
    }

    /// <summary>The emote over a hero's head: a clip per emote type (Test, TestCry), then a fade.</summary>
    static GameObject EmotePrefab(Transform prefabs) {
        GameObject go = Child("Emote", prefabs, typeof(SpriteRenderer), typeof(Animator));
        go.GetComponent<SpriteRenderer>().material = new Material((Shader)null);
        RuntimeAnimatorController clips = new RuntimeAnimatorController();
        // Both clips are 0.5 s long. Their order in the array follows the emote types' order named
        // in the summary.
        clips.animationClips = new[] { new AnimationClip { length = 0.5f }, new AnimationClip { length = 0.5f } };
        go.GetComponent<Animator>().runtimeAnimatorController = clips;
        Add<EmoteObject>(go);
        return go;
    }

    /// <summary>A thing a hero walks up to and uses with the trigger button (the start-TD prompt, the skip offer): its trigger box and button hint.</summary>
    static T HeroTriggerPrefab<T>(string name, Transform prefabs) where T : TriggeredObject {
        // The box is 2 by 2 units, centred on the object. Because it is a trigger, it reports
        // overlaps instead of blocking bodies.
        GameObject go = Child(name, prefabs, typeof(BoxCollider2D));
        go.tag = "HeroTrigger";
        go.GetComponent<BoxCollider2D>().isTrigger = true;
        go.GetComponent<BoxCollider2D>().size = new Vector2(2f, 2f);
        T triggered = Add<T>(go);
        // The hint anchor is an empty child at the object's origin, and the component gets its
        // transform.
        triggered.spriteAnchor = Child("HintAnchor", go.transform).transform;
        return triggered;
    }

    static GameObject DialogueCanvas(Transform prefabs) {
        GameObject go = Child("DialogueCanvas", prefabs, typeof(Canvas));
        GameObject ui = Child("DialogueUI", go.transform);
        AegisDialogueUI dialogueUI = Add<AegisDialogueUI>(ui);
        AegisDialogueUI.DialogueControls d = dialogueUI.dialogue;
        // The panels below are each switched off themselves, so their subtrees stay hidden even
        // after the canvas becomes active. The dialogue UI has to turn a panel on to show a line
        // or the responses.
        d.panel = Child("Dialogue", ui.transform);
        d.npcSubtitle.panel = Child("Subtitle", d.panel.transform);
        d.npcSubtitle.portraitName = Label("Name", d.npcSubtitle.panel.transform, "");
        d.npcSubtitle.line = Label("Line", d.npcSubtitle.panel.transform, "");
        d.npcSubtitle.panel.SetActive(false);
        d.responseMenu.panel = Child("Responses", d.panel.transform);
        // Three response labels, Response0 to Response2, fill the response menu's button list in
        // that order.
        for (int i = 0; i < 3; i++) d.responseMenu.buttons.Add(Label("Response" + i, d.responseMenu.panel.transform, ""));
        d.responseMenu.panel.SetActive(false);
        d.panel.SetActive(false);
        // The word bubble is created under the subtitle panel after that panel was switched off,
        // so it is hidden along with it.
        dialogueUI.wordBubbleImages.Add(Add<Image>(Child("WordBubble", d.npcSubtitle.panel.transform)));
        dialogueUI.alertText = Label("Alert", ui.transform, "");
        dialogueUI.alertText.gameObject.SetActive(false);
        dialogueUI.emphasisColors.Add(Color.yellow);
        dialogueUI.bottomBarDisplayOptions = Add<BottomBarDisplayOptions>(ui);
        // Confirm is shown as Continue and Pause as Skip, both right-aligned, using the same text
        // keys the dialogue controller holds.
        dialogueUI.bottomBarDisplayOptions.rightAlignedOptions.Add(new BottomBarDisplayOption("Menu/Continue", InputActionID.Confirm));
        dialogueUI.bottomBarDisplayOptions.rightAlignedOptions.Add(new BottomBarDisplayOption("Menu/Skip", InputActionID.Pause));
        dialogueUI.bottomBarDisplayOptions.enabled = false;   // the dialogue UI shows its hints while a line waits
        return go;
    }

    static GameObject MenuManagerObject(Transform prefabs) {
        // Each menu prefab is built under the holder and entered with its MenuType. Program's
        // screen print lists a menu as open, by this type name, when the menu's instance is active
        // in the hierarchy.
        GameObject go = Root("MenuManager");
        MenuManager mm = Add<MenuManager>(go);
        mm.loadingScreenPrefab = LoadingScreen(prefabs);
        mm.hudCanvasPrefab = Hud(prefabs);
        mm.menuInfos.Add(Menu(MenuType.SaveLoadMenu, SaveLoadMenu(prefabs)));
        mm.menuInfos.Add(Menu(MenuType.CoOpPopup, CoOpPopupPrefab(prefabs)));
        mm.menuInfos.Add(Menu(MenuType.DifficultyPopup, DifficultyPopupPrefab(prefabs)));
        mm.menuInfos.Add(Menu(MenuType.Settings, SettingsPrefab(prefabs)));
        mm.menuInfos.Add(Menu(MenuType.WinScreen, WinScreenPrefab(prefabs)));
        mm.menuInfos.Add(Menu(MenuType.LossScreen, LossScreenPrefab(prefabs)));
        mm.menuInfos.Add(Menu(MenuType.Shop, ShopPrefab(prefabs)));
        mm.menuInfos.Add(Menu(MenuType.PauseCutscene, PauseCutscenePrefab(prefabs)));
        mm.menuInfos.Add(Menu(MenuType.SkipCaravanPopup, SkipCaravanPopupPrefab(prefabs)));
        mm.menuInfos.Add(Menu(MenuType.ControllerDisconnected, ControllerDisconnectedPrefab(prefabs)));
        mm.menuInfos.Add(Menu(MenuType.WorldMap, WorldMapPrefab(prefabs)));
        mm.menuInfos.Add(Menu(MenuType.Equipment, EquipmentPrefab(prefabs)));
        mm.menuInfos.Add(Menu(MenuType.Leaderboard, LeaderboardPrefab(prefabs)));
        mm.menuInfos.Add(Menu(MenuType.RelicViewer, RelicViewerPrefab(prefabs)));
        // Settings, Equipment and SaveLoadMenu are marked as pause menus. Each of them also has an
        // entry in menuInfos above.
        mm.pauseMenus.AddRange(new[] { MenuType.Settings, MenuType.Equipment, MenuType.SaveLoadMenu });
        // One entry per ResourceTypes value, all with white text. No sprite is assigned here.
        foreach (ResourceTypes type in Enum.GetValues(typeof(ResourceTypes))) {
            mm.resourceSprites.Add(new MenuManager.ResourceInfo { type = type, textColor = Color.white });
        }
        mm.enemyLevelUIPrefab = EnemyLevelUIPrefab(prefabs);
        // Three separate chip prefabs, worth 1, 10 and 25 chips, each built by the same helper.
        mm.chipPrefab1 = ChipPrefab(prefabs, "Chip1", 1);
        mm.chipPrefab10 = ChipPrefab(prefabs, "Chip10", 10);
        mm.chipPrefab25 = ChipPrefab(prefabs, "Chip25", 25);
        // An empty child at the MenuManager's origin.
        mm.outScreenMenuPoint = Child("OutScreenMenuPoint", go.transform).transform;
        return go;
    }

    /// <summary>A chip pickup worth amount, dropped bouncing (the skip offer pays with them).</summary>
    static GameObject ChipPrefab(Transform prefabs, string name, int amount) {
        // A dynamic body with a round collider on the Resource layer. whatIsGround gets the ground
        // layers' mask.
        GameObject go = Child(name, prefabs, typeof(Rigidbody2D), typeof(CircleCollider2D), typeof(SpriteRenderer));
        go.layer = Layers.Resource;
        Resource chip = Add<Resource>(go);
        chip.resource = ResourceTypes.Chip;
        chip.resourceAmount = amount;
        chip.whatIsGround = Layers.GroundMask;
        return go;
    }

    /// <summary>
    /// displayName is the enum's name, so the Settings entry is named "Settings".
    /// </summary>
    static MenuManager.MenuInfo Menu(MenuType type, GameObject prefab) {
        MenuManager.MenuInfo info = new MenuManager.MenuInfo();
        info.menuType = type;
        info.displayName = type.ToString();
        info.menuPrefab = prefab;
        return info;
    }

    static GameObject GuiDisplay() {
        // The nine anchors are empty children of the GUI camera, one for each corner, each edge
        // middle and the centre, all starting at the camera's origin.
        GameObject go = Root("GUIDisplayManager");
        GUIDisplayManager gui = Add<GUIDisplayManager>(go);
        GameObject cam = Child("GUICamera", go.transform, typeof(Camera), typeof(PixelPerfectPerspectiveCamera));
        gui.guiCamera = cam.GetComponent<Camera>();
        gui.anchorUpperLeft = Child("UpperLeft", cam.transform).transform;
        gui.anchorUpperCenter = Child("UpperCenter", cam.transform).transform;
        gui.anchorUpperRight = Child("UpperRight", cam.transform).transform;
        gui.anchorMiddleLeft = Child("MiddleLeft", cam.transform).transform;
        gui.anchorMiddleCenter = Child("MiddleCenter", cam.transform).transform;
        gui.anchorMiddleRight = Child("MiddleRight", cam.transform).transform;
        gui.anchorLowerLeft = Child("LowerLeft", cam.transform).transform;
        gui.anchorLowerCenter = Child("LowerCenter", cam.transform).transform;
        gui.anchorLowerRight = Child("LowerRight", cam.transform).transform;
        // Only Mana and RESOURCE_OFFENSE are listed as displayable resource types.
        gui.displayableResourceTypes.AddRange(new[] { ResourceTypes.Mana, ResourceTypes.RESOURCE_OFFENSE });
        GameObject curtainGO = Child("EndCurtain", cam.transform, typeof(MeshRenderer));
        MeshRenderer mesh = curtainGO.GetComponent<MeshRenderer>();
        mesh.material = new Material((Shader)null);
        mesh.material.color = new Color(0f, 0f, 0f, 0f); // clear until a fade covers the screen
        // The curtain component gets the same renderer whose material starts fully transparent.
        CurtainUI curtain = Add<CurtainUI>(curtainGO);
        curtain.meshRenderer = mesh;
        gui.endCurtain = curtain;
        return go;
    }

    static GameObject ButtonGlyphs() {
        // A root with only the button-glyph manager and no fields set.
        GameObject go = Root("ButtonGUIManager");
        Add<ButtonGUIManager>(go);
        return go;
    }

    /// <summary>A DLC entry per hero skin, sold on the store (placeholder app ids); the Kobo skin ships with the game (offline).</summary>
    static GameObject DLCManagerObject() {
        GameObject go = Root("DLCManager");
        DLCManager dlc = Add<DLCManager>(go);
        HeroTypes[] heroes = { HeroTypes.BART, HeroTypes.CLU, HeroTypes.KOBO };
        for (int i = 0; i < heroes.Length; i++) {
            DLCManager.DLCAssetInfo asset = new DLCManager.DLCAssetInfo();
            // The cast requires DLCType's first three values to be in the same order as the heroes
            // array, since entry i pairs DLC type i with heroes[i].
            asset.dlcType = (DLCManager.DLCType)i;   // BartSkin, CluSkin, KoboSkin
            asset.assetName = asset.dlcType.ToString();
            DLCManager.DLCInfo info = new DLCManager.DLCInfo();
            // The bundle name is the asset name in lower case, so BartSkin becomes bartskin.
            info.assetBundleName = asset.assetName.ToLowerInvariant();
            info.assetInfos = new List<DLCManager.DLCAssetInfo> { asset };
            info.nameTextID = "Actor/" + heroes[i];
            // Gives 900001, 900002 and 900003 for i = 0, 1 and 2.
            info.steamAppId = (uint)(900001 + i);
            // Only the Kobo entry is marked offline and gets an empty override controller named
            // after its asset. The other two get no offline asset here.
            if (heroes[i] == HeroTypes.KOBO) {
                info.isAvailableOffline = true;
                asset.offlineAsset = new AnimatorOverrideController { name = asset.assetName };   // blank skin art
            }
            dlc.dlcInfos.Add(info);
        }
        return go;
    }

    static GameObject CameraManagerObject() {
        GameObject go = Root("CameraManager");
        // Both cameras come from one helper, one of type CameraMain and one of CameraDiagonal. A
        // HeroMiddlePoint child is added alongside them.
        CameraManager cm = Add<CameraManager>(go);
        cm.cameraMain = GameCamera<CameraMain>("MainCamera", go.transform);
        cm.cameraDiagonal = GameCamera<CameraDiagonal>("DiagonalCamera", go.transform);
        cm.heroMiddlePoint = Add<HeroMiddlePoint>(Child("HeroMiddlePoint", go.transform));
        return go;
    }

    /// <summary>
    /// T must derive from CameraMain, so both cameras get the same fields. Each starts at z = -20,
    /// which is its maxZ, and its range reaches back to -30.
    /// </summary>
    static T GameCamera<T>(string name, Transform parent) where T : CameraMain {
        GameObject go = Child(name, parent, typeof(Camera));
        go.transform.position = new Vector3(0f, 0f, -20f);
        T cam = Add<T>(go);
        cam.camera = go.GetComponent<Camera>();
        cam.maxZ = -20f;   // the zoom range the camera moves in, as the prefab sets it
        cam.minZ = -30f;
        // The black background is a child SpriteRenderer with no sprite assigned here.
        cam.blackBG = Add<SpriteRenderer>(Child("BlackBG", go.transform));
        cam.cameraMask = Child("CameraMask", go.transform);   // the split-screen mask
        return cam;
    }

    // Title screen ----------------------------------------------------------------------------

    static void TitleScreenObject(List<GameObject> roots) {
        // The canvas root also carries the CanvasGroup that the TitleScreen gets as canvasGroup.
        GameObject go = Root("TitleScreen", typeof(Canvas), typeof(CanvasGroup));
        TitleScreen title = Add<TitleScreen>(go);
        title.canvasGroup = go.GetComponent<CanvasGroup>();
        // The logo time of 1 s and the canvas fade of 0.5 s are TitleScreen fields. They are
        // separate from the event times TitleCameraClip fires.
        title.logoDuration = 1f;
        title.canvasFadeDuration = 0.5f;
        title.defaultColor = Unselected;
        title.selectedColor = Selected;
        title.lockedColor = Locked;
        // Each logo is a FadeIn on its own child of the canvas.
        title.gutsLogoFade = Logo("GutsLogo", go.transform);
        title.humbleLogoFade = Logo("HumbleLogo", go.transform);
        title.aegisLogoFade = Logo("AegisLogo", go.transform);
        title.titleGroup = Child("TitleGroup", go.transform);
        // Two title arts side by side under TitleGroup: the default one and the bonus one.
        title.defaultArt = Add<Image>(Child("TitleArt", title.titleGroup.transform)).gameObject;
        title.bonusArt = Add<Image>(Child("BonusTitleArt", title.titleGroup.transform)).gameObject;
        // A single localizer for the whole title screen. Every title label below adds an entry to
        // it.
        LocalizeUITextMulti localize = Add<LocalizeUITextMulti>(go);

        title.startParent = Child("Start", title.titleGroup.transform);
        Add<FadeIn>(title.startParent).fadeDuration = 0.5f;
        // The label starts out with its English text, and the entry ties it to the key
        // Title/PressStart.
        Localized(localize, Label("PressStart", title.startParent.transform, "Press any button"), "Title/PressStart");

        title.optionsParent = Child("Options", title.titleGroup.transform);
        // The options' order here is their order in title.options.
        TitleScreen.TitleScreenOptionType[] types = {
            TitleScreen.TitleScreenOptionType.Story, TitleScreen.TitleScreenOptionType.Tutorial,
            TitleScreen.TitleScreenOptionType.Endless, TitleScreen.TitleScreenOptionType.Settings,
            TitleScreen.TitleScreenOptionType.Quit };
        foreach (TitleScreen.TitleScreenOptionType type in types) {
            TitleScreen.TitleScreenOption option = new TitleScreen.TitleScreenOption();
            option.optionType = type;
            // Each option's label object name and text are the enum name, such as Story or
            // Tutorial, and its key is "Title/" plus that name.
            option.label = Label(type.ToString(), title.optionsParent.transform, type.ToString());
            Localized(localize, option.label, "Title/" + type);
            // Only Tutorial and Endless get a scene here. Story, Settings and Quit keep whatever
            // levelToLoad the option class starts with.
            if (type == TitleScreen.TitleScreenOptionType.Tutorial) option.levelToLoad = TutorialScene;
            if (type == TitleScreen.TitleScreenOptionType.Endless) option.levelToLoad = EndlessScene;
            title.options.Add(option);
        }

        // The camera whose animation plays the intro; its clip's events show the logos and the title.
        GameObject cam = Root("TitleCamera", typeof(Camera));
        // cameraZ is read from the TitleScreen just added, so it holds the value the component has
        // before waking.
        cam.transform.position = new Vector3(0f, 0f, title.cameraZ);
        Animator animator = Add<Animator>(cam);
        // Left off until the title screen turns it on. TitleCameraClip checks this flag every
        // frame, so no logo or title event fires before then.
        animator.enabled = false;
        title.cameraAnimator = animator;
        Add<TitleScreenCamera>(cam).titleScreen = title;
        // The clip player gets the same animator, so both read the one enabled flag.
        Add<TitleCameraClip>(cam).animator = animator;
        title.cameraFocusPoint = Child("FocusPoint", go.transform);

        // The canvas and then its camera go at the end of the wake list.
        roots.Add(go);
        roots.Add(cam);
    }

    static FadeIn Logo(string name, Transform parent) {
        // A logo is an Image, a 0.5 s FadeIn, and a label whose text is the logo's own name, on a
        // child named after it with "Text" added.
        GameObject go = Child(name, parent);
        Add<Image>(go);
        FadeIn fade = Add<FadeIn>(go);
        fade.fadeDuration = 0.5f;
        Label(name + "Text", go.transform, name);
        return fade;
    }

    static void Localized(LocalizeUITextMulti localize, Text text, string fieldName) {
        // Adds one entry to the localizer's list. Calling it twice for the same Text adds two
        // entries.
        LocalizeUITextMulti.Entry entry = new LocalizeUITextMulti.Entry();
        entry.text = text;
        entry.fieldName = fieldName;
        localize.entries.Add(entry);
    }

    // Prefabs ---------------------------------------------------------------------------------

    static GameObject LoadingScreen(Transform prefabs) {
        // A canvas with the loading-screen component and a fixed "Loading..." label.
        GameObject go = Child("LoadingScreen", prefabs, typeof(Canvas));
        Add<LoadingScreenUI>(go);
        Label("Loading", go.transform, "Loading...");
        return go;
    }

    static GameObject Hud(Transform prefabs) {
        // The HUD canvas holds four parts: the top bar, the bottom bar, the subtitles and the
        // build-area label, each a child with its own component.
        GameObject go = Child("HUDCanvas", prefabs, typeof(Canvas));

        GameObject topGO = Child("TopBar", go.transform);
        TopBarUI top = Add<TopBarUI>(topGO);
        top.portraitsAnchor = Child("Portraits", topGO.transform);
        HeroGUI health = top.playerHealth = Add<HeroGUI>(Child("PlayerHealth", topGO.transform));
        health.heartsParent = health.transform;
        health.heart0 = Child("Heart", health.transform, typeof(RectTransform), typeof(Image));
        // Index i gets the name Heart(4 - i)/4: index 0 is Heart4/4 and index 4 is Heart0/4. The
        // loop writes five slots, so GUIHeartType must already hold at least five; Defaults only
        // fills a null array, and the array it makes is empty.
        for (int i = 0; i < 5; i++) health.GUIHeartType[i] = new Sprite { name = "Heart" + (4 - i) + "/4" };   // full to empty, a quarter a step
        health.portraitBg = Add<Image>(Child("PortraitBg", health.transform, typeof(RectTransform)));
        health.portrait = Add<Image>(Child("Portrait", health.portraitBg.transform));
        health.portraitLabel = Label("Label", health.portraitBg.transform, "");
        TowerHealthUI tower = top.towerHealth = Add<TowerHealthUI>(Child("TowerHealth", topGO.transform));
        tower.towerHeartsParent = tower.transform;
        tower.towerHealthHeart0 = Add<Image>(Child("Heart", tower.transform, typeof(RectTransform)));
        tower.towerHealthHeart0.sprite = new Sprite { name = "TowerHeart" };   // the full heart
        tower.emptyHeartSprite = new Sprite { name = "TowerHeartEmpty" };
        tower.towerHealthPortrait = Add<Image>(Child("Portrait", tower.transform));
        top.resourcesPanel = Child("Resources", topGO.transform);
        // The top bar has a single resource counter, for Mana.
        top.resourceUI = Counter(Child("ResourceUI", top.resourcesPanel.transform), ResourceTypes.Mana);
        top.leftShoulder = Child("LB", topGO.transform);
        top.rightShoulder = Child("RB", topGO.transform);
        top.leftShoulderIcon = Add<Image>(Child("Icon", top.leftShoulder.transform));
        top.rightShoulderIcon = Add<Image>(Child("Icon", top.rightShoulder.transform));

        // The CanvasGroup has to be on the bar before FadeTransition, which reads it from the same
        // object.
        GameObject bottomGO = Child("BottomBar", go.transform, typeof(CanvasGroup));
        BottomBarUI bottom = Add<BottomBarUI>(bottomGO);
        bottom.chipGO = Counter(Child("Chips", bottomGO.transform), ResourceTypes.Chip).gameObject;
        bottom.rpGO = Counter(Child("RP", bottomGO.transform), ResourceTypes.RP).gameObject;
        bottom.leftAnchor = Child("Left", bottomGO.transform).transform;
        bottom.rightAnchor = Child("Right", bottomGO.transform).transform;
        GameObject group = Child("ButtonGroup", bottomGO.transform);
        // A single button group serves as the template: its description text and one labelled
        // button.
        bottom.buttonGroups.Add(group);
        bottom.descriptionTexts.Add(Label("Description", group.transform, ""));
        GameObject buttonGO = Child("Button", group.transform);
        ButtonGUIControl button = Add<ButtonGUIControl>(buttonGO);
        button.buttonImage = Add<Image>(buttonGO);
        button.buttonText = Label("Key", buttonGO.transform, "");
        bottom.buttonsWithLabels.Add(button);
        // The bottom bar fades in and out through its own CanvasGroup.
        bottom.uiTransition = FadeTransition(bottomGO);

        GameObject subGO = Child("Subtitles", go.transform);
        SubtitleUI sub = Add<SubtitleUI>(subGO);
        sub.subtitle = Label("Subtitle", subGO.transform, "");
        sub.tutorialText = Label("TutorialText", subGO.transform, "");
        sub.objectiveHeader = Label("ObjectiveHeader", subGO.transform, "");
        sub.objectiveText = Label("ObjectiveText", subGO.transform, "");
        // The subtitles object gets its own Canvas, and the letterbox child gets another.
        sub.subtitleCanvas = Add<Canvas>(subGO);
        sub.letterboxCanvas = Add<Canvas>(Child("Letterbox", subGO.transform));
        // Each letterbox strip has its own CanvasGroup, so it fades independently of the other.
        sub.letterboxTop = FadeTransition(Child("LetterboxTop", sub.letterboxCanvas.transform, typeof(Image), typeof(CanvasGroup)));
        sub.letterboxBottom = FadeTransition(Child("LetterboxBottom", sub.letterboxCanvas.transform, typeof(Image), typeof(CanvasGroup)));

        GameObject buildGO = Child("BuildArea", go.transform, typeof(RectTransform));
        BuildAreaUI build = Add<BuildAreaUI>(buildGO);
        // The component gets the RectTransform added with the object.
        build.rectTransform = buildGO.GetComponent<RectTransform>();
        build.label = Label("Label", buildGO.transform, "");
        build.icon = Add<Image>(Child("Icon", buildGO.transform));
        return go;
    }

    /// <summary>A resource counter: its icon and count.</summary>
    static ResourceUI Counter(GameObject go, ResourceTypes type) {
        // The icon is on the counter's own object, and the count is a child label that starts
        // empty.
        ResourceUI counter = Add<ResourceUI>(go);
        counter.resourceType = type;
        counter.icon = Add<Image>(go);
        counter.countText = Label("Count", go.transform, "");
        return counter;
    }

    static UITransition FadeTransition(GameObject go) {
        // Fade only, over 0.25 s, through the CanvasGroup already on go. On an object without one,
        // GetComponent returns null and the fade is left with no group.
        UITransition t = Add<UITransition>(go);
        t.useSlide = false;
        t.useFade = true;
        t.fadeParams.canvasGroup = go.GetComponent<CanvasGroup>();
        t.fadeParams.tweenDuration = 0.25f;
        return t;
    }

    static GameObject SaveLoadMenu(Transform prefabs) {
        // Three save slots, then three option panels, all as direct children of the menu canvas.
        GameObject go = Child("SaveLoadMenu", prefabs, typeof(Canvas));
        MenuLoadGame menu = Add<MenuLoadGame>(go);
        menu.titleText = Label("Title", go.transform, "");
        menu.descriptionText = Label("Description", go.transform, "");
        menu.panelColorDefault = Color.gray;
        menu.panelColorHighlight = Color.white;
        menu.panelColorSaved = Color.green;
        menu.iconColorDefault = Color.gray;
        menu.iconColorHighlight = Color.white;
        menu.cardColorHighlight = Color.white;
        menu.textColorDefault = Unselected;
        menu.textColorHighlight = Selected;
        // Slots 1 to 3 sit at y = 3, 2 and 1, so Slot1 is on top. Each slot has one Heart child
        // under Hearts as its heart template.
        for (int i = 0; i < 3; i++) {
            GameDataSlotUI slot = SlotPanel("Slot" + (i + 1), go.transform, "", 3 - i);
            slot.timeLabel = Label("Time", slot.transform, "");
            slot.difficultyLabel = Label("Difficulty", slot.transform, "");
            slot.gameNumber = Label("Number", slot.transform, "");
            slot.heartsParent = Child("Hearts", slot.transform).transform;
            Add<Image>(Child("Heart", slot.heartsParent));
            menu.saveSlots.Add(slot);
        }
        // Erase, Copy, Difficulty: the option column, in the order of MenuLoadGame's option indexes.
        string[] options = { "Erase", "Copy", "Difficulty" };
        string[] optionTextIDs = { "SaveSlots/Erase", "SaveSlots/Copy", "Settings/Difficulty" };
        LocalizeUITextMulti localize = Add<LocalizeUITextMulti>(go);
        // The two arrays must stay the same length and in step: panel i is named and titled
        // options[i], keyed optionTextIDs[i], and placed at y = 3 - i.
        for (int i = 0; i < options.Length; i++) {
            menu.optionPanels.Add(SlotPanel(options[i], go.transform, options[i], 3 - i));
            // optionPanels[i] is the panel just added, read back by its index.
            Localized(localize, menu.optionPanels[i].titleLabel, optionTextIDs[i]);
        }
        menu.scrollArrowUp = Child("ScrollUp", go.transform);
        menu.scrollArrowDown = Child("ScrollDown", go.transform);
        menu.loadTextID = "SaveSlots/Load";
        menu.saveTextID = "SaveSlots/Save";
        menu.selectSlotEraseTextID = "SaveSlots/SelectSlotErase";
        menu.selectSlotCopyTextID = "SaveSlots/SelectSlotCopy";
        menu.selectSlotLoadTextID = "SaveSlots/SelectSlotLoad";
        menu.selectSlotSaveTextID = "SaveSlots/SelectSlotSave";
        menu.confirmCopyTextID = "SaveSlots/ConfirmCopy";
        menu.confirmEraseTextID = "SaveSlots/ConfirmErase";
        menu.confirmLoadTextID = "SaveSlots/ConfirmLoad";
        menu.confirmNewGameTextID = "SaveSlots/ConfirmNewGame";
        menu.confirmSaveTextID = "SaveSlots/ConfirmSave";
        menu.confirmOverwriteTextID = "SaveSlots/ConfirmOverwrite";
        menu.gameSavedTextID = "SaveSlots/GameSaved";
        menu.difficultyTextID = "SaveSlots/Difficulty";
        return go;
    }

    /// <summary>
    /// Sets position rather than localPosition, so y is in world space.
    /// </summary>
    static GameDataSlotUI SlotPanel(string name, Transform parent, string title, float y) {
        GameObject go = Child(name, parent);
        go.transform.position = new Vector3(0f, y, 0f);
        GameDataSlotUI slot = Add<GameDataSlotUI>(go);
        slot.panel = Add<Image>(go);
        slot.cardBackdrop = Add<Image>(Child("CardBackdrop", go.transform));
        slot.cardIcon = Add<Image>(Child("CardIcon", go.transform));
        slot.titleLabel = Label("Title", go.transform, title);
        return slot;
    }

    static GameObject CoOpPopupPrefab(Transform prefabs) {
        GameObject go = Child("CoOpPopup", prefabs, typeof(Canvas));
        CoOpPopup popup = Add<CoOpPopup>(go);
        // The continue button's label starts empty. Only the settings label is localized, as
        // "Title/Settings".
        popup.continueButton = Add<Image>(Child("Continue", go.transform));
        popup.continueLabel = Label("Label", popup.continueButton.transform, "");
        popup.settingsButton = Add<Image>(Child("Settings", go.transform));
        Localized(Add<LocalizeUITextMulti>(go), Label("Label", popup.settingsButton.transform, "Settings"), "Title/Settings");
        popup.defaultButtonColor = Unselected;
        popup.highlightButtonColor = Selected;
        return go;
    }

    static GameObject DifficultyPopupPrefab(Transform prefabs) {
        GameObject go = Child("DifficultyPopup", prefabs, typeof(Canvas));
        DifficultyPopup popup = Add<DifficultyPopup>(go);
        LocalizeUITextMulti localize = Add<LocalizeUITextMulti>(go);
        // Three buttons, each an Image with a localized label child, in Normal, Hard, Insane
        // order.
        popup.normalButton = Add<Image>(Child("Normal", go.transform));
        Localized(localize, Label("Label", popup.normalButton.transform, "Normal"), "Difficulty/Normal");
        popup.hardButton = Add<Image>(Child("Hard", go.transform));
        Localized(localize, Label("Label", popup.hardButton.transform, "Hard"), "Difficulty/Hard");
        popup.insaneButton = Add<Image>(Child("Insane", go.transform));
        Localized(localize, Label("Label", popup.insaneButton.transform, "Insane"), "Difficulty/Insane");
        popup.descriptionText = Label("Description", go.transform, "");
        popup.descriptionTextID = "Popup/DifficultyDescription";
        popup.trophyTextID = "Popup/DifficultyTrophy";
        popup.defaultButtonColor = Unselected;
        popup.highlightButtonColor = Selected;
        // The chosen difficulty is marked in green, separate from the highlight colour.
        popup.selectedButtonColor = Color.green;
        return go;
    }

    static GameObject SettingsPrefab(Transform prefabs) {
        GameObject go = Child("Settings", prefabs, typeof(Canvas));
        SettingsUI ui = Add<SettingsUI>(go);
        ui.defaultColor = Unselected;
        ui.highlightColor = Selected;
        ui.buttonHighlight = Child("ButtonHighlight", go.transform).transform;
        ui.descriptionTitle = Label("DescriptionTitle", go.transform, "");
        ui.descriptionText = Label("Description", go.transform, "");
        ui.leftScrollArrow = Child("ScrollLeft", go.transform);
        ui.rightScrollArrow = Child("ScrollRight", go.transform);
        ui.musicVolumeText = Label("MusicVolume", go.transform, "");
        ui.sfxVolumeText = Label("SfxVolume", go.transform, "");
        ui.screenModeText = Label("ScreenMode", go.transform, "");
        ui.versionText = Label("Version", go.transform, "");
        // An empty sprite object serves as the lock sprite.
        ui.lockSprite = new Sprite();
        // The control mapper is built under the holder, not under the settings canvas.
        ui.controlMapperPrefab = Child("ControlMapper", prefabs, typeof(ControlMapper));

        // The first panel's buttons open the others. A panel whose rows the base panel counts lays its
        // buttons in a grid as SettingsPanel reads it: column by column from the lower left, two rows,
        // so the cursor starts on row 1 (the top) and Up (+1) moves up; a one-row panel from the upper left.
        SettingsPanel main = Panel<SettingsPanel>("MainPanel", go.transform, "Title/Settings");
        // The main grid has 2 rows and 4 columns, filled from the lower left.
        Transform mainGrid = Grid(main, GridLayoutGroup.Corner.LowerLeft, 2, 4);
        SettingsPanel audio = Panel<SettingsPanel>("AudioPanel", go.transform, "Settings/Audio");
        SettingsPanel game = Panel<SettingsPanel>("GamePanel", go.transform, "Settings/Game");
        SettingsPanelScreen screen = Panel<SettingsPanelScreen>("ScreenPanel", go.transform, "Settings/Screen");
        SettingsPanelInput input = Panel<SettingsPanelInput>("InputPanel", go.transform, "Settings/Input");
        SettingsPanelLanguage language = Panel<SettingsPanelLanguage>("LanguagePanel", go.transform, "Settings/Language");
        SettingsPanelDLC dlc = Panel<SettingsPanelDLC>("DLCPanel", go.transform, "Settings/DLC");
        // Columns: Audio over Controls, Game over Language, Screen over DLC, then Difficulty (in a game only).
        SettingsPanel[] subMenus = { input, audio, language, game, dlc, screen };
        // Worked placement with 2 rows: index i goes to column i / 2 and row i % 2. So input (0,0)
        // and audio (0,1), language (1,0) and game (1,1), dlc (2,0) and screen (2,1). Each button
        // is named after its panel without "Panel", so InputPanel gives Input.
        for (int i = 0; i < subMenus.Length; i++) {
            SettingsButton b = GridButton(mainGrid, i, subMenus[i].name.Replace("Panel", ""), subMenus[i].titleTextID);
            b.action = SettingsButtonAction.OpenSubMenu;
            b.subMenu = subMenus[i];
        }
        // Index 6 lands at column 3, row 0, the bottom of the last column.
        SettingsButton difficulty = GridButton(mainGrid, subMenus.Length, "Difficulty", "Settings/Difficulty");
        difficulty.action = SettingsButtonAction.ChooseDifficulty;
        difficulty.descriptionTextID = "SaveSlots/Difficulty";
        ui.defaultPanel = main;

        // Each column a setting: its up and down (or on and off) choices.
        GridButtons(Grid(audio, GridLayoutGroup.Corner.LowerLeft, 2, 2), SettingsButtonType.BGMVolumeDown, SettingsButtonType.BGMVolumeUp,
            SettingsButtonType.SFXVolumeDown, SettingsButtonType.SFXVolumeUp);
        // As in the audio grid above (BGM down at column 0 row 0, BGM up at row 1, SFX in column
        // 1), each column's first choice sits on the bottom row. Multiplayer sits under AlwaysOn,
        // VibrateOff under VibrateOn, and AutoSaveOff under AutoSaveOn.
        SettingsButton[] gameButtons = GridButtons(Grid(game, GridLayoutGroup.Corner.LowerLeft, 2, 3), SettingsButtonType.SplitCamModeMultiplayer,
            SettingsButtonType.SplitCamModeAlwaysOn, SettingsButtonType.VibrateOff, SettingsButtonType.VibrateOn,
            SettingsButtonType.AutoSaveOff, SettingsButtonType.AutoSaveOn);
        // gameButtons keep the types' order, so [0] and [1] are the two split-camera buttons.
        ui.singleCamBtnBg = gameButtons[0].backdropImage;
        ui.splitCamBtnBg = gameButtons[1].backdropImage;   // lit while the camera mode is MiddlePoint, as its button sets
        // Player 2's choices fill the bottom row and player 1's the top: Player2Gamepad (0,0),
        // Player1Gamepad (0,1), Player2OFF (1,0), Player1Keyboard (1,1).
        GridButtons(Grid(input, GridLayoutGroup.Corner.LowerLeft, 2, 2), SettingsButtonType.Player2Gamepad, SettingsButtonType.Player1Gamepad,
            SettingsButtonType.Player2OFF, SettingsButtonType.Player1Keyboard);
        input.labelP1 = Label("Player1", input.transform, "");
        input.labelP1TextID = "Input/Player1";
        input.labelP2 = Label("Player2", input.transform, "");
        input.labelP2TextID = "Input/Player2";

        // The screen and language panels count one row themselves: the mode buttons, then the list's button.
        screen.fullscreenButton = ModeButton(screen.transform, SettingsButtonType.FullscreenMode, 1f);
        screen.windowButton = ModeButton(screen.transform, SettingsButtonType.WindowedMode, 0f);
        // The out parameter hands back the list's RectTransform as the panel's resolutions parent.
        screen.resPanelButton = ListButton("Resolutions", screen.transform, out screen.resolutionsParent);
        screen.resPanelImage = screen.resPanelButton.backdropImage;
        screen.resScrollArrows = Child("ScrollArrows", screen.transform);
        language.scrollPanelButton = ListButton("Languages", language.transform, out language.languagesParent);
        language.scrollPanelImage = language.scrollPanelButton.backdropImage;
        language.scrollArrows = Child("ScrollArrows", language.transform);

        // A button for each DLC entry in one row; DLCManager's entries give their names and icons.
        dlc.openStoreTextID = "Settings/DLCOpenStore";
        // The DLC grid has one row and three columns, starting at the upper left.
        dlc.switchStoreTextID = "Settings/DLCSwitchStore";
        Transform dlcGrid = Grid(dlc, GridLayoutGroup.Corner.UpperLeft, 1, 3);
        // Three buttons at x = 0, 1 and 2, matching the three entries DLCManagerObject builds.
        // They get an icon child but no label or text keys here.
        for (int i = 0; i < 3; i++) {
            SettingsButton b = SettingButton("DLC" + i, dlcGrid, new Vector3(i, 0f, 0f));   // its name shows in the description title
            b.icon = Add<Image>(Child("Icon", b.transform));
        }
        return go;
    }

    /// <summary>A settings panel with its title, hidden until it is opened.</summary>
    static T Panel<T>(string name, Transform parent, string titleTextID) where T : SettingsPanel {
        // The panel is built and then switched off last, so it and its title stay hidden. SetUp's
        // root activation does not reach it; something else has to open it.
        GameObject go = Child(name, parent);
        T panel = Add<T>(go);
        panel.title = Label("Title", go.transform, "");
        panel.titleTextID = titleTextID;
        go.SetActive(false);
        return panel;
    }

    /// <summary>The panel's button grid, rows by cols cells, filled column by column from the corner.</summary>
    static Transform Grid(SettingsPanel panel, GridLayoutGroup.Corner corner, int rows, int cols) {
        GameObject go = Child("Buttons", panel.transform, typeof(RectTransform));
        // sizeDelta stores the grid as (cols, rows). GridButton reads the row count back from y,
        // so this is the one place the row count is kept.
        go.GetComponent<RectTransform>().sizeDelta = new Vector2(cols, rows);
        GridLayoutGroup grid = Add<GridLayoutGroup>(go);
        grid.cellSize = Vector2.one;
        grid.startCorner = corner;
        // With a vertical start axis, cells fill down a column before moving to the next one,
        // which matches GridButton's column of index / rows.
        grid.startAxis = GridLayoutGroup.Axis.Vertical;
        panel.buttonLayoutGroup = grid;
        return go.transform;
    }

    static SettingsButton[] GridButtons(Transform grid, params SettingsButtonType[] types) {
        SettingsButton[] buttons = new SettingsButton[types.Length];
        for (int i = 0; i < types.Length; i++) {
            // The keys come from the enum name: BGMVolumeUp gets label "Settings/BGMVolumeUp" and
            // description "Settings/BGMVolumeUp_Desc".
            buttons[i] = GridButton(grid, i, types[i].ToString(), "Settings/" + types[i]);
            buttons[i].subAction = types[i];
            buttons[i].descriptionTextID = "Settings/" + types[i] + "_Desc";
        }
        return buttons;
    }

    /// <summary>The grid's index-th button, where the grid lays it, with its label.</summary>
    static SettingsButton GridButton(Transform grid, int index, string name, string labelTextID) {
        GridLayoutGroup layout = grid.GetComponent<GridLayoutGroup>();
        int rows = (int)grid.GetComponent<RectTransform>().sizeDelta.y;
        // From a lower-left start the row counts up from 0; from any other corner it counts down
        // as 0, -1 and so on. With rows = 2, index 3 gives column 1 and row 1, or row -1 from
        // another corner.
        float row = layout.startCorner == GridLayoutGroup.Corner.LowerLeft ? index % rows : -(index % rows);
        SettingsButton button = SettingButton(name, grid, new Vector3(index / rows, row, 0f));
        button.label = Label("Label", button.transform, "");
        button.labelTextID = labelTextID;
        return button;
    }

    static SettingsButton SettingButton(string name, Transform parent, Vector3 localPosition) {
        GameObject b = Child(name, parent);
        // The position is local to the grid or panel, in whole cell units.
        b.transform.localPosition = localPosition;
        SettingsButton button = Add<SettingsButton>(b);
        // The backdrop Image is on the button's own object.
        button.backdropImage = Add<Image>(b);
        return button;
    }

    static SettingsButton ModeButton(Transform parent, SettingsButtonType type, float y) {
        SettingsButton button = SettingButton(type.ToString(), parent, new Vector3(0f, y, 0f));
        button.subAction = type;
        button.label = Label("Label", button.transform, "");
        button.labelTextID = "Settings/" + type;
        button.descriptionTextID = "Settings/" + type + "_Desc";
        return button;
    }

    /// <summary>The button that stands for a scrolling list, and the list's buttons.</summary>
    static SettingsButton ListButton(string name, Transform parent, out RectTransform list) {
        // The list button sits at x = 1. Four items sit at y = 0, -1, -2 and -3 under a List child
        // of it; each is a Button using its own Image, with an empty label.
        SettingsButton button = SettingButton(name, parent, new Vector3(1f, 0f, 0f));
        list = Child("List", button.transform, typeof(RectTransform)).GetComponent<RectTransform>();
        for (int i = 0; i < 4; i++) {
            GameObject b = Child("Item" + i, list);
            b.transform.localPosition = new Vector3(0f, -i, 0f);
            Button item = Add<Button>(b);
            item.image = Add<Image>(b);
            Label("Label", b.transform, "");
        }
        return button;
    }

    static GameObject WinScreenPrefab(Transform prefabs) {
        GameObject go = Child("WinScreen", prefabs, typeof(Canvas));
        WinScreen win = Add<WinScreen>(go);
        win.newColorTitle = Selected;
        win.newColorSub = Unselected;
        // Old titles and subtitles share one light grey at 0.75.
        win.oldColorTitle = win.oldColorSub = new Color(0.75f, 0.75f, 0.75f);
        win.lockedColor = Locked;
        // Three of each: metric panels, reward panels, stars and arrows, all built by index 0 to
        // 2.
        for (int i = 0; i < 3; i++) {
            win.metricPanels.Add(RewardPanel("Metric" + i, go.transform));
            win.rewardPanels.Add(RewardPanel("Reward" + i, go.transform));
            win.stars.Add(Add<Image>(Child("Star" + i, go.transform)));
            win.arrows.Add(Add<Image>(Child("Arrow" + i, go.transform)));
        }
        return go;
    }

    /// <summary>
    /// A reward or metric panel: the icon on the panel's own object, with title and description
    /// children.
    /// </summary>
    static WinScreenPanel RewardPanel(string name, Transform parent) {
        GameObject go = Child(name, parent);
        WinScreenPanel panel = Add<WinScreenPanel>(go);
        panel.icon = Add<Image>(go);
        panel.title = Label("Title", go.transform, "");
        panel.description = Label("Description", go.transform, "");
        return panel;
    }

    static GameObject LossScreenPrefab(Transform prefabs) {
        GameObject go = Child("LossScreen", prefabs, typeof(Canvas));
        LossScreen loss = Add<LossScreen>(go);
        loss.selectedColor = Selected;
        loss.unselectedColor = Unselected;
        loss.descriptionText = Label("Description", go.transform, "");
        // A single tip line.
        loss.gameTips = new[] { "Build turrets." };
        LossScreen.MenuChoiceType[] types = { LossScreen.MenuChoiceType.Retry, LossScreen.MenuChoiceType.RetryEasier,
            LossScreen.MenuChoiceType.Caravan, LossScreen.MenuChoiceType.TitleScreen };
        // The array is sized from the types, so adding a type adds a button. Text keys are
        // "LossScreen/" plus the type name, for example LossScreen/RetryEasier.
        loss.buttonChoices = new LossScreen.MenuChoiceButton[types.Length];
        for (int i = 0; i < types.Length; i++) {
            LossScreen.MenuChoiceButton b = new LossScreen.MenuChoiceButton();
            b.menuChoiceType = types[i];
            b.buttonText = Label(types[i].ToString(), go.transform, "");
            b.textID = "LossScreen/" + types[i];
            loss.buttonChoices[i] = b;
        }
        return go;
    }

    static GameObject ShopPrefab(Transform prefabs) {
        GameObject go = Child("Shop", prefabs, typeof(Canvas));
        BottomBarDisplayOptions bar = Add<BottomBarDisplayOptions>(go);
        // Submit is shown as Select and Cancel as Back, with the chip counter shown.
        bar.rightAlignedOptions.Add(new BottomBarDisplayOption("Menu/Select", InputActionID.UISubmit));
        bar.rightAlignedOptions.Add(new BottomBarDisplayOption("Menu/Back", InputActionID.Cancel));
        bar.showChip = true;
        GameObject menuGO = Child("ItemMenu", go.transform);
        ShopItemMenu menu = Add<ShopItemMenu>(menuGO);
        menu.leftArrow = Add<Image>(Child("Left", menuGO.transform));
        menu.rightArrow = Add<Image>(Child("Right", menuGO.transform));
        menu.cardAnchor = Child("Cards", menuGO.transform).transform;
        // The four slots form a 2 by 2 block: i = 0 at (0,0), 1 at (1,0), 2 at (0,-1), 3 at
        // (1,-1).
        for (int i = 0; i < 4; i++) {
            GameObject slot = Child("Card" + i, menu.cardAnchor);
            slot.transform.localPosition = new Vector3(i % 2, -(i / 2), 0);
        }
        // GetChild(0) is Card0, the first child added to the anchor. Only it gets a ShopItemCard;
        // the other three remain empty slot positions.
        GameObject cardGO = menu.cardAnchor.GetChild(0).gameObject;   // the card template
        ShopItemCard card = Add<ShopItemCard>(cardGO);
        card.icon = Add<Image>(Child("Icon", cardGO.transform));
        card.cardBG = Add<Image>(cardGO);
        card.labelBackdrop = Add<Image>(Child("LabelBg", cardGO.transform));
        card.label = Label("Label", cardGO.transform, "");
        menu.itemCard0 = card;
        menu.descriptionPanel = DescriptionPanel(menuGO.transform);
        ShopUI ui = Add<ShopUI>(go);
        ui.shopItemMenu = menu;
        ui.bottomBarOptions = bar;
        // The dialogue database is loaded again by the same path the Dialogue System controller
        // uses.
        ui.dialogueDatabase = Resources.Load<DialogueDatabase>("Dialogue/DialogueDatabase");
        ui.chipCostTextID = "Shop/ChipCost";
        ui.rpCostTextID = "Shop/RPCost";
        ui.buyTextID = "Shop/Buy";
        ui.freeTextID = "Shop/Free";
        ui.soldTextID = "Shop/Sold";
        ui.lockedTextID = "Shop/Locked";
        ui.textHighlightColor = Selected;   // the item's name and cost in the shopkeeper's lines
        return go;
    }

    /// <summary>An item's name, text, stats and icon, as the shop and equipment menus show it.</summary>
    public static ItemDescriptionPanel DescriptionPanel(Transform parent) {
        // Shared by the shop and equipment builders: name, text and stats labels, plus an icon
        // child.
        GameObject go = Child("Description", parent);
        ItemDescriptionPanel panel = Add<ItemDescriptionPanel>(go);
        panel.nameText = Label("Name", go.transform, "");
        panel.descriptionText = Label("Text", go.transform, "");
        panel.statsText = Label("Stats", go.transform, "");
        panel.icon = Add<Image>(Child("Icon", go.transform));
        return panel;
    }

    /// <summary>The equipment tab: a panel of cards for each hero, two panels a row.</summary>
    static GameObject EquipmentPrefab(Transform prefabs) {
        GameObject go = Child("Equipment", prefabs, typeof(Canvas));
        EquipmentUI ui = Add<EquipmentUI>(go);
        ui.descriptionPanel = DescriptionPanel(go.transform);
        ui.bottomBarDisplayOptions = Add<BottomBarDisplayOptions>(go);
        ui.bottomBarDisplayOptions.rightAlignedOptions.Add(new BottomBarDisplayOption("Menu/Select", InputActionID.UISubmit));
        ui.bottomBarDisplayOptions.rightAlignedOptions.Add(new BottomBarDisplayOption("Menu/Back", InputActionID.Cancel));
        ui.defaultColor = Unselected;
        ui.equippedColor = Color.green;
        ui.lockedIconColor = Locked;
        ui.highlightColorP1 = Selected;
        // Clu's panel first, then Bart's.
        HeroTypes[] heroes = { HeroTypes.CLU, HeroTypes.BART };
        for (int h = 0; h < heroes.Length; h++) {
            GameObject panelGO = Child(heroes[h] + "Panel", go.transform);
            // Worked placement: h = 0 at (0,0) and h = 1 at (5,0). A third hero would start a new
            // row at (0,-2).
            panelGO.transform.localPosition = new Vector3(5 * (h % 2), -2 * (h / 2), 0);
            EquipmentPanel panel = Add<EquipmentPanel>(panelGO);
            panel.heroType = heroes[h];
            panel.cardAnchor = Child("Cards", panelGO.transform).transform;
            // Four cards per hero at x = 0 to 3 under the panel's Cards child.
            for (int i = 0; i < 4; i++) {
                GameObject cardGO = Child("Card" + i, panel.cardAnchor);
                cardGO.transform.localPosition = new Vector3(i, 0, 0);
                EquipmentCard card = Add<EquipmentCard>(cardGO);
                card.backdropImage = Add<Image>(cardGO);
                card.itemImage = Add<Image>(Child("Item", cardGO.transform));
                card.labelBackdrop = Add<Image>(Child("LabelBg", cardGO.transform));
                card.label = Label("Label", cardGO.transform, "");
            }
            ui.characterPanels.Add(panel);
        }
        return go;
    }

    static GameObject PauseCutscenePrefab(Transform prefabs) {
        GameObject go = Child("PauseCutscene", prefabs, typeof(Canvas));
        PauseCutsceneUI ui = Add<PauseCutsceneUI>(go);
        // Two Image buttons, Resume and Skip, with no labels.
        ui.resumeButton = Add<Image>(Child("Resume", go.transform));
        ui.skipButton = Add<Image>(Child("Skip", go.transform));
        return go;
    }

    static GameObject SkipCaravanPopupPrefab(Transform prefabs) {
        GameObject go = Child("SkipCaravanPopup", prefabs, typeof(Canvas));
        SkipCaravanPopup popup = Add<SkipCaravanPopup>(go);
        popup.saveButton = Add<Image>(Child("Save", go.transform));
        popup.continueButton = Add<Image>(Child("Continue", go.transform));
        // Only a highlight colour is set here.
        popup.highlightButtonColor = Selected;
        return go;
    }

    /// <summary>The popup shown when player 2's pad is unplugged in game: the co-op popup's layout, opened as a menu.</summary>
    static GameObject ControllerDisconnectedPrefab(Transform prefabs) {
        // Builds a fresh copy of the co-op popup under the holder and renames it, so the two menus
        // are separate objects.
        GameObject go = CoOpPopupPrefab(prefabs);
        go.name = "ControllerDisconnected";
        return go;
    }

    /// <summary>
    /// The data asset's worldMapPrefab (the JSON cannot hold a prefab, so the scene that holds the
    /// prefabs points the loaded asset at it): an area node for each area of AreaLevelData, a level
    /// node for each of its levels, left to right, and the texts and reward icon of the selection.
    /// </summary>
    static GameObject WorldMapPrefab(Transform prefabs) {
        AreaLevelData data = AreaLevelData.GetReference();
        GameObject go = Child("WorldMap", prefabs, typeof(Canvas));
        WorldMapOverlay map = Add<WorldMapOverlay>(go);
        map.defaultLevelMaterial = new Material((Shader)null);
        map.highlightLevelMaterial = new Material((Shader)null);
        map.prefixText = Label("Prefix", go.transform, "");
        map.nameText = Label("Name", go.transform, "");
        map.rewardImages.Add(Add<Image>(Child("Reward", Child("Rewards", go.transform).transform)));
        // Areas sit 4 units apart at y = 1, and their levels 1.5 units apart at y = -1 relative to
        // the area. For area index 1 and level index 2, the area is at x = 4, the level at local x
        // = 3, and the id is (1, 2). Each level node is named after its level's scene.
        for (int i = 0; i < data.areaDatas.Count; i++) {
            GameObject areaGO = Child("Area" + (i + 1), go.transform, typeof(SpriteRenderer));
            areaGO.transform.localPosition = new Vector3(4f * i, 1f, 0f);
            AreaMapNode area = Add<AreaMapNode>(areaGO);
            area.visual = areaGO.GetComponent<SpriteRenderer>();
            for (int j = 0; j < data.areaDatas[i].levelDatas.Count; j++) {
                GameObject levelGO = Child(data.areaDatas[i].levelDatas[j].levelName, areaGO.transform, typeof(SpriteRenderer));
                levelGO.transform.localPosition = new Vector3(1.5f * j, -1f, 0f);
                LevelMapNode level = Add<LevelMapNode>(levelGO);
                level.visual = levelGO.GetComponent<SpriteRenderer>();
                // Both indexes are zero-based, so the first level of the first area is (0, 0).
                level.levelID = new AreaLevelID(i, j);
                level.parentNode = area;
                area.levelNodeOrder.Add(level);
            }
        }
        // The loaded data asset is pointed at this prefab, and the same object is returned.
        data.worldMapPrefab = go;
        return data.worldMapPrefab;
    }

    /// <summary>The endless mode's leaderboard: the run's title and the table's columns.</summary>
    static GameObject LeaderboardPrefab(Transform prefabs) {
        GameObject go = Child("Leaderboard", prefabs, typeof(Canvas));
        EndlessLeaderboardUI board = Add<EndlessLeaderboardUI>(go);
        // The score line plus four column texts, all starting empty.
        board.scoreText = Label("Score", go.transform, "");
        board.rankColumnText = Label("Ranks", go.transform, "");
        board.nameColumnText = Label("Names", go.transform, "");
        board.scoreColumnText = Label("Scores", go.transform, "");
        board.waveColumnText = Label("Waves", go.transform, "");
        board.highlightColor = Selected;   // the new row and the name's cursor
        return go;
    }

    /// <summary>The relic viewer Dumb Kobo opens: the found relics' names and descriptions, and their count.</summary>
    static GameObject RelicViewerPrefab(Transform prefabs) {
        GameObject go = Child("RelicViewer", prefabs, typeof(Canvas));
        RelicViewerUI ui = Add<RelicViewerUI>(go);
        // Two labels, starting empty: the list of relics and the progress count.
        ui.relicsText = Label("Relics", go.transform, "");
        ui.progressText = Label("Progress", go.transform, "");
        return go;
    }

    /// <summary>The tower-defence HUD: the enemy count, the wave's time bar and label, the phase banners.</summary>
    static GameObject EnemyLevelUIPrefab(Transform prefabs) {
        GameObject go = Child("EnemyLevelUI", prefabs, typeof(Canvas));
        EnemyLevelUI ui = Add<EnemyLevelUI>(go);
        ui.enemyIndicator = Child("EnemyIndicator", go.transform, typeof(TextMesh));
        ui.timeBar = Child("TimeBar", go.transform, typeof(Image));
        // The time bar's own Image is the bar, and a child Image is the fill, whose transform the
        // bar gets too.
        ui.countdownBar = Add<ProgressBar>(ui.timeBar);
        ui.countdownBar.barImage = ui.timeBar.GetComponent<Image>();
        ui.countdownBar.fillImage = Add<Image>(Child("Fill", ui.timeBar.transform));
        ui.countdownBar.fillTransform = ui.countdownBar.fillImage.transform;
        ui.waveLabel = Label("Wave", go.transform, "");
        ui.waveLabelTextID = "HUD/Wave";
        ui.waveLabelCountdownTextID = "HUD/WaveCountdown";
        // Each phase banner is a bare child carrying a GUIFlash.
        ui.enemyPhase = Child("EnemyPhase", go.transform, typeof(GUIFlash));
        ui.playerPhase = Child("PlayerPhase", go.transform, typeof(GUIFlash));
        return go;
    }

    // Heroes ----------------------------------------------------------------------------------

    /// <summary>HeroManager with the heroes' prefabs (the Animator stand-in has no state machine, so each
    /// weapon's fire rate, not its clip, ends an attack) and the character menu.</summary>
    static GameObject HeroManagerObject(Transform prefabs) {
        GameObject go = Root("HeroManager");
        HeroManager hm = Add<HeroManager>(go);
        // Stamina is switched on here.
        hm.isStaminaEnabled = true;
        hm.characterMenuPrefab = CharacterMenuPrefab(prefabs);
        // Clu's prefab first, then Bart's. Each is built under the holder together with its weapon
        // and shots.
        hm.heroPrefabs = new[] { HeroInfo(HeroTypes.CLU, CluPrefab(prefabs)), HeroInfo(HeroTypes.BART, BartPrefab(prefabs)) };
        hm.koboCompanionPrefab = KoboCompanionPrefab(prefabs);
        hm.koboVisibilityRanges.Add(new VisibilityRange { showAfterLevel = new AreaLevelID(0, 0), hideAfterLevel = AreaLevelID.None });   // from 1-2, where KOBOData unlocks him
        hm.itemMenuPrefab = ItemMenuPrefab(prefabs);
        hm.buildAreaPrefab = BuildAreaPrefab(prefabs);
        hm.destructIcon = Child("DestructIcon", prefabs, typeof(SpriteRenderer));
        hm.offscreenIndicatorPrefab = OffscreenIndicatorPrefab(prefabs);
        return go;
    }

    /// <summary>The item menu over the hero: eight slots (up, right, down, left, then the diagonals), the item's name and cost.</summary>
    static GameObject ItemMenuPrefab(Transform prefabs) {
        // The item menu prefab: eight slots, plus text meshes for the name and cost and a sprite
        // for the cost icon.
        GameObject go = Child("ItemMenu", prefabs);
        HeroSelectingMenu menu = Add<HeroSelectingMenu>(go);
        HeroItemDisplay[] slots = new HeroItemDisplay[8];
        for (int i = 0; i < slots.Length; i++) {
            GameObject slot = Child("Slot" + i, go.transform);
            // Each slot gets three sprite children, named ItemSprite, GUI_NoResource and
            // SelectIcon, before HeroItemDisplay is added.
            foreach (string part in new[] { "ItemSprite", "GUI_NoResource", "SelectIcon" }) Child(part, slot.transform, typeof(SpriteRenderer));
            slots[i] = Add<HeroItemDisplay>(slot);
        }
        // The slot indexes follow the summary's order: 0 to 3 are up, right, down and left, then 4
        // to 7 are up-right, down-right, down-left and up-left.
        menu.menuUp = slots[0]; menu.menuRight = slots[1]; menu.menuDown = slots[2]; menu.menuLeft = slots[3];
        menu.menuUpRight = slots[4]; menu.menuDownRight = slots[5]; menu.menuDownLeft = slots[6]; menu.menuUpLeft = slots[7];
        menu.itemNameText = Child("Name", go.transform, typeof(TextMesh)).GetComponent<TextMesh>();
        menu.itemCostText = Child("Cost", go.transform, typeof(TextMesh)).GetComponent<TextMesh>();
        menu.itemCostIcon = Child("CostIcon", go.transform, typeof(SpriteRenderer)).GetComponent<SpriteRenderer>();
        return go;
    }

    /// <summary>The 3 x 3 build grid with the item's preview, the fusion's progress bar and effect.</summary>
    static GameObject BuildAreaPrefab(Transform prefabs) {
        GameObject go = Child("BuildArea", prefabs);
        HeroBuildArea area = Add<HeroBuildArea>(go);
        // The tile prefab is a sibling under the holder, not part of the build area.
        area.tilePrefab = Child("Tile", prefabs, typeof(SpriteRenderer));
        // The chained assignment gives the new material to the tile prefab and keeps it, so the
        // nine grid tiles below share the same one.
        Material tileMaterial = area.tilePrefab.GetComponent<SpriteRenderer>().sharedMaterial = new Material((Shader)null);
        area.tilesParent = Child("Tiles", go.transform).transform;
        for (int i = 0; i < 9; i++) {
            GameObject tile = Child("Tile", area.tilesParent, typeof(SpriteRenderer));
            // Tile i goes to (i % 3, i / 3): tile 5 sits at (2, 1), the right of the middle row.
            tile.transform.localPosition = new Vector3(i % 3, i / 3, 0f);
            tile.GetComponent<SpriteRenderer>().sharedMaterial = tileMaterial;
        }
        area.itemPreview = Child("Preview", go.transform, typeof(SpriteRenderer)).GetComponent<SpriteRenderer>();
        // The fusion bar is its own prefab under the holder. Its bar and fill sprites are linked
        // the same way as the wave time bar's images.
        GameObject bar = Child("FusionProgressBar", prefabs, typeof(SpriteRenderer));
        ProgressBar progress = Add<ProgressBar>(bar);
        progress.barSprite = bar.GetComponent<SpriteRenderer>();
        progress.fillSprite = Child("Fill", bar.transform, typeof(SpriteRenderer)).GetComponent<SpriteRenderer>();
        progress.fillTransform = progress.fillSprite.transform;
        area.fusionProgressBarPrefab = bar;
        area.fusionEffectPrefab = Effect("FusionEffect", prefabs);
        return go;
    }

    /// <summary>The arrow at the screen edge pointing at what is off screen: its view, frame, glow and arrow.</summary>
    static GameObject OffscreenIndicatorPrefab(Transform prefabs) {
        GameObject go = Child("OffscreenIndicator", prefabs);
        OffscreenIndicator indicator = Add<OffscreenIndicator>(go);
        // The indicator has its own camera child and several renderer children, each linked by
        // field.
        indicator.renderCamera = Child("Camera", go.transform, typeof(Camera)).GetComponent<Camera>();
        indicator.meshRenderer = Child("View", go.transform, typeof(MeshRenderer)).GetComponent<MeshRenderer>();
        indicator.border = Child("Border", go.transform, typeof(MeshRenderer)).GetComponent<MeshRenderer>();
        indicator.border.material = new Material((Shader)null);
        indicator.glow = Child("Glow", go.transform, typeof(SpriteRenderer)).GetComponent<SpriteRenderer>();
        indicator.arrowTransform = Child("Arrow", go.transform).transform;
        return go;
    }

    static HeroManager.HeroPrefabInfo HeroInfo(HeroTypes type, GameObject prefab) {
        HeroManager.HeroPrefabInfo info = new HeroManager.HeroPrefabInfo();
        info.heroType = type;
        info.heroPrefab = prefab;
        // CLU loads Data/Heroes/CLUData. A missing asset leaves heroData null.
        info.heroData = Resources.Load<HeroData>("Data/Heroes/" + type + "Data");
        return info;
    }

    /// <summary>Body, sprite, animator, health, stamina bar and the hero trigger that finds a partner.</summary>
    static GameObject HeroBody(string name, Transform prefabs) {
        // The body carries the components every hero shares: physics, sprite, animator and audio.
        GameObject go = Child(name, prefabs, typeof(Rigidbody2D), typeof(BoxCollider2D), typeof(SpriteRenderer), typeof(Animator), typeof(HeroAudio));
        go.tag = "Player";
        go.layer = Layers.Player;
        DestructibleHero destructible = Add<DestructibleHero>(go);
        destructible.health = Add<Health>(go);
        // After a hit the hero stays invincible for 1 s.
        destructible.invincibleTime = 1f;
        // The stamina bar, its fill and the charge particle are children of a Stamina child.
        HeroStamina stamina = Add<HeroStamina>(Child("Stamina", go.transform));
        stamina.guiStaminaBar = Child("Bar", stamina.transform, typeof(SpriteRenderer));
        stamina.guiStaminaFill = Child("Fill", stamina.transform, typeof(SpriteRenderer));
        stamina.chargeParticle = Child("Charge", stamina.transform);
        // The hero trigger is a trigger box on a child object, on the PlayerTrigger layer instead
        // of the body's Player layer.
        GameObject trigger = Child("HeroTrigger", go.transform, typeof(BoxCollider2D));
        trigger.layer = Layers.PlayerTrigger;
        trigger.GetComponent<BoxCollider2D>().isTrigger = true;
        // A single-bit mask, 1 shifted by the Player layer number, which is the layer the hero's
        // own body uses.
        Add<HeroTrigger>(trigger).triggerLayer = 1 << Layers.Player;
        return go;
    }

    static T HeroComponent<T>(GameObject body, HeroTypes type) where T : Hero {
        // Added last, after the body's children and weapon already exist. Each hero also gets an
        // empty ItemMenuPosition child at its origin.
        T hero = Add<T>(body);
        hero.thisHeroType = type;
        hero.fireRateOverridesAnimation = true;
        hero.itemMenuPosition = Child("ItemMenuPosition", body.transform).transform;
        return hero;
    }

    static GameObject CluPrefab(Transform prefabs) {
        GameObject go = HeroBody("Clu", prefabs);
        // A second sprite child named RightSprite. The after-image copies the body's own sprite.
        Child("RightSprite", go.transform, typeof(SpriteRenderer));
        Add<AfterImage>(go).sourceSprite = go.GetComponent<SpriteRenderer>();
        // The rifle goes under Clu, and its bullet under the holder.
        RiflePrefab(go.transform, prefabs);
        HeroComponent<HeroClu>(go, HeroTypes.CLU);   // his dash comes with the Dash skill
        return go;
    }

    static GameObject BulletPrefab(Transform prefabs) {
        // A bullet deals 3, or 6 at full charge. There is no damage spread and no crit, and it is
        // destroyed on hit.
        DestructibleWeaponCluRifle damage = Ammo<DestructibleWeaponCluRifle>("Bullet", prefabs, 3);
        damage.fullChargeDamage = 6;
        damage.damageRangePercentage = 0;
        damage.critChance = 0;
        damage.destroyWhenHit = true;
        return damage.gameObject;
    }

    /// <summary>A shot: a trigger body on the heroes' weapon layer that flies as a Projectile and does damage of type T.</summary>
    static T Ammo<T>(string name, Transform prefabs, int damage) where T : DestructibleWeapon {
        // Each shot is a trigger body on the heroes' weapon layer. Projectile is added before T.
        GameObject go = Child(name, prefabs, typeof(Rigidbody2D), typeof(SpriteRenderer), typeof(BoxCollider2D));
        go.layer = Layers.PlayerWeapon;
        go.GetComponent<BoxCollider2D>().isTrigger = true;
        Add<Projectile>(go);
        T weapon = Add<T>(go);
        weapon.attackDamage = damage;
        return weapon;
    }

    static GameObject BartPrefab(Transform prefabs) {
        GameObject go = HeroBody("Bart", prefabs);
        // The same damage and blast as the Wrench entry (4 and 5), built as a separate copy under
        // Bart.
        WrenchPrefab(go.transform, prefabs, "Hammer", 4, 5);
        HeroBart bart = HeroComponent<HeroBart>(go, HeroTypes.BART);
        // The pickup and guard abilities are new ScriptableObject instances owned by this prefab.
        bart.pickupThrowAbility = ScriptableObject.CreateInstance<PickupThrowAbility>();
        bart.pickupAnchor = Child("PickupAnchor", go.transform);
        GameObject swing = Child("WeaponTrigger", go.transform, typeof(BoxCollider2D));
        swing.layer = Layers.PlayerWeapon;
        // The swing box sits 1 unit in front of Bart and is a trigger on the weapon layer.
        swing.transform.localPosition = new Vector3(1f, 0f, 0f);
        swing.GetComponent<BoxCollider2D>().isTrigger = true;
        bart.weaponTrigger = Add<CollisionRelay>(swing);
        // Child made the object self-active, so it has to be switched off explicitly.
        swing.SetActive(false);                                  // the swing animation turns it on
        // The block and block-stun colliders are solid boxes, not triggers, each on its own child.
        bart.blockCollider = Child("Block", go.transform, typeof(BoxCollider2D)).GetComponent<BoxCollider2D>();
        bart.blockStunCollider = Child("BlockStun", go.transform, typeof(BoxCollider2D)).GetComponent<BoxCollider2D>();
        bart.defaultAbilities.Add(ScriptableObject.CreateInstance<GuardAbility>());
        return go;
    }

    /// <summary>A bomb whose blast collider is let go when it goes off.</summary>
    static GameObject GrenadePrefab(Transform prefabs) {
        // The bomb's body collider is solid. Only the Blast child is a trigger.
        GameObject go = Child("Grenade", prefabs, typeof(Rigidbody2D), typeof(SpriteRenderer), typeof(CircleCollider2D));
        go.layer = Layers.PlayerWeapon;
        Add<Projectile>(go);
        BombNormalTrigger bomb = Add<BombNormalTrigger>(go);
        GameObject blast = Child("Blast", go.transform, typeof(CircleCollider2D));
        blast.layer = Layers.PlayerWeapon;
        bomb.explodeCollider = blast.GetComponent<CircleCollider2D>();
        bomb.explodeCollider.isTrigger = true;
        // The blast collider starts disabled, so it hits nothing until the bomb enables it.
        bomb.explodeCollider.enabled = false;
        DestructibleWeapon damage = Add<DestructibleWeapon>(blast);
        // The default blast damage. WrenchPrefab overwrites it with each weapon's own value.
        damage.attackDamage = 5;
        damage.damageRangePercentage = 0;
        return go;
    }

    /// <summary>Kobo, the companion who follows player 1's hero (and flies to his post in tower defence).</summary>
    static GameObject KoboCompanionPrefab(Transform prefabs) {
        GameObject go = Child("Kobo", prefabs, typeof(SpriteRenderer), typeof(Animator));
        KoboCompanion kobo = Add<KoboCompanion>(go);
        kobo.npcType = HeroTypes.KOBO;
        kobo.animator = go.GetComponent<Animator>();
        // Kobo follows one unit behind and one unit above.
        kobo.followOffset = new Vector2(-1f, 1f);
        kobo.tdCinematic = Add<TowerDefenseCinematic>(go);   // turned on at his post; shows nothing more here
        kobo.tdCinematic.useCameraFocus = false;
        return go;
    }

    // Weapons ---------------------------------------------------------------------------------

    /// <summary>The weapons' prefabs, served at the resource paths that the weapon data name.</summary>
    static void WeaponPrefabs(Transform prefabs) {
        // Every call builds new objects, so the Rifle registered here and the rifle under Clu are
        // separate prefabs, each with its own bullet.
        Resources.Register("Prefabs/Weapons/Rifle", RiflePrefab(prefabs, prefabs));
        // The bow and the longbow differ only in speed (15 or 20), full-charge speed (25 or 35)
        // and arrow damage (3 or 4).
        Resources.Register("Prefabs/Weapons/Bow", BowPrefab(prefabs, "Bow", 15f, 25f, 3));
        Resources.Register("Prefabs/Weapons/Longbow", BowPrefab(prefabs, "Longbow", 20f, 35f, 4));
        Resources.Register("Prefabs/Weapons/Wrench", WrenchPrefab(prefabs, prefabs, "Wrench", 4, 5));
        Resources.Register("Prefabs/Weapons/HeavyWrench", WrenchPrefab(prefabs, prefabs, "HeavyWrench", 6, 7));
        Resources.Register("Prefabs/Weapons/Shotgun", SwipePrefab(prefabs, "Shotgun", 5));
        Resources.Register("Prefabs/Weapons/Claws", SwipePrefab(prefabs, "Claws", 2));
        Resources.Register("Prefabs/Weapons/SharpClaws", SwipePrefab(prefabs, "SharpClaws", 3));
    }

    /// <summary>Clu's rifle, under parent (his prefab is made with one).</summary>
    static GameObject RiflePrefab(Transform parent, Transform prefabs) {
        HeroWeaponCluRifle rifle = Add<HeroWeaponCluRifle>(Child("Rifle", parent));
        rifle.ammoPrefab = BulletPrefab(prefabs);
        rifle.bulletSpeed = 20f;
        rifle.bulletExistTime = 1f;
        // Fires every 0.2 s at 0.5 stamina a shot, with a 1 s full charge.
        rifle.normalFireRate = 0.2f;
        rifle.staminaAttackCost = 0.5f;
        rifle.fullChargeTime = 1f;
        return rifle.gameObject;
    }

    /// <summary>A bow and its arrow, which sticks in what its head hits.</summary>
    static GameObject BowPrefab(Transform prefabs, string name, float speed, float fullChargeSpeed, int damage) {
        HeroWeaponCluBow bow = Add<HeroWeaponCluBow>(Child(name, prefabs));
        bow.bulletSpeed = speed;
        bow.fullchargeBulletSpeed = fullChargeSpeed;
        bow.bulletExistTime = 1f;
        bow.normalFireRate = 0.3f;
        bow.staminaAttackCost = 0.5f;
        bow.fullChargeTime = 1f;
        DestructibleWeaponCluBow arrow = Ammo<DestructibleWeaponCluBow>(name + "Arrow", prefabs, damage);
        GameObject arrowGO = arrow.gameObject;
        arrow.damageRangePercentage = 0;
        arrow.critChance = 0;
        arrow.whatIsGround = Layers.GroundMask;
        // The arrow's head is a separate physics child on the weapon layer. Its collision relay is
        // how the arrow learns what the head hit.
        GameObject head = Child("Head", arrowGO.transform, typeof(Rigidbody2D), typeof(BoxCollider2D));
        head.layer = Layers.PlayerWeapon;
        arrow.bowHeadRigidbody = head.GetComponent<Rigidbody2D>();
        arrow.arrowHeadRelay = Add<CollisionRelay>(head);
        // An empty child at the arrow's origin serves as the particle anchor.
        arrow.particleAnchor = Child("Particles", arrowGO.transform).transform;
        bow.ammoPrefab = arrowGO;
        return bow.gameObject;
    }

    /// <summary>Bart's hammer, under parent: a swing through his weapon trigger hits and repairs, and a charged swing throws a grenade.</summary>
    static GameObject WrenchPrefab(Transform parent, Transform prefabs, string name, int damage, int blastDamage) {
        GameObject go = Child(name, parent);
        go.layer = Layers.PlayerWeapon;
        HeroWeaponBartGrenade hammer = Add<HeroWeaponBartGrenade>(go);
        hammer.grenadePrefab = GrenadePrefab(prefabs);
        // Reaches the blast by its child name "Blast" from GrenadePrefab. Renaming that child
        // would make Find return null and this line throw.
        hammer.grenadePrefab.transform.Find("Blast").GetComponent<DestructibleWeapon>().attackDamage = blastDamage;
        hammer.grenadeSpeed = 10f;
        hammer.fullchargeGrenadeSpeed = 20f;
        // The grenade flies at 10, or 20 at full charge, and lasts 0.5 s.
        hammer.grenadeExistTime = 0.5f;
        hammer.normalFireRate = 0.3f;
        hammer.staminaAttackCost = 0.5f;
        hammer.fullChargeTime = 1f;
        hammer.destructible = Add<DestructibleWeaponBart>(go);
        hammer.destructible.attackDamage = damage;
        hammer.destructible.damageRangePercentage = 0;
        hammer.destructible.isDestroyByGround = false;             // a mace stays out through the swing
        hammer.healTrigger = Add<HealTrigger>(Child("Repair", go.transform));   // the swing repairs buildings and traps it hits
        // Each repairing swing heals 3.
        hammer.healTrigger.healAmount = 3;
        return go;
    }

    /// <summary>A close-range weapon whose blast field in front of the hero lasts one attack; a full charge leaves a shield.</summary>
    static GameObject SwipePrefab(Transform prefabs, string name, int damage) {
        HeroWeaponBartShotgun weapon = Add<HeroWeaponBartShotgun>(Child(name, prefabs));
        weapon.normalFireRate = 0.3f;
        weapon.staminaAttackCost = 0.5f;
        weapon.fullChargeTime = 1f;
        // The blast field and the shield are built under the holder, beside the weapon rather than
        // under it.
        GameObject field = Child(name + "Blast", prefabs, typeof(BoxCollider2D));
        field.layer = Layers.PlayerWeapon;
        field.GetComponent<BoxCollider2D>().isTrigger = true;
        DestructibleWeapon blast = Add<DestructibleWeapon>(field);
        blast.attackDamage = damage;
        blast.damageRangePercentage = 0;
        blast.critChance = 0;
        blast.isDestroyByGround = false;
        weapon.ammoPrefab = field;
        // The shield is a plain box collider, not set as a trigger here.
        weapon.chargeAttackField = Child(name + "Shield", prefabs, typeof(BoxCollider2D));
        return weapon.gameObject;
    }

    // Buildable items ---------------------------------------------------------------------------

    /// <summary>The buildable items' prefabs, served at the resource paths that the skill data name.</summary>
    static void ItemPrefabs(Transform prefabs) {
        // The Turret gets 20 HP, 5 damage and a single barrel at 0°.
        Resources.Register("Prefabs/Items/Turret", TurretPrefab(prefabs, "Turret", 20, 5, 0f));
        Resources.Register("Prefabs/Items/SpikeTrap", SpikeTrapPrefab(prefabs));
        Resources.Register("Prefabs/Items/Block", BlockPrefab(prefabs));
        // The SpikeTurret gets 30 HP and 4 damage. Its three barrels at 0°, 20° and -20° each fire
        // a shot, so one volley is three shots.
        Resources.Register("Prefabs/Items/SpikeTurret", TurretPrefab(prefabs, "SpikeTurret", 30, 4, 0f, 20f, -20f));
        Resources.Register("Prefabs/Items/HealFlower", HealFlowerPrefab(prefabs));
    }

    /// <summary>A placed item's body: it falls and stands on the ground, and its building has health.</summary>
    static GameObject ItemBody(string name, Transform prefabs, int layer, int hp) {
        // The body carries the item's health and the building destructible that points at it. The
        // layer comes from the caller.
        GameObject go = Child(name, prefabs, typeof(Rigidbody2D), typeof(BoxCollider2D), typeof(SpriteRenderer));
        go.layer = layer;
        // The material is shared, not copied per renderer.
        go.GetComponent<SpriteRenderer>().sharedMaterial = new Material((Shader)null);   // a sprite's default material
        Health health = Add<Health>(go);
        health.maxHP = hp;
        Add<DestructibleBuilding>(go).health = health;
        return go;
    }

    /// <summary>A turret that shoots what comes into the view field in front of it, a shot a barrel (each at its angle).</summary>
    static GameObject TurretPrefab(Transform prefabs, string name, int hp, int damage, params float[] barrelAngles) {
        GameObject go = ItemBody(name, prefabs, Layers.Building, hp);
        Turret turret = Add<Turret>(go);
        // The Animator is added here, after the turret component, and linked to it.
        turret.anim = Add<Animator>(go);
        DestructibleWeapon shot = Ammo<DestructibleWeapon>(name + "Bullet", prefabs, damage);
        shot.destroyWhenHit = true;
        turret.weaponbullet = shot.gameObject;
        // Every barrel fires at speed 10.
        foreach (float angle in barrelAngles) turret.fireInfos.Add(new Turret.FireInfo { fireAngle = angle, fireSpeed = 10f });
        GameObject view = Child("ViewField", go.transform, typeof(BoxCollider2D));
        // The view box, 5 by 2 and centred 3 units ahead, covers from 0.5 to 5.5 units in front
        // and 1 unit up and down.
        view.transform.localPosition = new Vector3(3f, 0f, 0f);
        view.GetComponent<BoxCollider2D>().size = new Vector2(5f, 2f);
        turret.viewField = Add<ViewField>(view);
        // A single-bit mask for the Enemy layer.
        turret.viewField.whatIsTarget = 1 << Layers.Enemy;
        return go;
    }

    /// <summary>A trap whose spikes hurt the enemies that walk over it.</summary>
    static GameObject SpikeTrapPrefab(Transform prefabs) {
        // The trap body has 20 HP. Its spikes child deals 2 on the weapon layer.
        GameObject go = ItemBody("SpikeTrap", prefabs, Layers.Trap, 20);
        Add<Trap>(go);
        GameObject spikes = Child("Spikes", go.transform, typeof(BoxCollider2D));
        spikes.layer = Layers.PlayerWeapon;
        spikes.GetComponent<BoxCollider2D>().isTrigger = true;
        DestructibleWeapon damage = Add<DestructibleWeapon>(spikes);
        damage.attackDamage = 2;
        damage.isDestroyByGround = false;                           // they stay out on the ground
        return go;
    }

    /// <summary>A wall that holds enemies back until they break it.</summary>
    static GameObject BlockPrefab(Transform prefabs) {
        // A wall with 40 HP and no other parts.
        GameObject go = ItemBody("Block", prefabs, Layers.Building, 40);
        Add<Block>(go);
        return go;
    }

    /// <summary>A flower whose area, turned on once it is built, heals the buildings and heroes in it.</summary>
    static GameObject HealFlowerPrefab(Transform prefabs) {
        // The flower has 15 HP. Its area is a circle of radius 2 that heals 1, and restores 1
        // stamina, at a rate of 1.
        GameObject go = ItemBody("HealFlower", prefabs, Layers.Building, 15);
        HealBlock flower = Add<HealBlock>(go);
        GameObject area = Child("HealArea", go.transform, typeof(CircleCollider2D), typeof(SpriteRenderer));
        CircleCollider2D circle = area.GetComponent<CircleCollider2D>();
        circle.isTrigger = true;
        circle.radius = 2f;
        // The circle and its sprite start off, so the area neither heals nor shows until the
        // flower enables them.
        circle.enabled = false;
        flower.slowTrigger = circle;
        flower.slowSprite = area.GetComponent<SpriteRenderer>();
        flower.slowSprite.enabled = false;
        HealBlockTrigger heal = Add<HealBlockTrigger>(area);
        heal.healCollider = circle;
        heal.healAmount = 1;
        heal.healStamina = 1f;
        heal.healRate = 1f;
        return go;
    }

    /// <summary>Four choices around the hero: up, right, down, left.</summary>
    static GameObject CharacterMenuPrefab(Transform prefabs) {
        GameObject go = Child("CharacterMenu", prefabs);
        // The character menu prefab, with no vignette.
        CharacterMenu menu = Add<CharacterMenu>(go);
        menu.useVignette = false;
        // The choices go into the list in the order Up, Right, Down, Left, so index 0 is up.
        foreach (string name in new[] { "Up", "Right", "Down", "Left" }) {
            CharacterMenuChoice choice = Add<CharacterMenuChoice>(Child(name, go.transform));
            choice.spriteRenderer = Add<SpriteRenderer>(choice.gameObject);
            choice.selectedIcon = Child("Selected", choice.transform);
            menu.choices.Add(choice);
        }
        return go;
    }

    // Enemies ---------------------------------------------------------------------------------

    /// <summary>The wave enemies' prefabs, served at the resource paths that the bursts of the wave data name.</summary>
    static void EnemyPrefabs(Transform prefabs) {
        // Each enemy prefab is built under the holder and registered at its path.
        Resources.Register("Prefabs/Enemies/SpearSoldier", SpearSoldierPrefab(prefabs));
        Resources.Register("Prefabs/Enemies/Bat", BatPrefab(prefabs));
    }

    /// <summary>An enemy's body on the Enemy layer: its health, the destructible the heroes' hits land on, and its species T.</summary>
    static T EnemyBody<T>(string name, Transform prefabs, int hp) where T : Enemy {
        // The body's layer and tag mark it as an enemy. The species component T is added last,
        // after its health and destructible.
        GameObject go = Child(name, prefabs, typeof(Rigidbody2D), typeof(Animator), typeof(SpriteRenderer), typeof(BoxCollider2D));
        go.layer = Layers.Enemy;
        go.tag = Tag.Enemy;
        Health health = Add<Health>(go);
        health.maxHP = hp;
        Add<DestructibleEnemy>(go).health = health;
        return Add<T>(go);
    }

    /// <summary>A view field at offset from the enemy, seeing the heroes and their buildings.</summary>
    static ViewField EnemyView(string name, Transform enemy, Vector2 offset, Vector2 size) {
        // The offset is local to the enemy. The box is a trigger of the given size.
        GameObject go = Child(name, enemy, typeof(BoxCollider2D));
        go.transform.localPosition = offset;
        go.GetComponent<BoxCollider2D>().size = size;
        go.GetComponent<BoxCollider2D>().isTrigger = true;
        ViewField view = Add<ViewField>(go);
        // Two bits are set: one for the Player layer and one for the Building layer.
        view.whatIsTarget = (1 << Layers.Player) | (1 << Layers.Building);
        return view;
    }

    /// <summary>The ground bursts' spear soldier: it walks on its foot and attacks what comes into view in front; turns to what it sees behind.</summary>
    static GameObject SpearSoldierPrefab(Transform prefabs) {
        // The soldier has 3 HP and its foot circle is half a unit below its centre. The front
        // view, 2 wide at +1.5, covers 0.5 to 2.5 ahead. The rear view, 3 wide at -2, covers 0.5
        // to 3.5 behind.
        EnemySoldierSpear1 soldier = EnemyBody<EnemySoldierSpear1>("SpearSoldier", prefabs, 3);
        Child("Foot", soldier.transform, typeof(CircleCollider2D)).transform.localPosition = new Vector3(0f, -0.5f, 0f);
        soldier.frontViewField = EnemyView("FrontView", soldier.transform, new Vector2(1.5f, 0f), new Vector2(2f, 2f));
        soldier.rearViewField = EnemyView("RearView", soldier.transform, new Vector2(-2f, 0f), new Vector2(3f, 2f));
        return soldier.gameObject;
    }

    /// <summary>The flying bursts' bat: spawned awake, it flies on and chases the closest target in front of it.</summary>
    static GameObject BatPrefab(Transform prefabs) {
        // The bat has 2 HP. Its front view, 6 by 6 at +3, covers 0 to 6 ahead and 3 up and down.
        // Its dive view, 2 by 6 at -3, covers 1 to either side and 0 to 6 below.
        EnemyFollowingBat bat = EnemyBody<EnemyFollowingBat>("Bat", prefabs, 2);
        bat.frontViewField = EnemyView("FrontView", bat.transform, new Vector2(3f, 0f), new Vector2(6f, 6f));
        bat.diveViewField = EnemyView("DiveView", bat.transform, new Vector2(0f, -3f), new Vector2(2f, 6f));
        return bat.gameObject;
    }

    // Building blocks (the tests build their scenes' objects with them too) ---------------------

    /// <summary>A scene root, inactive until the whole scene is built.</summary>
    public static GameObject Root(string name, params Type[] components) {
        // Components are added after the object is switched off, so none of them wakes until the
        // root is activated.
        GameObject go = new GameObject(name);
        go.SetActive(false);
        foreach (Type t in components) Defaults(go.AddComponent(t));
        return go;
    }

    /// <summary>
    /// Parenting with worldPositionStays false puts the new object at its parent's origin. The
    /// object ends up self-active, so it wakes when its nearest inactive ancestor is activated.
    /// </summary>
    public static GameObject Child(string name, Transform parent, params Type[] components) {
        GameObject go = new GameObject(name);
        go.SetActive(false);
        go.transform.SetParent(parent, false);
        // Under an active parent the object goes live at once. Each component added after this
        // then wakes inside AddComponent, before Defaults and the caller fill its fields. Under
        // SetUp's inactive roots and holder, waking waits for the root.
        go.SetActive(true);
        foreach (Type t in components) Defaults(go.AddComponent(t));
        return go;
    }

    public static Text Label(string name, Transform parent, string text) {
        // The label is a child object with a Text and the shared font. Program's screen print
        // shows it once it is active and its text is not empty.
        Text label = Add<Text>(Child(name, parent));
        label.text = text;
        label.font = Sans;
        return label;
    }

    public static T Add<T>(GameObject go) where T : Component {
        // Defaults runs right after the component is added, so callers find strings, lists and
        // arrays already set when they fill fields.
        T c = go.AddComponent<T>();
        Defaults(c);
        return c;
    }

    /// <summary>
    /// As a scene file loads: serialized lists, arrays, strings and serializable classes of the
    /// game's components are never null, only empty.
    /// </summary>
    static void Defaults(object o, int depth = 0) {
        // Only types from the assembly holding GameManager are walked. The walk goes from the
        // object's own type up through its bases and stops at the first base from another
        // assembly.
        Assembly game = typeof(GameManager).Assembly;
        for (Type t = o.GetType(); t != null && t.Assembly == game; t = t.BaseType) {
            foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
                // Readonly fields and fields marked NonSerialized are skipped, as are non-public
                // fields without SerializeField. This matches what a scene file would store.
                if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false)) continue;
                if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), false)) continue;
                // Only null fields are filled. A field the component's own initializer set, such
                // as a fixed-length array or a list with entries, is left as it is.
                if (f.GetValue(o) != null) continue;
                Type ft = f.FieldType;
                // Strings become empty, arrays become zero-length arrays of their element type,
                // and a List of T becomes a new empty list.
                if (ft == typeof(string)) f.SetValue(o, "");
                else if (ft.IsArray) f.SetValue(o, Array.CreateInstance(ft.GetElementType(), 0));
                else if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>)) f.SetValue(o, Activator.CreateInstance(ft));
                else if (depth < 4 && ft.IsClass && ft.IsDefined(typeof(SerializableAttribute), false)
                        && !typeof(UnityEngine.Object).IsAssignableFrom(ft) && ft.GetConstructor(Type.EmptyTypes) != null) {
                    // A serializable class with a parameterless constructor is created and filled
                    // the same way. The depth limit of 4 stops a class that contains its own type
                    // from nesting forever.
                    object v = Activator.CreateInstance(ft);
                    Defaults(v, depth + 1);
                    f.SetValue(o, v);
                }
            }
        }
    }
}

/// <summary>
/// Plays the title camera's animation clip: the Animator stand-in keeps no clips, so the clip's
/// events are sent here at their times once the title screen turns the animator on.
/// </summary>
public class TitleCameraClip : MonoBehaviour {
    /// <summary>
    /// The same Animator the TitleScreen was given. Its enabled flag is the only thing read from
    /// it.
    /// </summary>
    public Animator animator;
    /// <summary>
    /// Event i fires once the summed time reaches eventTimes[i]. The array needs at least as many
    /// entries as there are events, and each event waits for every earlier one.
    /// </summary>
    public float[] eventTimes = { 0.5f, 3f, 5.5f, 6.5f };
    /// <summary>
    /// The messages sent, in order. SendMessage reaches each component on this camera object that
    /// has a method of that name.
    /// </summary>
    static readonly string[] s_events = { "GutsLogoEvent", "HumbleLogoEvent", "AegisLogoEvent", "ShowTitleEvent" };
    float _time;
    /// <summary>
    /// The index of the next event to fire. Once it reaches the event count, Update only adds time.
    /// </summary>
    int _next;

    void Update() {
        if (!animator.enabled) return;
        // Several events can fire in one frame. At time 0, a 4 s frame reaches 4 and fires the
        // first two events (0.5 and 3), leaving the third for a later frame.
        _time += Time.deltaTime;
        while (_next < s_events.Length && _time >= eventTimes[_next]) gameObject.SendMessage(s_events[_next++]);
    }
}
