/*
 * A crawling enemy whose child body parts trail behind the head along the path it has actually
 * travelled. Key points record the head position, a pivot and the angle at start, on landing, on
 * slope changes and at direction changes. Each movement update walks back from the head through
 * these points and spaces the parts evenly over up to numBodyParts × bodyPartSpacing of path. It
 * drops the oldest point once that point lies beyond the body. A looping crawl sound starts on
 * enable, follows the head in Update, and is released on disable.
 */
using UnityEngine;
using FMOD.Studio;
using System.Collections.Generic;

public class EnemyMillipede : EnemyCrawl {
    /// <summary>
    /// angle stores _targetAngle truncated to whole degrees, and pivot is what
    /// RotateTowardsTargetAngle receives for parts on that segment.
    /// </summary>
    protected struct KeyPoint {
        public Vector3 position;
        public Vector3 pivot;
        public int angle;
    }

    public Transform bodyPartsParent;
    public float bodyPartSpacing = 0.5f;

    [FMODUnity.EventRef]
    public string sfxCrawlLoop = "event:/enemy/millipede/crawl_loop";

    protected List<EnemyMillipede.KeyPoint> keyPoints;
    protected bool hasBodyParts;
    protected List<Transform> bodyParts;
    protected int numBodyParts;
    protected float maxBodyLength;

    protected FMOD.Studio.EventInstance _sfxCrawlLoop;
	
    protected override void Start () {
		base.Start();
        if (bodyPartsParent != null) {
            if (bodyPartsParent.childCount > 0) {
                hasBodyParts = true;
                bodyParts = new List<Transform>();
                numBodyParts = bodyPartsParent.childCount;
                // Parts keep child order; index 0 is placed nearest the head.
                for (int i = 0; i < numBodyParts; i++) {
                    bodyParts.Add(bodyPartsParent.GetChild(i));
                }
            }
        }

        if (hasBodyParts) {
            // For example, 10 parts with spacing 0.5 give a body at most 5 units long.
            maxBodyLength = numBodyParts * bodyPartSpacing;

            keyPoints = new List<EnemyMillipede.KeyPoint>();

            Vector3 initialPosition = transform.position;
            // This seed point means UpdateEnemyMovement always has a last key point. Trimming
            // keeps more than two points, so the list never empties.
            AddKeyPointAt(initialPosition, initialPosition);
        }
    }

    protected void OnEnable() {
        if (!string.IsNullOrEmpty(sfxCrawlLoop)) {
            musicManager = MusicManager.S;
            _sfxCrawlLoop = musicManager.GetEventInstance(sfxCrawlLoop);
            _sfxCrawlLoop.start();
        }
    }

    protected void OnDisable() {
        // Nulling the instance stops Update from repositioning a released sound.
        if (musicManager != null && _sfxCrawlLoop != null) {
            musicManager.ReleaseEventInstance(_sfxCrawlLoop);
            _sfxCrawlLoop = null;
        }
    }

    protected override void Update() {
        base.Update();

        if (_sfxCrawlLoop != null) {
            musicManager.SetEventPosition(_sfxCrawlLoop, transform.position);
        }
    }

    protected void AddKeyPointAt(Vector3 position, Vector3 pivot) {
        EnemyMillipede.KeyPoint p;
        p.position = position;
        p.pivot = pivot;
        p.angle = (int)_targetAngle;
        keyPoints.Add(p);
    }

    protected override void GroundCheck() {
        bool wasOnDiagonal = isOnDiagonalPlatform;

        base.GroundCheck();

        // Slope changes add a point only when not rotating; rotations add theirs through
        // ChangeDirection and OnFinishRotating.
        if (hasBodyParts && !isRotating && wasOnDiagonal != isOnDiagonalPlatform) {
            Vector3 currentPosition = transform.position;
            AddKeyPointAt(currentPosition, currentPosition);
        }
    }

    public override void Land() {
        base.Land();

        if (hasBodyParts) {
            Vector3 currentPosition = transform.position;
            AddKeyPointAt(currentPosition, currentPosition);
        }
    }

