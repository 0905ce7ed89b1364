/*
 * Gives a placed structure health, damage and repair handling, and keeps it stacked on and carried
 * by other structures, traps and moving platforms. Awake picks a drawing path: either a
 * MultiSpritePartSet that swaps part sprites by health percent, or the single entity sprite, and
 * later colour and damage code branches on that choice. SetBuildable must be called before
 * collisions reach the stacking branches or before repairs, because those use the Buildable to
 * reparent the object and to read its Broken state. Each structure remembers the one on top of it,
 * so moving onto or off a platform is passed up the stack through DropOnMovingPlatform and
 * ExitMovingPlatform. SetOwner links a hero and skill ID; the hero's placed-item count goes down
 * on destruction and up again on a repair from Broken.
 */
using UnityEngine;
using System.Collections.Generic;

public class DestructibleBuilding : DestructibleHealth {
    protected bool isKnockBack;
    public GameObject upgradeItem; //upgrade chance item
    /// <summary>
    /// While true, CheckWhenDestroy leaves the hero's placed-item count alone.
    /// </summary>
    private bool isUpgrading = false;
    /// <summary>
    /// Set once the hero's placed-item count has been decremented, so a second destroy path does
    /// not decrement it again; a repair to full from Broken clears it and increments the count
    /// back.
    /// </summary>
    private bool isDestroying = false;
    /// <summary>
    /// At most one aura, set by AddAura; while it can absorb damage, enemy contact damage goes to
    /// it instead of to health.
    /// </summary>
    protected Aura connectedAura = null;
    protected Hero belongedHero = null;
    /// <summary>
    /// Skill that placed this structure; InventoryItem.noID means no placed-item count is kept for
    /// it.
    /// </summary>
    protected short _skillID = 0;
    
    public MultiSpritePartSet spritePartSet;
    public SpriteRenderer[] buildingParts;
    public BuildingPart[] partSets;
    protected bool isStartBuild = false;
    protected float buildTimeCounter = 0;
    protected float partbuildTime = 0;
    private Turret turretScript;
    private bool isBeenBuff = false;
    private float buffCounter = 0;
    public float buffTime = 5f;
    /// <summary>
    /// Transform this structure is carried by: a moving platform, or the platform of the structure
    /// or trap below it.
    /// </summary>
    protected Transform stickPlatform;
    /// <summary>
    /// Structure or trap resting on this one; platform enter and exit are forwarded to it.
    /// </summary>
    protected GameObject onTopBuilding;

    /// <summary>
    /// True when sprites come from spritePartSet; chosen once in Awake.
    /// </summary>
    protected bool _useBuildingParts;

    public short skillID {
        get { return _skillID; }
    }

    protected override void Awake() {
        base.Awake();
        // A part set is built from the inspector arrays only when none is assigned and both arrays
        // are non-empty; otherwise the plain entity sprite is used.
        if (spritePartSet == null && buildingParts.Length > 0 && partSets.Length > 0) {
            spritePartSet = gameObject.AddComponent<MultiSpritePartSet>();
            spritePartSet.InitFromBuildingParts (buildingParts, partSets);
        }
        _useBuildingParts = spritePartSet != null;
        turretScript = gameObject.GetComponent<Turret>();

        health.SetUseHealthBar (true);
    }

    /// <summary>
    /// Sets HP directly and redraws the parts; a Broken structure is drawn at 0 percent whatever
    /// its HP, so one set to full HP while still Broken keeps its broken look.
    /// </summary>
    public void SetCurrentHP (int hp)
    {
        health.SetHP( hp );
        if (_useBuildingParts) {
            bool broken = _buildable != null && _buildable.state == BuildableState.Broken;
            spritePartSet.UpdatePartSprites( broken ? 0f : health.GetHealthPercent() );
        }
    }

    protected Buildable _buildable;
    protected Material _originalMaterial;

