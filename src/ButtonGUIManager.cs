/*
 * Chooses the sprite, and if needed the text, that shows which button performs an input action for
 * a given player. Awake turns the inspector lists into two lookup tables: one from controller GUID
 * to a glyph set with its own element-ID-to-sprite map, and one from action ID to a fixed sprite.
 * GetButtonSpriteAndText first tries special cases and fixed action sprites. It then asks
 * InputManager which controller element is bound to the action and looks that element up in the
 * glyph tables. If nothing is found, it returns the bound key's name on a blank button sprite.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ButtonGUIManager : MonoBehaviour
{
    /// <summary>
    /// The live instance. Awake sets it and OnDestroy clears it only if it still points at this
    /// component.
    /// </summary>
    public static ButtonGUIManager S;

    [Serializable] public class InputGlyphSet
    {
        public string controllerName;
        public string controllerGUID;

        public List<InputGlyphInfo> inputGlyphs;

        /// <summary>
        /// Filled in Awake and not saved with the asset. Its keys come from inputGlyphs, so two
        /// entries with the same elementIdentifierID make Dictionary.Add throw.
        /// </summary>
        [NonSerialized] public Dictionary<int, Sprite> elementIdToGlyphMap;
    }

    [Serializable] public class InputGlyphInfo
    {
        public string name;
        public int elementIdentifierID;

        public Sprite sprite;
    }

    [Serializable] public class InputActionGlyph
    {
        public string name;
        public InputActionID inputActionID;

        public Sprite sprite;
    }

    public List<InputGlyphSet> inputGlyphSets;
    public List<InputActionGlyph> inputActionGlyphs;

    public float buttonTextPadding = 50f;

    public Sprite blankButtonSprite;

    public Sprite keyboardArrows;
    public Sprite dpadArrows;

    private Dictionary<System.Guid, InputGlyphSet> _controllerGuidToGlyphMap;

    private Dictionary<InputActionID, Sprite> _inputActionToGlyphMap;

    private void Awake()
    {
        // A later instance removes only this component, not its GameObject, and builds no tables.
        if (S != null)
        {
            // Instance already exists.
            Destroy(this);
        }
        else
        {
            // Make this the instance.
            DontDestroyOnLoad(this);
            S = this;

            _controllerGuidToGlyphMap = new Dictionary<System.Guid, InputGlyphSet>();
            int count = inputGlyphSets.Count;
            for (int i = 0; i < count; i++)
            {
                var glyphSet = inputGlyphSets[i];
                // controllerGUID must be a parseable GUID string, or the Guid constructor throws.
                // Two sets with the same GUID make Add throw.
                var guid = new System.Guid(glyphSet.controllerGUID);
                _controllerGuidToGlyphMap.Add(guid, glyphSet);

                var elementId2Glyph = new Dictionary<int, Sprite>();
                glyphSet.elementIdToGlyphMap = elementId2Glyph;

                int glyphCount = glyphSet.inputGlyphs.Count;
                for (int j=0; j<glyphCount; j++)
                {
                    var glyphInfo = glyphSet.inputGlyphs[j];
                    elementId2Glyph.Add(glyphInfo.elementIdentifierID, glyphInfo.sprite);
                }
            }

            _inputActionToGlyphMap = new Dictionary<InputActionID, Sprite>();
            count = inputActionGlyphs.Count;
            for (int i = 0; i < count; i++)
            {
                var actionGlyph = inputActionGlyphs[i];
                // Each InputActionID may appear only once in inputActionGlyphs.
                _inputActionToGlyphMap.Add(actionGlyph.inputActionID, actionGlyph.sprite);
            }
        }
    }

    private void OnDestroy()
    {
        if (S == this)
        {
            S = null;
        }
    }

    public void GetButtonSpriteAndText(InputActionID inputAction, int playerIndex, out Sprite sprite, out string text)
    {
        var im = InputManager.S;
        text = null;
        
        // special cases
        if (inputAction == InputActionID.AllDirections)
        {
            // AllDirections ignores bindings and shows arrow keys or a d-pad, depending on the
            // player's current device.
            sprite = im.IsUsingKeyboard(playerIndex) ? keyboardArrows : dpadArrows;
            return;
        }

        // A fixed action sprite wins over whatever the action is bound to, and text stays null.
        if (_inputActionToGlyphMap.ContainsKey(inputAction))
        {
            sprite = _inputActionToGlyphMap[inputAction];
            return;
        }

        // Confirm and Cancel are replaced with the concrete actions InputManager uses for them, so
        // the binding lookup below finds a real element.
        if (inputAction == InputActionID.Confirm)
        {
            inputAction = im.confirmActionID;
        }
        else if (inputAction == InputActionID.Cancel)
        {
            inputAction = im.cancelActionID;
        }

        System.Guid guid;
        int elementIdentifierID;
        im.GetActionElementIdentifierID(playerIndex, inputAction, out guid, out elementIdentifierID);

        // Glyph?
        if (_controllerGuidToGlyphMap.ContainsKey(guid))
        {
            var dict = _controllerGuidToGlyphMap[guid].elementIdToGlyphMap;
            if (dict.ContainsKey(elementIdentifierID))
            {
                sprite = dict[elementIdentifierID];
                text = null;
                return;
            }
        }


        // Try text
        text = im.GetActionKeyName(inputAction, playerIndex);
        // With no glyph for the bound element, the caller gets the blank button sprite plus the
        // key name to draw over it.
        sprite = blankButtonSprite;
    }

    /// <summary>
    /// Does the same glyph lookup as GetButtonSpriteAndText without any fallback, and returns null
    /// when the GUID or the element is unknown.
    /// </summary>
    public Sprite TryGetElementGlyph(System.Guid guid, int elementIdentifierID)
    {
        if (_controllerGuidToGlyphMap.ContainsKey(guid))
        {
            var dict = _controllerGuidToGlyphMap[guid].elementIdToGlyphMap;
            if (dict.ContainsKey(elementIdentifierID))
            {
                return dict[elementIdentifierID];
            }
        }

        return null;
    }
}
