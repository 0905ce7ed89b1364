using UnityEngine;
using System.Collections;

/// <summary>
/// Resets a trail renderers so there are no visible ghost trails when reusing them.
/// </summary>
public static class TrailRendererExtensions
{
    public static void Reset(this TrailRenderer trail, MonoBehaviour instance)
    {
        instance.StartCoroutine(ResetTrail(trail));
    }

    static IEnumerator ResetTrail(TrailRenderer trail)
    {
        float trailTime = trail.time;
        // Time 0 for one frame clears the old points. The null check covers a trail destroyed in
        // the meantime.
        trail.time = 0f;
        yield return null;

        if (trail != null)
            trail.time = trailTime;
    }
}
