/*
 * Drives a tornado that reacts to what its trigger touches. Solid ground or environment and
 * tornado-immune enemies stop its root rigidbody. Objects with ITornadoEffect are told they
 * entered and are tracked until they leave. Enemies on the carry layers are damaged and then
 * either lifted into the tornado, up to carryingObjectAmount, or knocked back. PreDestroyHandler
 * releases every tracked and carried object once and disables the component. It runs from
 * OnDestroy and when a strong vertical wind destroys the tornado. Wind fields are accepted only
 * when they blow against the tornado or vertically.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public interface ITornadoEffect
{
    void EnterTornado(TornadoField tornado);
    void ExitTornado(TornadoField tornado);
}

public class TornadoField : MonoBehaviour, IWindEffect {

    public Directions toward;

    public float tornadoAccel;

    public float tornadoSpeed;

    private int _damage;

    /// <summary>
    /// Write-only; a value of 0 or less means enemies on the carry layers take no damage.
    /// </summary>
    public int damage { set { _damage = value; } }

    /// <summary>
    /// Colliders whose ITornadoEffect received EnterTornado, kept so PreDestroyHandler can send the
    /// matching ExitTornado calls.
    /// </summary>
    List<Collider2D> inFieldObjectList = new List<Collider2D>();

    public int carryingObjectAmount = 1;
    public LayerMask CarryObjectLayer;

    protected List<WindField> windFields = new List<WindField>();

    /// <summary>
    /// Enemy objects parented to the tornado; released in PreDestroyHandler.
    /// </summary>
    List<GameObject> carryObjects = new List<GameObject>();

    public Vector2 knockbackVector = new Vector2(3,15);

    public GameObject collisionParticle;
    public GameObject rootGameObject;

    bool isPreDestroyed = false;

    void TornadoStop()
    {
        rootGameObject.GetComponent<Rigidbody2D>().velocity = Vector3.zero;
    }

    void OnTriggerEnter2D(Collider2D other)
    {
        GameObject otherGO = other.gameObject;

        if (otherGO.layer == Layers.Ground || otherGO.layer == Layers.Environment)
        {
            if (!other.isTrigger)
            {
                TornadoStop();
                return;
            }
            else
            {
                // A trigger tagged Fire is shifted by (0, -100, 100) and destroyed 0.1 s later;
                // processing then continues below.
                if (otherGO.CompareTag("Fire"))
                {
                    otherGO.transform.Translate(new Vector3(0, -100, 100));
                    Destroy(otherGO, 0.1f);
                }
            }
        }

        ITornadoEffect tornadoEffect = other.GetComponent<ITornadoEffect>();
        if (tornadoEffect != null)
        {
            tornadoEffect.EnterTornado(this);
            inFieldObjectList.Add(other);
        }

        // Shifts 1 by the layer number to test that layer's bit in the mask: layer 9 checks the
        // bit with value 512.
        if (((1 << other.gameObject.layer) & CarryObjectLayer) != 0)
        {
            var destructible = (Destructible.TryGetDestructible(otherGO) as DestructibleEnemy);
            if (destructible != null)
            {
                if (destructible.isTornadoImmune)
                {
                    TornadoStop();
                    return;
                }

                // damage it
                if (_damage > 0)
                    destructible.TakeDamage(_damage, null);

                // get enemy
                var enemy = otherGO.GetComponent<Enemy>();
                // When the Enemy sits on the root rather than on the touched collider's object,
                // otherGO switches to the root so that carrying and knockback act on the whole
                // enemy.
                if (enemy == null)
                {
                    otherGO = destructible.enemyRoot.gameObject;
                    enemy = otherGO.GetComponent<Enemy>();
                }
                // Dead enemies are still damaged above but are never carried or knocked back.
                if (enemy != null && enemy.isDead)
                {
                    return;
                }

                if (carryObjects.Count < carryingObjectAmount)
                {
                    var tornEffect = otherGO.GetComponent<ITornadoEffect>();
                    if (tornEffect != null)
                    {
                        tornEffect.EnterTornado(this);
                    }
                    else
                    {
                        Debug.LogWarning(this + " is attempting to carry " + otherGO.name + " without a ITornadoEffect");
                    }

                    carryObjects.Add(otherGO);

                    // SetParent with world position kept rewrites localScale to preserve world
                    // size; restoring the saved value makes the carried object scale with the
                    // tornado.
                    var localScale = otherGO.transform.localScale;
                    // Gravity is zeroed so the carried object does not fall while held.
                    otherGO.GetComponent<Rigidbody2D>().gravityScale = 0;
                    otherGO.transform.SetParent(transform, true);
                    var position = transform.position;
                    position.y += 1;
                    LeanTween.move(otherGO, position, 1.0f);
                    otherGO.transform.localScale = localScale;
                }
                else
                {
                    // Once the tornado is full, new arrivals are knocked back along toward;
                    // objects already carried are left alone.
                    if(!carryObjects.Contains(otherGO))
                        destructible.GetKnockBack(knockbackVector, toward);
                }
            }
        }
    }

    void OnTriggerExit2D(Collider2D other)
    {
        ITornadoEffect tornadoEffect = other.gameObject.GetComponent<ITornadoEffect>();
        if (tornadoEffect != null)
        {
            tornadoEffect.ExitTornado(this);
            inFieldObjectList.Remove(other);
        }
    }

    public void PreDestroyHandler()
    {
        if (isPreDestroyed)
        {
            return;
        }
        isPreDestroyed = true;

        // OnTriggerExit2D removes the first entry on each pass, shrinking the list; destroyed
        // colliders compare equal to null and are dropped directly.
        while (inFieldObjectList.Count > 0)
        {
            if (inFieldObjectList[0] != null)
            {
                OnTriggerExit2D(inFieldObjectList[0]);
            }
            else
            {
                inFieldObjectList.RemoveAt(0);
            }
        }

        foreach (var obj in carryObjects)
        {
            if (obj == null) continue;

            LeanTween.cancel(obj);

            var localScale = obj.transform.localScale;
            // Unparented in place with its local scale restored and gravity set back to 1, so the
            // object drops from where it was.
            obj.transform.SetParent(null, true);
            obj.transform.localScale = localScale;
            obj.GetComponent<Rigidbody2D>().gravityScale = 1;

            var enemy = obj.GetComponent<Enemy>();
            if (enemy != null)
            {
                enemy.enabled = true;
            }

            var tornadoEffect = obj.GetComponent<ITornadoEffect>();
            if (tornadoEffect != null)
            {
                tornadoEffect.ExitTornado(this);
            }
        }
        carryObjects.Clear();

        // block future interactive
        this.enabled = false;
    }

    void OnDestroy ()
    {
        PreDestroyHandler();
    }

    protected virtual IEnumerator MoveInWindField()
    {
        while (windFields.Count > 0)
        {
            yield return null;

            var pos = transform.position;
            foreach (var windField in windFields)
            {
                var forceAtCurrPos = windField.GetWindForceAtCurrPos(pos);
                // A field whose vertical force is larger in magnitude than the tornado's speed
                // destroys it: with tornadoSpeed 5, a force y of -6 does, but 4 does not.
                if (Mathf.Abs(forceAtCurrPos.y) > Mathf.Abs(tornadoSpeed))
                {
                    if (collisionParticle != null)
                    {
                        GameObject effect = Instantiate(collisionParticle, pos, Quaternion.identity) as GameObject;
                        Destroy(effect, 0.5f);
                    }
                    PreDestroyHandler();
                    // The root is destroyed 0.1 s later, after PreDestroyHandler has already
                    // released everything.
                    Destroy(rootGameObject, 0.1f);
                }
            }
        }
    }

    public void EnterWindField(WindField enterWindField)
    {
        // && binds tighter than ||, so this accepts a LEFT field against a RIGHT-moving tornado or
        // a RIGHT field against a LEFT-moving one; same-direction horizontal fields are ignored.
        if (enterWindField.windDirection == Directions.LEFT && toward == Directions.RIGHT 
            || enterWindField.windDirection == Directions.RIGHT && toward == Directions.LEFT)
        {
            StopCoroutine("MoveInWindField");
            windFields.Add(enterWindField);
            StartCoroutine("MoveInWindField");
        }

        else if (enterWindField.windDirection == Directions.UP || enterWindField.windDirection == Directions.DOWN)
        {
            StopCoroutine("MoveInWindField");
            windFields.Add(enterWindField);
            StartCoroutine("MoveInWindField");
        }
    }

    public void ExitWindField(WindField exitWindField)
    {
        if(windFields.Contains(exitWindField))
        {
            windFields.Remove(exitWindField);
        }
        // The loop is stopped only when no fields remain; otherwise it keeps running over the
        // reduced list.
        if (windFields.Count == 0)
        {
            StopCoroutine("MoveInWindField");
        }
    }
}
