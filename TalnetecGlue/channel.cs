/*
 * Stores one scalar's keyframes sorted by time and returns its value at any time. GetFloorKeyIndex
 * finds the key at or before that time, getKeyByIndex clamps neighbour indices to the ends, and
 * GetInterpolatedKeyframe blends the chosen keys in the selected mode.
 */
using System;
using System.Collections.Generic;

namespace Talnetec.Glue {
    [Serializable()]
    public sealed class Channel {

        [Serializable()]
            public class Keyframe {
            public float Time;
            public float Value;

            public Keyframe(float time, float v) {
                this.Value = v;
                this.Time = time;
            }
        }

        public enum InterpolationType {
            Linear,
            Sawtooth,
            CatmullRomSpline,
            Bezier,
            Block
        }

        public InterpolationType Type;
        SortedList<float, Keyframe> keyframes;
        

        public float LastKeyframeTime {
            get {
                if(keyframes.Count == 0) {
                    throw new Exception("asking last keyframe value in channel with no keyframes");
                }
                // getKeyByIndex clamps Count to the last index, so this returns the latest key's
                // time.
                return getKeyByIndex(keyframes.Count).Time;
            }
        }

        /// <summary>
        /// Returns the last index whose Time is at or below time. The result is -1 when time
        /// precedes every key and Count - 1 when time is past the last key.
        /// </summary>
        int GetFloorKeyIndex(float time) {
            int i = 0;
            foreach(KeyValuePair<float, Keyframe> k in keyframes) {
                if(k.Value.Time > time) return i - 1;
                ++i;
            }
            return i - 1;
        }

        Keyframe getKeyByIndex(int i) {
            // Clamping lets callers ask for i0 - 1 or i0 + 2 at the edges, in which case the first
            // or last key is reused.
            if(i >= keyframes.Count - 1) i = keyframes.Count - 1;
            if(i < 0) i = 0;
            return keyframes.Values[i];
        }

        public void SetKeyframe(Keyframe k) {
            keyframes[k.Time] = k;
        }

        public float GetInterpolatedKeyframeNormalized(float offset) {

                // For example, offset 0.5 with the last key at 10 asks for time 5.
                return GetInterpolatedKeyframe(offset * LastKeyframeTime);
        }

        public float GetInterpolatedKeyframe(float time) {
            if(keyframes.Count == 0) return 0f;
            else if(keyframes.Count == 1) return getKeyByIndex(0).Value;
            int i0 = GetFloorKeyIndex(time);
            int i1 = i0 + 1;
            float offset;
            // Two distinct keys never share a time, so equal times mean both indices were clamped
            // to one end key. The offset is then 0, which holds the end value.
            if(getKeyByIndex(i1).Time == getKeyByIndex(i0).Time) offset = 0f; else
	            offset = (time - getKeyByIndex(i0).Time) / (getKeyByIndex(i1).Time - getKeyByIndex(i0).Time);

            float v = 0f;
            switch (Type) {
                case InterpolationType.Block:
                    v = getKeyByIndex(i0).Value;
                    break;
                // The offset scales the earlier key's value, so the result climbs from 0 toward
                // that value and drops back at each key.
                case InterpolationType.Sawtooth:
                    v = getKeyByIndex(i0).Value * offset;
                    break;
                // For example, keys (0, 2) and (10, 6) at time 2.5 give an offset of 0.25 and 2 *
                // 0.75 + 6 * 0.25 = 3.
                case InterpolationType.Linear:
                    v = getKeyByIndex(i0).Value * (1 - offset)
                            + getKeyByIndex(i0 + 1).Value * offset;
                    break;
                case InterpolationType.CatmullRomSpline:
                    v = Talnetec.Glue.Math3d.Keyframer.CatmullRomSpline(
                          getKeyByIndex(i0 - 1).Value,
                          getKeyByIndex(i0).Value,
                          getKeyByIndex(i0 + 1).Value,
                          getKeyByIndex(i0 + 2).Value,
                          offset
                        );
                    break;
                default:
                    throw new Exception("type " + Type + " not implemented");
            }
            return v;
        }

        public Channel() {
            keyframes = new SortedList<float, Keyframe>();
            this.Type = InterpolationType.CatmullRomSpline;
        }
    }
}
