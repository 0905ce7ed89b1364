// Stand-in for Unity's UnityEngine.AnimationCurve and Keyframe: a curve of keys evaluated with Hermite interpolation.
using System;

namespace UnityEngine
{
    public struct Keyframe
    {
        public float time;
        public float value;
        public float inTangent;
        public float outTangent;

        public Keyframe(float time, float value, float inTangent, float outTangent)
        {
            this.time = time; this.value = value; this.inTangent = inTangent; this.outTangent = outTangent;
        }
    }

    [Serializable]
    public class AnimationCurve
    {
        public Keyframe[] keys;

        public AnimationCurve(params Keyframe[] keys) { this.keys = keys ?? new Keyframe[0]; }

        public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            float slope = timeEnd != timeStart ? (valueEnd - valueStart) / (timeEnd - timeStart) : 0f;
            return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, slope), new Keyframe(timeEnd, valueEnd, slope, 0f));
        }

        // Clamps outside the keys; between two keys a cubic Hermite on their tangents.
        public float Evaluate(float time)
        {
            if (keys == null || keys.Length == 0) return 0f;
            if (time <= keys[0].time) return keys[0].value;
            int last = keys.Length - 1;
            if (time >= keys[last].time) return keys[last].value;
            for (int i = 0; i < last; i++)
            {
                Keyframe k0 = keys[i], k1 = keys[i + 1];
                if (time > k1.time) continue;
                float dt = k1.time - k0.time;
                if (dt <= 0f) return k1.value;
                float t = (time - k0.time) / dt, t2 = t * t, t3 = t2 * t;
                float h00 = 2f * t3 - 3f * t2 + 1f, h10 = t3 - 2f * t2 + t, h01 = -2f * t3 + 3f * t2, h11 = t3 - t2;
                return h00 * k0.value + h10 * dt * k0.outTangent + h01 * k1.value + h11 * dt * k1.inTangent;
            }
            return keys[last].value;
        }
    }
}
