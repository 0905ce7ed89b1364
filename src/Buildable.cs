using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Placed item with a lifecycle of NotBuilt, Built, Broken and Fusion states; registers with
/// DestructWaitingList while operable so it can be recycled or fused.
/// </summary>
public class Buildable : MonoBehaviour
{
    [TooltipAttribute("Broken items can be repaired to regain their functionality and become operable again")]
    public bool allowBrokenState;
    [SkillID]
    public short skillID;
    public DestructibleBuilding destructibleBuilding;

    [TooltipAttribute("If pre-placed in scene and this is < 1, item will start in Broken state and have this % health")]
    [Range(0f, 1f)]
    public float initialHealthPercent = 1;

    public event Action<Buildable> StateChangedEvent;

    protected GameManager gameManager;
    protected MusicManager musicManager;
    protected Rigidbody2D rigidBody2D;
    protected Hero heroOwner;
    protected BuildableState _state;
    protected bool _isRegistered;
    protected bool _isPreplacedItem;
    protected Collider2D _collider;
    protected List<Collider2D> _platformColliders;
    protected int _originalLayer;
    protected float _freezePosX;
    protected float _reduceFusionTime;
    protected BuildableComposite _compositeParent;

    public ImpactAttackSize sfxItemSize = ImpactAttackSize.Medium;

    // Upgrade level properties

    protected float _improvementMultiplier = 1;


    /* GETTERS / SETTERS
     */

    public BuildableState state { get { return _state ; } }
    public bool isPreplacedItem { get { return _isPreplacedItem ; } }
    public float reduceFusionTime { get { return _reduceFusionTime ; } }

    public BuildableComposite compositeParent
    {
        get { return _compositeParent; }
    }
    /* -------------------
     */


    protected virtual void Awake()
    {
        gameManager = GameManager.S;
        musicManager = MusicManager.S;

        rigidBody2D = GetComponent<Rigidbody2D>();
        _collider = GetComponent<Collider2D>();

        // Death is routed to OnDeath only when allowBrokenState is set; otherwise
        // DestructibleBuilding handles death itself.
        if (destructibleBuilding == null)  destructibleBuilding = GetComponent<DestructibleBuilding>();
        if (destructibleBuilding != null) {
            destructibleBuilding.SetBuildable(this);
            if (allowBrokenState) {
                destructibleBuilding.SetDeathCallback(OnDeath);
            }
        }

        _originalLayer = gameObject.layer;
        _freezePosX = transform.localPosition.x;
    }

    protected virtual void Start()
    {
        // State is still Unknown only when no one called SetState before Start, which is how a
        // pre-placed scene item is recognised.
        if (_state == BuildableState.Unknown) {
            _isPreplacedItem = true;
            bool startBroken = allowBrokenState && initialHealthPercent < 1;
            BuildableState newState = startBroken ? BuildableState.Broken : BuildableState.Built;
            SetState(newState);
            if (destructibleBuilding != null) {
                int hp = destructibleBuilding.health.maxHP;
                if (startBroken) {
                    // Rounds up so a broken item never starts at 0 HP, e.g. 0.3 of 10 max HP gives
                    // 3 and 0.01 of 10 gives 1.
                    hp = Mathf.CeilToInt(initialHealthPercent * hp);
                }
                destructibleBuilding.SetCurrentHP(hp);
            }
        } else if (_state == BuildableState.GHOST) {
            // A hero-built item waits as a ghost until here, so subclasses read its placement
            // first (a turret takes its facing from its scale).
            SetState(BuildableState.Built);
        }
    }

    protected virtual void OnDestroy()
    {
        // Only unregister what was registered; items with skillID 0 were never added to the
        // waiting list.
        if (_isRegistered) {
            DestructWaitingList.S.UnRegisterObject(gameObject);
            _isRegistered = false;
        }

        // skillID 0 marks composite sub-items and unset items, so no placed-item count is returned
        // for them.
        if (heroOwner != null && skillID != InventoryItem.noID) {
            heroOwner.DecrementPlacedItem(skillID);     // decrements 'cost' count and unlock placeItem skill
        }
    }

    public virtual void Initialize(Hero hero, short skillID, int level)
    {
        heroOwner = hero;
        this.skillID = skillID;

        // Hero sets item level. If level is 1, keep improvement at 1.
        // Hero sets level 1 when
        //      Player not logged in (only log in allows upgrade levels)
        //      the item is not the player's (e.g. restored from another player's data during Coop/Competitive play)
        if (level > 1) {
            // Linear scaling per level, e.g. level 3 with itemImprovementPercent 0.1 gives 1 + 2 *
            // 0.1 = 1.2.
            _improvementMultiplier = 1 + (level - 1) * gameManager.itemImprovementPercent;
            GUIDebugMenuManager.LogColor("green", $"{name} Init, level {level}, improvement {_improvementMultiplier}");
            ApplyLevelImprovement();
        }
    }

