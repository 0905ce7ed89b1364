/*
 * Hero variant that a player's hero takes control of; setKobo activates it for that player, stores
 * the owning hero and facing, and turns its 2D colliders back on.
 */
using UnityEngine;

public class HeroKobo : Hero {

    protected Hero belongedHero;
    //Player hero who uses kobo, not actual hero

    protected override void Start()
    {
        _isUpdateEnabled = false;
        base.Start();
        anim = GetComponent<Animator>();
    }

    public void setKobo(int player, Hero hero, Directions facetoward)
    {
        ActiveHero();

        // Player numbers start at 1 and indices at 0, so player 1 gets index 0.
        _playerIndex = player - 1;
        belongedHero = hero;
        direction = facetoward;

        foreach (Collider2D coll in gameObject.GetComponents<Collider2D>())
        {
            coll.enabled = true;
        }
    }

    public float CheckPickItem()
    {
        // Always reports zero.
        return 0f;
    }
}