    protected override void UpdateEnemyMovement() {
        base.UpdateEnemyMovement();

        if (!isMovementOverride && hasBodyParts) {
            // The walk starts at the newest key point, and remainingLength is the segment from the
            // head back to it.
            int currentKeyPointIndex = keyPoints.Count - 1;
            KeyPoint currKeyPoint = keyPoints[currentKeyPointIndex];
            Vector3 previousPosition = transform.position;
            Vector3 previousToCurrDist = previousPosition - currKeyPoint.position;
            float remainingLength = previousToCurrDist.magnitude;

            float totalPathLength = 0.0f;
            for (int i = currentKeyPointIndex; i > 0; i--) {
                totalPathLength += (keyPoints[i].position - keyPoints[i - 1].position).magnitude;
            }

            // Early on, the body is capped by the path travelled so far. With 2 units travelled
            // and a maximum of 5, the parts spread over 2 units.
            float actualBodyLength = Mathf.Min(maxBodyLength, totalPathLength + remainingLength);

            Debug.DrawLine(previousPosition, currKeyPoint.position, Color.white);

            // With under 0.01 units of path, the parts are left where they are.
            if (actualBodyLength < 0.01f) {
                return;
            }

            // For example, length 5 with 10 parts gives 0.5 per part, so part i sits (i+1) × 0.5
            // along the path from the head.
            float deltaBodyPartLength = actualBodyLength / numBodyParts;
            float currentBodyPartLength = deltaBodyPartLength;

            int currentBodyPartIndex = 0;
            while (currentBodyPartIndex < numBodyParts) {
                Transform t = destructible.rootTransform;
                // When the root is mirrored (negative x scale), 180 is added and the result
                // wrapped back below 360.
                float a = currKeyPoint.angle + (t.lossyScale.x > 0 ? 0 : 180);
                while (a >= 360) a -= 360;
                Transform bodyPart = bodyParts[currentBodyPartIndex];
                // Every part whose distance falls within the current segment is placed by lerp at
                // the fraction currentBodyPartLength / remainingLength.
                while (currentBodyPartLength <= remainingLength && currentBodyPartIndex < numBodyParts) {
                    bodyPart.position = Vector3.Lerp(previousPosition, currKeyPoint.position, currentBodyPartLength / remainingLength);

                    RotateTowardsTargetAngle(bodyPart, currKeyPoint.pivot, a);

                    if (currentBodyPartIndex == 0) {
                        Debug.DrawLine(previousPosition, bodyPart.position, Color.green);
                    } else if (currentBodyPartIndex < numBodyParts) {
                        Debug.DrawLine(bodyParts[currentBodyPartIndex - 1].position, bodyPart.position, currentBodyPartIndex % 2 == 0 ? Color.red : Color.blue);
                    }

                    currentBodyPartLength += deltaBodyPartLength;

                    currentBodyPartIndex++;
                    if (currentBodyPartIndex < numBodyParts) {
                        bodyPart = bodyParts[currentBodyPartIndex];
                    }
                }

                if (currentBodyPartIndex == numBodyParts) {
                    break;
                }

                // The leftover distance carries into the next segment. A part due at 1.5 past a
                // 1.2 segment lands 0.3 into the next one.
                currentBodyPartLength -= remainingLength;

                previousPosition = currKeyPoint.position;
                currentKeyPointIndex--;
                // Running out of key points leaves the remaining parts where they were this
                // update.
                if (currentKeyPointIndex < 0) {
                    break;
                }
                currKeyPoint = keyPoints[currentKeyPointIndex];
                previousToCurrDist = previousPosition - currKeyPoint.position;
                remainingLength = previousToCurrDist.magnitude;

                Debug.DrawLine(previousPosition, currKeyPoint.position, Color.white);
            }

            // At most one old point is removed per update, only while at least three exist and the
            // loop stopped before index 0.
            if (currentKeyPointIndex > 0 && keyPoints.Count > 2) {
                if (totalPathLength - remainingLength > maxBodyLength) {
                    keyPoints.RemoveAt(0);
                }
            }
        }
    }

    protected override void ChangeDirection(Vector2 cornerPoint, bool isCorner) {
        base.ChangeDirection(cornerPoint, isCorner);

        if (hasBodyParts) {
            // A turn records rotatePivot rather than the head position as the pivot.
            AddKeyPointAt(transform.position, rotatePivot);
        }
    }

    public override void SetDirectionAbsolute(Directions newDirection) {
        // A set faceDirection blocks the change. Otherwise only a full reversal is applied, by
        // mirroring the root transform's x scale.
        if (faceDirection != Directions.NONE) {
            return;
        }

        if (newDirection != DirectionUtil.Flip(direction)) {
            return;
        }

        Transform t = destructible.rootTransform;
        Vector3 tmpScale = t.localScale;
        tmpScale.x *= -1;
        t.localScale = tmpScale;
        direction = newDirection;
    }

    protected override void OnFinishRotating(bool isCorner) {
        if (!isCorner && hasBodyParts) { // we changed direction on ground only
            Vector3 currentPosition = transform.position;
            AddKeyPointAt(currentPosition, currentPosition);
        }
    }

    /// <summary>
    /// Overridden to do nothing, so calls to Flip leave direction and scale unchanged.
    /// </summary>
    protected override void Flip() {
    }
};
