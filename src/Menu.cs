/*
 * Base class for menu states, derived from GameState, holding display and layout flags, manager
 * references and shared input and selection fields for subclasses; it declares no behaviour of its
 * own.
 */
using UnityEngine;

public class Menu : GameState 
{
    /// <summary>
    /// The new modifier hides a displayName member inherited from GameState.
    /// </summary>
    public new string displayName;
    public bool isLocalMenu = false;
    public MenuStatuses menuStatu;

    protected MenuManager menuManager;
    protected MusicManager musicManager;
    protected GUIDisplayManager guiManager;
    public bool isWithSwitchBanner;
    public bool isWithMenuBG;
    public bool isOverlayMenu;
    public bool showScrap;

    protected Transform menuTransform;

    protected TextMesh[] m_buttons = new TextMesh[50];
    protected bool m_isChoosing = false;
    protected int m_pauseChoose = 1;
    protected int m_menuButtonAmount = 4;
    protected bool[] isPressX = new bool[2];
    protected bool[] ispressY = new bool[2];

    protected Color colorText = new Color(1, 0.4f, 0.125f, 1);

    public string mx_menuMusic;
}
