// A plain stand-in for the Unity engine, not the engine: a curve through keys, evaluated with
// straight lines between them and held flat before the first and after the last key.
using System;

namespace UnityEngine
{
    public struct Keyframe
    {
        public float time;
        public float value;

        public Keyframe(float time, float value)
        {
            this.time = time;
            this.value = value;
        }
    }

    public class AnimationCurve
    {
        Keyframe[] keyframes;

        public AnimationCurve(params Keyframe[] keys)
        {
            this.keys = keys;
        }

        /// <summary>A copy of the keys, sorted by time.</summary>
        public Keyframe[] keys
        {
            get { return (Keyframe[])keyframes.Clone(); }
            set
            {
                keyframes = value == null ? new Keyframe[0] : (Keyframe[])value.Clone();
                Array.Sort(keyframes, (a, b) => a.time.CompareTo(b.time));
            }
        }

        public float Evaluate(float time)
        {
            if (keyframes.Length == 0)
                return 0f;
            if (time <= keyframes[0].time)
                return keyframes[0].value;

            for (int i = 1; i < keyframes.Length; i++)
            {
                Keyframe next = keyframes[i];
                if (time <= next.time)
                {
                    Keyframe previous = keyframes[i - 1];
                    float span = next.time - previous.time;
                    if (span <= 0f)
                        return next.value;
                    return previous.value + (next.value - previous.value) * (time - previous.time) / span;
                }
            }
            return keyframes[keyframes.Length - 1].value;
        }
    }
}
