/*
 * Runs a torch that can be lit at start or by interaction. Lighting spawns a fire under
 * fireAnchore, disables the interaction collider and starts a positioned looping sound. When the
 * fire reports its destruction through its OnDestroyRelay, or FireExtinguish is called, the fire
 * is hidden, the collider is re-enabled and the sound fades out. If selfReigniteTime is positive,
 * a relight is also scheduled.
 */
using UnityEngine;

public class InteractiveTorch : Interactive {

    public bool isStartWithFire;
    public GameObject firePrefab;
    public Transform fireAnchore;
    public Collider2D interactCollider;

    private GameObject currentFire;

    public float selfReigniteTime = 5f;

    public string sfx_torch = "event:/prop/torch_loop";
    protected FMOD.Studio.EventInstance torchSound;

    protected OnDestroyRelay _fireDestroyedRelay;

    protected virtual void Start()
    {
        if (isStartWithFire)
        {
            IgniteFire();
        }
    }

    protected override void DoInteractive()
    {
        base.DoInteractive();
        IgniteFire();
    }

    public void IgniteFire()
    {
        // Only the first lighting creates the fire, hooks its destroy relay and starts the sound;
        // later calls only reactivate the hidden fire object.
        if (currentFire == null)
        {
            currentFire = Instantiate(firePrefab, fireAnchore.position, Quaternion.identity);
            currentFire.transform.parent = fireAnchore;

            _fireDestroyedRelay = currentFire.GetComponent<OnDestroyRelay>();
            if (_fireDestroyedRelay != null)
            {
                _fireDestroyedRelay.DestroyEvent += FireExtinguish;
            }

            interactCollider.enabled = false;

            if (!string.IsNullOrEmpty(sfx_torch))
            {
                // The event instance is created once and reused for later starts.
                if (torchSound == null)
                {
                    torchSound = MusicManager.S.GetEventInstance(sfx_torch);
                }
                MusicManager.S.SetEventPosition(torchSound, transform.position);
                torchSound.start();
            }
        }
        else
        {
            currentFire.SetActive(true);
        }
    }

    protected void ReIgnite()
    {
        IgniteFire();
    }

    public virtual void FireExtinguish()
    {
        if (selfReigniteTime > 0f)
        {
            // Invoke looks the method up by name, so ReIgnite must keep this name.
            this.Invoke("ReIgnite", selfReigniteTime);
        }

        interactCollider.enabled = true;
        currentFire.SetActive(false);

        if (torchSound != null)
        {
            torchSound.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
        }
    }

    private void OnDestroy()
    {
        // MusicManager.S may already be gone during teardown, so the instance is released only
        // when both exist.
        if (torchSound != null && MusicManager.S != null)
        {
            MusicManager.S.ReleaseEventInstance(torchSound);
            torchSound = null;

        }

        if (_fireDestroyedRelay != null)
        {
            _fireDestroyedRelay.DestroyEvent -= FireExtinguish;
        }
    }
}
