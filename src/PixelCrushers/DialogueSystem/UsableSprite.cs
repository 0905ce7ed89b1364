/*
 * Obsolete Usable subclass that adds only a sprite anchor and an input action defaulting to
 * Attack.
 */
using PixelCrushers;
using UnityEngine;

namespace PixelCrushers.DialogueSystem
{
    [System.Obsolete("Use TriggeredObject instead")]
    public class UsableSprite : Usable
    {
        public Transform spriteAnchor;
        public InputActionID inputAction = InputActionID.Attack;
    }
}
