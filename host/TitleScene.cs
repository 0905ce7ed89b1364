// The title scene, written out as its scene file would hold it: the objects that start the game
// (the managers), the title screen and the menu prefabs that MenuManager opens from it. Every
// object is built inactive with its fields filled, then woken, as a scene load does. Blank
// Images stand in for art; Texts hold the labels.
using System;
using System.Collections.Generic;
using System.Reflection;
using PixelCrushers.DialogueSystem;
using UnityEngine;
using UnityEngine.UI;

public static class TitleScene {
    public const string Name = "TitleScreen";
    public const string TutorialScene = "Tutorial";
    public const string EndlessScene = "Endless";

    static readonly Color Selected = Color.yellow;
    static readonly Color Unselected = Color.white;
    static readonly Color Locked = Color.gray;

    /// <summary>The scene's set-up (registered with SceneManager by Program).</summary>
    public static void SetUp() {
        // Assets (prefabs) are not scene objects: they sit under an inactive holder that stays loaded.
        GameObject prefabs = Root("Prefabs");
        UnityEngine.Object.DontDestroyOnLoad(prefabs);

        // Woken in this order: DialogController keeps HeroManager.S from its Awake.
        List<GameObject> roots = new List<GameObject>();
        roots.Add(Root("HeroManager", typeof(HeroManager)));
        roots.Add(Managers(prefabs.transform));
        roots.Add(MenuManagerObject(prefabs.transform));
        roots.Add(GuiDisplay());
        roots.Add(ButtonGlyphs());
        roots.Add(Root("DLCManager", typeof(DLCManager)));
        roots.Add(CameraManagerObject());
        TitleScreenObject(roots);
        foreach (GameObject go in roots) go.SetActive(true);
    }

    // Managers --------------------------------------------------------------------------------

    static GameObject Managers(Transform prefabs) {
        GameObject go = Root("GameManager");
        // Rewired's manager wakes first: the game's InputManager reads its players in Awake.
        Rewired.InputManager rewired = Add<Rewired.InputManager>(go);
        foreach (InputActionID id in Enum.GetValues(typeof(InputActionID))) {
            rewired.userData.actions.Add(new Rewired.InputAction((int)id, id.ToString()));
        }
        // The keyboard's default UI map (category 1); the bottom bar names its keys.
        Rewired.KeyboardMap ui = new Rewired.KeyboardMap(InputManager.kCategoryUI, 0);
        ui.ReplaceOrCreateElementMap(new Rewired.ElementAssignment((int)KeyCode.Return, (int)InputActionID.UISubmit, Rewired.Pole.Positive));
        ui.ReplaceOrCreateElementMap(new Rewired.ElementAssignment((int)KeyCode.Escape, (int)InputActionID.UICancel, Rewired.Pole.Positive));
        ui.ReplaceOrCreateElementMap(new Rewired.ElementAssignment((int)KeyCode.Tab, (int)InputActionID.UIToggle, Rewired.Pole.Positive));
        rewired.userData.defaultMaps.Add(ui);
        GameManager gm = Add<GameManager>(go);
        gm.characterJumpControll = true; // as the prefab sets it: the heroes may jump
        foreach (DifficultyMode mode in new[] { DifficultyMode.Normal, DifficultyMode.Hard, DifficultyMode.Insane }) {
            DifficultySettings settings = new DifficultySettings();
            settings.difficulty = mode;
            gm.difficultySettings.Add(settings);
        }
        Add<InputManager>(go);
        Add<MusicManager>(go);
        Add<PlatformManager>(go);
        Add<MetricsManager>(go);
        DataManager data = Add<DataManager>(go);
        data.areaLevelData = AreaLevelData.GetReference();
        data.sharedHeroData = Resources.Load<SharedHeroData>("Data/Heroes/SharedHeroData");
        data.shopData = Resources.Load<ShopData>("Data/ShopData");
        data.relicData = Resources.Load<RelicData>("Data/RelicData");
        data.savingTextID = "SaveSlots/Saving";
        data.relicsProgressTextID = "SaveSlots/RelicsProgress";
        data.normalDifficultyTextID = "Difficulty/Normal";
        data.hardDifficultyTextID = "Difficulty/Hard";
        data.insaneDifficultyTextID = "Difficulty/Insane";

        PoolManager pool = Add<PoolManager>(Child("PoolManager", go.transform));
        pool.skipPlayerPhaseTrigger = Child("SkipPlayerPhaseTrigger", prefabs);
        Add<SkipPlayerPhaseTrigger>(pool.skipPlayerPhaseTrigger);

        GameObject dialogue = Child("Dialogue Manager", go.transform);
        DialogueSystemController dsc = Add<DialogueSystemController>(dialogue);
        dsc.initialDatabase = Resources.Load<DialogueDatabase>("Dialogue/DialogueDatabase");
        dsc.displaySettings.localizationSettings.language = "en";
        dsc.displaySettings.localizationSettings.localizedText = Resources.Load<LocalizedTextTable>("Dialogue/LocalizedText");
        DialogController dc = Add<DialogController>(dialogue);
        dc.canvasPrefab = DialogueCanvas(prefabs);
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
        return go;
    }

