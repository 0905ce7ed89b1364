/*
 * While attack is held, GenerateOrbs spawns an orb every timeBetweenOrbs, up to maxOrbs. Each orb
 * is parented to the hero with its Projectile disabled and toward set to NONE, and its own
 * RotateOrb coroutine circles it around the hero. Releasing attack raises attackInputUpEvent,
 * which leads through the hero to Fire and then FireProjectile. That stops generation and the
 * charge sound and sets each orb's toward, which ends its circling; RotateOrb then moves the orb
 * to the firing hand and launches it. Launched orbs move from _orbsRotating to _orbsFiring so that
 * OnDestroy can still release both groups.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Generates orbs that rotate around the hero and fires them when the attack input is released.
/// </summary>
public class HeroWeaponRotatingOrb : HeroWeaponProjectile
{
    #region Variables
        #region Editor
            /// <summary>
            /// Per-orb angle offsets added to the fire angle, chosen by spawn slot and repeated
            /// when there are more orbs than entries.
            /// </summary>
            public float[] bulletAngles;
            public int maxOrbs = 3;
            public float timeBetweenOrbs = 1f;

            public float rotationRadius = 2f;
            public float rotationSpeed = 5f;

            [FMODUnity.EventRef]
            public string sfxGenerate = "event:/weapon/kaiim/rod_generate";
            [FMODUnity.EventRef]
            public string sfxChargeLoop = "event:/weapon/kaiim/rod_charge_loop";
        #endregion

        /// <summary>
        /// Orbs still circling the hero; each has a RotateOrb coroutine waiting for its toward to
        /// change.
        /// </summary>
        private List<Projectile> _orbsRotating = new List<Projectile>();
        /// <summary>
        /// The batch launched last, kept only so OnDestroy can free orbs still flying to the hand.
        /// </summary>
        private List<Projectile> _orbsFiring;
        private Coroutine _generateCoroutine;

        private float _lastOrbTime;
        private FMOD.Studio.EventInstance _sfxChargeLoop;
        /// <summary>
        /// Time of the last spawn, kept across presses so the spacing between orbs holds even when
        /// attack is pressed again.
        /// </summary>
        private float _lastOrbGenTime;
    #endregion

    #region Mono
        public override void SetControlHero(Hero targetHero)
        {
            base.SetControlHero(targetHero);

            // Releasing attack is what launches the orbs, through OnAttackInputReleased.
            controlHero.attackInputUpEvent += OnAttackInputReleased;
        }

        void OnDestroy()
        {
            if (_generateCoroutine != null)
            {
                StopCoroutine(_generateCoroutine);
                _generateCoroutine = null;
            }

            // Orbs left behind when the weapon goes away get half a second to live.
            float orbExistTime = 0.5f;

            // 1. Detach rotating orbs
            int ct = _orbsRotating.Count;
            for (int i = 0; i < ct; ++i)
            {
                Projectile orb = _orbsRotating[i];
                // Orbs are detached with their world position kept and their Projectile turned
                // back on, because the coroutines that moved them stop along with this component.
                orb.transform.SetParent(null, true);
                orb.SetExistTime(orbExistTime);
                orb.enabled = true;
            }
            _orbsRotating.Clear();

            // 2. Destorying any firing orbs
            if (_orbsFiring != null)
            {
                ct = _orbsFiring.Count;
                for (int i = 0; i < ct; ++i)
                {
                    Projectile orb = _orbsFiring[i];
                    if (orb != null)
                    {
                        // Only orbs still disabled were on their way to the hand; those already
                        // launched keep their own exist time.
                        if (!orb.enabled)
                        {
                            orb.SetExistTime(orbExistTime);
                            orb.enabled = true;
                        }
                    }
                }
                _orbsFiring.Clear();
            }

            // 3. Cleanup SFX
            if (_sfxChargeLoop != null)
            {
                // The sound instance is released only while MusicManager still exists.
                if (MusicManager.S != null)
                {
                    MusicManager.S.ReleaseEventInstance(_sfxChargeLoop);
                    _sfxChargeLoop = null;
                }
            }
        }
    #endregion

    #region Heroweapon Methods
        public override void TriggerWeapon()
        {
            // Only one generation coroutine runs; further triggers while charging do nothing.
            if (_generateCoroutine == null)
            {
                _generateCoroutine = StartCoroutine(GenerateOrbs());
                UpdateSFX();
            }
        }

        /// <summary>
        /// Keeps the charge loop in step with generation: it starts or restarts at the hero's
        /// position while orbs are being made and fades out once the coroutine handle is cleared.
        /// </summary>
        private void UpdateSFX()
        {
            if (_generateCoroutine != null)
            {
                if (_sfxChargeLoop == null)
                {
                    _sfxChargeLoop = MusicManager.S.GetEventInstance(sfxChargeLoop);
                }

                MusicManager.S.SetEventPosition(_sfxChargeLoop, controlHero.transform.position);
                _sfxChargeLoop.start();
            }
            else if (_sfxChargeLoop != null)
            {
                _sfxChargeLoop.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
            }
        }

        private IEnumerator GenerateOrbs()
        {
            // Keeps spacing across presses; for example, with timeBetweenOrbs 1, an orb made 0.3 s
            // ago means a wait of 0.7 s first.
            float timeSinceLastOrb = Time.time - _lastOrbGenTime;
            if (timeSinceLastOrb < timeBetweenOrbs)
            {
                yield return new WaitForSeconds(timeBetweenOrbs - timeSinceLastOrb);
            }

            // A single wait object is reused for every interval.
            WaitForSeconds waitTimeBetweenOrbs = new WaitForSeconds(timeBetweenOrbs);

            // Runs until the hero is disabled or FireProjectile stops the coroutine.
            while (controlHero.enabled)
            {
                // Destroyed orbs are dropped so the count limits only live ones.
                _orbsRotating.RemoveAll(delegate (Projectile orb)
                {
                    return orb == null;
                });

                if (_orbsRotating.Count < maxOrbs)
                {
                    GameObject orb = InstantiateAmmoPrefab(0f);
                    // The count before Add is the new orb's slot, so the first orb is "_0" with
                    // index 0, the next "_1" and so on.
                    orb.name = ammoPrefab.name + "_" + _orbsRotating.Count;
                    // World position is kept when parenting; RotateOrb then positions the orb in
                    // the hero's local space.
                    orb.transform.SetParent(controlHero.transform, true);

                    Projectile orbProjectile = orb.GetComponent<Projectile>();
                    // NONE marks the orb as circling, and the disabled Projectile leaves its
                    // movement to RotateOrb.
                    orbProjectile.toward = Directions.NONE;
                    orbProjectile.enabled = false;
                    StartCoroutine(RotateOrb(orbProjectile, _orbsRotating.Count));
                    _orbsRotating.Add(orbProjectile);

                    MusicManager.S.PlayShot(sfxGenerate, orb.transform.position);
                    _lastOrbGenTime = Time.time;
                }
                yield return waitTimeBetweenOrbs;

                // While the hero moves or hangs on a ledge, aiming is dropped and generation
                // pauses, checking once per interval; aiming resumes afterwards.
                if (controlHero.isMoving || controlHero.IsGrabbingLedge())
                {
                    controlHero.FinishAim();

                    // suspend while the character is move
                    while (controlHero.isMoving || controlHero.IsGrabbingLedge())
                    {
                        yield return waitTimeBetweenOrbs;                        
                    }

                    controlHero.Aim();
                }                
            }

            // Reached only when the loop ends by itself; FireProjectile clears the handle when it
            // stops the coroutine.
            _generateCoroutine = null;
        }

        /// <summary>
        /// Drives one orb from circling, through the trip to the firing hand, to launch, and
        /// restores the physics and destruction settings it changed.
        /// </summary>
        private IEnumerator RotateOrb(Projectile orbProjectile, int index)
        {
            float angle = 0f;
            Transform orbTransform = orbProjectile.transform;

            Rigidbody2D rigidbody = orbProjectile.GetComponent<Rigidbody2D>();
            bool isKinematicOriginal = false;
            // Made kinematic while orbiting so physics does not fight the direct position writes;
            // the original value is put back at launch.
            if (rigidbody != null)
            {
                isKinematicOriginal = rigidbody.isKinematic;
                rigidbody.isKinematic = true;
            }

            DestructibleWeapon dw = orbProjectile.GetComponent<DestructibleWeapon>();
            bool isDestroyByGroundPrev = false;
            bool destroyWhenHitPrev = false;
            int hitTimesPrev = 0;

            // While orbiting, the orb is kept from being destroyed by ground or hits; the saved
            // values are restored after launch.
            if (dw != null)
            {
                isDestroyByGroundPrev = dw.isDestroyByGround;
                destroyWhenHitPrev = dw.destroyWhenHit;
                hitTimesPrev = dw.hitTimes;

                dw.isDestroyByGround = false;
                dw.destroyWhenHit = false;
                dw.hitTimes = 0;
            }

            Vector3 offset = Vector3.right * rotationRadius;
            Vector3 currOffset = offset;

            // Ends when FireProjectile sets toward or the orb is destroyed.
            while (orbProjectile != null && orbProjectile.toward == Directions.NONE)
            {
                currOffset.x = rotationRadius * Mathf.Cos(angle);
                currOffset.y = rotationRadius * Mathf.Sin(angle);

                // With rotationRadius 2, the start angle 0 puts the orb at local (2, 0), to the
                // hero's right.
                orbTransform.localPosition = currOffset;

                yield return null;

                angle += Time.deltaTime * rotationSpeed;

                if (angle > 360f)
                {
                    angle -= 360f;
                }
                else if (angle < -360f)
                {
                    angle += 360f;
                }
            }

            if (orbProjectile != null)
            {
                // Detached from the hero and moved in a straight line to the firing point;
                // HeroBart fires from its weaponTrigger instead of fireAnchor.
                orbTransform.SetParent(null, true);

                // Back to the firing hand
                Vector3 startPos = orbTransform.position;
                Transform fireAnchor = (controlHero is HeroBart) ? (controlHero as HeroBart).weaponTrigger.transform : controlHero.fireAnchor;
                float dist2Anchor = (fireAnchor.position - startPos).magnitude;
                // Travel time uses the bullet speed, so 3 units at speed 6 takes 0.5 s.
                float time2Anchor = dist2Anchor / bulletSpeed;
                float timeElapsed = 0f;
                while (orbProjectile != null && timeElapsed < time2Anchor)
                {
                    orbTransform.position = Vector3.Lerp(startPos, fireAnchor.position, timeElapsed / time2Anchor);
                    yield return null;
                    timeElapsed += Time.deltaTime;
                }
            }

            if (orbProjectile != null)
            {
                if (rigidbody != null)
                {
                    rigidbody.isKinematic = isKinematicOriginal;
                }

                // Handle bulletAngle value
                float angleFiring = controlHero.fireAngle;
                if (bulletAngles != null && bulletAngles.Length > 0)
                {
                    // Cycling if exceeded.
                    int idx = index % bulletAngles.Length;
                    angleFiring += bulletAngles[idx];
                }

                orbProjectile.SetBullet(controlHero.direction, angleFiring, bulletSpeed);
                orbProjectile.BulletFadeIn(0.1f);
                orbProjectile.SetExistTime(bulletExistTime);
                // Enabling the Projectile hands movement over to it, using the direction, speed
                // and lifetime just set.
                orbProjectile.enabled = true;
            }

            // Restored even if the orb was destroyed on the way.
            if (dw != null)
            {
                dw.isDestroyByGround = isDestroyByGroundPrev;
                dw.destroyWhenHit = destroyWhenHitPrev;
                dw.hitTimes = hitTimesPrev;
            }
        }

        protected void OnAttackInputReleased()
        {
            // hop on input
            if (_orbsRotating.Count > 0)
            {
                // Release with no orbs does nothing; otherwise the hero's fire path reaches Fire.
                controlHero.FireWeapon();
            }
        }

        public override void Fire(float curCharge, bool sweetSpot)
        {
            controlHero.ExecuteAction();

            // When the hero waits for a fire-projectile event, FireProjectile is not called here.
            if (!controlHero.waitForFireProjectileEvent)
            {
                FireProjectile();
            }
        }

        public override void FireProjectile()
        {
            if (_generateCoroutine != null)
            {
                StopCoroutine(_generateCoroutine);
                _generateCoroutine = null;
            }

            // Called after the handle is cleared, so the charge loop fades out.
            UpdateSFX();

            int ct = _orbsRotating.Count;
            if (ct == 0)
            {
                return;
            }

            // Setting toward releases each orb's RotateOrb loop, which then launches it.
            for (int i = 0; i < ct; ++i)
            {
                Projectile orb = _orbsRotating[i];
                orb.toward = controlHero.direction;
            }

            // The circling batch becomes the firing batch, and a fresh list takes its place so the
            // next press starts empty.
            _orbsFiring = _orbsRotating;
            _orbsRotating = new List<Projectile>(); // create a new list
            MusicManager.S.PlayShot(sfx_fire, transform.position);
        }

        public override void CancelAttack()
        {
            base.CancelAttack();
            // Cancelling launches any circling orbs instead of leaving them attached to the hero.
            FireProjectile();
        }
    #endregion
}
