/*
 * Parent body of a multi-part enemy that tints its own sprite and the sprites found under the
 * child-part anchor at Start together, and shows damage text at its health object. Damage runs its
 * own sequence instead of the base one: hit effect, optional clamp to one, text, HP loss, flash,
 * then death check.
 */
using UnityEngine;

public class DestructibleEnemyParentPart : DestructibleEnemy
{
    public Transform childPartAnchor;
    private SpriteRenderer[] _bodySprites;
    private int _tweenID = -1;

    #region MonoBehaviour
    protected override void Start()
    {
        base.Start();

        // child sprites
        _bodySprites = childPartAnchor.GetComponentsInChildren<SpriteRenderer>();
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        if (_tweenID > -1)
        {
            LeanTween.cancel(_tweenID);
        }
    }
    #endregion

    protected override void ShowDamageText()
    {
        ShowDamageText(health.transform);
    }

    public override void TakeDamage(int damage, EquipmentColor damageEquipColor = null)
    {
        // no damage:
        if (damage <= 0) { return; }

        PlayHitEffect(1f);
        if (oneDamageMode)
        {
            // In one-damage mode every positive hit counts as exactly 1, e.g. 40 becomes 1.
            damage = 1;
        }

        dmgTaken = damage;
        ShowDamageText();
        
        health.AddHP(-damage);

        if (entitySprite != null && flashDamageColor)
        {
            FlashColor(damageColor);
        }

        CheckDie();
        // Cleared only after CheckDie, so the death check on this hit still reads the earlier
        // value while every later check reads false.
        isTransfertoResource = false;
    }

    public override void UpdateSpriteColor(Color color)
    {
        if (entitySprite == null) { return; }

        entitySprite.color = color;
        foreach (var bodySprite in _bodySprites)
        {
            bodySprite.color = color;
        }
    }

    protected override void ResetColor()
    {
        entitySprite.color = _baseColor;
        foreach (var bodySprite in _bodySprites)
        {
            bodySprite.color = _baseColor;
        }
    }
}