    static GameObject DialogueCanvas(Transform prefabs) {
        GameObject go = Child("DialogueCanvas", prefabs, typeof(Canvas));
        GameObject ui = Child("DialogueUI", go.transform);
        AegisDialogueUI dialogueUI = Add<AegisDialogueUI>(ui);
        AegisDialogueUI.DialogueControls d = dialogueUI.dialogue;
        d.panel = Child("Dialogue", ui.transform);
        d.npcSubtitle.panel = Child("Subtitle", d.panel.transform);
        d.npcSubtitle.portraitName = Label("Name", d.npcSubtitle.panel.transform, "");
        d.npcSubtitle.line = Label("Line", d.npcSubtitle.panel.transform, "");
        d.npcSubtitle.panel.SetActive(false);
        d.responseMenu.panel = Child("Responses", d.panel.transform);
        for (int i = 0; i < 3; i++) d.responseMenu.buttons.Add(Label("Response" + i, d.responseMenu.panel.transform, ""));
        d.responseMenu.panel.SetActive(false);
        d.panel.SetActive(false);
        dialogueUI.wordBubbleImages.Add(Add<Image>(Child("WordBubble", d.npcSubtitle.panel.transform)));
        dialogueUI.alertText = Label("Alert", ui.transform, "");
        dialogueUI.alertText.gameObject.SetActive(false);
        dialogueUI.emphasisColors.Add(Color.yellow);
        return go;
    }

    static GameObject MenuManagerObject(Transform prefabs) {
        GameObject go = Root("MenuManager");
        MenuManager mm = Add<MenuManager>(go);
        mm.loadingScreenPrefab = LoadingScreen(prefabs);
        mm.hudCanvasPrefab = Hud(prefabs);
        mm.menuInfos.Add(Menu(MenuType.SaveLoadMenu, SaveLoadMenu(prefabs)));
        mm.menuInfos.Add(Menu(MenuType.CoOpPopup, CoOpPopupPrefab(prefabs)));
        mm.menuInfos.Add(Menu(MenuType.DifficultyPopup, DifficultyPopupPrefab(prefabs)));
        mm.menuInfos.Add(Menu(MenuType.Settings, SettingsPrefab(prefabs)));
        mm.outScreenMenuPoint = Child("OutScreenMenuPoint", go.transform).transform;
        return go;
    }

    static MenuManager.MenuInfo Menu(MenuType type, GameObject prefab) {
        MenuManager.MenuInfo info = new MenuManager.MenuInfo();
        info.menuType = type;
        info.displayName = type.ToString();
        info.menuPrefab = prefab;
        return info;
    }

    static GameObject GuiDisplay() {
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
        gui.displayableResourceTypes.AddRange(new[] { ResourceTypes.Mana, ResourceTypes.RESOURCE_OFFENSE });
        GameObject curtainGO = Child("EndCurtain", cam.transform, typeof(MeshRenderer));
        MeshRenderer mesh = curtainGO.GetComponent<MeshRenderer>();
        mesh.material = new Material((Shader)null);
        mesh.material.color = new Color(0f, 0f, 0f, 0f); // clear until a fade covers the screen
        CurtainUI curtain = Add<CurtainUI>(curtainGO);
        curtain.meshRenderer = mesh;
        gui.endCurtain = curtain;
        return go;
    }

    static GameObject ButtonGlyphs() {
        GameObject go = Root("ButtonGUIManager");
        Add<ButtonGUIManager>(go);
        return go;
    }

    static GameObject CameraManagerObject() {
        GameObject go = Root("CameraManager");
        CameraManager cm = Add<CameraManager>(go);
        cm.cameraMain = GameCamera<CameraMain>("MainCamera", go.transform);
        cm.cameraDiagonal = GameCamera<CameraDiagonal>("DiagonalCamera", go.transform);
        cm.heroMiddlePoint = Add<HeroMiddlePoint>(Child("HeroMiddlePoint", go.transform));
        return go;
    }