    /// <summary>
    /// Subscribes to state changes so the health bar colour and the material follow the Broken
    /// state. The original material is cached only for single-sprite structures, and that cache is
    /// what lets OnBuildableStateChanged restore it.
    /// </summary>
    public void SetBuildable (Buildable buildable) {
        _buildable = buildable;
        _buildable.StateChangedEvent += OnBuildableStateChanged;

        if (spritePartSet == null && entitySprite != null) {
            _originalMaterial = entitySprite.sharedMaterial;
        }
    }

    /// <summary>
    /// Broken tints the health bar with the damage manager's broken colour and swaps in its broken
    /// material; any other state lifts the override and puts the cached material back.
    /// </summary>
    protected void OnBuildableStateChanged (Buildable buildable) {
        bool broken = buildable.state == BuildableState.Broken;
        if (health != null) {
            health.SetOverrideColor (broken, Singleton<DamageManager>.Instance.brokenItemHealthBarColor);
        }
        if (_originalMaterial != null) {
            entitySprite.sharedMaterial = broken ? Singleton<DamageManager>.Instance.brokenItemMaterial : _originalMaterial;
        }
    }

    /// <summary>
    /// While buffed, counts up to buffTime seconds (default 5) and then debuffs; BuffBuilding on an
    /// already buffed building returns early without resetting the counter, so repeated buffs do
    /// not extend the time.
    /// </summary>
    protected virtual void Update() {
        if(isBeenBuff) {
            buffCounter += Time.deltaTime;
            if (buffCounter > buffTime) {
                DeBuffBuilding();
            }
        }
    }

    //ds walls crash with enemies
    protected override void OnCollisionEnter2D (Collision2D collision)
    {
        GameObject collideObject = collision.gameObject;
        // Objects on the ignore layer have no effect on this structure.
        if (collideObject.layer == Layers.IgnoreCollider) {
            return;
        }

        Destructible newDestructible = Destructible.TryGetDestructible (collideObject);
        Transform contactTransform = collideObject.transform;
        // Enemy contact goes through GotTriggerin, the same path as triggered hits.
        if (collideObject.layer == Layers.Enemy) {
            DestructibleDamage contactDestruct = newDestructible as DestructibleDamage;
            if (contactDestruct == null) {
                return;
            }
            GotTriggerin (contactDestruct);
        } else if (collideObject.layer == Layers.Building) {
            // Stacking on another building counts only when that building is lower and within 0.5
            // units horizontally. E.g. an offset of (0.3, -1) sticks; (0.8, -1) is ignored.
            Vector2 dir = (Vector2)contactTransform.position - (Vector2)transform.position;
            if (dir.y < 0) {
                if (Mathf.Abs (dir.x) > 0.5f) {
                    return;
                }
                DestructibleBuilding destructibleBuilding = newDestructible as DestructibleBuilding;
                if (destructibleBuilding != null) {
                    // Takes the carrier of the building below and registers as its on-top
                    // structure, so later platform moves reach this one too. If the lower building
                    // is not on a platform, stickPlatform becomes null and no reparenting is done.
                    stickPlatform = destructibleBuilding.GetStickPlatform();
                    destructibleBuilding.SetOntopBuilding (gameObject);
                    if (stickPlatform != null) {
                        _buildable.SetParent (stickPlatform);
                    }
                }
            }
        } 
        else if(collideObject.layer == Layers.Trap) {
            // Traps below count at any horizontal offset, unlike buildings.
            if(contactTransform.position.y < transform.position.y) {
                Trap destructibleTrap = collideObject.GetComponent<Trap>();
                if(destructibleTrap != null) {
                    destructibleTrap.SetOntopBuilding(gameObject);
                    stickPlatform = destructibleTrap.GetStickPlatform();
                    if (stickPlatform != null) {
                        _buildable.SetParent (stickPlatform);
                    }
                }
            }
        }
        else if (collideObject.CompareTag ("MovingPlatform")) {
            // Only the first contact point is checked; it must lie below this structure's centre
            // for the structure to ride the platform.
            if (collision.contacts[0].point.y < transform.position.y)
            {
                stickPlatform = contactTransform;
                _buildable.SetParent (stickPlatform);
                Rigidbody2D rigid = Destructible.TryGetComponent<Rigidbody2D>(collideObject);
                // A platform without a Rigidbody2D gets a kinematic one with zero gravity, so
                // adding it does not make the platform fall.
                if (rigid == null)
                {
                    collideObject.AddComponent<Rigidbody2D>();
                    rigid = collideObject.GetComponent<Rigidbody2D>();
                    rigid.gravityScale = 0;
                    rigid.isKinematic = true;
                }
                // Anything stacked on this structure is dropped onto the same platform.
                if (onTopBuilding != null)
                {
                    DestructibleBuilding castTower = onTopBuilding.GetComponent<DestructibleBuilding>();
                    if (castTower != null)
                    {
                        castTower.DropOnMovingPlatform(stickPlatform);
                    }
                    else
                    {
                        Trap castTrap = onTopBuilding.GetComponent<Trap>();
                        if (castTrap != null)
                        {
                            castTrap.DropOnMovingPlatform(stickPlatform);
                        }
                    }
                }
            }
        }
    }

