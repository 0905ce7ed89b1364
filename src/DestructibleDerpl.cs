/*
 * Gives a derpl character health that enemies damage on contact, with a knockback that drives its
 * own rigidbody and overrides its movement for 0.2 seconds. Hits that arrive through GotTriggerin
 * go to the hero currently controlling the derpl, if there is one, and hit the derpl itself only
 * while it is uncontrolled. When its health runs out, the controller resets the derpl. Entering
 * and leaving a moving platform reparent the transform directly and are passed to the building or
 * trap on top, which is picked by its layer.
 */
using UnityEngine;
using Rewired;

public class DestructibleDerpl : DestructibleHealth {
    #region Parameters

    protected bool isKnockBack;
    protected Aura connectedAura = null;
    public MultiSpritePartSet spritePartSet;
    private bool isWithBuildingParts = false;
    public SpriteRenderer[] buildingParts;
    public BuildingPart[] partSets;
    private Turret turretScript;
    private bool isBeenBuff = false;
    private float buffCounter = 0;
    public float buffTime = 5f;
    protected Transform stickPlatform;
    protected GameObject onTopBuilding;
    public string sfx_finishBuildSound;

    public DerplControl derpl;
    public Rigidbody2D derplBody;
    public TriggeredDerpl derplController;
    #endregion

    protected override void Start() {
        base.Start();

        // Part sprites are set up in Start rather than in Awake, so anything that reads
        // isWithBuildingParts earlier sees false.
        if (spritePartSet == null && buildingParts.Length > 0 && partSets.Length > 0) {
            spritePartSet = gameObject.AddComponent<MultiSpritePartSet>();
            spritePartSet.InitFromBuildingParts (buildingParts, partSets);
        }
        isWithBuildingParts = spritePartSet != null;
        turretScript = gameObject.GetComponent<Turret>();
    }

    /// <summary>
    /// The buff expires buffTime seconds after BuffBuilding; buffing again while active does not
    /// reset the counter.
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
    protected override void OnCollisionEnter2D(Collision2D collision) {
        GameObject collideObject = collision.gameObject;
        // Only enemy contacts do anything here; unlike GotTriggerin, this path ignores the
        // controlling hero and instant death.
        if (collideObject.layer == Layers.Enemy) {
            DestructibleDamage contactDestruct = Destructible.TryGetDestructible (collideObject) as DestructibleDamage;
            if(contactDestruct == null) {
                return;
            }

            if (NotEnoughTimeSinceLastDamage ()) {
                return;
            }

            // With an absorbing aura, the aura takes the damage and there is no hit effect or
            // knockback.
            if (connectedAura != null && connectedAura.canAbsorbDamage) {
                dmgTaken = contactDestruct.GetDamage();
                connectedAura.AbsorbDamage(dmgTaken);
            } else {
                PlayHitEffect (4);
                dmgTaken = contactDestruct.GetDamage(); //get the damage > it will return with buffing damage already           

                // Zero damage returns before any knockback.
                if(dmgTaken == 0) {
                    return;
                }
                TakeDamage(dmgTaken);
                print ("derpl will get knocked back because dmgtaken = " + dmgTaken);
                // Knockback points away from the enemy: an enemy to the right pushes left (-1).
                if(contactDestruct.transform.position.x > transform.position.x) {
                    GetKnockBack(-1);
                } else {
                    GetKnockBack(1);
                }
            }
        }
    }

    protected virtual void OnCollisionExit2D(Collision2D collision) {
        GameObject collideObject = collision.gameObject;
        if (collideObject.layer == Layers.Ground || collideObject.layer == Layers.Platform) {
            if (collideObject.CompareTag("MovingPlatform")) {
                ExitMovingPlatform();
            }
        }
    }

    public void ExitMovingPlatform() {
        stickPlatform = null;
        transform.parent = null;
        if (onTopBuilding != null) {
            // The structure on top is handled as a building or a trap according to its layer.
            if (onTopBuilding.layer == Layers.Building) {
                onTopBuilding.GetComponent<DestructibleBuilding>().ExitMovingPlatform();
            } else if (onTopBuilding.layer == Layers.Trap) {
                onTopBuilding.GetComponent<Trap>().ExitMovingPlatform();
            }
        }
    }