    static T GameCamera<T>(string name, Transform parent) where T : CameraMain {
        GameObject go = Child(name, parent, typeof(Camera));
        go.transform.position = new Vector3(0f, 0f, -20f);
        T cam = Add<T>(go);
        cam.camera = go.GetComponent<Camera>();
        cam.maxZ = -20f;   // the zoom range the camera moves in, as the prefab sets it
        cam.minZ = -30f;
        cam.blackBG = Add<SpriteRenderer>(Child("BlackBG", go.transform));
        return cam;
    }

    // Title screen ----------------------------------------------------------------------------

    static void TitleScreenObject(List<GameObject> roots) {
        GameObject go = Root("TitleScreen", typeof(Canvas), typeof(CanvasGroup));
        TitleScreen title = Add<TitleScreen>(go);
        title.canvasGroup = go.GetComponent<CanvasGroup>();
        title.logoDuration = 1f;
        title.canvasFadeDuration = 0.5f;
        title.defaultColor = Unselected;
        title.selectedColor = Selected;
        title.lockedColor = Locked;
        title.gutsLogoFade = Logo("GutsLogo", go.transform);
        title.humbleLogoFade = Logo("HumbleLogo", go.transform);
        title.aegisLogoFade = Logo("AegisLogo", go.transform);
        title.titleGroup = Child("TitleGroup", go.transform);
        title.defaultArt = Add<Image>(Child("TitleArt", title.titleGroup.transform)).gameObject;
        title.bonusArt = Add<Image>(Child("BonusTitleArt", title.titleGroup.transform)).gameObject;
        LocalizeUITextMulti localize = Add<LocalizeUITextMulti>(go);

        title.startParent = Child("Start", title.titleGroup.transform);
        Add<FadeIn>(title.startParent).fadeDuration = 0.5f;
        Localized(localize, Label("PressStart", title.startParent.transform, "Press any button"), "Title/PressStart");

        title.optionsParent = Child("Options", title.titleGroup.transform);
        TitleScreen.TitleScreenOptionType[] types = {
            TitleScreen.TitleScreenOptionType.Story, TitleScreen.TitleScreenOptionType.Tutorial,
            TitleScreen.TitleScreenOptionType.Endless, TitleScreen.TitleScreenOptionType.Settings,
            TitleScreen.TitleScreenOptionType.Quit };
        foreach (TitleScreen.TitleScreenOptionType type in types) {
            TitleScreen.TitleScreenOption option = new TitleScreen.TitleScreenOption();
            option.optionType = type;
            option.label = Label(type.ToString(), title.optionsParent.transform, type.ToString());
            Localized(localize, option.label, "Title/" + type);
            if (type == TitleScreen.TitleScreenOptionType.Tutorial) option.levelToLoad = TutorialScene;
            if (type == TitleScreen.TitleScreenOptionType.Endless) option.levelToLoad = EndlessScene;
            title.options.Add(option);
        }

        // The camera whose animation plays the intro; its clip's events show the logos and the title.
        GameObject cam = Root("TitleCamera", typeof(Camera));
        cam.transform.position = new Vector3(0f, 0f, title.cameraZ);
        Animator animator = Add<Animator>(cam);
        animator.enabled = false;
        title.cameraAnimator = animator;
        Add<TitleScreenCamera>(cam).titleScreen = title;
        Add<TitleCameraClip>(cam).animator = animator;
        title.cameraFocusPoint = Child("FocusPoint", go.transform);

        roots.Add(go);
        roots.Add(cam);
    }

    static FadeIn Logo(string name, Transform parent) {
        GameObject go = Child(name, parent);
        Add<Image>(go);
        FadeIn fade = Add<FadeIn>(go);
        fade.fadeDuration = 0.5f;
        Label(name + "Text", go.transform, name);
        return fade;
    }

    static void Localized(LocalizeUITextMulti localize, Text text, string fieldName) {
        LocalizeUITextMulti.Entry entry = new LocalizeUITextMulti.Entry();
        entry.text = text;
        entry.fieldName = fieldName;
        localize.entries.Add(entry);
    }

    // Prefabs ---------------------------------------------------------------------------------

    static GameObject LoadingScreen(Transform prefabs) {
        GameObject go = Child("LoadingScreen", prefabs, typeof(Canvas));
        Add<LoadingScreenUI>(go);
        Label("Loading", go.transform, "Loading...");
        return go;
    }