    // Called from Initialize() when level > 1. Modify anything depending on _improvementMultiplier.
    // Upgrades current max HP equal to full amount, e.g. if max is currently 70 and multiplier is 1.5 then set max to 105.
    protected virtual void ApplyLevelImprovement()
    {
        var h = (destructibleBuilding != null) ? destructibleBuilding.health : null;     // may be overridden in child, SimpleGroundBuildable does this
        if (h != null) {
            var newMax = Mathf.CeilToInt(h.maxHP * _improvementMultiplier);
            Debug.Log($"{name} base HP {h.maxHP}, new HP {newMax}");
            h.maxHP = newMax;
            h.SetHP(newMax);
        }
    }

    public virtual void SetState(BuildableState newState)
    {
        // Repeated calls with the same state are ignored, so listeners and side effects run once
        // per real change.
        if (_state == newState) {
            return;
        }
        _state = newState;

        // _state is already stored, so state reads as Fusion even though nothing else changes here
        // and no event fires.
        if (_state == BuildableState.Fusion) {
            // Do not disable collider or rigidbody, do not change layer or spawn debris;
            //      everything already handled by BuildJobManager at this point.
            // Just unregister.
            return;
        }

        bool isBuilt = (_state == BuildableState.Built);

        SliderJoint2D springSlider = GetComponent<SliderJoint2D>();
        if (springSlider != null) {
            // The spring anchor is reset to the current position so the joint holds the item where
            // it is on becoming Built.
            springSlider.connectedAnchor = transform.position;
            springSlider.enabled = isBuilt;
        }

        // Items with zero gravity scale keep whatever body type they already have.
        if (rigidBody2D != null && rigidBody2D.gravityScale != 0) {
            rigidBody2D.isKinematic = (_state == BuildableState.NotBuilt);     // NotBuilt=awaiting-fulfillment, 0 velocity; Built and Broken=falling
        }

        bool isBroken = (_state == BuildableState.Broken);
        bool isOperable = (isBuilt || isBroken);

        if (isOperable) {
            // safety check: make sure collider and all destructibles are on
            if (_collider != null) {
                _collider.enabled = true;
            }
            Destructible[] destructibles = GetComponentsInChildren<Destructible>();
            foreach (Destructible d in destructibles) {
                Collider2D c = d.GetComponent<Collider2D>();
                if (c != null && !c.isTrigger) {
                    c.enabled = true;
                }
            }

            // Registration happens at most once, on the first operable state; later Broken and
            // Built changes keep it.
            if (!_isRegistered) {
                if (skillID == InventoryItem.noID) {
                    Debug.LogWarning($"{name}: skillID not set, item will not be recyclable/fusable");
                } else {
                    DestructWaitingList.S.RegisterObject(gameObject);
                    _isRegistered = true;
                }
            }
        }

        SetPlatformCollidersEnabled(isBuilt);        // avatar grounded check will use building platforms layer only if Built

        // A kinematic body would otherwise keep its velocity when broken, since gravity and
        // collisions do not stop it.
        if (rigidBody2D != null && rigidBody2D.isKinematic && isBroken) {
            rigidBody2D.velocity = Vector2.zero;
        }

        // Broken items move to the ignore layer so characters pass through; every other state
        // restores the layer read in Awake.
        gameObject.layer = isBroken ? Layers.BuildingIgnore : _originalLayer;

        // If the item has a torch, turn it off or on
        InteractiveTorch torch = GetComponentInChildren<InteractiveTorch>();
        if (torch != null) {
            if (isBroken) {
                torch.FireExtinguish();
            } else if (isBuilt) {
                torch.IgniteFire();
            }
        }

        // Subclass hook runs before external listeners, so listeners see the subclass's updated
        // state.
        OnStateChanged();
        if (StateChangedEvent != null) {
            StateChangedEvent(this);
        }
    }

    public void SetCompositeParent(BuildableComposite compositeParent)
    {
        _compositeParent = compositeParent;
    }


    // Disable/Enable platform layers therein until built so characters don't stand on or collide with
    //      the frame while it's the scaffold that is built.
    protected void SetPlatformCollidersEnabled(bool enabled)
    {
        int platformLayer = enabled ? Layers.BuildingPlatform : Layers.BuildingIgnore;
        // The first call caches the colliders found on the platform layer; later calls must use
        // the cache because those colliders may have been moved to the ignore layer.
        if (_platformColliders == null) {
            _platformColliders = new List<Collider2D>();
            Collider2D[] cols = GetComponentsInChildren<Collider2D>();
            foreach (Collider2D c  in cols) {
                if (!c.isTrigger && c.gameObject.layer == Layers.BuildingPlatform) {
                    c.gameObject.layer = platformLayer;
                    _platformColliders.Add(c);
                }
            }
        } else {
            foreach (Collider2D c  in _platformColliders) {
                c.gameObject.layer = platformLayer;
            }
        }
    }

