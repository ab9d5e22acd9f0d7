// Stand-in for Unity's animation: Animator (takes its parameters; there are no controllers or clips, so the clip
// playing is a blank one of length 0), AnimationClip and AnimationCurve (Hermite curve through its keys, as Unity).

namespace UnityEngine
{
    public class AnimationClip : Object { public float length; }
    public struct AnimatorClipInfo { public AnimationClip clip; }

    public class Animator : Behaviour
    {
        public float speed = 1;
        public static int StringToHash(string name) => name.GetHashCode();
        public void SetTrigger(string name) => SetTrigger(StringToHash(name));
        public void SetTrigger(int id) { }
        public void SetBool(string name, bool value) { }
        public void SetInteger(string name, int value) { }
        public void SetFloat(string name, float value) { }
        public AnimatorClipInfo[] GetCurrentAnimatorClipInfo(int layerIndex) => new[] { new AnimatorClipInfo { clip = new AnimationClip() } };
    }

    public struct Keyframe
    {
        public float time, value, inTangent, outTangent;
    }

    public class AnimationCurve
    {
        public Keyframe[] keys = new Keyframe[0];
        // Before the first key and after the last the curve holds their values; between two keys it is the
        // cubic Hermite spline of their values and tangents (stepped when a tangent is infinite).
        public float Evaluate(float time)
        {
            if (keys.Length == 0) return 0;
            if (time <= keys[0].time) return keys[0].value;
            for (int i = 1; i < keys.Length; i++)
            {
                if (time > keys[i].time) continue;
                Keyframe a = keys[i - 1], b = keys[i];
                float dt = b.time - a.time, s = (time - a.time) / dt, s2 = s * s, s3 = s2 * s;
                if (float.IsInfinity(a.outTangent) || float.IsInfinity(b.inTangent)) return a.value;
                return (2 * s3 - 3 * s2 + 1) * a.value + (s3 - 2 * s2 + s) * a.outTangent * dt + (-2 * s3 + 3 * s2) * b.value + (s3 - s2) * b.inTangent * dt;
            }
            return keys[keys.Length - 1].value;
        }
    }
}