    static GameObject Hud(Transform prefabs) {
        GameObject go = Child("HUDCanvas", prefabs, typeof(Canvas));

        GameObject topGO = Child("TopBar", go.transform);
        TopBarUI top = Add<TopBarUI>(topGO);
        top.portraitsAnchor = Child("Portraits", topGO.transform);
        top.playerHealth = Add<HeroGUI>(Child("PlayerHealth", topGO.transform));
        top.towerHealth = Add<TowerHealthUI>(Child("TowerHealth", topGO.transform));
        top.resourcesPanel = Child("Resources", topGO.transform);
        top.resourceUI = Add<ResourceUI>(Child("ResourceUI", top.resourcesPanel.transform));
        top.resourceUI.resourceType = ResourceTypes.Mana;
        top.leftShoulder = Child("LB", topGO.transform);
        top.rightShoulder = Child("RB", topGO.transform);
        top.leftShoulderIcon = Add<Image>(Child("Icon", top.leftShoulder.transform));
        top.rightShoulderIcon = Add<Image>(Child("Icon", top.rightShoulder.transform));

        GameObject bottomGO = Child("BottomBar", go.transform, typeof(CanvasGroup));
        BottomBarUI bottom = Add<BottomBarUI>(bottomGO);
        bottom.chipGO = Child("Chips", bottomGO.transform);
        bottom.rpGO = Child("RP", bottomGO.transform);
        bottom.leftAnchor = Child("Left", bottomGO.transform).transform;
        bottom.rightAnchor = Child("Right", bottomGO.transform).transform;
        GameObject group = Child("ButtonGroup", bottomGO.transform);
        bottom.buttonGroups.Add(group);
        bottom.descriptionTexts.Add(Label("Description", group.transform, ""));
        GameObject buttonGO = Child("Button", group.transform);
        ButtonGUIControl button = Add<ButtonGUIControl>(buttonGO);
        button.buttonImage = Add<Image>(buttonGO);
        button.buttonText = Label("Key", buttonGO.transform, "");
        bottom.buttonsWithLabels.Add(button);
        bottom.uiTransition = FadeTransition(bottomGO);

        GameObject subGO = Child("Subtitles", go.transform);
        SubtitleUI sub = Add<SubtitleUI>(subGO);
        sub.subtitle = Label("Subtitle", subGO.transform, "");
        sub.tutorialText = Label("TutorialText", subGO.transform, "");
        sub.objectiveHeader = Label("ObjectiveHeader", subGO.transform, "");
        sub.objectiveText = Label("ObjectiveText", subGO.transform, "");
        sub.subtitleCanvas = Add<Canvas>(subGO);
        sub.letterboxCanvas = Add<Canvas>(Child("Letterbox", subGO.transform));
        sub.letterboxTop = FadeTransition(Child("LetterboxTop", sub.letterboxCanvas.transform, typeof(Image), typeof(CanvasGroup)));
        sub.letterboxBottom = FadeTransition(Child("LetterboxBottom", sub.letterboxCanvas.transform, typeof(Image), typeof(CanvasGroup)));

        GameObject buildGO = Child("BuildArea", go.transform, typeof(RectTransform));
        BuildAreaUI build = Add<BuildAreaUI>(buildGO);
        build.rectTransform = buildGO.GetComponent<RectTransform>();
        return go;
    }

    static UITransition FadeTransition(GameObject go) {
        UITransition t = Add<UITransition>(go);
        t.useSlide = false;
        t.useFade = true;
        t.fadeParams.canvasGroup = go.GetComponent<CanvasGroup>();
        t.fadeParams.tweenDuration = 0.25f;
        return t;
    }

