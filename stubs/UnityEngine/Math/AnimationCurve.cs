// Stand-in for the Unity engine: AnimationCurve, Keyframe and WrapMode (Hermite keyframed float curve, looping after its keys).
using System;

namespace UnityEngine
{
    public struct Keyframe
    {
        public float time, value, inTangent, outTangent;
        public Keyframe(float time, float value) : this(time, value, 0, 0) { }
        public Keyframe(float time, float value, float inTangent, float outTangent)
        {
            this.time = time; this.value = value; this.inTangent = inTangent; this.outTangent = outTangent;
        }
    }

    /// <summary>
    /// Unity's WrapMode also has PingPong and ClampForever; in this stub only Loop changes
    /// Evaluate, and every other mode clamps to the end keys.
    /// </summary>
    public enum WrapMode { Default = 0, Once = 1, Loop = 2 }

    public class AnimationCurve
    {
        Keyframe[] k;
        public WrapMode postWrapMode;
        public AnimationCurve(params Keyframe[] keys)
        {
            k = (Keyframe[])keys.Clone();
            Array.Sort(k, (a, b) => a.time.CompareTo(b.time));
        }

        public float Evaluate(float time)
        {
            if (k.Length == 0) return 0;
            float span = k[k.Length - 1].time - k[0].time;
            if (postWrapMode == WrapMode.Loop && span > 0 && time > k[0].time) time = k[0].time + (time - k[0].time) % span;
            if (time <= k[0].time) return k[0].value;
            if (time >= k[k.Length - 1].time) return k[k.Length - 1].value;
            int i = 1;
            while (k[i].time < time) i++;
            Keyframe a = k[i - 1], b = k[i];
            if (float.IsInfinity(a.outTangent) || float.IsInfinity(b.inTangent)) return a.value;
            float dt = b.time - a.time, s = (time - a.time) / dt, s2 = s * s, s3 = s2 * s;
            return (2 * s3 - 3 * s2 + 1) * a.value + (s3 - 2 * s2 + s) * a.outTangent * dt
                 + (-2 * s3 + 3 * s2) * b.value + (s3 - s2) * b.inTangent * dt;
        }
    }
}
