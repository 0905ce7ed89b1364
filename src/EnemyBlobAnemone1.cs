/*
 * A stationary enemy that swallows turrets, defense blocks and enemies that enter its view field.
 * SeeTargetIn chooses what to do by layer and tag. Digest strips the target's physics and sorting
 * state and moves it away, then ChangeDigestObjectLayer turns off its colliders 0.1 seconds later.
 * StartDigest holds and spins the target at DigestPosition for digestTime, then destroys it and
 * drops items. PopUp and Leak open and close the animation and switch the view field, and
 * isDigesting blocks a second swallow while one is running.
 */
using UnityEngine;
using System.Collections;

public class EnemyBlobAnemone1 :MonoBehaviour,IViewField
{
    public float digestTime = 4.5f;
    public float digestRotationSpeed = 720f;

    public Collider2D viewField;
    public Transform generateResourcePoint;
    public Directions direction;
    public Animator anim;
    public GameObject DigestPosition;
    public DropItems dropItems;

    protected bool isDigesting;

    protected GameObject digestObject;

    void Start ()
    {
        if (direction == Directions.LEFT)
        {
            // A LEFT facing mirrors the sprite on the x axis.
            transform.localScale = new Vector3(-1, 1, 1);
        }
        
        if (anim == null)
        {
            anim = GetComponent<Animator>();
        }

        // Items are dropped only by the explicit DropItemAt call in FinishDigest.
        dropItems.type = DropItems.DropItemsType.Manual;
    }

    protected virtual void Digest(GameObject targetObject)
    {
        if (isDigesting)
        {
            return;
        }

        // The flag is set before any coroutine starts, so a second sighting in the same frame
        // returns at the check above.
        isDigesting = true;
        
        digestObject = targetObject;

        var joint = digestObject.GetComponent<SliderJoint2D>();
        if (joint != null)
        {
            joint.enabled = false;
        }

		var turret = digestObject.GetComponent<Turret>();
		if(turret != null)
		{
			turret.enabled = false;
		}

        var digestObjectRigidBody2D = digestObject.GetComponent<Rigidbody2D>();

        if (digestObjectRigidBody2D != null)
        {
            digestObjectRigidBody2D.gravityScale = 0;
            digestObjectRigidBody2D.freezeRotation = false;
        }
        
        SpriteRenderer[] objectRenderers = digestObject.GetComponentsInChildren<SpriteRenderer>();

        foreach (SpriteRenderer render in objectRenderers)
        {
            render.sortingOrder = 9;
        }
        
        // The object is moved 1000 units down at once. StartDigest then snaps it to DigestPosition
        // every frame.
        digestObject.transform.Translate(new Vector2(0, -1000));
        StartCoroutine(ChangeDigestObjectLayer(digestObject));
    }

    IEnumerator ChangeDigestObjectLayer(GameObject targetObject)
    {
        yield return new WaitForSeconds(0.1f);

        isDigesting = true;

        Collider2D[] objectColliders = targetObject.GetComponentsInChildren<Collider2D>();

        foreach (Collider2D collider in objectColliders)
        {
            collider.enabled = false;
        }

        StartCoroutine(StartDigest());
    }

    IEnumerator StartDigest()
    {
        // The transform and angles are captured once, and the z angle accumulates from here. With
        // the defaults, 720 degrees per second over 4.5 seconds adds about 3240 degrees.
        Transform digestTransform = digestObject.transform;
        Vector3 eulerAngles = digestTransform.localEulerAngles;

        float timeCounter = 0;

        while (timeCounter < digestTime)
        {
            // If the object is destroyed during the wait, the loop just counts down the remaining
            // time.
            if (digestObject != null)
            {
                digestTransform.position = DigestPosition.transform.position;
                eulerAngles.z += digestRotationSpeed * Time.deltaTime;
                digestTransform.localEulerAngles = eulerAngles;
            }

            yield return null;
            timeCounter += Time.deltaTime;
        }
        
        isDigesting = false;

        // Leak runs whether or not the object still exists. The destruction and the item drop
        // happen only if the object survived.
        Leak();

        if (digestObject != null)
        {
            DestructibleBuilding destructibleBuilding = digestObject.GetComponentInChildren<DestructibleBuilding>();

            if (destructibleBuilding != null)
            {
                destructibleBuilding.Destruct();
            }
                        
            // Destroy takes the GameObject, so the object is removed after any building it
            // contains has run Destruct.
            Destroy(digestObject.gameObject);


            FinishDigest();
        }
    }

    protected virtual void FinishDigest()
    {
        dropItems.DropItemAt(generateResourcePoint.position);
    }

    protected void PopUp()
    {
        // The view field stays off until FinishLeak, so nothing new is seen while the mouth is
        // open.
        viewField.enabled = false;
        anim.SetBool("PopUp", true);

        if (!isDigesting)
        {
            Invoke("Leak", 2);
        }
    }

    protected virtual void Leak()
    {
        anim.SetBool("PopUp", false);
        // The view field comes back 0.5 seconds after the closing animation starts.
        Invoke("FinishLeak", 0.5f);
    }

    protected void FinishLeak()
    {
        viewField.enabled = true;
    }

    public void SeeTargetIn(int viewFieldNum, GameObject target)
    {
        // While a digest runs, every new sighting is ignored.
        if (isDigesting)
        {
            return;
        }

        if (target != null)
        {
            if (target.layer == Layers.Building)
            {
                if (target.tag.Equals("Turret") || target.tag.Equals("DefBlock"))
                {
                    Digest(target);
                    PopUp();
                }
            }
            else if (target.layer == Layers.Enemy)
            {
                // The swallowed object is swapped for the enemy script's own GameObject, which can
                // differ from the seen object. The enemy's movement is stopped before it is
                // swallowed.
                DestructibleEnemy destructibleEnemy = Destructible.TryGetDestructible(target) as DestructibleEnemy;
                if (destructibleEnemy != null)
                {
                    var enemy = destructibleEnemy.GetEnemyScript();
                    enemy.StopMovement();

                    target = enemy.gameObject;
                    Digest(target);
                    PopUp();
                }
            }
            else
            {
                SnowflyBubble snowflyBubble = target.GetComponent<SnowflyBubble>();
                if (snowflyBubble != null)
                {
                    GameObject carryObject = snowflyBubble.GetCarryObject();

                    if (carryObject != null)
                    {
                        // Only a bubble carrying an enemy or building is handled. The bubble is
                        // damaged and the carried object is tweened to the anemone's position over
                        // 0.5 seconds, without being swallowed in this call.
                        if (carryObject.layer == Layers.Enemy || carryObject.layer == Layers.Building)
                        {
                            snowflyBubble.GetDamage(null);
                            LeanTween.move(carryObject, transform.position, 0.5f);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Leaving the view field has no effect.
    /// </summary>
    public void SeeTargetOut(int viewFieldNum, GameObject target)
    {

    }
}
