/*
 * Turns off every Collider2D on this GameObject while it overlaps at least one wind field blowing
 * UP, and turns them back on when the last such field is left. Fields blowing in other directions
 * are ignored.
 */
using UnityEngine;
using System.Collections.Generic;
/// <summary>
/// This class makes the gameObject only be a platform on the y axis 
/// while it's overlapping with a Wind Field moving up.
/// </summary>
public class WindFieldPlatform : MonoBehaviour, IWindEffect
{
    protected List<WindField> windFields = new List<WindField>();
    protected Collider2D[] platforms;
    protected Vector2 windForce;

    void Start()
    {
        // Colliders are gathered only once, so colliders added later are not toggled.
        platforms = this.gameObject.GetComponents<Collider2D>();
    }

    public virtual void EnterWindField(WindField enterWindField)
    {
        if (!this.windFields.Contains(enterWindField) &&
            enterWindField.windDirection == Directions.UP)
        {
            this.windFields.Add(enterWindField);

            foreach(Collider2D platform in platforms)
            {
                platform.enabled = false;
            }
        }
    }

    public virtual void ExitWindField(WindField exitWindField)
    {
        if ( this.windFields.Count !=0 && 
            this.windFields.Contains(exitWindField) &&
            exitWindField.windDirection == Directions.UP)
        {
            this.windFields.Remove(exitWindField);

            // Overlapping fields are counted: after entering A and B, leaving A keeps the
            // colliders off and leaving B turns them on.
            if (this.windFields.Count == 0)
            {
                foreach (Collider2D platform in platforms)
                {
                    platform.enabled = true;
                }
            }
        }
    }
}