    protected virtual void OnCollisionExit2D (Collision2D collision) {
        GameObject collideObject = collision.gameObject;
        // Leaving counts only for objects on the ground or platform layer that are also tagged
        // MovingPlatform.
        if (collideObject.layer == Layers.Ground || collideObject.layer == Layers.Platform) {
            if (collideObject.CompareTag ("MovingPlatform")) {
                ExitMovingPlatform();
            }
        }
    }

    public void ExitMovingPlatform() {
        // No parent means the structure is already detached; it returns before clearing anything
        // or touching the structure above.
        if (transform.parent == null) {
            return;
        }
        stickPlatform = null;
        _buildable.SetParent (null);
        // Detaching is passed up to the structure or trap on top, so a whole stack leaves the
        // platform together.
        if (onTopBuilding != null)
        {
            DestructibleBuilding castTower = onTopBuilding.GetComponent<DestructibleBuilding>();
            if (castTower != null)
            {
                castTower.ExitMovingPlatform();
            }
            else
            {
                Trap castTrap = onTopBuilding.GetComponent<Trap>();
                if (castTrap != null)
                {
                    castTrap.ExitMovingPlatform();
                }
            }
        }
    }

    public void SetOntopBuilding(GameObject targetBuilding) {
        onTopBuilding = targetBuilding;
    }

    public GameObject GetOntopBuilding() {
        return onTopBuilding;
    }

    public void DropOnMovingPlatform (Transform targetPlatform) {
        // Already on this platform: returning here stops the call from running again through the
        // stack.
        if (stickPlatform == targetPlatform) {
            return;
        }
        stickPlatform = targetPlatform;
        _buildable.SetParent (stickPlatform);
        if (onTopBuilding != null) {
            DestructibleBuilding castTower = onTopBuilding.GetComponent<DestructibleBuilding>();
            if (castTower != null) {
                castTower.DropOnMovingPlatform(stickPlatform);
            } else {
                Trap castTrap = onTopBuilding.GetComponent<Trap>();
                if (castTrap != null) {
                    castTrap.DropOnMovingPlatform(stickPlatform);
                }
            }
        }
    }

    public override void GotTriggerin(DestructibleDamage collisionDestruct) {
        // Invincibility or too little time since the last damage drops the hit entirely, before
        // any hit effect.
        if (_isInvincible || NotEnoughTimeSinceLastDamage ()) {
            return;
        }
        PlayHitEffect (-1);
        // Instant-death hits deal max HP through TakeDamage and skip the aura.
        if (collisionDestruct.isInstantDeath) {
            TakeDamage (health.maxHP);
        } else {
            dmgTaken = collisionDestruct.GetDamage ();
            if (connectedAura != null && connectedAura.canAbsorbDamage) {
                connectedAura.AbsorbDamage(dmgTaken);
            } else {
                TakeDamage (dmgTaken);
            }
        }
    }
    