    protected void OnDeath()
    {
        if (allowBrokenState) {
            GUIDebugMenuManager.LogColor("yellow", name + " OnDeath: broken");
            SetState(BuildableState.Broken);
        } else {
            GUIDebugMenuManager.LogColor("red", name + " OnDeath: destroyed");
            Destroy(gameObject);
        }
    }

    protected virtual void OnStateChanged()
    {
    }

    public void SetParent(Transform newParent)
    {
        transform.SetParent(newParent, true);
        // Stores the x relative to the new parent, which FixedUpdate then holds fixed.
        _freezePosX = transform.localPosition.x;
    }

    // keep x frozen in design position, even if attached to a platform
    protected virtual void FixedUpdate()
    {
        // Applies only when the body has FreezePositionX set; x is held in local space, so it
        // still moves with its parent.
        if (rigidBody2D != null && (rigidBody2D.constraints & RigidbodyConstraints2D.FreezePositionX) != 0) {
            Vector3 localPos = transform.localPosition;
            localPos.x = _freezePosX;
            transform.localPosition = localPos;
        }
    }

    public List<ItemCost> GetRefundCosts()
    {
        if (skillID == InventoryItem.noID) {
            Debug.LogWarning($"{name}: skillID not set, item does not have a recycling refund");
            return null;
        }

        // The indexer throws if skillID or a recipe ingredient id is missing from the map.
        Dictionary<short, SkillData> skillsMap = InventoryManager.GetSkillIDToDataMap();
        PlaceItemSkill skill = skillsMap[skillID] as PlaceItemSkill;
        List<ItemCost> result = new List<ItemCost>();
        // Only a two-ingredient recipe counts as a fusion; any other length falls back to the
        // item's own costs.
        if (skill == null  ||  skill.fusionRecipe == null  ||  skill.fusionRecipe.Length != 2) {
            // Not a fusion item, or bad data
            if (skill != null && skill.requiredItems.Count > 0) {
                // InsertRange at 0 puts later entries first; the list is not merged, so duplicate
                // cost types can appear.
                result.InsertRange(0, skill.requiredItems);     // Add fusion item's own costs
            }
        } else {
            // Item is result of a fusion
            foreach (short id in skill.fusionRecipe) {
                PlaceItemSkill ingred = skillsMap[id] as PlaceItemSkill;
                if (ingred.requiredItems.Count > 0) {
                    result.InsertRange(0, ingred.requiredItems);     // Add fusion ingredient's own costs
                }
            }
        }

        string s = name + " GetRefundCosts:";
        foreach (ItemCost cost in result) {
            s +=  $"\n{cost.itemCostType} {cost.itemCostAmount}";
        }
        Debug.Log(s);
        return result;
    }


    /* FUSION
     */

    // Stop all behavior
    public virtual void OnFusionStart()
    {
        enabled = false;        // disabling this script also disables update and fixedupdate

        // keep visuals, collider and registered with DestructWaitingList
    }

    // Replace self with the new fused item or scaffold
    public virtual void OnFusionEnd(GameObject newItem)
    {
        newItem.transform.position = transform.position;
        Buildable buildable = newItem.GetComponent<Buildable>();
        if (buildable != null) {
            buildable.SetParent(transform.parent);
        } else {
            // Shouldn't get here...the result of fusion should always be buildable!
            newItem.transform.SetParent(transform.parent, true);
        }
        newItem.SetActive(true);
    }

    // Reduce time from fusion process per 'fusion boost' powerup.
    public void ReduceFusionTime(float seconds)
    {
        MusicManager mm = MusicManager.S;
        mm.PlayShot(mm.sfx_buildRepair, transform.position);
        if (_compositeParent != null) {
            _compositeParent.ReduceFusionTime(seconds);
        } else {

            // Accumulates across boosts; sub-items of a composite forward the time to the parent
            // so the group shares one total.
            _reduceFusionTime += seconds;
        }
    }

    public virtual bool IsRepairable()
    {
        return destructibleBuilding != null && !destructibleBuilding.health.IsMaxHealth();
    }

    public virtual void Repair( int amount )
    {
        if (destructibleBuilding != null && !destructibleBuilding.health.IsMaxHealth()) {
            destructibleBuilding.IncreaseHealth(amount);
        }
    }

    // collision impact sfx
    protected virtual void OnCollisionEnter2D( Collision2D collision )
    {
        // rigidBody2D is read without a null check, so this needs a Rigidbody2D on the item.
        PlayItemLandSFX.HandleCollision( sfxItemSize, transform, rigidBody2D.velocity, collision );
    }
}