    public void DropOnMovingPlatform (Transform targetPlatform) {
        stickPlatform = targetPlatform;
        transform.parent = stickPlatform;
        if (onTopBuilding != null) {
            if (onTopBuilding.layer == Layers.Building) {
                onTopBuilding.GetComponent<DestructibleBuilding>().DropOnMovingPlatform(stickPlatform);
            } else if (onTopBuilding.layer == Layers.Trap) {
                onTopBuilding.GetComponent<Trap>().DropOnMovingPlatform(stickPlatform);
            }
        }
    }

    //damage will be taken by both lenny and derply, because derply will will divide and give the damage to lenny too
    public override void GotTriggerin(DestructibleDamage collisionDestruct) {
        if (NotEnoughTimeSinceLastDamage ()) {
            return;
        }
        PlayHitEffect (-1);

        //if someone is controlled him, so give the hit to that player, from now - triggered derpl automatically work
        Hero currentHero = derplController.GetCurrentHero();
        // A controlling hero takes the whole hit through its own destructible, and the derpl takes
        // nothing.
        if(currentHero != null) {
            currentHero.destructibleHero.GotTriggerin(collisionDestruct);
            return;
        }

        dmgTaken = collisionDestruct.GetDamage(); //get the damage > it will return with buffing damage already

        // Instant death applies max HP and ends the hit here.
        if(collisionDestruct.isInstantDeath) {
            TakeDamage(health.maxHP);
            return;
        }
        // Knockback happens only for positive damage, and before the aura or health takes it.
        if (dmgTaken > 0 || collisionDestruct.isInstantDeath) {
            //getting knocked back
            if (collisionDestruct.transform.position.x > transform.position.x) {
                GetKnockBack(-1);
            } else {
                GetKnockBack(1);
            }

            if (connectedAura != null && connectedAura.canAbsorbDamage) {
                connectedAura.AbsorbDamage(dmgTaken);
            } else {
                TakeDamage(dmgTaken);
            }
        }
    }


    /// <summary>
    /// There is no Broken-state check here, unlike buildings; the flash needs an entity sprite.
    /// </summary>
    public override void TakeDamage(int damage) {
        if (damage == 0) {
            return;
        }

        _lastDamageTime = Time.time;
        health.AddHP(-damage); //substracting

        if (entitySprite != null && flashDamageColor) {
            FlashColor (damageColor);
        }

        CheckDie();

        if (isWithBuildingParts) {
            spritePartSet.UpdatePartSprites( health.GetHealthPercent() );
        }
    }

    //because both derpl has seperated health, so when derpl kills (not lenny) game will reset, if while Lenny still has some health
    protected override void CheckDie() {
        base.CheckDie();
        // A dead derpl is reset by its controller rather than destroyed here.
        if(isDie) {
            derplController.ResetDerpl ();
        }
    }

    protected override void OnHealthIncreased (int increaseHp) {
        base.OnHealthIncreased (increaseHp);
        // The finish sound plays only at max health and only when a sound name is set.
        if (health.IsMaxHealth() && !string.IsNullOrEmpty (sfx_finishBuildSound)) {
            MusicManager.S.PlayShot (sfx_finishBuildSound, transform.position);
        }
    }

    public override void IncreaseHealth (int increaseHp) {
        health.AddHP(increaseHp); //add
        if (isWithBuildingParts) {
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
        print ("got knocked back");
        if (isKnockBack == false) {
            isKnockBack = true;
            // Movement override goes on with the knockback and off again in FinishKnockkBack after
            // 0.2 s; the Invoke name must match that method's spelling.
            derpl.isMovementOverride = true;
            // The push is 10 units/s sideways, twice the building's, and 10 up.
            derplBody.velocity = new Vector3 (10 * direction, 10, 0);
            Invoke ("FinishKnockkBack", 0.2f);
        }
    }

    public virtual void FinishKnockkBack() {
        isKnockBack = false;
        derpl.isMovementOverride = false;
    }
}