    public override void TakeDamage (int damage) {
        // Zero damage changes nothing and does not restart the damage time; a Broken structure
        // ignores all damage until repaired.
        if (damage == 0) {
            return;
        }
        if (_buildable != null && _buildable.state == BuildableState.Broken) {
            return; // cant be damaged
        }
        _lastDamageTime = Time.time;
        health.AddHP (-damage); //substracting

        if (flashDamageColor) {
            FlashColor (damageColor);
        }

        CheckDie();
        if (_useBuildingParts) {
            spritePartSet.UpdatePartSprites( health.GetHealthPercent() );
        }
    }

    protected override void CheckDie () {
        base.CheckDie();
        // Each time the base check leaves isDie set, the destroyed-structures metric is counted
        // and the owner's placed-item count is released through CheckWhenDestroy, whose flag
        // limits that release to once.
        if (isDie) {  // die
            Singleton<MetricsManager>.Instance.metricSet.structuresDestroyed++;
            CheckWhenDestroy();
        }
    }

    public override void UpdateSpriteColor (Color color) {
        if (_useBuildingParts) {
            spritePartSet.SetColor (color);
        } else {
            base.UpdateSpriteColor (color);
        }
    }

    protected override void ResetColor () {
        // Part-set structures reset to spriteOriginColor through UpdateSpriteColor, which colours
        // every part.
        if (_useBuildingParts) {
            UpdateSpriteColor (spriteOriginColor);
        } else {
            base.ResetColor ();
        }
    }

    public Transform GetStickPlatform() {
        return stickPlatform;
    }

    protected override void OnHealthIncreased (int increaseHp) {
        base.OnHealthIncreased (increaseHp);
        MusicManager m = MusicManager.S;
        // At full health after the increase the finish-build sound plays; below full, the repair
        // sound plays.
        if (health.IsMaxHealth ()) {
            m.PlayShot (m.sfx_finishBuild, transform.position);
        } else {
            m.PlayShot (m.sfx_buildRepair, transform.position);
        }
    }

    public override void IncreaseHealth (int increaseHp) {
        health.AddHP (increaseHp); //add
        bool broken = false;
        if (_buildable != null) {
            broken = _buildable.state == BuildableState.Broken;
            // Repair from Broken happens only once HP reaches max: the state goes back to Built,
            // isDie is cleared, and if destruction had released the hero's placed-item count, it
            // is taken again. E.g. a Broken wall at 40/100 given +30 stays Broken; given +60 it is
            // rebuilt.
            if (broken && health.IsMaxHealth ()) {
                GUIDebugMenuManager.LogColor ("green", name + " repaired");
                _buildable.SetState (BuildableState.Built);
                broken = false;
                isDie = false;
                if (isDestroying && _skillID != InventoryItem.noID) {
                    isDestroying = false;
                    belongedHero.IncrementPlacedItem(_skillID);
                }
            }
        }
        // Part sprites are not redrawn while still Broken, so they keep what they showed when it
        // broke.
        if (_useBuildingParts && !broken) {
            spritePartSet.UpdatePartSprites( health.GetHealthPercent() );
        }
    }

    public void BuffBuilding() {
        if (isBeenBuff) {
            return;
        }
        isBeenBuff = true;
        if (turretScript != null) {
            turretScript.BuffTurret();
        }
    }
    
    public void DeBuffBuilding() {
        isBeenBuff = false;
        buffCounter = 0f;
        if (turretScript != null) {
            turretScript.DeBuffTurret();
        }
    }

