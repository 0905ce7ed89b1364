/*
 * Catches enemies and the player when they touch a vertical web. It spawns a web particle parented
 * to the caught object, tells that object it is stuck, fades the web out and notifies the nest.
 * Grenades are frozen in place instead. Burning marks the web as done and hides it.
 * SetActive(true) fades the web back in and turns the trigger on again two seconds later.
 */
using UnityEngine;
using FMODUnity;

public class InteractiveSpiderWebVertical : Interactive, ISpiderWeb
{
    /// <summary>The object attached to this web</summary>
    public GameObject stuckObject;

    public int heroExitFlipTime = 10;
    public float stuckTime;
    public GameObject webParticle;
    public SpriteRenderer webSprite;
    public Collider2D webTrigger;

    public string sfx_webCatch = "event:/prop/haz_web_catch";
    public string sfx_webStruggle = "event:/prop/haz_web_struggle";
    public string sfx_webBreak = "event:/prop/haz_web_brk";

    public SpiderVertical_Nest nest;

    public GameObject newWebParticle;
    protected MusicManager musicManager;

    void Start()
    {
        musicManager = MusicManager.S;
    }

    void OnTriggerEnter2D(Collider2D other)
    {
        // Enemies are checked first; an enemy that is immune to webs falls through to the tag
        // checks below.
        DestructibleEnemy destructibleEnemy = Destructible.TryGetDestructible(other.gameObject) as DestructibleEnemy;
        if (destructibleEnemy != null && !destructibleEnemy.isSpiderWebImune)
        {
            musicManager.PlayShot(sfx_webCatch, transform.position);

            newWebParticle =
                Instantiate(webParticle, other.transform.position, Quaternion.identity);
            // Parenting keeps the particle on the caught object while it moves.
            newWebParticle.transform.parent = other.transform;

            stuckObject = other.gameObject;

            newWebParticle.GetComponent<InteractiveSpiderWebParticle>().stuckObject = other.gameObject;

            destructibleEnemy.EnterSpiderWeb(newWebParticle, stuckTime);

            SetActive(false);
            if (nest != null)
                nest.SetEvent(SpiderMiniBoss_EventType.SPIDER);
            // Returning here stops an enemy from also reaching the tag branches.
            return;
        }

        if (other.gameObject.CompareTag("Player"))
        {
            musicManager.PlayShot(sfx_webCatch, transform.position);

            // A CircleCollider2D on the player plays the catch sound but catches nothing, and the
            // web stays active.
            if (other is CircleCollider2D)
            {
                return;
            }

            DestructibleHero destructibleHero = other.gameObject.GetComponent<DestructibleHero>();

            newWebParticle =
                Instantiate(webParticle, other.transform.position, Quaternion.identity);
            newWebParticle.transform.parent = other.transform;

            // Unlike the enemy path, the hero also receives this web, presumably so it can call
            // ObjectStruggle on it.
            destructibleHero.EnterSpiderWeb(newWebParticle, stuckTime, this);
            stuckObject = other.gameObject;

            newWebParticle.GetComponent<InteractiveSpiderWebParticle>().stuckObject = other.gameObject;

            SetActive(false);

            if (nest != null)
                nest.SetEvent(SpiderMiniBoss_EventType.HERO);
        }
        else if (other.gameObject.CompareTag("Grenade"))
        {
            // A grenade becomes kinematic with zero linear and angular velocity, so it hangs in
            // the web.
            Rigidbody2D grenadeBody = other.gameObject.GetComponent<Rigidbody2D>();
            grenadeBody.isKinematic = true;
            grenadeBody.velocity = Vector2.zero;
            grenadeBody.angularVelocity = 0f;
        }
    }

    public void SetActive(bool setting)
    {
        if (!setting)
        {
            // The trigger turns off at once, so nothing is caught while the web fades out.
            webTrigger.enabled = false;
            LeanTween.color(webSprite.gameObject, Color.clear, 2f);
        }
        else
        {
            LeanTween.color(webSprite.gameObject, Color.white, 2f);
            // Re-enabling the trigger waits the same 2 s as the fade-in.
            Invoke("EnableWebtrigger", 2F);
        }
    }

    private void EnableWebtrigger()
    {
        webTrigger.enabled = true;
    }

    protected override void DoInteractive()
    {
        WebBurn();
    }

    /// <summary>burned by fire</summary>
    public void WebBurn()
    {
        if (isBeenInteractive)
            return;
        // Setting the flag makes later burns no-ops; nothing in this class clears it.
        isBeenInteractive = true;
        SetActive(false);
        
        if (nest != null)
            nest.SetEvent(SpiderMiniBoss_EventType.BURNED_WEB);
    }

    /// <summary>The hero / enemy needs to struggle and plays sound effect, if object is stuck for long enough it gets
    /// out</summary>
    /// <returns>true if hero exited this vertical web, false if not</returns>
    public bool ObjectStruggle()
    {
        // The counter is never reset here; with the default of 10, the tenth call returns true and
        // plays the break sound.
        heroExitFlipTime--;
        if (heroExitFlipTime <= 0)
        {
            musicManager.PlayShot(sfx_webBreak, transform.position);
            return true;
        }

        musicManager.PlayShot(sfx_webStruggle, transform.position);
        return false;
    }

    public void ReleaseObject()
    {
        // This only forgets the object; it does not tell the object to leave the web.
        stuckObject = null;
    }
}
