/*
 * Makes a grass sprite or quad lean from wind and from objects on the trigger layers moving
 * through it. With a rigidbody, wind and pass-through pushes are physics forces, and the lean is
 * read back each frame from the body's local x. Without one, each push starts a LeanTween elastic
 * tween from ±bendFactor back to 0, and that value plus the wind term becomes the lean. The lean
 * is written either to vertices 1 and 3 of the mesh or to the sprite's "_AnimOffset" material
 * property.
 */
using UnityEngine;

public class AnimatedGrass : MonoBehaviour {
    /// <summary>
    /// Shared by every instance and created on first use, only when no LevelManager.S exists.
    /// </summary>
    private static WindParams defaultWindParams;

    public LayerMask triggerLayers;
    public MeshFilter meshFilter;
    public TargetJoint2D targetJoint;
    public Rigidbody2D rigidbody;
    public SpriteRenderer spriteRenderer;

    public float bendFactor = 1;
    public float bendForceOnExit = 1;

    public float tweenDecayRate = 0.25f;
    /// <summary>
    /// Id of the running tween, or -1 before the first one; lets a new push cancel the old tween.
    /// </summary>
    private int _tweenID = -1;

    /// <summary>
    /// Random phase in [0,1) so neighbouring blades don't sway in step.
    /// </summary>
    private float _windOffset;
    private float _enterOffset;
    private float _exitOffset;
    private float _colliderHalfWidth;

    private float _tweenOffset;
    private bool _isBending;
    private bool _isRebounding;

    private MaterialPropertyBlock _propertyBlock;

    void Start() {
        _windOffset = Random.value;
        
        if (targetJoint != null) {
            targetJoint.autoConfigureTarget = false;
            targetJoint.target = transform.position;
        }

        if (spriteRenderer != null) {
            _propertyBlock = new MaterialPropertyBlock();
            spriteRenderer.GetPropertyBlock(_propertyBlock);
        }

        Collider2D col = GetComponent<Collider2D>();
        if (col != null) {
            _colliderHalfWidth = col.bounds.size.x * 0.5f;
        }
    }

    void OnTriggerEnter2D(Collider2D col) {        
        if (((1 << col.gameObject.layer) & triggerLayers) == 0) {
            return;
        }

        Rigidbody2D rigidbody = col.GetComponent<Rigidbody2D>();
        if (rigidbody == null) {
            return;
        }
                
        // Which side the object came in from; the sign is compared later to detect crossing to the
        // other side.
        _enterOffset = col.transform.position.x - transform.position.x;
              
        // A fast fall onto the grass pushes it away from the side the object landed on instead of
        // waiting for a crossing.
        if (rigidbody.velocity.y < -3) {
            AddForce(-Mathf.Sign(_enterOffset) * bendForceOnExit);
            _isRebounding = true;
        }       
    }

    void OnTriggerStay2D(Collider2D col) {
        if (((1 << col.gameObject.layer) & triggerLayers) == 0) {
            return;
        }
        
        float exitOffset = col.transform.position.x - transform.position.x;

        // Bending starts only once the object is on the opposite side from where it entered, and
        // then continues on every frame after that while it stays.
        if (_isBending || Mathf.Sign(_enterOffset) != Mathf.Sign(exitOffset)) {
            _isRebounding = false;
            _isBending = true;

            // Example: half width 0.5, bendFactor 1, offset 0.25 gives t = 0.75 and a bend of 0.5;
            // offsets beyond the collider edges clamp to ±bendFactor.
            _exitOffset = MapOffset(exitOffset, -_colliderHalfWidth, _colliderHalfWidth, -bendFactor, bendFactor);
        }

    }
    
    private float MapOffset(float offset, float offsetMin, float offsetMax, float mapMin, float mapMax) {
        float clampedOffset = Mathf.Max(offsetMin, Mathf.Min(offsetMax, offset));
        return Mathf.Lerp(mapMin, mapMax, (clampedOffset - offsetMin) / (offsetMax - offsetMin));
    }

    private void SetVertHorizontalOffset(float offset) {
        if (meshFilter != null) {
            Vector3[] vertices = meshFilter.mesh.vertices;
            // The x values are rebuilt from the fixed ±0.5 base each call, so offsets replace
            // rather than accumulate; dividing by localScale.x keeps the world-space lean the same
            // at any scale.
            vertices[1].x = 0.5f + offset * bendFactor / transform.localScale.x;
            vertices[3].x = -0.5f + offset * bendFactor / transform.localScale.x;
            meshFilter.mesh.vertices = vertices;
        } else if(_propertyBlock != null){
            _propertyBlock.SetFloat("_AnimOffset", offset);
            spriteRenderer.SetPropertyBlock(_propertyBlock);
        }

    }
    
    void OnTriggerExit2D(Collider2D col) {
        if (((1 << col.gameObject.layer) & triggerLayers) == 0) {
            return;
        }

        if (_isBending) {
            // Flicks the grass toward the side the object left by.
            AddForce(bendForceOnExit * Mathf.Sign(_exitOffset));
        }
        
        _isBending = false;
        _isRebounding = true;
        _exitOffset = 0;
    }

    void Update() {
        // renderer is offscreen, don't bother applying any effects
        if (spriteRenderer != null && !spriteRenderer.isVisible) {
            return;
        }

        if (_isRebounding && rigidbody != null) {

            if (rigidbody.velocity.magnitude < 0.001f) {
                _isRebounding = false;
            }
        }

        WindParams windParams;
        if (LevelManager.S != null) {
            windParams = LevelManager.S.windParams;
        } else {
            if (defaultWindParams == null) {
                defaultWindParams = new WindParams();
            }
            windParams = defaultWindParams;
        }

        // wind offset
        float windOffset = 0;
        if (windParams.isWindEnabled) {
            // The fourth power is never negative, so gusts only add to baseWindForce: at a sine
            // peak (0.75)^4 × 0.05 ≈ 0.0158 × windForceMultiplier.
            windOffset = windParams.baseWindForce + Mathf.Pow((Mathf.Sin(Time.time * windParams.windPeriod + _windOffset) * 0.7f + 0.05f), 4) * 0.05f * windParams.windForceMultiplier;
            if (rigidbody != null) {
                AddForce(windOffset);
            }
        }

        if (rigidbody != null) {
            SetVertHorizontalOffset(rigidbody.transform.localPosition.x);
        } else {
            float offset = _tweenOffset + windOffset;
            SetVertHorizontalOffset(offset);           
        }        
    }

    private void AddForce(float velocityX) {
        if (rigidbody != null) {
            rigidbody.AddForce(Vector2.right * velocityX);
        } else {
            if (_tweenID > -1) {
                LeanTween.cancel(_tweenID);
            }

            // Only the sign of velocityX is used here (Mathf.Sign(0) is 1); tweenDecayRate 0.25
            // gives a 4 second settle.
            float duration = 1f / tweenDecayRate;            
            LTDescr tweenDescr = LeanTween.value(gameObject, UpdateForceTween, Mathf.Sign(velocityX) * bendFactor, 0, duration);            
            tweenDescr.setOnComplete(OnForceTweenComplete);

            tweenDescr.setEaseOutElastic();
            _tweenID = tweenDescr.id;
        }
    }

    private void UpdateForceTween(float value) {
        _tweenOffset = value;
    }

    private void OnForceTweenComplete() {
        _isRebounding = false;
    }
}
