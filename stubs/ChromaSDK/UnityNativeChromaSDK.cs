// Stand-in for Razer's ChromaSDK.UnityNativeChromaSDK: the SDK is present and keeps the animations, frames and play state it is given; no lighting.
using System.Collections.Generic;
using UnityEngine;

namespace ChromaSDK {
    public class UnityNativeChromaSDK {
        public enum Device {
            ChromaLink,
            Headset,
            Keyboard,
            Keypad,
            Mouse,
            Mousepad,
            MAX
        }

        class Frame {
            public float duration;
            public int[] colors;
        }

        class Animation {
            public int id;
            public List<Frame> frames = new List<Frame>();
            public bool playing;
            public bool loop;
            public float startTime;

            public bool IsPlaying() {
                if (!playing) return false;
                if (loop) return true;
                float total = 0;
                foreach (Frame f in frames) total += f.duration;
                return Time.unscaledTime - startTime < total;
            }

            public void Play(bool looped) {
                playing = true;
                loop = looped;
                startTime = Time.unscaledTime;
            }
        }

        static readonly Dictionary<string, Animation> s_byName = new Dictionary<string, Animation>();
        static readonly Dictionary<int, Animation> s_byId = new Dictionary<int, Animation>();
        static int s_nextId;

        public static bool IsPlatformSupported() { return true; }

        public static void Init() { }

        /// <summary>Closes every animation the SDK holds.</summary>
        public static void Uninit() {
            s_byName.Clear();
            s_byId.Clear();
        }

        public static string GetAnimationNameWithExtension(string animation) { return animation + ".chroma"; }

        /// <summary>Blue in the high byte, red in the low byte.</summary>
        public static int ToBGR(Color color) {
            int r = (int)(Mathf.Clamp01(color.r) * 255);
            int g = (int)(Mathf.Clamp01(color.g) * 255);
            int b = (int)(Mathf.Clamp01(color.b) * 255);
            return (b << 16) | (g << 8) | r;
        }

        /// <summary>One colour per LED: a row for one-dimensional devices, rows times columns for grids.</summary>
        public static int[] CreateColors(Device device) {
            switch (device) {
                case Device.ChromaLink: return new int[5];
                case Device.Headset: return new int[5];
                case Device.Keyboard: return new int[6 * 22];
                case Device.Keypad: return new int[4 * 5];
                case Device.Mouse: return new int[9 * 7];
                case Device.Mousepad: return new int[15];
                default: return new int[0];
            }
        }

        /// <summary>Opens the named animation, or returns the one already open; a new one has no frames yet.</summary>
        public static int GetAnimation(string name) { return Open(name).id; }

        public static void CloseAnimationName(string name) {
            Animation anim;
            if (s_byName.TryGetValue(name, out anim)) {
                s_byName.Remove(name);
                s_byId.Remove(anim.id);
            }
        }

        /// <summary>Sets frame frameIndex (adding black frames up to it if needed) to a copy of colors.</summary>
        public static void UpdateFrame(int animationId, int frameIndex, float duration, int[] colors) {
            Animation anim;
            if (!s_byId.TryGetValue(animationId, out anim) || frameIndex < 0) return;
            while (anim.frames.Count <= frameIndex) anim.frames.Add(new Frame { colors = new int[colors.Length] });
            anim.frames[frameIndex].duration = duration;
            anim.frames[frameIndex].colors = (int[])colors.Clone();
        }

        public static void PluginPlayAnimationLoop(int animationId, bool loop) {
            Animation anim;
            if (s_byId.TryGetValue(animationId, out anim)) anim.Play(loop);
        }

        /// <summary>A non-looping animation plays for the sum of its frame durations (frames advance with Time.unscaledTime).</summary>
        public static void PlayAnimationName(string name, bool loop = false) { Open(name).Play(loop); }

        public static void StopAnimationName(string name) {
            Animation anim;
            if (s_byName.TryGetValue(name, out anim)) anim.playing = false;
        }

        public static bool IsPlaying(string name) {
            Animation anim;
            return s_byName.TryGetValue(name, out anim) && anim.IsPlaying();
        }

        /// <summary>Stand-in only: the colour the animation keeps for a key of a frame (what the device would show).</summary>
        public static int StandInFrameColor(string name, int frame, int key) {
            return s_byName[name].frames[frame].colors[key];
        }

        static Animation Open(string name) {
            Animation anim;
            if (!s_byName.TryGetValue(name, out anim)) {
                anim = new Animation { id = s_nextId++ };
                s_byName[name] = anim;
                s_byId[anim.id] = anim;
            }
            return anim;
        }
    }
}
