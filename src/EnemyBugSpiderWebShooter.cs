/*
 * A ceiling-capable spider that stops and attacks whatever enters its front view field. Attack
 * alternates animations: melee attacks build a counter, and when it reaches shootWebRate the next
 * attack spits a web and resets it. Animation events then call ShootWeb, or MeleeAttack and
 * FinishMelee around the melee trigger. CheckAttack either attacks again while targets remain or
 * resumes walking, and knockback is ignored mid-attack.
 */
using UnityEngine;

public class EnemyBugSpiderWebShooter : EnemyBugSpider1 {

    public Collider2D meleeTrigger;
    public Vector2 attackForce = new Vector2(5f, 0f);
    public GameObject projectileShootWeb;
    public Transform shootAnchor;
    public float shootSpeed = 0f;

    public int shootWebRate = 3; // The times not shooting and switch to melee
    public float webExistTime = 0f; // if 0 never destroy

    [FMODUnity.EventRef]
    public string sfxSpew = "event:/enemy/webshooter/spew";
    [FMODUnity.EventRef]
    public string sfxAttack = "event:/enemy/webshooter/attack";

    protected int attackCounter;

    protected override void Attack() {
        isAttacking = true;

        // With shootWebRate 3 the counter goes 0 to 3 over three melee attacks, and the fourth
        // attack shoots and resets it, repeating melee, melee, melee, shoot.
        if(attackCounter == shootWebRate) {
            attackCounter = 0;
            anim.SetTrigger("Shoot");
            musicManager.PlayShot(sfxSpew, transform.position);
        } else {
            attackCounter++;
            anim.SetTrigger("Melee");
            musicManager.PlayShot(sfxAttack, transform.position);
        }
    }

    protected void CheckAttack() {
        if(frontViewField.targets.Count == 0) {
            // the target has just went away
            FinishAttack();
            ResumeMovement();
            anim.SetBool("Walk", true);
        } else {
            // Attack again
            StopMovement(true, false);
            Attack();
        }
    }

    protected void ShootWeb() {
        // Animation Frame Event
        GameObject temp = Object.Instantiate(projectileShootWeb, shootAnchor.position, Quaternion.identity);

        // The whole scale is multiplied by the integer value of direction, and the same direction
        // is passed to the projectile.
        temp.transform.localScale *= (int)direction;
        Projectile projectileScript = temp.GetComponent<Projectile>();
        projectileScript.SetBullet(direction, 0f, shootSpeed);
        projectileScript.SetExistTime(webExistTime);
    }

    protected void MeleeAttack() {
        // will effect with receivers
        meleeTrigger.enabled = true;
        ApplyForce(attackForce, (int)direction);
    }

    protected void FinishMelee() {
        // Animation Frame Event at the end
        meleeTrigger.enabled = false;
    }

    protected override void SeeFrontTargetIn(GameObject target) {
        // Starts the attack chain only once; later attacks come from CheckAttack while targets
        // stay in view.
        if(!isAttacking) {
            // not under attack
            StopMovement(true, false);
            anim.SetBool("Walk", false);
            Attack();
        }

    }

    public override void OffensiveKnockBack() {
        // While attacking the spider holds its ground instead of being knocked back.
        if(isAttacking) {
            return;
        }
        base.OffensiveKnockBack();
    }
}