    public virtual void GetKnockBack(int direction) {
        // isKnockBack blocks a new knockback for 0.2 s; the push is 5 units/s sideways in the
        // given direction and 10 up. The Invoke string must match FinishKnockkBack's spelling, or
        // the flag is never cleared.
        if (isKnockBack == false) {
            isKnockBack = true;
            GetComponent<Rigidbody2D>().velocity = new Vector3 (5 * direction, 10, 0); 
            Invoke ("FinishKnockkBack", 0.2f);
        }
    }

    public virtual void FinishKnockkBack() {
        isKnockBack = false;
    }

    public void StartBuild() {
        MusicManager m = MusicManager.S;
        m.PlayShot (m.sfx_startBuild, transform.position);
        // Starting a build sets HP straight to max through SetCurrentHP, which also redraws the
        // part sprites.
        SetCurrentHP (health.maxHP);
        health.TryShowHealthBar ();
    }

    public void Refund() {
        // Zero max HP returns before any refund.
        if (health.maxHP == 0) {
            return;
        }

        Buildable buildable = objectRoot.GetComponent<Buildable>();
        if (buildable == null) {
            Debug.LogWarning (name + " Can't refund (no Buildable found)");
            return;
        }

        List<ItemCost> refundCosts = buildable.GetRefundCosts();
        if (refundCosts == null || refundCosts.Count == 0) {
            return;
        }

        GameManager g = GameManager.S;
        foreach (ItemCost itemCost in refundCosts) {
            // Each lost chunk of maxHP / cost amount (integer division) takes one unit off the
            // refund for that cost. E.g. maxHP 100, cost 4, currHP 60 gives a chunk of 25;
            // currentMaxHP steps 100, 75, 50 and stops below 60, so target drops from 4 to 2 and 2
            // units come back. At full HP all 4 come back; at 0 HP the loop stops at target 0.
            int eachRemoveHP = Mathf.FloorToInt (health.maxHP / itemCost.itemCostAmount);
            int currentMaxHP = health.maxHP;
            int target = itemCost.itemCostAmount;
            while (health.currHP < currentMaxHP) {
                target--;
                currentMaxHP -= eachRemoveHP;
                if (target <= 0) {
                    break;
                }
            }
            // Mathf.Max keeps the added amount at zero or above.
            g.AddResourceAmount (itemCost.itemCostType, Mathf.Max (target, 0));
        }
    }

    public void Destruct() {
        // Marks the structure dead and releases the hero's placed-item count before destruction
        // starts; the destroy coroutine starts only while this component is active and enabled,
        // because Unity cannot run coroutines otherwise.
        isDie = true;
        CheckWhenDestroy();
        if (isActiveAndEnabled) {
            StartCoroutine (DoDestroy (objectRoot));
        }
    }

    public bool AddAura(GameObject newAura) {
        // Only one aura at a time; a second call returns false and creates nothing.
        if (connectedAura != null) {
            return false;
        }
        // The prefab is instantiated, parented at this structure's origin and given this structure
        // through SetAura.
        connectedAura = Instantiate(newAura).GetComponent<Aura>();
        connectedAura.transform.parent = transform;
        connectedAura.transform.localPosition = Vector3.zero;
        connectedAura.SetAura(this);
        return true;
    }

    public void RemoveAura() {
        // Only drops the reference; the aura object itself is not destroyed here.
        connectedAura = null;
    }
    
    public void SetOwner (Hero hero, short skillID) {
        belongedHero = hero;
        _skillID = skillID;
    }

    protected void CheckWhenDestroy() {
        // Needs an owner, no upgrade in progress and no earlier release; isDestroying stays set
        // until a repair to full clears it.
        if (belongedHero != null && !isUpgrading && !isDestroying) {
            isDestroying = true;
            if (_skillID != InventoryItem.noID) {
                belongedHero.DecrementPlacedItem(_skillID);
            }
        }
    }
}