    static GameObject SaveLoadMenu(Transform prefabs) {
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
        for (int i = 0; i < options.Length; i++) {
            menu.optionPanels.Add(SlotPanel(options[i], go.transform, options[i], 3 - i));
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
        popup.continueButton = Add<Image>(Child("Continue", go.transform));
        popup.continueLabel = Label("Label", popup.continueButton.transform, "");
        popup.settingsButton = Add<Image>(Child("Settings", go.transform));
        Label("Label", popup.settingsButton.transform, "Settings");
        popup.defaultButtonColor = Unselected;
        popup.highlightButtonColor = Selected;
        return go;
    }

    static GameObject DifficultyPopupPrefab(Transform prefabs) {
        GameObject go = Child("DifficultyPopup", prefabs, typeof(Canvas));
        DifficultyPopup popup = Add<DifficultyPopup>(go);
        popup.normalButton = Add<Image>(Child("Normal", go.transform));
        Label("Label", popup.normalButton.transform, "Normal");
        popup.hardButton = Add<Image>(Child("Hard", go.transform));
        Label("Label", popup.hardButton.transform, "Hard");
        popup.insaneButton = Add<Image>(Child("Insane", go.transform));
        Label("Label", popup.insaneButton.transform, "Insane");
        popup.descriptionText = Label("Description", go.transform, "");
        popup.descriptionTextID = "Popup/DifficultyDescription";
        popup.trophyTextID = "Popup/DifficultyTrophy";
        popup.defaultButtonColor = Unselected;
        popup.highlightButtonColor = Selected;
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
        ui.splitCamBtnBg = Add<Image>(Child("SplitCam", go.transform));
        ui.singleCamBtnBg = Add<Image>(Child("SingleCam", go.transform));
        ui.screenModeText = Label("ScreenMode", go.transform, "");
        ui.versionText = Label("Version", go.transform, "");

        GameObject panelGO = Child("AudioPanel", go.transform);
        SettingsPanel panel = Add<SettingsPanel>(panelGO);
        panel.title = Label("Title", panelGO.transform, "");
        panel.titleTextID = "Settings/Audio";
        // Two columns: the rows are sorted by height, top first.
        SettingsButtonType[] buttons = {
            SettingsButtonType.BGMVolumeDown, SettingsButtonType.BGMVolumeUp,
            SettingsButtonType.SFXVolumeDown, SettingsButtonType.SFXVolumeUp,
            SettingsButtonType.AutoSaveOff, SettingsButtonType.AutoSaveOn };
        for (int i = 0; i < buttons.Length; i++) {
            GameObject b = Child(buttons[i].ToString(), panelGO.transform);
            b.transform.position = new Vector3(i % 2, 2 - i / 2, 0f);
            SettingsButton button = Add<SettingsButton>(b);
            button.subAction = buttons[i];
            button.backdropImage = Add<Image>(b);
            button.icon = Add<Image>(Child("Icon", b.transform));
            button.label = Label("Label", b.transform, "");
            button.labelTextID = "Settings/" + buttons[i];
            button.descriptionTextID = "Settings/" + buttons[i] + "_Desc";
        }
        ui.defaultPanel = panel;
        return go;
    }

    // Building blocks -------------------------------------------------------------------------

    /// <summary>A scene root, inactive until the whole scene is built.</summary>
    static GameObject Root(string name, params Type[] components) {
        GameObject go = new GameObject(name);
        go.SetActive(false);
        foreach (Type t in components) Defaults(go.AddComponent(t));
        return go;
    }

    static GameObject Child(string name, Transform parent, params Type[] components) {
        GameObject go = new GameObject(name);
        go.SetActive(false);
        go.transform.SetParent(parent, false);
        go.SetActive(true);
        foreach (Type t in components) Defaults(go.AddComponent(t));
        return go;
    }

    static Text Label(string name, Transform parent, string text) {
        Text label = Add<Text>(Child(name, parent));
        label.text = text;
        return label;
    }

    static T Add<T>(GameObject go) where T : Component {
        T c = go.AddComponent<T>();
        Defaults(c);
        return c;
    }

    /// <summary>
    /// As a scene file loads: serialized lists, arrays, strings and serializable classes of the
    /// game's components are never null, only empty.
    /// </summary>
    static void Defaults(object o, int depth = 0) {
        Assembly game = typeof(GameManager).Assembly;
        for (Type t = o.GetType(); t != null && t.Assembly == game; t = t.BaseType) {
            foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
                if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false)) continue;
                if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), false)) continue;
                if (f.GetValue(o) != null) continue;
                Type ft = f.FieldType;
                if (ft == typeof(string)) f.SetValue(o, "");
                else if (ft.IsArray) f.SetValue(o, Array.CreateInstance(ft.GetElementType(), 0));
                else if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>)) f.SetValue(o, Activator.CreateInstance(ft));
                else if (depth < 4 && ft.IsClass && ft.IsDefined(typeof(SerializableAttribute), false)
                        && !typeof(UnityEngine.Object).IsAssignableFrom(ft) && ft.GetConstructor(Type.EmptyTypes) != null) {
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
    public Animator animator;
    public float[] eventTimes = { 0.5f, 3f, 5.5f, 6.5f };
    static readonly string[] s_events = { "GutsLogoEvent", "HumbleLogoEvent", "AegisLogoEvent", "ShowTitleEvent" };
    float _time;
    int _next;

    void Update() {
        if (!animator.enabled) return;
        _time += Time.deltaTime;
        while (_next < s_events.Length && _time >= eventTimes[_next]) gameObject.SendMessage(s_events[_next++]);
    }
}
