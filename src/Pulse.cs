/*
 * Makes an object pulse by swapping its target scale between newScale and originalScale on a
 * timer, and easing the transform toward that target every frame. Start schedules PulseUp with no
 * delay, and PulseUp and PulseDown then schedule each other after time seconds. When randomTime is
 * set, time is re-rolled between rtMin and rtMax before each phase.
 */
using UnityEngine;

public class Pulse : MonoBehaviour {

    const float updateTimePercentage = 0.05f;
    Vector3 scale = new Vector3(1.0f, 1.0f, 1.0f);

    public Vector3 newScale;
    public Vector3 originalScale;

    public float time = 1f;
    public bool randomTime;
    public float rtMin = 0.1f;
    public float rtMax = 1.0f;

    void Start()
    {
        if (randomTime) {
            time = Random.Range(rtMin, rtMax);
        }
        Invoke("PulseUp", 0f);
    }

    void Update()
    {
        ScaleUpdate(this.transform, scale, time);
    }

    void ScaleUpdate(Transform target, Vector3 scale, float time)
    {
        // This multiplies the parameter, not the time field, so the field is not shrunk every
        // frame. With time 1 the smoothing time is 0.05 s, so the scale settles quickly and then
        // holds until the next swap.
        time *= updateTimePercentage;

        Vector3 newScale = target.localScale;
        Vector3 velocity = Vector3.zero;
        newScale.x = Mathf.SmoothDamp(target.localScale.x, scale.x, ref velocity.x, time);
        newScale.y = Mathf.SmoothDamp(target.localScale.y, scale.y, ref velocity.y, time);
        newScale.z = Mathf.SmoothDamp(target.localScale.z, scale.z, ref velocity.z, time);

        target.localScale = newScale;
    }

    public void PulseUp()
    {
        if (randomTime) {
            time = Random.Range(rtMin, rtMax);
        }
        scale = newScale;
        Invoke("PulseDown", time);
    }

    public void PulseDown()
    {
        if (randomTime) {
            time = Random.Range(rtMin, rtMax);
        }
        scale = originalScale;
        Invoke("PulseUp", time);
    }
}
