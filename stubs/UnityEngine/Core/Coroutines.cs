// Stand-in for Unity's coroutine types: Coroutine and the yield instructions, resumed by Engine.cs
// in the phase of the frame where Unity resumes them.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine {

    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction {
        internal readonly MonoBehaviour m_owner;
        internal readonly IEnumerator m_root;
        internal readonly string m_methodName;
        readonly Stack<IEnumerator> m_stack = new Stack<IEnumerator>();
        internal bool m_done;
        object m_wait;
        int m_waitFrame;
        float m_waitTime;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine, string methodName) {
            m_owner = owner;
            m_root = routine;
            m_methodName = methodName;
            m_stack.Push(routine);
        }

        internal void Finish() {
            m_done = true;
            m_stack.Clear();
        }

        internal bool Ready(int phase) {
            object w = m_wait;
            if (w is WaitForEndOfFrame) return phase == 4 && Time.frameCount >= m_waitFrame;
            if (w is WaitForFixedUpdate) return phase == 1 && Time.frameCount >= m_waitFrame;
            if (phase != 2) return false;
            if (Time.frameCount < m_waitFrame) return false;
            if (w is WaitForSeconds) return Time.time >= m_waitTime;
            if (w is WaitForSecondsRealtime) return Time.unscaledTime >= m_waitTime;
            if (w is Coroutine) return ((Coroutine)w).m_done;
            if (w is CustomYieldInstruction) return !((CustomYieldInstruction)w).keepWaiting;
            if (w is AsyncOperation) return ((AsyncOperation)w).isDone;
            return true;
        }

        internal void Step() {
            while (m_stack.Count > 0 && !m_done) {
                IEnumerator e = m_stack.Peek();
                bool more;
                try {
                    more = e.MoveNext();
                } catch (Exception ex) {
                    Debug.LogException(ex);
                    Finish();
                    return;
                }
                if (m_done) return;
                if (!more) {
                    m_stack.Pop();
                    continue;
                }
                object y = e.Current;
                if (y is IEnumerator && !(y is CustomYieldInstruction)) {
                    m_stack.Push((IEnumerator)y);
                    continue;
                }
                m_wait = y;
                m_waitFrame = Time.frameCount + 1;
                if (y is WaitForEndOfFrame && Engine.s_phase != 0 && Engine.s_phase < 4) m_waitFrame = Time.frameCount;
                if (y is WaitForSeconds) m_waitTime = Time.time + ((WaitForSeconds)y).m_Seconds;
                if (y is WaitForSecondsRealtime) m_waitTime = Time.unscaledTime + ((WaitForSecondsRealtime)y).waitTime;
                return;
            }
            m_done = true;
        }
    }

    public sealed class WaitForSeconds : YieldInstruction {
        internal float m_Seconds;
        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public sealed class WaitForFixedUpdate : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator {
        public abstract bool keepWaiting { get; }
        public object Current { get { return null; } }
        public bool MoveNext() { return keepWaiting; }
        public virtual void Reset() { }
    }

    public class WaitForSecondsRealtime : CustomYieldInstruction {
        public float waitTime { get; set; }
        float m_until = -1;
        public WaitForSecondsRealtime(float time) { waitTime = time; }
        public override bool keepWaiting {
            get {
                if (m_until < 0) m_until = Time.unscaledTime + waitTime;
                return Time.unscaledTime < m_until;
            }
        }
    }

    public sealed class WaitUntil : CustomYieldInstruction {
        readonly Func<bool> m_predicate;
        public WaitUntil(Func<bool> predicate) { m_predicate = predicate; }
        public override bool keepWaiting { get { return !m_predicate(); } }
    }

    public sealed class WaitWhile : CustomYieldInstruction {
        readonly Func<bool> m_predicate;
        public WaitWhile(Func<bool> predicate) { m_predicate = predicate; }
        public override bool keepWaiting { get { return m_predicate(); } }
    }

    public class AsyncOperation : YieldInstruction {
        internal bool m_isDone;
        internal float m_progress;
        internal int m_frame;   // the frame whose start loads the scene
        internal Action m_activate;
        bool m_allow = true;

        public bool isDone { get { return m_isDone; } }
        public float progress { get { return m_progress; } }
        public int priority { get; set; }
        public event Action<AsyncOperation> completed;

        public bool allowSceneActivation {
            get { return m_allow; }
            set { m_allow = value; }
        }

        internal void Complete() {
            m_progress = 1f;
            m_isDone = true;
            if (completed != null) completed(this);
        }
    }
}
