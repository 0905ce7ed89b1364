/*
 * Base for hero abilities stored as assets. Activate binds a hero and Deactivate clears it, so by
 * default an ability counts as activated while a hero is bound.
 */
using UnityEngine;

public abstract class BaseHeroAbility : ScriptableObject {
    public bool isUsedByAI = false;

    protected Hero _hero;
    public Hero hero { get { return _hero; } }

    public virtual bool IsActivated { get { return _hero != null; } }

    public virtual void Activate(Hero hero) {
        _hero = hero;
    }

    public virtual void Deactivate() {
        _hero = null;
    }

    public virtual bool CanResumeMovement() {
        return true;
    }
}
