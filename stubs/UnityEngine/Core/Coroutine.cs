// Stand-in for Unity's coroutine types (UnityEngine): Coroutine, YieldInstruction, CustomYieldInstruction,
// WaitForSeconds(Realtime), WaitForEndOfFrame. Engine steps them.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour m_Owner;
        internal readonly IEnumerator m_Root;
        internal string m_MethodName;
        readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
        internal bool m_Done;
        object m_Waiting;          // the yielded Coroutine/AsyncOperation, or null
        int m_ResumeFrame;         // yield null and friends
        double m_ResumeTime = -1;  // WaitForSeconds, in scaled time
        internal bool m_AtEndOfFrame;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            m_Owner = owner;
            m_Root = routine;
            m_MethodName = methodName;
            m_Stack.Push(routine);
        }

        internal bool IsReady(bool endOfFramePhase)
        {
            if (m_Done) return false;
            if (m_AtEndOfFrame) return endOfFramePhase && Time.frameCount >= m_ResumeFrame;
            if (endOfFramePhase) return false;
            if (Time.frameCount < m_ResumeFrame) return false;
            if (m_ResumeTime >= 0 && Time.s_Time < m_ResumeTime) return false;
            if (m_Waiting is Coroutine c) return c.m_Done;
            if (m_Waiting is AsyncOperation op) return op.isDone;
            return true;
        }

        internal void Stop()
        {
            m_Done = true;
            m_Stack.Clear();
        }

        // Runs the routine up to its next yield and records what it waits for.
        internal void Step()
        {
            m_Waiting = null; m_ResumeTime = -1; m_AtEndOfFrame = false;
            while (!m_Done)
            {
                if (m_Stack.Count == 0) { m_Done = true; return; }
                IEnumerator top = m_Stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e)
                {
                    Debug.LogException(e, m_Owner);
                    Stop();
                    return;
                }
                if (m_Done) return; // stopped from inside its own step
                if (!moved) { m_Stack.Pop(); continue; }
                object y = top.Current;
                if (y is IEnumerator nested) { m_Stack.Push(nested); continue; }
                m_ResumeFrame = Time.frameCount + 1;
                if (y is WaitForSeconds w) { m_ResumeTime = Time.s_Time + w.m_Seconds; m_ResumeFrame = 0; }
                else if (y is WaitForEndOfFrame) { m_AtEndOfFrame = true; m_ResumeFrame = Engine.s_InEndOfFrame || !Engine.s_InFrame ? Time.frameCount + 1 : Time.frameCount; }
                else if (y is Coroutine || y is AsyncOperation) { m_Waiting = y; m_ResumeFrame = 0; if (IsReady(false)) { m_ResumeFrame = Time.frameCount + 1; } }
                return;
            }
        }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_Seconds;
        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }

    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        double m_WaitUntil = -1;
        public float waitTime { get; set; }
        public WaitForSecondsRealtime(float time) { waitTime = time; }

        public override bool keepWaiting
        {
            get
            {
                if (m_WaitUntil < 0) m_WaitUntil = Time.s_Realtime + waitTime;
                if (Time.s_Realtime < m_WaitUntil) return true;
                m_WaitUntil = -1;
                return false;
            }
        }
    }
}
